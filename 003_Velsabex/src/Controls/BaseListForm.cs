/*
 * Shows a list of records of one model type in a grid and lets the user add, edit, view, copy and
 * delete them, and commit or roll back document types, through record forms and a CRUD service
 * taken from the options. The constructor builds the toolbar, status bar and grid and binds an
 * empty list. Load then configures the toolbar, selection mode, columns and editability, and
 * snapshots the default grid layout. Shown restores the saved layout and period and may load data.
 * LoadDataAsync turns QueryConditions, the period and the sort options into a query and rebinds
 * the grid. Record forms report saves, deletes and commits back so rows are updated in place or
 * reloaded, and closing stores the layout and period per model type.
 */
using System.Data;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraLayout;
using Velsabex.Utils;
using Dapper;
using JalriTo;
using Velsabex.Forms.Utils;
using JalriTo;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System.Data.SqlClient;

namespace Velsabex.Controls;

/// <summary>
/// T must derive from BaseModel because rows are matched and located by their Id. Grid, toolbar
/// items, data and services are protected so subclasses can override the virtual handlers and still
/// reach the same state.
/// </summary>
public class BaseListForm<T> : XtraForm where T : BaseModel
{
    /// <summary>
    /// Owns the BarManager and is disposed in Dispose, which releases the bars and their items with
    /// it.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private BarDockControl _barDockControlTop;
    private BarDockControl _barDockControlBottom;
    private BarDockControl _barDockControlLeft;
    private BarDockControl _barDockControlRight;
    private BarStaticItem _recordsCntItm;
    private BarStaticItem _periodItm;
    protected BarManager BarMng;
    protected Bar Toolbar;
    protected Bar StatusBar;
    protected DevExpress.XtraGrid.GridControl GridCtrl;
    protected DevExpress.XtraGrid.Views.Grid.GridView GridVw;
    protected BarLargeButtonItem CloseBtn;
    protected BarLargeButtonItem AddBtn;
    protected BarLargeButtonItem EditBtn;
    protected BarLargeButtonItem DeleteBtn;
    protected BarLargeButtonItem CommitBtn;
    protected BarLargeButtonItem RollbackBtn;
    protected BarLargeButtonItem ViewBtn;
    protected BarLargeButtonItem PeriodBtn;
    protected BarLargeButtonItem CopyBtn;
    protected BarSubItem MoreMenu;
    protected BarLargeButtonItem ReloadDataBtn;
    protected BarButtonItem ShowHistoryBtn;
    protected BarButtonItem ShowHistoryRecordBtn;
    protected BarButtonItem RestoreLayoutBtn;
    /// <summary>
    /// Snapshot of the grid layout taken at the end of FormOnLoad, before Shown applies any saved
    /// layout, so it holds the columns as SetColumns generated them; RestoreLayoutBtnOnItemClick
    /// reapplies it.
    /// </summary>
    private MemoryStream _defaultLayout;
    /// <summary>
    /// Only the initial empty list bound by the constructors; LoadDataAsync binds a new BindingList
    /// each time and does not assign this field, so after a load it no longer mirrors the grid.
    /// </summary>
    protected BindingList<T> Data = new();
    /// <summary>
    /// Recreated on every SetDataSource call; row additions and removals go through it, and its
    /// Count feeds the record counter text.
    /// </summary>
    protected BindingSource BindingSource;
    /// <summary>
    /// Replaced by SetPeriodAsync, which attaches the font style handler to the new instance;
    /// bounds equal to DateTime.MinValue count as unset everywhere they are read.
    /// </summary>
    protected PeriodModel Period = new();
    /// <summary>
    /// Stores and returns the period per model type, read when the form is shown and written when
    /// it closes or the layout is reset.
    /// </summary>
    protected SysUserPeriodsService<T> PeriodService = new();
    /// <summary>
    /// Stores and returns the grid layout as a string per model type; a null value passed to
    /// SetAsync is used when the layout is reset.
    /// </summary>
    protected SysUserLayoutsService<T> LayoutService = new();

    /// <summary>
    /// Raw SQL fragment that LoadDataAsync joins with AND to the period conditions; any parameters
    /// it refers to must be in QueryParameters.
    /// </summary>
    public string QueryConditions = "";
    public DynamicParameters QueryParameters = new();

    /// <summary>
    /// Assigned by the constructors and read by most handlers without a null check; LoadDataAsync
    /// alone tolerates a null value.
    /// </summary>
    public BaseListFormOptions<T> Options;

