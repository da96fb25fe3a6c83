/*
 * Attribute marking a report column hidden; applied without an argument, Value is true.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportColumnHiddenAttribute : Attribute
{
    public bool Value { get; }

    public ReportColumnHiddenAttribute(bool value = true)
    {
        Value = value;
    }
}
