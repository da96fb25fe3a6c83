/*
 * Attribute giving a report column's maximum width, stored in the public field Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportColumnMaxWidthAttribute : Attribute
{
    public int Value;

    public ReportColumnMaxWidthAttribute(int columnWidth)
    {
        Value = columnWidth;
    }
}
