/*
 * Shows the parameter rows of one master record in a grid, lets the user edit their values and
 * writes them back through an entity service. LoadAsync records the master id, and LoadDataAsync
 * fetches that master's rows into a BindingList, which feeds the grid through a BindingSource.
 * FillAsync adds rows, either copied from another master or created from the active parameters of
 * the catalog. SaveAsync posts the open editor, then inserts or updates each row under the given
 * master id. The Value cell's editor is chosen per row from the parameter type, and optional
 * dictionaries supply display names, a path line under the grid with tooltips, and an ordering
 * that puts unfilled rows first.
 */
using JalriTo.Parameters;
using Velsabex.LookUps;
using JalriTo;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Newtonsoft.Json;
using NLog;
using JalriTo;
using NameCaseLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;

namespace Velsabex.Controls;

/// <summary>
/// T must derive from BaseEntityParameterModel and have a parameterless constructor, because
/// FillAsync and CreateBtn_Click build new T rows from catalog parameters.
/// </summary>
public class ParametersListControl<T> : XtraUserControl, IRecordFormAddService, IParametersValuesHost where T : BaseEntityParameterModel, new()
{
    /// <summary>
    /// Resolved per T in InitSource; every read, insert, update and delete of rows goes through it.
    /// </summary>
    protected IBaseEntityParameterService<T> Crud;

    /// <summary>
    /// The single store of rows. LoadDataAsync and SortUnfilledFirst replace its contents in place,
    /// so outside holders of this reference keep seeing the current rows.
    /// </summary>
    public BindingList<T> BindingList = new();

    /// <summary>
    /// Sits between BindingList and the grid; DeleteAsync removes rows through it so the list and
    /// the grid change together.
    /// </summary>
    protected BindingSource BindingSource = new();

    /// <summary>
    /// Returns the same BindingList instance typed as the base model, not a copy.
    /// </summary>
    public IReadOnlyList<BaseEntityParameterModel> ParameterRows => BindingList;

    /// <summary>
    /// Fires whenever the bound parameter list raises ListChanged.
    /// </summary>
    public event EventHandler? ListChanged;

    /// <summary>
    /// Stays null until LoadAsync runs; while it is null, LoadDataAsync returns without querying.
    /// </summary>
    protected int? MasterId;
    /// <summary>
    /// Called by GetFillParameters on every catalog query. When it is null or returns null, the
    /// date and view filters are off.
    /// </summary>
    public Func<ParameterFillListControlFillPayload>? DatedAction;

    /// <summary>
    /// OnLoad hides every grid column whose FieldName is not in this set.
    /// </summary>
    protected HashSet<string> VisibleFields = new()
    {
        nameof(BaseEntityParameterModel.ParameterName),
        nameof(BaseEntityParameterModel.Value),
        nameof(INotApplicableRow.NotApplicable)
    };
    /// <summary>
    /// The constructors leave this non-null; a null argument is replaced with default options.
    /// </summary>
    public BaseRecordFormParametersOptions Options;

    /// <summary>
    /// Когда задано — список упорядочен: сначала незаполненные строки, затем по порядку индикатора.
    /// Задаётся через SortUnfilledFirst.
    /// </summary>
    private IReadOnlyDictionary<int, int>? _unfilledFirstOrder;

    /// <summary>
    /// Полный путь параметра по Id. null — строка пути и тултип не показываются.
    /// Путь показывается строкой под гридом и тултипом на названии параметра.
    /// </summary>
    private IReadOnlyDictionary<int, string>? _paths;
    /// <summary>
    /// Created on the first non-null assignment of ParameterContextPaths and kept after that.
    /// </summary>
    private ToolTipController? _pathTooltip;
    private Label? _contextLine;
    /// <summary>
    /// The label's height doubles as its on/off switch: 0 means hidden, and UpdateContextLine then
    /// skips the update.
    /// </summary>
    private const int ContextLineHeight = 40;

    /// <summary>
    /// Used only when HighlightUnfilledRows is set; otherwise rows alternate between the two colors
    /// below.
    /// </summary>
    private static readonly Color UnfilledRowColor = Color.FromArgb(255, 249, 196);
    private static readonly Color OddRowColor = Color.White;
    private static readonly Color EvenRowColor = Color.AliceBlue;

    private System.ComponentModel.IContainer components = null;
    private GridControl GridCtrl;
    private GridView GridVw;
    private PanelControl panelControl1;
    private SimpleButton FillBtn;
    private SimpleButton CreateBtn;
    private SimpleButton RefreshBtn;

    /// <summary>
    /// Uses default options. InitSource needs the grid objects that InitializeComponent creates, so
    /// it must run second.
    /// </summary>
    public ParametersListControl()
    {
        InitializeComponent();
        Options = new BaseRecordFormParametersOptions();
        InitSource();
    }

    public ParametersListControl(BaseRecordFormParametersOptions options)
    {
        InitializeComponent();
        Options = options ?? new BaseRecordFormParametersOptions();
        InitSource();
    }

    /// <summary>
    /// Binds the list to the grid, subscribes the view events and creates the hidden path label.
    /// Column-level setup that needs the grid's columns is done later, in OnLoad.
    /// </summary>
    protected void InitSource()
    {
        Crud = UiExts.GetEntityService<T>();


        // Binding chain: BindingList → BindingSource → GridCtrl, so edits in the grid land
        // directly on the T objects.
        BindingSource.DataSource = BindingList;
        GridCtrl.DataSource = BindingSource;
        GridVw.CustomRowCellEdit += GridVwOnCustomRowCellEdit;
        GridVw.CellValueChanged += GridVwOnCellValueChanged;
        GridVw.CustomColumnDisplayText += GridVwOnCustomColumnDisplayText;
        GridVw.RowStyle += GridVwOnRowStyle;
        GridVw.OptionsView.ShowIndicator = false;
        GridVw.OptionsView.ShowGroupPanel = false;
        GridVw.ShowFindPanel();

        Load += OnLoad;

        // The name column may be absent at this point, hence the null check; when present, its
        // cells are display-only.
        var nameColumn = GridVw.Columns.ColumnByFieldName(nameof(BaseEntityParameterModel.ParameterName));
        if (nameColumn is not null)
        {
            nameColumn.OptionsColumn.AllowEdit = false;
        }

        // Re-raises every list change, including each Clear and each Add, unless the caller has
        // turned off RaiseListChangedEvents for a batch.
        BindingList.ListChanged += (_, _) => ListChanged?.Invoke(this, EventArgs.Empty);

        LogicalName = Options?.LogicalName;

        // The label starts with height 0, so it stays invisible until ParameterContextPaths is
        // given a value.
        CreateContextLine();
    }

