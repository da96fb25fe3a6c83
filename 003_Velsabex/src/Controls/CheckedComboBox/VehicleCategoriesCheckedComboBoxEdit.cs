/*
 * Multi-select dropdown of vehicle categories fetched from VehicleCategoriesService, showing each
 * category's Code and using its Id as the value, with a select-all item captioned Все. LoadData
 * runs when the window handle is created and binds on the UI thread via Invoke if needed. Errors
 * from fetching or binding are logged and reported in a message box.
 */
using Velsabex.Services;
using DevExpress.XtraEditors;

namespace Velsabex.Controls.CheckedComboBox
{
    public class VehicleCategoriesCheckedComboBoxEdit : CheckedComboBoxEdit
    {
        public VehicleCategoriesCheckedComboBoxEdit()
        {
            Properties.DisplayMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Code);
            Properties.ValueMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Id);
            Properties.AllowMultiSelect = true;
            Properties.SeparatorChar = ',';
            Properties.SelectAllItemVisible = true;
            Properties.SelectAllItemCaption = "Все";

            HandleCreated += (_, _) => LoadData();
        }

        public void LoadData()
        {
            // The service is created before the try, so only GetList and the binding fall under
            // the error handler.
            var service = new VehicleCategoriesService();
            try
            {
                // GetList is synchronous; when triggered by HandleCreated it runs on the UI
                // thread.
                var data = service.GetList();
                
                if (InvokeRequired)
                {
                    Invoke(() =>
                    {
                        Properties.DataSource = data;
                        Properties.DisplayMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Code);
                        Properties.ValueMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Id);
                    });
                }
                else
                {
                    Properties.DataSource = data;
                    Properties.DisplayMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Code);
                    Properties.ValueMember = nameof(JalriTo.Vehicle.VehicleCategoryModel.Id);
                }
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                DevExpress.XtraEditors.XtraMessageBox.Show($"Ошибка загрузки данных в {nameof(VehicleCategoriesCheckedComboBoxEdit)}: " + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
