/*
 * Binds the generic query-report form to the blanks-add row model and parameter model, and
 * subscribes a handler to cell double-clicks.
 */
using Velsabex.Controls.QueryReport;

namespace Velsabex.Reports.QueryReports.BlanksAddQueryReport;

public class BlanksAddQueryReportForm : BaseQueryReportForm<BlanksAddQueryReportModel, BlanksAddQueryReportParametersModel>
{
    public BlanksAddQueryReportForm()
    {
        OnCellDoubleClick += OnOnCellDoubleClick;
    }

    private void OnOnCellDoubleClick(BlanksAddQueryReportModel data, string fieldname)
    {
        
    }
}
