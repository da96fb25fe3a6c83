/*
 * Attribute setting a report column's group summary type and display format.
 */
using DevExpress.Data;

namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportColumnGroupSummaryAttribute : Attribute
{
    public SummaryItemType Value { get; }
    public string DisplayFormat { get; }

    public ReportColumnGroupSummaryAttribute(SummaryItemType value = SummaryItemType.Sum, string displayFormat = "")
    {
        Value = value;
        DisplayFormat = displayFormat;
    }

    /// <summary>
    /// Lets the format be passed alone with Sum implied, since the other constructor takes the
    /// summary type first.
    /// </summary>
    public ReportColumnGroupSummaryAttribute(string displayFormat)
    {
        Value = SummaryItemType.Sum;
        DisplayFormat = displayFormat;
    }
}