    protected virtual void OnLoad(object? sender, EventArgs e)
    {
        // Runs at Load time, after the columns exist. NotApplicable is in VisibleFields, so it
        // survives this pass when the row type has it.
        foreach (GridColumn column in GridVw.Columns)
        {
            if (!VisibleFields.Contains(column.FieldName))
            {
                column.Visible = false;
            }
        }

        ConfigureNotApplicableColumn();
    }

    /// <summary>
    /// Настраивает колонку «Не применяется», если она есть в гриде.
    /// </summary>
    private void ConfigureNotApplicableColumn()
    {
        // Row types without the NotApplicable property produce no such column, and the method
        // returns.
        var column = GridVw.Columns.ColumnByFieldName(nameof(INotApplicableRow.NotApplicable));
        if (column is null)
        {
            return;
        }
        column.Caption = "Не применяется";
        column.Width = 110;
        column.OptionsColumn.FixedWidth = true;
        // Setting the index to the column count puts the check column after all other visible
        // columns.
        column.VisibleIndex = GridVw.Columns.Count;
        column.ColumnEdit = new RepositoryItemCheckEdit();
    }

    /// <summary>
    /// recordIdToMove names the row Id to focus after loading. useRefresh turns off per-row list
    /// events during the reload and replaces them with one ResetBindings at the end.
    /// </summary>
    public async Task LoadDataAsync(int? recordIdToMove = null, IDbTransaction? transaction = null, bool useRefresh = false)
    {
        if (!MasterId.HasValue)
        {
            return;
        }

        GridVw.ShowLoadingPanel();

        try
        {
            // Refreshes the set of multiline parameters before binding, so display text and
            // editors built for the new rows use the current set.
            await MultilineParameters.RefreshAsync(transaction);

            // The condition is passed as a SQL fragment, and MasterId is bound as a parameter
            // through the anonymous object.
            var result = await Crud.GetListAsync(" MasterId = @MasterId", new { MasterId }, transaction);

            // Applied only after SortUnfilledFirst has been called at least once, so later reloads
            // keep the same ordering.
            if (_unfilledFirstOrder is not null)
            {
                result = OrderUnfilledFirst(result);
            }

            if (useRefresh)
                BindingList.RaiseListChangedEvents = false;
            
            // Replaces the rows rather than merging them; rows added but not yet saved are lost on
            // reload.
            BindingList.Clear();
            BindingList.AddRange(result);

            if (recordIdToMove is not null)
            {
                // Looks the Id up in the view. A missing Id, or no Id given, falls back to the
                // first row.
                var handle = GridVw.LocateByValue(nameof(BaseEntityParameterModel.Id), recordIdToMove);
                if (handle != GridControl.InvalidRowHandle)
                {
                    GridVw.FocusedRowHandle = handle;
                }
                else
                {
                    GridVw.MoveFirst();
                }
            }
            else
            {
                GridVw.MoveFirst();
            }
        }
        catch (Exception e)
        {
            // A failure is logged and shown but not rethrown; the list may already be cleared at
            // that point.
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs even after a failure, so events are never left off and the grid resynchronises
            // with whatever the list holds.
            if (useRefresh)
            {
                BindingList.RaiseListChangedEvents = true;
                BindingList.ResetBindings();
            }

            GridVw.HideLoadingPanel();
        }
    }

    [DefaultValue("")] public string LogicalName { get; set; }

    /// <summary>
    /// PostEditor runs first so a value still in an open cell editor reaches its row before
    /// writing. Rows with Id &gt; 0 are updated. The others are inserted, and the returned Id is
    /// stored so a second save updates them instead of inserting again. An exception stops the
    /// loop, and rows already written stay written unless the transaction is rolled back.
    /// </summary>
    public virtual async Task SaveAsync(int masterId, IDbTransaction? transaction = null)
    {
        GridVw.PostEditor();

        foreach (var parameter in BindingList)
        {
            parameter.MasterId = masterId;
            if (parameter.Id > 0)
            {
                await Crud.UpdateAsync(parameter, transaction);
            }
            else
            {
                parameter.Id = await Crud.InsertAsync(parameter, transaction);
            }
        }
    }

    // Даты раньше 01.01.1800 приводятся к 01.01.1800.
    protected virtual ParameterFillListControlFillPayload? GetFillParameters()
    {
        // The clamp changes the Dated property of the payload object itself, so the supplier's
        // object is modified too; for example, a year-1700 date comes back as 1 January 1800.
        var payload = DatedAction?.Invoke();
        if (payload == null)
        {
            return null;
        }

        if (payload.Dated is not null && payload.Dated < new DateTime(1800, 1, 1))
        {
            payload.Dated = new DateTime(1800, 1, 1);
        }
        return payload;
    }

