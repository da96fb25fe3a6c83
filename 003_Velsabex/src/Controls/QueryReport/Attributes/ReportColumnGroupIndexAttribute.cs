/*
 * Attribute carrying an integer group index for a query report column, read back through Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportColumnGroupIndexAttribute : Attribute
{
    public int Value { get; }

    public ReportColumnGroupIndexAttribute(int value)
    {
        Value = value;
    }
}
