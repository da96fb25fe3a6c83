/*
 * Fills a multi-select combo box with vehicle category records from the generic CRUD service when
 * the form loads, and on the button click collects the Id values of the checked items.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Velsabex.Utils;
using System.Linq;

namespace Velsabex.Forms
{
  public partial class TestForm : XtraForm
  {
    public TestForm()
    {
      InitializeComponent();
    }

    private void TestForm_Shown(object sender, EventArgs e)
    {

    }

    private async void TestForm_Load(object sender, EventArgs e)
    {
      checkedComboBoxEdit1.Properties.AllowMultiSelect = true;
      checkedComboBoxEdit1.Properties.SeparatorChar = ',';
      checkedComboBoxEdit1.Properties.DisplayMember = "Code";
      checkedComboBoxEdit1.Properties.ValueMember = "Id";
      var brands = await UiExts.GetCrudService<JalriTo.Vehicle.VehicleCategoryModel>().GetListAsync();

      checkedComboBoxEdit1.Properties.DataSource = brands;

    }

    private void simpleButton1_Click(object sender, EventArgs e)
    {
      // Each item's Value comes from the Id member named in ValueMember, so Cast<int> throws if
      // any checked Value is not a boxed int.
      var selectedIds = checkedComboBoxEdit1.Properties.Items
            .Where(i => i.CheckState == CheckState.Checked)
            .Select(i => i.Value)
            .Cast<int>()
            .ToList();
    }
  }

}