    public virtual async Task FillAsync(int? initialRecord = null, IDbTransaction? transaction = null)
    {
        // Uses the same refresh as LoadDataAsync, so new rows get the correct editors and display
        // text.
        await MultilineParameters.RefreshAsync(transaction);

        var parameterService = new ParametersService();

        // The pattern `is > 0` is false for null, 0 and negative ids, which selects the catalog
        // branch.
        if (initialRecord is > 0)
        {
            // Reads the rows of master initialRecord, skipping those whose parameter's Source
            // equals SourceType.Confirmation; the subquery links through the row's ParameterId.
            var data = await Crud.GetListAsync(
                $"""
                  {nameof(BaseEntityParameterModel.MasterId)} = @{nameof(initialRecord)}
                 AND NOT EXISTS
                  (SELECT NULL
                   FROM parameters p
                   WHERE p.Id = x.{nameof(BaseEntityParameterModel.ParameterId)}
                     AND p.{nameof(ParameterModel.Source)} = {(int)SourceType.Confirmation:D})
                 """,
                new { initialRecord },
                transaction);
            // Zeroing Id and MasterId turns the copies into new rows: SaveAsync will insert them
            // and attach them to its own master id. This branch adds the copies without checking
            // for ParameterIds already in the list.
            foreach (var rowData in data)
            {
                rowData.Id = 0;
                rowData.MasterId = 0;
                
                BindingList.Add(rowData);
            }
        }
        else
        {
            // "1=1" is a neutral start so the AND conditions below always have something to attach
            // to. With SourceTypes {1, 3}, for example, it becomes "Source in (1,3)".
            string query = $" 1=1 ";

            if (Options.SourceTypes.Any())
            {
                var sources = Options.SourceTypes.Select(s => (int)s);
                query = $" {nameof(ParameterModel.Source)} in ({String.Join(',', sources)}) ";
            }
            
            var fillParameters = GetFillParameters();
            // A null @dated disables the date check. Otherwise a parameter qualifies when Start ≤
            // @dated ≤ Expired; a null Expired becomes @dated itself, so only Start limits it. A
            // null @view accepts any ParameterView.
            var newRows = await parameterService.GetListAsync(
                $" {query} AND IsActive = 1 AND (@dated IS NULL OR (@dated BETWEEN [Start] AND isnull (Expired, @dated)))  AND (@view IS NULL OR (@view = ParameterView)) ",
                new { dated = fillParameters?.Dated, view = fillParameters?.ParameterView },
                transaction);
            // The hook receives the catalog rows and may drop or reorder them before any rows are
            // created.
            if (FillParametersFilter != null)
            {
                newRows = await FillParametersFilter(newRows);
            }

            foreach (var row in newRows)
            {
                // Parameters already present are skipped by ParameterId, so pressing Fill
                // repeatedly adds only the missing ones.
                if (BindingList.FirstOrDefault(f => f.ParameterId == row.Id) != null) continue;

                // Copies the catalog attributes that drive editor choice and validation. Value
                // starts null, so the row counts as unfilled, and Id stays 0, so SaveAsync inserts
                // it.
                var newRow = new T
                {
                    ParameterId = row.Id,
                    ParameterName = row.Name,
                    ParameterType = row.Type,
                    ParameterFraction = row.Fraction,
                    ParameterComboValues = row.ComboValues,
                    Sort = row.Sort,
                    Value = null,
                    OutputFormat = row.OutputFormat,
                    RangeFrom = row.RangeFrom,
                    RangeTo = row.RangeTo
                };
                BindingList.Add(newRow);
            }
        }
    }


    public virtual async Task LoadAsync(int masterId, IDbTransaction? transaction = null)
    {
        MasterId = masterId;

        await LoadDataAsync(transaction: transaction);
    }

