/*
 * A generic DevExpress user control for editing the blank rows of one master record. Each row
 * carries an integer Value, and the rows live in BindingList, which is bound through BindingSource
 * to the grid. Users can add a single row, fill a numeric range, clear the list, delete selected
 * rows from the database, or reload. LoadAsync must set MasterId before LoadDataAsync will query
 * anything. SaveAsync stamps every row with the master id and bulk-writes the whole list.
 * FillAsync copies another master's rows in as new unsaved rows, and ListChanged re-raises the
 * list's change notifications to outside listeners.
 */
using JalriTo;
using JalriTo.Blanks;
using Velsabex.Forms.Utils;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.Services.Implementation;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout.Customization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Z.Dapper.Plus;

namespace Velsabex.Controls
{
    /// <summary>
    /// T must derive from BaseDocBlankItemModel, which supplies the Id, MasterId and Value members
    /// this control reads and writes.
    /// </summary>
    public class BlanksListControl<T> : DevExpress.XtraEditors.XtraUserControl, IRecordFormAddService where T : BaseDocBlankItemModel
    {
        /// <summary>
        /// Raised for each change notification of BindingList, including Clear. During a refresh
        /// load these notifications are switched off and replaced by one reset, so listeners get a
        /// single call instead of one per row.
        /// </summary>
        public event EventHandler ListChanged;

        /// <summary>
        /// The grid's rows. DeleteAsync removes rows through BindingSource, which passes the
        /// removal on to this list, so ListChanged still fires.
        /// </summary>
        public BindingList<T> BindingList = new BindingList<T>();
        protected IBaseDocBlankItemService<T> Crud;
        protected BindingSource BindingSource = new BindingSource();
        /// <summary>
        /// Field names whose grid columns stay visible; OnLoad hides every other column. Subclasses
        /// can add names before the control loads.
        /// </summary>
        protected HashSet<string> VisibleFields = new HashSet<string> { "Value" };
        /// <summary>
        /// Null until LoadAsync runs; while it is null, LoadDataAsync returns without querying.
        /// </summary>
        protected int? MasterId;

        /// <summary>
        /// Source of the payload that GetFillParameters returns; it is set directly or through
        /// SetFillParametersAction.
        /// </summary>
        public Func<ParameterFillListControlFillPayload> DatedAction;

        public BaseRecordFormParametersOptions Options;

        private IContainer components;
        private GridControl GridCtrl;
        private GridView GridVw;
        private PanelControl panelControl1;
        private SimpleButton FillBtn;
        private SimpleButton CreateBtn;
        private SimpleButton RefreshBtn;
        private SimpleButton ClearBtn;

        [DefaultValue("")]
        public string LogicalName { get; set; }

        public BlanksListControl()
        {
            InitializeComponent();
            Options = new BaseRecordFormParametersOptions();
            InitSource();
        }

        /// <summary>
        /// A null options argument is replaced with defaults, so Options is never null after
        /// construction.
        /// </summary>
        public BlanksListControl(BaseRecordFormParametersOptions options)
        {
            InitializeComponent();
            Options = options ?? new BaseRecordFormParametersOptions();
            InitSource();
        }

        /// <summary>
        /// Must run after InitializeComponent because it touches GridCtrl and GridVw. It resolves
        /// the row service and chains BindingList to BindingSource to the grid.
        /// </summary>
        protected void InitSource()
        {
            Crud = UiExts.GetDocBlanksItemService<T>();
            BindingSource.DataSource = BindingList;
            GridCtrl.DataSource = BindingSource;
            GridVw.OptionsView.ShowIndicator = false;
            GridVw.OptionsView.ShowGroupPanel = false;
            GridVw.Appearance.OddRow.BackColor = System.Drawing.Color.White;
            GridVw.OptionsView.EnableAppearanceOddRow = true;
            GridVw.Appearance.EvenRow.BackColor = System.Drawing.Color.AliceBlue;
            GridVw.OptionsView.EnableAppearanceEvenRow = true;
            GridVw.ShowFindPanel();


            // OnLoad walks GridVw.Columns, so it is attached here and runs once the control is
            // loaded.
            Load += OnLoad;
            BindingList.ListChanged += (_, _) =>
            {
                ListChanged?.Invoke(this, EventArgs.Empty);
            };

            // Overwrites any designer-set LogicalName with the value from Options.
            LogicalName = Options?.LogicalName;
        }