    /// <summary>
    /// Disposes the component container only on explicit disposal, then lets the base form release
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the UI in code: icons come from the DevExpress image cache in 16 or 32 pixel size
    /// according to the ShowSmallIcons setting, which also puts captions beside or under the icons.
    /// The grid starts read-only with checkbox multi-selection, and Load, Shown and the closing
    /// events are wired last, after layout resumes.
    /// </summary>
    private void InitializeComponent()
    {
        bool smallIcons = Program.LocalSettings.ShowSmallIcons;
        var images = DevExpress.Images.ImageResourceCache.Default;
        System.Drawing.Image GetIcon(string path) =>
            images.GetImage(smallIcons ? path + "_16x16.png" : path + "_32x32.png");
        var captionAlignment = smallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;

        components = new System.ComponentModel.Container();
        BarMng = new BarManager(components);
        Toolbar = new Bar();
        StatusBar = new Bar();
        _barDockControlTop = new BarDockControl();
        _barDockControlBottom = new BarDockControl();
        _barDockControlLeft = new BarDockControl();
        _barDockControlRight = new BarDockControl();
        GridCtrl = new DevExpress.XtraGrid.GridControl();
        GridVw = new DevExpress.XtraGrid.Views.Grid.GridView();
        CloseBtn = new BarLargeButtonItem();
        AddBtn = new BarLargeButtonItem();
        EditBtn = new BarLargeButtonItem();
        DeleteBtn = new BarLargeButtonItem();
        CommitBtn = new BarLargeButtonItem();
        RollbackBtn = new BarLargeButtonItem();
        ViewBtn = new BarLargeButtonItem();
        MoreMenu = new BarSubItem();
        PeriodBtn = new BarLargeButtonItem();
        CopyBtn = new BarLargeButtonItem();
        _recordsCntItm = new BarStaticItem();
        _periodItm = new BarStaticItem();
        ShowHistoryBtn = new BarButtonItem();
        ShowHistoryRecordBtn = new BarButtonItem();
        ReloadDataBtn = new BarLargeButtonItem();
        RestoreLayoutBtn = new BarButtonItem();
        ((ISupportInitialize)BarMng).BeginInit();
        ((ISupportInitialize)GridCtrl).BeginInit();
        ((ISupportInitialize)GridVw).BeginInit();
        SuspendLayout();

        // BarMng
        BarMng.Bars.AddRange(new Bar[] { Toolbar, StatusBar });
        BarMng.DockControls.Add(_barDockControlTop);
        BarMng.DockControls.Add(_barDockControlBottom);
        BarMng.DockControls.Add(_barDockControlLeft);
        BarMng.DockControls.Add(_barDockControlRight);
        BarMng.Form = this;
        BarMng.Items.AddRange(new BarItem[]
        {
            CloseBtn, AddBtn, EditBtn, DeleteBtn, CommitBtn, RollbackBtn, ViewBtn, CopyBtn, PeriodBtn,
            ReloadDataBtn, MoreMenu, ShowHistoryBtn, ShowHistoryRecordBtn, RestoreLayoutBtn,
            _recordsCntItm, _periodItm
        });
        BarMng.MaxItemId = 5;
        BarMng.StatusBar = StatusBar;

        // Toolbar
        Toolbar.BarName = "Инструменты";
        Toolbar.CanDockStyle = BarCanDockStyle.Top;
        Toolbar.DockCol = 0;
        Toolbar.DockRow = 0;
        Toolbar.DockStyle = BarDockStyle.Top;
        Toolbar.LinksPersistInfo.AddRange(new LinkPersistInfo[]
        {
            new LinkPersistInfo(CloseBtn),
            new LinkPersistInfo(AddBtn, true),
            new LinkPersistInfo(EditBtn),
            new LinkPersistInfo(DeleteBtn),
            new LinkPersistInfo(ViewBtn),
            new LinkPersistInfo(CommitBtn, true),
            new LinkPersistInfo(RollbackBtn),
            new LinkPersistInfo(CopyBtn, true),
            new LinkPersistInfo(PeriodBtn, true),
            new LinkPersistInfo(ReloadDataBtn, true),
            new LinkPersistInfo(MoreMenu, true)
        });
        Toolbar.OptionsBar.AllowQuickCustomization = false;
        Toolbar.OptionsBar.DisableClose = true;
        Toolbar.OptionsBar.DisableCustomization = true;
        Toolbar.OptionsBar.UseWholeRow = true;
        Toolbar.OptionsBar.DrawDragBorder = false;
        Toolbar.Text = "Инструменты";

        // StatusBar
        StatusBar.BarName = "Строка состояния";
        StatusBar.CanDockStyle = BarCanDockStyle.Bottom;
        StatusBar.LinksPersistInfo.AddRange(new LinkPersistInfo[]
        {
            new LinkPersistInfo(_recordsCntItm),
            new LinkPersistInfo(_periodItm)
        });
        StatusBar.DockCol = 0;
        StatusBar.DockRow = 0;
        StatusBar.DockStyle = BarDockStyle.Bottom;
        StatusBar.OptionsBar.AllowQuickCustomization = false;
        StatusBar.OptionsBar.DrawDragBorder = false;
        StatusBar.OptionsBar.UseWholeRow = true;
        StatusBar.Text = "Строка состояния";

        // _barDockControlTop
        _barDockControlTop.CausesValidation = false;
        _barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
        _barDockControlTop.Location = new System.Drawing.Point(0, 0);
        _barDockControlTop.Manager = BarMng;
        _barDockControlTop.Size = new System.Drawing.Size(940, 22);

        // _barDockControlBottom
        _barDockControlBottom.CausesValidation = false;
        _barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
        _barDockControlBottom.Location = new System.Drawing.Point(0, 439);
        _barDockControlBottom.Manager = BarMng;
        _barDockControlBottom.Size = new System.Drawing.Size(940, 20);

        // _barDockControlLeft
        _barDockControlLeft.CausesValidation = false;
        _barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
        _barDockControlLeft.Location = new System.Drawing.Point(0, 22);
        _barDockControlLeft.Manager = BarMng;
        _barDockControlLeft.Size = new System.Drawing.Size(0, 417);

        // _barDockControlRight
        _barDockControlRight.CausesValidation = false;
        _barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
        _barDockControlRight.Location = new System.Drawing.Point(940, 22);
        _barDockControlRight.Manager = BarMng;
        _barDockControlRight.Size = new System.Drawing.Size(0, 417);

        // GridCtrl
        GridCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
        GridCtrl.Location = new System.Drawing.Point(0, 22);
        GridCtrl.MainView = GridVw;
        GridCtrl.MenuManager = BarMng;
        GridCtrl.Name = "GridCtrl";
        GridCtrl.Size = new System.Drawing.Size(940, 417);
        GridCtrl.TabIndex = 4;
        GridCtrl.ViewCollection.AddRange(new BaseView[] { GridVw });

        // GridVw
        GridVw.GridControl = GridCtrl;
        GridVw.Name = "GridVw";
        GridVw.OptionsBehavior.ReadOnly = true;
        GridVw.OptionsBehavior.Editable = false;
        GridVw.OptionsView.ColumnAutoWidth = false;
        GridVw.OptionsSelection.MultiSelect = true;
        GridVw.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
        GridVw.DoubleClick += GridVw_DoubleClick;
        GridVw.OptionsSelection.EnableAppearanceFocusedCell = false;
        GridVw.FocusRectStyle = DrawFocusRectStyle.RowFocus;
        GridVw.FocusedRowChanged += GridVwOnFocusedRowChanged;

        // CloseBtn
        CloseBtn.Caption = "Закрыть";
        CloseBtn.Id = 0;
        CloseBtn.Name = "CloseBtn";
        CloseBtn.ImageOptions.Image = GetIcon("images/actions/close");
        CloseBtn.CaptionAlignment = captionAlignment;
        CloseBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        CloseBtn.ItemClick += CloseBtnOnItemClick;

        // AddBtn
        AddBtn.Caption = "Добавить";
        AddBtn.Id = 1;
        AddBtn.Name = "AddBtn";
        AddBtn.ImageOptions.Image = GetIcon("images/actions/additem");
        AddBtn.CaptionAlignment = captionAlignment;
        AddBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        AddBtn.ItemClick += AddBtnOnItemClick;

        // EditBtn
        EditBtn.Caption = "Изменить";
        EditBtn.Id = 2;
        EditBtn.Name = "EditBtn";
        EditBtn.ImageOptions.Image = GetIcon("images/edit/edit");
        EditBtn.CaptionAlignment = captionAlignment;
        EditBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        EditBtn.ItemClick += EditBtnOnItemClick;

        // DeleteBtn
        DeleteBtn.Caption = "Удалить";
        DeleteBtn.Id = 3;
        DeleteBtn.Name = "DeleteBtn";
        DeleteBtn.ImageOptions.Image = GetIcon("images/actions/deletelist");
        DeleteBtn.CaptionAlignment = captionAlignment;
        DeleteBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        DeleteBtn.ItemClick += DeleteBtnOnItemClick;

        // CommitBtn
        CommitBtn.Caption = "Провести";
        CommitBtn.Id = 9;
        CommitBtn.Name = "CommitBtn";
        CommitBtn.ImageOptions.Image = GetIcon("images/xaf/action_validation_validate");
        CommitBtn.CaptionAlignment = captionAlignment;
        CommitBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        CommitBtn.ItemClick += CommitBtnOnItemClick;

        // RollbackBtn
        RollbackBtn.Caption = "Откатить";
        RollbackBtn.Id = 10;
        RollbackBtn.Name = "RollbackBtn";
        RollbackBtn.ImageOptions.Image = GetIcon("images/xaf/action_delete");
        RollbackBtn.CaptionAlignment = captionAlignment;
        RollbackBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        RollbackBtn.ItemClick += RollbackBtnOnItemClick;

        // ViewBtn
        ViewBtn.Caption = "Просмотр";
        ViewBtn.Id = 11;
        ViewBtn.Name = "ViewBtn";
        ViewBtn.Enabled = false;
        ViewBtn.Visibility = BarItemVisibility.Never;
        ViewBtn.ImageOptions.Image = GetIcon("images/actions/show");
        ViewBtn.CaptionAlignment = captionAlignment;
        ViewBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        ViewBtn.ItemClick += ViewBtnOnItemClick;

        // CopyBtn
        CopyBtn.Caption = "Скопировать";
        CopyBtn.Id = 88;
        CopyBtn.Name = "CopyBtn";
        CopyBtn.ImageOptions.Image = GetIcon("office2013/edit/copy");
        CopyBtn.CaptionAlignment = captionAlignment;
        CopyBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        CopyBtn.ItemClick += CopyBtnOnItemClick;

        // PeriodBtn
        PeriodBtn.Caption = "Период";
        PeriodBtn.Id = 5;
        PeriodBtn.Name = "PeriodBtn";
        PeriodBtn.ImageOptions.Image = GetIcon("images/scheduling/calendar");
        PeriodBtn.CaptionAlignment = captionAlignment;
        PeriodBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        PeriodBtn.ItemClick += PeriodBtnOnItemClick;

        // MoreMenu
        MoreMenu.Caption = "Еще";
        MoreMenu.Id = 4;
        MoreMenu.Name = "MoreMenu";
        MoreMenu.LinksPersistInfo.AddRange(new LinkPersistInfo[]
        {
            new LinkPersistInfo(ShowHistoryBtn, true),
            new LinkPersistInfo(ShowHistoryRecordBtn),
            new LinkPersistInfo(RestoreLayoutBtn)
        });
        MoreMenu.ImageOptions.Image = GetIcon("images/support/feature");
        MoreMenu.PaintStyle = BarItemPaintStyle.CaptionGlyph;

        // ShowHistoryBtn
        ShowHistoryBtn.Caption = "История изменений";
        ShowHistoryBtn.Id = 6;
        ShowHistoryBtn.Name = "ShowHistoryBtn";
        ShowHistoryBtn.ItemClick += ShowHistoryBtnOnItemClick;

        // ShowHistoryRecordBtn
        ShowHistoryRecordBtn.Caption = "История изменений записи";
        ShowHistoryRecordBtn.Id = 8;
        ShowHistoryRecordBtn.Name = "ShowHistoryRecordBtn";
        ShowHistoryRecordBtn.ItemClick += ShowHistoryRecordBtnOnItemClick;

        // ReloadDataBtn
        ReloadDataBtn.Caption = "Обновить";
        ReloadDataBtn.Id = 10;
        ReloadDataBtn.Name = "ReloadDataBtn";
        ReloadDataBtn.ImageOptions.Image = GetIcon("office2013/actions/refresh");
        ReloadDataBtn.CaptionAlignment = captionAlignment;
        ReloadDataBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        ReloadDataBtn.ItemClick += ReloadDataBtnOnItemClick;

        // RestoreLayoutBtn
        RestoreLayoutBtn.Caption = "Восстановить вид списка";
        RestoreLayoutBtn.Id = 7;
        RestoreLayoutBtn.Name = "RestoreLayoutBtn";
        RestoreLayoutBtn.ItemClick += RestoreLayoutBtnOnItemClick;

        // _recordsCntItm
        _recordsCntItm.Caption = "Количество записей: 0";
        _recordsCntItm.Id = 0;
        _recordsCntItm.Name = "_recordsCntItm";

        // _periodItm
        _periodItm.Caption = "";
        _periodItm.Id = 1;
        _periodItm.Name = "_periodItm";

        // BaseListForm
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(940, 459);
        Controls.Add(GridCtrl);
        Controls.Add(_barDockControlLeft);
        Controls.Add(_barDockControlRight);
        Controls.Add(_barDockControlBottom);
        Controls.Add(_barDockControlTop);
        Name = "BaseListForm";
        Text = "Список";
        KeyPreview = true;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        KeyDown += Form_KeyDown;
        ((ISupportInitialize)BarMng).EndInit();
        ((ISupportInitialize)GridCtrl).EndInit();
        ((ISupportInitialize)GridVw).EndInit();
        ResumeLayout(false);
        PerformLayout();
        Shown += FormOnShown;
        Load += FormOnLoad;
        FormClosed += OnFormClosed;
        FormClosing += FormOnFormClosing;
    }

