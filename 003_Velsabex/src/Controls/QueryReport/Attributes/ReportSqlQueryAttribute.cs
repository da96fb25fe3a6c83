/*
 * Attribute attaching SQL query text to a report, read back through Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportSqlQueryAttribute : Attribute
{
    public string Value { get; }

    public ReportSqlQueryAttribute(string value)
    {
        Value = value;
    }
}
