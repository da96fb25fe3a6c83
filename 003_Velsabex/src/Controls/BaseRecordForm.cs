/*
 * Drives a generic record card. The constructors build a data layout bound to Record from the
 * model's attributes and options. The Load handler then adds the files and parameters tabs, reads
 * the record or fills defaults, and wires change tracking. RecordAdds holds extra services that
 * are saved, reloaded and made read-only together with the record. Saving writes the record and
 * every add-on in one SQL transaction and rereads them inside it; on failure it rolls back and
 * restores local ids and versions. Document models also get commit and rollback, which lock
 * editing while HeaderId is positive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Forms.Utils;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using Dapper;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraDataLayout;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTab;
using DevExpress.Xpo.DB.Exceptions;
using DataSourceUpdateMode = System.Windows.Forms.DataSourceUpdateMode;
using DockStyle = System.Windows.Forms.DockStyle;

namespace Velsabex.Controls;

    public partial class BaseRecordForm<T>
    {

        /// <summary>
        /// Opens a second card on a copy fetched by Crud.GetCopyAsync. The argument array matches
        /// the (crud, record, options) constructor, and InitialRecord tells the new card which
        /// record it was copied from.
        /// </summary>
        private async void CopyBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            // Nothing to copy while no record is bound.
            if (null == Record)
                return;
            var copyRecord = await Crud.GetCopyAsync(Record.Id);

            // The new card is created for GetType(), so a derived card copies into a card of its
            // own type. The copy keeps this card's Editable setting.
            var form = UiExts.GetRecordForm<T>(GetType(),
                [Crud, copyRecord, new BaseRecordFormOptions
                {
                    Editable = Options.Editable,
                    InitialRecord = Record.Id,
                }]);
            // A modal card opens the copy as a modal dialog too. Otherwise the main form hosts it
            // under a key with a fresh Guid, so each copy gets its own key even when several
            // copies of one record are open.
            if (Modal)
            {
                form?.ShowDialog();
            }
            else
            {
                Program.MainForm.OpenForm(form, $"{form.GetType().Name}_{typeof(T).Name}_{Guid.NewGuid()}", false);
            }
        }
        
        /// <summary>
        /// With neither an id nor a record, ShallLoadRecord stays false, so FormOnLoad fills
        /// defaults instead of reading from the database.
        /// </summary>
        public BaseRecordForm(IBaseCrudService<T> crud, BaseRecordFormOptions? parameters = null):base(crud,parameters)
        {
            // InitializeComponent has to run before Init, because Init builds fields into
            // DataLayout and brings TabCtrl forward, and both are created by InitializeComponent.
            InitializeComponent();
            Init();
        }
        public BaseRecordForm(IBaseCrudService<T> crud, int id, BaseRecordFormOptions? parameters = null) : base(
            crud, id, parameters)
        {
            InitializeComponent();
            // ShallLoadRecord makes FormOnLoad call ReadRecordAsync and ReadRecordsAddAsync for
            // this id instead of filling defaults.
            ShallLoadRecord = true;
            Init();
        }

        /// <summary>
        /// Used for copies and for records supplied by the caller. FormOnLoad fills defaults when
        /// the record's Id is 0 or less and otherwise only loads the add-on services.
        /// </summary>
        public BaseRecordForm(IBaseCrudService<T> crud, T record, BaseRecordFormOptions? parameters = null) : base(
            crud, record, parameters)
        {
            InitializeComponent();
            Init();
        }
        
        /// <summary>
        /// Shared tail of every constructor. The layout is built here, before the form loads; the
        /// tabs, toolbar and data are set up later in FormOnLoad.
        /// </summary>
        protected void Init()
        {
            StartPosition = FormStartPosition.CenterParent;
            SetDataLayout();
            // TabCtrl is docked Fill. Bringing it to the front makes it dock last, so it takes the
            // space left between the bar dock controls.
            TabCtrl.BringToFront();
            Load += FormOnLoad;
            Shown += FormOnShown;
            FormClosing += OnFormClosing;
            FormClosed += BaseRecordForm_FormClosed;
        }

        /// <summary>
        /// Sizes modal cards only: 60% of the primary screen's working area, centred over Owner or,
        /// without one, the main form. Example: a 1920×1040 working area gives 1152×624, and over a
        /// main form at Left 0 with Width 1920, Left becomes (1920 − 1152) / 2 = 384.
        /// </summary>
        protected virtual void SetDialogSize()
        {
            if (!Modal)
                return;
            if (Screen.PrimaryScreen == null)
                return;
            Width = Convert.ToInt32(Screen.PrimaryScreen.WorkingArea.Width * 0.6);
            Height = Convert.ToInt32(Screen.PrimaryScreen.WorkingArea.Height * 0.6);
            var mainForm = Owner ?? Program.MainForm;
            StartPosition = FormStartPosition.Manual;
            Left = mainForm.Left + (mainForm.Width - Width) / 2;
            Top = mainForm.Top + (mainForm.Height - Height) / 2;
        }
        
        /// <summary>
        /// Viewers opened from the files grid are closed together with the card. FilesCtrl exists
        /// only when HasFiles was true at load.
        /// </summary>
        protected virtual void BaseRecordForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            if(Options.FilesParameters.HasFiles)
                 FilesCtrl.CloseAllFilesViewers();
        }

      
        /// <summary>
        /// Shows the overlay over this form. The returned handle is what HideLoadingPanel needs to
        /// close that same overlay.
        /// </summary>
        protected IOverlaySplashScreenHandle ShowLoadingPanel()
        {
            return SplashScreenManager.ShowOverlayForm(this);
        }
        
        protected void HideLoadingPanel(IOverlaySplashScreenHandle handle)
        {
            SplashScreenManager.CloseOverlayForm(handle);
        }

    
        /// <summary>
        /// Keeps the card covered until asynchronously loading editors report DataLoaded, but for
        /// no longer than 15 seconds. Only editors that have not loaded yet and already have a
        /// window handle are counted; when there are none, no overlay is shown.
        /// </summary>
        protected virtual void ShowOverlayUntilEditorsReady()
        {
            var controls = GetAllControls(this)
                .OfType<IAsyncLoadControl>()
                .Where(x => !x.IsDataLoaded && x is Control { IsHandleCreated: true })
                .ToList();

            if (controls.Count == 0)
                return;

            _editorsLoadingHandle = ShowLoadingPanel();
            // Example: three pending editors start the count at 3, and the third DataLoaded brings
            // it to 0 and closes the overlay.
            var remaining = controls.Count;
            foreach (var editor in controls)
            {
                // The handler is declared before it is assigned so the lambda can unsubscribe
                // itself. Each editor therefore counts once, even if it raises DataLoaded again.
                EventHandler? handler = null;
                handler = (_, _) =>
                {
                    editor.DataLoaded -= handler;
                    if (--remaining <= 0)
                        CloseEditorsOverlay();
                };
                editor.DataLoaded += handler;
            }

            // Fallback timeout in milliseconds: if an editor never reports, the overlay still
            // closes after 15 s. Whichever comes first, CloseEditorsOverlay disposes the timer and
            // hides the overlay.
            _editorsLoadingTimeout = new System.Windows.Forms.Timer { Interval = 15000 };
            _editorsLoadingTimeout.Tick += (_, _) => CloseEditorsOverlay();
            _editorsLoadingTimeout.Start();
        }

        /// <summary>
        /// Idempotent: both the last DataLoaded and the timer call it. After the first call the
        /// timer and the handle are null, so later calls do nothing.
        /// </summary>
        private void CloseEditorsOverlay()
        {
            // DataLoaded handlers may run off the UI thread, so the work is re-posted to the
            // form's thread before touching the timer or the overlay.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(CloseEditorsOverlay));
                return;
            }

            if (_editorsLoadingTimeout is not null)
            {
                _editorsLoadingTimeout.Stop();
                _editorsLoadingTimeout.Dispose();
                _editorsLoadingTimeout = null;
            }

            if (_editorsLoadingHandle is null)
                return;
        
            HideLoadingPanel(_editorsLoadingHandle);
            _editorsLoadingHandle = null;
        }

        /// <summary>
        /// Walks the whole control tree depth-first, yielding each control before its children, so
        /// editors nested in layout groups and tab pages are found too.
        /// </summary>
        private static IEnumerable<Control> GetAllControls(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (var nested in GetAllControls(c))
                    yield return nested;
            }
        }

        /// <summary>
        /// Shows the files tab only when the options ask for files. It builds a grid that links
        /// files to this record through files_sources rows, keyed by the record's table name and
        /// Id.
        /// </summary>
        private void SetFilesTab()
        {
            TabFilesPage.PageVisible = Options.FilesParameters.HasFiles;
            if (Options.FilesParameters.HasFiles)
            {
                // The table name comes from the [Table] attribute of the record's runtime type.
                // Without it the link rows have no key, so loading stops with an exception.
                var tableName = Record?.GetType().GetCustomAttribute<TableAttribute>()?.Name;
                if (string.IsNullOrWhiteSpace(tableName))
                {
                    throw new Exception($"{this.Record?.GetType().Name} has no Table attribute");
                }
                // The grid's filter keeps files that have a files_sources row for this table and
                // record Id. The SourceId > 0 test shows no files for an unsaved record.
                FilesCtrl = new FileGridControl($@"EXISTS (SELECT NULL FROM files_sources fs
                            WHERE fs.FileId = x.Id AND fs.Source = '{tableName}' AND fs.SourceId = @Id AND fs.SourceId > 0) ",
                                                Record!,Options.FilesParameters.AvailableFileTypeNames,Options.FilesParameters.DefaultFileType);
                FilesCtrl.Dock = DockStyle.Fill;
                var filesSourcesCrud = UiExts.GetCrudService<FileSourceModel>();
                // New files are linked inside the grid's transaction, one files_sources row per
                // file. A record without a positive Id is refused, since there is no SourceId to
                // store.
                FilesCtrl.OnNewFilesAsync += async (newFiles, transaction) =>
                {
                    if (Record is not { Id: > 0 })
                    {
                        throw new Exception($"Перед добавлением файлов сохраните запись");
                    }

                    foreach (var newFile in newFiles)
                    {
                        await filesSourcesCrud.InsertAsync(new FileSourceModel
                        {
                            Source = tableName,
                            SourceId = Record.Id,
                            FileId = newFile.Id
                        }, transaction);
                    }
                };
                // Before a file is deleted, all of its link rows are removed in the same
                // transaction, for every source and not only this record.
                FilesCtrl.OnBeforeFileDelete += async (deletedFileId, transaction) =>
                {
                    await transaction.Connection!.ExecuteAsync("delete from files_sources where FileId = @deletedFileId", 
                        new { deletedFileId }, transaction);
                };
                // Files can be attached only once the record has been saved and has a positive Id.
                FilesCtrl.IsReady = () => Record is { Id: > 0 };
                TabFilesPage.Controls.Add(FilesCtrl);
            }

        }

        /// <summary>
        /// With parameters enabled, the fields keep only the height they need at the top, and a
        /// parameters control created from the options fills the rest of the data page.
        /// </summary>
        protected virtual void SetParametersTab()
        {
            if (Options.ParametersOptions.HasParameters)
            {
                ParametersTabCtrl.Visible = ParametersTabCtrl.Enabled = true;
                ParametersTabPage.Text = string.IsNullOrWhiteSpace(Options.ParametersOptions.TabTitle)
                    ? ParametersTabPage.Text
                    : Options.ParametersOptions.TabTitle;

                // Height example: a last item at Y 200 with MaxSize.Height 24 and HeightAdd 0
                // gives 200 + 24 + 20 = 244 pixels for DataLayout. This relies on the items
                // already built by SetDataLayout in the constructor.
                var lastItem = DataLayout.Items.OfType<BaseLayoutItem>().LastOrDefault();
                DataLayout.Height = lastItem!.Y + lastItem.MaxSize.Height + 20 + Options.ParametersOptions.HeightAdd;
                // With DataLayout docked Top and ParametersTabCtrl brought to the front with Fill,
                // the tabs take the space below the fields.
                DataLayout.Dock = DockStyle.Top;
                ParametersTabCtrl.Dock = DockStyle.Fill;
                ParametersTabCtrl.BringToFront();
                // The control type needs a constructor that takes the ParametersOptions object,
                // and it must implement IRecordFormAddService; otherwise an exception names the
                // type.
                var control = (Activator.CreateInstance(Options.ParametersOptions.ParametersListControlType,
                    [Options.ParametersOptions]) as Control)!;
                if(control==null) 
                    throw new Exception("Не удалось создать контрол " + Options.ParametersOptions.ParametersListControlType.Name);
                var recordFormAddService = control as IRecordFormAddService;
                if(recordFormAddService==null)
                    throw new Exception(Options.ParametersOptions.ParametersListControlType.Name + " не реализует IRecordFormAddService");
                recordFormAddService.LogicalName =  Options.ParametersOptions.LogicalName;
                control.Dock = DockStyle.Fill;
                // Registering the control in RecordAdds brings the parameters into saving,
                // reloading, change tracking and the read-only state of posted documents.
                RecordAdds.Add(recordFormAddService);
                ParametersTabPage.Controls.Add(control);
            }
        }

        /// <summary>
        /// Overridable hook; the base card returns null.
        /// </summary>
        protected virtual Task<int?> GetExcelViewerRowIndex() => Task.FromResult<int?>(null);

        /// <summary>
        /// Runs once the form is shown, when the editors have handles and
        /// ShowOverlayUntilEditorsReady can count them. The files grid is then refreshed for the
        /// bound record.
        /// </summary>
        protected virtual async void FormOnShown(object? sender, EventArgs e)
        {
            ShowOverlayUntilEditorsReady();
            if (Record != null && FilesCtrl != null)
            {
                await FilesCtrl.RefreshAsync();
            }
        }
        
        /// <summary>
        /// Commit and rollback exist only for models derived from BaseDocModel; for other models
        /// they are both hidden and disabled. SetDocumentToolbar later narrows them by HeaderId.
        /// </summary>
        protected virtual void SetToolbar()
        {
            CommitBtn.Enabled = typeof(T).IsSubclassOf(typeof(BaseDocModel));
            CommitBtn.Visibility = typeof(T).IsSubclassOf(typeof(BaseDocModel)) ? BarItemVisibility.Always : BarItemVisibility.Never;
            RollbackBtn.Enabled = typeof(T).IsSubclassOf(typeof(BaseDocModel));
            RollbackBtn.Visibility = typeof(T).IsSubclassOf(typeof(BaseDocModel)) ? BarItemVisibility.Always : BarItemVisibility.Never;
        }
        
        /// <summary>
        /// async void because bar item events need a void handler; the work is done in SaveAsync.
        /// </summary>
        protected virtual async void SaveBtnOnItemClick(object? sender, ItemClickEventArgs e) => await SaveAsync();

        /// <summary>
        /// On success it resets the flags and returns early. Every caught failure rolls back,
        /// restores ids and versions, shows a message and falls through to set _isErrorOccured.
        /// </summary>
        protected async Task SaveAsync()
        {
            // Snapshot taken before anything is written. It holds the record's Id and
            // OptimisticLockField and, for each parameter row of each parameters host, its Id,
            // MasterId and version, so a rolled-back save can undo the values it assigned locally.
            var versionBeforeSave = Record?.OptimisticLockField;
            var idBeforeSave = Record?.Id ?? 0;
            var rowsBeforeSave = RecordAdds
                .OfType<IParametersValuesHost>()
                .SelectMany(host => host.ParameterRows)
                .Select(row => (row, row.Id, row.MasterId, row.OptimisticLockField))
                .ToList();

            await using var conn = new SqlConnection(Program.LocalSettings.ConnectionString);
            await conn.OpenAsync();
            // One transaction covers the record, the add-ons and the reread, so a failure in any
            // step leaves the database unchanged.
            await using var transaction = await conn.BeginTransactionAsync();
            try
            {
                try
                {
                    // Validation runs inside the try so that a ValidationException takes the
                    // rollback path and gets its own message caption.
                    ValidateRecord();
                    await SaveRecordAsync(transaction);
                    foreach (var recordAdd in RecordAdds)
                    {
                        // Add-ons are saved after the record, so a newly inserted record already
                        // has the Id that SaveRecordAsync assigned.
                        await recordAdd.SaveAsync(Record!.Id,transaction);
                    }
                    // The reread runs inside the same transaction, so Record and the add-ons show
                    // what this save wrote before it is committed.
                    await ReadRecordAsync(transaction);
                    await ReadRecordsAddAsync(transaction);

                    // The flags and the title are reset before the commit. SetTitle also drops the
                    // " *" marker that Record_PropertyChanged added.
                    _isErrorOccured = false;
                    HasRecordChanged = false;
                    SetTitle();
                    await transaction.CommitAsync();
                    return;
                }
                catch (ValidationException vex)
                {
                    await transaction.RollbackAsync();
                    RestoreLocalRecordsAfterSaveError(versionBeforeSave, idBeforeSave, rowsBeforeSave);
                    XtraMessageBox.Show(vex.Message, "Ошибки ввода", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (SqlException sqlEx)
                {
                    await transaction.RollbackAsync();
                    RestoreLocalRecordsAfterSaveError(versionBeforeSave, idBeforeSave, rowsBeforeSave);
                    // SqlException number 2601 gets a description that DbExts builds from the
                    // message, shown under a non-unique values caption. Any other number shows the
                    // raw server message.
                    if (sqlEx.Number == 2601)
                    {
                         XtraMessageBox.Show(
                             await DbExts.GetSqlUniqueIndexExceptionDescription<T>(sqlEx.Message),
                             "Неуникальные значения", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        XtraMessageBox.Show(sqlEx.Message, "Ошибка БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (LockingException)
                {
                    // A LockingException from the save steps shows a warning that asks the user to
                    // close and reopen the card and redo the edit, rather than retrying in place.
                    await transaction.RollbackAsync();
                    RestoreLocalRecordsAfterSaveError(versionBeforeSave, idBeforeSave, rowsBeforeSave);
                    XtraMessageBox.Show("Запись уже изменена другим пользователем, пока была открыта эта карточка." +
                                        Environment.NewLine + Environment.NewLine +
                                        "Закройте карточку, откройте заново и повторите правку: иначе чужие изменения пропадут.",
                        "Запись изменена",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    // Only this general branch writes to the log, with the message and the stack
                    // trace.
                    await transaction.RollbackAsync();
                    RestoreLocalRecordsAfterSaveError(versionBeforeSave, idBeforeSave, rowsBeforeSave);
                    XtraMessageBox.Show(ex.Message,"Ошибка",  MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Program.Log.Error($"{ex.Message}\r\n{ex.StackTrace}");
                }
            }
            finally
            {
                // The connection is closed on every path, and the await using declarations also
                // dispose the transaction and the connection.
                await conn.CloseAsync();
            }

            // Reached only after a catch ran, because a successful save returns inside the try.
            // OnFormClosingAsync reads this flag to keep the card open.
            _isErrorOccured = true;
        }
        
        /// <summary>
        /// Returns true to keep the card open, and asks nothing when there are no changes. Cancel
        /// keeps the card open. Yes saves and keeps it open only if the save failed. No rereads the
        /// record and add-ons, so the bound object drops the unsaved edits before closing.
        /// </summary>
        protected virtual async Task<bool> OnFormClosingAsync()
        {
            if (HasRecordChanged)
            {
                var answer = XtraMessageBox.Show("Сохранить запись?",
                    "Запись изменена", MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);
                switch (answer)
                {
                    case DialogResult.Cancel:
                        return true;
                    case DialogResult.Yes:
                        await SaveAsync();
                        if (_isErrorOccured)
                            return true;
                        break;
                    case DialogResult.No:
                        await ReadRecordAsync();
                        await ReadRecordsAddAsync();
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// An answer that needs an await (a save or a reread) cancels this close; once it is known
        /// the card is closed again, and that second close asks nothing.
        /// </summary>
        private async void OnFormClosing(object? sender, FormClosingEventArgs e)
        {
            if (_closeAnswered)
                return;
            var closing = OnFormClosingAsync();
            // Example: an unchanged card completes synchronously with false and closes at once,
            // while a Yes answer leaves the task pending and this close is cancelled.
            e.Cancel = !closing.IsCompleted || closing.Result;
            // Once the pending task ends with true the card stays open. With false, the flag lets
            // the next FormClosing through and Close runs again.
            if (closing.IsCompleted || await closing)
                return;
            _closeAnswered = true;
            Close();
        }

        protected virtual void CloseBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            // Close passes through OnFormClosing, so unsaved changes are asked about.
            Close();
        }
        
        /// <summary>
        /// Deletes a saved record after confirmation, raises the deleted event and closes. The
        /// flags are cleared first so that the close that follows does not ask to save.
        /// </summary>
        protected virtual async void DeleteBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            if (Record == null || Record.Id <= 0)
                return;
            if (XtraMessageBox.Show("Удалить запись?", "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                HasRecordChanged = false;
                _isErrorOccured = false;
                await Crud.DeleteAsync(Record.Id);
                OnRecordDeleted(new RecordIdEventArgs { RecordId = Record.Id });
                // Record is cleared only after a successful delete; HasRecordChanged is already
                // false, so the closing prompt does not appear.
                Record = default!;
                Close();
            }
            catch (SqlException sqlEx)
            {
                Program.Log.Error(sqlEx);
                // Number 547 is treated as other records referencing this one, as the message
                // says. The user may open a list of those links; Record is still set here because
                // the delete failed before it was cleared.
                if (sqlEx.Number == 547)
                {
                    if (XtraMessageBox.Show("Существуют записи ссылающиеся на данную запись. Открыть список связей?", 
                            "Связанные записи", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        var frm = new RecordsLinksListForm(typeof(T), Record.Id);
                        frm.ShowDialog();
                    }
                }
                else
                    XtraMessageBox.Show(sqlEx.Message, "Ошибка в БД при удалении записи", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message,"Ошибка удаления записи",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        protected virtual void ShowHistoryRecordBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            // Opens the change log in the main form under a key built from the type name and Id,
            // with no Guid, so the same record always maps to the same key.
            if (Record == null || Record.Id < 0)
                return;
            var frm = new LogsListForm(typeof(T),Record.Id);
            Program.MainForm.OpenForm(frm, $"{nameof(LogsListForm)}_{typeof(T).Name}_{Record.Id}", false);
        }

        /// <summary>
        /// Builds the editors for T's properties. Each override section removes an earlier entry
        /// for the same field before adding its own, so later sections win: custom controls
        /// override upload buttons, and memo editors override both. RetrieveFields then generates a
        /// single-column layout, and the generated items and editors are adjusted afterwards.
        /// </summary>
        protected virtual void SetDataLayout()
        {
            // BeginUpdate and EndUpdate bracket the whole build so the layout is not recalculated
            // for each item.
            DataLayout.BeginUpdate();
            DataLayout.DataSource = Record;

            // Fields that are never generated as editors.
            var customListParameters = new List<RetrieveFieldParameters>()
            {
                new RetrieveFieldParameters {FieldName = nameof(BaseModel.Id), GenerateField = false},
                new RetrieveFieldParameters {FieldName = nameof(Record.Created), GenerateField = false},
                new RetrieveFieldParameters {FieldName = nameof(Record.CreatedBy), GenerateField = false},
                new RetrieveFieldParameters {FieldName = "Comments", GenerateField = false},
                new RetrieveFieldParameters {FieldName = "HeaderId", GenerateField = false},
                new RetrieveFieldParameters {FieldName = "GlIcon", GenerateField = false},
            };
            var retrieveFieldsParameters = new List<RetrieveFieldParameters>();

            foreach (var property in typeof(T).GetProperties())
            {
                // PropertyInvisible controls generation: true hides the field, and false forces it
                // to be generated.
                var invisibleAttribute = property.GetCustomAttribute<PropertyInvisibleAttribute>();
                if (invisibleAttribute != null)
                {
                    var isInvisible = invisibleAttribute.PropertyInvisible;
                    retrieveFieldsParameters.Add(new RetrieveFieldParameters
                    {
                        FieldName = property.Name,
                        GenerateField = !isInvisible
                    });
                }
            }
            
            
            // Properties with a Source attribute get a search lookup editor for the source type.
            // Its options object is created for that generic type and filled by property name.
            foreach (var property in typeof(T).GetProperties().Where(w => w.GetCustomAttribute<SourceAttribute>() != null))
            {
                var sourceAttr = property.GetCustomAttribute<SourceAttribute>();
                if (sourceAttr?.Type == null) continue;

                var baseEditOptions = Activator.CreateInstance(
                    typeof(BaseSearchLookUpEditOptions<>).MakeGenericType(sourceAttr.Type));
                baseEditOptions.SetValue("Editable", Options.Editable);
                baseEditOptions.SetValue("DisplayMember", sourceAttr.DisplayMember);
                baseEditOptions.SetValue("ValueMember", sourceAttr.ValueMember);

                Type? additionalType = null;
                // An optional SearchLookUpName attribute names a further type, which is found by
                // name and passed to UiExts.GetBaseSearchLookUpEdit.
                var additionalName = property.GetCustomAttribute<SearchLookUpNameAttribute>()?.Name;
                if (!string.IsNullOrWhiteSpace(additionalName))
                {
                    additionalType = UiExts.FindTypeByName(additionalName);
                }

                var searchLook = UiExts.GetBaseSearchLookUpEdit(sourceAttr.Type, additionalType, baseEditOptions);
                retrieveFieldsParameters.Add(new RetrieveFieldParameters
                {
                    FieldName = property.Name,
                    ControlForField = searchLook
                });
                // Bindings are cleared and added again with OnPropertyChanged, so a choice reaches
                // Record as soon as it is made.
                searchLook.DataBindings.Clear();
                searchLook.DataBindings.Add("EditValue",
                    Record,
                    property.Name,
                    true,
                    DataSourceUpdateMode.OnPropertyChanged);
            }
            
            // File and folder properties get a read-only ButtonEdit. The path can be set only
            // through the dialog, which writes it into Record by property name, and the binding
            // then shows it.
            foreach (var uploadProperty in typeof(T).GetProperties().Where(w=>w.GetCustomAttribute<ChooseFileAttribute>() != null || w.GetCustomAttribute<ChooseDirectoryAttribute>() != null))
            {
                var field = retrieveFieldsParameters.FirstOrDefault(f => f.FieldName == uploadProperty.Name);
                if (field != null)
                    retrieveFieldsParameters.Remove(field);
                var isFile = uploadProperty.GetCustomAttribute<ChooseFileAttribute>() != null;
                var btnEdit = new ButtonEdit
                {
                    Name = uploadProperty.Name + "ButtonEdit",
                    ReadOnly = true
                };
                var editorButton = btnEdit.Properties.Buttons.FirstOrDefault();
                if (editorButton is not null)
                    editorButton.ToolTip = isFile ? "Выберите файл из каталога" : "Выберите каталог";
                retrieveFieldsParameters.Add(new RetrieveFieldParameters
                {
                    FieldName = uploadProperty.Name,
                    ControlForField = btnEdit
                });
                if (isFile)
                {
                    // Without a Filter on the attribute, the dialog offers all files.
                    var filter = uploadProperty.GetCustomAttribute<ChooseFileAttribute>()?.Filter;
                    btnEdit.ButtonClick += (_, _) =>
                    {
                        if (Record == null) return;

                        var path = new OpenFileDialog
                        {
                            Filter = string.IsNullOrWhiteSpace(filter) ? "Any(*.*)|*.*" : filter,
                            Multiselect = false,
                            CheckFileExists = true,
                            RestoreDirectory = true
                        };
                        if (path.ShowDialog() != DialogResult.OK)
                            return;
                        Record.SetValue(uploadProperty.Name, path.FileName);
                    };
                }
                else
                {
                    btnEdit.ButtonClick += (_, _) =>
                    {
                        if (Record == null) return;

                        var path = new FolderBrowserDialog
                        {
                            ShowNewFolderButton = true
                        };
                        if (path.ShowDialog() != DialogResult.OK)
                            return;
                        Record.SetValue(uploadProperty.Name, path.SelectedPath);
                    };
                }

                btnEdit.DataBindings.Clear();
                btnEdit.DataBindings.Add("EditValue",
                    Record,
                    uploadProperty.Name,
                    true,
                    DataSourceUpdateMode.OnPropertyChanged);
            }
            
            
            // Custom controls from the options: the key is the field name, and the value gives the
            // control and the control property bound to that field.
            foreach (var cc in Options.CustomControls)
            {
                var field = retrieveFieldsParameters.FirstOrDefault(f => f.FieldName == cc.Key);
                if (field != null)
                    retrieveFieldsParameters.Remove(field);
                retrieveFieldsParameters.Add(new RetrieveFieldParameters
                {
                    FieldName = cc.Key,
                    ControlForField = cc.Value.Control
                });
                cc.Value.Control.DataBindings.Clear();
                cc.Value.Control.DataBindings.Add(cc.Value.PropertyName,
                    Record,
                    cc.Key,
                    true,
                    DataSourceUpdateMode.OnPropertyChanged);
            }
            
            // Memo editing applies when UseMemo's Value is true. Popup selects a drop-down memo
            // with a 640 by 320 popup instead of an inline multi-line box.
            foreach (var memoProperty in typeof(T).GetProperties().Where(w => w.GetCustomAttribute<UseMemoAttribute>() != null && w.GetCustomAttribute<UseMemoAttribute>()!.Value).ToList())
            {
                var field = retrieveFieldsParameters.FirstOrDefault(f => f.FieldName == memoProperty.Name);
                if (field != null)
                    retrieveFieldsParameters.Remove(field);
                
                BaseEdit memoEdit;
                if (!memoProperty.GetCustomAttribute<UseMemoAttribute>()!.Popup)
                    memoEdit = new MemoEdit();
                else
                {
                    memoEdit = new MemoExEdit();
                    ((MemoExEdit)memoEdit).Properties.PopupFormSize = new Size(640, 320);
                    ((MemoExEdit)memoEdit).Properties.ShowIcon = false;
                }
                retrieveFieldsParameters.Add(new RetrieveFieldParameters
                {
                    FieldName = memoProperty.Name,
                    ControlForField = memoEdit
                });
                memoEdit.DataBindings.Clear();
                memoEdit.DataBindings.Add("EditValue",
                    Record,
                    memoProperty.Name,
                    true,
                    DataSourceUpdateMode.OnPropertyChanged);
            }

            // The exclusion entries come first in the combined list, followed by every generated
            // override.
            customListParameters.AddRange(retrieveFieldsParameters);
            DataLayout.RetrieveFields(new RetrieveFieldsParameters
            {
                ColumnCount = 1,
                DataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged,
                CustomListParameters = customListParameters
            });



            foreach (var property in typeof(T).GetProperties())
            {
                // Captions lose any "#" characters. Items inside a plain group that is not a tab
                // page use the Display ShortName when one is set.
                var item = DataLayout.GetItemByFieldName(property.Name);
                if (item != null)
                {
                    item.Text = item.Text.Replace("#","").Trim();
                    var parent = item.Parent;
                    if (parent != null && !parent.IsInTabbedGroup)
                    {
                        if (parent.IsGroup)
                        {
                            var shortName = property.GetCustomAttribute<DisplayAttribute>()?.ShortName;
                            if (!string.IsNullOrWhiteSpace(shortName))
                                item.Text = shortName;
                        }
                    }
                }

                var control = DataLayout.GetControlByFieldName(property.Name);
                if (control != null)
                {
                    // Mouse wheel changes are turned off so that scrolling the card does not
                    // change values, and text is left-aligned.
                    if (control is BaseEdit baseEdit)
                    {
                        baseEdit.Properties.AllowMouseWheel = false;
                        baseEdit.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
                    }

                    // Dates may be left empty and are then shown blank. The text box is hidden, so
                    // a date is picked from the drop-down that opens on a single click.
                    if (control is DateEdit dateEdit)
                    {
                        dateEdit.Properties.AllowNullInput = DefaultBoolean.True;
                        dateEdit.Properties.NullText = string.Empty;
                        dateEdit.Properties.NullDate = null;
                        dateEdit.Properties.ShowDropDown = ShowDropDown.SingleClick;
                        dateEdit.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
                    }
                }
            }

            foreach (var tg in DataLayout.Items.OfType<TabbedGroup>())
            {
                // Inside tab pages, captions size to their own text rather than aligning across
                // the group.
                foreach (LayoutGroup tp in tg.TabPages)
                {
                    tp.OptionsItemText.TextAlignMode = TextAlignModeGroup.AutoSize;
                }
            }

            foreach (var roProp in Options.ReadOnlyProperties)
            {
                // Only editors derived from BaseEdit can be made read-only this way; names without
                // such an editor are skipped.
                var baseEdit = DataLayout.GetControlByFieldName(roProp) as BaseEdit;
                if (baseEdit != null)
                    baseEdit.ReadOnly = true;
            }
            
            // A non-editable card makes the fields and the footer read-only and disables every
            // action that writes.
            if (!Options.Editable)
            {
                DataLayout.OptionsView.IsReadOnly = DefaultBoolean.True;
                Footer.FooterLayoutCtrl.OptionsView.IsReadOnly = DefaultBoolean.True;
                SaveBtn.Enabled = DeleteBtn.Enabled = CommitBtn.Enabled = RollbackBtn.Enabled = CopyBtn.Enabled = false;
            }
            DataLayout.EndUpdate();
            DataLayout.BringToFront();
        }
        /// <summary>
        /// Reloads a saved record, optionally within a transaction, and skips records with an Id
        /// below 1. A missing row becomes a LockingException. Any failure here is logged and shown,
        /// and the card is closed instead of the error propagating.
        /// </summary>
        protected async Task ReadRecordAsync(IDbTransaction? transaction = null)
        {
            if (Record == null || Record.Id < 1)
                return;
            try
            {
                var rec = await Crud.GetAsync(Record.Id, transaction);
                if (rec is null)
                    throw new LockingException();

                // The fetched values are applied with CopyClass to the Record object the editors
                // are bound to, rather than replacing that object.
                rec.CopyClass(Record);
            }
            catch(Exception e)
            {
                Program.Log.Error(e);
                XtraMessageBox.Show(e.Message,"Ошибка чтения записи",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }
        
        /// <summary>
        /// Reloads every add-on for the record's Id in the given transaction. As in
        /// ReadRecordAsync, an error is reported and the card is closed.
        /// </summary>
        protected async Task ReadRecordsAddAsync(IDbTransaction? transaction = null)
        {
            if (Record == null || Record.Id < 1)
                return;
            try
            {
                foreach (var recAdd in RecordAdds)
                {
                    await recAdd.LoadAsync(Record.Id, transaction);
                }
            }
            catch(Exception e)
            {
                Program.Log.Error(e);
                XtraMessageBox.Show(e.Message,"Ошибка чтения дополнительных свойств",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }
        
        /// <summary>
        /// Applies Options.DefaultValues to a new record only (Id 0 or less). FormOnLoad calls it
        /// after SetDefaultRecordValues, so these values win over attribute-driven defaults.
        /// </summary>
        protected virtual void SetDefaultRecordValuesFromOptions()
        {
            if (Record is not { Id: <= 0 })
                return;
            foreach (var value in Options.DefaultValues)
            {
                Record.SetValue(value.Key,value.Value);
            }
        }
        
        protected virtual async Task SetDefaultRecordValues()
        {
            // A copy (InitialRecord is its source) holds its source's values: defaults are for a blank record.
            if (Record is not { Id: <= 0 } || Options.InitialRecord is not null)
                return;
            // Fills properties marked with DefaultValueName. Each name is looked up first among
            // the computed values here, then among the UsersDefaultValueModel properties of the
            // current user's row; an unknown name throws ArgumentException.
            var staticDict = new Dictionary<string, object?>
            {
                { "Now", DateTime.Now.Trunc() },
                { "UserId", Program.CurrentUser!.Id },
                { "BossBasis", "устава" },
            };
            var defaultValueNames = typeof(T).GetProperties()
                .Where(w => !string.IsNullOrWhiteSpace(w.GetCustomAttribute<DefaultValueNameAttribute>()?.Name))
                .ToList();
            if (defaultValueNames.Any())
            {
                var userDefaultValues = (await UiExts.GetCrudService<UsersDefaultValueModel>()
                        .GetListAsync("UserId = @Id", Program.CurrentUser))
                    .FirstOrDefault();

                // When a lane is found, the lane, its address and the address's laboratory become
                // defaults, together with the next claim number for that laboratory.
                var lane = await ResolveDefaultLaneAsync(userDefaultValues);
                if (lane is not null)
                {
                    staticDict.Add("LaboratoryLaneId", lane.Id);
                    staticDict.Add("LaboratoryAddressId", lane.LaboratoryAddressId);

                    var address = await UiExts.GetCrudService<LaboratoryAddressModel>()
                        .GetAsync(lane.LaboratoryAddressId);
                    staticDict.Add("LaboratoryId", address.LaboratoryId);

                    await using SqlConnection db = new SqlConnection(Program.LocalSettings.ConnectionString);
                    const string checkField = "DocClaimNo";
                    const string tableName = "doc_claims";
                    const string likeField = "LaboratoryId";
                    // The next number is the largest No among this laboratory's doc_claims rows
                    // plus one: a maximum of 41 gives 42, and with no rows isnull gives 0, so the
                    // default is 1. The address object supplies @LaboratoryId.
                    var no = await db.ExecuteScalarAsync<int>($"SELECT isnull(max(No), 0) FROM {tableName} where {likeField} = @{likeField} ", address);
                    staticDict.Add(checkField, no + 1);
                }
                else
                {
                    // Without a lane these names still resolve, to null, so the loop below does
                    // not throw for them.
                    staticDict.Add("LaboratoryAddressId", null);
                    staticDict.Add("LaboratoryLaneId", null);
                    staticDict.Add("LaboratoryId", null);
                    staticDict.Add("DocClaimNo", null);
                }

                foreach (var defaultValueName in defaultValueNames)
                {
                    var valueName = defaultValueName.GetCustomAttribute<DefaultValueNameAttribute>()?.Name;
                    if (string.IsNullOrWhiteSpace(valueName)) continue;

                    var defaultValueProperty = typeof(JalriTo.UsersDefaultValueModel).GetProperty(valueName);

                    // A name found among the computed values takes the computed value. A user-row
                    // name leaves the property unchanged when the user has no defaults row.
                    if (staticDict.ContainsKey(valueName))
                        Record.SetValue(defaultValueName.Name, staticDict[valueName]);
                    else if (defaultValueProperty != null)
                    {
                        if (userDefaultValues != null)
                        {
                            Record.SetValue(defaultValueName.Name, userDefaultValues.GetValue(valueName));
                        }
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"Указанное для {typeof(T).Name}.{defaultValueName.Name} имя значения по умолчанию {valueName} не найдено!");
                    }
                }
            }
        }

        /// <summary>
        /// Picks the lane stored in the user's defaults if there is one. Otherwise, and only for a
        /// user with exactly one laboratory, it takes the first lane by Id of that laboratory's
        /// first address by Id. In any other case it returns null.
        /// </summary>
        private async Task<LaboratoryLaneModel?> ResolveDefaultLaneAsync(UsersDefaultValueModel? userDefaultValues)
        {
            var labLaneCrud = UiExts.GetCrudService<JalriTo.Laboratory.LaboratoryLaneModel>();

            if (userDefaultValues?.LaboratoryLaneId is not null)
                return await labLaneCrud.GetAsync(userDefaultValues.LaboratoryLaneId.Value);

            if (Program.CurrentUser!.Laboratories.Count != 1)
                return null;

            var laboratoryId = Program.CurrentUser.Laboratories.Single();
            var firstAddress = (await UiExts.GetCrudService<LaboratoryAddressModel>()
                .GetListAsync(" LaboratoryId = @laboratoryId ", new { laboratoryId },
                    orderBy: " x.Id asc ", useView: true)).FirstOrDefault();
            if (firstAddress is null)
                return null;

            return (await labLaneCrud.GetListAsync(
                " LaboratoryAddressId = @Id ", firstAddress, orderBy: " x.Id asc ", useView: true)).FirstOrDefault();
        }

        /// <summary>
        /// Overridable hook called during load, after the dialog is sized and before the record is
        /// read; empty here.
        /// </summary>
        protected virtual void SetFillParametersAction()
        {
        }
        
        /// <summary>
        /// Tabs and toolbar come first, then the data. An id card reads the record and add-ons; any
        /// other card fills defaults, then loads the add-ons of a saved record or fills them from
        /// InitialRecord for a new one. Change tracking is attached only afterwards, so loading and
        /// defaults do not mark the card as changed.
        /// </summary>
        private async void FormOnLoad(object? sender, EventArgs e)
        {
            await BeforeFormOnLoadAsync();
            SetFilesTab();
            SetParametersTab();
            SetToolbar();
            SetDialogSize();
            SetFillParametersAction();
            if (ShallLoadRecord)
            {
                await ReadRecordAsync();
                await ReadRecordsAddAsync();
            }
            else
            {
                await SetDefaultRecordValues();
                SetDefaultRecordValuesFromOptions();
                if (Record is { Id: > 0 })
                {
                    await ReadRecordsAddAsync();
                }
                else
                {
                    // For a copy, InitialRecord holds the source Id; for a blank record it is
                    // null.
                    foreach (var recAdd in RecordAdds)
                    {
                        await recAdd.FillAsync(Options.InitialRecord);
                    }
                }
            }

            SetChangedEvent();
            SetDocumentToolbar();
            SetDocumentEditable();
            SetTitle();
            await AfterFormOnLoad();
        }

        /// <summary>
        /// Overridable hooks around loading; both do nothing here.
        /// </summary>
        protected virtual Task BeforeFormOnLoadAsync() => Task.CompletedTask;

        protected virtual Task AfterFormOnLoad() => Task.CompletedTask;
        
        /// <summary>
        /// Any property change of Record, or any list change in an add-on, marks the card as
        /// changed; add-on changes pass null event args.
        /// </summary>
        protected virtual void SetChangedEvent()
        {
            if (Record == null)
                return;
            Record.PropertyChanged += Record_PropertyChanged;
            foreach (var recAdd in RecordAdds)
            {
                recAdd.ListChanged += (sender, _) =>
                {
                    Record_PropertyChanged(sender: sender, null!);
                };
            }
        }

        /// <summary>
        /// The title is the business name of T followed by a detail. A saved record shows the
        /// property named by Options.Title (Name by default), or #Id when that value is empty; a
        /// new record shows the new-record text. Values over 50 characters are cut to 50 plus
        /// "...". A posted document (HeaderId above 0) also gets the posted suffix.
        /// </summary>
        protected virtual void SetTitle()
        {
            var title = UiExts.GetBusinessName(typeof(T));
            var propName = string.IsNullOrWhiteSpace(Options.Title) ? "Name" : Options.Title;
            string propValue = "";

            if (Exts.IsPropertyExists(typeof(T), propName) && Record.Id>0)
            {
                propValue = Convert.ToString(Record.GetValue(propName))!;
            }
            if(!string.IsNullOrWhiteSpace(propValue) && propValue.Length>50)
                propValue = propValue.Substring(0, 50) + "...";
            
            this.Text = string.IsNullOrWhiteSpace(propValue) ? $"{title}: {(Record.Id>0 ? ($"#{Record.Id}").Trim() : "новая запись")}" : $"{title}: {(Record.Id>0 ? ($"{propValue}").Trim() : "новая запись")}";
            if (typeof(T).IsSubclassOf(typeof(BaseDocModel)))
            {
                var headerId = (int?)Record.GetValue("HeaderId");
                if (headerId != null && headerId > 0)
                    this.Text += " проведен";
            }
        }
        
        /// <summary>
        /// Sets HasRecordChanged and adds " *" once to the title of a saved record. SetTitle
        /// rebuilds the title without it after a save, commit or rollback.
        /// </summary>
        public void Record_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            HasRecordChanged = true;
            if (Record.Id > 0 && !Text.Contains('*'))
                this.Text += " *";
        }

        /// <summary>
        /// Gathers two kinds of errors into one ValidationException. The first is a required lookup
        /// property whose int value is 0 or less, which the Required attribute alone lets through
        /// for an int. The second is every DataAnnotations error on all properties. Messages are
        /// joined with CR LF.
        /// </summary>
        protected virtual void ValidateRecord()
        {
            List<string> erList = new List<string>();
            if (Record != null)
            {
                foreach (var property in typeof(T).GetProperties().Where(w => 
                             w.GetCustomAttribute<SourceAttribute>()?.Type != null && 
                             w.GetCustomAttribute<RequiredAttribute>() != null).ToList())
                {
                    var value = Record.GetValue(property.Name);
                    if (value is int valueInt && valueInt <= 0)
                    {
                        var fieldName = property.GetCustomAttribute<DisplayAttribute>()?.Name;
                        if (string.IsNullOrWhiteSpace(fieldName))
                            fieldName = property.Name;
                        erList.Add($"Поле {fieldName} является обязательным");
                    }
                }
            }


            var results = new List<ValidationResult>();
            if (Validator.TryValidateObject(Record, new ValidationContext(Record), results, true) &&
                !erList.Any()) return;
            var ex = new ValidationException((string.Join("\r\n", results) + "\r\n" + 
                                              string.Join("\r\n",erList)).Trim());
            throw ex;
        }

        /// <summary>
        /// Writes nothing when the card is not editable. Otherwise an Id above 0 updates and any
        /// other Id inserts, storing the new Id on Record; SaveAsync's catches put it back if the
        /// transaction fails. RecordSaved is raised before the commit.
        /// </summary>
        protected virtual async Task SaveRecordAsync(IDbTransaction transaction)
        {
            if (!Options.Editable)
                return;
            if (Record.Id > 0)
            {
                await Crud.UpdateAsync(Record, transaction);
            }
            else
            {
                Record.Id = await Crud.InsertAsync(Record, transaction);
            }
            
            OnRecordSaved(new RecordIdEventArgs{ RecordId = Record.Id });
        }

        /// <summary>
        /// The designer sets KeyPreview, so Escape from any editor reaches this handler and closes
        /// the card through the usual prompt.
        /// </summary>
        protected virtual void FormOnKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CloseBtnOnItemClick(this, null);
            }
        }
        
        /// <summary>
        /// A derived card can veto a commit by returning false; the base card returns true.
        /// </summary>
        protected virtual Task<bool> CheckBeforeCommitAsync() => Task.FromResult(true);
        
        /// <summary>
        /// Posts a saved, unchanged document. The service is called by reflection: its runtime type
        /// must implement IBaseDocCrudService&lt;&gt;, and its CommitAsync must take the record Id
        /// and return a task whose Result is the new HeaderId. Writing that HeaderId to Record
        /// switches the toolbar, editors and title to the posted state.
        /// </summary>
        protected virtual async void CommitBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
                return;

            if (Record == null)
                return;
            if (Record.Id <= 0 || HasRecordChanged)
            {
                XtraMessageBox.Show("Сначала сохраните документ.", "Проведение", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!Crud.GetType().GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBaseDocCrudService<>)))
            {
                XtraMessageBox.Show($"{Crud.GetType().Name} не реализует {typeof(IBaseDocCrudService<>).Name}");
                return;
            }
            // Every exit after this point, the early returns included, passes through the finally
            // block, which hides the overlay.
            var handle = ShowLoadingPanel();
            try
            {
                
                if (!await CheckBeforeCommitAsync())
                    return;
                
                var methodInfo = Crud.GetType().GetMethod("CommitAsync");
                if (methodInfo == null) return;
                var invokeResult = (Task?)methodInfo.Invoke(Crud, [Record.Id]);
                if (invokeResult == null)
                    return;
                await invokeResult;
                // Result is read by reflection because the task is typed only as Task here, and it
                // is unboxed as an int.
                var headerId = (int)(invokeResult.GetValue("Result"));
                Record.SetValue("HeaderId", headerId);
                _isErrorOccured = false;
                HasRecordChanged = false;
                SetDocumentToolbar();
                SetDocumentEditable();
                SetTitle();
                OnDocumentCommited(new DocumentIdEventArgs
                {
                    RecordId = Record.Id,
                    HeaderId = headerId
                });
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка проведения документа", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }

        /// <summary>
        /// Undoes posting through RollbackAsync, called by reflection like CommitAsync. Its bool
        /// Result decides whether HeaderId is cleared; with false, HeaderId stays, but the rollback
        /// event is still raised with the current HeaderId.
        /// </summary>
        protected virtual async void RollbackBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
                return;
            if (Record is not { Id: > 0 })
                return;

            if (!Crud.GetType().GetInterfaces().Any(
                    x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IBaseDocCrudService<>)))
            {
                XtraMessageBox.Show($"{Crud.GetType().Name} не реализует {typeof(IBaseDocCrudService<>).Name}");
                return;
            }

            var handle = ShowLoadingPanel();
            try
            {
                var methodInfo = Crud.GetType().GetMethod("RollbackAsync");
                if (methodInfo == null) return;
                var invokeResult = (Task?)methodInfo.Invoke(Crud, [Record.Id]);
                if (invokeResult == null)
                    return;
                await invokeResult;

                if ((bool)invokeResult.GetValue("Result")!)
                {
                    Record.SetValue("HeaderId", null);
                }

                _isErrorOccured = false;
                HasRecordChanged = false;
                SetDocumentToolbar();
                SetDocumentEditable();
                SetTitle();
                OnDocumentRollbacked(new DocumentIdEventArgs()
                {
                    RecordId = Record.Id,
                    HeaderId = (int?)Record.GetValue("HeaderId")
                });
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка отката документа",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }
        
        /// <summary>
        /// A document counts as posted when HeaderId is above 0; a null or 0 HeaderId means not
        /// posted. When posted, only rollback is enabled; otherwise save, delete and commit are
        /// enabled and rollback is not.
        /// </summary>
        protected virtual void SetDocumentToolbar()
        {
            if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
                return;
            if (Record == null)
                return;
            var headerId = (int?)Record.GetValue("HeaderId");
            var commited = headerId != null && headerId > 0;
            SaveBtn.Enabled = !commited;
            DeleteBtn.Enabled = !commited;
            CommitBtn.Enabled = !commited;
            RollbackBtn.Enabled = commited;
        }
        
        /// <summary>
        /// Uses the same posted test as SetDocumentToolbar. A posted document makes the fields, the
        /// footer and every add-on read-only, and an unposted one makes them editable again.
        /// </summary>
        protected virtual void SetDocumentEditable()
        {
            if (!typeof(T).IsSubclassOf(typeof(BaseDocModel)))
                return;
            if (Record == null)
                return;
            var headerId = (int?)Record.GetValue("HeaderId");
            var readOnly = headerId != null && headerId > 0;
            DataLayout.OptionsView.IsReadOnly = readOnly ? DefaultBoolean.True : DefaultBoolean.False;
            Footer.FooterLayoutCtrl.OptionsView.IsReadOnly = readOnly ? DefaultBoolean.True : DefaultBoolean.False;
            foreach (var recAdd in RecordAdds)
            {
                recAdd.SetEditable(!((int?)Record.GetValue("HeaderId") > 0));
            }
        }

        /// <summary>
        /// Возвращает запись и строки параметров в состояние до неуспешного сохранения:
        /// идентификаторы и версии.
        /// </summary>
        private void RestoreLocalRecordsAfterSaveError(
            int? versionBeforeSave,
            int idBeforeSave,
            IReadOnlyCollection<(BaseEntityParameterModel row, int Id, int MasterId, int? OptimisticLockField)> rowsBeforeSave)
        {
            // Example: a new record inserted as Id 57 whose add-on save then fails gets Id 0 back,
            // so the next save inserts again instead of updating a row that the rollback removed.
            if (Record != null)
            {
                Record.OptimisticLockField = versionBeforeSave;
                Record.Id = idBeforeSave;
            }

            foreach (var (row, id, masterId, version) in rowsBeforeSave)
            {
                row.Id = id;
                row.MasterId = masterId;
                row.OptimisticLockField = version;
            }
        }
    }
