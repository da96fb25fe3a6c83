/*
 * Attribute carrying an integer array for a report grid's expanded groups, read back through
 * Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportGridExpandedGroupsAttribute : Attribute
{
    public int[] Value { get; }

    public ReportGridExpandedGroupsAttribute(int[] value)
    {
        Value = value;
    }
}
