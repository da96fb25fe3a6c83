/*
 * Read-only viewer window that loads one spreadsheet file when the form loads. A load error is
 * logged, shown to the user, and closes the window.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraSpreadsheet;

namespace Velsabex.Forms.Utils.Viewers;

/// <summary>
/// Shows a spreadsheet file read-only.
/// </summary>
public class ExcelViewForm : XtraForm
{
    private readonly SpreadsheetControl _spreadsheet = new() { Dock = DockStyle.Fill, ReadOnly = true };
    private readonly string _filename;

    public ExcelViewForm(string filename, string? title = null)
    {
        _filename = filename;
        Text = string.IsNullOrWhiteSpace(title) ? "Файл Excel" : title;
        ClientSize = new Size(900, 700);
        Controls.Add(_spreadsheet);
        Load += OnLoad;
    }

    private void OnLoad(object? sender, EventArgs e)
    {
        try
        {
            _spreadsheet.LoadDocument(_filename);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // A file that cannot be read leaves no empty viewer open.
            Close();
        }
    }
}
