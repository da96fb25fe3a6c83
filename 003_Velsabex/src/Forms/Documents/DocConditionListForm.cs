/*
 * Lists DocConditionModel records through DocConditionsCrudService, newest Dated first with Id
 * breaking ties, filtered by a period on Dated.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Documents;
using DevExpress.Data;

namespace Velsabex.Forms.Documents;

public class DocConditionListForm : BaseListForm<DocConditionModel>
{
    public DocConditionListForm() : base(new()
    {
        CrudService = new DocConditionsCrudService(),
        Sort = new() { ["Dated"] = ColumnSortOrder.Descending, ["Id"] = ColumnSortOrder.Descending },
        PeriodProperty = "Dated",
    }) { }
}
