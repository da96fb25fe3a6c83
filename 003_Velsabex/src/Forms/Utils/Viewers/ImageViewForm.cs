using DevExpress.XtraEditors;

namespace Velsabex.Forms.Utils.Viewers;

/// <summary>
/// Shows an image file scaled to the window.
/// </summary>
public class ImageViewForm : XtraForm
{
    private readonly PictureEdit _picture = new() { Dock = DockStyle.Fill, ReadOnly = true };
    private readonly string _filename;

    public ImageViewForm(string filename, string? title = null)
    {
        _filename = filename;
        Text = string.IsNullOrWhiteSpace(title) ? "Изображение" : title;
        ClientSize = new Size(900, 700);
        Controls.Add(_picture);
        Load += OnLoad;
    }

    private void OnLoad(object? sender, EventArgs e)
    {
        try
        {
            // The bytes are read whole so the file is not kept locked while the viewer is open.
            _picture.EditValue = File.ReadAllBytes(_filename);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Close();
        }
    }
}
