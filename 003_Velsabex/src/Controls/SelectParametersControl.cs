/*
 * Edits an ordered list of parameter rows for one report and the current database login. LoadAsync
 * fills Data, the buttons add, remove and reorder rows only in memory, and SaveAsync writes the
 * list back. ReportName must be set before loading, adding or saving, because all three use it.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using JalriTo.Parameters;
using Velsabex.LookUps;
using Velsabex.Utils;

namespace Velsabex.Controls;

/// <summary>
/// The parameters a user adds as extra columns of a report, in order; kept per user and report in
/// select_parameters.
/// </summary>
public class SelectParametersControl : XtraUserControl
{
    private readonly GridControl _grid = new() { Dock = DockStyle.Fill };
    private readonly GridView _view = new();
    /// <summary>
    /// Rows removed since the last load or save; they wait here until SaveAsync deletes the stored
    /// ones.
    /// </summary>
    private readonly List<SelectParameterNoModel> _deleted = [];

    public string ReportName { get; set; } = "";

    public BindingList<SelectParameterNoModel> Data { get; } = new();

    public SelectParametersControl()
    {
        Size = new Size(500, 140);
        _grid.MainView = _view;
        _view.OptionsBehavior.Editable = false;
        _view.OptionsView.ShowGroupPanel = false;
        _view.OptionsView.ShowIndicator = false;
        // The grid is bound to Data, so adding, removing and moving items in Data changes the grid
        // rows directly.
        _grid.DataSource = Data;
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 110, FlowDirection = FlowDirection.TopDown };
        foreach (var (text, action) in new (string, Action)[]
                 {
                     ("Добавить", Add), ("Удалить", Remove), ("Вверх", () => MoveFocused(-1)), ("Вниз", () => MoveFocused(1)),
                 })
        {
            var button = new SimpleButton { Text = text, Size = new Size(100, 23) };
            button.Click += (_, _) => action();
            buttons.Controls.Add(button);
        }
        Controls.Add(_grid);
        Controls.Add(buttons);
    }

    /// <summary>
    /// Shows the parameter's name and tag only.
    /// </summary>
    public void SetColumns()
    {
        // PopulateColumns builds a column for each field of the row type, and then every column
        // except Name and Tag is hidden.
        _view.PopulateColumns();
        foreach (var column in _view.Columns)
            column.Visible = column.FieldName is nameof(SelectParameterNoModel.Name) or nameof(SelectParameterNoModel.Tag);
    }

    /// <summary>
    /// Reads the current user's choice for the report.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            // SUSER_SNAME() is the SQL Server login of the connection, so each login reads only
            // its own rows; ordering by ReportSort, Id restores the saved order.
            var rows = await UiExts.GetCrudService<SelectParameterNoModel>().GetListAsync(
                "ReportName = @ReportName AND CreatedBy = SUSER_SNAME()", new { ReportName }, null, "ReportSort, Id");
            // Pending removals are dropped together with the old rows, since they belong to the
            // list being replaced.
            _deleted.Clear();
            Data.Clear();
            Data.AddRange(rows);
            SetColumns();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Stores the choice: removed rows are deleted, the others written with their order.
    /// </summary>
    public async Task SaveAsync()
    {
        try
        {
            var crud = UiExts.GetCrudService<SelectParameterNoModel>();
            // A row that was added and removed before any save has no stored Id, so it is only
            // forgotten.
            foreach (var row in _deleted.Where(r => r.Id > 0))
                await crud.DeleteAsync(row.Id);
            _deleted.Clear();
            for (var i = 0; i < Data.Count; i++)
            {
                var row = Data[i];
                row.ReportName = ReportName;
                // The list position becomes the stored order: three rows are saved with ReportSort
                // 0, 1 and 2.
                row.ReportSort = i;
                // The Id returned by the insert is kept on the row, so the next save updates that
                // row instead of inserting it again.
                if (row.Id > 0) await crud.UpdateAsync(row);
                else row.Id = await crud.InsertAsync(row);
            }
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка сохранения параметров отчета", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private async void Add()
    {
        try
        {
            using var box = new ParametersTreeLookUpEdit(ParameterPickerOptions.Create(UiExts.GetCrudService<ParameterModel>(), " IsActive = 1 "));
            // Closing the box or choosing nothing gives no int, and the method then ends without
            // changes.
            if (XtraInputBox.Show(new XtraInputBoxArgs { Caption = "Выберите параметр", Prompt = "Параметр", DefaultButtonIndex = 0, Editor = box }) is not int id)
                return;
            // A parameter that is already in the list is not added a second time.
            if (Data.Any(d => d.ParameterId == id)) return;
            var parameter = await UiExts.GetCrudService<ParameterModel>().GetAsync(id);
            if (parameter == null) return;
            Data.Add(new SelectParameterNoModel
            {
                ParameterId = parameter.Id,
                Name = parameter.Name,
                Tag = parameter.Tag,
                Type = parameter.Type,
                ReportName = ReportName,
            });
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка добавления параметра", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void Remove()
    {
        if (_view.GetFocusedRowData<SelectParameterNoModel>() is not { } row) return;
        _deleted.Add(row);
        Data.Remove(row);
    }

    private void MoveFocused(int step)
    {
        if (_view.GetFocusedRowData<SelectParameterNoModel>() is not { } row) return;
        var index = Data.IndexOf(row);
        var target = index + step;
        // Moving the first row up or the last row down does nothing.
        if (target < 0 || target >= Data.Count) return;
        Data.RemoveAt(index);
        Data.Insert(target, row);
        // Focus follows the moved row, so repeated clicks keep moving the same row.
        _view.FocusedRowHandle = target;
    }
}
