/*
 * Attribute giving a report column's width through the public field Value.
 */
namespace Velsabex.Controls.QueryReport.Attributes;

public class ReportColumnWidthAttribute : Attribute
{
    public int Value;

    public ReportColumnWidthAttribute(int columnWidth)
    {
        Value = columnWidth;
    }
}