    /// <summary>
    /// Uses default options and binds the empty Data list so the grid has a data source before any
    /// load runs.
    /// </summary>
    public BaseListForm()
    {
        InitializeComponent();
        Options = new();
        SetDataSource(Data);
    }

    /// <summary>
    /// Same as the default constructor but with caller options, which FormOnLoad and later handlers
    /// read.
    /// </summary>
    public BaseListForm(BaseListFormOptions<T> options)
    {
        InitializeComponent();
        Options = options;
        SetDataSource(Data);
    }

    /// <summary>
    /// Bold marks an active period. For example, Start null and End set gives bold; both null or
    /// both DateTime.MinValue gives regular.
    /// </summary>
    private void SetPeriodBtnFontStyle()
    {
        bool startIsSet = Period.Start is not null && Period.Start != DateTime.MinValue;
        bool endIsSet = Period.End is not null && Period.End != DateTime.MinValue;
        PeriodBtn.Appearance.FontStyleDelta = startIsSet || endIsSet ? FontStyle.Bold : FontStyle.Regular;
    }
    
    /// <summary>
    /// Types without ICreatedIndexModel get no period button or period status item and keep the
    /// default Period. Otherwise the period is taken from the stored value, then
    /// Options.StartPeriod, then an empty model, in that order.
    /// </summary>
    private async Task SetPeriodAsync()
    {
        // Looks the interface up by its simple name on T.
        if (typeof(T).GetInterface(typeof(ICreatedIndexModel).Name) == null)
        {
            PeriodBtn.Visibility = BarItemVisibility.Never;
            PeriodBtn.Enabled = false;
            _periodItm.Visibility = BarItemVisibility.Never;
            return;
        }
        
        // Инициализация периода
        Period = (await PeriodService.GetAsync()) ?? Options?.StartPeriod ?? new();
        // Applied once here because the PropertyChanged handler below only reacts to later
        // changes.
        SetPeriodBtnFontStyle();
        
        // Установка изменения стиля кнопки выбора периода
        Period.PropertyChanged += (_, _) => SetPeriodBtnFontStyle();
    }

