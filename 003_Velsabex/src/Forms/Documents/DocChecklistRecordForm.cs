/*
 * Edits one checklist document and adds characteristics, loads and vehicle logic around the base
 * record form. Before load it builds two characteristics sections, "Const" conditions and
 * "Editable" values, plus an applied-loads detail list, and registers them in RecordAdds;
 * SetParametersTab then finds the sections there by LogicalName and groups them in one tab control
 * that can move between a tab page and a floating dock panel. After load, the brand, model, frame
 * and engine lookups narrow each other, and lane or date changes fill staff from the staff plan.
 * The Fill button fills empty section rows from past tests of the same frame, falling back to
 * defaults.
 */
using JalriTo;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Velsabex.Controls;
using Velsabex.LookUps;
using JalriTo;
using Velsabex.ParametersControls;
using Velsabex.Properties;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Forms.Documents;

public class DocChecklistRecordForm : BaseRecordForm<DocChecklistModel>
{
    /// <summary>
    /// Created in SetToolbar; until then it holds null despite the null! initializer, so code that
    /// can run earlier checks it.
    /// </summary>
    protected BarLargeButtonItem OpenDocClaimsBtn = null!;
    protected BarLargeButtonItem FillParametersBtn = null!;
    /// <summary>
    /// Loaded on the first sort and reused by every later sort while the form lives.
    /// </summary>
    private IReadOnlyDictionary<int, int>? _indicatorOrder;
    /// <summary>
    /// Both label dictionaries are loaded once by SetupCharacteristicLabelsAsync and handed to each
    /// section.
    /// </summary>
    private IReadOnlyDictionary<int, string>? _parameterDisplayNames;
    private IReadOnlyDictionary<int, string>? _parameterPaths;
    protected BarLargeButtonItem CharacteristicsWindowBtn = null!;
    /// <summary>
    /// Created on the first toggle; null means the floating window has never been opened.
    /// </summary>
    private DockPanel? _characteristicsWindow;
    private DockManager? _dockManager;
    private DetailListControl<DocChecklistLoadModel>? _loadsControl;
    /// <summary>
    /// The one tab control that holds both characteristics sections; it is reparented between
    /// _characteristicsPage and the floating window, so it sits in only one of them at a time.
    /// </summary>
    private readonly XtraTabControl _characteristicsTabs = new() { Dock = DockStyle.Fill };
    private readonly XtraTabPage _characteristicsPage = new() { Text = @"Характеристики" };
    /// <summary>
    /// Engine id that this form itself put into Record.EngineId from a frame;
    /// FillEngineFromFrameAsync uses it to tell an engine it filled in from one the user chose.
    /// </summary>
    private int? _engineFromFrame;
    /// <summary>
    /// LogicalName values of the two characteristics sections, used everywhere to pick them out of
    /// RecordAdds and skip the loads list.
    /// </summary>
    private static readonly HashSet<string> ParameterSections = ["Const", "Editable"];

