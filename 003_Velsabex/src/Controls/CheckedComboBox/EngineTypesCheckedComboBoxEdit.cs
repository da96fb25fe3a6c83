/*
 * Multi-select dropdown listing the Mobile EngineType values, with a select-all item labelled Все
 * and commas between checked items. After the handle is created, LoadData maps each value to a
 * CodeNameModel and binds it, switching to the UI thread when needed. Failures go to the log and
 * to an error box instead of propagating.
 */
using JalriTo;
using Velsabex.Utils;
using DevExpress.XtraEditors;

namespace Velsabex.Controls.CheckedComboBox
{
    public class EngineTypesCheckedComboBoxEdit : CheckedComboBoxEdit
    {
        public EngineTypesCheckedComboBoxEdit()
        {
            Properties.DisplayMember = nameof(CodeNameModel.Name);
            Properties.ValueMember = nameof(CodeNameModel.Id);
            Properties.AllowMultiSelect = true;
            Properties.SeparatorChar = ',';
            Properties.SelectAllItemVisible = true;
            Properties.SelectAllItemCaption = "Все";

            // Waits for HandleCreated because Invoke needs a window handle; a recreated handle
            // triggers another load.
            HandleCreated += (_, _) => LoadData();
        }

        public void LoadData()
        {
            try
            {
                var data = Enum.GetValues(typeof(JalriTo.Mobile.EngineType))
                    .Cast<JalriTo.Mobile.EngineType>().Distinct()
                    .Select(e => new CodeNameModel { Id = Convert.ToInt32(e), Code = Convert.ToInt32(e).ToString(), Name = e.GetDisplayName() })
                    .ToList();

                // Off the UI thread the binding is marshalled through Invoke, since WinForms
                // controls must be changed on their own thread.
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
                DevExpress.XtraEditors.XtraMessageBox.Show($"Ошибка загрузки данных в {nameof(EngineTypesCheckedComboBoxEdit)}: " + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
