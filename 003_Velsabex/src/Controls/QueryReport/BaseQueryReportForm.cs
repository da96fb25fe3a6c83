using System.Data.SqlClient;
using System.Reflection;
using Dapper;
using DevExpress.Spreadsheet;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using Velsabex.Controls.QueryReport.Attributes;
using Velsabex.Utils;

namespace Velsabex.Controls.QueryReport;

/// <summary>
/// A report over one SQL query: the model's [ReportSqlQuery] runs with the parameters model as its
/// parameters, and its rows fill a grid that can be exported to Excel. The parameter editors are
/// generated from TParams' properties in [Display(Order)] order ([ReportCustomControlType] picks
/// the editor); the grid's columns come from TModel ([ReportColumnHidden], [ReportColumnWidth],
/// [ReportColumnMaxWidth]).
/// </summary>
public class BaseQueryReportForm<TModel, TParams> : XtraForm
    where TModel : class
    where TParams : class, INotifyPropertyChanged, new()
{
    protected readonly GridControl gridCtrl = new() { Dock = DockStyle.Fill };
    protected readonly GridView gridVw = new();
    protected readonly LayoutControl layoutCtrl = new() { Dock = DockStyle.Top };
    protected LayoutControlGroup Root => layoutCtrl.Root;

    /// <summary>
    /// Values of the report's parameters, bound to the editors.
    /// </summary>
    protected TParams Parameters { get; } = new();

    /// <summary>
    /// Rows of the last build, after PreProcessDataAsync.
    /// </summary>
    protected List<TModel> Data { get; private set; } = [];

    /// <summary>
    /// Page orientation of the report when it is printed or exported.
    /// </summary>
    public bool Landscape { get; set; }

    /// <summary>
    /// Builds the report as soon as the form is shown, with the default parameters.
    /// </summary>
    public bool IsBuildReportOnShown { get; set; }

    /// <summary>
    /// A double click on a data cell, with the row and the cell's field name.
    /// </summary>
    public event Action<TModel, string>? OnCellDoubleClick;

    public BaseQueryReportForm()
    {
        Text = typeof(TModel).GetBusinessName();
        Size = new Size(1200, 700);
        gridCtrl.MainView = gridVw;
        gridVw.OptionsBehavior.Editable = false;
        gridVw.OptionsView.ShowGroupPanel = false;
        gridVw.OptionsView.EnableAppearanceOddRow = true;
        gridVw.OptionsView.EnableAppearanceEvenRow = true;
        gridVw.Appearance.EvenRow.BackColor = Color.AliceBlue;
        gridVw.OptionsFind.AlwaysVisible = true;
        // An empty list makes the columns, so derived forms can set them up in their constructors.
        gridCtrl.DataSource = new BindingList<TModel>();
        SetGridColumns();
        gridVw.DoubleClick += GridVwOnDoubleClick;

        SetControls();
        Controls.Add(gridCtrl);
        Controls.Add(new SplitterControl { Dock = DockStyle.Top });
        Controls.Add(layoutCtrl);
        KeyPreview = true;
        KeyDown += async (_, e) =>
        {
            if (e.KeyCode == Keys.F5) await BuildReportAsync();
        };
        Load += (_, _) => layoutCtrl.Height = layoutCtrl.Items.OfType<LayoutControlItem>()
            .Sum(i => Math.Max(i.Control?.Height ?? 0, 22) + 6) + 20;
        Shown += OnShownAsync;
    }

    private void SetGridColumns()
    {
        foreach (var prop in typeof(TModel).GetProperties())
        {
            if (gridVw.Columns.ColumnByFieldName(prop.Name) is not { } column) continue;
            column.Visible = prop.GetCustomAttribute<ReportColumnHiddenAttribute>() is not { Value: true };
            if (prop.GetCustomAttribute<ReportColumnWidthAttribute>() is { } width) column.Width = width.Value;
            if (prop.GetCustomAttribute<ReportColumnMaxWidthAttribute>() is { } maxWidth) column.MaxWidth = maxWidth.Value;
        }
    }

    /// <summary>
    /// Puts one editor per parameter and the build and export buttons in the layout.
    /// </summary>
    protected virtual void SetControls()
    {
        layoutCtrl.BeginUpdate();
        foreach (var prop in typeof(TParams).GetProperties()
                     .Where(p => p.CanWrite)
                     .OrderBy(p => p.GetCustomAttribute<DisplayAttribute>()?.GetOrder() ?? int.MaxValue))
        {
            var editor = CreateEditor(prop);
            editor.Name = prop.Name + "Edit";
            editor.DataBindings.Add("EditValue", Parameters, prop.Name, true, DataSourceUpdateMode.OnPropertyChanged);
            layoutCtrl.AddItem(prop.GetCustomAttribute<DisplayAttribute>()?.Name ?? prop.Name, editor);
        }

        var buttons = new FlowLayoutPanel { Height = 30, FlowDirection = FlowDirection.LeftToRight };
        foreach (var (text, image, action) in new (string, string, Func<Task>)[]
                 {
                     ("Сформировать", "office2013/actions/refresh_16x16.png", BuildReportAsync),
                     ("Выгрузить в Excel", "office2013/actions/download_16x16.png", ExportAsync),
                 })
        {
            var button = new SimpleButton { Text = text, Size = new Size(150, 25) };
            button.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(image);
            button.Click += async (_, _) => await action();
            buttons.Controls.Add(button);
        }
        layoutCtrl.AddItem("", buttons).TextVisible = false;
        layoutCtrl.EndUpdate();
    }

    /// <summary>
    /// The editor of a parameter: the [ReportCustomControlType] control, else one for its type.
    /// </summary>
    private static Control CreateEditor(PropertyInfo prop)
    {
        if (prop.GetCustomAttribute<ReportCustomControlTypeAttribute>() is { } custom)
            return (Control)Activator.CreateInstance(custom.Value)!;
        var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
        if (type == typeof(DateTime)) return new DateEdit();
        if (type == typeof(bool)) return new CheckEdit();
        if (type == typeof(int) || type == typeof(long) || type == typeof(decimal))
        {
            var spin = new SpinEdit();
            spin.Properties.IsFloatValue = type == typeof(decimal);
            return spin;
        }
        return new TextEdit();
    }

    private async void OnShownAsync(object? sender, EventArgs e)
    {
        try
        {
            foreach (var value in await GetParametersDefaultValuesAsync())
                Parameters.SetValue(value.Key, value.Value);
            await BeforeReportShownAsync();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        if (IsBuildReportOnShown) await BuildReportAsync();
    }

    /// <summary>
    /// Runs the query with the current parameters and shows its rows.
    /// </summary>
    protected async Task BuildReportAsync()
    {
        var sql = typeof(TModel).GetCustomAttribute<ReportSqlQueryAttribute>()?.Value
                  ?? throw new InvalidOperationException($"{typeof(TModel).Name} has no ReportSqlQuery attribute");
        Validate();
        gridVw.ShowLoadingPanel();
        try
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            var rows = (await db.QueryAsync<TModel>(sql, Parameters, commandTimeout: 600)).ToList();
            await PreProcessDataAsync(rows);
            Data = rows;
            gridCtrl.DataSource = new BindingList<TModel>(Data);
            await FillUnboundColumnsAsync();
            gridVw.BestFitColumns();
            foreach (var column in gridVw.Columns.Where(c => c.MaxWidth > 0 && c.Width > c.MaxWidth))
                column.Width = column.MaxWidth;
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка формирования отчета", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            gridVw.HideLoadingPanel();
        }
    }

    private async Task ExportAsync()
    {
        using var dialog = new SaveFileDialog
        {
            Filter = "Excel (*.xlsx)|*.xlsx",
            FileName = $"{Text} {DateTime.Now:yyyy-MM-dd}.xlsx",
            RestoreDirectory = true,
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            await ExportReportAsync(dialog.FileName);
            XtraMessageBox.Show($"Отчет сохранен в файл {dialog.FileName}", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка выгрузки отчета", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Writes the grid's visible columns and rows, as shown (filtered and sorted), to a workbook.
    /// </summary>
    protected virtual async Task ExportReportAsync(string filename)
    {
        using var workbook = new Workbook();
        var ws = workbook.Worksheets[0];
        ws.Name = Text.Length > 31 ? Text.Substring(0, 31) : Text;
        var columns = gridVw.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
        workbook.BeginUpdate();
        try
        {
            for (var c = 0; c < columns.Count; c++)
                ws.Cells[0, c].SetValue(columns[c].Caption);
            var header = ws.Range.FromLTRB(0, 0, Math.Max(columns.Count - 1, 0), 0);
            header.FillColor = Color.LightGray;
            header.Font.Bold = true;
            header.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;
            for (var r = 0; r < gridVw.RowCount; r++)
            {
                for (var c = 0; c < columns.Count; c++)
                {
                    var value = gridVw.GetRowCellValue(r, columns[c]);
                    ws.Cells[r + 1, c].SetValue(value is Enum e
                        ? e.GetAttribute<DisplayAttribute>()?.Name ?? e.ToString("G")
                        : value ?? "");
                }
            }
            ws.Columns.AutoFit(0, columns.Count);
        }
        finally
        {
            workbook.EndUpdate();
        }
        await workbook.SaveDocumentAsync(filename, DocumentFormat.OpenXml);
    }

    private void GridVwOnDoubleClick(object? sender, EventArgs e)
    {
        if (e is not DXMouseEventArgs me) return;
        var hit = gridVw.CalcHitInfo(me.Location);
        if (!hit.InDataRow || gridVw.GetRow(hit.RowHandle) is not TModel row) return;
        OnCellDoubleClick?.Invoke(row, hit.Column?.FieldName ?? "");
    }

    /// <summary>
    /// Values for the parameters, by property name, set before the report is first shown.
    /// </summary>
    protected virtual Task<Dictionary<string, object>> GetParametersDefaultValuesAsync() => Task.FromResult(new Dictionary<string, object>());

    /// <summary>
    /// Runs once when the form is shown, after the default parameters.
    /// </summary>
    protected virtual Task BeforeReportShownAsync() => Task.CompletedTask;

    /// <summary>
    /// Completes the query's rows before they are shown.
    /// </summary>
    protected virtual Task PreProcessDataAsync(List<TModel> data) => Task.CompletedTask;

    /// <summary>
    /// Adds or fills columns that are not in the query, after Data is set.
    /// </summary>
    protected virtual Task FillUnboundColumnsAsync() => Task.CompletedTask;
}