    /// <summary>
    /// Detaching the old source before creating the new BindingSource, inside Begin/EndDataUpdate,
    /// lets the grid rebind once instead of refreshing on each step.
    /// </summary>
    protected void SetDataSource(BindingList<T> data)
    {
        GridVw.BeginDataUpdate();
        
        GridCtrl.DataSource = null;
        BindingSource = new() { DataSource = data };
        GridCtrl.DataSource = BindingSource;
        
        GridVw.EndDataUpdate();
    }

    /// <summary>
    /// The order matters: the saved layout is applied first, the period is set next so
    /// LoadDataAsync can filter by it, and data is loaded only when LoadDataOnShown is set.
    /// </summary>
    protected virtual async void FormOnShown(object sender, EventArgs e)
    {
        await RestoreLayoutAsync();
        await SetPeriodAsync();
        
        if (Options.LoadDataOnShown)
            await LoadDataAsync();
    }
    
    /// <summary>
    /// Builds grid columns from the properties of T through the SetGridColumns extension;
    /// subclasses override it to define their own columns.
    /// </summary>
    protected virtual void SetColumns()
    {
        GridVw.SetGridColumns(typeof(T), false);
    }

    /// <summary>
    /// Commit and rollback are shown only for document models; SetEditable runs after this in Load
    /// and can hide them again when the list is not editable.
    /// </summary>
    protected virtual void SetToolbar()
    {
        CommitBtn.Enabled = typeof(T).IsSubclassOf(typeof(BaseDocModel));
        CommitBtn.Visibility = typeof(T).IsSubclassOf(typeof(BaseDocModel))
            ? BarItemVisibility.Always
            : BarItemVisibility.Never;
        RollbackBtn.Enabled = typeof(T).IsSubclassOf(typeof(BaseDocModel));
        RollbackBtn.Visibility = typeof(T).IsSubclassOf(typeof(BaseDocModel))
            ? BarItemVisibility.Always
            : BarItemVisibility.Never;
    }

    /// <summary>
    /// Runs before Shown, so the selection mode, caption, columns and toolbar are set before the
    /// saved layout is restored over them.
    /// </summary>
    private void FormOnLoad(object sender, EventArgs e)
    {
        SetToolbar();
        
        // In single-select mode the selection handler is never attached, so the counter never
        // shows a selected count.
        if (!Options.UseMultiSelect)
        {
            GridVw.OptionsSelection.MultiSelect = false;
            GridVw.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
        }
        else
        {
            GridVw.SelectionChanged += GridVwOnSelectionChanged;
        }
        
        // Заголовок окна                      
        Text = typeof(T).GetBusinessName(Options.Title);
        
        SetColumns();
        SetEditable();

        // Дефолтный макет списка
        _defaultLayout = new MemoryStream();
        // Saved after SetColumns so the snapshot holds the generated columns rather than a user's
        // stored layout.
        GridVw.SaveLayoutToStream(_defaultLayout);
    }

    /// <summary>
    /// Counts only data rows among the selected handles. For example, three selected handles of
    /// which one is a group row give "выбранных: 2"; with none selected only the total is shown.
    /// Errors are logged and leave the caption unchanged.
    /// </summary>
    private void GridVwOnSelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
    {
        try
        {
            int selectedCount = 0;
            for (int i = 0; i < GridVw.SelectedRowsCount; i++)
            {
                int rowHandle = GridVw.GetSelectedRows()[i];
                if (!GridVw.IsGroupRow(rowHandle))
                    selectedCount++;
            }

            _recordsCntItm.Caption = selectedCount > 0
                ? $"Количество записей: {BindingSource.Count}, выбранных: {selectedCount}"
                : $"Количество записей: {BindingSource.Count}";
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
        }
    }
    
    /// <summary>
    /// Copy starts hidden and is turned on only when both Editable and AllowCopy are set; a
    /// non-editable list hides add, edit, delete, copy, commit and rollback; ViewEnabled shows the
    /// view button in either case.
    /// </summary>
    protected virtual void SetEditable()
    {
        // Кнопка копировать по умолчанию выключена
        CopyBtn.Enabled = false;
        CopyBtn.Visibility = BarItemVisibility.Never;

        // Запрещено редактировать
        if (!Options.Editable)
        {
            AddBtn.Enabled = false;
            AddBtn.Visibility = BarItemVisibility.Never;
            EditBtn.Enabled = false;
            EditBtn.Visibility = BarItemVisibility.Never;
            DeleteBtn.Enabled = false;
            DeleteBtn.Visibility = BarItemVisibility.Never;
            CopyBtn.Enabled = false;
            CopyBtn.Visibility = BarItemVisibility.Never;
            
            CommitBtn.Enabled = false;
            CommitBtn.Visibility = BarItemVisibility.Never;
            RollbackBtn.Enabled = false;
            RollbackBtn.Visibility = BarItemVisibility.Never;
        }

        // Разрешено редактировать
        if (Options.Editable)
        {
            //Разрешено копировать
            if (Options.AllowCopy)
            {
                CopyBtn.Enabled = true;
                CopyBtn.Visibility = BarItemVisibility.Always;
            }
        }
        
        // Просмотр
        if (Options.ViewEnabled)
        {
            ViewBtn.Enabled = true;
            ViewBtn.Visibility = BarItemVisibility.Always;
        }
    }

    /// <summary>
    /// Stores the current period so the next opening of a list of the same type starts with it.
    /// </summary>
    protected virtual async void OnFormClosed(object sender, FormClosedEventArgs e)
    {
        await PeriodService.SetAsync(Period);
    }

    /// <summary>
    /// The handler is async void, so closing does not wait for the layout save to complete.
    /// </summary>
    protected virtual async void FormOnFormClosing(object sender, FormClosingEventArgs e)
    {
        await SaveLayoutAsync();
    }

    /// <summary>
    /// Cancelling the dialog changes nothing. On OK, setting Start and End raises PropertyChanged,
    /// which updates the button style, and the reload applies the new bounds.
    /// </summary>
    protected virtual async void PeriodBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        PeriodInputForm form = new()
        {
            StartPeriod = Period.Start,
            EndPeriod = Period.End,
        };
        
        if (form.ShowDialog() != DialogResult.OK)
            return;
        
