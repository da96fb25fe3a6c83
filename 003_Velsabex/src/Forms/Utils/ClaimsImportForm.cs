/*
 * Loads an Excel workbook into a read-only spreadsheet. The user marks which columns (horizontal
 * layout) or cells (vertical layout) feed which ClaimExcelModel properties, and the marked values
 * become grid rows. Those rows are matched against vehicle, checklist and blank tables, and the
 * selected rows are written out as claim documents. On Shown, a laboratory and a file are chosen
 * and the document is loaded; DocumentLoaded then guesses the layout and runs
 * InitSpreadsheetAsync, which finds the data rows, restores a saved mapping, and calls LoadData
 * and then SetDataFoundValuesAsync. The context menu and SetCellMapping edit the shared _mapping,
 * keyed "col|row". Import writes claims in one transaction, stores the file and all raw rows,
 * saves the mapping, then returns FileId with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.LookUps;
using JalriTo;
using Velsabex.Properties;
using Velsabex.RepositoryLookups;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Blanks;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Dapper;
using DevExpress.Images;
using DevExpress.Spreadsheet;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Menu;
using DevExpress.XtraTab;
using Dommel;
using Z.Dapper.Plus;

namespace Velsabex.Forms.Utils;

/// <summary>
/// Modal import dialog; callers read FileId after a DialogResult.OK close to find the stored
/// workbook.
/// </summary>
public class ClaimsImportForm : XtraForm
{
    private IContainer components;

    private BarManager BarMng;

    private Bar Toolbar;

    private Bar bar3;

    private BarDockControl barDockControlTop;

    private BarDockControl barDockControlBottom;

    private BarDockControl barDockControlLeft;

    private BarDockControl barDockControlRight;

    private XtraTabControl TabsCtrl;

    private XtraTabPage DataTab;

    private XtraTabPage ExcelTab;

    private SpreadsheetControl SpreadsheetCtrl;

    private PanelControl panelControl1;

    private LayoutControl ClaimLayoutCtrl;

    private LayoutControlGroup Root;

    private RadioGroup TypeRadioGrp;

    private LayoutControlItem layoutControlItem1;

    private TextEdit dumpTxtEdt;

    private LayoutControlItem MappingLayoutControlItm;

    private EmptySpaceItem emptySpaceItem1;

    private BarLargeButtonItem CloseToolbarBtn;

    private BarLargeButtonItem ClearMappingBtn;

    private BarLargeButtonItem ImportToolbarBtn;

    private PanelControl panelControl2;

    private GridControl GridCtrl;

    private AdvBandedGridView GridVw;

    private PanelControl panelControl3;

    private SplitterControl splitterControl1;

    private SpreadsheetFormulaBar SpreadsheetNameBar;

    private ToolTipController SpreedsheetTipCtrl;

    private LayoutControl DataLayoutCtrl;

    private LayoutControlGroup layoutControlGroup1;

    private EmptySpaceItem emptySpaceItem3;

    private EmptySpaceItem emptySpaceItem4;

    private SimpleButton UnsetAllBtn;

    private LayoutControlItem layoutControlItem5;

    private SimpleButton SetAllBtn;

    private LayoutControlItem layoutControlItem3;

    private LayoutControlItem layoutControlItem4;

    private RadioGroup ClaimTypeRadioGrp;

    private EmptySpaceItem emptySpaceItem6;

    private EmptySpaceItem emptySpaceItem7;

    private EmptySpaceItem emptySpaceItem2;

    private BarLargeButtonItem ResetViewBtn;

    /// <summary>
    /// The attribute does not set the value: the property starts at 0 and gets the stored file's id
    /// only after an import has inserted the workbook.
    /// </summary>
    [DefaultValue(-1)]
    public int FileId { get; set; }

    /// <summary>
    /// Caption of the "skip" menu item. It is never a key of _available, so choosing it colours the
    /// cell but adds no mapping entry and removes no earlier one.
    /// </summary>
    private const string SkipName = "ПРОПУСК";

    /// <summary>
    /// Static, so one lock is shared by every form instance; it guards only the copy of _data taken
    /// in SetDataFoundValuesAsync.
    /// </summary>
    private static readonly object LockObject = new();

    /// <summary>
    /// Comes from the constructor or the open-file dialog; the import reads this path again to
    /// store the file bytes.
    /// </summary>
    private string _filename;

    /// <summary>
    /// Zero-based row of the table header in horizontal layout; -1 means not found. Data rows run
    /// from this index + 1 to _dataEndsRowIndex inclusive, and SetCellMapping colours row index +
    /// 1.
    /// </summary>
    private int _dataBeginsRowIndex = -1;

    /// <summary>
    /// Zero-based last data row, inclusive; -1 until ParseDataTable or the "end of data" menu item
    /// sets it.
    /// </summary>
    private int _dataEndsRowIndex = -1;

    /// <summary>
    /// Menu caption (the MappingName attribute text) mapped to the ClaimExcelModel property name;
    /// built once by SetAvailableMapping, it fills the context menu and decides which captions
    /// SetCellMapping accepts.
    /// </summary>
    private readonly Dictionary<string, string> _available = new();

    /// <summary>
    /// Key "col|row" (row is 0 in horizontal layout), value (property name, caption). For example,
    /// a column 3 marked for the Vin property gives "3|0" -&gt; ("Vin", its caption).
    /// ParseColRowStr reads the key back, and the import saves each entry as one mapping item.
    /// </summary>
    private readonly Dictionary<string, Tuple<string, string>> _mapping = new();

    /// <summary>
    /// Rows built by LoadData and shown through _bindingSource. The import stamps and bulk-inserts
    /// every row here, not only the selected ones.
    /// </summary>
    private readonly BindingList<ClaimExcelModel> _data = new();

    /// <summary>
    /// Saved mapping headers; InitSpreadsheetAsync finds one by selected id or by header key.
    /// </summary>
    private readonly BaseCrudService<ClaimExcelMappingModel> _claimsExcelMappingCrud = new();

    /// <summary>
    /// Saved mapping items (column, row, caption) replayed through SetCellMapping.
    /// </summary>
    private readonly BaseCrudService<ClaimExcelMappingItemModel> _claimsExcelMappingItemsCrud = new();

    /// <summary>
    /// Picker of saved mappings. SetControls puts it in place of dumpTxtEdt; it is filtered by
    /// layout type, and a change of its value re-runs InitSpreadsheetAsync.
    /// </summary>
    private readonly ClaimExcelMappingsLookupEdit _claimExcelMappingsLookupEdit = new();

    /// <summary>
    /// Reads and writes the grid layout as a string; used on Shown and on FormClosing.
    /// </summary>
    private readonly SysUserLayoutsService<ClaimExcelModel> _layoutService = new();

    /// <summary>
    /// Broker picker added to the data tab in SetControls and filtered by laboratory in OnShown;
    /// the import refuses to run while its value is null.
    /// </summary>
    private BaseSearchLookUpEdit<LaboratoryBrokerModel> _brokersLookupEdit;

    private LaboratoryModel _laboratory;

    /// <summary>
    /// ParseYear replaces every character that is not a digit or a dot with a dot, so "05/2019"
    /// becomes "05.2019" before it is split.
    /// </summary>
    private readonly Regex _releaseYearRegex = new Regex(@"[^0-9.]");

    /// <summary>
    /// Strips everything but digits and whitespace, so "ПАСПОРТ 4510 123456" leaves " 4510 123456"
    /// for the passport number.
    /// </summary>
    private readonly Regex _passportNoRegex = new Regex(@"[^0-9\s]");
    /// <summary>
    /// Matches whitespace runs; GetCarType removes them, and GetClientInfo collapses them to one
    /// space.
    /// </summary>
    private readonly Regex _removeSpacesRegex = new Regex(@"\s+");
    /// <summary>
    /// ParseInt deletes every non-digit, so "1 598 cc" parses as 1598.
    /// </summary>
    private readonly Regex _intRegex = new Regex(@"[^0-9]");

    /// <summary>
    /// SetupGrid replaces this instance, and the repository editors write the picked ids into its
    /// Current item.
    /// </summary>
    private BindingSource _bindingSource = new();

    /// <summary>
    /// The setup order matters: SetAvailableMapping fills _available before any context menu is
    /// built, and SetupGrid needs the designer-created GridVw. With no file name, OnShown asks for
    /// one.
    /// </summary>
    public ClaimsImportForm()
    {
        InitializeComponent();
        SetControls();
        SetAvailableMapping();
        SetupSpeadSheetCtrl();
        SetupGrid();
        TabsCtrl.SelectedPageChanged += TabsCtrlOnSelectedPageChanged;
    }

    /// <summary>
    /// Same setup as the parameterless constructor; the supplied path skips the open-file dialog in
    /// OnShown.
    /// </summary>
    public ClaimsImportForm(string filename)
    {
        InitializeComponent();
        SetControls();
        SetAvailableMapping();
        SetupSpeadSheetCtrl();
        SetupGrid();
        TabsCtrl.SelectedPageChanged += TabsCtrlOnSelectedPageChanged;
        _filename = filename;
    }

    /// <summary>
    /// Creates the broker lookup early so FormOnLoad can place it in the layout and OnShown can
    /// filter it.
    /// </summary>
    private void SetControls()
    {
        _brokersLookupEdit = new BaseSearchLookUpEdit<LaboratoryBrokerModel>(
            new BaseSearchLookUpEditOptions<LaboratoryBrokerModel>
            {
                CrudService = UiExts.GetCrudService<LaboratoryBrokerModel>(),
                DisplayMember = nameof(LaboratoryBrokerModel.BrokerName),
                ValueMember = nameof(LaboratoryBrokerModel.BrokerId)
            });
    }

    /// <summary>
    /// Chooses 16 or 32 px toolbar icons and caption placement from ShowSmallIcons, fills the two
    /// radio groups, and swaps in the mapping and broker lookups.
    /// </summary>
    private void FormOnLoad(object sender, EventArgs e)
    {
        CloseToolbarBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/actions/close_16x16.png")
            : ImageResourceCache.Default.GetImage("images/actions/close_32x32.png");
        CloseToolbarBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Default
            : BarItemCaptionAlignment.Bottom;

        ImportToolbarBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/save/saveandclose_16x16.png")
            : ImageResourceCache.Default.GetImage("images/save/saveandclose_32x32.png");
        ImportToolbarBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Default
            : BarItemCaptionAlignment.Bottom;

        ClearMappingBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("office2013/actions/clear_16x16.png")
            : ImageResourceCache.Default.GetImage("office2013/actions/clear_32x32.png");
        ClearMappingBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Default
            : BarItemCaptionAlignment.Bottom;
        
        ResetViewBtn.ImageOptions.Image = (Program.LocalSettings.ShowSmallIcons
            ? Resources.default_16 : Resources.default_32);
        ResetViewBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Default
            : BarItemCaptionAlignment.Bottom;
        
        // The radio group is auto-sized in the layout; two columns hold the two layout types.
        TypeRadioGrp.AutoSizeInLayoutControl = true;
        TypeRadioGrp.Properties.Columns = 2;
        // Items carry ClaimExcelMappingType values; GetMappingType casts Item.Value back, so the
        // items must stay enum values.
        TypeRadioGrp.Properties.AddEnum<ClaimExcelMappingType>();
        // Subscribed after the items exist. Code that changes the selection, such as
        // SetMappingType, also raises this handler, which reloads the mapping list and the
        // spreadsheet.
        TypeRadioGrp.SelectedIndexChanged += TypeRadioGrpOnSelectedIndexChanged;

        ClaimTypeRadioGrp.AutoSizeInLayoutControl = true;
        ClaimTypeRadioGrp.Properties.Columns = 4;
        ClaimTypeRadioGrp.Properties.AddEnum<ClaimType>(ClaimTypeDisplayTextConverter);
        // CreateDocClaimsAsync casts this EditValue straight to ClaimType, so one item must always
        // stay selected.
        ClaimTypeRadioGrp.SelectedIndex = 0;
        
        // Layout is suspended while the placeholder dumpTxtEdt is removed and the mapping lookup
        // takes its place in MappingLayoutControlItm.
        ClaimLayoutCtrl.SuspendLayout();
        MappingLayoutControlItm.BeginInit();
        // The list loads when the popup opens; TypeRadioGrpOnSelectedIndexChanged also reloads it
        // explicitly after changing the type filter.
        _claimExcelMappingsLookupEdit.Options.LoadDataOnPopup = true;
        _claimExcelMappingsLookupEdit.EditValueChanged += ClaimExcelMappingsLookupEditOnEditValueChanged;
        ClaimLayoutCtrl.Controls.Add(_claimExcelMappingsLookupEdit);
        MappingLayoutControlItm.Control = _claimExcelMappingsLookupEdit;
        ClaimLayoutCtrl.Controls.Remove(dumpTxtEdt);
        MappingLayoutControlItm.EndInit();
        ClaimLayoutCtrl.ResumeLayout();

        DataLayoutCtrl.SuspendLayout();
        // Broker item is inserted to the left of emptySpaceItem6, 700 px wide; the spacer is then
        // cut to 10 px so the broker sits beside the claim type group.
        var brokerLayoutItem = new LayoutControlItem
        {
            Control = _brokersLookupEdit,
            Text = "Брокер"
        };
        var brokerLayoutItemAdded = DataLayoutCtrl.AddItem(brokerLayoutItem);
        brokerLayoutItemAdded.Move(emptySpaceItem6, InsertType.Left);
        brokerLayoutItemAdded.Width = 700;
        brokerLayoutItemAdded.ContentVertAlignment = VertAlignment.Center;
        emptySpaceItem6.Width = 10;
        DataLayoutCtrl.ResumeLayout();
    }

    /// <summary>
    /// Supplies the radio captions; any other ClaimType value throws, so a new enum member needs a
    /// case here before FormOnLoad can run.
    /// </summary>
    private string ClaimTypeDisplayTextConverter(ClaimType input)
    {
        return input switch
        {
            ClaimType.Person => "от физ.лица",
            ClaimType.OrgOrIp => "от юр.лица",
            _ => throw new ArgumentOutOfRangeException(nameof(input), input, null)
        };
    }

    /// <summary>
    /// Any change of the selected mapping, made by the user or by code, re-runs the whole
    /// initialisation. InitSpreadsheetAsync assigns EditValue itself, so this can fire again from
    /// inside it.
    /// </summary>
    private async void ClaimExcelMappingsLookupEditOnEditValueChanged(object sender, EventArgs e)
    {
        await InitSpreadsheetAsync();
    }

    /// <summary>
    /// A layout type change drops the chosen mapping, re-filters the lookup to mappings of that
    /// type, and rebuilds the spreadsheet state.
    /// </summary>
    private async void TypeRadioGrpOnSelectedIndexChanged(object sender, EventArgs e)
    {
        ClaimExcelMappingType? type = GetMappingType();
        // Setting null raises the lookup's EditValueChanged, which starts its own
        // InitSpreadsheetAsync.
        _claimExcelMappingsLookupEdit.EditValue = null;

        // The lookup's filter names @type, so the parameter key must stay "type".
        _claimExcelMappingsLookupEdit.Options.QueryConditions = "Type = @type";
        _claimExcelMappingsLookupEdit.Options.QueryParameters ??= new Dictionary<string, object>();
        // Dictionary.Add throws on a duplicate key, so the old "type" entry is removed first.
        if (_claimExcelMappingsLookupEdit.Options.QueryParameters.ContainsKey("type"))
            _claimExcelMappingsLookupEdit.Options.QueryParameters.Remove("type");
        // Cast to int? so an unselected type is sent as a database null rather than an enum.
        _claimExcelMappingsLookupEdit.Options.QueryParameters.Add("type", (int?)type);
        // The list is reloaded before InitSpreadsheetAsync, which may select an item from it by
        // id.
        await _claimExcelMappingsLookupEdit.LoadDataAsync();
        await InitSpreadsheetAsync();
    }

    /// <summary>
    /// Binds _data to an advanced banded grid and arranges the columns. Each column sits in a band
    /// row (RowIndex) and spans RowCount rows, stacking related fields into one cell block. Every
    /// GridVw.Columns[...] lookup assumes a ClaimExcelModel property of that name.
    /// </summary>
    private void SetupGrid()
    {
        // A fresh BindingSource over _data; the editors created in SetRepositoryEditors write into
        // its Current item.
        _bindingSource = new BindingSource { DataSource = _data };
        GridCtrl.DataSource = null;
        GridCtrl.DataSource = _bindingSource;

        GridVw.OptionsBehavior.Editable = true;
        // Creates one column per bound property; this must run before the bands below look columns
        // up by name.
        GridVw.PopulateColumns();

        // Band captions are hidden; bands only group columns side by side, and each band is four
        // rows high.
        var grp1 = new GridBand{ Caption = "npp", Name = "npp", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp1);

        var grp2 = new GridBand{ Caption = "Заявка", Name = "Claim", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp2);
        var grp3 = new GridBand{ Caption = "Клиент", Name = "Client", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp3);
        var grp4 = new GridBand{ Caption = "Марка модель", Name = "BrandModel", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp4);
        var grp41 = new GridBand{ Caption = "Марка модель", Name = "brandModelFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp41);
        var grp5 = new GridBand{ Caption = "Год", Name = "year", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp5);
        var grp51 = new GridBand{ Caption = "Год", Name = "yearFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grp51);

        var grpCap = new GridBand{ Caption = "Объем из файла", Name = "capacity", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grpCap);
        var grpCap1 = new GridBand{ Caption = "Объем", Name = "capacityFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(grpCap1);

        var glonass = new GridBand{ Caption = "Глонасс из файла", Name = "glonassFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(glonass);
        var glonass1 = new GridBand{ Caption = "Глонасс", Name = "glonassFoundFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(glonass1);

        var blank = new GridBand{ Caption = "Бланк из файла", Name = "blankFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(blank);
        var blank1 = new GridBand{ Caption = "Бланк", Name = "blankFoundFound", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(blank1);

        var passport = new GridBand{ Caption = "Паспорт", Name = "passport", OptionsBand = { ShowCaption = false } };
        GridVw.Bands.Add(passport);

        // Check-box selection decides which rows the import turns into claims.
        GridVw.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
        GridVw.OptionsSelection.MultiSelect = true;

        // Fixed column widths with horizontal scrolling, and alternating row colours for
        // readability.
        GridVw.OptionsView.ColumnAutoWidth = false;
        GridVw.Appearance.OddRow.BackColor = Color.White;
        GridVw.OptionsView.EnableAppearanceOddRow = true;
        GridVw.Appearance.EvenRow.BackColor = Color.AliceBlue;
        GridVw.OptionsView.EnableAppearanceEvenRow = true;
        GridVw.BestFitColumns();
        // Bookkeeping columns that the import fills itself.
        GridVw.Columns[nameof(ClaimExcelModel.Id)].Visible = false;
        GridVw.Columns[nameof(ClaimExcelModel.CreatedBy)].Visible = false;
        GridVw.Columns[nameof(ClaimExcelModel.Created)].Visible = false;
        GridVw.Columns[nameof(ClaimExcelModel.RowIndex)].Visible = false;
        GridVw.Columns[nameof(ClaimExcelModel.FileId)].Visible = false;

        GridVw.OptionsView.RowAutoHeight = true;
        // Memo editors plus RowAutoHeight let long client, address and description texts wrap over
        // several lines.
        GridVw.Columns[nameof(ClaimExcelModel.Client)].ToMemoEdit();
        GridVw.Columns[nameof(ClaimExcelModel.Address)].ToMemoEdit();
        GridVw.Columns[nameof(ClaimExcelModel.VehicleDescription)].ToMemoEdit();
        
        // Every column starts read-only; SetRepositoryEditors then re-enables the six lookup
        // columns.
        foreach (GridColumn gridColumnsColumn in GridVw.Columns)
        {
            gridColumnsColumn.OptionsColumn.ReadOnly = true;
            gridColumnsColumn.OptionsColumn.AllowEdit = false;
        }

        foreach (var columnsColumn in GridVw.Columns)
        {
            var column = (GridColumn)columnsColumn;
            column.Visible = true;
            // Header text comes from CustomizationSearchCaption and wraps inside the narrow
            // stacked headers.
            column.Caption = column.CustomizationSearchCaption;
            column.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
        }

        // Npp and DocClaimId fill the first band and each spans all four rows.
        grp1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Npp)]);
        // RowCount is how many band rows a column spans; 4 here covers the whole band height.
        GridVw.Columns[nameof(ClaimExcelModel.Npp)].RowCount = 4;

        grp1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.DocClaimId)]);
        GridVw.Columns[nameof(ClaimExcelModel.DocClaimId)].RowCount = 4;

        // Заявка
        grp2.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Client)]);
        grp2.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Ogrn)]);
        // RowIndex places Ogrn on the second band row under Client; Address then spans rows 2 and
        // 3.
        GridVw.Columns[nameof(ClaimExcelModel.Ogrn)].RowIndex = 1;
        grp2.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Address)]);
        GridVw.Columns[nameof(ClaimExcelModel.Address)].RowCount = 2;
        GridVw.Columns[nameof(ClaimExcelModel.Address)].RowIndex = 2;

        // Из файла
        grp3.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.ClientFound)]);
        grp3.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.ClientDocumentFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.ClientDocumentFound)].RowIndex = 1;
        grp3.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.OgrnFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.OgrnFound)].RowIndex = 2;
        grp3.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.AddressFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.AddressFound)].RowIndex = 3;
        GridVw.Columns[nameof(ClaimExcelModel.AddressFound)].RowCount = 1;

        // Заявка
        grp4.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Brand)]);
        grp4.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Model)]);
        GridVw.Columns[nameof(ClaimExcelModel.Model)].RowIndex = 1;
        grp4.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Vin)]);
        // ColVIndex 0 and 1 put Vin and BodyType side by side on rows 2–3; the same pattern is
        // repeated in the "found" band, with DocChecklistId as a third column.
        GridVw.Columns[nameof(ClaimExcelModel.Vin)].ColVIndex = 0;
        GridVw.Columns[nameof(ClaimExcelModel.Vin)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.Vin)].RowCount = 2;
        grp4.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BodyType)]);
        GridVw.Columns[nameof(ClaimExcelModel.BodyType)].ColVIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.BodyType)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.BodyType)].RowCount = 2;

        //Из файла
        grp41.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BrandIdFound)]);
        grp41.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.ModelIdFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.ModelIdFound)].RowIndex = 1;
        grp41.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.VinFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.VinFound)].ColVIndex = 0;
        GridVw.Columns[nameof(ClaimExcelModel.VinFound)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.VinFound)].RowCount = 2;
        grp41.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BodyKindIdFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.BodyKindIdFound)].ColVIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.BodyKindIdFound)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.BodyKindIdFound)].RowCount = 2;
        grp41.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.DocChecklistId)]);
        GridVw.Columns[nameof(ClaimExcelModel.DocChecklistId)].ColVIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.DocChecklistId)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.DocChecklistId)].RowCount = 2;
        // из файла. выпуск
        grp5.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.ReleaseYear)]);
        grp5.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.VehicleDescription)]);
        GridVw.Columns[nameof(ClaimExcelModel.VehicleDescription)].RowIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.VehicleDescription)].RowCount = 2;
        grp5.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Engine)]);
        GridVw.Columns[nameof(ClaimExcelModel.Engine)].RowIndex = 3;
        //Найдено
        grp51.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.ReleaseYearFound)]);
        grp51.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.EngineIdFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.EngineIdFound)].RowIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.EngineIdFound)].RowCount = 3;

        //Объем
        grpCap.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.EngineCapacity)]);
        grpCap.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.PowerKw)]);
        GridVw.Columns[nameof(ClaimExcelModel.PowerKw)].RowIndex = 1;
        grpCap.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Weight)]);
        GridVw.Columns[nameof(ClaimExcelModel.Weight)].RowIndex = 2;
        grpCap.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.MaxWeight)]);
        GridVw.Columns[nameof(ClaimExcelModel.MaxWeight)].RowIndex = 3;
        //Объем
        grpCap1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.EngineCapacityFound)]);
        grpCap1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.PowerKwFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.PowerKwFound)].RowIndex = 1;
        grpCap1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.WeightFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.WeightFound)].RowIndex = 2;
        grpCap1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.MaxWeightFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.MaxWeightFound)].RowIndex = 3;
        // Глонасс
        glonass.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.GlonassId)]);
        glonass.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.GlonassModel)]);
        GridVw.Columns[nameof(ClaimExcelModel.GlonassModel)].RowIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.GlonassModel)].RowCount = 3;
        // Глонасс найдено
        glonass1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.GlonassIdFound)]);
        glonass1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.GlonassModelFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.GlonassModelFound)].RowIndex = 1;
        GridVw.Columns[nameof(ClaimExcelModel.GlonassModelFound)].RowCount = 3;
        // Бланки
        blank.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankNo)]);
        blank.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankAddNo)]);
        GridVw.Columns[nameof(ClaimExcelModel.BlankAddNo)].RowIndex = 1;
        blank.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2No)]);
        GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2No)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2No)].RowCount = 2;
        // Бланки найдено
        blank1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankNoFound)]);
        blank1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankAddNoFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.BlankAddNoFound)].RowIndex = 1;
        blank1.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2NoFound)]);
        GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2NoFound)].RowIndex = 2;
        GridVw.Columns[nameof(ClaimExcelModel.BlankAdd2NoFound)].RowCount = 2;
        // паспорт
        passport.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Passport)]);
        passport.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.PassportIssued)]);
        GridVw.Columns[nameof(ClaimExcelModel.PassportIssued)].RowIndex = 1;
        passport.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Inn)]);
        GridVw.Columns[nameof(ClaimExcelModel.Inn)].RowIndex = 2;
        passport.Columns.Add(GridVw.Columns[nameof(ClaimExcelModel.Snils)]);
        GridVw.Columns[nameof(ClaimExcelModel.Snils)].RowIndex = 3;
        
        // Runs after the columns exist, because it looks them up by field name to attach editors.
        SetRepositoryEditors();
    }

    /// <summary>
    /// Attaches a lookup editor to each id column so the user can correct a match, and paints the
    /// key columns red when they are empty.
    /// </summary>
    private void SetRepositoryEditors()
    {
        // Field name to editor type. Each type is created through reflection with GridVw as the
        // only constructor argument, so every editor type needs a constructor that takes the view.
        var nameEditors = new Dictionary<string, Type>
        {
            { nameof(ClaimExcelModel.DocClaimId), typeof(DocClaimsRepositoryLookUpEdit) },
            { nameof(ClaimExcelModel.DocChecklistId), typeof(DocChecklistsRepositoryLookUpEdit) },
            { nameof(ClaimExcelModel.BrandIdFound), typeof(VehicleBrandsRepositoryLookUpEdit) },
            { nameof(ClaimExcelModel.ModelIdFound), typeof(VehicleModelsRepositoryLookUpEdit) },
            { nameof(ClaimExcelModel.EngineIdFound), typeof(VehicleEnginesRepositoryLookUpEdit) },
            { nameof(ClaimExcelModel.BodyKindIdFound), typeof(VehicleFramesRepositoryLookUpEdit) }
        };

        foreach (var nameEditor in nameEditors)
        {
            // A column missing from the view is skipped instead of failing.
            GridColumn gridColumn = GridVw.Columns.ColumnByFieldName(nameEditor.Key);
            if (gridColumn == null) continue;
            gridColumn.OptionsColumn.ReadOnly = false;
            gridColumn.OptionsColumn.AllowEdit = true;
            if (nameEditor.Value == null) continue;
            // Activator passes GridVw to the editor constructor; the cast requires a
            // RepositoryItem subclass.
            var repositoryItem = (RepositoryItem)(Activator.CreateInstance(nameEditor.Value, GridVw) ??
                                                  throw new Exception("Не удалось создать RepositoryItem для " +
                                                                      nameEditor.Key));
            repositoryItem.Name = nameEditor.Key + "RepItem";
            // The picked value is written straight to the focused row by property name (SetValue),
            // so the model changes at once instead of waiting for the grid to post the edit.
            repositoryItem.EditValueChanged += (sender, _) =>
            {
                if (_bindingSource?.Current == null) return; 
                if (sender is not SearchLookUpEdit editor) return;
                _bindingSource.Current.SetValue(nameEditor.Key, editor.EditValue);
            };
            gridColumn.ColumnEdit = repositoryItem;
        }

        // Brand, model, client and client document are the fields that must be filled for a usable
        // claim.
        var checkFieldNames = new HashSet<string>
        {
            nameof(ClaimExcelModel.BrandIdFound),
            nameof(ClaimExcelModel.ModelIdFound), nameof(ClaimExcelModel.ClientFound), 
            nameof(ClaimExcelModel.ClientDocumentFound)
        };
        // Cells of those four fields are red when their value is null or blank and white
        // otherwise; other columns keep the default style.
        GridVw.RowCellStyle += (sender, args) =>
        {
            if (sender is not AdvBandedGridView view) return;
            if (checkFieldNames.Contains(args.Column.FieldName))
            {
                var value = view.GetRowCellValue(args.RowHandle, args.Column);
                if (value == null || string.IsNullOrWhiteSpace(Convert.ToString(value)))
                {
                    args.Appearance.BackColor = Color.Red;
                }
                else
                {
                    args.Appearance.BackColor = Color.White;
                }
            }
        };
    }

    /// <summary>
    /// Read-only, so the user can only select cells and use the custom context menu; DocumentLoaded
    /// starts the mapping work.
    /// </summary>
    private void SetupSpeadSheetCtrl()
    {
        // The popup handler replaces the built-in menu with the mapping commands.
        SpreadsheetCtrl.ReadOnly = true;
        SpreadsheetCtrl.PopupMenuShowing += SpreadsheetCtrlOnPopupMenuShowing;
        SpreadsheetCtrl.DocumentLoaded += SpreadsheetCtrlOnDocumentLoaded;
    }

    /// <summary>
    /// Runs once the form is visible: restores the grid layout, fixes the laboratory, filters the
    /// lookups by it, and loads the workbook. Every failure path closes the form.
    /// </summary>
    private async void OnShown(object sender, EventArgs e)
    {
        // Restored before any data arrives, so saved column sizes and order apply from the first
        // fill.
        await RestoreLayoutAsync();

        int labId;
        // A user with exactly one laboratory gets it without a prompt; with zero or several, a
        // laboratory picker is shown.
        if (Program.CurrentUser.Laboratories.Count == 1)
        {
            labId = Program.CurrentUser.Laboratories.Single();
        }
        else
        {
            // The picker hides the wide text columns and shows only the identifying ones.
            var laboratoryLookupEdit = new BaseSearchLookUpEdit<LaboratoryModel>(
                new BaseSearchLookUpEditOptions<LaboratoryModel>
                {
                    CrudService = UiExts.GetCrudService<LaboratoryModel>(),
                    Hidden = new HashSet<string> { nameof(LaboratoryModel.FullName), nameof(LaboratoryModel.CustomerId), nameof(LaboratoryModel.CustomerName), "Email", "LicenseNo", "Phone" }
                });

            var resultObj = XtraInputBox.Show(
                new XtraInputBoxArgs
                {
                    Caption = "Выбор лаборатории",
                    Prompt = "Лаборатория",
                    DefaultButtonIndex = 0,
                    Editor = laboratoryLookupEdit
                });
            // Only an int result counts as a choice; a cancel or an empty value closes the form.
            if (resultObj is int result)
                labId = result;
            else
            {
                Close();
                return;
            }
        }

        // Reloaded by id; a null result (no such row) closes the form.
        _laboratory = await UiExts.GetCrudService<LaboratoryModel>().GetAsync(labId);
        if (_laboratory is null)
        {
            Close();
            return;
        }

        // Условия брокера
        _brokersLookupEdit.Options.QueryConditions = " LaboratoryId = @Id ";
        // Brokers are limited to this laboratory, and RecordDefaultValues carries LaboratoryId
        // into the lookup's defaults for new broker records.
        _brokersLookupEdit.Options.QueryParameters = new Dictionary<string, object>
        {
            { "Id", _laboratory.Id }
        };
        // AddOrUpdate keeps the call repeatable if the dictionary already holds the key.
        _brokersLookupEdit.Options.RecordDefaultValues ??= new Dictionary<string, object>();
        _brokersLookupEdit.Options.RecordDefaultValues.AddOrUpdate(nameof(LaboratoryBrokerModel.LaboratoryId), _laboratory.Id);

        //Условия чек-листов
        if (GridVw.Columns.ColumnByFieldName(nameof(ClaimExcelModel.DocChecklistId))
            ?.ColumnEdit is DocChecklistsRepositoryLookUpEdit checkListRegLookUpEdit)
        {
            // Only checklists done on a lane belonging to an address of this laboratory; x is the
            // lookup's own table alias. nameof(_laboratory.Id) yields "Id", which matches @Id.
            checkListRegLookUpEdit.Options.QueryConditions = """
                                                              EXISTS
                                                                     (SELECT NULL
                                                                      FROM laboratory_lanes ll
                                                                      INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
                                                                      WHERE la.LaboratoryId = @Id AND ll.Id = x.LaboratoryLaneId)
                                                              """;
            checkListRegLookUpEdit.Options.QueryParameters ??= new Dictionary<string, object>();
            checkListRegLookUpEdit.Options.QueryParameters.AddOrUpdate(nameof(_laboratory.Id), _laboratory.Id);
        }
        // Условия заявок
        if (GridVw.Columns.ColumnByFieldName(nameof(ClaimExcelModel.DocClaimId))
            ?.ColumnEdit is DocClaimsRepositoryLookUpEdit claimRegLookUpEdit)
        {
            // Existing claims offered in DocClaimId are limited to this laboratory.
            claimRegLookUpEdit.Options.QueryConditions = " LaboratoryId = @Id ";
            claimRegLookUpEdit.Options.QueryParameters ??= new Dictionary<string, object>();
            claimRegLookUpEdit.Options.QueryParameters.AddOrUpdate(nameof(_laboratory.Id), _laboratory.Id);
        }
        
        // No path from the constructor, so an open-file dialog for .xlsx or .xls is shown.
        if (string.IsNullOrWhiteSpace(_filename))
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Excel(*.xlsx,*.xls)|*.xlsx;*.xls",
                Multiselect = false,
                CheckFileExists = true,
                RestoreDirectory = true
            };

            // Cancel closes the form; FileName is then empty, and the later checks send control to
            // the final Close.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                Close();
            }

            _filename = dlg.FileName;
        }

        // LoadDocument raises DocumentLoaded, which performs the layout detection and the first
        // data load.
        if (!string.IsNullOrWhiteSpace(_filename))
        {
            // A vanished or unreadable path is reported, and the form closes before the
            // spreadsheet is touched.
            if (!File.Exists(_filename))
            {
                XtraMessageBox.Show("Файл " + _filename + " не существует или нет доступа", "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }

            try
            {
                // The title gets the laboratory name and the file name, so parallel imports can be
                // told apart.
                GridVw.ShowLoadingPanel();
                Text += " " + _laboratory.Name + ", " + Path.GetFileName(_filename);
                // The return skips the Close below; further work continues in
                // SpreadsheetCtrlOnDocumentLoaded.
                SpreadsheetCtrl.LoadDocument(_filename);
                return;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "Ошибка",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
                return;
            }
            finally
            {
                // Runs on both success and failure, so the panel never stays on.
                GridVw.HideLoadingPanel();
            }
        }

        // Reached only when no file name is available.
        Close();
    }

    private void CloseToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Asks for a name for a newly saved mapping, prefilled with the current time in the "U"
    /// format; returns null on cancel, and the caller then uses the time itself.
    /// </summary>
    private string InputBox()
    {
        var txtbox = new TextEdit();
        var inputBoxArgs = new XtraInputBoxArgs
        {
            Caption = "Разметка",
            Prompt = "Наименование",
            DefaultButtonIndex = 0,
            Editor = txtbox,
            DefaultResponse = DateTime.Now.ToString("U")
        };
        // XtraInputBox returns the editor value, or null when cancelled.
        object resultObj = XtraInputBox.Show(inputBoxArgs);
        return resultObj?.ToString();
    }

    /// <summary>
    /// True when both mappings are null, or both hold the same keys with equal values. For example,
    /// {"3|0":"Vin"} against {"3|0":"Vin"} gives true, while "3|0" against "4|0" gives false.
    /// </summary>
    private bool CompareMapping(Dictionary<string, string> f, Dictionary<string, string> s)
    {
        if (f == null && s == null) return true;
        if (f == null && s != null) return false;
        if (f != null && s == null) return false;
        // Different sizes can never be equal, so the count check ends early.
        if (f.Count != s.Count) return false;
        foreach (var firstPair in f)
        {
            if (!s.TryGetValue(firstPair.Key, out var x)) return false;
            if (x != firstPair.Value) return false;
        }

        foreach (var secondPair in s)
        {
            if (!f.TryGetValue(secondPair.Key, out var x)) return false;
            if (x != secondPair.Value) return false;
        }

        return true;
    }

    /// <summary>
    /// Parses a mapping key "col|row" into (column, row). For example, "4|12" gives (4,12), while
    /// "4" and "4|" give (4,0). Null or blank input returns null, and a non-numeric part throws
    /// ArgumentException.
    /// </summary>
    private Tuple<int, int> ParseColRowStr(string str)
    {
        if (string.IsNullOrWhiteSpace(str)) return null;
        // Horizontal keys may carry no row part, so the row defaults to 0.
        string rowStr = "0";
        if (str.Contains('|'))
        {
            // TrimEntries and RemoveEmptyEntries turn " 4 | 12 " into ["4","12"] and "4|" into
            // ["4"].
            string[] splitedStr = str.Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            str = splitedStr[0];
            rowStr = splitedStr.Length > 1 ? splitedStr[1] : "0";
        }

        bool colParsed = int.TryParse(str, out int col);

        if (!colParsed)
        {
            throw new ArgumentException(str + " не число");
        }

        bool rowParsed = int.TryParse(rowStr, out int row);

        if (!rowParsed)
        {
            throw new ArgumentException(rowStr + " не число");
        }

        return new Tuple<int, int>(col, row);
    }


    /// <summary>
    /// Import pipeline. It validates the selection, broker and layout, creates or updates the
    /// claims in one transaction, then stores the workbook and all parsed rows, then saves the
    /// mapping. A claim failure stops everything; later failures are reported but the form still
    /// closes.
    /// </summary>
    private async void ImportToolbarBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Only checked rows become claims; a null result is treated as an empty list.
        var selectedData = GridVw.GetSelectedRowsData<ClaimExcelModel>() ?? [];
        if (selectedData.Count == 0)
        {
            XtraMessageBox.Show("Выберите хотя бы одну строку", "Загрузка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // A broker is required because every claim gets BrokerId.
        if (_brokersLookupEdit.EditValue == null)
        {
            XtraMessageBox.Show("Укажите брокера", "Загрузка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // The layout type decides the header key and whether the column-count check applies.
        ClaimExcelMappingType? mappingType = GetMappingType();

        if (mappingType == null)
        {
            XtraMessageBox.Show("Неизвестный тип файла - выполните разметку", "Разметка файла", MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }

        // Computed before any database work; it becomes HeaderKey of a newly created mapping,
        // which InitSpreadsheetAsync later uses to auto-pick it.
        string fileHeaderKey = GetFileHeaderKey(mappingType);
        // Header cells counted left to right up to the first blank.
        int fileHeadersCount = GetFileHeadersCount();

        // Horizontal only: if, say, the header has 10 cells and 8 are mapped, the user must
        // confirm before importing.
        if (mappingType == ClaimExcelMappingType.Horizontal && _mapping.Count != fileHeadersCount && XtraMessageBox.Show("Не все колонки данных размечены. Продолжить загрузку?", "Разметка файла", MessageBoxButtons.OKCancel) != DialogResult.OK)
        {
            return;
        }

        // CreateDocClaimsAsync rolls back and rethrows on error; the message is shown and the file
        // and mapping are not saved.
        try
        {
            GridVw.ShowLoadingPanel();
            await CreateDocClaimsAsync();
        }
        catch (Exception ex)
        {
            XtraMessageBox.Show(ex.Message, "Ошибка загрузки данных", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }

        // Used for the server user and time queries and for the mapping-item delete; disposed in
        // the outer finally.
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // Local services for storing the file and the mapping, separate from the form's
            // fields.
            var filesCrud = new FilesCrudService();
            var mappingCrud = new BaseCrudService<ClaimExcelMappingModel>();
            var mappingItemsCrud = new BaseCrudService<ClaimExcelMappingItemModel>();
            FileModel file = null;
            try
            {
                // The whole workbook is read into memory and stored as a file row; its new id then
                // links the raw rows.
                file = new FileModel
                {
                    Data = await File.ReadAllBytesAsync(_filename),
                    Filename = Path.GetFileName(_filename),
                    MimeType = MimeMapping.MimeUtility.GetMimeMapping(_filename),
                    Type = FileType.ExcelFormat
                };

                int fileId = await filesCrud.InsertAsync(file);
                file.Id = fileId;

                // Server-side login name and clock, so every raw row carries one shared stamp.
                string createdBy = await db.ExecuteScalarAsync<string>("select suser_sname()");
                DateTime now = await db.ExecuteScalarAsync<DateTime>("select getdate()");
                // Stamps every parsed row, not only the selected ones, because all of _data is
                // bulk-inserted below.
                foreach (var record in _data)
                {
                    record.Created = now;
                    record.CreatedBy = createdBy;
                    record.FileId = file.Id;
                }

                // The grid is detached while the bulk insert changes the bound objects, and
                // reattached afterwards.
                GridVw.ShowLoadingPanel();
                GridCtrl.DataSource = null;
                await using var db2 = new SqlConnection(Program.LocalSettings.ConnectionString);
                // Dapper Plus entity configuration is global; the Identity call maps Id as the
                // generated key before BulkInsert.
                DapperPlusManager.Entity<ClaimExcelModel>().Identity(i => i.Id, true);
                await db2.BulkActionAsync(x =>
                {
                    x.BulkInsert(_data);
                });
                // Reattaches the same BindingSource and refreshes so the grid shows the updated
                // rows.
                GridCtrl.DataSource = _bindingSource;
                GridCtrl.RefreshDataSource();
                GridVw.RefreshData();
            }
            catch (Exception ex)
            {
                // A failure while storing the file or rows is logged and shown; the mapping is
                // still saved below.
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка загрузки данных", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                GridVw.HideLoadingPanel();
            }

            try
            {
                // Starts from the mapping chosen in the lookup, if any.
                ClaimExcelMappingModel dbMapping = null;
                // EditValue holds the mapping id as an int, so a direct cast is used.
                if (_claimExcelMappingsLookupEdit.EditValue != null)
                    dbMapping = await mappingCrud.GetAsync((int)_claimExcelMappingsLookupEdit.EditValue);

                // проверяем были ли изменения в существующем соответсвии
                if (dbMapping != null)
                {
                    // Saved items are keyed the same way as _mapping ("col|row"), so the two
                    // dictionaries compare entry by entry on property name.
                    var dbData = (await mappingItemsCrud.GetListAsync("ClaimExcelMappingId = @Id", dbMapping)).ToDictionary(k => $"{k.ColumnIndex}|{k.RowIndex}", v => v.PropertyName);
                    // Captions are left out; only the property each place feeds counts as a
                    // change.
                    var curData = _mapping.ToDictionary(k => k.Key, v => v.Value.Item1);
                    // Unchanged mappings are reused silently; a changed one is overwritten only
                    // after a Yes.
                    if (!CompareMapping(dbData, curData))
                    {
                        // Answering No drops the reference, so a new mapping is created under a
                        // new name.
                        if (XtraMessageBox.Show($"Разметка изменилась. Сохранить как '{dbMapping.Name}'?", "Разметка файла", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        {
                            dbMapping = null;
                        }
                    }
                }

                // No chosen mapping, or overwrite declined: a new mapping header is inserted with
                // this file's header key and layout type.
                if (dbMapping == null)
                {
                    // A blank or cancelled name falls back to the current time.
                    string name = InputBox();
                    dbMapping = new ClaimExcelMappingModel
                    {
                        HeaderKey = fileHeaderKey,
                        Name = string.IsNullOrWhiteSpace(name) ? DateTime.Now.ToString("U") : name,
                        Type = mappingType.Value
                    };
                    // The new id is needed so the items below can point at it.
                    int id = await mappingCrud.InsertAsync(dbMapping);
                    dbMapping.Id = id;
                }

                // Обновляем соответсвие
                // Для начала - подчищаем
                await db.ExecuteAsync(@"DELETE FROM claims_excel_mappings_items
                        WHERE ClaimExcelMappingId = @Id", dbMapping);
                // Items are rewritten from _mapping after the delete above, one insert per mapped
                // place.
                foreach (var pair in _mapping)
                {
                    // Keys are always built as "col|row", so the parse yields both indexes.
                    var item = ParseColRowStr(pair.Key);
                    var dbMappingItem = new ClaimExcelMappingItemModel
                    {
                        ColumnIndex = item.Item1,
                        RowIndex = item.Item2,
                        HeaderName = pair.Value.Item2,
                        PropertyName = pair.Value.Item1,
                        ClaimExcelMappingId = dbMapping.Id
                    };

                    // Each item is inserted separately; failures end in the catch below.
                    int id = await mappingItemsCrud.InsertAsync(dbMappingItem);
                    dbMappingItem.Id = id;
                }
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка записи соответствия", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            // FileId and DialogResult.OK are set only when the workbook row exists, so callers can
            // tell a stored import from a failed one.
            if (file != null && file.Id > 0)
            {
                FileId = file.Id;
                DialogResult = DialogResult.OK;
            }

            // Closes after any import attempt that got past the claim step, even when storing the
            // file or mapping failed.
            Close();
        }
        finally
        {
            // Disposed in finally so the connection is released on every path.
            await db.DisposeAsync();
        }
    }

    /// <summary>
    /// Rebuilds the grid when the user goes from the spreadsheet tab back to the data tab, so
    /// mapping edits show up.
    /// </summary>
    private async void TabsCtrlOnSelectedPageChanged(object sender, TabPageChangedEventArgs e)
    {
        // Compares the designer names "ExcelTab" and "DataTab"; renaming the pages breaks this
        // check.
        if (e.PrevPage.Name == "ExcelTab" && e.Page.Name == "DataTab")
        {
            await LoadData();
        }
    }

    /// <summary>
    /// Resets highlights, finds the data rows, replays a saved mapping and reloads the grid. The
    /// order matters: the header key needs _dataBeginsRowIndex from ParseDataTable, and
    /// SetCellMapping needs the layout type set first.
    /// </summary>
    private async Task InitSpreadsheetAsync()
    {
        // Removes colours from a previous mapping before new ones are painted.
        ClearAllHighlight();
        ClaimExcelMappingType? mappingType = GetMappingType();
        // Horizontal only: sets the header and end rows that GetFileHeaderKey and LoadData depend
        // on.
        ParseDataTable();
        // The mapping is rebuilt from scratch, either from a saved mapping or left empty for
        // manual marking.
        _mapping.Clear();
        // Horizontal: the header texts joined by '|'; vertical: "0".
        string fileHeaderKey = GetFileHeaderKey(mappingType);
        ClaimExcelMappingModel claimsExcelMappingModel;
        // An explicitly chosen mapping wins over matching by header key.
        if (_claimExcelMappingsLookupEdit.EditValue != null)
        {
            claimsExcelMappingModel = await _claimsExcelMappingCrud.GetAsync((int)_claimExcelMappingsLookupEdit.EditValue);
        }
        else
        {
            // Auto-picks the first saved mapping whose header row matches exactly; every vertical
            // mapping has key "0", so the first of them is used.
            claimsExcelMappingModel = (await _claimsExcelMappingCrud.GetListAsync("HeaderKey = @headerKey", new { headerKey = fileHeaderKey })).FirstOrDefault();
        }

        // No saved mapping leaves _mapping empty, and LoadData then returns without building rows.
        if (claimsExcelMappingModel != null)
        {
            // The saved type overrides the detected one; changing the radio selection raises its
            // handler.
            SetMappingType(claimsExcelMappingModel.Type);
            _claimExcelMappingsLookupEdit.EditValue = claimsExcelMappingModel.Id;
            // Each item is replayed by caption, so a renamed MappingName caption no longer maps
            // its saved place.
            IEnumerable<ClaimExcelMappingItemModel> claimsExcelMappingItems = await _claimsExcelMappingItemsCrud.GetListAsync("ClaimExcelMappingId = @Id", claimsExcelMappingModel);
            foreach (var item in claimsExcelMappingItems)
            {
                SetCellMapping(item.ColumnIndex, item.RowIndex, item.HeaderName);
            }
        }

        // The view returns to A1 so the marked area starts from a known position.
        SpreadsheetCtrl.ActiveWorksheet.SelectedCell = SpreadsheetCtrl.ActiveWorksheet.Cells[0, 0];
        SpreadsheetCtrl.ActiveWorksheet.ScrollTo(SpreadsheetCtrl.ActiveWorksheet.SelectedCell);
        // Runs last, after _mapping is complete.
        await LoadData();
    }

    /// <summary>
    /// First-load handler: detects the layout, initialises, then unsubscribes so later document
    /// events do not re-run the setup.
    /// </summary>
    private async void SpreadsheetCtrlOnDocumentLoaded(object sender, EventArgs e)
    {
        // Must come before InitSpreadsheetAsync, which relies on GetMappingType.
        SetMappingTypeFromDocument();
        await InitSpreadsheetAsync();

        // Removed only after the await completes, so the handler covers the first load only.
        SpreadsheetCtrl.DocumentLoaded -= SpreadsheetCtrlOnDocumentLoaded;
    }

    /// <summary>
    /// Fills _available with every ClaimExcelModel property that has a non-blank MappingName
    /// attribute. The bookkeeping properties and "Loading" are excluded.
    /// </summary>
    private void SetAvailableMapping()
    {
        // Properties the import fills itself are never offered for mapping.
        var namesNotAvailable = new[] { nameof(ClaimExcelModel.CreatedBy), nameof(ClaimExcelModel.Created), nameof(ClaimExcelModel.Id), nameof(ClaimExcelModel.OptimisticLockField), nameof(ClaimExcelModel.FileId), nameof(ClaimExcelModel.RowIndex) };
        _available.Clear();
        foreach (var propertyInfo in typeof(ClaimExcelModel).GetProperties())
        {
            if (namesNotAvailable.Contains(propertyInfo.Name)) continue;
            if ("Loading" == propertyInfo.Name) continue;
            // The caption comes from the attribute; a property without one is skipped.
            var mappingNameAttribute = propertyInfo.GetCustomAttribute(typeof(MappingNameAttribute)) as MappingNameAttribute;
            var name = mappingNameAttribute?.Name;
            if (string.IsNullOrWhiteSpace(name)) continue;
            var nameAvailable = string.IsNullOrWhiteSpace(name) ? propertyInfo.Name : name;
            // Dictionary.Add throws if two properties share a caption, so captions must be unique.
            _available.Add(nameAvailable, propertyInfo.Name);
        }
    }

    /// <summary>
    /// Replaces the spreadsheet context menu. Horizontal layout also gets header-row and end-row
    /// commands, and both layouts get a submenu with the skip entry plus one entry per caption.
    /// </summary>
    private void SpreadsheetCtrlOnPopupMenuShowing(object sender, DevExpress.XtraSpreadsheet.PopupMenuShowingEventArgs e)
    {
        // The built-in items are cleared first, so no editing commands are offered.
        e.Menu.Items.Clear();
        // Only a cell-range right-click gets commands; other menus stay empty.
        if (e.MenuType != SpreadsheetMenuType.RangeMenu) return;
        ClaimExcelMappingType? mappingType = GetMappingType();
        if (mappingType == null) return;

        // Data bounds make sense only for a table with one record per row.
        if (mappingType == ClaimExcelMappingType.Horizontal)
        {
            var menuItemDataBegins = new SpreadsheetMenuItem("Заголовок данных", SetDataBeginsRow);
            e.Menu.Items.Add(menuItemDataBegins);
            var menuItemDataEnds = new SpreadsheetMenuItem("Конец данных", SetDataEndsRow);
            e.Menu.Items.Add(menuItemDataEnds);
        }

        // The submenu caption says "column" or "cell" to match how the choice is stored.
        var menuItemColumnData =
            new DXSubMenuItem(mappingType == ClaimExcelMappingType.Horizontal ? "Колонка данных" : "Ячейка данных");
        e.Menu.Items.Add(menuItemColumnData);
        // The skip entry shares SetDataColumn; SetCellMapping ignores its caption after colouring.
        var menuItemSkip = new SpreadsheetMenuItem(SkipName);
        menuItemSkip.Click += SetDataColumn;
        menuItemColumnData.Items.Add(menuItemSkip);
        // Each entry's caption is the _available key, which SetDataColumn passes on to
        // SetCellMapping.
        foreach (KeyValuePair<string, string> availablePair in _available)
        {
            var menuItem = new SpreadsheetMenuItem(availablePair.Key);
            menuItem.Click += SetDataColumn;
            menuItemColumnData.Items.Add(menuItem);
        }
    }

    /// <summary>
    /// Makes the top row of the first selected range the header row and moves the highlight.
    /// Existing mappings and rows are left unchanged until the next reload.
    /// </summary>
    private void SetDataBeginsRow(object sender, EventArgs e)
    {
        // GetSelectedRanges may be empty, so the method returns instead of failing.
        CellRange range = SpreadsheetCtrl.ActiveWorksheet.GetSelectedRanges().FirstOrDefault();
        if (range == null) return;
        ClearHighlight(_dataBeginsRowIndex);
        // Only the top row counts when several rows are selected.
        _dataBeginsRowIndex = range.TopRowIndex;
        HighlightRow(_dataBeginsRowIndex, Color.GreenYellow);
    }

    /// <summary>
    /// Same as SetDataBeginsRow, for the last data row (inclusive).
    /// </summary>
    private void SetDataEndsRow(object sender, EventArgs e)
    {
        CellRange range = SpreadsheetCtrl.ActiveWorksheet.GetSelectedRanges().FirstOrDefault();
        if (range == null) return;
        ClearHighlight(_dataEndsRowIndex);
        _dataEndsRowIndex = range.TopRowIndex;
        HighlightRow(_dataEndsRowIndex, Color.OrangeRed);
    }

    /// <summary>
    /// Colours a whole row; callers pass a non-negative index.
    /// </summary>
    private void HighlightRow(int rowIndex, Color color)
    {
        SpreadsheetCtrl.ActiveWorksheet.Rows[rowIndex].Fill.BackgroundColor = color;
    }

    /// <summary>
    /// Clears a row's fill; -1 (no row set yet) is ignored.
    /// </summary>
    private void ClearHighlight(int rowIndex)
    {
        if (rowIndex < 0) return;
        SpreadsheetCtrl.ActiveWorksheet.Rows[rowIndex].Fill.BackgroundColor = Color.Transparent;
    }

    /// <summary>
    /// Resets fill and font colour of every row from 0 to the last used row, removing both bound
    /// and mapping highlights.
    /// </summary>
    private void ClearAllHighlight()
    {
        for (var i = 0; i <= SpreadsheetCtrl.ActiveWorksheet.Rows.LastUsedIndex; i++)
        {
            Row row = SpreadsheetCtrl.ActiveWorksheet.Rows[i];
            row.Fill.BackgroundColor = Color.Transparent;
            row.Font.Color = Color.Black;
        }
    }

    /// <summary>
    /// Handler for the mapping submenu items: maps the clicked caption to the top-left cell of the
    /// first selected range.
    /// </summary>
    private void SetDataColumn(object sender, EventArgs e)
    {
        CellRange range = SpreadsheetCtrl.ActiveWorksheet.GetSelectedRanges().FirstOrDefault();
        if (range == null) return;
        if (sender is not SpreadsheetMenuItem spreadsheetMenuItem) return;
        ClaimExcelMappingType? mappingType = GetMappingType();
        if (mappingType == null) return;
        // The leftmost column is used even when several columns are selected.
        int colIndex = range.LeftColumnIndex;
        // Horizontal keys ignore the row. For example, selecting E7 gives "4|0" in horizontal
        // layout and "4|6" in vertical layout.
        int rowIndex = mappingType.Value == ClaimExcelMappingType.Horizontal ? 0 : range.TopRowIndex;
        SetCellMapping(colIndex, rowIndex, spreadsheetMenuItem.Caption);
    }

    /// <summary>
    /// Returns the range to colour or read for a cell: a one-cell range when not merged, otherwise
    /// the merged range containing it. Negative indexes fall back to 0 for the lookup; null means
    /// no merged range contains the raw coordinates.
    /// </summary>
    private CellRange GetCellRange(int colIndex, int rowIndex)
    {
        Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[rowIndex < 0 ? 0 : rowIndex, colIndex < 0 ? 0 : colIndex];
        // Built from the cell's own bounds, which for a plain cell are a single row and column.
        if (!cell.IsMerged) return SpreadsheetCtrl.ActiveWorksheet.Range.FromLTRB(cell.LeftColumnIndex, cell.TopRowIndex, cell.RightColumnIndex, cell.BottomRowIndex);
        // The first merged range containing the coordinates; merged areas do not overlap, so at
        // most one matches.
        return SpreadsheetCtrl.ActiveWorksheet.Cells.GetMergedRanges().FirstOrDefault(m => colIndex >= m.LeftColumnIndex && colIndex <= m.RightColumnIndex && rowIndex >= m.TopRowIndex && rowIndex <= m.BottomRowIndex);
    }

    /// <summary>
    /// Places a caption on a column or cell. It first moves the caption away from its old place, so
    /// each caption is used once, then colours the new place green and stores key -&gt; (property,
    /// caption). For example, a caption at "3|0" re-placed on column 5 removes "3|0" and adds
    /// "5|0".
    /// </summary>
    private void SetCellMapping(int colIndex, int rowIndex, string name)
    {
        ClaimExcelMappingType? mappingType = GetMappingType();
        if (mappingType == null) return;
        // Finds where the same caption is mapped now; null when it is not mapped.
        var oldColIndexStr = _mapping.Where(map =>  map.Value.Item2 == name).Select(map => map.Key).FirstOrDefault();

        if (mappingType.Value == ClaimExcelMappingType.Horizontal)
        {
            // The colour goes on the first data row below the header; with no header (-1) that is
            // row 0.
            int beginRow = _dataBeginsRowIndex + 1;
            // Skip never moves an earlier placement away.
            if (!string.IsNullOrWhiteSpace(oldColIndexStr) && name != SkipName)
            {
                var oldColIndexTuple = ParseColRowStr(oldColIndexStr);
                SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, oldColIndexTuple.Item1].FillColor = Color.Transparent;
                SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, oldColIndexTuple.Item1].Font.Color = Color.Black;
                SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, oldColIndexTuple.Item1].AutoFitRows();
                _mapping.Remove(oldColIndexStr);
            }

            // Horizontal marking colours one cell per column as a visual tag for the whole column.
            SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, colIndex].FillColor = Color.Green;
            SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, colIndex].Font.Color = Color.White;
            SpreadsheetCtrl.ActiveWorksheet.Cells[beginRow, colIndex].AutoFitRows();
        }
        else
        {
            // Vertical mode clears the old place's whole merged range, since values there are read
            // per range.
            if (!string.IsNullOrWhiteSpace(oldColIndexStr) && name != SkipName)
            {
                var oldColIndexTuple = ParseColRowStr(oldColIndexStr);
                CellRange cellRange = GetCellRange(oldColIndexTuple.Item1, oldColIndexTuple.Item2);
                if(cellRange != null)
                {
                    cellRange.FillColor = Color.Transparent;
                    cellRange.Font.Color = Color.Black;
                }
                _mapping.Remove(oldColIndexStr);
            }

            // A cell the merged-range search cannot resolve stops the method before anything is
            // stored.
            CellRange cell = GetCellRange(colIndex, rowIndex);
            if (cell == null)
                return;
            cell.FillColor = Color.Green;
            cell.Font.Color = Color.White;
        }

        // Same key format that ParseColRowStr, LoadData and the saved items use.
        var colIndexStr = $"{colIndex}|{rowIndex}";
        // Captions outside _available, such as the skip entry, only colour the cell.
        if (!_available.ContainsKey(name)) return;
        // A place holds one caption; a new caption on an occupied key replaces the old entry.
        if (_mapping.ContainsKey(colIndexStr)) _mapping.Remove(colIndexStr);
        _mapping.Add(colIndexStr, new Tuple<string, string>(_available[name], name));
    }
    
    /// <summary>
    /// The header row is taken to be the first row whose column A cell has data; -1 for an empty
    /// sheet.
    /// </summary>
    private int FindTableDataHeader()
    {
        // Rows.LastUsedIndex bounds the scan, so blank rows below the table are never visited.
        for (int i = 0; i <= SpreadsheetCtrl.ActiveWorksheet.Rows.LastUsedIndex; i++)
        {
            Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[i, 0];
            if (cell != null && cell.HasData) return i;
        }

        return -1;
    }

    /// <summary>
    /// Scans upward from the last used row for the last row with data in column A, stopping at the
    /// header. Returns -1 when nothing lies below the header, so it must run after
    /// _dataBeginsRowIndex is set.
    /// </summary>
    private int FindEndDataRowIndex()
    {
        for (int i = SpreadsheetCtrl.ActiveWorksheet.Rows.LastUsedIndex; i >= 0; i--)
        {
            // Rows at or above the header are never treated as the end.
            if (i <= _dataBeginsRowIndex) break;
            Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[i, 0];
            if (cell != null && cell.HasData) return i;
        }

        return -1;
    }

    /// <summary>
    /// A merged range whose text equals a fixed card title, compared case-insensitively, means a
    /// one-record card (vertical); otherwise a table (horizontal) is assumed.
    /// </summary>
    private void SetMappingTypeFromDocument()
    {
        // Only merged ranges are searched, so the title must be in a merged cell to be detected.
        var headerMergedExists = SpreadsheetCtrl.ActiveWorksheet.Cells.GetMergedRanges().FirstOrDefault(f => f.Value.IsText && f.Value.TextValue.ToLowerInvariant() == "Карточка транспортного средства".ToLowerInvariant()) != null;
        ClaimExcelMappingType type = headerMergedExists ? ClaimExcelMappingType.Vertical : ClaimExcelMappingType.Horizontal;
        SetMappingType(type);
    }

    /// <summary>
    /// No selection (-1) gives null; every caller treats null as "layout unknown" and stops.
    /// </summary>
    private ClaimExcelMappingType? GetMappingType()
    {
        return TypeRadioGrp.SelectedIndex >= 0 ? (ClaimExcelMappingType)TypeRadioGrp.Properties.Items[TypeRadioGrp.SelectedIndex].Value : null;
    }

    /// <summary>
    /// Null clears the selection; otherwise the item holding that enum value is selected.
    /// </summary>
    private void SetMappingType(ClaimExcelMappingType? t)
    {
        if (t == null)
        {
            TypeRadioGrp.SelectedIndex = -1;
            return;
        }

        // GetItemIndexByValue finds the item by its enum value, not by its position.
        TypeRadioGrp.SelectedIndex = TypeRadioGrp.Properties.Items.GetItemIndexByValue(t.Value);
    }

    /// <summary>
    /// Finds and highlights the table bounds in horizontal layout; vertical layout has none.
    /// </summary>
    private void ParseDataTable()
    {
        ClaimExcelMappingType? mappingType = GetMappingType();
        // Vertical sheets keep their indexes unchanged.
        if (mappingType == null || mappingType == ClaimExcelMappingType.Vertical) return;
        // The end search uses the new begin index, so the begin index is set first.
        _dataBeginsRowIndex = FindTableDataHeader();
        _dataEndsRowIndex = FindEndDataRowIndex();
        if (_dataBeginsRowIndex < 0) return;
        // When no data row was found below the header (-1), the end falls back to the sheet's last
        // used row.
        if (_dataEndsRowIndex < 0 && _dataEndsRowIndex <= _dataBeginsRowIndex) _dataEndsRowIndex = SpreadsheetCtrl.ActiveWorksheet.Rows.LastUsedIndex;
        HighlightRow(_dataBeginsRowIndex, Color.GreenYellow);
        HighlightRow(_dataEndsRowIndex, Color.OrangeRed);
    }

    /// <summary>
    /// Rebuilds _data from the sheet through _mapping, then fills the derived fields. Horizontal:
    /// one model per data row. Vertical: one model from the mapped cells.
    /// </summary>
    private async Task LoadData()
    {
        // With nothing mapped, the grid keeps its current rows.
        if (!_mapping.Any()) return;
        ClaimExcelMappingType? mappingType = GetMappingType();
        if (mappingType == null) return;

        try
        {
            GridVw.ShowLoadingPanel();
            // Cleared before rebuilding; an early return below leaves the grid empty.
            _data.Clear();
            if (mappingType == ClaimExcelMappingType.Horizontal)
            {
                // Without a header row there are no data rows. This return also skips
                // SetDataFoundValuesAsync; the finally still hides the panel.
                if (_dataBeginsRowIndex < 0) return;
                // Header on row 2 and end on row 5 gives rows 3, 4 and 5, so three models.
                for (int i = _dataBeginsRowIndex + 1; i <= _dataEndsRowIndex; i++)
                {
                    var model = new ClaimExcelModel { RowIndex = i };
                    foreach (KeyValuePair<string, Tuple<string, string>> pair in _mapping)
                    {
                        // Only the column part is used; horizontal keys store row 0.
                        var rowColIndex = ParseColRowStr(pair.Key);
                        Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[i, rowColIndex.Item1];
                        if (cell != null)
                        {
                            // значение выводимое на экран
                            var parsedValue = cell.DisplayText;
                            // Displayed text is stored, so formatted numbers and dates arrive as
                            // the user sees them; SetValue assigns by property name.
                            model.SetValue(pair.Value.Item1, parsedValue);
                        }
                    }

                    _data.Add(model);
                }
            }
            else
            {
                // A card sheet produces exactly one record.
                var model = new ClaimExcelModel();
                foreach (KeyValuePair<string, Tuple<string, string>> pair in _mapping)
                {
                    var rowColIndex = ParseColRowStr(pair.Key);
                    CellRange cell = GetCellRange(rowColIndex.Item1, rowColIndex.Item2);
                    if (cell != null)
                    {
                        // значение выводимое на экран
                        var parsedValue = SpreadsheetCtrl.GetRangeDisplayText(cell);
                        model.SetValue(pair.Value.Item1, parsedValue);
                        // Ends up as the row of the mapped entry processed last.
                        model.RowIndex = rowColIndex.Item2;
                    }
                }

                _data.Add(model);
            }
        }
        catch (Exception ex)
        {
            // A parse error is shown, and the method still goes on to fill the derived fields for
            // the rows built so far.
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }

        // Runs after the panel is hidden, because SetDataFoundValuesAsync shows its own.
        await SetDataFoundValuesAsync();
        GridVw.BestFitColumns(true);
    }

    /// <summary>
    /// Fingerprint of a file's layout used to auto-pick a saved mapping. Horizontal: header cells
    /// from column A, normalised and joined by '|' up to the first blank, for example
    /// "№|Client|VIN". Vertical: "0". Null with no layout or no header row.
    /// </summary>
    private string GetFileHeaderKey(ClaimExcelMappingType? type)
    {
        if (type == null) return null;
        if (type == ClaimExcelMappingType.Horizontal)
        {
            if (_dataBeginsRowIndex < 0) return null;

            var sb = new List<string>();
            // Bounded by the last used column, and stops earlier at a blank header cell.
            for (int j = 0; j <= SpreadsheetCtrl.ActiveWorksheet.Columns.LastUsedIndex; j++)
            {
                Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[_dataBeginsRowIndex, j];
                // A blank header cell ends the key, so columns right of a gap are not part of it.
                if (cell == null) break;
                var val = cell.Value.ToString().NormalizeString();
                if (string.IsNullOrWhiteSpace(val)) break;
                sb.Add(val);
            }

            return string.Join('|', sb);
        }

        // Every vertical file shares this key.
        return "0";
    }

    /// <summary>
    /// Same walk as GetFileHeaderKey, returning only the number of header cells; 0 when there is no
    /// header row.
    /// </summary>
    private int GetFileHeadersCount()
    {
        if (_dataBeginsRowIndex < 0) return 0;
        var sb = new List<string>();
        for (int j = 0; j <= SpreadsheetCtrl.ActiveWorksheet.Columns.LastUsedIndex; j++)
        {
            Cell cell = SpreadsheetCtrl.ActiveWorksheet.Cells[_dataBeginsRowIndex, j];
            if (cell == null) break;
            var val = cell.Value.ToString().NormalizeString();
            if (string.IsNullOrWhiteSpace(val)) break;
            sb.Add(val);
        }

        return sb.Count;
    }

    /// <summary>
    /// Caption mapped at the hovered range, for the tooltip; empty when nothing matches.
    /// </summary>
    private string GetMappingNameByRange(CellRange range)
    {
        ClaimExcelMappingType? mappingType = GetMappingType();
        if (range == null || _mapping == null || mappingType == null) return string.Empty;
        foreach (var keyValuePair in _mapping)
        {
            var rowCol = ParseColRowStr(keyValuePair.Key);
            if (rowCol == null) continue;
            if (mappingType == ClaimExcelMappingType.Vertical)
            {
                // Vertical: the key's cell must lie inside the range.
                if (rowCol.Item1 < range.LeftColumnIndex || rowCol.Item1 > range.RightColumnIndex || rowCol.Item2 < range.TopRowIndex || rowCol.Item2 > range.BottomRowIndex) continue;
                return keyValuePair.Value.Item2;
            }

            // Horizontal: any row in a mapped column matches, so every data cell shows its
            // column's caption.
            if (rowCol.Item1 >= range.LeftColumnIndex && rowCol.Item1 <= range.RightColumnIndex) return keyValuePair.Value.Item2;
        }

        return string.Empty;
    }

    /// <summary>
    /// Tooltip on mapped cells showing "caption : displayed value"; cells that are not mapped keep
    /// the default tooltip.
    /// </summary>
    private void SpreedsheetTipCtrl_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
    {
        if (e.SelectedControl != SpreadsheetCtrl) return;
        ToolTipControlInfo info = null;
        Cell cell = SpreadsheetCtrl.GetCellFromPoint(e.ControlMousePosition);
        if (cell != null)
        {
            // Resolved to the merged range, so the displayed value covers the whole merged cell.
            CellRange cellRange = GetCellRange(cell.LeftColumnIndex, cell.TopRowIndex);
            if (cellRange != null)
            {
                var mappingName = GetMappingNameByRange(cellRange);
                if (!string.IsNullOrWhiteSpace(mappingName))
                {
                    var cellValue = SpreadsheetCtrl.GetRangeDisplayText(cellRange);
                    // The id joins the row and column numbers, so the tooltip changes when the
                    // mouse moves to another cell.
                    info = new ToolTipControlInfo($"Cell:{cell.RowIndex}{cell.ColumnIndex}", mappingName + " : " + cellValue);
                }
            }
        }

        if (info != null)
        {
            e.Info = info;
        }
    }

    /// <summary>
    /// Drops every mapping and all highlights. _data and the data bounds stay until the next
    /// reload.
    /// </summary>
    private void ClearMappingBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        // BeginUpdate/EndUpdate batch the row repaints into one.
        SpreadsheetCtrl.BeginUpdate();
        _mapping.Clear();
        ClearAllHighlight();
        SpreadsheetCtrl.EndUpdate();
    }

    private void SetAllBtn_Click(object sender, EventArgs e)
    {
        GridVw.SelectAll();
    }

    private void UnsetAllBtn_Click(object sender, EventArgs e)
    {
        GridVw.ClearSelection();
    }

    /// <summary>
    /// Получает код типа ТС
    /// </summary>
    /// <param name="payload"></param>
    /// <returns></returns>
    public string GetCarType(ClaimExcelModel payload)
    {
        // Body type code used to find the vehicle frame. If BodyType is given and the VIN is 17
        // characters, BodyType is used; otherwise it comes from the VIN with spaces removed. A
        // 17-character VIN gives its first 11 characters, a dashed value such as "ABC-123" gives
        // "ABC", and anything else gives null.
        if (!string.IsNullOrWhiteSpace(payload.BodyType) && !string.IsNullOrWhiteSpace(payload.Vin) &&
            payload.Vin.Length == 17) return payload.BodyType.Trim();
        if (string.IsNullOrWhiteSpace(payload.Vin)) return null;

        var vin = payload.Vin.Trim();
        vin = _removeSpacesRegex.Replace(vin, "");
        if (vin.Length == 17) return vin[..11];
        return vin.Contains('-') ? vin.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0] : null;
    }

    /// <summary>
    /// Получает номер двигателя
    /// </summary>
    /// <param name="payload"></param>
    /// <returns></returns>
    public string GetEngine(string payload)
    {
        // Engine text from free form. Line breaks and double spaces become one space. After "ДВС "
        // it takes the text up to the next space or comma, so "ДВС K4M 123, x" gives "K4M".
        // Otherwise it takes the part before the first dash, or the whole text, each passed
        // through Transliterate.
        if (string.IsNullOrWhiteSpace(payload))
            return string.Empty;
        payload = Regex.Replace(payload, @"[\r\n]+|\s{2,}", " ");
        if (payload.Contains("ДВС ", StringComparison.InvariantCultureIgnoreCase))
        {
            var index = payload.IndexOf("ДВС ", StringComparison.InvariantCultureIgnoreCase);
            var spaceIndex = payload.IndexOf(" ", index + "ДВС ".Length, StringComparison.InvariantCultureIgnoreCase);
            var delimIndex = payload.IndexOf(",", index + "ДВС ".Length, StringComparison.InvariantCultureIgnoreCase);
            var separatorIndex = Math.Min(spaceIndex < 0 ? payload.Length : spaceIndex, delimIndex < 0 ? payload.Length : delimIndex);
          return payload.Substring(index + "ДВС ".Length, separatorIndex - index - "ДВС ".Length).Transliterate(true).Trim();
        }
        if (payload.Contains("-",  StringComparison.InvariantCultureIgnoreCase))
            return payload.Split("-", StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)[0].Transliterate();
       return payload.Transliterate().Trim();
    }

    /// <summary>
    /// Returns the text when it passes ValidateOgrn; empty input gives empty. Otherwise it throws,
    /// noting when the value passes as an INN; SetDataFoundValuesAsync catches this per row and
    /// lists it.
    /// </summary>
    private string GetOgrn(string payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
            return string.Empty;

        if (!payload.ValidateOgrn())
        {
            bool inn = payload.ValidateInn();

            throw new Exception($"Значение {payload} не является ОГРН{(inn ? ", это ИНН" : "")}");
        }

        return payload;
    }

    /// <summary>
    /// First client split: the part before the first comma is the name and the rest, rejoined with
    /// commas, the passport text. For example, "Ivanov I.I., 4510 123456" gives name "Ivanov I.I."
    /// and passport " 4510 123456". A filled Passport column replaces the split value; the other
    /// fields are copied as they are.
    /// </summary>
    private ClaimsImportClientModel GetClientInfo2(ClaimExcelModel payload)
    {
        var retVal = new ClaimsImportClientModel();
        if (payload is null)
            return retVal;
        if (!string.IsNullOrWhiteSpace(payload.Client))
        {
            var clientParts = payload.Client.Trim().Split(',');
            if (clientParts.Length == 1)
                retVal.Name = clientParts[0];
            else
            {
                retVal.Name = clientParts[0];
                retVal.Passport = string.Join(',', clientParts.Skip(1));
            }
        }

        if (!string.IsNullOrWhiteSpace(payload.Passport))
            retVal.Passport = payload.Passport;

        retVal.Address = payload.Address;
        retVal.Ogrn = payload.Ogrn;

        retVal.Inn = payload.Inn;
        retVal.Snils = payload.Snils;

        return retVal;
    }

    /// <summary>
    /// Counts occurrences of c through the length lost on deletion; for a one-character c this is
    /// the count, so "a b c d e" with " " gives 4. Blank input gives 0.
    /// </summary>
    private int CountChar(string s, string c)
    {
        if (string.IsNullOrWhiteSpace(s))
            return 0;

        return s.Length - s.Replace(c,"").Length;
    }

    /// <summary>
    /// Fills the "Found" fields for every row: parsed client data, year, numbers, VIN, and ids
    /// looked up by name. Errors are gathered per row, so one bad row does not stop the rest; the
    /// list is logged and shown at the end.
    /// </summary>
    private async Task SetDataFoundValuesAsync()
    {
        GridVw.ShowLoadingPanel();
        try
        {
            // Iterates over a copy, so the bound list is not enumerated while rows are changed.
            List<ClaimExcelModel> snapshot;
            lock (LockObject)
            {
                snapshot = _data.ToList();
            }

            var errors = new List<string>();

            foreach (var payload in snapshot)
            {
                try
                {
                    // The simple comma split is tried first.
                    var clientInfo = GetClientInfo2(payload);

                    payload.ClientFound = clientInfo.Name;
                    payload.AddressFound = clientInfo.Address;
                    payload.OgrnFound = GetOgrn(clientInfo.Ogrn);
                    payload.ClientDocumentFound = clientInfo.Passport;
                    payload.Inn = clientInfo.Inn;
                    payload.Snils = clientInfo.Snils;

                    // A name still holding a comma, a line break or more than three spaces is
                    // taken to carry extra data. For example, "Ivanov Ivan Ivanovich INN 123" has
                    // four spaces and is parsed again by GetClientInfo.
                    if (clientInfo.Name?.Contains(",") == true || clientInfo.Name?.Contains("\n") == true ||
                        CountChar(clientInfo.Name, " ") > 3)
                    {
                        // GetClientInfo replaces every client field set just above.
                        clientInfo = GetClientInfo(payload);

                        payload.ClientFound = clientInfo.Name;
                        payload.AddressFound = clientInfo.Address;
                        payload.OgrnFound = GetOgrn(clientInfo.Ogrn);
                        payload.ClientDocumentFound = clientInfo.Passport;
                        payload.Inn = clientInfo.Inn;
                        payload.Snils = clientInfo.Snils;
                    }

                    // A year that ParseYear cannot read leaves null.
                    payload.ReleaseYearFound = GetReleaseYear(payload);
                    payload.VinFound = payload.Vin.Transliterate(true, true); // иначе 0TX396150S4453087 не найдется
                    // Digit-only parsing, so units and thousands separators do not block the
                    // number.
                    payload.EngineCapacityFound = ParseInt(payload.EngineCapacity);
                    payload.MaxWeightFound = ParseInt(payload.MaxWeight);
                    payload.WeightFound = ParseInt(payload.Weight);
                    payload.PowerKwFound = ParseDecimal(payload.PowerKw);
                    payload.GlonassIdFound = payload.GlonassId;
                    payload.GlonassModelFound = payload.GlonassModel;
                    payload.BlankNoFound = payload.BlankNo;
                    payload.BlankAddNoFound = payload.BlankAddNo;
                    payload.BlankAdd2NoFound = payload.BlankAdd2No;

                    // Из базы
                    await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
                    // Names are matched trimmed and upper-case on both sides, so a case difference
                    // still finds the brand.
                    var normalizedName = payload.Brand.Transliterate(true).Trim();
                    var brand = await db.QueryFirstOrDefaultAsync<VehicleBrandModel>(
                        @"select * from vehicle_brands where trim(upper([Name])) = trim(upper(@brandStr))",
                        new { brandStr = normalizedName });
                    payload.BrandIdFound = brand?.Id;

                    // With no brand found, @Id is null and the model is matched by name alone.
                    var model1 = payload.Model.Transliterate(true).Trim();
                    var model =
                        await db.QueryFirstOrDefaultAsync<VehicleModelModel>(
                            @"select * from vehicle_models 
                        where trim(upper([Name])) = trim(upper(@modelStr))
                        and (@Id is null OR (@Id is not null AND BrandId = @Id))", new { modelStr = model1, brand?.Id });

                    payload.ModelIdFound = model?.Id;

                    // Without a BodyType column the frame name is derived from the VIN through
                    // GetCarType.
                    var carType = string.IsNullOrWhiteSpace(payload.BodyType)
                        ? GetCarType(payload).Transliterate(true)
                        : payload.BodyType.Transliterate(true).Trim();
                    // Frames are limited to the found model when there is one; ordering by Id
                    // makes a repeat search return the same frame.
                    var bodyKind = await db.QueryFirstOrDefaultAsync<VehicleFrameModel>(
                        @"select * from vehicle_frames 
                        where trim(upper([Name])) = trim(upper(@bodyKind))
                        and (@Id is null OR (@Id is not null AND ModelId = @Id))
                        order by Id", new { bodyKind = carType, model?.Id });

                    // The frame also supplies the engine below.
                    payload.BodyKindIdFound = bodyKind?.Id;

                    // Ищем чек-лист
                    var checkList = await db.QueryFirstOrDefaultAsync<DocChecklistModel>(
                        """
                        select * from doc_checklists a where Vin = @VinFound
                              AND EXISTS
                                     (SELECT NULL
                                      FROM laboratory_lanes ll
                                      INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
                                      WHERE la.LaboratoryId = @Id AND ll.Id = a.LaboratoryLaneId)
                              -- самый свежий: у машины, привезённой повторно, чек-листов несколько,
                              -- и без порядка бралась любая, в том числе прошлого визита
                              ORDER BY a.Dated DESC, a.Id DESC
                        """,
                        new { payload.VinFound, _laboratory.Id });

                    // Null when no checklist of this laboratory has the transliterated VIN.
                    payload.DocChecklistId = checkList?.Id;

                    // The engine id is not searched on its own; it comes only from the matched
                    // frame.
                    payload.EngineIdFound = bodyKind?.EngineId;
                }
                catch (Exception ex)
                {
                    // Messages are prefixed with the row's Npp when there is one, for example "12:
                    // message".
                    errors.Add((string.IsNullOrWhiteSpace(payload.Npp) ? "" : payload.Npp + ": ") + ex.Message);
                }
            }

            // All row errors are logged and shown together in one message.
            if (errors.Any())
            {
                var msg = string.Join("\r\n", errors);
                Program.Log.Error(msg);
                XtraMessageBox.Show(msg, "Ошибки разбора", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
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

        GridVw.BestFitColumns(true);
    }

    /// <summary>
    /// For example, "Dept 01.02.2010" becomes "Dept ": only whole dd.mm.yyyy tokens are removed,
    /// and the surrounding spaces stay.
    /// </summary>
    private string RemoveDates(string input)
    {
        // Регулярное выражение для поиска дат формата dd.mm.yyyy
        string removedText = Regex.Replace(input, @"\b\d{2}\.\d{2}\.\d{4}\b", "");
        return removedText;
    }


    /// <summary>
    /// Returns a four-digit year as text, or null. For example, "2019" stays "2019", "19" becomes
    /// "2019", and "05/2019" or "12.05.2019" become "2019".
    /// </summary>
    private string ParseYear(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Ordinary spaces and non-breaking spaces (char 160) are removed before the pattern
        // checks.
        s = s.Trim().Replace(" ", "").Replace(Convert.ToChar(160) + "","");

        // Any separator becomes a dot, so the dot split below covers slashes and dashes too.
        s = _releaseYearRegex.Replace(s, ".");
        if (s.Length == 4 && s.Contains('.') == false && int.TryParse(s, out _))
        {
            return s;
        }
        else if (s.Length == 2 && s.Contains('.') == false && int.TryParse(s, out var _))
        {
            // Two digits are always read as 20xx.
            return "20" + s;
        }
        else if (s.Contains('.'))
        {
            // Empty pieces from repeated dots are dropped.
            var parsedStr = s.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // Only two- or three-part dates are read; the first four-digit part is the year.
            if (parsedStr.Length is 2 or 3)
                return parsedStr.FirstOrDefault(tt => tt.Length == 4 && int.TryParse(tt, out _));
        }

        return null;
    }

    /// <summary>
    /// Null for a blank field or any text ParseYear cannot turn into a number.
    /// </summary>
    public int? GetReleaseYear(ClaimExcelModel payload)
    {
        if (string.IsNullOrWhiteSpace(payload.ReleaseYear))
            return null;
        if (int.TryParse(ParseYear(payload.ReleaseYear), out var d))
            return d;

        return null;
    }

    /// <summary>
    /// "1 598 cc" gives 1598; blank input, no digits, or a number too large for int gives null.
    /// </summary>
    private int? ParseInt(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        if (int.TryParse(_intRegex.Replace(s, ""), out var f))
            return f;

        return null;
    }

    /// <summary>
    /// Comma becomes dot and the text is parsed with invariant culture, so "75,5" gives 75.5. Float
    /// style rejects thousands separators, so "1 000,5" gives null.
    /// </summary>
    public static decimal? ParseDecimal(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        if (decimal.TryParse(s.Replace(',', '.').Trim(),
                NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var d))
            return d;

        return null;
    }

    /// <summary>
    /// найти текст между искомым текстом и одним из списка
    /// </summary>
    /// <param name="client"></param>
    /// <param name="searchFor">искомый текст</param>
    /// <param name="stopNames">Остановщики</param>
    /// <param name="nameIndex">искать начиная с позиции</param>
    /// <param name="lastIndex">позиция последнего совпадения</param>
    /// <param name="ignoreSearchForLength">искать начиная с позиции, без учета длинны найденного с позиции</param>
    /// <returns></returns>
    private string FindClientPart(string client, string searchFor, IEnumerable<string> stopNames, int nameIndex, out int lastIndex, bool ignoreSearchForLength = false)
    {
        // Returns the text between searchFor (found at or after nameIndex) and the first stop
        // name, in list order, that occurs after it. That is the first stop in the list, which is
        // not always the nearest one. lastIndex is that stop's position, or -1 when no stop
        // follows and the rest of the string is returned. ignoreSearchForLength keeps the label in
        // the result.
        var csi = client.IndexOf(searchFor, nameIndex, StringComparison.InvariantCultureIgnoreCase);
        if (csi < 0)
        {
            lastIndex = -1;
            return null;
        }

        foreach (string stopName in stopNames.Except(new List<string> {searchFor}))
        {
            int si = client.IndexOf(stopName, csi, StringComparison.InvariantCultureIgnoreCase);
            if (si > 0)
            {
                lastIndex = si;
                return client.Substring(csi + (ignoreSearchForLength? 0: searchFor.Length), si - (csi + (ignoreSearchForLength? 0: searchFor.Length))).Trim();
            }
        }

        lastIndex = -1;
        return client.Substring(csi + (ignoreSearchForLength ? 0 : searchFor.Length), client.Length - (csi + (ignoreSearchForLength ? 0 : searchFor.Length)));
    }

    /// <summary>
    /// Builds stop markers: every pair from 5 separators (comma, NBSP, space, CR, LF) around each
    /// of 5 labels, such as ",ИНН ", so 125 combinations, then bare comma, CR and LF, 128 in all.
    /// Callers match them case-insensitively in list order.
    /// </summary>
    private List<string> GetStopNames()
    {
        var wordsAdd = new List<string> { ",", $"{Convert.ToChar(160)}", " ", "\r", "\n" };
        var words = new List<string> { "ОГРН", "ИНН", "СНИЛС", "ПАСПОРТ", "АДРЕС" };
        var res = wordsAdd.SelectMany(prefix => wordsAdd, (prefix, sufix) => new { prefix, sufix })
            .SelectMany(a => words, (a, word) => a.prefix + word + a.sufix).ToList();
        res.AddRange(new List<string> { ",", "\r", "\n" });
        return res;
    }

    /// <summary>
    /// " ВЫДАН " with space or NBSP on each side: 4 combinations.
    /// </summary>
    private List<string> GetStopNamesPassportIssued()
    {
        var wordsAdd = new List<string> { " ", $"{Convert.ToChar(160)}" };
        var words = new List<string> { "ВЫДАН" };
        var res = wordsAdd.SelectMany(prefix => wordsAdd, (prefix, sufix) => new { prefix, sufix })
            .SelectMany(a => words, (a, word) => a.prefix + word + a.sufix).ToList();
        return res;
    }

    /// <summary>
    /// Comma-first client parse. Columns that are filled win, the first comma part is the name, and
    /// labelled parts fill SNILS, INN, OGRN and the issue date. The passport number is built from a
    /// series and a number found in passport-related parts.
    /// </summary>
    private ClaimsImportClientModel GetClientInfoCommas(ClaimExcelModel payload)
    {
        // Empty parts are dropped, so ",," does not shift the part positions.
        var parts = payload.Client.Split(',',
            StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        var retVal = new ClaimsImportClientModel();
        if (!string.IsNullOrWhiteSpace(payload.Passport))
            retVal.Passport = payload.Passport;
        if (!string.IsNullOrWhiteSpace(payload.PassportIssued))
            retVal.PassportIssued = payload.PassportIssued;
        if (!string.IsNullOrWhiteSpace(payload.Inn))
            retVal.Inn = payload.Inn.Trim();
        if (!string.IsNullOrWhiteSpace(payload.Snils))
            retVal.Snils = payload.Snils.Trim();
        if (!string.IsNullOrWhiteSpace(payload.Ogrn))
            retVal.Ogrn = payload.Ogrn.Trim();
        if (!string.IsNullOrWhiteSpace(payload.Address))
            retVal.Address = payload.Address.Trim();
        // The first part is always the name; a Client with no parts makes this index throw.
        retVal.Name = parts[0];
        var n0 = "";
        var n1 = "";
        var passportIndex = -1;
        // Part 0 is the name, so the scan starts at 1.
        for (var i = 1; i < parts.Length; i++)
        {
            var part = parts[i];
            // The last part starting with the passport label wins; its index later starts the
            // passport text.
            if (part.StartsWith("ПАСПОРТ", StringComparison.InvariantCultureIgnoreCase))
            {
                passportIndex = i;
            }

            // A label-only value fills a field only when the matching column was empty.
            if (string.IsNullOrWhiteSpace(retVal.Snils)
                && part.StartsWith("СНИЛС", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.Snils = part.Replace("СНИЛС", "", StringComparison.OrdinalIgnoreCase)
                    .Replace(":", "")
                    .Trim();
            }

            if (string.IsNullOrWhiteSpace(retVal.Inn)
                && part.StartsWith("ИНН", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.Inn = part.Replace("ИНН", "", StringComparison.OrdinalIgnoreCase).Replace(":", "")
                    .Trim();
            }

            if (string.IsNullOrWhiteSpace(retVal.Ogrn)
                && part.StartsWith("ОГРН", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.Ogrn = part.Replace("ОГРН", "", StringComparison.OrdinalIgnoreCase).Replace(":", "")
                    .Trim();
            }

            if (string.IsNullOrWhiteSpace(retVal.PassportIssued)
                && part.StartsWith("ВЫДАН", StringComparison.InvariantCultureIgnoreCase))
            {
                retVal.PassportIssued = part.Replace("ВЫДАН", "", StringComparison.OrdinalIgnoreCase)
                    .Replace(":", "").Trim();
            }


            // Series and number may sit in separate parts, for example "серия 4510" and "номер
            // 123456"; each is taken once.
            if (part.StartsWith("ПАСПОРТ", StringComparison.InvariantCultureIgnoreCase)
                || part.StartsWith("СЕРИЯ", StringComparison.InvariantCultureIgnoreCase)
                || part.StartsWith("НОМЕР", StringComparison.InvariantCultureIgnoreCase)
                || part.StartsWith("№", StringComparison.InvariantCultureIgnoreCase)
               )
            {
                // A series is four digits together ("4510") or two pairs ("45 10").
                if (string.IsNullOrWhiteSpace(n0))
                {
                    var pattern = @"\b\d{4}\b";

                    var match = Regex.Match(part, pattern);
                    if (match.Success)
                    {
                        n0 = match.Value;
                    }
                    else
                    {
                        // Tried only when no four-digit group exists in the part.
                        pattern = @"\b\d{2} \d{2}\b";

                        match = Regex.Match(part, pattern);
                        if (match.Success)
                        {
                            n0 = match.Value;
                        }
                    }
                }

                // The number is the first six-digit group.
                if (string.IsNullOrWhiteSpace(n1))
                {
                    var pattern = @"\b\d{6}\b";

                    var match = Regex.Match(part, pattern);
                    if (match.Success)
                    {
                        n1 = match.Value;
                    }
                }
            }
        }

        // Both parts are needed; "4510" with "123456" gives "4510 123456".
        if (!string.IsNullOrWhiteSpace(n0) && !string.IsNullOrWhiteSpace(n1))
        {
            retVal.PassportNo = n0 + " " + n1;
        }
        // Labels that end the passport text.
        var stopNames = new List<string>{"СНИЛС", "ИНН", "АДРЕС" };
        // With a passport part, the passport text runs from it to the earliest of the stop labels.
        if (passportIndex > 0)
        {
            retVal.Passport = "";
            var ss = string.Join(',', parts.Skip(passportIndex));
            foreach (var stopName in stopNames)
            {
                // k > 0 ignores a label at position 0, which would give an empty passport.
                var k = ss.IndexOf(stopName, StringComparison.InvariantCultureIgnoreCase);
                if (k > 0)
                {
                    var ss2 = ss.Substring(0, k).Trim(',', ' ');
                    // The shortest cut wins, which is the cut at the label nearest the start.
                    if (string.IsNullOrWhiteSpace(retVal.Passport))
                        retVal.Passport = ss2;
                    else if (ss2.Length < retVal.Passport.Length)
                    {
                        retVal.Passport = ss2;
                    }
                }
            }
        }

        // The issuer is the text after the "ВЫДАН" label inside the passport text.
        if (!string.IsNullOrWhiteSpace(retVal.Passport))
        {
            var d = retVal.Passport.IndexOf( "ВЫДАН", StringComparison.InvariantCultureIgnoreCase);

            // "~" stands in when no issue date is known, because string.Replace throws on a null
            // or empty search value.
            if(d>0)
                retVal.PassportIssuedBy = retVal.Passport.Substring(d + "ВЫДАН".Length).Replace(retVal.PassportIssued ?? "~", "").Trim(' ', ',', ':');
        }
        return retVal;
    }

    /// <summary>
    /// Label-based client parse. The name is the text before the first stop marker found past
    /// position 3. INN, OGRN and SNILS come from their columns or the labelled text. The passport
    /// runs from its label; the issue date and issuer are split out of it, and digits give the
    /// passport number.
    /// </summary>
    private ClaimsImportClientModel GetClientInfo(ClaimExcelModel payload, bool useCommaFirst = false)
    {
        // No call shown here passes true, so the label-based path below is the one used.
        if (useCommaFirst)
            return GetClientInfoCommas(payload);
        var retVal = new ClaimsImportClientModel();
        if (!string.IsNullOrWhiteSpace(payload.Passport))
            retVal.Passport = payload.Passport;
        if (!string.IsNullOrWhiteSpace(payload.PassportIssued))
            retVal.PassportIssued = payload.PassportIssued;
        if (!string.IsNullOrWhiteSpace(payload.Address))
            retVal.Address = payload.Address.Trim();
        if (!string.IsNullOrWhiteSpace(payload.Ogrn))
            retVal.Ogrn = payload.Ogrn.Trim();

        // A missing client gives an empty string, so IndexOf below never receives null.
        var client = string.IsNullOrWhiteSpace(payload.Client) ? "" : payload.Client.Trim();
        // The same list is used for the name cut and for every FindClientPart call.
        var stopNames = GetStopNames();
        var nameIndex = -1;
        // Stops are tried in list order, and the first one found past position 3 ends the name.
        foreach (var stopName in stopNames)
        {
            nameIndex = client.IndexOf(stopName, StringComparison.InvariantCultureIgnoreCase);
            // A stop at position 3 or less is skipped, so a name must have at least four
            // characters.
            if (nameIndex > 3)
            {
                retVal.Name = client[..nameIndex].Trim();
                break;
            }
        }

        // nameIndex < 4 only when the loop ended without a break, so no usable stop was found.
        if (nameIndex < 4)
        {
            // Если имя не прочитано - оставить как есть( можно сохранить всю строку в имя)
            retVal.Name = client;
            retVal.Inn = payload.Inn?.Trim(); // Даже если Строка кривая
            retVal.Snils = payload.Snils?.Trim(); // Даже если Строка кривая
            return retVal;
        }


        // Columns win; the labelled text is searched only when a column is blank, always from the
        // end of the name.
        retVal.Inn = string.IsNullOrWhiteSpace(payload.Inn) ? FindClientPart(client, "ИНН", stopNames, nameIndex, out var tt) : payload.Inn.Trim();
        retVal.Ogrn = string.IsNullOrWhiteSpace(payload.Ogrn) ? FindClientPart(client, "ОГРН", stopNames, nameIndex, out tt) : payload.Ogrn.Trim();
        retVal.Snils = string.IsNullOrWhiteSpace(payload.Snils) ? FindClientPart(client, "СНИЛС", stopNames, nameIndex, out tt) : payload.Snils.Trim();
        // true keeps "ПАСПОРТ" in the result, which _passportNoRegex strips later; passportIndex
        // receives the stop position after the passport text.
        retVal.Passport = FindClientPart(client, "ПАСПОРТ", stopNames, nameIndex, out var passportIndex, true);
        // A stop after the passport means more text follows, taken as the issue part.
        if (passportIndex > nameIndex)
        {
            // The issue part runs from just past that stop to the next stop found after it.
            foreach (var stopName in stopNames)
            {
                int si = client.IndexOf(stopName, passportIndex + 1, StringComparison.InvariantCultureIgnoreCase);
                if (si > 0)
                {
                    retVal.PassportIssued = client.Substring(passportIndex + 1, si - passportIndex).Trim();
                    break;
                }
            }

            // With no later stop, everything after the passport's stop is used.
            if (string.IsNullOrWhiteSpace(retVal.PassportIssued))
                retVal.PassportIssued = client.Substring(passportIndex + 1).Trim();
        }

        // Includes NBSP ('\xA0') and tab, which the cell text can contain.
        var charsToTrim = new[] { ',', '\r', '\n', '\xA0', '\t', ' ' };
        retVal.Name = retVal.Name?.Trim(charsToTrim);
        retVal.Inn = retVal.Inn?.Trim(charsToTrim);
        retVal.Snils = retVal.Snils?.Trim(charsToTrim);
        retVal.Ogrn = retVal.Ogrn?.Trim(charsToTrim);
        // Only the first token is kept, so "123 456" gives "123".
        if (!string.IsNullOrWhiteSpace(retVal.Ogrn) && retVal.Ogrn.Contains(' '))
        {
            var ogrns = retVal.Ogrn.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            retVal.Ogrn = ogrns[0];
        }

        retVal.Passport = retVal.Passport?.Trim(charsToTrim);

        // No issue part yet: split the passport text at a spaced "ВЫДАН" marker, moving that tail
        // into PassportIssued.
        if (string.IsNullOrWhiteSpace(retVal.PassportIssued) && !string.IsNullOrWhiteSpace(retVal.Passport))
        {
            // The first marker found wins; four spacing variants are tried.
            foreach (var sn in GetStopNamesPassportIssued())
            {
                var tmp = retVal.Passport.IndexOf(sn, StringComparison.InvariantCultureIgnoreCase);
                if (tmp >= 0)
                {
                    retVal.PassportIssued = retVal.Passport[tmp..];
                    retVal.Passport = retVal.Passport.Replace(retVal.PassportIssued, "", StringComparison.OrdinalIgnoreCase);
                    break;
                }
            }
        }

        // The number is whatever digits remain in the passport text.
        if (!string.IsNullOrWhiteSpace(retVal.Passport))
        {
            // "ПАСПОРТ 4510 123456" gives "4510 123456" after stripping and collapsing spaces.
            retVal.PassportNo = _passportNoRegex.Replace(retVal.Passport, "").Trim();
            retVal.PassportNo = _removeSpacesRegex.Replace(retVal.PassportNo, " ");
        }

        retVal.PassportNo = retVal.PassportNo?.Trim(charsToTrim);
        retVal.PassportIssued = retVal.PassportIssued?.Trim(charsToTrim);
        // Splits the issue text into issuer and date. For example, "ВЫДАН Dept 01.02.2010" gives
        // issuer "Dept", and PassportIssued keeps what is left once "Dept" is removed.
        if (!string.IsNullOrWhiteSpace(retVal.PassportIssued))
        {
            // The label is removed case-insensitively before the dates are cut out.
            var tempIssued = retVal.PassportIssued.Replace("ВЫДАН", "", StringComparison.OrdinalIgnoreCase).Trim();
            retVal.PassportIssuedBy = RemoveDates(tempIssued).Trim();
            if (!string.IsNullOrWhiteSpace(retVal.PassportIssuedBy))
            {
                // The issuer is removed from the issue text, leaving the remaining text there.
                retVal.PassportIssued = retVal.PassportIssued.Replace(retVal.PassportIssuedBy, "", StringComparison.OrdinalIgnoreCase);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Id only when exactly one blank has this number; none or several give null. A null number
    /// matches no row.
    /// </summary>
    private async Task<int?> GetBlankIdAsync(string blank)
    {
        var items = await UiExts.GetCrudService<GlBlankModel>().GetListAsync(" No = @blank", new { blank });
        if (items.Count == 1)
            return items.First().Id;
        return null;
    }

    /// <summary>
    /// Same rule as GetBlankIdAsync, for additional blanks.
    /// </summary>
    private async Task<int?> GetBlankAddIdAsync(string blank)
    {
        var items = await UiExts.GetCrudService<GlBlankAddModel>().GetListAsync(" No = @blank", new { blank });
        if (items.Count == 1)
            return items.First().Id;
        return null;
    }

    /// <summary>
    /// Turns the selected rows into claims in one transaction. It creates new claims numbered after
    /// the laboratory's current maximum, or updates the linked ones. Claims that already have
    /// HeaderId are skipped. Any exception rolls back every row and is rethrown to the import
    /// handler.
    /// </summary>
    private async Task CreateDocClaimsAsync()
    {
        // Checked again here because this method needs the broker id.
        if (_brokersLookupEdit.EditValue == null) throw new Exception("Брокер не указан");

        // The lookup value is converted to int for BrokerId.
        var brokerId = Convert.ToInt32(_brokersLookupEdit.EditValue);
        // Only checked rows are turned into claims.
        var data = GridVw.GetSelectedRowsData<ClaimExcelModel>() ?? [];

        var claimsCrud = new DocClaimsService();
        var framesCrud = new VehicleFramesService();

        // One claim type for the whole batch, taken from the radio group.
        var claimType = (ClaimType)ClaimTypeRadioGrp.EditValue;
        // Every claim in the batch gets the same date, truncated by Trunc.
        var dated = DateTime.Now.Trunc();
        // Opened explicitly because the transaction below needs an open connection.
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            await db.OpenAsync();
            // Allowed body colours in sort order; each row's colour is mapped onto this list with
            // ComboValueMatch.Canonical.
            var colors = ComboValueMatch.BuildIndex(await db.QueryAsync<string>(
                @"SELECT v.[Name]
FROM dbo.parameters_combo_values v
     JOIN dbo.parameters p ON p.Id = v.ParameterId
WHERE p.Tag = @tag
ORDER BY v.[Sort], v.Id",
                new { tag = "v_body_color" }));

            // UPDLOCK with HOLDLOCK holds the read range until commit, so a second import for the
            // same laboratory waits and cannot reuse numbers. For example, with a maximum of 41,
            // three new rows get 42, 43 and 44.
            var nextNoCmd = "SELECT isnull(max(No), 0) FROM doc_claims WITH (UPDLOCK, HOLDLOCK) where LaboratoryId = @Id ";

            // Заявки которые уже проводились — не перезаписываем, иначе открытый документ над ними
            // устаревает молча. Страховка на случай повторного импорта без отката проведения.
            var skippedClaims = new List<string>();
            // Где выбранный чек-лист конфликтовал с машиной заявки — для них чек-лист оставлен прежний
            var keptChecklists = new List<string>();

            // Every read and write below takes trn, so they all commit or roll back together.
            await using var trn = await db.BeginTransactionAsync();
            try
            {
                // Лок диапазона чтения предыдущего номера до конца транзакции
                int lastClaimNo = await db.ExecuteScalarAsync<int>(
                    nextNoCmd,
                    _laboratory, trn);

                // Rows are processed in selection order, which fixes the order of the new numbers.
                foreach (var row in data)
                {
                    DocClaimModel claim;
                    // No linked claim means a new claim with the next number.
                    if (row.DocClaimId == null)
                    {
                        // The number is taken before the HeaderId check below.
                        claim = new DocClaimModel { No = ++lastClaimNo };
                    }
                    else
                    {
                        // An existing claim is read inside the transaction, so the update works on
                        // current data.
                        claim = await claimsCrud.GetAsync(row.DocClaimId.Value, trn);
                    }

                    // Header fields are overwritten on existing claims too.
                    claim.Dated = dated;
                    claim.LaboratoryId = _laboratory.Id;
                    claim.ClaimType = claimType;
                    claim.Checked = false;
                    claim.BrokerId = brokerId;

                    // Person names are recased with RuInitcap; organisation names are kept as
                    // written.
                    claim.Client = claimType == ClaimType.OrgOrIp
                        ? row.ClientFound
                        : row.ClientFound.RuInitcap();
                    claim.ClientDocument = row.ClientDocumentFound;
                    claim.ClientAddress = row.AddressFound;
                    claim.Ogrn = row.OgrnFound;
                    claim.Inn = row.Inn;
                    claim.Snils = row.Snils;
                    claim.Phone = row.Phone;
                    claim.Email = row.Email;
                    claim.BrandId = row.BrandIdFound;
                    claim.ModelId = row.ModelIdFound;
                    claim.FrameId = row.BodyKindIdFound;
                    claim.EngineId = row.EngineIdFound;
                    claim.Vin = row.VinFound;
                    claim.ReleaseYear = row.ReleaseYearFound;
                    claim.EngineCapacity = row.EngineCapacityFound;
                    claim.Power = row.PowerKwFound;
                    claim.EquipedWeight = row.WeightFound;
                    claim.MaxWeight = row.MaxWeightFound;
                    claim.GlonassId = row.GlonassIdFound;
                    claim.GlonassModel = row.GlonassModelFound;

                    //Иначе клик по DocChecklistId из Excel отвязывал чек-лист проведённой заявки
                    if (claim.CheckListId == null)
                        claim.CheckListId = row.DocChecklistId;

                    // Colour text is matched against the allowed values from the parameter list.
                    claim.Color = ComboValueMatch.Canonical(colors, row.Color);
                    claim.DriveType = row.DriveType;
                    claim.SeatsQty = row.SeatsQty;
                    claim.VehicleDescription = row.VehicleDescription;


                    // Blank numbers become ids only on an exact single match.
                    claim.BlankNoId = await GetBlankIdAsync(row.BlankNoFound);
                    claim.BlankAddNoId = await GetBlankAddIdAsync(row.BlankAddNoFound);
                    claim.BlankAdd2NoId = await GetBlankAddIdAsync(row.BlankAdd2NoFound);

                    // The vehicle category comes from the matched frame.
                    if (claim.FrameId != null)
                    {
                        var frame = await framesCrud.GetAsync(claim.FrameId.Value, trn);
                        claim.CategoryId = frame.CategoryId;
                    }

                    // Availability to get images
                    if (claim.CheckListId != null)
                    {
                        // The first eight files of Type 18 linked to the checklist, in ascending
                        // Id order, go to Photo1Id to Photo8Id by name. With 11 such files, only
                        // the first 8 are used.
                        var filesService = new FilesCrudService();
                        var images = await filesService.GetListAsync(@"
                            EXISTS
                                 (SELECT NULL
                                  FROM files_sources fs
                                  WHERE fs.Source = 'doc_checklists' AND fs.FileId = x.Id AND fs.SourceId = @CheckListId)
                            AND x.[Type] = 18 ", claim, orderBy: " x.Id asc ");
                        // i runs from 1 to keep the property names 1-based while indexing the list
                        // from 0.
                        for (int i = 1; i <= Math.Min(images.Count, 8); i++)
                        {
                            FileModel file = images[i - 1];
                            claim.SetValue($"Photo{i}Id", file.Id);
                        }
                    }

                    // All fields assigned above are dropped for such a claim, because nothing is
                    // written for it.
                    if (claim.HeaderId != null)
                    {
                        skippedClaims.Add(claim.No > 0 ? $"№ {claim.No}" : $"#{claim.Id}");
                        continue;
                    }

                    // For example, a claim kept with checklist #10 while the row picked #12 is
                    // listed for the warning.
                    if (row.DocChecklistId is { } pickedChecklistId && claim.CheckListId != pickedChecklistId)
                        keptChecklists.Add($"№ {claim.No}: оставлен чек-лист #{claim.CheckListId}, в строке — #{pickedChecklistId}");

                    // New claims are inserted through Dommel inside the transaction; the returned
                    // key becomes the claim id.
                    if (row.DocClaimId == null)
                    {
                        claim.Id = Convert.ToInt32(await db.InsertAsync(claim, trn));
                    }
                    else
                    {
                        // Existing claims are updated inside the same transaction.
                        await claimsCrud.UpdateAsync(claim, trn);
                    }
                }

                // The messages below appear only after a successful commit.
                await trn.CommitAsync();

                // Lists the skipped claims so the user knows the file did not change them.
                if (skippedClaims.Count > 0)
                {
                    XtraMessageBox.Show(
                        "Эти заявки уже проведены и оставлены без изменений:"
                        + Environment.NewLine + string.Join(", ", skippedClaims)
                        + Environment.NewLine + Environment.NewLine
                        + "Чтобы обновить их из файла, сначала откатите проведение.",
                        "Импорт заявок", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Чек-лист выбранный в строке приходил в CheckListId только при пустом CheckListId заявки,
                // а на перепривезённой машине он уже стоит — выбор тихо терялся, машина оставалась от прошлого визита
                if (keptChecklists.Count > 0)
                {
                    XtraMessageBox.Show(
                        "У этих заявок оставлен прежний чек-лист, хотя в строке выбран другой:"
                        + Environment.NewLine + string.Join(Environment.NewLine, keptChecklists)
                        + Environment.NewLine + Environment.NewLine
                        + "Машина в документах — по чек-листу. Сменить его — в карточке заявки.",
                        "Импорт заявок", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                // Rolls back every row of the batch, then rethrows for the import handler to show.
                await trn.RollbackAsync();
                throw;
            }
        }
        finally
        {
            await db.DisposeAsync();
        }
    }

    /// <summary>
    /// The grid layout is saved to memory, rewound and read back as text for the layout service.
    /// </summary>
    private async Task SaveLayoutAsync()
    {
        using var s = new MemoryStream();
        using var sr = new StreamReader(s);
        GridVw.SaveLayoutToStream(s);
        s.Position = 0;
        var layoutStr = await sr.ReadToEndAsync();
        await _layoutService.SetAsync(layoutStr);
    }

    /// <summary>
    /// Called from OnShown, after SetupGrid has built the bands. The stored text is encoded as
    /// UTF-8 before the grid reads it.
    /// </summary>
    private async Task RestoreLayoutAsync()
    {
        var layoutStr = await _layoutService.GetAsync();

        if (!string.IsNullOrWhiteSpace(layoutStr))
        {
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(layoutStr));
            GridVw.RestoreLayoutFromStream(stream);
        }
    }

    /// <summary>
    /// After confirmation, clears sorting, grouping and filters, then applies the default layout
    /// stored in the project resources.
    /// </summary>
    private void ResetViewBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (DialogResult.OK != XtraMessageBox.Show("Вернуть настройки таблицы в первоначальный вид?"
                        , "Настройка вида таблицы", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
        {
            return;
        }

        GridVw.ClearSorting();
        GridVw.ClearGrouping();
        GridVw.ClearInHeaderSearchText();
        GridVw.ClearColumnsFilter();
        GridVw.ClearFindFilter();

        var defaultLayout = Properties.Resources.ClaimsImportFormGridDefault;

        if (!string.IsNullOrWhiteSpace(defaultLayout))
        {
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(defaultLayout));
            GridVw.RestoreLayoutFromStream(stream);
        }
    }
    /// <summary>
    /// async void: the save starts when the form begins closing, and closing does not wait for it
    /// to finish.
    /// </summary>
    private async void ClaimsImportForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        await SaveLayoutAsync();
    }


    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // components owns the designer-created components such as BarManager and the tooltip
        // controller.
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new(typeof(ClaimsImportForm));
            this.BarMng = new DevExpress.XtraBars.BarManager(this.components);
            this.Toolbar = new DevExpress.XtraBars.Bar();
            this.CloseToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.ImportToolbarBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.ClearMappingBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.ResetViewBtn = new DevExpress.XtraBars.BarLargeButtonItem();
            this.bar3 = new DevExpress.XtraBars.Bar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.TabsCtrl = new DevExpress.XtraTab.XtraTabControl();
            this.DataTab = new DevExpress.XtraTab.XtraTabPage();
            this.GridCtrl = new DevExpress.XtraGrid.GridControl();
            this.GridVw = new DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.DataLayoutCtrl = new DevExpress.XtraLayout.LayoutControl();
            this.ClaimTypeRadioGrp = new DevExpress.XtraEditors.RadioGroup();
            this.UnsetAllBtn = new DevExpress.XtraEditors.SimpleButton();
            this.SetAllBtn = new DevExpress.XtraEditors.SimpleButton();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem6 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.ExcelTab = new DevExpress.XtraTab.XtraTabPage();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.SpreadsheetCtrl = new DevExpress.XtraSpreadsheet.SpreadsheetControl();
            this.SpreedsheetTipCtrl = new DevExpress.Utils.ToolTipController(this.components);
            this.splitterControl1 = new DevExpress.XtraEditors.SplitterControl();
            this.SpreadsheetNameBar = new DevExpress.XtraSpreadsheet.SpreadsheetFormulaBar();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.ClaimLayoutCtrl = new DevExpress.XtraLayout.LayoutControl();
            this.dumpTxtEdt = new DevExpress.XtraEditors.TextEdit();
            this.TypeRadioGrp = new DevExpress.XtraEditors.RadioGroup();
            this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.MappingLayoutControlItm = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.BarMng)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TabsCtrl)).BeginInit();
            this.TabsCtrl.SuspendLayout();
            this.DataTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GridCtrl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridVw)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataLayoutCtrl)).BeginInit();
            this.DataLayoutCtrl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ClaimTypeRadioGrp.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            this.ExcelTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ClaimLayoutCtrl)).BeginInit();
            this.ClaimLayoutCtrl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dumpTxtEdt.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TypeRadioGrp.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MappingLayoutControlItm)).BeginInit();
            this.SuspendLayout();
            // 
            // BarMng
            // 
            this.BarMng.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.Toolbar,
            this.bar3});
            this.BarMng.DockControls.Add(this.barDockControlTop);
            this.BarMng.DockControls.Add(this.barDockControlBottom);
            this.BarMng.DockControls.Add(this.barDockControlLeft);
            this.BarMng.DockControls.Add(this.barDockControlRight);
            this.BarMng.Form = this;
            this.BarMng.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.CloseToolbarBtn,
            this.ImportToolbarBtn,
            this.ClearMappingBtn,
            this.ResetViewBtn});
            this.BarMng.MaxItemId = 4;
            this.BarMng.StatusBar = this.bar3;
            // 
            // Toolbar
            // 
            this.Toolbar.BarName = "Инструменты";
            this.Toolbar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Top;
            this.Toolbar.DockCol = 0;
            this.Toolbar.DockRow = 0;
            this.Toolbar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.Toolbar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.CloseToolbarBtn),
            new DevExpress.XtraBars.LinkPersistInfo(this.ImportToolbarBtn, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.ClearMappingBtn, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.ResetViewBtn, true)});
            this.Toolbar.OptionsBar.AllowQuickCustomization = false;
            this.Toolbar.OptionsBar.DisableClose = true;
            this.Toolbar.OptionsBar.DisableCustomization = true;
            this.Toolbar.OptionsBar.DrawDragBorder = false;
            this.Toolbar.OptionsBar.UseWholeRow = true;
            this.Toolbar.Text = "Инструменты";
            // 
            // CloseToolbarBtn
            // 
            this.CloseToolbarBtn.Caption = "Закрыть";
            this.CloseToolbarBtn.Id = 0;
            this.CloseToolbarBtn.Name = "CloseToolbarBtn";
            this.CloseToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.CloseToolbarBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.CloseToolbarBtn_ItemClick);
            // 
            // ImportToolbarBtn
            // 
            this.ImportToolbarBtn.Caption = "Загрузить";
            this.ImportToolbarBtn.Id = 1;
            this.ImportToolbarBtn.Name = "ImportToolbarBtn";
            this.ImportToolbarBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.ImportToolbarBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ImportToolbarBtn_ItemClick);
            // 
            // ClearMappingBtn
            // 
            this.ClearMappingBtn.Caption = "Очистить";
            this.ClearMappingBtn.Id = 2;
            this.ClearMappingBtn.Name = "ClearMappingBtn";
            this.ClearMappingBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.ClearMappingBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ClearMappingBtn_ItemClick);
            // 
            // ResetViewBtn
            // 
            this.ResetViewBtn.Caption = "Вид по умолчанию";
            this.ResetViewBtn.Id = 3;
            this.ResetViewBtn.Name = "ResetViewBtn";
            this.ResetViewBtn.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.ResetViewBtn.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ResetViewBtn_ItemClick);
            // 
            // bar3
            // 
            this.bar3.BarName = "Status bar";
            this.bar3.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.bar3.DockCol = 0;
            this.bar3.DockRow = 0;
            this.bar3.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.bar3.OptionsBar.AllowQuickCustomization = false;
            this.bar3.OptionsBar.DrawDragBorder = false;
            this.bar3.OptionsBar.UseWholeRow = true;
            this.bar3.Text = "Status bar";
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.BarMng;
            this.barDockControlTop.Size = new System.Drawing.Size(1217, 22);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 557);
            this.barDockControlBottom.Manager = this.BarMng;
            this.barDockControlBottom.Size = new System.Drawing.Size(1217, 20);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 22);
            this.barDockControlLeft.Manager = this.BarMng;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 535);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1217, 22);
            this.barDockControlRight.Manager = this.BarMng;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 535);
            // 
            // TabsCtrl
            // 
            this.TabsCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabsCtrl.Location = new System.Drawing.Point(0, 22);
            this.TabsCtrl.Name = "TabsCtrl";
            this.TabsCtrl.SelectedTabPage = this.DataTab;
            this.TabsCtrl.Size = new System.Drawing.Size(1217, 535);
            this.TabsCtrl.TabIndex = 4;
            this.TabsCtrl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.DataTab,
            this.ExcelTab});
            // 
            // DataTab
            // 
            this.DataTab.Controls.Add(this.GridCtrl);
            this.DataTab.Controls.Add(this.panelControl2);
            this.DataTab.Name = "DataTab";
            this.DataTab.Size = new System.Drawing.Size(1215, 510);
            this.DataTab.Text = "Полученные данные";
            // 
            // GridCtrl
            // 
            this.GridCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridCtrl.Location = new System.Drawing.Point(0, 88);
            this.GridCtrl.MainView = this.GridVw;
            this.GridCtrl.MenuManager = this.BarMng;
            this.GridCtrl.Name = "GridCtrl";
            this.GridCtrl.Size = new System.Drawing.Size(1215, 422);
            this.GridCtrl.TabIndex = 1;
            this.GridCtrl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.GridVw});
            // 
            // GridVw
            // 
            this.GridVw.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.GridVw.GridControl = this.GridCtrl;
            this.GridVw.HorzScrollVisibility = DevExpress.XtraGrid.Views.Base.ScrollVisibility.Always;
            this.GridVw.Name = "GridVw";
            this.GridVw.OptionsSelection.EnableAppearanceFocusedCell = false;
            // 
            // panelControl2
            // 
            this.panelControl2.Controls.Add(this.DataLayoutCtrl);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl2.Location = new System.Drawing.Point(0, 0);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(1215, 88);
            this.panelControl2.TabIndex = 2;
            // 
            // DataLayoutCtrl
            // 
            this.DataLayoutCtrl.Controls.Add(this.ClaimTypeRadioGrp);
            this.DataLayoutCtrl.Controls.Add(this.UnsetAllBtn);
            this.DataLayoutCtrl.Controls.Add(this.SetAllBtn);
            this.DataLayoutCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataLayoutCtrl.Location = new System.Drawing.Point(2, 2);
            this.DataLayoutCtrl.Name = "DataLayoutCtrl";
            this.DataLayoutCtrl.Root = this.layoutControlGroup1;
            this.DataLayoutCtrl.Size = new System.Drawing.Size(1211, 84);
            this.DataLayoutCtrl.TabIndex = 2;
            this.DataLayoutCtrl.Text = "DataLayoutCtrl";
            // 
            // ClaimTypeRadioGrp
            // 
            this.ClaimTypeRadioGrp.Location = new System.Drawing.Point(462, 7);
            this.ClaimTypeRadioGrp.MenuManager = this.BarMng;
            this.ClaimTypeRadioGrp.Name = "ClaimTypeRadioGrp";
            this.ClaimTypeRadioGrp.Size = new System.Drawing.Size(729, 32);
            this.ClaimTypeRadioGrp.StyleController = this.DataLayoutCtrl;
            this.ClaimTypeRadioGrp.TabIndex = 0;
            // 
            // UnsetAllBtn
            // 
            this.UnsetAllBtn.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("UnsetAllBtn.ImageOptions.Image")));
            this.UnsetAllBtn.Location = new System.Drawing.Point(153, 43);
            this.UnsetAllBtn.Name = "UnsetAllBtn";
            this.UnsetAllBtn.Size = new System.Drawing.Size(134, 22);
            this.UnsetAllBtn.StyleController = this.DataLayoutCtrl;
            this.UnsetAllBtn.TabIndex = 3;
            this.UnsetAllBtn.Text = "Снять все";
            this.UnsetAllBtn.Click += new System.EventHandler(this.UnsetAllBtn_Click);
            // 
            // SetAllBtn
            // 
            this.SetAllBtn.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("SetAllBtn.ImageOptions.Image")));
            this.SetAllBtn.Location = new System.Drawing.Point(7, 43);
            this.SetAllBtn.Name = "SetAllBtn";
            this.SetAllBtn.Size = new System.Drawing.Size(128, 22);
            this.SetAllBtn.StyleController = this.DataLayoutCtrl;
            this.SetAllBtn.TabIndex = 2;
            this.SetAllBtn.Text = "Выделить все";
            this.SetAllBtn.Click += new System.EventHandler(this.SetAllBtn_Click);
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem3,
            this.emptySpaceItem3,
            this.layoutControlItem4,
            this.layoutControlItem5,
            this.emptySpaceItem4,
            this.emptySpaceItem6,
            this.emptySpaceItem7,
            this.emptySpaceItem2});
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 5, 5);
            this.layoutControlGroup1.Size = new System.Drawing.Size(1211, 84);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.ClaimTypeRadioGrp;
            this.layoutControlItem3.Location = new System.Drawing.Point(387, 0);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(801, 36);
            this.layoutControlItem3.Text = "Тип заявки";
            this.layoutControlItem3.TextSize = new System.Drawing.Size(56, 13);
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            this.emptySpaceItem3.Location = new System.Drawing.Point(132, 36);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(14, 26);
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.SetAllBtn;
            this.layoutControlItem4.Location = new System.Drawing.Point(0, 36);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(132, 26);
            this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem4.TextVisible = false;
            // 
            // layoutControlItem5
            // 
            this.layoutControlItem5.Control = this.UnsetAllBtn;
            this.layoutControlItem5.Location = new System.Drawing.Point(146, 36);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new System.Drawing.Size(138, 26);
            this.layoutControlItem5.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem5.TextVisible = false;
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            this.emptySpaceItem4.Location = new System.Drawing.Point(284, 36);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(917, 26);
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem6
            // 
            this.emptySpaceItem6.AllowHotTrack = false;
            this.emptySpaceItem6.Location = new System.Drawing.Point(0, 0);
            this.emptySpaceItem6.Name = "emptySpaceItem6";
            this.emptySpaceItem6.Size = new System.Drawing.Size(387, 36);
            this.emptySpaceItem6.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            this.emptySpaceItem7.Location = new System.Drawing.Point(1188, 0);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(13, 36);
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.Location = new System.Drawing.Point(0, 62);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(1201, 12);
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // ExcelTab
            // 
            this.ExcelTab.Controls.Add(this.panelControl3);
            this.ExcelTab.Controls.Add(this.panelControl1);
            this.ExcelTab.Name = "ExcelTab";
            this.ExcelTab.Size = new System.Drawing.Size(1215, 510);
            this.ExcelTab.Text = "Заявка";
            // 
            // panelControl3
            // 
            this.panelControl3.Controls.Add(this.SpreadsheetCtrl);
            this.panelControl3.Controls.Add(this.splitterControl1);
            this.panelControl3.Controls.Add(this.SpreadsheetNameBar);
            this.panelControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl3.Location = new System.Drawing.Point(0, 64);
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Size = new System.Drawing.Size(1215, 446);
            this.panelControl3.TabIndex = 3;
            // 
            // SpreadsheetCtrl
            // 
            this.SpreadsheetCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SpreadsheetCtrl.Location = new System.Drawing.Point(2, 36);
            this.SpreadsheetCtrl.MenuManager = this.BarMng;
            this.SpreadsheetCtrl.Name = "SpreadsheetCtrl";
            this.SpreadsheetCtrl.Size = new System.Drawing.Size(1211, 408);
            this.SpreadsheetCtrl.TabIndex = 1;
            this.SpreadsheetCtrl.Text = "spreadsheetControl1";
            this.SpreadsheetCtrl.ToolTipController = this.SpreedsheetTipCtrl;
            // 
            // SpreedsheetTipCtrl
            // 
            this.SpreedsheetTipCtrl.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.SpreedsheetTipCtrl_GetActiveObjectInfo);
            // 
            // splitterControl1
            // 
            this.splitterControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitterControl1.Location = new System.Drawing.Point(2, 26);
            this.splitterControl1.MinSize = 20;
            this.splitterControl1.Name = "splitterControl1";
            this.splitterControl1.Size = new System.Drawing.Size(1211, 10);
            this.splitterControl1.TabIndex = 2;
            this.splitterControl1.TabStop = false;
            // 
            // SpreadsheetNameBar
            // 
            this.SpreadsheetNameBar.AccessibleName = "Formula bar";
            this.SpreadsheetNameBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.SpreadsheetNameBar.Location = new System.Drawing.Point(2, 2);
            this.SpreadsheetNameBar.MinimumSize = new System.Drawing.Size(0, 24);
            this.SpreadsheetNameBar.Name = "SpreadsheetNameBar";
            this.SpreadsheetNameBar.ShowButtons = false;
            this.SpreadsheetNameBar.ShowEditor = false;
            this.SpreadsheetNameBar.Size = new System.Drawing.Size(1211, 24);
            this.SpreadsheetNameBar.SpreadsheetControl = this.SpreadsheetCtrl;
            this.SpreadsheetNameBar.TabIndex = 3;
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.ClaimLayoutCtrl);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(1215, 64);
            this.panelControl1.TabIndex = 0;
            // 
            // ClaimLayoutCtrl
            // 
            this.ClaimLayoutCtrl.Controls.Add(this.dumpTxtEdt);
            this.ClaimLayoutCtrl.Controls.Add(this.TypeRadioGrp);
            this.ClaimLayoutCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ClaimLayoutCtrl.Location = new System.Drawing.Point(2, 2);
            this.ClaimLayoutCtrl.Name = "ClaimLayoutCtrl";
            this.ClaimLayoutCtrl.Root = this.Root;
            this.ClaimLayoutCtrl.Size = new System.Drawing.Size(1211, 60);
            this.ClaimLayoutCtrl.TabIndex = 0;
            this.ClaimLayoutCtrl.Text = "layoutControl1";
            // 
            // dumpTxtEdt
            // 
            this.dumpTxtEdt.Location = new System.Drawing.Point(459, 20);
            this.dumpTxtEdt.MenuManager = this.BarMng;
            this.dumpTxtEdt.Name = "dumpTxtEdt";
            this.dumpTxtEdt.Size = new System.Drawing.Size(740, 20);
            this.dumpTxtEdt.StyleController = this.ClaimLayoutCtrl;
            this.dumpTxtEdt.TabIndex = 4;
            // 
            // TypeRadioGrp
            // 
            this.TypeRadioGrp.Location = new System.Drawing.Point(96, 12);
            this.TypeRadioGrp.MenuManager = this.BarMng;
            this.TypeRadioGrp.Name = "TypeRadioGrp";
            this.TypeRadioGrp.Size = new System.Drawing.Size(262, 36);
            this.TypeRadioGrp.StyleController = this.ClaimLayoutCtrl;
            this.TypeRadioGrp.TabIndex = 0;
            // 
            // Root
            // 
            this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.Root.GroupBordersVisible = false;
            this.Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1,
            this.emptySpaceItem1,
            this.MappingLayoutControlItm});
            this.Root.Name = "Root";
            this.Root.Size = new System.Drawing.Size(1211, 60);
            this.Root.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.TypeRadioGrp;
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(350, 40);
            this.layoutControlItem1.Text = "Тип";
            this.layoutControlItem1.TextSize = new System.Drawing.Size(72, 13);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(350, 0);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(13, 40);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // MappingLayoutControlItm
            // 
            this.MappingLayoutControlItm.ContentVertAlignment = DevExpress.Utils.VertAlignment.Center;
            this.MappingLayoutControlItm.Control = this.dumpTxtEdt;
            this.MappingLayoutControlItm.Location = new System.Drawing.Point(363, 0);
            this.MappingLayoutControlItm.Name = "MappingLayoutControlItm";
            this.MappingLayoutControlItm.Size = new System.Drawing.Size(828, 40);
            this.MappingLayoutControlItm.Text = "Соответствие";
            this.MappingLayoutControlItm.TextSize = new System.Drawing.Size(72, 13);
            // 
            // ClaimsImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1217, 577);
            this.Controls.Add(this.TabsCtrl);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("ClaimsImportForm.IconOptions.Icon")));
            this.Name = "ClaimsImportForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Загрузка заявок";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ClaimsImportForm_FormClosing);
            this.Load += new System.EventHandler(this.FormOnLoad);
            this.Shown += new System.EventHandler(this.OnShown);
            ((System.ComponentModel.ISupportInitialize)(this.BarMng)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TabsCtrl)).EndInit();
            this.TabsCtrl.ResumeLayout(false);
            this.DataTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GridCtrl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GridVw)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataLayoutCtrl)).EndInit();
            this.DataLayoutCtrl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ClaimTypeRadioGrp.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            this.ExcelTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ClaimLayoutCtrl)).EndInit();
            this.ClaimLayoutCtrl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dumpTxtEdt.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TypeRadioGrp.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MappingLayoutControlItm)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }


    #endregion
}
