// Stand-in for DevExpress.XtraEditors.BaseEdit (DevExpress can't be had): what grid cells and lookup
// popups need besides part 1's editor: giving an in-place editor its cell value without raising events.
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