        Period.Start = form.StartPeriod;
        Period.End = form.EndPeriod;
        
        await LoadDataAsync();
    }

    protected virtual void CloseBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Reads the focused row's Id first so the reload can refocus the same record, or the first row
    /// if it is gone.
    /// </summary>
    private async void ReloadDataBtnOnItemClick(object? sender, ItemClickEventArgs? e)
    {
        int? recordId = GridVw.GetFocusedRowDataId<T>();
        await LoadDataAsync(recordId);
    }
    
    /// <summary>
    /// The reader shares the stream, so the position is reset to 0 after the save, otherwise
    /// reading would start at the end and return an empty string.
    /// </summary>
    private async Task SaveLayoutAsync()
    {
        await using MemoryStream stream = new();
        using StreamReader sr = new(stream);
        
        GridVw.SaveLayoutToStream(stream);
        stream.Position = 0;
        
        string layout = await sr.ReadToEndAsync();
        await LayoutService.SetAsync(layout);
    }
    
    /// <summary>
    /// A null or whitespace stored layout leaves the grid as Load configured it; otherwise the
    /// string is encoded as UTF-8 into a stream for the grid.
    /// </summary>
    private async Task RestoreLayoutAsync()
    {
        string? savedLayout = await LayoutService.GetAsync();
        
        if (!string.IsNullOrWhiteSpace(savedLayout))
        {
            await using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(savedLayout));
            GridVw.RestoreLayoutFromStream(stream);
        }
    }

    /// <summary>
    /// Clears the stored period and layout, reapplies the default snapshot, clears sorting,
    /// grouping and header search, then re-reads the period, which now falls back to
    /// Options.StartPeriod, and reloads.
    /// </summary>
    protected virtual async void RestoreLayoutBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Удаляем ранее установленный период
        await PeriodService.SetAsync(null);
        
        // Удаляем ранее сохранённый макет из бд
        await LayoutService.SetAsync(null);
        
        // Установка дефолтного лэйаута
        if (_defaultLayout != null && _defaultLayout.Length > 0)
        {
            // Saving or an earlier restore leaves the stream at its end, so it is rewound before
            // each restore.
            _defaultLayout.Position = 0;
            GridVw.RestoreLayoutFromStream(_defaultLayout);
        }
        
        // Очистка группировок и поиска
        GridVw.ClearSorting();
        GridVw.ClearGrouping();
        GridVw.ClearInHeaderSearchText();
        
        // Установка стандартного периода поиска
        await SetPeriodAsync();

        await LoadDataAsync();
    }

    /// <summary>
    /// Opens the change log for the whole type; the key passed to OpenForm combines the log form
    /// name and the model type name.
    /// </summary>
    protected virtual void ShowHistoryBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        LogsListForm form = new LogsListForm(typeof(T));
        Program.MainForm.OpenForm(form, nameof(LogsListForm) + "_" + typeof(T).Name);
    }

    protected virtual void ShowHistoryRecordBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Null when no row is focused; the key then ends with an empty Id part.
        int? recordId = GridVw.GetFocusedRowDataId<T>();
        
        LogsListForm form = new LogsListForm(typeof(T), recordId);
        Program.MainForm.OpenForm(form, $"{nameof(LogsListForm)}_{typeof(T).Name}_{recordId}");
    }

    /// <summary>
    /// Возвращает список всех выделенных в списке записей
    /// </summary>
    /// <returns></returns>
    public List<T> GetSelectedRowsData()
    {
        // Returns an empty list, never null, when nothing is selected.
        var selectedData = new List<T>();
        var selectedRows = GridVw.GetSelectedRows();
        
        if (selectedRows == null || selectedRows.Length == 0)
            return selectedData;

        foreach (int rowHandle in selectedRows)
        {
            // The type test skips handles whose row is not a T.
            if (GridVw.GetRow(rowHandle) is T row)
                selectedData.Add(row);
        }

        return selectedData;
    }

    protected virtual async Task ItemAddedAsync(int recordId)
    {
        // When the service finds no record for the Id, the grid is left unchanged.
        var data = await Options.CrudService.GetAsync(recordId);

        if (data == null)
            return;

        // An Id already in the grid (the card saved again) has its row take the record read
        // again, with its new version, so a repeated save event adds no duplicate.
        var row = GetRecordById(recordId);
        if (row != null)
            BindingSource[BindingSource.IndexOf(row)] = data;
        else
            BindingSource.Add(data);

        // можно перейти на новую запись, но без перезагрузки данных
        // int.MinValue is what LocateByValue gives when no row matches.
        var locatedRowHandle = GridVw.LocateByValue("Id", recordId);
        if (locatedRowHandle != int.MinValue)
            GridVw.FocusedRowHandle = locatedRowHandle;
    }


    /// <summary>
    /// In dialog mode the result is read from recordForm.Record after the form closes; otherwise
    /// the form is opened non-modally and its save and delete events update the grid later.
    /// </summary>
    protected virtual async void AddBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Находим форму для редактирования записи
        var recordForm = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, new BaseRecordFormOptions()
        {
            Editable = Options.Editable,
            DefaultValues = Options.RecordDefaultValues
        });

        // Only document models forward commit and rollback events, which update HeaderId on the
        // matching grid row.
        if (recordForm != null
            && typeof(T).IsSubclassOf(typeof(BaseDocModel)))
        {
            recordForm.DocumentCommited += FormOnDocumentCommitedRollbacked;
            recordForm.DocumentRollbacked += FormOnDocumentCommitedRollbacked;
        }

        if (Options.ShowRecordFormAsDialog)
        {
            recordForm?.ShowDialog();

            // A null Record, including no form found, reloads everything; a positive Id inserts or
            // updates that one row; an Id of zero or less, such as an unsaved new record, changes
            // nothing.
            switch (recordForm?.Record)
            {
                case null:
                    await LoadDataAsync();
                    break;
                case { Id: > 0 }:
                    await ItemAddedAsync(recordForm.Record.Id);
                    break;
            }
	        
            // Refreshed here because ItemAddedAsync adds rows without updating the counter.
            _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
        }
        else
        {
            if (recordForm == null)
                return;

            // A new Guid in the key makes each Add click open its own record form.
            Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{Guid.NewGuid()}");

            // The handlers are attached after opening and run for each save or delete the form
            // raises while open.
            recordForm.RecordSaved += async (_, args) => 
            {
                await ItemAddedAsync(args.RecordId);
                _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
            };
            
            // A deleted record that is not in the grid, for example filtered out, triggers a full
            // reload; otherwise only that row is removed.
            recordForm.RecordDeleted += async (_, args) =>
            {
                var row = GetRecordById(args.RecordId);
                if (row == null)
                    await LoadDataAsync();
                else
                    BindingSource.Remove(row);
                
                _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
            };
        }
    }
    
    /// <summary>
    /// The service builds the copy from the focused record's Id, and InitialRecord passes that
    /// source Id on to the record form. After a save the list is reloaded and focused on the saved
    /// Id.
    /// </summary>
    protected virtual async void CopyBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRow = GridVw.GetFocusedRowData<T>();
        if (selectedRow == null)
            return;

        // A null copy from the service ends the action without opening a form.
        var copyData = await Options.CrudService.GetCopyAsync(selectedRow.Id);
        if (copyData == null)
            return;
        
        // Находим форму для редактирования записи
        var recordForm = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, copyData, new BaseRecordFormOptions()
        {
            Editable = Options.Editable,
            InitialRecord = selectedRow.Id
        });

        if (recordForm != null
            && typeof(T).IsSubclassOf(typeof(BaseDocModel)))
        {
            recordForm.DocumentCommited += FormOnDocumentCommitedRollbacked;
            recordForm.DocumentRollbacked += FormOnDocumentCommitedRollbacked;
        }

        if (Options.ShowRecordFormAsDialog)
        {
            recordForm?.ShowDialog();

            switch (recordForm?.Record)
            {
                case null:
                    await LoadDataAsync();
                    break;
                case { Id: > 0 }:
                    await LoadDataAsync(recordForm.Record.Id);
                    break;
            }

            // Redraws the focused row after the reload, and the counter is updated for a possible
            // new row.
            GridVw.RefreshRow(GridVw.FocusedRowHandle);
            _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
        }
        else
        {
            // The key uses the source record's Id.
            Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{selectedRow.Id}");

            recordForm.RecordSaved += async (_, args) => 
            {
                await LoadDataAsync(args.RecordId);
            };
            
            recordForm.RecordDeleted += async (_, args) =>
            {
                var row = GetRecordById(args.RecordId);
                if (row == null)
                    await LoadDataAsync();
                else
                    BindingSource.Remove(row);
                
                _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
            };
        }
    }

    /// <summary>
    /// LocateByValue searches the grid by the Id field and returns int.MinValue when nothing
    /// matches, which maps to null here.
    /// </summary>
    protected T? GetRecordById(int recordId)
    {
        var rowHandle = GridVw.LocateByValue("Id", recordId);
        if (rowHandle == int.MinValue)
            return null;
                
        return GridVw.GetRow(rowHandle) as T;
    }

    /// <summary>
    /// Opens the focused record. A save reloads the list and refocuses the saved Id, and a delete
    /// removes the row or reloads as in the add flow.
    /// </summary>
    protected virtual async void EditBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRow = GridVw.GetFocusedRowData<T>();
        if (selectedRow == null)
            return;

        // Находим форму для редактирования записи
        var recordForm = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, selectedRow, new BaseRecordFormOptions()
        {
            Editable = Options.Editable
        });

        if (recordForm != null
            && typeof(T).IsSubclassOf(typeof(BaseDocModel)))
        {
            recordForm.DocumentCommited += FormOnDocumentCommitedRollbacked;
            recordForm.DocumentRollbacked += FormOnDocumentCommitedRollbacked;
        }

        if (Options.ShowRecordFormAsDialog)
        {
            recordForm?.ShowDialog();

            switch (recordForm?.Record)
            {
                case null:
                    await LoadDataAsync();
                    break;
                case { Id: > 0 }:
                    await LoadDataAsync(recordForm.Record.Id);
                    break;
            }
            
            GridVw.RefreshRow(GridVw.FocusedRowHandle);
            _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
        }
        else
        {
            // Keyed by record Id, so the same record shares one key in OpenForm.
            Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{selectedRow.Id}");

            recordForm.RecordSaved += async (_, args) => 
            {
                await LoadDataAsync(args.RecordId);
            };
            
            recordForm.RecordDeleted += async (_, args) =>
            {
                var row = GetRecordById(args.RecordId);
                if (row == null)
                    await LoadDataAsync();
                else
                    BindingSource.Remove(row);
                
                _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
            };
        }
    }

    /// <summary>
    /// Uses ViewForm when one is configured and the edit form otherwise, always forced to
    /// read-only.
    /// </summary>
    private async void ViewBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRow = GridVw.GetFocusedRowData<T>();
        if (selectedRow == null)
            return;

        var recordFormOptions = new BaseRecordFormOptions()
        {
            Editable = Options.Editable
        };
        var recordForm = Options.ViewForm != null 
            ? UiExts.GetRecordForm<T>(Options.ViewForm, Options.CrudService, selectedRow, recordFormOptions)
            : UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, selectedRow, recordFormOptions);

        if (recordForm != null
            && typeof(T).IsSubclassOf(typeof(BaseDocModel)))
        {
            recordForm.DocumentCommited += FormOnDocumentCommitedRollbacked;
            recordForm.DocumentRollbacked += FormOnDocumentCommitedRollbacked;
        }
        
        // Without a resolved record form there is nothing to show.
        if (recordForm == null)
            return;

        // Set after creation so the form is read-only regardless of Options.Editable.
        recordForm.Options.Editable = false;

        if (Options.ShowRecordFormAsDialog)
        {
            recordForm?.ShowDialog();
        
            switch (recordForm?.Record)
	        {
		        case null:
			        await LoadDataAsync();
			        break;
		        case { Id: > 0 }:
			        await LoadDataAsync(recordForm.Record.Id);
			        break;
	        }

            GridVw.RefreshRow(GridVw.FocusedRowHandle);
            _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
        }
        else
        {
            Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{selectedRow.Id}");

            recordForm.RecordSaved += async (_, args) => 
            {
                await LoadDataAsync(args.RecordId);
            };
            
            recordForm.RecordDeleted += async (_, args) =>
            {
                var row = GetRecordById(args.RecordId);
                if (row == null)
                {
                    await LoadDataAsync();
                    _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
                }
                else
                {
                    BindingSource.Remove(row);
                    _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
                }
            };
        }
    }

    /// <summary>
    /// Deletes the selected or focused records one at a time after one confirmation, with the grid
    /// and edit buttons disabled while it runs.
    /// </summary>
    private async void DeleteBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRows = GridVw.GetSelectedFocusedRowsData<T>();
        if (selectedRows == null || selectedRows.Count == 0)
            return;
        
        // Removes repeated entries, such as the focused row also being among the selected rows, so
        // no record is deleted twice.
        selectedRows = selectedRows.Distinct().ToList();
        
        var message = "Удалить выделенные записи?";
        if (selectedRows.Count == 1)
            message = "Удалить запись?";
        
        if (XtraMessageBox.Show(message, "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        
        // Блокировка списка на время обработки
        GridVw.ShowLoadingPanel();
        GridCtrl.Enabled = false;
        EditBtn.Enabled = false;
        DeleteBtn.Enabled = false;
        CommitBtn.Enabled = false;
        RollbackBtn.Enabled = false;
        
        try 
        {
            foreach (var row in selectedRows)
            {
                // Удаляем объект
                try
                {
                    await Options.CrudService.DeleteAsync(row.Id);
                    
                    // Удаляем строку из GridView
                    BindingSource.Remove(row);
                    _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
                }
                catch (SqlException ex)
                {
                    Program.Log.Error(ex);

                    // Only error number 547, the case treated as other records referencing this
                    // one, is handled here; any other SQL error is rethrown to the outer catch and
                    // stops the loop.
                    if (ex.Number != 547)
                        throw;
                    
                    if (XtraMessageBox.Show(
                            $"Существуют записи ссылающиеся на запись #{row.Id}. " +
                            "Открыть список связей?",
                            "Связанные записи",
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Error) != DialogResult.OK)
                    {
                        // Cancel skips this record and goes on with the rest.
                        continue;
                    }
                    
                    RecordsLinksListForm form = new(typeof(T), row.Id);
                    form.ShowDialog();
                    // After showing the links, the remaining records are not deleted.
                    break;
                }
            }
        }
        catch (SqlException ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка БД",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on success and on error, so edit, delete, commit and rollback are all
            // re-enabled and the loading panel hidden.
            EditBtn.Enabled = true;
            DeleteBtn.Enabled = true;
            CommitBtn.Enabled = true;
            RollbackBtn.Enabled = true;
            GridCtrl.Enabled = true;
            GridVw.HideLoadingPanel();
        }
    }
    
    protected virtual async Task LoadDataAsync(int? recordIdToMove = null)
    {
        // Without a service the grid keeps whatever it shows and the loading panel is never shown.
        if (Options?.CrudService == null)
            return;
        
        try
        {
            GridVw.ShowLoadingPanel();
            
            var queryParameters = QueryParameters ?? new DynamicParameters();
        
            List<string> conditionsList = [];
            
            // Условия запроса
            if (!string.IsNullOrWhiteSpace(QueryConditions))
                conditionsList.Add(QueryConditions);
            
            // Период по дате создания
            if (typeof(T).GetInterface(nameof(ICreatedIndexModel)) != null)
            {
                // PeriodProperty overrides the column filtered by the period; it is written inside
                // square brackets.
                string periodPropertyName = string.IsNullOrWhiteSpace(Options.PeriodProperty)
                    ? nameof(ICreatedIndexModel.CreatedIndex)
                    : Options.PeriodProperty;
                
                List<string>  periodConditionsList = [];

                // Each bound is added only when set, so an open-ended period filters on one side
                // only.
                if (Period is { Start: not null } && Period.Start.Value != DateTime.MinValue)
                {
                    periodConditionsList.Add($"[{periodPropertyName}] >= @start");
                    queryParameters.Add("@start", Period.Start.Value);
                }

                if (Period is { End: not null } && Period.End.Value != DateTime.MinValue)
                {
                    periodConditionsList.Add($"[{periodPropertyName}] <= @end");
                    queryParameters.Add("@end", Period.End.Value);
                }


                if (periodConditionsList.Count > 0)
                {
                    var periodQuery = String.Join(" AND ", periodConditionsList);
                    // The exemption lets rows matching it through regardless of the period.
                    conditionsList.Add(String.IsNullOrWhiteSpace(Options.PeriodExemption)
                        ? periodQuery
                        : $"(({periodQuery}) OR ({Options.PeriodExemption}))");
                }
            }
            
            // With no conditions this is an empty string, passed on to GetListAsync as is.
            string conditions = String.Join(" AND ", conditionsList);

            List<string> orderByList = [];


            // Entries with ColumnSortOrder.None are dropped. For example, Name ascending, Id
            // descending and Code None give "Name asc,Id desc".
            if (Options.Sort != null)
            {
                orderByList = Options.Sort
                    .Where(w => w.Value != ColumnSortOrder.None)
                    .Select(s => s.Key + " " + (s.Value == ColumnSortOrder.Ascending ? "asc" : "desc"))
                    .ToList();
            }

            // Данные списка
            List<T> data = await Options.CrudService.GetListAsync(conditions, queryParameters, null,
                string.Join(',', orderByList), true);

            // Binds a fresh list, which also resets any rows added or removed in place since the
            // last load.
            SetDataSource(new BindingList<T>(data));
            
            // Позиционируемся на выбранную запись, если такое задано
            if (recordIdToMove != null)
            {
                // Falls back to the first row when the requested Id is not in the new data.
                int locatedRowHandle = GridVw.LocateByValue("Id", recordIdToMove);
                if (locatedRowHandle != int.MinValue)
                    GridVw.FocusedRowHandle = locatedRowHandle;
                else GridVw.MoveFirst();
            }
            else
                GridVw.MoveFirst();
            
            _recordsCntItm.Caption = $"Количество записей: {BindingSource.Count}";
            // Shows the period as the period model formats itself.
            _periodItm.Caption = $"Период: {Period}";
            
            // Sizes columns to the new data after each load.
            GridVw.BestFitColumns();
        }
        catch (Exception ex)
        {
            // Any failure is shown and logged, and the finally block still hides the loading
            // panel.
            XtraMessageBox.Show(ex.Message, "Ошибка",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            Program.Log.Error(ex);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Enter and double click open the view form when editing is hidden and viewing is shown,
    /// otherwise the edit form if it is shown, and nothing when both are hidden.
    /// </summary>
    protected virtual void KeyEnterAction()
    {
        if (EditBtn.Visibility == BarItemVisibility.Never && ViewBtn.Visibility != BarItemVisibility.Never)
            ViewBtnOnItemClick(this, null);
        else if (EditBtn.Visibility != BarItemVisibility.Never)
            EditBtnOnItemClick(this, null);
    }

    /// <summary>
    /// KeyPreview is set, so these keys reach the form before the grid. Each action also checks
    /// that its button is visible, so hidden actions stay unreachable from the keyboard.
    /// </summary>
    protected virtual void Form_KeyDown(object sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            // Обновление
            case Keys.F5:
                // F5 behaves like the Reload button and keeps the focused record.
                ReloadDataBtnOnItemClick(this, null);
                break;
            // Копирование
            case Keys.F9:
                if (Options.Editable && Options.AllowCopy&&CopyBtn.Visibility!=BarItemVisibility.Never)
                    CopyBtnOnItemClick(null, null);
                break;
            // Удаление
            case Keys.Delete:
                if (Options.Editable && DeleteBtn.Visibility != BarItemVisibility.Never)
                    DeleteBtnOnItemClick(this, null);
                break;
            // Добавление
            case Keys.Insert:
                if (Options.Editable && AddBtn.Visibility != BarItemVisibility.Never)
                    AddBtnOnItemClick(this, null);
                break;
            // Открытие формы редактирования
            case Keys.Enter:
                KeyEnterAction();
                break;
        }
    }

    /// <summary>
    /// Only double clicks on a data row open a record; headers, group rows and empty space are
    /// ignored.
    /// </summary>
    protected virtual void GridVw_DoubleClick(object? sender, EventArgs e)
    {
        if (e is not DXMouseEventArgs ex || sender is not GridView view)
            return;
        
        var info = view.CalcHitInfo(ex.Location);
        if (!info.InDataRow)
            return;

        KeyEnterAction();
    }

    /// <summary>
    /// Override to veto committing a row; returning false skips that row without an error message.
    /// </summary>
    protected virtual Task<bool> CheckBeforeCommitAsync(T row) => Task.FromResult(true);
    
    /// <summary>
    /// The service must implement IBaseDocCrudService&lt;&gt;, and CommitAsync is found and called
    /// by name through reflection with the row Id. Its awaited result, read as the int Result, is
    /// stored as the row's HeaderId. Per-row failures are collected and shown together at the end.
    /// </summary>
    protected virtual async void CommitBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
            return;
        
        var interfaces = Options.CrudService.GetType().GetInterfaces();
        if (!interfaces.Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBaseDocCrudService<>)))
        {
            XtraMessageBox.Show(Options.CrudService.GetType().Name 
                                + " не реализует " + typeof(IBaseDocCrudService<>).Name);
            return;
        }

        List<T> selectedRows = GridVw.GetSelectedFocusedRowsData<T>();
        if (selectedRows == null || selectedRows.Count == 0)
            return;
        
        var rows = selectedRows.Distinct().ToList();
        if (!rows.Any())
            return;


        // A service without a public CommitAsync makes the button do nothing.
        var method = Options.CrudService.GetType().GetMethod("CommitAsync");
        if (method == null)
            return;

        // Уведомления с ошибками
        var errors = new List<string>();

        try
        {
            GridVw.ShowLoadingPanel();

            foreach (T row in rows)
            {
                try
                {
                    if (!await CheckBeforeCommitAsync(row))
                        continue;

                    object?[]? parameters = [row.Id];
                    var invokeResult = method.Invoke(Options.CrudService, parameters) as Task;
                    // A non-Task result leaves the whole handler; the finally block hides the
                    // panel, but errors collected so far are not shown.
                    if (invokeResult == null)
                        return;

                    // ждем результат выполнения асинхронного метода
                    await invokeResult;

                    // получаем результат выполнения асинхронного метода
                    int headerId = (int)invokeResult.GetValue("Result");
                    // проставляем на выбранном документе идентификатор шапки документа
                    row.SetValue("HeaderId", headerId);
                    // Refreshes the buttons for the committed row, which disables delete and
                    // commit and enables rollback.
                    SetDocToolbar(row);
                }
                catch (Exception ex)
                {
                    Program.Log.Error(ex);
                    errors.Add($"Документ #{row.Id}: {ex.Message}");
                }
            }

            if (errors.Any())
                XtraMessageBox.Show(string.Join("\r\n", errors), "Ошибка проведения документов",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Same reflection flow as commit, calling RollbackAsync, whose result is read as the bool
    /// Result. Only a true result clears HeaderId; false leaves the row as committed without an
    /// error.
    /// </summary>
    protected virtual async void RollbackBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
            return;
        
        var interfaces = Options.CrudService.GetType().GetInterfaces();
        if (!interfaces.Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBaseDocCrudService<>)))
        {
            XtraMessageBox.Show(Options.CrudService.GetType().Name 
                                + " не реализует " + typeof(IBaseDocCrudService<>).Name);
            return;
        }
        
        List<T> selectedRows = GridVw.GetSelectedFocusedRowsData<T>();
        if (selectedRows == null || selectedRows.Count == 0)
            return;
        
        var rows = selectedRows.Distinct().ToList();
        if (!rows.Any())
            return;
        
        var method = Options.CrudService.GetType().GetMethod("RollbackAsync");
        if (method == null)
            return;
        
        // Уведомления с ошибками
        var errors = new List<string>();

        try
        {
            GridVw.ShowLoadingPanel();

            foreach (T row in rows)
            {
                // выполняем отмену проводки документа
                try
                {
                    object?[]? parameters = [row.Id];
                    var invokeResult = method.Invoke(Options.CrudService, parameters) as Task;
                    if (invokeResult == null)
                        return;

                    // ждем результат выполнения асинхронного метода
                    await invokeResult;

                    // получаем результат выполнения асинхронного метода
                    bool success = (bool)invokeResult.GetValue("Result");
                    if (success)
                    {
                        // A null HeaderId marks the document as not committed, which SetDocToolbar
                        // reads.
                        row.SetValue("HeaderId", null);
                        SetDocToolbar(row);
                    }   
                }
                catch (Exception ex)
                {
                    Program.Log.Error(ex);
                    errors.Add($"Документ #{row.Id}: {ex.Message}");
                }
            }
            
            if (errors.Any())
                XtraMessageBox.Show(string.Join("\r\n", errors), "Ошибка отмены проведения документов",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Keeps delete, commit and rollback in step with the focused document's state; other model
    /// types are skipped.
    /// </summary>
    private void GridVwOnFocusedRowChanged(object? sender, FocusedRowChangedEventArgs e)
    {
        if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
            return;
        
        if (sender is not GridView view)
            return;
        
        var row = view.GetRow(e.FocusedRowHandle);
        SetDocToolbar(row);
    }

    /// <summary>
    /// Rows without a HeaderId, or with zero or less, count as not committed. For example, HeaderId
    /// 0 enables delete and commit, while HeaderId 15 enables only rollback. A null row leaves the
    /// buttons as they are.
    /// </summary>
    protected virtual void SetDocToolbar(object? row)
    {
        if (row == null)
            return;

        // HeaderId is read by name and cast to int?, so it must hold an int or null.
        int? headerId = (int?)row.GetValue("HeaderId");

        // Запись не была проведена
        if (headerId == null || headerId <= 0)
        {
            DeleteBtn.Enabled = true;
            CommitBtn.Enabled = true;
            RollbackBtn.Enabled = false;
        }
        // Запись была проведена
        else
        {
            DeleteBtn.Enabled = false;
            CommitBtn.Enabled = false;
            RollbackBtn.Enabled = true;
        }
    }

    /// <summary>
    /// Applies a commit or rollback done in a record form to the grid row with the same Id; rows
    /// not in the grid are ignored.
    /// </summary>
    private void FormOnDocumentCommitedRollbacked(object? sender, DocumentIdEventArgs e)
    {
        var row = GetRecordById(e.RecordId);
        if (row == null)
            return;
        
        row.SetValue("HeaderId", e.HeaderId);
        SetDocToolbar(row);
    }
}
