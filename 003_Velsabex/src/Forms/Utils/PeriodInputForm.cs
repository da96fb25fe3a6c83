/*
 * Dialog that edits two optional dates and returns them through StartPeriod and EndPeriod. OK is
 * refused while both dates are set and the start is later than the end.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Asks for a period; an empty date leaves that bound open.
/// </summary>
public class PeriodInputForm : XtraForm
{
    private readonly DateEdit _start = new();
    private readonly DateEdit _end = new();

    /// <summary>
    /// An empty editor holds no DateTime, so the property reads null, and setting null clears the
    /// editor.
    /// </summary>
    public DateTime? StartPeriod { get => _start.EditValue as DateTime?; set => _start.EditValue = value; }
    public DateTime? EndPeriod { get => _end.EditValue as DateTime?; set => _end.EditValue = value; }

    public PeriodInputForm()
    {
        Text = "Период";
        ClientSize = new Size(360, 150);
        var layout = new LayoutControl { Dock = DockStyle.Fill };
        layout.AddItem("Начало периода", _start);
        layout.AddItem("Окончание периода", _end);
        var clear = new SimpleButton { Text = "Без ограничения" };
        // Clears both bounds at once, giving a period open at both ends.
        clear.Click += (_, _) => StartPeriod = EndPeriod = null;
        layout.AddItem("", clear).TextVisible = false;
        Controls.Add(layout);
        DialogButtons.Add(this, () =>
        {
            // Equal dates pass and give a one-day period, and a single filled bound is never
            // checked.
            if (StartPeriod is { } s && EndPeriod is { } e && s > e)
            {
                XtraMessageBox.Show("Начало периода позже окончания.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        });
    }
}
