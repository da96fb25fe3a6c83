/*
 * Multi-select dropdown offering the ClaimType values, with a select-all item captioned Все and
 * comma-separated text. LoadData turns each value into a CodeNameModel and binds the list once the
 * control has a window handle. Errors are logged and shown in a message box, never rethrown.
 */
using Velsabex.Utils;
using JalriTo.Parameters;
using DevExpress.XtraEditors;

namespace Velsabex.Controls.CheckedComboBox
{
    public class ClaimTypesCheckedComboBoxEdit : CheckedComboBoxEdit
    {
        public ClaimTypesCheckedComboBoxEdit()
        {
            Properties.DisplayMember = nameof(CodeNameModel.Name);
            Properties.ValueMember = nameof(CodeNameModel.Id);
            Properties.AllowMultiSelect = true;
            Properties.SeparatorChar = ',';
            Properties.SelectAllItemVisible = true;
            Properties.SelectAllItemCaption = "Все";

            // Deferred to HandleCreated so Invoke has a handle to marshal through; the event fires
            // again if the handle is recreated, which reloads the items.
            HandleCreated += (_, _) => LoadData();
        }

        public void LoadData()
        {
            try
            {
                // Distinct drops repeats that enum members sharing one number would produce; a
                // member valued 3 becomes Id 3, Code "3", with Name from GetDisplayName.
                var data = Enum.GetValues(typeof(ClaimType))
                    .Cast<ClaimType>().Distinct()
                    .Select(e => new CodeNameModel { Id = Convert.ToInt32(e), Code = Convert.ToInt32(e).ToString(), Name = e.GetDisplayName() })
                    .ToList();

                if (InvokeRequired)
                {
                    Invoke(() =>
                    {
                        Properties.DataSource = data;
                        Properties.DisplayMember = nameof(CodeNameModel.Name);
                        Properties.ValueMember = nameof(CodeNameModel.Id);
                    });
                }
                else
                {
                    Properties.DataSource = data;
                    Properties.DisplayMember = nameof(CodeNameModel.Name);
                    Properties.ValueMember = nameof(CodeNameModel.Id);
                }
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                DevExpress.XtraEditors.XtraMessageBox.Show($"Ошибка загрузки данных в {nameof(ClaimTypesCheckedComboBoxEdit)}: " + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
