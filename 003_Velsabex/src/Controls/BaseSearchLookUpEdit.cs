/*
 * Binds a DevExpress search lookup editor to a list of models of type T, loaded through an
 * optional CRUD service and configured by an options object. The constructor sets up the buttons
 * and the add-new handler. When the window handle is created, the context menu is filled and
 * LoadDataAsync runs. That load replaces the bound list, rebuilds and hides columns, then applies
 * sorting. The open button, add-new flow and copy menu open record forms either modally or inside
 * the main form. After a save or delete they reload or patch the bound list. IsDataLoaded and
 * DataLoaded report the end of each load attempt, including failed loads and loads with no
 * service.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using DevExpress.Data;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Editors;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraLayout;
using System.ComponentModel;
using System.Reflection;

namespace Velsabex.Controls;

/// <summary>
/// Settings read by the editor at construction, on each load and on each column rebuild; SetColumns
/// and ClearData also write back into Hidden and QueryConditions.
/// </summary>
public class BaseSearchLookUpEditOptions<T> where T : BaseModel
{
    /// <summary>
    /// Copied into the editor's ValueMember in the constructor; the open button only acts when the
    /// selected value is an int.
    /// </summary>
    public string ValueMember { get; set; } = "Id";
    public string DisplayMember { get; set; } = "Name";
    public string NullText { get; set; } = string.Empty;
    public Dictionary<string, ColumnSortOrder> Sort { get; set; } = [];
    public bool Editable { get; set; } = true;
    public bool ShowAddBtn { get; set; } = true;
    public bool ShowOpenBtn { get; set; } = true;
    public bool ShowRecordFormAsDialog { get; set; } = true;
    public Type? EditForm { get; set; }
    public Type? ViewForm { get; set; }
    /// <summary>
    /// Each pair is written into a new record form's DefaultValues with AddOrUpdate before that
    /// form is shown.
    /// </summary>
    public Dictionary<string, object?> RecordDefaultValues { get; set; } = [];
    public List<string> ColumnOrder { get; set; } = [];

    public IBaseCrudService<T>? CrudService { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until set; ClearData overwrites it, and every
    /// GetDataAsync passes it to GetListAsync.
    /// </summary>
    public string QueryConditions { get; set; }
    public Dictionary<string, object?> QueryParameters { get; set; } = [];
    /// <summary>
    /// Grows over time: SetColumns adds every non-browsable or invisible-marked property name, plus
    /// Created and CreatedBy, on each call; being a set, repeated calls add nothing twice.
    /// </summary>
    public HashSet<string> Hidden { get; set; } = [];
    //загружать данные при открытии попапа
    public bool LoadDataOnPopup { get; set; }
    /// <summary>
    /// Field name of the column forced to visible index 0 after ColumnOrder has been applied.
    /// </summary>
    public string? LeadPropertyName { get; set; }
}

public class BaseSearchLookUpEdit<T> : SearchLookUpEdit, IAsyncLoadControl where T : BaseModel
{
    protected EditorButtonImageOptions OpenRecordBtn = new()
    {
        Image = ImageResourceCache.Default.GetImage("images/actions/open_16x16.png")
    };
    /// <summary>
    /// Remains the editor's Properties.DataSource for its whole life; loads swap this source's
    /// DataSource instead of rebinding the editor.
    /// </summary>
    protected readonly BindingSource BindingSource = new();
    /// <summary>
    /// Created disabled and hidden, and exposed to subclasses so they can enable it.
    /// </summary>
    protected EditorButton? ExtraBtn;
    protected ContextMenuStrip InnerContextMenu = new();

    public BaseSearchLookUpEditOptions<T> Options { get; set; }
    /// <summary>
    /// Set to true by the first load attempt of any outcome; no shown code resets it.
    /// </summary>
    public bool IsDataLoaded { get; private set; }
    public event EventHandler? DataLoaded;

    private void MarkDataLoaded()
    {
        IsDataLoaded = true;
        DataLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A null options argument falls back to a default options object, so Options is never null
    /// after this line.
    /// </summary>
    public BaseSearchLookUpEdit(BaseSearchLookUpEditOptions<T>? options = null)
    {
        Options = options ?? new BaseSearchLookUpEditOptions<T>();

        BindingSource.DataSource = new BindingList<T>();
        Properties.DataSource = BindingSource;
        Properties.ValueMember = Options?.ValueMember ?? "Id";
        Properties.DisplayMember = Options?.DisplayMember ?? "Name";
        Properties.NullText = Options?.NullText ?? string.Empty;
        ((System.ComponentModel.ISupportInitialize)(Properties)).BeginInit();

        // Glyph button that is enabled, visible and on the right, showing OpenRecordBtn's image;
        // its click opens the selected record.
        EditorButton openBtn = new(ButtonPredefines.Glyph, "", -1, true, true, false,
            OpenRecordBtn, new KeyShortcut(Keys.None), new SerializableAppearanceObject(),
            new SerializableAppearanceObject(), new SerializableAppearanceObject(), new SerializableAppearanceObject(),
            "Открыть карточку", null, null, ToolTipAnchor.Default);
        openBtn.Click += OpenBtnOnClick;

        ExtraBtn = new EditorButton(ButtonPredefines.Glyph, "", -1, false, false, false, null, new KeyShortcut(Keys.None),
            new SerializableAppearanceObject(), new SerializableAppearanceObject(),
            new SerializableAppearanceObject(), new SerializableAppearanceObject(),
            "Экстра действие", null, null, ToolTipAnchor.Default);

        // Order is the dropdown arrow, then the open button, then the extra button.
        Properties.Buttons.AddRange(
        [
            new() { Kind = ButtonPredefines.Combo },
            openBtn,
            ExtraBtn,
        ]);

        ((System.ComponentModel.ISupportInitialize)Properties).EndInit();

        // Both flags are cleared so the button can neither be seen nor triggered by its shortcut.
        if (!Options.ShowOpenBtn)
        {
            openBtn.Visible = false;
            openBtn.Enabled = false;
        }
        //если можно редактировать, нужно показать добавление записи кнопкой
        if (Options.Editable && Options.ShowAddBtn)
        {
            Properties.ShowAddNewButton = true;
            // In dialog mode, args is settled after the form closes. No record means the value is
            // cleared and the list reloaded. A positive Id means the record is fetched, appended
            // and selected. Any other Id cancels the add.
            AddNewValue += async (_, args) =>
            {
                // A null form means no form type fits; the handler returns and leaves args
                // untouched.
                var form = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService);
                if (form == null) return;

                if (Options.RecordDefaultValues is not null)
                {
                    foreach (var key in Options.RecordDefaultValues)
                    {
                        form.Options.DefaultValues.AddOrUpdate(key.Key, key.Value);
                    }
                }

                //закроется только по нажатию кнопки сохранения/удаления или Escape
                if (Options.ShowRecordFormAsDialog)
                {
                    form.ShowDialog();

                    //нажали Escape, запись может была сохранена/удалена ранее
                    if (form.Record == null)
                    {
                        EditValue = null;
                        await LoadDataAsync();
                        return;
                    }
                    //выбираем созданную запись, если она была создана
                    if (form.Record.Id > 0)
                    {
                        // Appending the single fetched record lets EditValue resolve the new Id
                        // without reloading the whole list.
                        await AddNewRecordToSource(form.Record.Id);
                        args.NewValue = form.Record.Id;
                        args.Cancel = false;
                        EditValue = form.Record.Id;
                    }
                    //запись была не сохранена
                    else args.Cancel = true;
                }
                //обычная форма, подписываемся на события
                else
                {
                    // The new GUID in the key makes each add open a separate form, even for the
                    // same type.
                    Program.MainForm.OpenForm(form, $"{form.GetType().Name}_{typeof(T).Name}_{Guid.NewGuid():N}");

                    // Non-modal path: the result arrives only through these events, so selection
                    // happens whenever the user saves.
                    form.RecordSaved += async (_, recordIdEventArgs) =>
                    {
                        if (recordIdEventArgs.RecordId > 0)
                        {
                            await AddNewRecordToSource(recordIdEventArgs.RecordId);
                            args.NewValue = recordIdEventArgs.RecordId;
                            args.Cancel = false;
                            EditValue = recordIdEventArgs.RecordId;
                        }
                        else
                        {
                            args.Cancel = true;
                        }
                    };
                    // A deletion clears the selection and reloads, since the deleted record may
                    // already be in the list.
                    form.RecordDeleted += async (_, _) =>
                    {
                        EditValue = null;
                        await LoadDataAsync();
                    };
                }
            };

        }

        // Loading waits for the handle so the popup view and columns exist when SetColumns runs.
        HandleCreated += OnHandleCreated;
    }

    /// <summary>
    /// Assumes CrudService is set, since callers only reach this after a form built from it saved a
    /// record.
    /// </summary>
    protected async Task AddNewRecordToSource(int id)
    {
        var item = await Options.CrudService!.GetAsync(id);
        //если запрос вернет пусто, добавлять нельзя
        if (item == null) return;

        // BeginUpdate/EndUpdate bracket the change so the editor refreshes once.
        BeginUpdate();
        BindingSource.Add(item);
        EndUpdate();
    }

    /// <summary>
    /// Removes the first row whose Id matches. For example, with Ids [3, 7, 9], id 7 removes index
    /// 1, and id 5 finds -1 and changes nothing. Errors are logged, never rethrown.
    /// </summary>
    protected void DeleteRecordFromSource(int id)
    {
        try
        {
            int itemIndex = BindingSource.List.Cast<T>().ToList().FindIndex(x => x.Id == id);
            if (itemIndex < 0) return;

            BeginUpdate();
            BindingSource.RemoveAt(itemIndex);
            EndUpdate();
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }

    /// <summary>
    /// Data comes first so PopulateViewColumns sees the new fields, and columns are rebuilt before
    /// SetSort looks them up by name.
    /// </summary>
    public async Task LoadDataAsync()
    {
        await GetDataAsync();
        SetColumns();
        SetSort();
    }

    /// <summary>
    /// Runs once per handle creation, only when adding is allowed; it adds a Copy item and a
    /// right-click hook on the popup grid.
    /// </summary>
    protected virtual void FillContextMenu()
    {
        //чтобы потом отписаться они должны быть одни и те же, иначе при каждом создании формы будет подписка
        EventHandler<RecordIdEventArgs>? recordSaved = null;
        EventHandler<RecordIdEventArgs>? recordDeleted = null;
        // Shared by both handlers below: the MouseUp handler stores the right-clicked row, and the
        // Copy item reads it.
        object? clickedRowData = null;
        // Copy fetches a copy of the clicked record and opens it modally. InitialRecord is set to
        // the source Id, and the list reloads after a save or delete.
        InnerContextMenu.Items.Add("Скопировать", ImageResourceCache.Default.GetImage("office2013/edit/copy_16x16.png"), async (_, _) =>
        {
            if (Options.CrudService == null) return;
            if (!Options.Editable || !Options.ShowAddBtn) return;
            if (clickedRowData is not BaseModel record) return;

            var copyRecord = await Options.CrudService.GetCopyAsync(record.Id);
            var form = UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, copyRecord,
                new BaseRecordFormOptions { Editable = Options.Editable, InitialRecord = record.Id });
            if (form == null) return;

            // With ??= the same delegate instance is reused for every copy instead of a fresh
            // closure per click.
            form.RecordSaved += recordSaved ??= async (_, _) => await LoadDataAsync();
            form.RecordDeleted += recordDeleted ??= async (_, _) => await LoadDataAsync();
            form.ShowDialog();
        });

        // The menu opens only for right-clicks landing on a row; that row is focused first so the
        // highlight matches clickedRowData.
        Properties.View.MouseUp += (s, e) =>
        {
            if (e.Button != MouseButtons.Right) return;

            if (s is not DevExpress.XtraGrid.Views.Grid.GridView view) return;
            GridHitInfo hi = view.CalcHitInfo(e.Location);
            if (!hi.InRow) return;

            view.FocusedRowHandle = hi.RowHandle;
            clickedRowData = view.GetRow(hi.RowHandle);
            InnerContextMenu.Show(MousePosition);
        };
    }

    /// <summary>
    /// The Popup handler is subscribed only after the first load finishes, so opening the popup
    /// earlier does not trigger a second load.
    /// </summary>
    private async void OnHandleCreated(object? sender, EventArgs e)
    {
        if (Options.Editable && Options.ShowAddBtn) FillContextMenu();

        await LoadDataAsync();
        //при открытии, данные могли поменяться после сохранения или удаления записи
        Popup += async (_, _) =>
        {
            // Column setup runs on every popup open, even when LoadDataOnPopup is false and no
            // reload happens.
            if (Options.LoadDataOnPopup) await LoadDataAsync();
            SetColumns();
        };
    }

    /// <summary>
    /// Adds a Refresh button to the right of the popup's Find button. With no layout found, the
    /// popup is returned unchanged. A layout without lciButtonFind throws.
    /// </summary>
    protected override PopupBaseForm CreatePopupForm()
    {
        var form = base.CreatePopupForm();
        var popup = form.Controls.OfType<SearchEditLookUpPopup>().FirstOrDefault();
        var popupLayout = popup?.Controls.OfType<LayoutControl>().FirstOrDefault();
        if (popupLayout is null) return form;
        var popupButton = (LayoutControlItem?)popupLayout.Items.FirstOrDefault(f => f.Name == "lciButtonFind");
        if (popupButton is null)
            throw new Exception("Не нашли кнопку Поиск на searchlookuppopup");

        SimpleButton stackButton = new()
        {
            Text = "Обновить"
        };
        stackButton.ToolTip = "Обновить список";
        stackButton.Name = "RefreshData";
        stackButton.StyleController = popupLayout;
        // Caps the new button at the Find button's size so both look alike.
        stackButton.MaximumSize = new Size(popupButton.Control.Size.Width, popupButton.Control.Size.Height);
        stackButton.Click += async (s, e) => await LoadDataAsync();
        popupLayout.Controls.Add(stackButton);
        var stackLayout = popupLayout.Root.AddItem();
        stackLayout.Control = stackButton;
        stackLayout.TextAlignMode = TextAlignModeItem.CustomSize;
        stackLayout.Name = "layoutCtrlItm";
        stackLayout.TextSize = new Size(0, 0);
        stackLayout.TextVisible = false;
        stackLayout.Move(popupButton, DevExpress.XtraLayout.Utils.InsertType.Right);
        return form;
    }

    /// <summary>
    /// Acts only when EditValue is an int; a null or other value type opens nothing.
    /// </summary>
    private async void OpenBtnOnClick(object? sender, EventArgs e)
    {
        int id;
        if (EditValue is int value)
        {
            id = value;
        }
        else return;

        var formOptions = new BaseRecordFormOptions { Editable = Options.Editable };
        // ViewForm takes priority; EditForm is used only when no view form type is set.
        var form = Options.ViewForm != null
            ? UiExts.GetRecordForm<T>(Options.ViewForm, Options.CrudService, id, formOptions)
            : UiExts.GetRecordForm<T>(Options.EditForm, Options.CrudService, id, formOptions);
        // GetRecordForm can return null when no form type fits; nothing is opened then.
        if (form == null) return;
        // Reapplied on the form's own options after construction, so Options.Editable wins over
        // whatever the form set up.
        form.Options.Editable = Options.Editable;

        // After the dialog, a null Record means the record was deleted, so the value is cleared;
        // the list always reloads because the display text may have changed.
        if (Options.ShowRecordFormAsDialog)
        {
            form.ShowDialog();
            //после удаления сделать форму пустой
            if (form.Record == null) EditValue = null;
            //может сохранилось с другим именем, перезагружаем
            await LoadDataAsync();
        }
        else
        {
            // The key includes the record Id, unlike the add flow's GUID.
            Program.MainForm.OpenForm(form, $"{form.GetType().Name}_{typeof(T).Name}_{id}");

            //могли поменять описание
            form.RecordSaved += async (_, _) => await LoadDataAsync();
            form.RecordDeleted += async (_, _) =>
            {
                EditValue = null;
                await LoadDataAsync();
            };
        }
    }
    #region Data loading
    /// <summary>
    /// With no service, the current list is kept and loading is still marked done. On failure, the
    /// error is logged and shown, and the previous list stays bound. The finally block marks
    /// loading done in every case.
    /// </summary>
    protected virtual async Task GetDataAsync()
    {
        if (Options.CrudService == null)
        {
            MarkDataLoaded();
            return;
        }

        try
        {
            IEnumerable<T> data = await Options.CrudService.GetListAsync(Options.QueryConditions, Options.QueryParameters);
            // A new BindingList replaces the old one wholesale rather than merging rows.
            BindingList<T> bindingList = new(data.ToList());
            BeginUpdate();
            BindingSource.DataSource = bindingList;
            EndUpdate();
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            XtraMessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            MarkDataLoaded();
        }
    }

    /// <summary>
    /// Stops at the first key with no matching column, so later entries are skipped. For example,
    /// {Name: Ascending, Missing: Descending, Code: Ascending} sorts Name only.
    /// </summary>
    private void SetSort()
    {
        if (Options?.Sort == null) return;

        foreach (var column in Options.Sort)
        {
            var gridCol = Properties?.View?.Columns[column.Key];
            if (gridCol == null) return;

            gridCol.SortOrder = column.Value;
        }
    }

    /// <summary>
    /// Empties the list and selection at once without querying. forceEmpty stores the always-false
    /// condition 1=0 for later loads; otherwise conditions become an empty string. IsDataLoaded is
    /// left as it was.
    /// </summary>
    public void ClearData(bool forceEmpty = false)
    {
        Options.QueryConditions = forceEmpty ? " 1=0 " : "";
        BindingSource.DataSource = new BindingList<T>();
        EditValue = null;
    }

    private void SetColumns()
    {
        //обновили колонки, если добавилась колонка с использованием расширения
        Properties.PopulateViewColumns();
        //скроем технические колонки
        List<string> props = typeof(T).GetProperties().Where(w => w.GetCustomAttribute<BrowsableAttribute>() is { Browsable: false } ||
                                                                  w.GetCustomAttribute<ColumnInvisibleAttribute>() is { ColumnInvisible: true })
            .Select(s => s.Name).ToList();
        // Created and CreatedBy are hidden for every model type, whatever their attributes.
        props.AddRange(["Created", "CreatedBy"]);

        // Guards against a caller that assigned null to Hidden.
        Options.Hidden ??= new HashSet<string>();
        foreach (var prop in props)
        {
            if (!Options.Hidden.Contains(prop))
            {
                Options.Hidden.Add(prop);
            }
        }

        //скрыли колонки
        foreach (string col in Options.Hidden)
        {
            // Names with no matching column are skipped silently.
            var c = Properties.View.Columns.ColumnByFieldName(col);
            if (c != null) c.Visible = false;
        }

        var idColumn = Properties.View.Columns.ColumnByFieldName("Id");
        if (idColumn != null) idColumn.MaxWidth = 60;

        //если заданы порядковые номера, попробуем их применить
        if (Options.ColumnOrder is not null and { Count: > 0 })
        {
            // The index advances only for visible columns, so hidden ones leave no gaps. For
            // example, ColumnOrder [Code, Created, Name] with Created hidden gives Code 0 and Name
            // 1.
            int col1 = 0;
            foreach (string colName in Options.ColumnOrder)
            {
                var c = Properties.View.Columns.ColumnByFieldName(colName);
                if (c?.Visible == true) c.VisibleIndex = col1++;
            }
        }

        //ведущая колонка становится первой
        if (!string.IsNullOrWhiteSpace(Options.LeadPropertyName))
        {
            // Applied after ColumnOrder, so the lead column ends up first even if ColumnOrder
            // placed it elsewhere.
            var c = Properties.View.Columns.ColumnByFieldName(Options.LeadPropertyName);
            if (c != null) c.VisibleIndex = 0;
        }
    }
    #endregion        
}
