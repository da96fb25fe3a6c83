// Stand-in for DevExpress.XtraEditors.BaseEdit (DevExpress can't be had): what grid cells and lookup
// popups need besides the editor in BaseEdit.cs: giving an in-place editor its cell value without raising events.
namespace DevExpress.XtraEditors
{
    public partial class BaseEdit
    {
        internal void SetEditValueQuietly(object? value)
        {
            editValue = value;
            UpdateDisplay();
        }
    }
}
