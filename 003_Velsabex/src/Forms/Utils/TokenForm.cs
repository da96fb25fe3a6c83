/*
 * Dialog that asks for a token. Apply stores non-blank input in Token and closes the form with OK,
 * while Cancel closes it with Cancel and leaves Token unchanged.
 */
using System.ComponentModel;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Utils;

public partial class TokenForm : XtraForm
{
    /// <summary>
    /// токен
    /// </summary>
    [DefaultValue("")]
    public string? Token { get; set; }

    public TokenForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// событие нажатия кнопки Отмена
    /// </summary>
    private void CancelBtn_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// событие нажатия кнопки Применить
    /// </summary>
    private void ApplyBtn_Click(object sender, EventArgs e)
    {
        // The form is disabled during the check and enabled again in finally, even when the check
        // fails.
        Enabled = false;
        try
        {
            // Empty or whitespace-only input goes to the catch block: it is logged, a message is
            // shown, and the dialog stays open without a result.
            if (string.IsNullOrWhiteSpace(TokenEdt.Text))
            {
                throw new Exception("Введите токен");
            }

            Token = TokenEdt.Text;
            DialogResult = DialogResult.OK;

            Close();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show("Ошибка: " + ex.Message);
        }
        finally
        {
            Enabled = true;
        }
    }
}