        /// <summary>
        /// Gives the Value column a whole-number spin editor limited to 1 through long.MaxValue,
        /// left-aligned. Every column whose field is not in VisibleFields is hidden.
        /// </summary>
        protected virtual void OnLoad(object sender, EventArgs e)
        {
            RepositoryItemSpinEdit editorRepositoryItem = new RepositoryItemSpinEdit()
            {
                IsFloatValue = false, // Запретить ввод дробных чисел
                MinValue = 1, // Минимальное значение
                MaxValue = long.MaxValue, // Максимальное значение
                Mask = { EditMask = "n0", UseMaskAsDisplayFormat = true }
            };

            editorRepositoryItem.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
            editorRepositoryItem.Appearance.Options.UseTextOptions = true;

            GridCtrl.RepositoryItems.Add(editorRepositoryItem);
            foreach (GridColumn column in GridVw.Columns)
            {
                if (!VisibleFields.Contains(column.FieldName))
                {
                    column.Visible = false;
                }
                else if (column.FieldName == "Value")
                {
                    column.ColumnEdit = editorRepositoryItem;
                    column.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                    column.AppearanceCell.Options.UseTextOptions = true;
                }
            }
        }

        /// <summary>
        /// Both branches pass identical arguments, including the caller's transaction and a batch
        /// size of 5000. Only the service method differs, chosen by
        /// Options.DapperPlusUsePrimaryKey.
        /// </summary>
        public virtual async Task SaveAsync(int masterId, IDbTransaction transaction = null)
        {
            // Rows copied by FillAsync or created by the buttons carry no master yet, so every row
            // is reassigned here before writing.
            foreach (var row in BindingList)
            {
                row.MasterId = masterId;
            }

            if (Options.DapperPlusUsePrimaryKey)
            {
                await Crud.BulkMergeAsync(BindingList, " MasterId = @MasterId", transaction, " ValueAsc", true, null, 5000);
            }
            else
            {
                await Crud.BulkUpsertAsync(BindingList, " MasterId = @MasterId", transaction, " ValueAsc", true, null, 5000);
            }
        }

