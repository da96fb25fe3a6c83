using DevExpress.XtraEditors;

namespace Velsabex.Forms.Utils;

/// <summary>
/// The OK and Cancel buttons at the bottom of the small input dialogs.
/// </summary>
internal static class DialogButtons
{
    /// <summary>
    /// OK closes with DialogResult.OK only when <paramref name="accept"/> agrees (it shows its own
    /// message otherwise); Cancel and Esc close with Cancel.
    /// </summary>
    public static PanelControl Add(Form form, Func<bool>? accept = null)
    {
        var panel = new PanelControl { Dock = DockStyle.Bottom, Height = 40 };
        var ok = new SimpleButton { Text = "OK", Size = new Size(90, 25) };
        var cancel = new SimpleButton { Text = "Отмена", Size = new Size(90, 25), DialogResult = DialogResult.Cancel };
        ok.Click += (_, _) =>
        {
            if (accept != null && !accept()) return;
            form.DialogResult = DialogResult.OK;
        };
        panel.Controls.Add(ok);
        panel.Controls.Add(cancel);
        panel.Resize += (_, _) =>
        {
            cancel.Location = new Point(panel.Width - cancel.Width - 8, 8);
            ok.Location = new Point(cancel.Left - ok.Width - 8, 8);
        };
        form.Controls.Add(panel);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        form.StartPosition = FormStartPosition.CenterParent;
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.MinimizeBox = form.MaximizeBox = false;
        form.ShowInTaskbar = false;
        return panel;
    }
}
