/*
 * Shows a Word-style document in a rich edit control. The document is loaded when the form loads,
 * from either the file path or the byte array given to the constructor.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraRichEdit;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Utils.Viewers;

public partial class WordViewForm : XtraForm
{
    /// <summary>
    /// Each constructor sets at most one of _filename and _data, and Load prefers the path.
    /// </summary>
    private readonly string _filename;
    private readonly byte[] _data;
    private readonly string _title;

    public WordViewForm()
    {
        InitializeComponent();
    }

    public WordViewForm(string filename, string title = null)
    {
        InitializeComponent();
        _filename = filename;
        _data = null;
        _title = title;
    }

    public WordViewForm(byte[] data, string title = null)
    {
        InitializeComponent();
        _filename = null;
        _data = data;
        _title = title;
    }

    private void WordViewForm_Load(object sender, EventArgs e)
    {
        try
        {
            Text = string.IsNullOrWhiteSpace(_title) ? "Файл Word" : _title;

            // A blank path falls back to the bytes. With neither a path nor bytes, the editor
            // stays empty.
            if (!string.IsNullOrWhiteSpace(_filename))
            {
                richEditControl1.LoadDocument(_filename);
            }
            else if (_data != null && _data.Length > 0)
            {
                richEditControl1.LoadDocument(_data);
            }
        }
        catch (Exception ex)
        {
            // Any load error is logged and shown, and the form then closes instead of showing a
            // partly loaded document.
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);

            Close();
        }
    }
}
