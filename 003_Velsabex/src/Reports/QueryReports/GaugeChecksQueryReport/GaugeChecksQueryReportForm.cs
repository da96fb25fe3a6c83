/*
 * Shows the gauge-check query as a landscape grid report that is built when the form is shown.
 * Each row is tinted with its state color, and a row double-click opens the gauge card.
 */
using Velsabex.Utils;

namespace Velsabex.Reports.QueryReports.GaugeChecksQueryReport;

public class GaugeChecksQueryReportForm : BaseQueryReportForm<GaugeChecksQueryReportModel, GaugeChecksQueryReportParametersModel>
{
    public GaugeChecksQueryReportForm()
    {
        Landscape = true;
        IsBuildReportOnShown = true;
        // Odd/even row appearances are turned off so banding does not mix with the state colors.
        gridVw.OptionsView.EnableAppearanceOddRow = false;
        gridVw.OptionsView.EnableAppearanceEvenRow = false;

        // The rules test the StateId column but color the whole row; if the grid has no such
        // column, rows stay uncolored.
        var col = gridVw.Columns.ColumnByFieldName(nameof(GaugeChecksQueryReportModel.StateId));
        if (col != null)
        {
            foreach (var state in GaugeCheckStates.All)
            {
                var rule = new FormatConditionRuleValue
                {
                    Condition = FormatCondition.Equal,
                    Value1 = state.Id
                };
                rule.Appearance.BackColor = state.Color;
                rule.Appearance.Options.UseBackColor = true;
                gridVw.FormatRules.Add(new GridFormatRule { Column = col, ApplyToRow = true, Rule = rule });
            }
        }

        OnCellDoubleClick += (data, _) => OpenGauge(data?.GaugeId);
    }

    /// <summary>Открывает карточку оборудования (родитель — MainForm).</summary>
    internal static void OpenGauge(int? gaugeId)
    {
        // Null, zero and negative ids return early, as does a missing record form. The key ends in
        // the model name and id, for example _GaugeModel_42, so each gauge gets a distinct key.
        if (gaugeId is not > 0) return;
        if (UiExts.GetRecordForm<GaugeModel>(null, UiExts.GetCrudService<GaugeModel>(), gaugeId.Value) is not { } form) return;
        Program.MainForm.OpenForm(form, $"{form.GetType().Name}_{nameof(GaugeModel)}_{gaugeId}");
    }
}
