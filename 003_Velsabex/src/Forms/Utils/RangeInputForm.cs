using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Asks for a range of whole numbers, both ends included (blank numbers from Start to End).
/// </summary>
public class RangeInputForm : XtraForm
{
    private readonly SpinEdit _start = new();
    private readonly SpinEdit _end = new();

    public long Start { get => (long)_start.Value; set => _start.Value = value; }
    public long End { get => (long)_end.Value; set => _end.Value = value; }

    public RangeInputForm()
    {
        Text = "Диапазон номеров";
        ClientSize = new Size(360, 120);
        foreach (var spin in new[] { _start, _end })
        {
            spin.Properties.IsFloatValue = false;
            spin.Properties.MinValue = 1;
            spin.Properties.MaxValue = long.MaxValue;
            spin.Value = 1;
        }
        var layout = new LayoutControl { Dock = DockStyle.Fill };
        layout.AddItem("С номера", _start);
        layout.AddItem("По номер", _end);
        Controls.Add(layout);
        // Start is copied into End when End is still below it, so one number needs one entry.
        _start.EditValueChanged += (_, _) => { if (End < Start) End = Start; };
        DialogButtons.Add(this);
    }
}
