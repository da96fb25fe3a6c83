using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;

namespace Velsabex.Forms.Utils.Viewers;

/// <summary>
/// Shows a PDF file read-only.
/// </summary>
public class PdfViewForm : XtraForm
{
    private readonly PdfViewer _viewer = new() { Dock = DockStyle.Fill };
    private readonly string _filename;

    public PdfViewForm(string filename, string? title = null)
    {
        _filename = filename;
        Text = string.IsNullOrWhiteSpace(title) ? "Файл PDF" : title;
        ClientSize = new Size(900, 700);
        Controls.Add(_viewer);
        Load += OnLoad;
    }

    private void OnLoad(object? sender, EventArgs e)
    {
        try
        {
            _viewer.LoadDocument(_filename);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // A file that fails to load closes the viewer instead of leaving it empty.
            Close();
        }
    }
}
