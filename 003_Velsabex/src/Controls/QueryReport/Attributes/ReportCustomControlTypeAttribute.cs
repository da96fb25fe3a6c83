/*
 * Attribute carrying a Type for a report's custom control, read back through Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportCustomControlTypeAttribute: Attribute
{
    public Type Value { get; }

    public ReportCustomControlTypeAttribute(Type value)
    {
        Value = value;
    }
}
