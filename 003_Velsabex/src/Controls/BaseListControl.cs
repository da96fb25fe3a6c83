/*
 * Shows records of type T in a DevExpress grid, bound through a BindingSource over a BindingList
 * and loaded from the CRUD service in Options, using the stored conditions and the configured
 * sort. The toolbar buttons, the keys F5, F9, Delete, Insert and Enter, double-click and the
 * context menu all lead to the create, copy, edit, view and delete paths. Each of these opens a
 * record form either as a modal dialog, after which the list is reloaded or patched, or as a
 * main-form tab whose RecordSaved and RecordDeleted handlers update the list later. Optional
 * buttons, checkbox selection, a sum footer, a compact panel and row colours are applied from
 * Options when the control loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Forms;
using Velsabex.Forms.Utils;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using DevExpress.Data;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace Velsabex.Controls
{
  /// <summary>
  /// T must derive from BaseModel: its Id property is the key for the grid lookups by the "Id"
  /// field and for every service call.
  /// </summary>
  public class BaseListControl<T> : XtraUserControl
    where T : BaseModel
  {
    /// <summary>
    /// Lbl.Text is read from Options only in the constructors, so assigning a new Options object
    /// later does not update the title label.
    /// </summary>
    public BaseListFormOptions<T> Options;

    /// <summary>
    /// Raised from the grid's FocusedRowChanged with whatever GetFocusedRowData returns for the
    /// newly focused row.
    /// </summary>
    public event FocusedRecordChanged OnFocusedRecordChanged;

    /// <summary>
    /// The BindingSource wraps this list and is the grid's data source, so both reach the same
    /// rows: full loads and clears change BindingList directly, while single-row add, replace and
    /// remove go through BindingSource.
    /// </summary>
    protected BindingList<T> BindingList = new BindingList<T>();
    protected BindingSource BindingSource = new BindingSource();

    /// <summary>
    /// These stay null unless ConfigureOptionalUi creates them, which is why every use checks for
    /// null first.
    /// </summary>
    protected SimpleButton DeleteBtn;
    protected SimpleButton ClearBtn;

    private IContainer components;
    private PanelControl panelControl1;
    private SimpleButton CreateCopyBtn;
    private SimpleButton CreateBtn;
    private GridControl GridCtrl;
    private GridView GridVw;
    public LabelControl Lbl;

    public BaseListControl()
    {
      // InitSource and InitImages touch the grid and buttons, so they must run after
      // InitializeComponent has created them.
      InitializeComponent();

      InitSource();
      InitImages();

      Options = new BaseListFormOptions<T>
      {
        CrudService = UiExts.GetCrudService<T>()
      };
      Lbl.Text = Options.Title;
    }

    public BaseListControl(BaseListFormOptions<T> options)
    {
      InitializeComponent();

      InitSource();
      InitImages();

      // With null options the defaults have no CrudService, so loading, creating and copying
      // return at once until one is set.
      Options = options ?? new BaseListFormOptions<T>();
      Lbl.Text = Options.Title;
    }

    protected virtual void SetColumns()
    {
      // Columns are generated from T's properties first; names in HiddenColumns that match no
      // column are skipped. This runs on Load, so HiddenColumns set after construction still
      // apply.
      GridVw.SetGridColumns(typeof(T), false);

      if (Options?.HiddenColumns == null || Options.HiddenColumns.Count == 0) return;

      foreach (var fieldName in Options.HiddenColumns)
      {
        var col = GridVw.Columns.ColumnByFieldName(fieldName);
        if (col != null) col.Visible = false;
      }
    }

    protected void InitImages() => CreateCopyBtn.Image = ImageResourceCache.Default.GetImage("office2013/edit/copy_16x16.png");

    protected void InitSource()
    {
      // Data is bound before the view is styled; rows are striped white and AliceBlue unless
      // UseRowColors later takes over the striping.
      BindingSource.DataSource = BindingList;
      GridCtrl.DataSource = BindingSource;

      GridVw.FocusedRowChanged += GridVwOnFocusedRowChanged;
      GridVw.Appearance.OddRow.BackColor = Color.White;
      GridVw.OptionsView.EnableAppearanceOddRow = true;
      GridVw.Appearance.EvenRow.BackColor = Color.AliceBlue;
      GridVw.OptionsView.EnableAppearanceEvenRow = true;
    }

    private void GridVwOnFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
    {
      var focusedRow = GridVw.GetFocusedRowData<T>();
      OnFocusedRecordChanged?.Invoke(focusedRow);
    }

    /// <summary>
    /// Filter text and its parameters, passed unchanged to GetListAsync on every load.
    /// SetConditions only stores them, so the caller must call LoadDataAsync for them to take
    /// effect.
    /// </summary>
    private string _conditions;
    private object _parameters;
    public void SetConditions(string conditions, object parameters)
    {
      _conditions = conditions;
      _parameters = parameters;
    }

    /// <summary>
    /// Загрузка записей в список
    /// </summary>
    /// <param name="recordIdToMove">ИД записи которую выделить в гриде</param>
    public async Task LoadDataAsync(int? recordIdToMove = null, IDbTransaction transaction = null)
    {
      // Without a service nothing is loaded and the loading panel is not shown.
      if (Options?.CrudService == null) return;

      GridVw.ShowLoadingPanel();
      try
      {
        // Builds the sort string from Options.Sort: ("Name", Ascending) and ("Date", Descending)
        // give "Name asc,Date desc". Entries with None, or with names that are not properties of
        // T, are dropped. If none remain, null is passed and the service chooses the order.
        var sorting = new List<string>();
        if (Options.Sort != null)
        {
          foreach (var (col, sortOrder) in Options.Sort)
            if (sortOrder != ColumnSortOrder.None && typeof(T).IsPropertyExists(col))
              sorting.Add(col + " " + (sortOrder == ColumnSortOrder.Ascending ? "asc" : "desc"));
        }

        var records = await Options.CrudService.GetListAsync(_conditions, _parameters, transaction,
          sorting.Count > 0 ? string.Join(",", sorting) : null);

        // Clearing and refilling replaces every row and loses the focused row, which is why focus
        // is set again below.
        BindingList.Clear();
        BindingList.AddRange(records);


        if (recordIdToMove != null)
        {
          // LocateByValue returns int.MinValue when no row has that Id, for example when the
          // record was deleted meanwhile; in that case the first row is focused instead.
          var focusedHandle = GridVw.LocateByValue("Id", recordIdToMove);
          if (focusedHandle != int.MinValue)
            GridVw.FocusedRowHandle = focusedHandle;
          else
            GridVw.MoveFirst();
        }
        else
          GridVw.MoveFirst();

        // BestFitColumns has room to widen columns because ConfigureOptionalUi turns off
        // ColumnAutoWidth when this option is set.
        if (Options.AutoFitColumns) GridVw.BestFitColumns();
      }
      catch (Exception ex)
      {
        // Errors are logged and shown but not rethrown, so callers awaiting this method carry on
        // as if it succeeded.
        Program.Log.Error(ex);
        XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        GridVw.HideLoadingPanel();
      }
    }

    protected T GetRecordById(int recordId)
    {
      // Returns null when no row in the grid has this Id.
      var focusedHandle = GridVw.LocateByValue("Id", recordId);
      if (focusedHandle == int.MinValue) return default;

      return GridVw.GetRow(focusedHandle) as T;
    }

    /// <summary>
    /// Patches a single row after a create instead of reloading the whole list. The record is
    /// fetched fresh by Id, and a null result leaves the list untouched.
    /// </summary>
    protected virtual async Task ItemAddedAsync(int recordId)
    {
      var newRecord = await Options.CrudService.GetAsync(recordId);
      if (newRecord == null)
        return;

      // The new row is added through the BindingSource, so the grid sees it at once; the grid's
      // sort decides where it shows, and it is looked up again to focus it. A record already in
      // the list (its card saved again) takes the place of its row, with its new version.
      var record = GetRecordById(recordId);
      if (record != null)
        BindingSource[BindingSource.IndexOf(record)] = newRecord;
      else
        BindingSource.Add(newRecord);

      var handle = GridVw.LocateByValue("Id", recordId);
      if (handle != int.MinValue)
        GridVw.FocusedRowHandle = handle;
    }

    /// <summary>
    /// Опциональный цвет строки для наследников. Если вернул null - цвет определяется OddRow/EvenRow.
    /// </summary>
    protected virtual Color? RowBackColor(T row) => null;

    /// <summary>
    /// Подключить динамическую окраску строк через RowStyle. Вызывать в наследнике после InitializeComponent.
    /// </summary>
    protected void UseRowColors()
    {
      // The built-in odd/even appearances would override the RowStyle colour, so they are switched
      // off and GridVwOnRowStyle draws the stripes itself. Each call subscribes the handler once
      // more.
      GridVw.OptionsView.EnableAppearanceOddRow = false;
      GridVw.OptionsView.EnableAppearanceEvenRow = false;
      GridVw.RowStyle += GridVwOnRowStyle;
    }

    private void GridVwOnRowStyle(object sender, RowStyleEventArgs e)
    {
      // Negative handles are not data rows (group rows and the like), so they keep their default
      // look.
      if (e.RowHandle < 0) return;
      var row = GridVw.GetRow(e.RowHandle) as T;
      var color = row == null ? null : RowBackColor(row);
      // When RowBackColor returns null, stripes follow the visible index: indexes 0, 2 and 4 get
      // the EvenRow colour and 1 and 3 the OddRow colour, so the pattern stays regular after
      // sorting.
      e.Appearance.BackColor = color ?? (GridVw.GetVisibleIndex(e.RowHandle) % 2 == 0
        ? GridVw.Appearance.EvenRow.BackColor
        : GridVw.Appearance.OddRow.BackColor);
      e.Appearance.Options.UseBackColor = true;
    }

    /// <summary>
    /// Перерисовать строки (нужно вручную дёрнуть после смены состояния, влияющего на цвет).
    /// </summary>
    protected void RepaintRows() => GridVw.LayoutChanged();

    /// <summary>
    /// Применить сортировку колонки.
    /// </summary>
    protected void SortColumn(string fieldName, ColumnSortOrder order)
    {
      // Unknown field names are ignored. This changes only the grid's own order, not Options.Sort,
      // so the next query's sort string is unchanged.
      var col = GridVw.Columns.ColumnByFieldName(fieldName);
      if (col != null) col.SortOrder = order;
    }

    private async void CreateBtn_Click(object sender, EventArgs e)
    {
      if (Options?.CrudService == null) return;

      var board = Options.EditForm;
      var recordForm = board.GetRecordForm<T>(Options.CrudService, new BaseRecordFormOptions
      {
        Editable = Options.Editable,
        DefaultValues = Options.RecordDefaultValues
      });

      // After the dialog closes, a null Record reloads the whole list, a positive Id patches that
      // one row, and an Id of zero or less leaves the list as it is.
      if (Options.ShowRecordFormAsDialog)
      {
        recordForm?.ShowDialog(this);

        if (recordForm?.Record == null)
          await LoadDataAsync(); // перезагрузить весь список
        else if (recordForm.Record.Id > 0)
          await ItemAddedAsync(recordForm.Record.Id); // вставить строку в нужное место
      }
      else
      {
        // The key includes a fresh Guid and so differs on every call; edit, copy and view build
        // their key from the record Id instead.
        Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{Guid.NewGuid()}");
        // These handlers update the list after saves and deletes made later in the tab. A deleted
        // record that is not in the grid triggers a full reload; otherwise its row is removed
        // locally.
        recordForm.RecordSaved += async (a, args) => await ItemAddedAsync(args.RecordId);
        recordForm.RecordDeleted += async (a, args) =>
        {
          var record = GetRecordById(args.RecordId);
          if (record == null)
            await LoadDataAsync();
          else
            BindingSource.Remove(record);
        };
      }
    }

    /// <summary>
    /// rowData comes from the context menu; the toolbar and F9 pass nothing, so the focused row is
    /// used. The service builds the copy from the source Id, and InitialRecord passes that Id on to
    /// the form.
    /// </summary>
    protected async void CreateCopy(T rowData = null)
    {
      if (Options?.CrudService == null) return;

      var record = rowData ?? GridVw.GetFocusedRowData<T>();
      if (record == null) return;

      try
      {
        var copyRecord = await Options.CrudService.GetCopyAsync(record.Id);

        var recordForm = Options.EditForm.GetRecordForm<T>(Options.CrudService, copyRecord,
          new BaseRecordFormOptions
          {
            Editable = Options.Editable,
            InitialRecord = record.Id
          });

        if (Options.ShowRecordFormAsDialog)
        {
          recordForm?.ShowDialog(this);

          // Unlike create, a saved copy reloads the whole list and then moves focus to the new
          // record by its Id.
          if (recordForm?.Record == null)
            await LoadDataAsync(); // перезагрузить весь список
          else if (recordForm.Record.Id > 0)
            await LoadDataAsync(recordForm.Record.Id); // перезагрузить весь список + переместиться на запись

          // Repaints the focused row after the reload.
          GridVw.RefreshRow(GridVw.FocusedRowHandle);
        }
        else
        {

          Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{record.Id}");
          recordForm.RecordSaved += async (a, args) => await LoadDataAsync(args.RecordId);
          recordForm.RecordDeleted += async (a, args) =>
          {
            var record = GetRecordById(args.RecordId);
            if (record == null)
              await LoadDataAsync();
            else
              BindingSource.Remove(record);
          };
        }
      }
      catch (Exception ex)
      {
        Program.Log.Error(ex);
        XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void CreateCopyBtn_Click(object sender, EventArgs e) => CreateCopy();

    private void BaseListControl_Load(object sender, EventArgs e)
    {
      // Options are applied at Load rather than in the constructor, so changes the host makes
      // between construction and display still take effect.
      SetColumns();
      ConfigureOptionalUi();
      // On a card shown as a dialog a tab would open behind it, out of reach, so records open as
      // dialogs over it.
      if (FindForm() is { Modal: true }) Options.ShowRecordFormAsDialog = true;
    }

    /// <summary>
    /// Применяет опции Options к опциональным элементам UI.
    /// </summary>
    protected virtual void ConfigureOptionalUi()
    {
      if (Options == null) return;

      if (Options.CheckBoxMultiSelect)
      {
        GridVw.OptionsSelection.MultiSelect = true;
        GridVw.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
        GridVw.OptionsSelection.EnableAppearanceFocusedCell = false;
      }

      if (Options.AutoFitColumns)
        GridVw.OptionsView.ColumnAutoWidth = false;

      // The null check keeps repeated calls from adding a second button. The copy button spans x
      // 127 to 162, so Delete starts at 168 (106 wide, ending at 274) and Clear at 280, each with
      // a 6-pixel gap.
      if (Options.ShowDeleteButton && DeleteBtn == null)
      {
        DeleteBtn = new SimpleButton
        {
          Text = "Удалить",
          Location = new Point(168, 25),
          Size = new Size(106, 23),
          TabIndex = 2
        };
        DeleteBtn.ImageOptions.ImageToTextAlignment = ImageAlignToText.LeftCenter;
        DeleteBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/actions/deletelist_16x16.png");
        // Called with no row, DeleteAsync acts on the grid's selection.
        DeleteBtn.Click += (_, _) => DeleteAsync();
        panelControl1.Controls.Add(DeleteBtn);
      }

      if (Options.ShowClearButton && ClearBtn == null)
      {
        ClearBtn = new SimpleButton
        {
          Text = "Очистить",
          Location = new Point(280, 25),
          Size = new Size(106, 23),
          TabIndex = 3
        };
        ClearBtn.ImageOptions.ImageToTextAlignment = ImageAlignToText.LeftCenter;
        ClearBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/edit/clear_16x16.png");
        ClearBtn.Click += (_, _) => ClearAllAsync();
        panelControl1.Controls.Add(ClearBtn);
      }

      // The footer is shown even if no column matches SumColumn. A matching column has its
      // summaries replaced by a single sum.
      if (!string.IsNullOrWhiteSpace(Options.SumColumn))
      {
        GridVw.OptionsView.ShowFooter = true;
        var col = GridVw.Columns.ColumnByFieldName(Options.SumColumn);
        if (col != null)
        {
          col.Summary.Clear();
          col.Summary.Add(SummaryItemType.Sum, Options.SumColumn, "Итого: {0}");
        }
      }

      if (Options.CompactPanel)
      {
        Lbl.Visible = false;
        // Centres the buttons vertically once the label is hidden: with a panel height of 58 and a
        // button height of 23, (58 - 23) / 2 = 17 in integer division, so the buttons move up from
        // 25 to 17. Results below 4 are raised to 4.
        var topPad = Math.Max(4, (panelControl1.Height - CreateBtn.Height) / 2);
        CreateBtn.Top = topPad;
        CreateCopyBtn.Top = topPad;
        if (DeleteBtn != null) DeleteBtn.Top = topPad;
        if (ClearBtn != null) ClearBtn.Top = topPad;
      }

      // Runs last so that buttons created above also get the current visibility.
      ApplyControlsEditable();
    }

    protected async void ClearAllAsync()
    {
      if (Options?.CrudService == null) return;

      // A snapshot, so the loop does not walk the bound list. Records are deleted one by one by
      // Id, and BindingList is cleared only after all deletes succeed; a SqlException stops the
      // loop and leaves the rows in the grid.
      var records = BindingList.ToList();
      if (records.Count == 0) return;

      if (XtraMessageBox.Show("Удалить все записи?", "Очистка",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;

      GridVw.ShowLoadingPanel();
      GridCtrl.Enabled = false;
      try
      {
        foreach (var r in records)
          await Options.CrudService.DeleteAsync(r.Id);
        
        BindingList.Clear();
      }
      catch (SqlException ex)
      {
        Program.Log.Error(ex);
        XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        GridCtrl.Enabled = true;
        GridVw.HideLoadingPanel();
      }
    }

    /// <summary>
    /// Переключить режим редактирования списка без необходимости указывать Options.Editable.
    /// </summary>
    public void SetControlsEditable(bool editable)
    {
      // This flag only hides buttons: the keys and the context menu still check Options.Editable.
      _controlsEditable = editable;
      ApplyControlsEditable();
    }

    private bool _controlsEditable = true;
    private void ApplyControlsEditable()
    {
      CreateBtn.Visible = _controlsEditable;
      // The copy button is shown only when editing is on and AllowCopy is true, or when Options is
      // null.
      CreateCopyBtn.Visible = _controlsEditable && (Options?.AllowCopy ?? true);
      if (DeleteBtn != null) DeleteBtn.Visible = _controlsEditable;
      if (ClearBtn != null) ClearBtn.Visible = _controlsEditable;
    }

    private async void ReloadDataAsync()
    {
      // F5 reloads the list and keeps focus on the same record by its Id.
      var sel = GridVw.GetFocusedRowDataId<T>();
      await LoadDataAsync(sel);
    }

    protected virtual async void EditClickAsync(T rowData = null)
    {
      var record = rowData ?? GridVw.GetFocusedRowData<T>();
      if (record == null) return;

      var recordForm = Options.EditForm.GetRecordForm<T>(Options.CrudService, record, new BaseRecordFormOptions
      {
        Editable = Options.Editable
      });

      if (Options.ShowRecordFormAsDialog)
      {
        recordForm?.ShowDialog(this);

        if (recordForm?.Record == null)
          await LoadDataAsync(); // перезагрузить весь список
        else if (recordForm.Record.Id > 0)
          await LoadDataAsync(recordForm.Record.Id); // перезагрузить весь список + переместиться на запись

        GridVw.RefreshRow(GridVw.FocusedRowHandle);
      }
      else
      {

        Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{record.Id}");
        recordForm.RecordSaved += async (a, args) => await LoadDataAsync(args.RecordId);
        recordForm.RecordDeleted += async (a, args) =>
        {
          var record = GetRecordById(args.RecordId);
          if (record == null)
            await LoadDataAsync();
          else
            BindingSource.Remove(record);
        };
      }

    }

    protected async void ViewClickAsync()
    {
      var record = GridVw.GetFocusedRowData<T>();
      if (record == null) return;

      var recordFormOptions = new BaseRecordFormOptions
      {
        Editable = Options.Editable
      };

      var recordForm = Options.ViewForm == null
        ? Options.EditForm.GetRecordForm<T>(Options.CrudService, record, recordFormOptions)
        : Options.ViewForm.GetRecordForm<T>(Options.CrudService, record, recordFormOptions);

      // Forced to false after the form is built, so the form opens read-only whatever
      // Options.Editable says. When ViewForm is null, EditForm builds the form.
      recordForm.Options.Editable = false;

      if (Options.ShowRecordFormAsDialog)
      {
        recordForm.ShowDialog(this);
        if (recordForm.Record == null)
          await LoadDataAsync(); // перезагрузить весь список
        else if (recordForm.Record.Id > 0)
          await LoadDataAsync(recordForm.Record.Id); // перезагрузить весь список + переместиться на запись

        GridVw.RefreshRow(GridVw.FocusedRowHandle);
      }
      else
      {

        Program.MainForm.OpenForm(recordForm, $"{recordForm.GetType().Name}_{typeof(T).Name}_{record.Id}");
        recordForm.RecordSaved += async (a, args) => await LoadDataAsync(args.RecordId);
        recordForm.RecordDeleted += async (a, args) =>
        {
          var record = GetRecordById(args.RecordId);
          if (record == null)
            await LoadDataAsync();
          else
            BindingSource.Remove(record);
        };
      }
    }

    protected virtual void KeyEnterAction()
    {
      // Enter and double-click both end here: a read-only list opens the view form, an editable
      // one opens the edit form.
      if (!Options.Editable)
        ViewClickAsync();
      else
        EditClickAsync();
    }

    protected async void DeleteAsync(T rowData = null)
    {
      try
      {
        // The selected rows plus the context-menu row; Distinct drops that row when it is also
        // selected.
        var recordsForDelete = GridVw.GetSelectedFocusedRowsData<T>();
        if (rowData != null) recordsForDelete.Add(rowData);

        if (recordsForDelete == null || recordsForDelete.Count == 0) return;
        recordsForDelete = recordsForDelete.Distinct().ToList();

        var msg = "Удалить выделенные записи?";
        // The singular prompt is used only when exactly one record is chosen.
        if (recordsForDelete.Count == 1)
          msg = "Удалить запись?";

        if (XtraMessageBox.Show(msg, "Удаление", MessageBoxButtons.YesNo,
              MessageBoxIcon.Question) != DialogResult.Yes)
          return;

        // The grid and the create buttons stay disabled while records are being deleted; the
        // finally block re-enables them.
        GridVw.ShowLoadingPanel();
        GridCtrl.Enabled = false;
        CreateBtn.Enabled = false;
        CreateCopyBtn.Enabled = false;
        try
        {
          foreach (var record in recordsForDelete)
          {
            try
            {
              await Options.CrudService.DeleteAsync(record.Id);
              // Each row leaves the grid right after its own delete succeeds, so if a later record
              // fails, the rows already deleted stay gone.
              BindingSource.Remove(record);
            }
            catch (SqlException ex)
            {
              Program.Log.Error(ex);
              // 547 is SQL Server's constraint-conflict error, which is treated here as other
              // records referring to this one; any other SqlException goes to the catch below and
              // ends the loop. On Cancel the loop moves on to the next record; on OK the links
              // list is shown and the loop stops.
              if (ex.Number != 547) throw;
              if (XtraMessageBox.Show($"Существуют записи ссылающиеся на запись #{record.Id}. Открыть список связей?",
                    "Связанные записи", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
              {
                var form = new RecordsLinksListForm(typeof(T), record.Id);
                form.ShowDialog(this);
                break;
              }
            }
          }
        }
        catch (SqlException ex)
        {
          Program.Log.Error(ex);
          XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          CreateBtn.Enabled = true;
          CreateCopyBtn.Enabled = true;
          GridCtrl.Enabled = true;
          GridVw.HideLoadingPanel();
        }
      }
      catch (Exception ex)
      {
        // Catches errors outside the per-record loop, including errors from gathering the
        // selection.
        Program.Log.Error(ex);
        XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void GridVw_KeyDown(object sender, KeyEventArgs e)
    {
      // F5 always reloads. F9 and Insert also require the button to be visible, so
      // SetControlsEditable(false) blocks them; Delete checks only Options.Editable.
      switch (e.KeyCode)
      {
        case Keys.F5:
          ReloadDataAsync();
          return;
        case Keys.F9:
          if (Options.Editable && Options.AllowCopy && CreateCopyBtn.Visible)
            CreateCopyBtn_Click(this, null);
          return;
        case Keys.Delete:
          if (Options.Editable)
            DeleteAsync();
          return;
        case Keys.Insert:
          if (Options.Editable && CreateBtn.Visible)
            CreateBtn_Click(this, null);
          return;

        case Keys.Enter:
          KeyEnterAction();
          return;
      }
    }

    /// <summary>
    /// Возвращает первую запись в списке
    /// </summary>
    public T GetFirstRowData() => BindingList.Any() == false ? null : GridVw.GetRow(0) as T;

    private void GridVw_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
    {
      if (!Options.Editable) return;
      // The menu appears only for row and column-header clicks on an editable list. Any items
      // DevExpress placed in it are cleared and replaced.
      if (e.MenuType != GridMenuType.Column && e.MenuType != GridMenuType.Row) return;

      var view = (GridView)sender;
      var info = view.CalcHitInfo(e.Point);
      T rowData = null;
      if (info.InRow || info.InRowCell)
      {
        var rowHandle = info.RowHandle;
        rowData = view.GetRow(rowHandle) as T;
      }

      // A row menu can arrive with no menu object, so one is created here.
      e.Menu ??= new GridViewMenu(view);
      e.Menu.Items.Clear();

      // --- CRUD ---
      var newItem = new DXMenuItem("Создать");
      newItem.Image = ImageResourceCache.Default.GetImage("images/actions/additem_16x16.png");
      newItem.Click += (_, _) => CreateBtn_Click(this, null);
      e.Menu.Items.Add(newItem);

      // A click outside a data row gets only the create item.
      if (rowData == null)
        return;

      var copyItem = new DXMenuItem("Скопировать");
      copyItem.Image = ImageResourceCache.Default.GetImage("office2013/edit/copy_16x16.png");
      // The clicked row is captured, so copy, edit and delete act on the row under the mouse, not
      // on the focused row.
      copyItem.Click += (_, _) => CreateCopy(rowData);
      e.Menu.Items.Add(copyItem);

      var editItem = new DXMenuItem("Изменить");
      editItem.Image = ImageResourceCache.Default.GetImage("images/edit/edit_16x16.png");
      editItem.Click += (_, _) => EditClickAsync(rowData);
      e.Menu.Items.Add(editItem);

      var deleteItem = new DXMenuItem("Удалить");
      deleteItem.Image = ImageResourceCache.Default.GetImage("images/actions/deletelist_16x16.png");
      deleteItem.Click += (_, _) => DeleteAsync(rowData);
      e.Menu.Items.Add(deleteItem);

      // --- Row actions ---
      foreach (var (title, action) in Options.RowActions ?? new List<(string, Func<T, Task<int?>>)>())
      {
        // BeginGroup puts a separator before each row action.
        var item = new DXMenuItem(title) { BeginGroup = true };
        item.Click += async (_, _) => await RunRowActionAsync(action, rowData);
        e.Menu.Items.Add(item);
      }
    }

    private async Task RunRowActionAsync(Func<T, Task<int?>> action, T rowData)
    {
      try
      {
        var recordId = await action(rowData);
        // The action returns the Id to focus: null or an Id of zero or less compares false here,
        // so the list is not reloaded.
        if (recordId > 0)
          await LoadDataAsync(recordId);
      }
      catch (Exception ex)
      {
        Program.Log.Error(ex);
        XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    protected virtual void GridVw_DoubleClick(object sender, EventArgs e)
    {
      if (!(e is DXMouseEventArgs me)) return;
      if (!(sender is GridView view)) return;

      var info = view.CalcHitInfo(me.Location);
      // Double-clicks on headers, the find panel or empty space are ignored.
      if (!info.InDataRow) return;
      KeyEnterAction();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a 58-pixel panel docked at the top with the label and buttons, and the grid filling
    /// the rest. Grid cells are read-only and the find panel is always visible.
    /// </summary>
    private void InitializeComponent()
    {
      panelControl1 = new PanelControl();
      Lbl = new LabelControl();
      CreateCopyBtn = new SimpleButton();
      CreateBtn = new SimpleButton();
      GridCtrl = new GridControl();
      GridVw = new GridView();
      ((ISupportInitialize)panelControl1).BeginInit();
      panelControl1.SuspendLayout();
      ((ISupportInitialize)GridCtrl).BeginInit();
      ((ISupportInitialize)GridVw).BeginInit();
      SuspendLayout();
      // 
      // panelControl1
      // 
      panelControl1.Controls.Add(Lbl);
      panelControl1.Controls.Add(CreateCopyBtn);
      panelControl1.Controls.Add(CreateBtn);
      panelControl1.Dock = DockStyle.Top;
      panelControl1.Location = new Point(0, 0);
      panelControl1.Name = "panelControl1";
      panelControl1.Size = new Size(468, 58);
      panelControl1.TabIndex = 0;
      // 
      // Lbl
      // 
      Lbl.Location = new Point(11, 5);
      Lbl.Name = "Lbl";
      Lbl.Size = new Size(93, 13);
      Lbl.TabIndex = 2;
      Lbl.Text = "<Наименование>:";
      // 
      // CreateCopyBtn
      // 
      CreateCopyBtn.ImageOptions.ImageToTextAlignment = ImageAlignToText.LeftCenter;
      CreateCopyBtn.Location = new Point(127, 25);
      CreateCopyBtn.Name = "CreateCopyBtn";
      CreateCopyBtn.Size = new Size(35, 23);
      CreateCopyBtn.TabIndex = 1;
      CreateCopyBtn.ToolTip = "Создать копированием";
      CreateCopyBtn.Click += CreateCopyBtn_Click;
      // 
      // CreateBtn
      // 
      CreateBtn.Location = new Point(11, 25);
      CreateBtn.Name = "CreateBtn";
      CreateBtn.Size = new Size(106, 23);
      CreateBtn.TabIndex = 0;
      CreateBtn.Text = "Создать";
      CreateBtn.Click += CreateBtn_Click;
      // 
      // GridCtrl
      // 
      GridCtrl.Dock = DockStyle.Fill;
      GridCtrl.Location = new Point(0, 58);
      GridCtrl.MainView = GridVw;
      GridCtrl.Name = "GridCtrl";
      GridCtrl.Size = new Size(468, 281);
      GridCtrl.TabIndex = 1;
      GridCtrl.ViewCollection.AddRange(new BaseView[] { GridVw });
      // 
      // GridVw
      // 
      GridVw.GridControl = GridCtrl;
      GridVw.Name = "GridVw";
      GridVw.OptionsBehavior.Editable = false;
      GridVw.OptionsFind.AlwaysVisible = true;
      GridVw.OptionsView.ShowGroupPanel = false;
      GridVw.OptionsView.ShowIndicator = false;
      GridVw.PopupMenuShowing += GridVw_PopupMenuShowing;
      GridVw.KeyDown += GridVw_KeyDown;
      GridVw.DoubleClick += GridVw_DoubleClick;
      // 
      // BaseListControl
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(GridCtrl);
      Controls.Add(panelControl1);
      Name = "BaseListControl";
      Size = new Size(468, 339);
      Load += BaseListControl_Load;
      ((ISupportInitialize)panelControl1).EndInit();
      panelControl1.ResumeLayout(false);
      panelControl1.PerformLayout();
      ((ISupportInitialize)GridCtrl).EndInit();
      ((ISupportInitialize)GridVw).EndInit();
      ResumeLayout(false);
    }

    /// <summary>
    /// Signature for OnFocusedRecordChanged handlers, which receive the newly focused record.
    /// </summary>
    public delegate void FocusedRecordChanged(T newRecord);
  }
}
