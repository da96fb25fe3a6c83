using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Velsabex.Forms.Utils;
using Velsabex.Utils;

namespace Velsabex.Forms;

/// <summary>
/// Lets the user pick rows from a list (for example, registry answers); <see cref="Result"/> holds
/// the selected rows, or the focused one when none is selected.
/// </summary>
public class ChooseItemForm<T> : XtraForm where T : class
{
    private readonly GridView _view = new();

    public List<T> Result { get; private set; } = [];

    public ChooseItemForm(List<T> items)
    {
        Text = "Выбор";
        ClientSize = new Size(900, 420);
        var grid = new GridControl { Dock = DockStyle.Fill, MainView = _view };
        _view.OptionsBehavior.Editable = false;
        _view.OptionsSelection.MultiSelect = true;
        _view.OptionsView.ShowGroupPanel = false;
        grid.DataSource = new BindingList<T>(items);
        Controls.Add(grid);
        DialogButtons.Add(this, () =>
        {
            Result = _view.GetSelectedFocusedRowsData<T>();
            return true;
        });
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        // A double click picks the row under the mouse and closes the dialog.
        _view.DoubleClick += (_, _) =>
        {
            if (_view.GetFocusedRowData<T>() is not { } row) return;
            Result = [row];
            DialogResult = DialogResult.OK;
        };
        Shown += (_, _) => _view.BestFitColumns();
    }
}