    /// <summary>
    /// Because this handler is async void, its exceptions must be caught here. When
    /// FillButtonAction is set, it replaces the built-in fill completely. The finally still calls
    /// HideLoadingPanel on that path, even though no panel was shown.
    /// </summary>
    private async void FillBtn_Click(object? sender, EventArgs e)
    {
        try
        {
            if (FillButtonAction != null)
            {
                await FillButtonAction.Invoke();
                return;
            }
            
            GridVw.ShowLoadingPanel();
            await FillAsync();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<Task>? FillButtonAction { get; set; }

    /// <summary>
    /// Optional post-filter applied to the freshly loaded parameter rows in FillAsync.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Func<List<ParameterModel>, Task<List<ParameterModel>>>? FillParametersFilter { get; set; }

    /// <summary>
    /// LoadDataAsync catches its own errors. useRefresh keeps the reload to a single grid reset
    /// instead of one change per row.
    /// </summary>
    private async void RefreshBtn_Click(object? sender, EventArgs e)
    {
        await LoadDataAsync(useRefresh: true);
    }

    // Repaints the rows without reloading the data.
    public void RefreshRows() => GridVw.RefreshData();

    /// <summary>
    /// Переупорядочивает список: незаполненные строки выше заполненных, внутри — по порядку
    /// индикатора, затем по ParameterId.
    /// </summary>
    public void SortUnfilledFirst(IReadOnlyDictionary<int, int> indicatorOrder)
    {
        // Stores the order even when there are too few rows to sort, so later LoadDataAsync calls
        // apply it. A null argument becomes an empty map: every row then ranks as int.MaxValue and
        // falls back to ParameterId.
        _unfilledFirstOrder = indicatorOrder ?? new Dictionary<int, int>();

        if (BindingList.Count < 2)
        {
            return;
        }

        // Зафиксировать значение открытого редактора до сортировки.
        GridVw.PostEditor();

        var sorted = OrderUnfilledFirst(BindingList);

        // Accepts the reordered list only when no rows were lost or gained in sorting.
        if (sorted.Count != BindingList.Count)
        {
            return;
        }

        // Clears and refills with events off, then sends one ResetBindings, so ListChanged
        // subscribers see a single reset instead of one event per row.
        BindingList.RaiseListChangedEvents = false;
        BindingList.Clear();
        BindingList.AddRange(sorted);
        BindingList.RaiseListChangedEvents = true;
        BindingList.ResetBindings();
        GridVw.MoveFirst();
    }

    /// <summary>
    /// Needs _unfilledFirstOrder to be set, and both callers guarantee that. Example: A(Id 5,
    /// filled), B(Id 7, unfilled, order 2), C(Id 3, unfilled, no entry) sort to B (0, 2), C (0,
    /// MaxValue), A (1, …).
    /// </summary>
    private List<T> OrderUnfilledFirst(IEnumerable<T> rows) =>
        rows.OrderBy(r => IsRowFilled(r) ? 1 : 0)
            .ThenBy(r => _unfilledFirstOrder.TryGetValue(r.ParameterId, out var order) ? order : int.MaxValue)
            .ThenBy(r => r.ParameterId)
            .ToList();

    /// <summary>
    /// Строка заполнена, если значение не пустое или она помечена «не применяется».
    /// </summary>
    private static bool IsRowFilled(BaseEntityParameterModel row) =>
        !(row.Value is null || string.IsNullOrWhiteSpace(row.Value.ToString()))
        || (row is INotApplicableRow { NotApplicable: true });

    /// <summary>
    /// Подсвечивать незаполненные строки.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool HighlightUnfilledRows { get; set; }

    /// <summary>
    /// Фон строки: незаполненные — подсветка, остальные — чередование цветов.
    /// </summary>
    private void GridVwOnRowStyle(object? sender, RowStyleEventArgs e)
    {
        // Negative handles are not data rows and keep their default appearance.
        if (e.RowHandle < 0)
        {
            return;
        }

        // IsRowFilled treats null or whitespace text as empty, so "  " is unfilled. A Boolean
        // false becomes "False" and counts as filled. A checked NotApplicable also counts as
        // filled.
        var unfilled = HighlightUnfilledRows && GridVw.GetRow(e.RowHandle) is BaseEntityParameterModel row && !IsRowFilled(row);
        // Alternation follows the row handle: handle 0 gets OddRowColor (white), and handle 1 gets
        // EvenRowColor.
        e.Appearance.BackColor = unfilled
            ? UnfilledRowColor
            : e.RowHandle % 2 == 0
                ? OddRowColor
                : EvenRowColor;
        e.Appearance.Options.UseBackColor = true;
    }

    /// <summary>
    /// Отображаемые имена параметров по ParameterId; заменяют название в колонке параметра.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyDictionary<int, string>? ParameterDisplayNames { get; set; }

    /// <summary>
    /// Two rewrites. First, text and combo values of multiline parameters are collapsed for the
    /// cell by MultilineText.ForCell. Second, ParameterDisplayNames replaces the name text. The
    /// index checks keep BindingList access in range, and an empty display name leaves the stored
    /// name shown.
    /// </summary>
    private void GridVwOnCustomColumnDisplayText(object? sender, CustomColumnDisplayTextEventArgs e)
    {
        // Многострочные значения показываются в ячейке в одну строку.
        if (e.Column.FieldName == nameof(BaseEntityParameterModel.Value)
            && e.ListSourceRowIndex >= 0 && e.ListSourceRowIndex < BindingList.Count
            && BindingList[e.ListSourceRowIndex] is { ParameterType: ParameterType.Text or ParameterType.Combo } valuedRow
            && MultilineParameters.Contains(valuedRow.ParameterId)
            && e.Value is string multilineText)
        {
            e.DisplayText = MultilineText.ForCell(multilineText);
            return;
        }

        if (ParameterDisplayNames is null
            || e.Column.FieldName != nameof(BaseEntityParameterModel.ParameterName)
            || e.ListSourceRowIndex < 0
            || e.ListSourceRowIndex >= BindingList.Count)
        {
            return;
        }

        if (ParameterDisplayNames.TryGetValue(BindingList[e.ListSourceRowIndex].ParameterId, out var displayName)
            && !string.IsNullOrEmpty(displayName))
        {
            e.DisplayText = displayName;
        }
    }

    /// <summary>
    /// Полные пути параметров по ParameterId: строка под гридом для текущей строки
    /// и тултип на ячейке названия.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyDictionary<int, string>? ParameterContextPaths
    {
        // Assigning null only zeroes the label height; the tooltip controller stays attached, and
        // PathTooltipGetInfo then returns early because _paths is null.
        get => _paths;
        set
        {
            _paths = value;

            if (_contextLine is null)
            {
                return;
            }

            if (value is null)
            {
                _contextLine.Height = 0;
                return;
            }

            if (_pathTooltip is null)
            {
                _pathTooltip = new ToolTipController();
                _pathTooltip.GetActiveObjectInfo += PathTooltipGetInfo;
                GridCtrl.ToolTipController = _pathTooltip;
            }
            _contextLine.Height = ContextLineHeight;
            UpdateContextLine();
        }
    }

    /// <summary>
    /// A missing or empty path shows the fixed "Прочие параметры" text instead.
    /// </summary>
    private string PathFor(int parameterId) =>
        _paths is not null && _paths.TryGetValue(parameterId, out var path) && !string.IsNullOrEmpty(path)
            ? path
            : "Прочие параметры";

    private void CreateContextLine()
    {
        _contextLine = new Label
        {
            Dock = DockStyle.Bottom,
            AutoSize = false,
            Height = 0,
            AutoEllipsis = true,
            UseMnemonic = false,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(8, 2, 8, 2),
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
            BackColor = SystemColors.Control,
            ForeColor = SystemColors.GrayText
        };
        // Added with height 0; only the ParameterContextPaths setter gives it its visible height.
        Controls.Add(_contextLine);

        // Повторная установка Dock заново раскладывает грид после добавления строки пути.
        GridCtrl.Dock = DockStyle.None;
        GridCtrl.Dock = DockStyle.Fill;

        // Keeps the path line in step with the focused row.
        GridVw.FocusedRowChanged += (_, _) => UpdateContextLine();
    }

    private void UpdateContextLine()
    {
        if (_contextLine is null || _contextLine.Height == 0)
        {
            return;
        }

        // With no focused row, for example an empty list, the line is blanked.
        _contextLine.Text = GridVw.GetFocusedRow() is BaseEntityParameterModel row
            ? PathFor(row.ParameterId)
            : string.Empty;
    }

    /// <summary>
    /// Supplies tooltips only for ParameterName cells. The tooltip id includes the row handle, so
    /// moving to another row's name cell shows that row's path.
    /// </summary>
    private void PathTooltipGetInfo(object? sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
    {
        if (_paths is null
            || e.SelectedControl != GridCtrl
            || GridCtrl.GetViewAt(e.ControlMousePosition) is not GridView view)
        {
            return;
        }

        var hit = view.CalcHitInfo(e.ControlMousePosition);

        if (!hit.InRowCell || hit.Column?.FieldName != nameof(BaseEntityParameterModel.ParameterName))
        {
            return;
        }

        if (view.GetRow(hit.RowHandle) is not BaseEntityParameterModel row)
        {
            return;
        }

        e.Info = new ToolTipControlInfo($"path-{hit.RowHandle}", PathFor(row.ParameterId));
    }


    private void GridVwOnCellValueChanged(object? sender, CellValueChangedEventArgs e)
    {
        // Repaints the edited row at once, so its highlight reflects the new value.
        if (HighlightUnfilledRows && sender is GridView rowsView && e.RowHandle >= 0)
        {
            rowsView.RefreshRow(e.RowHandle);
        }

        // Only a change to the NotApplicable column clears the value. Unchecking it later does not
        // restore the cleared value.
        if (e.Column.FieldName != nameof(INotApplicableRow.NotApplicable))
        {
            return;
        }

        // Помечено «не применяется»: значение очищается.
        if (sender is GridView view
            && view.GetRow(e.RowHandle) is INotApplicableRow { NotApplicable: true } row)
        {
            ((BaseEntityParameterModel)row).Value = null;
            view.RefreshRow(e.RowHandle);
        }
    }

    /// <summary>
    /// Single-line parameters get a plain text editor, and multiline ones get a memo popup. Both
    /// pass typed strings through MultilineText.Normalize with the same flag, so the stored text
    /// matches the editor's mode.
    /// </summary>
    private static RepositoryItem StringEditor(bool multiline)
    {
        RepositoryItem editor;

        if (!multiline)
        {
            editor = new RepositoryItemTextEdit();
        }
        else
        {
            editor = new RepositoryItemMemoExEdit
            {
                ShowIcon = false,
                PopupFormSize = new Size(560, 220)
            };
        }

        editor.ParseEditValue += (_, args) =>
        {
            if (args.Value is string text)
            {
                args.Value = MultilineText.Normalize(text, multiline);
                args.Handled = true;
            }
        };
        return editor;
    }

    // Значения выбора многострочных параметров показываются с автовысотой строк и переносом в попапе.
    private static void ShowComboValuesMultiline(RepositoryItemSearchLookUpEdit cmb)
    {
        // The memo editor for the Name column is installed on the first popup; the type check
        // keeps later popups from replacing it again.
        cmb.View.OptionsView.RowAutoHeight = true;
        cmb.Popup += (o, _) =>
        {
            if (o is not SearchLookUpEdit edt)
            {
                return;
            }

            var nameColumn = edt.Properties.View.Columns.ColumnByFieldName(nameof(IdComboValueModel.Name));
            if (nameColumn is not null && nameColumn.ColumnEdit is not RepositoryItemMemoEdit)
            {
                nameColumn.ColumnEdit = new RepositoryItemMemoEdit { WordWrap = true };
            }
        };
    }
    
    /// <summary>
    /// Runs per cell and builds a new repository item each time, for the Value column only. The
    /// row's ParameterType decides the editor, and NotApplicable rows get a read-only text box.
    /// </summary>
    private void GridVwOnCustomRowCellEdit(object? sender, CustomRowCellEditEventArgs e)
    {
        if (sender is not GridView view)
            return;
        
        if(e.Column.FieldName != nameof(BaseEntityParameterModel.Value))
            return;

        var rowData = view.GetRow(e.RowHandle) as BaseEntityParameterModel;

        if(rowData == null)
            return;

        // Для строки «не применяется» — редактор только для чтения.
        if (rowData is INotApplicableRow { NotApplicable: true })
        {
            e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
            return;
        }

        // One error provider per call, captured by the range-check closure of the Number editor
        // below.
        var errorProvider = new DXErrorProvider();
        
        switch (rowData.ParameterType)
        {
            case ParameterType.Number:

                // With ParameterFraction 2, for example, the mask is "n2" with decimals; with 0,
                // the mask is "n0" and the value is an integer.
                var spin = new RepositoryItemSpinEdit
                {
                    IsFloatValue = rowData.ParameterFraction > 0,
                    EditMask = $"n{rowData.ParameterFraction}"
                };

                // Adds "+" only to values above zero; 3.5 with "n2" displays as "+3.50", while 0
                // and negative values keep the default text.
                if (rowData.OutputFormat == OutputFormat.Positive)
                {
                    spin.CustomDisplayText += (_, args) =>
                    {
                        if (args.Value is not decimal number)
                            return;

                        if (number > 0m)
                            args.DisplayText = "+" + args.DisplayText;
                    };
                }

                // The value-changed event fires only after 5000 ms without further changes, so the
                // range check and the generic PostEditor handler below both run after that pause.
                // The bounds are inclusive: with RangeFrom 10, a 9 is rejected and cleared, while
                // a 10 is accepted.
                spin.EditValueChangedFiringMode = EditValueChangedFiringMode.Buffered;
                spin.EditValueChangedDelay = 5000;
                spin.EditValueChanged += (o, _) =>
                {
                    if (o is not SpinEdit edit)
                        return;
                    
                    if( edit.EditValue == null || edit.EditValue == DBNull.Value)
                        return;

                    var d = Convert.ToDecimal(edit.EditValue);
                    if (rowData.RangeFrom != null)
                    {
                        if (d < rowData.RangeFrom.Value)
                        {
                            XtraMessageBox.Show($"Значение должно быть больше или равно {rowData.RangeFrom.Value}",
                                "Ввод числа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            edit.EditValue = null;
                            errorProvider.SetError(edit, $"Значение должно быть больше или равно {rowData.RangeFrom.Value}");
                            return;
                        }
                    }
                    if (rowData.RangeTo != null)
                    {
                        if (d > rowData.RangeTo.Value)
                        {
                            XtraMessageBox.Show($"Значение должно быть меньше или равно {rowData.RangeTo.Value}",
                                "Ввод числа", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            edit.EditValue = null;
                            errorProvider.SetError(edit, $"Значение должно быть меньше или равно {rowData.RangeTo.Value}");
                            return;
                        }
                    }

                    errorProvider.SetError(edit, string.Empty);
                };
                
                e.RepositoryItem = spin;
                break;
            case ParameterType.Combo:
                // ParameterComboValues holds a JSON list of IdComboValueModel. WithSavedValue
                // receives the row's current value before the empty check runs.
                if (string.IsNullOrWhiteSpace(rowData.ParameterComboValues))
                {
                    throw new Exception("Строка с параметрами выбора отсутствует");
                }

                var comboSourceValues = JsonConvert
                    .DeserializeObject<BindingList<IdComboValueModel>>(rowData.ParameterComboValues)
                    .WithSavedValue(rowData.Value);
            
                if (!comboSourceValues.Any())
                {
                    throw new Exception("Параметры выбора отсутствуют");
                }

                var combo = new RepositoryItemSearchLookUpEdit { TextEditStyle = TextEditStyles.HideTextEditor };
                var cmb = combo;
                // Name serves as both value and display member, so the row's Value stores the
                // choice's text, not its Id.
                cmb.ValueMember = nameof(IdComboValueModel.Name);
                cmb.DisplayMember = nameof(IdComboValueModel.Name);
                cmb.DataSource = comboSourceValues;
                cmb.NullText = "";
                if (MultilineParameters.Contains(rowData.ParameterId))
                {
                    ShowComboValuesMultiline(cmb);
                }

                cmb.ShowAddNewButton = true;
                // Opens the choice form with ParameterId preset. A saved choice is appended to the
                // list and selected; a deleted choice is removed, the editor is cleared and the
                // add is cancelled.
                cmb.AddNewValue += (o, args) =>
                {
                    if (o is not SearchLookUpEdit edt)
                    {
                        return;
                    }
                    var form = new Forms.Refs.ParameterComboValueRecordForm(new BaseRecordFormOptions
                    {
                        DefaultValues = new() { { nameof(rowData.ParameterId), rowData.ParameterId } }
                    });

                    form.RecordSaved += (_, _) =>
                    {
                        comboSourceValues.Add(new()
                        {
                            Id = form.Record.Id,
                            Name = form.Record.Name,
                            IsArchive = form.Record.IsArchive
                        });

                        edt.EditValue = form.Record.Name;
                        args.NewValue = form.Record.Name;
                        args.Cancel = false;
                    };
                    form.RecordDeleted += (_, eventArgs) =>
                    {
                        var item = comboSourceValues.FirstOrDefault(value => value.Id == eventArgs.RecordId);
                        if (item != null)
                        {
                            comboSourceValues.Remove(item);
                        }
                        edt.EditValue = null;
                        args.Cancel = true;
                    };

                    form.ShowDialog();
                };
                cmb.EditValueChanged += (o, _) =>
                {
                    if (o is not SearchLookUpEdit edt)
                    {
                        return;
                    }

                    // Only archived choices ask for confirmation; answering anything but OK clears
                    // the selection.
                    if (edt.GetSelectedDataRow() is not IdComboValueModel row || !row.IsArchive)
                    {
                        return;
                    }

                    if (XtraMessageBox.Show("Данное значение помечено как архивное. Вы уверены что необходимо его использовать?",
                            "Выбор значения параметра", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        return;
                    }
                    edt.EditValue = null;
                };
                e.RepositoryItem = cmb;
                break;
            case ParameterType.Date:
                var dateEdit = new RepositoryItemDateEdit { ShowDropDown = ShowDropDown.SingleClick, TextEditStyle = TextEditStyles.HideTextEditor, };

                e.RepositoryItem = dateEdit;
                break;
            case ParameterType.Text:
                // Whether the text editor is single-line or multiline comes from the refreshed
                // multiline set.
                e.RepositoryItem = StringEditor(MultilineParameters.Contains(rowData.ParameterId));
                break;
            case ParameterType.Boolean:
                var boolEdit = new RepositoryItemCheckEdit
                {
                    ContentAlignment = HorzAlignment.Near
                };

                e.RepositoryItem = boolEdit;
                break;
            case ParameterType.Digits2:
                
                var d2Edit = new RepositoryItemButtonEdit();
                
                // The button opens a two-value digits form seeded with the current Value string
                // and the parameter's fraction. On OK, the form's Values string becomes the cell
                // value.
                d2Edit.ButtonClick += (o, _) =>
                {
                    if(o is not ButtonEdit edit)
                        return;
                    
                    var form = new DigitsInputForm(2, rowData.ParameterFraction)
                    {
                        Values = rowData.Value?.ToString(),
                    };
                    if ((form.ShowDialog() == DialogResult.OK))
                    {
                        edit.EditValue = form.Values;
                    }
                };
                
                e.RepositoryItem = d2Edit;
                break;
            case ParameterType.Digits4:
                var d4Edit = new RepositoryItemButtonEdit();
                
                // Same as Digits2, with four values.
                d4Edit.ButtonClick += (o, _) =>
                {
                    if(o is not ButtonEdit edit)
                        return;
                    
                    var form = new DigitsInputForm(4, rowData.ParameterFraction)
                    {
                        Values = rowData.Value?.ToString()
                    };
                    if ((form.ShowDialog() == DialogResult.OK))
                    {
                        edit.EditValue = form.Values;
                    }
                };
                    
                e.RepositoryItem = d4Edit;
                break;
            default:
                // Any other parameter type throws here, so that cell gets no editor.
                throw new ArgumentOutOfRangeException();
        }

        if (e.RepositoryItem is null)
        {
            return;
        }

        // Stops the mouse wheel from changing values in an editor that has focus.
        e.RepositoryItem.AllowMouseWheel = false;
        e.RepositoryItem.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
        // Post the edit to the row right away.
        e.RepositoryItem.EditValueChanged += (_, _) => GridVw.PostEditor();

    }

    /// <summary>
    /// Builds the same SQL filter as the catalog branch of FillAsync. Here the dated and view
    /// parameters are passed as a dictionary to the picker's service.
    /// </summary>
    private BaseSearchLookUpEditOptions<ParameterModel> CreateParameterPickerOptions()
    {
        string query = $" 1=1 ";

        if (Options.SourceTypes.Any())
        {
            var sources = Options.SourceTypes.Select(s => (int)s);
            query = $" {nameof(ParameterModel.Source)} in ({String.Join(',', sources)}) ";
        }

        var fillParameters = GetFillParameters();
        query = $" {query} AND IsActive = 1  AND (@dated IS NULL OR (@dated BETWEEN [Start] AND isnull (Expired, @dated)))  AND (@view IS NULL OR (@view = ParameterView)) ";

        return ParameterPickerOptions.Create(
            UiExts.GetCrudService<ParameterModel>(),
            query,
            new Dictionary<string, object?>()
            {
                { "dated", fillParameters?.Dated },
                { "view", fillParameters?.ParameterView }
            });
    }

    private async void CreateBtn_Click(object? sender, EventArgs e)
    {
        GridVw.ShowLoadingPanel();
        try
        {
            // The tree lookup serves as the input box's editor, and the using statement disposes
            // it after the dialog closes.
            using var addBox = new LookUps.ParametersTreeLookUpEdit(CreateParameterPickerOptions());

            var addOptions =
                new XtraInputBoxArgs { Caption = "Выберите параметр", Prompt = "Параметр", DefaultButtonIndex = 0, Editor = addBox };

            // Only an int result counts as a choice; cancelling, or any other result type, adds
            // nothing.
            if (XtraInputBox.Show(addOptions) is int parameterId)
            {
                var row = await Utils.UiExts.GetCrudService<ParameterModel>().GetAsync(parameterId);
                if (row is null)
                    return;

                // Parameters already in the list are ignored, just as in FillAsync.
                if (BindingList.FirstOrDefault(f => f.ParameterId == row.Id) is not null)
                    return;

                var newRow = new T
                {
                    ParameterId = row.Id,
                    ParameterName = row.Name,
                    ParameterType = row.Type,
                    ParameterFraction = row.Fraction,
                    ParameterComboValues = row.ComboValues,
                    Sort = row.Sort,
                    Value = null,
                    OutputFormat = row.OutputFormat,
                    RangeFrom = row.RangeFrom,
                    RangeTo = row.RangeTo
                };
            
                BindingList.Add(newRow);
            }
            
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка добавления параметра", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Delete and Insert work only while Options.Editable is true, and Insert also requires
    /// CreateBtn to be visible. F5 reloads without the single-reset mode.
    /// </summary>
    private async void GridVw_KeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Delete:
                if (Options.Editable)
                    await DeleteAsync();
                break;
            case Keys.Insert:
                if (Options.Editable && CreateBtn.Visible)
                    CreateBtn_Click(this, EventArgs.Empty);
                break;
            case Keys.F5:
                await LoadDataAsync();
                break;
        }
    }

    /// <summary>
    /// Combines the selected or focused rows with the explicit row from the context menu, and
    /// Distinct drops that row when it was also selected. One confirmation covers the whole batch.
    /// </summary>
    protected virtual async Task DeleteAsync(T rowData = default)
    {
        var selected = UiExts.GetSelectedFocusedRowsData<T>(GridVw);
        if (rowData != null)
        {
            selected.Add(rowData);
        }
        
        if (selected == null || selected.Count == 0)
            return;
        selected = selected.Distinct().ToList();

        var msg = "Удалить выделенные записи?";
        if (selected.Count == 1)
            msg = "Удалить запись?";

        if (XtraMessageBox.Show(msg, "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
            DialogResult.Yes)
            return;

        GridVw.ShowLoadingPanel();
        GridCtrl.Enabled = false;
        CreateBtn.Enabled = false;

        try
        {
            // Each row leaves the grid only after its service delete returns. For SqlException
            // 547, the user may open the links form, which stops the remaining deletions; Cancel
            // skips this row and moves on. Any other SQL error is rethrown to the outer catch,
            // which shows it and stops.
            foreach (var row in selected)
            {
                try
                {
                    await Crud.DeleteAsync(row.Id);
                    BindingSource.Remove(row);
                }
                catch (SqlException e)
                {
                    Program.Log.Error(e);
                    if (e.Number != 547)
                        throw;

                    if (XtraMessageBox.Show($"Существуют записи ссылающиеся на запись #{row.Id}. Открыть список связей?", "Связанные записи",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        var form = new Forms.Utils.RecordsLinksListForm(typeof(T), row.Id);
                        form.ShowDialog();
                        return;
                    }
                }
            }


        }
        catch (SqlException e)
        {
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Re-enables the grid and the Create button on every exit path.
            CreateBtn.Enabled = true;
            GridCtrl.Enabled = true;
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Only the column-header and empty-area menus are rebuilt, and only while editable. Create is
    /// always offered; Delete targets the row under the pointer, and Copy and Edit are added
    /// disabled.
    /// </summary>
    private void GridVw_PopupMenuShowing(object? sender, PopupMenuShowingEventArgs e)
    {
        if (!Options.Editable)
        {
            return;
        }
        
        if (e.MenuType != GridMenuType.Column && e.MenuType != GridMenuType.User)
        {
            return;
        }

        GridHitInfo hitInfo = ((GridView)sender).CalcHitInfo(e.Point);
        T rowData = default;
        if (hitInfo.InRow || hitInfo.InRowCell)
        {
            var row = hitInfo.RowHandle;
            rowData = ((GridView)sender).GetRow(row) as T;
        }

        e.Menu ??= new DevExpress.XtraGrid.Menu.GridViewMenu((GridView)sender);
        e.Menu.Items.Clear();

        var createItem = new DevExpress.Utils.Menu.DXMenuItem("Создать")
            { Image = DevExpress.Images.ImageResourceCache.Default.GetImage("images/actions/additem_16x16.png"), };
        createItem.Click += (_, _) => CreateBtn_Click(this, EventArgs.Empty);
        e.Menu.Items.Add(createItem);

        if (rowData == null)
            return;

        var copyItem = new DevExpress.Utils.Menu.DXMenuItem("Скопировать")
            { Image = DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/edit/copy_16x16.png") };
        copyItem.Enabled = false;
        e.Menu.Items.Add(copyItem);

        var editItem = new DevExpress.Utils.Menu.DXMenuItem("Изменить")
            { Image = DevExpress.Images.ImageResourceCache.Default.GetImage("images/edit/edit_16x16.png") };
        editItem.Enabled = false;

        e.Menu.Items.Add(editItem);

        var deleteItem = new DevExpress.Utils.Menu.DXMenuItem("Удалить")
            { Image = DevExpress.Images.ImageResourceCache.Default.GetImage("images/actions/deletelist_16x16.png") };
        deleteItem.Click += async (_, _) => await DeleteAsync(rowData);
        e.Menu.Items.Add(deleteItem);
    }

    /// <summary>
    /// The supplier is read again at every fill or picker query, so changes to its dates or view
    /// take effect on the next query.
    /// </summary>
    public void SetFillParametersAction(Func<ParameterFillListControlFillPayload?> action)
    {
        this.DatedAction = action;
    }

    /// <summary>
    /// Keeps Options.Editable in step with the grid and button panel, because the key handler and
    /// the context menu read that flag.
    /// </summary>
    public void SetEditable(bool editable)
    {
        panelControl1.Enabled = editable;
        GridVw.OptionsBehavior.Editable = editable;
        Options.Editable = editable;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The button panel docks to the top and the grid fills the rest; CreateContextLine later adds
    /// the path label at the bottom.
    /// </summary>
    private void InitializeComponent()
    {
        GridCtrl = new GridControl();
        GridVw = new GridView();
        panelControl1 = new PanelControl();
        FillBtn = new SimpleButton();
        CreateBtn = new SimpleButton();
        RefreshBtn = new SimpleButton();
        ((ISupportInitialize)GridCtrl).BeginInit();
        ((ISupportInitialize)GridVw).BeginInit();
        ((ISupportInitialize)panelControl1).BeginInit();
        panelControl1.SuspendLayout();
        SuspendLayout();
        // 
        // GridCtrl
        // 
        GridCtrl.Dock = DockStyle.Fill;
        GridCtrl.Location = new Point(0, 52);
        GridCtrl.MainView = GridVw;
        GridCtrl.Name = "GridCtrl";
        GridCtrl.Size = new Size(809, 500);
        GridCtrl.TabIndex = 0;
        GridCtrl.ViewCollection.AddRange(new BaseView[] { GridVw });
        // 
        // GridVw
        // 
        GridVw.GridControl = GridCtrl;
        GridVw.Name = "GridVw";
        GridVw.PopupMenuShowing += GridVw_PopupMenuShowing;
        GridVw.KeyDown += GridVw_KeyDown;
        // 
        // panelControl1
        // 
        panelControl1.Controls.Add(FillBtn);
        panelControl1.Controls.Add(CreateBtn);
        panelControl1.Controls.Add(RefreshBtn);
        panelControl1.Dock = DockStyle.Top;
        panelControl1.Location = new Point(0, 0);
        panelControl1.Name = "panelControl1";
        panelControl1.Size = new Size(809, 52);
        panelControl1.TabIndex = 1;
        // 
        // FillBtn
        // 
        FillBtn.Location = new Point(127, 15);
        FillBtn.Name = "FillBtn";
        FillBtn.Size = new Size(75, 23);
        FillBtn.TabIndex = 1;
        FillBtn.Text = "Заполнить";
        FillBtn.Click += FillBtn_Click;
        // 
        // CreateBtn
        // 
        CreateBtn.Location = new Point(11, 15);
        CreateBtn.Name = "CreateBtn";
        CreateBtn.Size = new Size(106, 23);
        CreateBtn.TabIndex = 0;
        CreateBtn.Text = "Создать";
        CreateBtn.Click += CreateBtn_Click;
        // 
        // RefreshBtn
        // 
        RefreshBtn.Location = new Point(212, 15);
        RefreshBtn.Name = "RefreshBtn";
        RefreshBtn.Size = new Size(106, 23);
        RefreshBtn.TabIndex = 0;
        RefreshBtn.Text = "Обновить";
        RefreshBtn.Click += RefreshBtn_Click;
        // 
        // ParametersListControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(GridCtrl);
        Controls.Add(panelControl1);
        Name = "ParametersListControl";
        Size = new Size(809, 552);
        ((ISupportInitialize)GridCtrl).EndInit();
        ((ISupportInitialize)GridVw).EndInit();
        ((ISupportInitialize)panelControl1).EndInit();
        panelControl1.ResumeLayout(false);
        ResumeLayout(false);
    }
}