    /// <summary>
    /// Each constructor passes its own new DocChecklistsCrudService: with no id, with an id to
    /// load, or with a ready record object.
    /// </summary>
    public DocChecklistRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new DocChecklistsCrudService(), parameters) { }

    public DocChecklistRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new DocChecklistsCrudService(), id, parameters) { }

    public DocChecklistRecordForm(DocChecklistModel record, BaseRecordFormOptions? parameters = null)
        : base(new DocChecklistsCrudService(), record, parameters) { }

    /// <summary>
    /// Runs before the base load so that the sections added to RecordAdds here already exist when
    /// the base and the later steps go through RecordAdds.
    /// </summary>
    protected override Task BeforeFormOnLoadAsync()
    {
        // Options may still be null from the constructor default, so it is created before any
        // setting is written into it.
        Options ??= new BaseRecordFormOptions();
        Options.DefaultValues ??= [];
        // The current time goes through Trunc before it becomes the Dated default, and AddOrUpdate
        // puts it in place of any Dated default already given.
        Options.DefaultValues.AddOrUpdate("Dated", DateTime.Now.Trunc());

        Options.FilesParameters = new BaseRecordFormFilesParameters
        {
            HasFiles = true,
            AvailableFileTypeNames = [.. AttachedFilesCatalog.DocChecklist]
        };

        // The base parameters tab becomes the "Editable" section; its LogicalName must stay equal
        // to an entry of ParameterSections, or Fill, filtering and sorting will skip it.
        Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
        Options.ParametersOptions.HasParameters = true;
        Options.ParametersOptions.Editable = Options.Editable;
        Options.ParametersOptions.SourceTypes = [SourceType.DocChecklist];
        Options.ParametersOptions.ParametersListControlType = typeof(DocChecklistParametersControl);
        Options.ParametersOptions.HeightAdd = 0;
        Options.ParametersOptions.TabTitle = @"Изменяемые характеристики";
        Options.ParametersOptions.LogicalName = "Editable";

        // The "Const" section is built here with its own options, taking the same editability and
        // source type as the editable one.
        var constControl = new DocChecklistConditionsControl(new BaseRecordFormParametersOptions
        {
            Editable = Options.Editable,
            HeightAdd = 0,
            SourceTypes = [SourceType.DocChecklist],
            LogicalName = "Const"
        })
        {
            Dock = DockStyle.Fill
        };
        var constPage = new XtraTabPage { Text = @"Условно постоянные характеристики" };
        constPage.Controls.Add(constControl);
        _characteristicsTabs.TabPages.Add(constPage);
        // Adding the section to RecordAdds is what lets the filters on ParameterSections, and
        // SetFillParametersAction, reach it.
        RecordAdds.Add(constControl);

        // Rows of the loads list are tied to the checklist through the "ChecklistId" column.
        _loadsControl = new DetailListControl<DocChecklistLoadModel>("ChecklistId")
        {
            Dock = DockStyle.Fill,
            LogicalName = "Loads"
        };
        _loadsControl.Options.Title = @"Применённые грузы";
        _loadsControl.Options.AllowCopy = false;
        _loadsControl.Options.ShowClearButton = true;
        // The list totals the WeightKg column.
        _loadsControl.Options.SumColumn = nameof(DocChecklistLoadModel.WeightKg);

        // The spare third tab page is enabled, shown and renamed to host the loads list; layout is
        // suspended while the page changes.
        Add3TabPage.SuspendLayout();
        Add3TabPage.Enabled = true;
        Add3TabPage.PageVisible = true;
        Add3TabPage.Text = @"Применённые грузы";
        Add3TabPage.Controls.Add(_loadsControl);
        Add3TabPage.ResumeLayout();
        // Registered in RecordAdds so it takes part in the record's extra sections;
        // OnDocumentCommited reloads it after a commit.
        RecordAdds.Add(_loadsControl);

        return base.BeforeFormOnLoadAsync();
    }

    /// <summary>
    /// Runs after the base builds its parameters tab, whose page content is then moved into the
    /// shared characteristics tab control.
    /// </summary>
    protected override void SetParametersTab()
    {
        base.SetParametersTab();

        // The base page's children go to a new page inside _characteristicsTabs and the original
        // page is hidden, so "Const" (added first) and "Editable" sit as two tabs of one control.
        _characteristicsTabs.TabPages.Add(MoveToNewPage(ParametersTabPage));

        // Both sections get the form's Fill routine as their fill button action and the filter
        // that drops present or inapplicable parameters when new ones are picked.
        foreach (var section in RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)).OfType<IParametersValuesHost>() )
        {
            section.FillButtonAction = FillParametersAsync;
            section.FillParametersFilter = FilterApplicableParametersAsync;
        }

        _characteristicsPage.Controls.Add(_characteristicsTabs);

        TabCtrl.SuspendLayout();
        TabCtrl.TabPages.Add(_characteristicsPage);
        // The characteristics page is moved to index 1, right after the first tab of the main tab
        // control.
        TabCtrl.TabPages.Move(1 , _characteristicsPage);
        TabCtrl.ResumeLayout();

        // The parameters page is now hidden, so the loads page is selected instead.
        ParametersTabCtrl.SelectedTabPage = Add3TabPage;
    }

    /// <summary>
    /// A visible window is closed by moving the tabs back and hiding it; otherwise the window is
    /// made on first use and the tabs are moved into it.
    /// </summary>
    private void ToggleCharacteristicsWindow()
    {
        if (_characteristicsWindow is { Visibility: DockVisibility.Visible })
        {
            ReturnCharacteristicsToTab();
            _characteristicsWindow.Visibility = DockVisibility.Hidden;
        }
        else
        {
            if (_characteristicsWindow == null)
            {
                // One dock manager per form, disposed together with the form.
                _dockManager = new DockManager { Form = this };
                Disposed += (_, _) => _dockManager.Dispose();
                // Closing the panel with its own close button also moves the tabs back, so they do
                // not stay inside a hidden panel.
                _dockManager.ClosingPanel += (_, e) =>
                {
                    if (e.Panel == _characteristicsWindow)
                        ReturnCharacteristicsToTab();
                };

                _characteristicsWindow = _dockManager.AddPanel(DockingStyle.Float);
                var options = _characteristicsWindow.Options;
                // Only floating is allowed: every docking side, fill docking, tabbed documents and
                // auto-hide are turned off.
                options.AllowDockLeft = options.AllowDockRight = false;
                options.AllowDockTop = options.AllowDockBottom = false;
                options.AllowDockFill = options.AllowDockAsTabbedDocument = false;
                options.ShowAutoHideButton = false;
                options.ShowCloseButton = true;
                // Size and offset each come from UiExts.ZoomToHeight with three candidate values;
                // the location is a third of the client width across, converted to screen
                // coordinates because a floating panel is placed on the screen.
                _characteristicsWindow.FloatSize = new Size(Velsabex.Utils.UiExts.ZoomToHeight(900, 1100, 1300),
                Velsabex.Utils.UiExts.ZoomToHeight(600, 720, 860));
                var floatLocation = PointToScreen(new Point(ClientSize.Width / 3, Velsabex.Utils.UiExts.ZoomToHeight(90, 110, 130)));
                _characteristicsWindow.FloatLocation = floatLocation;
            }

            // The title is set on every show, so it follows the form's current caption.
            _characteristicsWindow.Text = @"Характеристики — " + Text;
            _characteristicsWindow.ControlContainer.Controls.Add(_characteristicsTabs);
            _characteristicsWindow.Visibility = DockVisibility.Visible;
            // The tab page is hidden while its content lives in the window, and the check button
            // is shown pressed.
            _characteristicsPage.PageVisible = false;

            // The button is null until SetToolbar has run.
            if (CharacteristicsWindowBtn != null)
                CharacteristicsWindowBtn.Down = true;
        }
    }

    /// <summary>
    /// Puts the characteristics tab control back into its tab page, shows and selects that page,
    /// and releases the check button.
    /// </summary>
    private void ReturnCharacteristicsToTab()
    {
        // The dock manager's closing event can still fire while the form is going away; nothing is
        // moved then.
        if (IsDisposed || Disposing)
            return;

        // Already in the page: nothing to do, so the hide path and the closing event can both call
        // this without effect the second time.
        if (_characteristicsTabs.Parent == _characteristicsPage)
            return;

        _characteristicsPage.Controls.Add(_characteristicsTabs);
        _characteristicsPage.PageVisible = true;
        TabCtrl.SelectedTabPage = _characteristicsPage;

        if (CharacteristicsWindowBtn != null)
            CharacteristicsWindowBtn.Down = false;
    }

    /// <summary>
    /// Creates a page with the same caption, moves every child control of source into it and hides
    /// source.
    /// </summary>
    private static XtraTabPage MoveToNewPage(XtraTabPage source)
    {
        var page = new XtraTabPage { Text = source.Text };
        // The children are copied to a list first, because adding a control to the new page
        // removes it from source.Controls during the loop.
        foreach (var child in source.Controls.Cast<Control>().ToList())
            page.Controls.Add(child);
        source.PageVisible = false;
        return page;
    }

    /// <summary>
    /// The "Const" section fills with the Condition view, every other entry of RecordAdds, the
    /// loads list included, with the Value view.
    /// </summary>
    protected override void SetFillParametersAction()
    {
        foreach (var section in RecordAdds)
        {
            var view = section.LogicalName == "Const" ? ParameterView.Condition : ParameterView.Value;
            // view is a fresh variable on each pass, so each lambda keeps its own section's view.
            section.SetFillParametersAction(() => new ParameterFillListControlFillPayload { ParameterView = view });
        }

        base.SetFillParametersAction();
    }

    /// <summary>
    /// Wires the vehicle lookups, staff filling, VIN paste blocking and measure flags once the
    /// record is loaded, then calls the base last.
    /// </summary>
    protected override async Task AfterFormOnLoad()
    {
        var brandCtrl = DataLayout.GetLookup<VehicleBrandModel>("BrandId");
        var modelCtrl = DataLayout.GetLookup<VehicleModelModel>("ModelId");
        var frameCtrl = DataLayout.GetLookup<VehicleFrameModel>("FrameId");
        var engineCtrl = DataLayout.GetLookup<VehicleEngineModel>("EngineId");

        // LoadDataOnPopup is set on all four lookups before their filters change below.
        brandCtrl.Options.LoadDataOnPopup = true;
        modelCtrl.Options.LoadDataOnPopup = true;
        frameCtrl.Options.LoadDataOnPopup = true;
        engineCtrl.Options.LoadDataOnPopup = true;

        // The " 1=0 " condition matches no rows, so model and engine lists stay empty until a
        // brand is known.
        modelCtrl.Options.QueryConditions = " 1=0 ";
        engineCtrl.Options.QueryConditions = " 1=0 ";

        // A loaded record gets the filters its saved brand and model call for; brand 0 leaves
        // model and engine empty, and the frame filter falls back as SetFrameFilter shows.
        if (Record != null)
        {
            if (Record.BrandId > 0)
            {
                modelCtrl.Options.QueryConditions = " BrandId = @BrandId ";
                modelCtrl.Options.QueryParameters.AddOrUpdate("BrandId", Record.BrandId);
            }
            SetFrameFilter(frameCtrl, Record.BrandId, Record.ModelId);
            if (Record.BrandId > 0)
            {
                SetEngineFilter(engineCtrl, Record.BrandId);
            }
        }

        // The handlers are local functions below that capture the four lookups.
        brandCtrl.EditValueChanged += OnBrandChanged;
        modelCtrl.EditValueChanged += OnModelChanged;
        frameCtrl.EditValueChanged += OnFrameChanged;
        // Runs for the saved frame: an engine that equals the frame's engine becomes marked as
        // filled from the frame, so a later frame change may replace it.
        await FillEngineFromFrameAsync(Record?.FrameId);
        // Staff is filled again each time the lane or the date changes.
        DataLayout.GetLookup<LaboratoryLaneModel>("LaboratoryLaneId").EditValueChanged += async (_, _) => await FillStaffFromPlanAsync();
        if (DataLayout.GetControlByFieldName("Dated") is BaseEdit datedEdit)
            datedEdit.EditValueChanged += async (_, _) => await FillStaffFromPlanAsync();
        // A new record's defaulted lane and date are set before these handlers, so its staff is
        // filled here, as part of loading that leaves the card unchanged; a copy keeps its source's.
        if (Record is { Id: <= 0 } && Options.InitialRecord is null)
        {
            await FillStaffFromPlanAsync();
            // Filling staff at load must not count as a user change.
            HasRecordChanged = false;
        }

        // Vin: запрет вставки из буфера обмена, если она не разрешена в настройках.
        if (!(await new SysOptionsCrudService().GetCurrentAsync()).VinClipboard && DataLayout.GetControlByFieldName("Vin") is TextEdit vinEdit)
        {
            // Ctrl+V and Shift+Insert are swallowed, and the Apps key is marked handled.
            vinEdit.KeyDown += (_, args) =>
            {
                if ((args.Control && args.KeyCode == Keys.V) || (args.Shift && args.KeyCode == Keys.Insert))
                    args.SuppressKeyPress = true;
                if (args.KeyCode == Keys.Apps)
                    args.Handled = true;
            };
            // An empty menu is set in place of the editor's context menu, so right-click offers no
            // Paste.
            vinEdit.ContextMenuStrip = new ContextMenuStrip();
        }

        // Pairs each measure with its not-applicable flag.
        SetMeasureNotApplicableLinks();

        // Labels and highlighting are set on the sections before the first sort.
        await SetupCharacteristicLabelsAsync();
        await SortCharacteristicsAsync();

        await base.AfterFormOnLoad();

        // A new brand requeries models by that brand; the frame filter is then rebuilt from the
        // brand alone, with null as the model.
        async void OnBrandChanged(object? sender, EventArgs e)
        {
            if (sender is not BaseSearchLookUpEdit<VehicleBrandModel> brand)
                return;

            modelCtrl.Options.QueryConditions = " BrandId = @BrandId ";
            modelCtrl.Options.QueryParameters.AddOrUpdate("BrandId", brand.EditValue);
            await modelCtrl.LoadDataAsync();
            // A model of this brand (as the one a frame picked first fills in) keeps its frame and engine.
            var keepFrame = modelCtrl.GetSelectedDataRow() != null;
            if (!keepFrame)
                frameCtrl.ClearData(true);
            SetFrameFilter(frameCtrl, brand.EditValue as int?, null);
            if (!keepFrame)
                engineCtrl.ClearData(true);
            SetEngineFilter(engineCtrl, brand.EditValue as int?);
            await engineCtrl.LoadDataAsync();
        }

        // Takes the brand from Record, not from the brand control, and filters frames by the new
        // model, or by brand when the model is empty.
        async void OnModelChanged(object? sender, EventArgs e)
        {
            if (sender is not BaseSearchLookUpEdit<VehicleModelModel> model)
                return;

            SetFrameFilter(frameCtrl, Record?.BrandId, model.EditValue as int?);
            await frameCtrl.LoadDataAsync();
        }

        // The selected row is passed on so the two fills need not fetch the frame again; the
        // engine filter uses Record's brand, which the first fill may just have set.
        async void OnFrameChanged(object? sender, EventArgs e)
        {
            if (sender is not BaseSearchLookUpEdit<VehicleFrameModel> frame)
                return;

            var selected = frame.GetSelectedDataRow() as VehicleFrameModel;
            await FillModelAndBrandFromFrameAsync(frame.EditValue as int?, selected);
            await FillEngineFromFrameAsync(frame.EditValue as int?, selected);
            SetEngineFilter(engineCtrl, Record?.BrandId);
        }
    }

    /// <summary>
    /// Подставляет сотрудников из штатной расстановки линии на дату документа.
    /// </summary>
    private async Task FillStaffFromPlanAsync()
    {
        // Needs a lane and a date; default(DateTime) counts as no date.
        if (Record == null || Record.LaboratoryLaneId <= 0 || Record.Dated == default)
            return;

        try
        {
            var staff = await new StaffPlanService().GetStaffPlanNamesAsync(Record.LaboratoryLaneId, Record.Dated);

            // Boss and expert are only replaced when the plan names one, so an existing choice
            // stays otherwise.
            var boss = staff.FirstOrDefault(s => s.StaffType == StaffPlanType.Boss);
            if (boss != null)
                Record.BossId = boss.StaffId;

            var expert = staff.FirstOrDefault(s => s.StaffType == StaffPlanType.Expert);
            if (expert != null)
                Record.ExpertId = expert.StaffId;

            // The trainee is always set, and becomes null when the plan names none.
            Record.TraineeId = staff.FirstOrDefault(s => s.StaffType == StaffPlanType.Trainee)?.StaffId;
        }
        catch (Exception e)
        {
            // A failure is only logged; the staff fields keep whatever was set before it.
            Program.Log.Error(e);
        }
    }

    protected override void SetDataLayout()
    {
        // Custom editors and read-only names are registered before base.SetDataLayout builds the
        // layout.
        Options.CustomControls ??= [];
        Options.CustomControls.Add("BodyColor", new BaseRecordFormControl { Control = new BodyColorLookUpEdit() });
        Options.CustomControls.Add("SeatsScheme", new BaseRecordFormControl { Control = new SeatsSchemeLookUpEdit() });

        Options.ReadOnlyProperties.Add("SeatsCount");

        base.SetDataLayout();

        DataLayout.SuspendLayout();
        DataLayout.BeginUpdate();

        // Height is capped at ChecklistLayoutHeight while the layout is tightened, and the same
        // height becomes the minimum afterwards.
        DataLayout.MaximumSize = new Size(DataLayout.MaximumSize.Width, ChecklistLayoutHeight);
        DataLayout.Root.Padding = new DevExpress.XtraLayout.Utils.Padding(1, 1, 1, 1);
        // Outer tab groups get no padding and each of their pages a one-pixel padding.
        foreach (var group in DataLayout.Root.Items.OfType<TabbedControlGroup>())
        {
            group.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            foreach (LayoutControlGroup page in group.TabPages)
                page.Padding = new DevExpress.XtraLayout.Utils.Padding(1, 1, 1, 1);
        }

        // Mileage gets a spacer; EnginePhotoTaken and EngineType each get an empty item on their
        // right.
        PadRow("Mileage");
        SplitRight("EnginePhotoTaken");

        SplitRight("EngineType");

        PadRow("StopSignalWidthDistance", "StopSignalWidthDistanceNotApplicable");

        DataLayout.EndUpdate();
        DataLayout.ResumeLayout(false);
        DataLayout.MinimumSize = new Size(300, ChecklistLayoutHeight);
    }

    /// <summary>
    /// Adds to fieldName's group one empty space item per name (fieldName first, then alsoLike)
    /// that exists, each sized like the item of that name.
    /// </summary>
    private void PadRow(string fieldName, params string[] alsoLike)
    {
        var item = DataLayout.GetItemByFieldName(fieldName);
        // Without the first field nothing is added, even when the other names exist.
        if (item == null)
            return;

        foreach (var name in Enumerable.Concat(new[] { fieldName }, alsoLike))
        {
            var partner = DataLayout.GetItemByFieldName(name);
            if (partner == null)
                continue;

            EmptySpaceItem item1 = new EmptySpaceItem();
            item.Parent.Add(item1);
            // Example: PadRow("StopSignalWidthDistance", "StopSignalWidthDistanceNotApplicable")
            // adds two spacers, one the size of each item.
            item1.Size = partner.Size;
        }
    }

    /// <summary>
    /// An empty item inserted on the item's right shares that row with it.
    /// </summary>
    private void SplitRight(string fieldName)
    {
        var item = DataLayout.GetItemByFieldName(fieldName);
        if (item == null)
            return;

        item.Parent.AddItem(new EmptySpaceItem(), item, DevExpress.XtraLayout.Utils.InsertType.Right);
    }

    /// <summary>
    /// Height from UiExts.ZoomToHeight with three candidate values; read by SetDataLayout twice.
    /// </summary>
    private static int ChecklistLayoutHeight => Velsabex.Utils.UiExts.ZoomToHeight(355, 414, 480);

    /// <summary>
    /// Adds three buttons between BeginInit/EndInit and BeginUpdate/EndUpdate.
    /// </summary>
    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();

        // Кнопка перехода к документам заявителей.
        OpenDocClaimsBtn = new BarLargeButtonItem(BarMng, "Документы\n заявителей")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "OpenDocClaimsBtn",
        };
        // Small icons put the caption on the right, large ones below it.
        OpenDocClaimsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.claim_16 : Resources.claim_32;
        OpenDocClaimsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;
        OpenDocClaimsBtn.ItemClick += OpenDocClaimsBtnOnItemClick;
        // Inserts shift later links: OpenDocClaims goes to 5, Fill is then inserted at 5, and the
        // window button at 6, giving Fill, window button, OpenDocClaims at 5, 6, 7.
        Toolbar.LinksPersistInfo.Insert(5, new LinkPersistInfo(OpenDocClaimsBtn, true));

        // Кнопка заполнения параметров по прошлым испытаниям и значениям по умолчанию.
        FillParametersBtn = new BarLargeButtonItem(BarMng, @"Заполнить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "FillParametersBtn",
            CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom
        };
        // If the icon cannot be loaded, the exception is ignored and the button has no icon.
        try
        {
            FillParametersBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage(
                Program.LocalSettings.ShowSmallIcons
                    ? "images/format/fillbackground_16x16.png"
                    : "images/format/fillbackground_32x32.png");
        }
        catch { }
        FillParametersBtn.ItemClick += FillParametersBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(5, new LinkPersistInfo(FillParametersBtn, true));

        // A check button; its Down state follows the window and is set by
        // ToggleCharacteristicsWindow and ReturnCharacteristicsToTab.
        CharacteristicsWindowBtn = new BarLargeButtonItem(BarMng, "Характеристики\n в окне")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "CharacteristicsWindowBtn",
            ButtonStyle = BarButtonStyle.Check,
            CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom
        };
        CharacteristicsWindowBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage(
            Program.LocalSettings.ShowSmallIcons
                ? "images/actions/open_16x16.png"
                : "images/actions/open_32x32.png");
        // The caption is centered in all four appearance states.
        foreach (var appearance in new[] { CharacteristicsWindowBtn.ItemAppearance.Normal, CharacteristicsWindowBtn.ItemAppearance.Hovered,
                     CharacteristicsWindowBtn.ItemAppearance.Pressed, CharacteristicsWindowBtn.ItemAppearance.Disabled })
        {
            appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
        }
        CharacteristicsWindowBtn.ItemClick += (_, _) => ToggleCharacteristicsWindow();
        Toolbar.LinksPersistInfo.Insert(6, new LinkPersistInfo(CharacteristicsWindowBtn, true));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    /// <summary>
    /// Сужает список кузовов по выбранной модели, а если её нет — по бренду.
    /// </summary>
    private static void SetFrameFilter(BaseSearchLookUpEdit<VehicleFrameModel> frameCtrl, int? brandId, int? modelId)
    {
        // A model wins over a brand. Example: brand 3 and no model gives frames whose model
        // belongs to brand 3; neither gives an empty condition.
        if (modelId is > 0)
        {
            frameCtrl.Options.QueryConditions = " ModelId = @ModelId ";
            frameCtrl.Options.QueryParameters.AddOrUpdate("ModelId", modelId);
        }
        else if (brandId is > 0)
        {
            frameCtrl.Options.QueryConditions = @" ModelId IN
                     (SELECT m.Id FROM vehicle_models m
                       WHERE m.BrandId = @BrandId) ";
            frameCtrl.Options.QueryParameters.AddOrUpdate("BrandId", brandId);
        }
        else
        {
            frameCtrl.Options.QueryConditions = string.Empty;
        }
    }

    /// <summary>
    /// Подставляет в пустые поля модели и бренда данные выбранного кузова.
    /// </summary>
    private async Task FillModelAndBrandFromFrameAsync(int? frameId, VehicleFrameModel? known = null)
    {
        // Fills only empty fields; nothing changes when both model and brand are already set.
        if (Record == null)
            return;
        if (frameId is not > 0)
            return;
        if (Record.ModelId > 0 && Record.BrandId > 0)
            return;   // пользователь уже выбрал — не вмешиваемся

        // A row handed in by the caller saves a fetch.
        var frame = known ?? await UiExts.GetCrudService<VehicleFrameModel>().GetAsync(frameId.Value);
        if (frame is not { ModelId: > 0 })
            return;
        // Example: frame 10 with model 4, and model 4 of brand 2, on an empty record gives ModelId
        // 4 and BrandId 2.
        if (Record.ModelId <= 0)
            Record.ModelId = frame.ModelId;

        if (Record.BrandId > 0)
            return;
        // The brand always comes from the frame's model, even when Record already had a different
        // model.
        var model = await UiExts.GetCrudService<VehicleModelModel>().GetAsync(frame.ModelId);
        if (model is { BrandId: > 0 })
            Record.BrandId = model.BrandId;
    }

    /// <summary>
    /// Сужает список двигателей по выбранному бренду.
    /// </summary>
    private static void SetEngineFilter(BaseSearchLookUpEdit<VehicleEngineModel> engineCtrl, int? brandId)
    {
        // Without a brand the " 1=0 " condition shows no engines.
        if (brandId is not > 0)
        {
            engineCtrl.Options.QueryConditions = " 1=0 ";
            return;
        }

        engineCtrl.Options.QueryConditions = " BrandId = @BrandId ";
        engineCtrl.Options.QueryParameters.AddOrUpdate("BrandId", brandId);
    }

    /// <summary>
    /// Подставляет в пустое поле двигателя двигатель выбранного кузова.
    /// Введённое пользователем не трогаем.
    /// </summary>
    private async Task FillEngineFromFrameAsync(int? frameId, VehicleFrameModel? known = null)
    {
        if (Record == null)
            return;
        if (frameId is not > 0)
            return;

        // linked is the frame's engine, or null when the frame has none or was not found.
        var frame = known ?? await UiExts.GetCrudService<VehicleFrameModel>().GetAsync(frameId.Value);
        int? linked = frame is { EngineId: > 0 } ? frame.EngineId : null;

        // Не перезаписываем то, что ввёл пользователь (всё, кроме того, что мы подставили сами).
        if (Record.EngineId > 0 && Record.EngineId != _engineFromFrame)
        {
            if (Record.EngineId == linked)
                _engineFromFrame = linked;
            return;
        }

        // An empty engine, or one filled from a frame, is set to the frame's engine, and cleared
        // when that frame has none.
        Record.EngineId = linked;
        _engineFromFrame = linked;
    }

    private async void FillParametersBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        await FillParametersAsync();
    }

    /// <summary>
    /// Исключает параметры, которые уже есть в разделах, остальные отфильтровывает
    /// по применимости к типу двигателя на дату документа.
    /// </summary>
    private async Task<List<ParameterModel>> FilterApplicableParametersAsync(List<ParameterModel> parameters)
    {
        // Параметры, уже добавленные в разделы.
        var present = RecordAdds
            .Where(w => ParameterSections.Contains(w.LogicalName))
            .OfType<IParametersValuesHost>()
            .SelectMany(s => s.ParameterRows)
            .Select(r => r.ParameterId)
            .ToHashSet();

        parameters = parameters.Where(p => !present.Contains(p.Id)).ToList();
        // Without an engine type, or with nothing left, the list is returned without the
        // applicability check.
        if (Record?.EngineType is not { } engineType || parameters.Count == 0)
            return parameters;

        var applicable = await new ParametersService().GetApplicableParameterIdsAsync(
            [.. parameters.Select(p => p.Id)], engineType, Record.Dated);

        return parameters.Where(p => applicable.Contains(p.Id)).ToList();
    }

    /// <summary>
    /// Заполняет пустые параметры разделов значениями из прошлых испытаний этого ТС,
    /// а где их нет — значениями по умолчанию.
    /// </summary>
    private async Task FillParametersAsync()
    {
        // A disabled button also blocks calls that come through the sections' own fill button
        // action.
        if (FillParametersBtn is { Enabled: false })
            return;

        IOverlaySplashScreenHandle? waiting = null;
        IOverlaySplashScreenHandle? windowWaiting = null;

        // Hides whichever overlays are shown and clears their handles, so later calls do nothing
        // more than reset the cursor.
        void HideWaiting()
        {
            if (waiting != null)
                HideLoadingPanel(waiting);
            if (windowWaiting != null)
                HideLoadingPanel(windowWaiting);
            waiting = windowWaiting = null;
            Cursor = Cursors.Default;
        }

        try
        {
            // Past tests are looked up by frame, so a frame is required.
            if (Record?.FrameId is not > 0)
            {
                XtraMessageBox.Show(@"Сначала выберите кузов: результаты прошлых испытаний ищутся по нему.",
                    @"Заполнение параметров", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Cursor = Cursors.WaitCursor;
            waiting = ShowLoadingPanel();
            // The floating window gets an overlay of its own besides the form's.
            if (_characteristicsWindow?.Visibility == DockVisibility.Visible)
                windowWaiting = SplashScreenManager.ShowOverlayForm(_characteristicsWindow);

            // Each section's own FillAsync runs before the rows are gathered below.
            foreach (var section in RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)))
                await section.FillAsync();

            // Values from past tests are keyed by parameter id and limited by the engine and the
            // options taken from Record.
            var substitutions = await new VehicleTestHistoryService()
                .GetValuesForVehicleAsync(Record.FrameId.Value, Record.EngineId, VehicleTestHistoryService.OptionsPayload.Of(Record));

            var rows = RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)).OfType<IParametersValuesHost>()
                .SelectMany(s => s.ParameterRows).ToList();

            // Если по параметру ничего не нашли, подставляется его значение по умолчанию.
            var defaults = await new ParametersService()
                .GetDefaultValuesAsync([.. rows.Select(r => r.ParameterId).Distinct()]);

            // filledNotApplicable is a part of the two fill counts. Example: 20 rows, 8 empty, 5
            // from history, 2 by default of which 1 not applicable leaves 8-5-2 = 1 to enter.
            int total = 0, was = 0, filledDirectly = 0, filledByDefault = 0, filledNotApplicable = 0;
            foreach (var row in rows)
            {
                total++;
                // Строки со значением или с отметкой «не применяется» уже заполнены — не перезаписываем.
                if (row.Value != null && !string.IsNullOrWhiteSpace(row.Value.ToString()) ||
                    row is INotApplicableRow { NotApplicable: true })
                    continue;
                was++;

                bool usedDefault = false;
                // History wins; a default is used only when history has no entry, and ForFill may
                // still give null, which leaves the row empty.
                if (!substitutions.TryGetValue(row.ParameterId, out var substitution))
                {
                    substitution = defaults.TryGetValue(row.ParameterId, out var def)
                        ? ParameterDefaults.ForFill(def, row.ParameterComboValues)
                        : null;
                    if (substitution == null)
                        continue;
                    usedDefault = true;
                }

                // Rows without the flag are skipped, stay empty and count as still to enter.
                if (substitution.NotApplicable)
                {
                    // Отметку «не применяется» можно поставить только строкам, у которых есть такой флаг.
                    if (row is not INotApplicableRow target)
                        continue;
                    target.NotApplicable = true;
                    row.Value = null;
                    filledNotApplicable++;
                }
                else
                {
                    row.Value = substitution.Value;
                }

                if (usedDefault)
                    filledByDefault++;
                else
                    filledDirectly++;
            }

            // Values were written into the row objects, so each section redraws its rows.
            foreach (var section in RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)).OfType<IParametersValuesHost>())
                section.RefreshRows();

            // Незаполненные поднимаем вверх.
            await SortCharacteristicsAsync();

            // A row only marked not applicable always counts in one of these two, so any fill
            // marks the record changed.
            if (filledDirectly + filledByDefault > 0)
                HasRecordChanged = true;

            // The overlays are removed before the summary box so they do not stay up behind it.
            HideWaiting();

            XtraMessageBox.Show(
                $"Параметров в разделах: {total}." +
                $"{Environment.NewLine}Было незаполненных: {was}." +
                $"{Environment.NewLine}Заполнено по прошлым испытаниям: {filledDirectly}." +
                $"{Environment.NewLine}Заполнено значением по умолчанию: {filledByDefault}." +
                $"{Environment.NewLine}Из них отмечено «не применяется»: {filledNotApplicable}." +
                $"{Environment.NewLine}Осталось ввести: {was - filledDirectly - filledByDefault}.",
                @"Заполнение параметров", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception e)
        {
            HideWaiting();
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Also runs after the early return and after success; by then the handles are null and
            // only the cursor is reset.
            HideWaiting();
        }
    }

    private async Task SetupCharacteristicLabelsAsync()
    {
        try
        {
            var paramsService = new ParametersService();
            // Both lookups are kept after the first success and reused on later calls.
            _parameterDisplayNames ??= await paramsService.GetDisplayNamesAsync();
            _parameterPaths ??= await paramsService.GetIndicatorPathsAsync();

            foreach (var section in RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)).OfType<IParametersValuesHost>())
            {
                // Unfilled rows are highlighted and shown with the cached names and paths; a
                // failure is logged and the sections keep their own labels.
                section.HighlightUnfilledRows = true;
                section.ParameterDisplayNames = _parameterDisplayNames;
                section.ParameterContextPaths = _parameterPaths;
            }
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }

    /// <summary>
    /// Упорядочивает строки разделов: сначала незаполненные, с учётом порядка показателей.
    /// Признак изменения записи и заголовок формы при этом сохраняются.
    /// </summary>
    private async Task SortCharacteristicsAsync()
    {
        try
        {
            _indicatorOrder ??= await new ParametersService().GetIndicatorOrderAsync();

            // Sorting rows can mark the record changed and change the caption, so both are saved
            // first and put back afterwards.
            var changed = HasRecordChanged;
            var title = Text;
            foreach (var section in RecordAdds.Where(w => ParameterSections.Contains(w.LogicalName)).OfType<IParametersValuesHost>())
                section.SortUnfilledFirst(_indicatorOrder);

            HasRecordChanged = changed;
            Text = title;
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }

    protected override void SetDocumentEditable()
    {
        base.SetDocumentEditable();

        // May run before SetToolbar has created the button.
        if (FillParametersBtn == null)
            return;
        // Fill is enabled only on an editable form whose record has no positive HeaderId.
        var hasDoc = Record?.GetValue<DocChecklistModel>("HeaderId") is > 0;
        FillParametersBtn.Enabled = Options.Editable && !hasDoc;
    }

    protected override async void OnDocumentCommited(DocumentIdEventArgs e)
    {
        base.OnDocumentCommited(e);
        if (_loadsControl == null)
            return;
        try
        {
            // The loads list is reloaded by the committed record's id, then editability is applied
            // again; errors are logged.
            await _loadsControl!.LoadAsync(e.RecordId);
            SetDocumentEditable();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
        }
    }

    /// <summary>
    /// Связывает размеры с их флагами «не применяется»: при включении флага
    /// поле ввода очищается и деактивируется.
    /// </summary>
    private void SetMeasureNotApplicableLinks()
    {
        // Pairs each decimal? property X of the model with a property named XNotApplicable, when
        // both have editors in the layout; for example StopSignalWidthDistance and
        // StopSignalWidthDistanceNotApplicable.
        foreach (var property in typeof(DocChecklistModel).GetProperties())
        {
            if (property.PropertyType != typeof(decimal?))
                continue;

            var flagName = property.Name + "NotApplicable";
            if (typeof(DocChecklistModel).GetProperty(flagName) == null)
                continue;

            if (DataLayout.GetControlByFieldName(flagName) is not BaseEdit flagCtrl)
                continue;
            if (DataLayout.GetControlByFieldName(property.Name) is not BaseEdit valueCtrl)
                continue;

            // BeginInvoke defers the work until the current value change has finished, and only a
            // user's toggle clears the value.
            flagCtrl.EditValueChanged += (_, _) => BeginInvoke(() => ApplyMeasureNotApplicable(flagCtrl, valueCtrl, clearValue: true));
            // At load only the enabled state is set, so saved values remain.
            ApplyMeasureNotApplicable(flagCtrl, valueCtrl, clearValue: false);
        }
    }

    /// <summary>
    /// A checked flag disables the value editor, and clears it when clearValue is set; unchecking
    /// enables it again without restoring the old value.
    /// </summary>
    private static void ApplyMeasureNotApplicable(BaseEdit flagCtrl, BaseEdit valueCtrl, bool clearValue)
    {
        bool notApplicable = flagCtrl.EditValue is true;
        valueCtrl.Enabled = !notApplicable;
        if (notApplicable && clearValue)
            valueCtrl.EditValue = null;
    }

    private async void OpenDocClaimsBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        if (Record == null)
            return;
        // Opens the claims form for a one-element list holding this record's id.
        await Velsabex.Utils.UiExts.OpenDocClaimsFormFromDocCheckListAsync([Record.Id]);
    }

    /// <summary>
    /// Перед проведением задаёт вопрос, если он нужен для сохранённого состояния чек-листа.
    /// </summary>
    /// <returns>true — сохранять запись, false — отменить сохранение</returns>
    protected override async Task<bool> CheckBeforeCommitAsync()
    {
        if (Record == null)
            return true;

        // Берём состояние из базы, если запись уже сохранена.
        var saved = await Crud.GetAsync(Record.Id) ?? Record;
        // No question means the commit goes on; otherwise only Yes lets it go on.
        var question = await DocChecklistsCrudService.CommitQuestionAsync(saved);
        if (question == null)
            return true;

        return XtraMessageBox.Show(
            question,
            @"Проведение чек-листа",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning) == DialogResult.Yes;
    }
}
