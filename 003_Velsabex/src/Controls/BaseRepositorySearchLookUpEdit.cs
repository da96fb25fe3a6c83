using System.Reflection;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using JalriTo;
using JalriTo.Attributes;
using Velsabex.Utils;

namespace Velsabex.Controls;

/// <summary>
/// Search lookup of records of T for grid cells and toolbar editors. Rows are read through the
/// options' CRUD service when created and reread when a drop-down opens after the query changed
/// (or always, with LoadDataOnPopup); the owner grid is repainted after each read so its cells show
/// the display texts.
/// </summary>
public class BaseRepositorySearchLookUpEdit<T> : RepositoryItemSearchLookUpEdit where T : BaseModel
{
    private readonly GridView? _ownerGridView;
    private readonly BindingSource _source = new() { DataSource = new BindingList<T>() };
    private string? _loadedQuery;

    public BaseSearchLookUpEditOptions<T> Options { get; }

    public BaseRepositorySearchLookUpEdit(GridView? ownerGridView, BaseSearchLookUpEditOptions<T>? options = null)
    {
        _ownerGridView = ownerGridView;
        Options = options ?? new BaseSearchLookUpEditOptions<T>();
        Options.CrudService ??= UiExts.GetCrudService<T>();
        DataSource = _source;
        ValueMember = Options.ValueMember;
        DisplayMember = Options.DisplayMember;
        NullText = Options.NullText;
        QueryPopUp += async (_, _) =>
        {
            if (Options.LoadDataOnPopup || _loadedQuery != QueryKey()) await LoadDataAsync();
        };
        _ = LoadDataAsync();
    }

    private string QueryKey() =>
        Options.QueryConditions + "|" + string.Join(";", Options.QueryParameters.Select(p => $"{p.Key}={p.Value}"));

    public async Task LoadDataAsync()
    {
        try
        {
            _loadedQuery = QueryKey();
            var rows = await Options.CrudService!.GetListAsync(Options.QueryConditions, Options.QueryParameters);
            _source.DataSource = new BindingList<T>(rows);
            SetColumns();
            _ownerGridView?.LayoutChanged();
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Hides service columns, Created/CreatedBy and the options' hidden ones, then applies the
    /// column order and sort of the options.
    /// </summary>
    private void SetColumns()
    {
        PopulateViewColumns();
        var hidden = typeof(T).GetProperties()
            .Where(p => p.GetCustomAttribute<BrowsableAttribute>() is { Browsable: false } ||
                        p.GetCustomAttribute<ColumnInvisibleAttribute>() is { ColumnInvisible: true })
            .Select(p => p.Name)
            .Concat([nameof(BaseModel.Created), nameof(BaseModel.CreatedBy)])
            .Concat(Options.Hidden ?? []);
        foreach (var name in hidden)
            if (View.Columns.ColumnByFieldName(name) is { } c) c.Visible = false;
        var index = 0;
        foreach (var name in Options.ColumnOrder ?? [])
            if (View.Columns.ColumnByFieldName(name) is { Visible: true } c) c.VisibleIndex = index++;
        foreach (var sort in Options.Sort ?? [])
            if (View.Columns.ColumnByFieldName(sort.Key) is { } c) c.SortOrder = sort.Value;
    }
}
