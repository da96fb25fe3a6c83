/*
 * Memo editor whose line count and minimum height come from a constructor argument, three lines by
 * default.
 */
using DevExpress.XtraEditors;

namespace Velsabex.Controls;

public class BaseMemoEdit : MemoEdit
{
    private void Init(int linesCount)
    {
        this.Properties.LinesCount = linesCount;
        // Keeps the current minimum width; three lines give (3 - 1) * 30 = 60 pixels minimum
        // height.
        this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, (linesCount - 1) * 30);
    }

    public BaseMemoEdit()
    {
        this.Init(3);
    }

    public BaseMemoEdit(int linesCount)
    {
        this.Init(linesCount);
    }
}