        /// <summary>
        /// Returns null when no action is set or the action returns null. A Dated value earlier
        /// than 1800-01-01 is clamped on the returned payload itself; for example, 1753-01-01
        /// becomes 1800-01-01, while null or later dates pass through unchanged.
        /// </summary>
        protected virtual ParameterFillListControlFillPayload GetFillParameters()
        {
            var res = DatedAction?.Invoke();

            if (res==null)
            {
                return null;
            }

            if (res.Dated != null && res.Dated < new DateTime(1800, 1, 1, 0, 0, 0, DateTimeKind.Unspecified))
            {
                res.Dated = new DateTime(1800, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
            }

            return res;
        }

        /// <summary>
        /// Acts only on a positive initialRecord; null, zero or negative values do nothing. Rows of
        /// that master are read in Value order and appended without clearing the existing rows.
        /// </summary>
        public virtual async Task FillAsync(int? initialRecord = null, IDbTransaction transaction = null)
        {

            if (initialRecord != null && initialRecord > 0)
            {
                var list = await Crud.GetListAsync(" MasterId = @initialRecord", new { initialRecord }, transaction, " Value asc");
                foreach (var row in list)
                {
                    // Zeroing Id and MasterId turns the copies into new rows, which SaveAsync
                    // later assigns to its own master.
                    row.Id = 0;
                    row.MasterId = 0;
                    BindingList.Add(row);
                }
            }
        }

        /// <summary>
        /// Sets MasterId first because LoadDataAsync skips loading while it is null.
        /// </summary>
        public virtual async Task LoadAsync(int masterId, IDbTransaction transaction = null)
        {
            MasterId = masterId;

            await LoadDataAsync(null, transaction);
        }

        /// <summary>
        /// Adds one row for each integer from Start to End inclusive; for example, 5 to 8 adds four
        /// rows with Values 5, 6, 7 and 8. When Start is greater than End, or the dialog is not
        /// confirmed, nothing is added. The finally block still hides the loading panel.
        /// </summary>
        private void FillBtn_Click(object sender, EventArgs e)
        {
            try
            {
                GridVw.ShowLoadingPanel();

                RangeInputForm form = new RangeInputForm();
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (form.Start > form.End)
                {
                    return;
                }

                // Each Add raises its own ListChanged event.
                for (var i = form.Start; i <= form.End; i++)
                {
                    var row = Activator.CreateInstance<T>();
                    row.Value = i;
                    BindingList.Add(row);
                }
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                GridVw.HideLoadingPanel();
            }
        }

        /// <summary>
        /// Loads in refresh mode, so subscribers see one reset instead of one event per row.
        /// </summary>
        private async void RefreshBtn_Click(object sender, EventArgs e)
        {
            await LoadDataAsync(useRefresh: true);
        }

        /// <summary>
        /// Replaces the list with the current master's rows in Value order. It then focuses the row
        /// whose Id equals recordIdToMove, or the first row when that Id is absent or not given.
        /// Errors are logged and shown, not rethrown.
        /// </summary>
        public async Task LoadDataAsync(int? recordIdToMove = null, IDbTransaction transaction = null, bool useRefresh = false)
        {
            if (MasterId == null)
            {
                return;
            }

            GridVw.ShowLoadingPanel();
            try
            {
                var res = await Crud.GetListAsync(" MasterId = @MasterId", new { MasterId }, transaction, " Value asc");

                if (useRefresh)
                {
                    BindingList.RaiseListChangedEvents = false;
                }

                BindingList.Clear();
                BindingList.AddRange(res);

                if (recordIdToMove != null)
                {
                    // LocateByValue returns a row handle, or InvalidRowHandle when no row has that
                    // Id.
                    int visibleIndex = GridVw.LocateByValue("Id", recordIdToMove);

                    if (visibleIndex != GridControl.InvalidRowHandle)
                    {
                        GridVw.FocusedRowHandle = visibleIndex;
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
                Program.Log.Error(e);
                XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // This also runs when the query fails, so notifications are always switched back
                // on. ResetBindings then redraws the grid from the new contents.
                if (useRefresh)
                {
                    BindingList.RaiseListChangedEvents = true;
                    BindingList.ResetBindings();
                }

                GridVw.HideLoadingPanel();
            }
        }

        /// <summary>
        /// Appends a row with Value 0 and default values for every other member.
        /// </summary>
        private void CreateBtn_Click(object sender, EventArgs e)
        {
            GridVw.ShowLoadingPanel();
            try
            {
                var row = Activator.CreateInstance<T>();
                row.Value = 0;
                BindingList.Add(row);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка добавления параметра", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                GridVw.HideLoadingPanel();
            }
        }

        /// <summary>
        /// Delete and Insert act only when Options.Editable is true, and Insert also needs the
        /// create button to be visible. F5 reloads without refresh mode, so each cleared or added
        /// row raises its own event.
        /// </summary>
        private async void GridVw_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    if (Options.Editable)
                    {
                        await DeleteAsync();
                    }
                    break;
                case Keys.Insert:
                    if (Options.Editable && CreateBtn.Visible)
                    {
                        CreateBtn_Click(this, null);
                    }
                    break;
                case Keys.F5:
                    await LoadDataAsync();
                    break;
            }
        }

        /// <summary>
        /// Collects the selected or focused rows plus rowData, removes duplicates using T's
        /// equality, and asks for confirmation. The prompt is singular for one row. Rows are then
        /// deleted in the database one by one.
        /// </summary>
        protected virtual async Task DeleteAsync(T rowData = null)
        {
            var selectedRows = UiExts.GetSelectedFocusedRowsData<T>(GridVw);
            if (rowData != null)
            {
                selectedRows.Add(rowData);
            }

            if (selectedRows == null || selectedRows.Count == 0)
            {
                return;
            }

            selectedRows = selectedRows.Distinct().ToList();
            var msg = $"Удалить выделенные записи?";
            if (selectedRows.Count == 1)
            {
                msg = $"Удалить запись?";
            }

            if (XtraMessageBox.Show(msg, "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            GridVw.ShowLoadingPanel();
            // The grid and create button stay disabled while deletions are awaited. The finally
            // block re-enables them even if an exception escapes.
            GridCtrl.Enabled = false;
            CreateBtn.Enabled = false;
            try
            {
                foreach (var row in selectedRows)
                {
                    try
                    {
                        // The database delete runs first, so a row that fails to delete stays in
                        // the grid.
                        await Crud.DeleteAsync(row.Id);
                        BindingSource.Remove(row);
                    }
                    catch (SqlException e)
                    {
                        Program.Log.Error(e);
                        // SQL Server error 547 is a constraint conflict. If the user opens the
                        // links form, the loop stops and the remaining rows are kept. Cancel moves
                        // on to the next row.
                        if (e.Number == 547)
                        {
                            if (XtraMessageBox.Show($"Существуют записи ссылающиеся на запись #{row.Id}. Открыть список связей?", "Связанные записи", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                            {
                                var frm = new RecordsLinksListForm(typeof(T), row.Id);
                                frm.ShowDialog();
                                break;
                            }
                        }
                        else
                        {
                            // Any other SqlException leaves the loop and reaches the outer
                            // handler, which reports it. Rows after the failing one are not
                            // deleted.
                            throw;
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
                CreateBtn.Enabled = true;
                GridCtrl.Enabled = true;
                GridVw.HideLoadingPanel();
            }
        }


        /// <summary>
        /// Same effect as assigning DatedAction directly.
        /// </summary>
        public void SetFillParametersAction(Func<ParameterFillListControlFillPayload> action)
        {
            DatedAction = action;
        }

        /// <summary>
        /// Toggles the whole button panel, in-grid editing, and Options.Editable, which gates the
        /// Delete and Insert keys. F5 reloading still works when not editable.
        /// </summary>
        public void SetEditable(bool editable)
        {
            panelControl1.Enabled = editable;
            GridVw.OptionsBehavior.Editable = editable;
            Options.Editable = editable;
        }

        /// <summary>
        /// Clears only the in-memory list after confirmation; nothing is deleted in the database
        /// here. An already empty list returns without prompting.
        /// </summary>
        private void ClearBtn_Click(object sender, EventArgs e)
        {
            if (BindingList.Count == 0)
            {
                return;
            }

            if (DialogResult.OK != XtraMessageBox.Show("Очистить все бланки?", "Бланки", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
            {
                return;
            }

            BindingList.Clear();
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
        /// Designer layout: the grid fills the control beneath a 52-pixel button panel docked to
        /// the top, and each button's Click handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            GridCtrl = new GridControl();
            GridVw = new GridView();
            panelControl1 = new PanelControl();
            FillBtn = new SimpleButton();
            CreateBtn = new SimpleButton();
            RefreshBtn = new SimpleButton();
            ClearBtn = new SimpleButton();
            ((ISupportInitialize)GridCtrl).BeginInit();
            ((ISupportInitialize)GridVw).BeginInit();
            ((ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            SuspendLayout();
            // 
            // GridCtrl
            // 
            GridCtrl.Dock = DockStyle.Fill;
            GridCtrl.Location = new System.Drawing.Point(0, 52);
            GridCtrl.MainView = GridVw;
            GridCtrl.Name = "GridCtrl";
            GridCtrl.Size = new System.Drawing.Size(809, 500);
            GridCtrl.TabIndex = 0;
            GridCtrl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { GridVw });
            // 
            // GridVw
            // 
            GridVw.GridControl = GridCtrl;
            GridVw.Name = "GridVw";
            GridVw.KeyDown += GridVw_KeyDown;
            // 
            // panelControl1
            // 
            panelControl1.Controls.Add(FillBtn);
            panelControl1.Controls.Add(CreateBtn);
            panelControl1.Controls.Add(RefreshBtn);
            panelControl1.Controls.Add(ClearBtn);
            panelControl1.Dock = DockStyle.Top;
            panelControl1.Location = new System.Drawing.Point(0, 0);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(809, 52);
            panelControl1.TabIndex = 1;
            // 
            // FillBtn
            // 
            FillBtn.Location = new System.Drawing.Point(127, 15);
            FillBtn.Name = "FillBtn";
            FillBtn.Size = new System.Drawing.Size(75, 23);
            FillBtn.TabIndex = 1;
            FillBtn.Text = "Заполнить";
            FillBtn.Click += FillBtn_Click;
            // 
            // CreateBtn
            // 
            CreateBtn.Location = new System.Drawing.Point(11, 15);
            CreateBtn.Name = "CreateBtn";
            CreateBtn.Size = new System.Drawing.Size(106, 23);
            CreateBtn.TabIndex = 0;
            CreateBtn.Text = "Создать";
            CreateBtn.Click += CreateBtn_Click;
            // 
            // RefreshBtn
            // 
            RefreshBtn.Location = new System.Drawing.Point(212, 15);
            RefreshBtn.Name = "RefreshBtn";
            RefreshBtn.Size = new System.Drawing.Size(106, 23);
            RefreshBtn.TabIndex = 0;
            RefreshBtn.Text = "Обновить";
            RefreshBtn.Click += RefreshBtn_Click;
            // 
            // ClearBtn
            // 
            ClearBtn.Location = new System.Drawing.Point(328, 15);
            ClearBtn.Name = "ClearBtn";
            ClearBtn.Size = new System.Drawing.Size(106, 23);
            ClearBtn.TabIndex = 0;
            ClearBtn.Text = "Очистить";
            ClearBtn.Click += ClearBtn_Click;
            // 
            // BlanksListControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(GridCtrl);
            Controls.Add(panelControl1);
            Name = "BlanksListControl";
            Size = new System.Drawing.Size(809, 552);
            ((ISupportInitialize)GridCtrl).EndInit();
            ((ISupportInitialize)GridVw).EndInit();
            ((ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
