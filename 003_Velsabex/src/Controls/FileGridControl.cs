/*
 * Shows the file records selected by a fixed query condition and parameter object in a DevExpress
 * grid, with a thumbnail column. Users can add, replace, retype, rotate, delete, view, open
 * externally and export those files. RefreshAsync reloads BindingList through FilesCrudService,
 * and the grid sees that list through BindingSource. Adding runs every file through AddFilesAsync
 * inside one SQL transaction, and OnNewFilesAsync subscribers get that same uncommitted
 * transaction. Deleting calls OnBeforeFileDelete handlers inside the delete transaction and
 * removes stored bodies from disk only after commit. The IsReady delegate can block every add
 * path, and viewer tabs opened from one control share the document group kept in _docGroupGuid.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Velsabex.Forms.Utils.Viewers;
using JalriTo;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using DevExpress.Data;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Container;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DxPdfLib;
using Velsabex.Properties;

namespace Velsabex.Controls;

public class FileGridControl : XtraUserControl
{
    /// <summary>
    /// Handlers get the file id and the open delete transaction. DeleteBtn_ItemClick awaits them
    /// one at a time before that row's delete, so their database work commits or rolls back
    /// together with it.
    /// </summary>
    public delegate Task BeforeFileDelete(int fileId, IDbTransaction transaction);

    /// <summary>
    /// Handlers get every file added by one AddFilesAsync call, together with its still-uncommitted
    /// transaction. The commit happens only after all handlers have finished.
    /// </summary>
    public delegate Task NewFilesAddedAsync(List<FileModel> files, IDbTransaction transaction);

    public event NewFilesAddedAsync? OnNewFilesAsync;
    public event BeforeFileDelete? OnBeforeFileDelete;

    /// <summary>
    /// Serves as both the grid row height and the fixed thumbnail column width, so thumbnail cells
    /// are 128 by 128 pixels.
    /// </summary>
    private const int RowImageHeight = 128;

    /// <summary>
    /// Filter used when the Arhive type is not available. OpenFileFilterFor builds the ZIP variant
    /// from the same extensions.
    /// </summary>
    private const string BaseOpenFileFilter =
        "Поддерживаемые форматы (Excel, Word, Pdf, Image, Шумомер)|*.xls;*.xlsx;*.doc;*.docx;*.pdf;*.jpg;*.jpeg;*.png;*.dcr";

    /// <summary>
    /// Each control owns its own service, and every database read and write here goes through it.
    /// </summary>
    private readonly FilesCrudService _crud = new();
    /// <summary>
    /// The condition text and its parameter object are passed unchanged to GetListAsync on every
    /// refresh. Together they decide which records the grid lists.
    /// </summary>
    private readonly string _conditions;
    private readonly object _parameters;

    /// <summary>
    /// Type given to each newly added file unless its MIME type selects Decibelmeter. It is also
    /// the preselected answer in the type dialog.
    /// </summary>
    private readonly FileType _defaultFileType;
    /// <summary>
    /// Guid of the main-form document group that holds viewer tabs opened here. OpenForm sets it
    /// and CloseAllFilesViewers reads it.
    /// </summary>
    private string? _docGroupGuid;

    /// <summary>
    /// Sits between BindingList and the grid. Deletes remove rows through it so the grid drops them
    /// one by one.
    /// </summary>
    protected BindingSource BindingSource;
    /// <summary>
    /// In-memory rows. RefreshAsync refills this list, AddFilesAsync appends to it, and thumbnail
    /// lookup searches it by Id.
    /// </summary>
    public readonly BindingList<FileModel> BindingList = [];

    /// <summary>
    /// Types offered by the type-change dialog. If the set contains Arhive, .zip is allowed in the
    /// open-dialog filter and in the clipboard filter.
    /// </summary>
    private readonly HashSet<FileType> _availableFileTypesNames;
    /// <summary>
    /// Drop-down menus built in FileGridControl_Load. Each holds one clipboard item.
    /// </summary>
    private PopupMenu? _addBtnPopUpMenu;
    private PopupMenu? _ocrBtnPopUpMenu;

    /// <summary>
    /// если задан, то проверяется что событие можно обработать: например перед добавлением файлов из каждбоард
    /// мы должны проверить что запись не новая и можно прикрепить к ней файл
    /// </summary>
    public Func<bool>? IsReady;

    /// <summary>
    /// Creates only the designer layout and leaves the query fields and type set unassigned.
    /// </summary>
    public FileGridControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A null availableFileTypesNames becomes an empty set, so the type dialog offers nothing and
    /// ZIP stays excluded. ThisIsPhotoBtn is kept off the toolbar and disabled, which also makes
    /// the Z shortcut in GridVw_KeyDown return early.
    /// </summary>
    public FileGridControl(string conditions, object parameters,
        HashSet<FileType>? availableFileTypesNames = null, FileType defaultFileType = FileType.Other)
    {
        InitializeComponent();
        _conditions = conditions;
        _parameters = parameters;
        _defaultFileType = defaultFileType;
        _availableFileTypesNames = availableFileTypesNames ?? [];

        ThisIsPhotoBtn.Visibility = BarItemVisibility.OnlyInMenu;
        ThisIsPhotoBtn.Enabled = false;
    }

    /// <summary>
    /// Adds an unbound Object column named Thumbnail in first position. Its cell values come from
    /// GridVw_CustomUnboundColumnData, not from FileModel properties.
    /// </summary>
    private GridColumn AddUnboundColumn(GridView view)
    {
        var column = new GridColumn();
        column.FieldName = "Thumbnail";
        column.Caption = "Миниатюра";
        column.UnboundType = DevExpress.Data.UnboundColumnType.Object;
        column.OptionsColumn.AllowEdit = false;
        column.Visible = true;
        column.VisibleIndex = 0;
        view.Columns.Add(column);
        return column;
    }

    /// <summary>
    /// Squeeze shrinks larger thumbnails proportionally to fit the cell and shows smaller ones at
    /// their own size.
    /// </summary>
    private void AssignPictureEdittoImageColumn(GridColumn column)
    {
        var edit = new RepositoryItemPictureEdit();
        edit.SizeMode = PictureSizeMode.Squeeze;
        GridCtrl.RepositoryItems.Add(edit);
        column.ColumnEdit = edit;
    }

    /// <summary>
    /// Completes the toolbar setup the designer lacks: icons, the two drop-down menus, and the
    /// rotate, photo and save handlers. It then binds BindingList to the grid through BindingSource
    /// and adds the thumbnail column. The Type column lookup comes after the binding so that
    /// columns generated from FileModel already exist.
    /// </summary>
    private void FileGridControl_Load(object sender, EventArgs e)
    {
        OpenBtn.ImageOptions.Image = Resources.viewfile_16;
        OpenBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        OpenExtBtn.ImageOptions.Image = Resources.open_external_16;
        OpenExtBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        AddBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/actions/additem_16x16.png");
        AddBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        // With DropDown style and ActAsDropDown false, clicking the button body runs
        // AddBtn_ItemClick and the arrow opens the clipboard menu. This overrides the designer's
        // ActAsDropDown = true.
        AddBtn.ButtonStyle = BarButtonStyle.DropDown;
        AddBtn.ActAsDropDown = false;

        _addBtnPopUpMenu = new PopupMenu(barManager1) { Name = "AddBtnPopUpMenu" };
        AddBtn.DropDownControl = _addBtnPopUpMenu;

        var biClipboard = _addBtnPopUpMenu.AddButton("AddClipboardBtn", "Из буфера обмена");
        biClipboard.ImageOptions.Image = Resources.paste_clipboard_16;
        biClipboard.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        biClipboard.ItemClick += AddClipboardBtn_ItemClick;

        ReplaceBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/format/replace_16x16.png");
        ReplaceBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        OcrBtn.ImageOptions.Image = Resources.ml_16;
        OcrBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        OcrBtn.ButtonStyle = BarButtonStyle.DropDown;
        OcrBtn.ActAsDropDown = false;

        _ocrBtnPopUpMenu = new PopupMenu(barManager1) { Name = "OcrBtnPopUpMenu" };
        OcrBtn.DropDownControl = _ocrBtnPopUpMenu;

        // This click handler and the clipboard item stay unreachable while OcrBtn.Enabled is
        // false.
        OcrBtn.ItemClick += OcrBtnOnItemClick;

        var biClipboard2 = _ocrBtnPopUpMenu.AddButton("OcrClipboardBtn", "Из буфера обмена");
        biClipboard2.ImageOptions.Image = Resources.paste_clipboard_16;
        biClipboard2.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        biClipboard2.ItemClick += OcrClipboardBtnOnItemClickAsync;

        OcrBtn.Enabled = false;

        EditBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/edit/edit_16x16.png");
        EditBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        DeleteBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/actions/deletelist_16x16.png");
        DeleteBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;


        RefreshBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("office2013/actions/refresh_16x16.png");
        RefreshBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;

        RotateLeftBtn.ImageOptions.Image = Resources.rotate_left_16;
        RotateLeftBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;
        // Both rotate buttons share RotateBtnOnItemClick, which tells the direction from the
        // clicked item's Name.
        RotateLeftBtn.ItemClick += RotateBtnOnItemClick;

        RotateRightBtn.ImageOptions.Image = Resources.rotate_right_16;
        RotateRightBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;
        RotateRightBtn.ItemClick += RotateBtnOnItemClick;

        ThisIsPhotoBtn.ImageOptions.Image = Resources.photoauto_16;
        ThisIsPhotoBtn.ImageOptions.LargeImage = Resources.photoauto_16;
        ThisIsPhotoBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;
        ThisIsPhotoBtn.ItemClick += ThisIsPhotoBtnOnItemClick;

        SaveBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;
        SaveBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage("images/save/save_16x16.png");
        SaveBtn.ItemClick += SaveBtnOnItemClick;

        GridCtrl.DataSource = null;
        GridVw.HorzScrollVisibility = ScrollVisibility.Always;
        GridVw.OptionsView.ShowGroupPanel = false;
        GridVw.OptionsView.ColumnAutoWidth = false;
        GridVw.OptionsBehavior.Editable = false;
        GridVw.OptionsSelection.MultiSelect = true;
        // Checkbox selection lets open, delete, rotate, retype and export act on several rows at
        // once.
        GridVw.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;

        BindingSource = new BindingSource { DataSource = BindingList };
        GridCtrl.DataSource = BindingSource;

        var thumbnailColumn = AddUnboundColumn(GridVw);
        AssignPictureEdittoImageColumn(thumbnailColumn);

        GridVw.RowHeight = RowImageHeight;
        // Matching the column width to the row height keeps the thumbnail cell square.
        thumbnailColumn.Width = RowImageHeight;
        thumbnailColumn.OptionsColumn.FixedWidth = true;

        var repo = new RepositoryItemMemoEdit();
        GridCtrl.RepositoryItems.Add(repo);
        // A memo editor lets long display names of the type wrap inside the tall row.
        GridVw.Columns["Type"].ColumnEdit = repo;

        GridVw.OptionsBehavior.Editable = false;
        GridVw.OptionsSelection.EnableAppearanceFocusedCell = false;
        GridVw.FocusRectStyle = DrawFocusRectStyle.CellFocus;
        // This replaces the false value set above. Columns stretch to fill the width, while the
        // thumbnail column keeps its fixed width.
        GridVw.OptionsView.ColumnAutoWidth = true;
        GridVw.DoubleClick += GridVwOnDoubleClick;
        GridVw.CustomColumnDisplayText += GridVwOnCustomColumnDisplayText;
        GridVw.RowStyle += GridVwOnRowStyle;
        GridVw.BestFitColumns();

        GridCtrl.AllowDrop = true;
        // Only file lists get the copy cursor; any other payload shows the no-drop cursor.
        GridCtrl.DragEnter += (_, args) =>
        {
            if (args.Data == null) return;

            if (args.Data.GetDataPresent(DataFormats.FileDrop))
                args.Effect = DragDropEffects.Copy;
            else
                args.Effect = DragDropEffects.None;
        };

        GridCtrl.DragDrop += GridCtrlOnDragDrop;
    }

    /// <summary>
    /// Paints PhotoExamplesForReport rows light green and every other typed row white. Negative
    /// handles such as group rows are skipped.
    /// </summary>
    private void GridVwOnRowStyle(object? sender, RowStyleEventArgs e)
    {
        if (sender is not GridView view || e.RowHandle < 0)
            return;

        var cellValue = view.GetRowCellValue(e.RowHandle, "Type");
        if (cellValue is not FileType fileType)
            return;

        e.Appearance.BackColor = fileType == FileType.PhotoExamplesForReport
            ? Color.LightGreen
            : Color.White;
    }

    /// <summary>
    /// Shows the Name of the enum value's DisplayAttribute in the Type column. A value with no
    /// attribute, or with a blank name, keeps the default text.
    /// </summary>
    private void GridVwOnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
    {
        if (e.Column.FieldName != nameof(FileModel.Type)) return;
        if (e.Value is not FileType v) return;

        var displayName = v.GetAttribute<DisplayAttribute>()?.Name;

        if (string.IsNullOrWhiteSpace(displayName)) return;

        e.DisplayText = displayName;
    }

    /// <summary>
    /// With no IsReady delegate, every call passes. When the delegate returns false, an error box
    /// appears and the caller stops.
    /// </summary>
    private bool CheckIsReady()
    {
        if (IsReady != null)
            if (!IsReady())
            {
                XtraMessageBox.Show("Перед добавлением файлов сохраните запись", "Файлы", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return false;
            }

        return true;
    }

    /// <summary>
    /// Image-only variant of the add dialog. The chosen files take the normal AddFilesAsync path.
    /// </summary>
    private async void OcrBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (!CheckIsReady()) return;

        var ofd = new OpenFileDialog
        {
            Filter = "Поддерживаемые форматы (Image)|*.jpg;*.jpeg;*.png",
            RestoreDirectory = true,
            Multiselect = true
        };

        if (ofd.ShowDialog() != DialogResult.OK) return;

        await AddFilesAsync(ofd.FileNames.ToList());
    }

    /// <summary>
    /// Collects copied files whose extension is .jpg, .jpeg or .png, compared case-insensitively,
    /// plus a clipboard bitmap saved as JPEG. Both sources can add files in one call. An empty
    /// result still reaches AddFilesAsync, which then raises OnNewFilesAsync with an empty list and
    /// commits.
    /// </summary>
    private async void OcrClipboardBtnOnItemClickAsync(object? sender, ItemClickEventArgs e)
    {
        if (!CheckIsReady()) return;

        var filenames = new List<string>();

        var availableFormats = new[] { ".jpg", ".jpeg", ".png" };

        if (Clipboard.ContainsFileDropList())
        {
            var paths = Clipboard.GetFileDropList().Cast<string>()
                .Where(w => availableFormats.Contains(Path.GetExtension(w), StringComparer.InvariantCultureIgnoreCase))
                .ToList();
            filenames.AddRange(paths);
        }

        if (Clipboard.ContainsImage())
        {
            var image = Clipboard.GetImage();
            if (image != null)
            {
                // GetTempFileName creates an empty file of its own. The image is written to that
                // name with ".jpg" appended, which is a separate file.
                var path = Path.GetTempFileName() + ".jpg";
                image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                filenames.Add(path);
            }
        }

        await AddFilesAsync(filenames);
    }

    /// <summary>
    /// Rotates a temp copy and never touches the stored file. The source is the stored body, or its
    /// thumbnail path when thumb is true. It returns true with both paths on success, and false
    /// with newFilename null when the source is missing or any step throws; the exception is
    /// logged.
    /// </summary>
    private bool Rotate(FileModel row, bool thumb, out string? oldFilename, out string? newFilename,
        bool clockwise = true)
    {
        var srcFilename = FilesCrudService.GetStorageFilePath(row);
        if (thumb) srcFilename = ThumbnailsService.GetPath(srcFilename);

        oldFilename = srcFilename;

        try
        {
            // Example: for Filename "a.png" the copy is "<random>.a.png", and for a thumbnail
            // "<random>.a.png.jpg". Ending with the original name keeps its extension.
            var destFilename = Path.GetRandomFileName() + "." + row.Filename;
            if (thumb) destFilename += ".jpg";

            destFilename = Path.Combine(Path.GetTempPath(), destFilename);

            if (!File.Exists(srcFilename))
            {
                newFilename = null;
                return false;
            }

            File.Copy(srcFilename, destFilename, true);
            destFilename.RotateImage(clockwise ? 90 : -90);

            newFilename = destFilename;
            return true;
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
        }

        newFilename = null;

        return false;
    }

    /// <summary>
    /// Only rows with MIME type png or jpeg are rotated. For each row, both temp copies are rotated
    /// first and only then copied over the stored files. The thumbnail is overwritten only when the
    /// body rotation also succeeded, and a missing body skips the row entirely.
    /// </summary>
    private async void RotateBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>();

        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        // Distinct drops repeated references before the MIME filter is applied.
        selectedRowsData = selectedRowsData.Distinct().Where(w => w.MimeType is "image/png" or "image/jpeg").ToList();

        // RotateRightBtn turns the image by +90 degrees; any other item, in practice
        // RotateLeftBtn, turns it by −90.
        var clockwise = e.Item.Name == nameof(RotateRightBtn);

        GridVw.ShowLoadingPanel();
        try
        {
            foreach (var row in selectedRowsData)
            {
                var r1 = Rotate(row, false, out var oldFilename, out var newFilename, clockwise);
                var r2 = Rotate(row, true, out var oldFilenameThumb, out var newFilenameThumb, clockwise);

                if (!r1) continue;

                File.Copy(newFilename!, oldFilename!, true);
                if (r2) File.Copy(newFilenameThumb!, oldFilenameThumb!, true);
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
            // The reload runs even after an error, so the grid shows whatever was written and
            // re-reads the thumbnails.
            await RefreshAsync();
        }
    }


    /// <summary>
    /// Only double-clicks inside a data row open files; headers and empty space are ignored. The
    /// null argument is safe because OpenBtn_ItemClick does not read it.
    /// </summary>
    private void GridVwOnDoubleClick(object? sender, EventArgs e)
    {
        if (e is not DevExpress.Utils.DXMouseEventArgs args || sender is not GridView view) return;
        if (!view.CalcHitInfo(args.Location).InDataRow) return;

        OpenBtn_ItemClick(this, null!);
    }

    /// <summary>
    /// Reloads the rows and restores focus. It uses the given id, or else the id focused before the
    /// reload. Example: if focused id 42 was deleted elsewhere, LocateByValue returns int.MinValue
    /// and focus goes to the first row. On failure a message is shown, and the loading panel is
    /// hidden in every case.
    /// </summary>
    public async Task RefreshAsync(int? recordIdToMove = null)
    {
        GridVw.ShowLoadingPanel();

        try
        {
            recordIdToMove ??= GridVw.GetFocusedRowData<FileModel>()?.Id;

            // The list is cleared before the awaited query, so the grid is empty while loading and
            // stays empty if the query throws.
            BindingList.Clear();

            var list = await _crud.GetListAsync(_conditions, _parameters);

            // The Begin and End calls let the grid process the whole added range once rather than
            // once per item.
            GridVw.BeginDataUpdate();
            BindingList.AddRange(list);
            GridVw.EndDataUpdate();

            if (recordIdToMove != null)
            {
                var pos = GridVw.LocateByValue("Id", recordIdToMove);
                if (pos != int.MinValue)
                    GridVw.FocusedRowHandle = pos;
                else
                    GridVw.MoveFirst();
            }
            else
            {
                GridVw.MoveFirst();
            }
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        GridVw.HideLoadingPanel();
    }

    /// <summary>
    /// Returns the FileModel of each checked row, in the order GetSelectedRows gives, without
    /// adding the focused row. Handles that are not FileModel rows, such as group rows, are
    /// skipped. The result is empty when nothing is checked.
    /// </summary>
    public List<FileModel> GetSelectedRowsData()
    {
        var list = new List<FileModel>();

        var indexes = GridVw.GetSelectedRows();
        if (indexes == null || indexes.Length == 0)
            return list;

        foreach (var index in indexes)
            if (GridVw.GetRow(index) is FileModel item)
                list.Add(item);

        return list;
    }


    /// <summary>
    /// Deletes the distinct selected or focused rows after a Yes answer. All deletes share one
    /// transaction: for each row the handlers run, then the database delete, then removal from the
    /// grid. After commit, the stored bodies are deleted from disk. Any exception rolls back the
    /// transaction and shows a message.
    /// </summary>
    private async void DeleteBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>();
        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        selectedRowsData = selectedRowsData.Distinct().ToList();

        var msg = "Удалить выделенные записи?";

        // Picks the singular prompt when only one distinct row is being deleted.
        if (selectedRowsData.Count == 1)
            msg = "Удалить запись?";

        var dialogResult = XtraMessageBox.Show(msg, "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        if (dialogResult != DialogResult.Yes)
            return;

        // The connection and transaction are opened before the loading panel appears and before
        // the try.
        await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
        await connection.OpenAsync();

        await using var trn = await connection.BeginTransactionAsync();

        GridVw.ShowLoadingPanel();
        try
        {
            foreach (var row in selectedRowsData)
            {
                // Handlers run one after another: they share the transaction's one connection.
                foreach (var handler in OnBeforeFileDelete?.GetInvocationList().Cast<BeforeFileDelete>() ?? [])
                    await handler(row.Id, trn);
                await _crud.DeleteAsync(row.Id, trn);
                BindingSource.Remove(row);
            }

            await trn.CommitAsync();
            // The bodies go only once the rows are gone for good, so a rolled-back delete keeps them.
            foreach (var storedFile in selectedRowsData.Select(FilesCrudService.GetStorageFilePath))
                if (File.Exists(storedFile)) File.Delete(storedFile);
        }
        catch (SqlException se)
        {
            await trn.RollbackAsync();

            Program.Log.Error(se);

            // SQL error number 547 gets the linked-records message; any other SQL error shows its
            // own text.
            if (se.Number != 547)
            {
                XtraMessageBox.Show(se.Message, "Ошибка БД", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            XtraMessageBox.Show("Существуют записи ссылающиеся на другие записи. Открыть список связей?",
                "Связанные записи", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        catch (Exception exc)
        {
            await trn.RollbackAsync();
            Program.Log.Error(exc);
            XtraMessageBox.Show(exc.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Does nothing without subscribers. Otherwise it starts every handler with the same list and
    /// transaction and awaits them all together, unlike the delete handlers, which run one after
    /// another.
    /// </summary>
    public async Task RaiseOnNewFilesAsync(List<FileModel> newFiles, IDbTransaction trn)
    {
        if (OnNewFilesAsync == null) return;

        await Task.WhenAll(OnNewFilesAsync.GetInvocationList().Cast<NewFilesAddedAsync>()
            .Select(handler => handler(newFiles, trn)));
    }

    /// <summary>
    /// Adds files in one transaction. Each file is read fully into memory, inserted, given previews
    /// built at its storage path, and appended to the grid. After the loop, subscribers run, then
    /// commit, then focus moves to the last added file. If opening the connection fails, nothing is
    /// inserted; a later failure rolls back the database work and shows a message.
    /// </summary>
    private async Task AddFilesAsync(List<string> filenames)
    {
        if (!CheckIsReady()) return;

        GridVw.ShowLoadingPanel();

        await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
        // Declared outside the try so the later catch can roll it back.
        DbTransaction trn;
        try
        {
            await connection.OpenAsync();
            trn = await connection.BeginTransactionAsync();
        }
        catch (Exception ex)
        {
            GridVw.HideLoadingPanel();
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // Disposes the transaction on exit, before the connection declared earlier, because await
        // using releases in reverse order.
        await using var trnScope = trn;

        try
        {
            var newFiles = new List<FileModel>();

            foreach (var filename in filenames)
            {
                // The MIME type comes from the file name's extension through MimeMapping; the
                // contents are not inspected.
                var mimeType = MimeMapping.MimeUtility.GetMimeMapping(filename);
                var data = await File.ReadAllBytesAsync(filename);

                var newFile = new FileModel
                {
                    MimeType = mimeType,
                    Filename = Path.GetFileName(filename),
                    Data = data,
                    Type = _defaultFileType
                };

                // Files whose extension maps to this MIME type, such as .dcr from the filters, get
                // type Decibelmeter instead of the default.
                if (newFile.MimeType == "application/x-director")
                    newFile.Type = FileType.Decibelmeter;

                newFile.Id = await _crud.InsertAsync(newFile, trn);

                // Previews are named after the storage path of the new id, while
                // CreatePreviewsAsync reads from the original source file.
                var storageFilename = await _crud.GetStorageFilePathAsync(newFile.Id, trn);
                await CreatePreviewsAsync(filename, newFile.MimeType, storageFilename);

                newFiles.Add(newFile);

                BindingList.Add(newFile);
            }

            await RaiseOnNewFilesAsync(newFiles, trn);
            await trn.CommitAsync();

            if (newFiles.Count > 0)
            {
                // newFiles[^1] is the last file added. Focus moves to it only if the grid can
                // locate its Id.
                var pos = GridVw.LocateByValue("Id", newFiles[^1].Id);
                if (pos != int.MinValue)
                    GridVw.FocusedRowHandle = pos;
            }
        }

        catch (Exception ex)
        {
            await trn.RollbackAsync();

            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }


    /// <summary>
    /// Excel and Word inputs are first converted to a PDF at the storage path plus ".pdf", for
    /// example ".../123" becomes ".../123.pdf". Conversion errors are logged and skipped. The
    /// thumbnail is then written to ThumbnailsService.GetPath(storage) and always receives that PDF
    /// path, even for types where no PDF was made.
    /// </summary>
    private static async Task CreatePreviewsAsync(string sourceFilename, string mimeType, string storageFilename)
    {
        var pdfFilename = storageFilename + ".pdf";

        if (mimeType is "application/vnd.ms-excel"
            or "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
            try
            {
                DxPdf.XlsToPdf(sourceFilename, pdfFilename, true, true);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
            }

        if (mimeType is "application/vnd.openxmlformats-officedocument.wordprocessingml.document"
            or "application/msword")
            try
            {
                DxPdf.DocToPdf(sourceFilename, pdfFilename);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
            }

        await ThumbnailsService.CreateAsync(sourceFilename, mimeType, ThumbnailsService.GetPath(storageFilename),
            pdfFilename);
    }

    /// <summary>
    /// фильтр для диалога добавления файлов: включает *.zip только если доступен вид «Архив»
    /// </summary>
    public static string OpenFileFilterFor(IReadOnlyCollection<FileType>? availableTypes)
    {
        // Example: with Arhive present the filter reads "...(Excel, Word, Pdf, Image, Шумомер,
        // ZIP)|...;*.dcr;*.zip". A null or Arhive-free set returns BaseOpenFileFilter.
        const string fmtBasePart = "*.xls;*.xlsx;*.doc;*.docx;*.pdf;*.jpg;*.jpeg;*.png;*.dcr";
        const string fmtBaseKeys = "Excel, Word, Pdf, Image, Шумомер";

        if (availableTypes != null && availableTypes.Contains(FileType.Arhive))
            return $"Поддерживаемые форматы ({fmtBaseKeys}, ZIP)|{fmtBasePart};*.zip";

        return BaseOpenFileFilter;
    }

    /// <summary>
    /// Recomputed on each read from the current type set.
    /// </summary>
    private string OpenFileFilter => OpenFileFilterFor(_availableFileTypesNames);

    /// <summary>
    /// Checks IsReady before showing the dialog; AddFilesAsync checks it again.
    /// </summary>
    private async void AddBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (!CheckIsReady()) return;

        var ofd = new OpenFileDialog
        {
            Filter = OpenFileFilter,
            RestoreDirectory = true,
            Multiselect = true
        };

        if (ofd.ShowDialog() != DialogResult.OK) return;

        await AddFilesAsync(ofd.FileNames.ToList());
    }


    /// <summary>
    /// Replaces the content of exactly one distinct selected row while keeping its id. After
    /// ReplaceAsync, the old PDF and thumbnail are deleted one by one, logging any failure, and
    /// rebuilt from the new source. The grid then reloads focused on the same id, even after an
    /// error.
    /// </summary>
    private async void ReplaceBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>()?.Distinct().ToList();
        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        if (selectedRowsData.Count > 1)
        {
            XtraMessageBox.Show("Выберите один файл для замены", "Замена файла", MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return;
        }

        var row = selectedRowsData[0];

        var ofd = new OpenFileDialog
        {
            Filter = OpenFileFilter,
            RestoreDirectory = true,
            Multiselect = false
        };

        if (ofd.ShowDialog() != DialogResult.OK)
            return;

        var newFilename = Path.GetFileName(ofd.FileName);
        var confirmText =
            $"Заменить «{row.Filename}» на «{newFilename}»?{Environment.NewLine}" +
            $"Вид «{row.Type.GetDisplayName()}» и связи сохранятся, прежнее содержимое будет перезаписано.";

        // The extra warning appears only when the names differ ignoring case: "Act.DOCX" to
        // "act.docx" adds nothing, "Act.docx" to "Plan.docx" does.
        if (!string.Equals(row.Filename, newFilename, StringComparison.OrdinalIgnoreCase))
            confirmText += $"{Environment.NewLine}{Environment.NewLine}Имя файла сменится. Если это макет шаблона — документы дела склеиваются по имени файла, порядок в деле может измениться.";

        if (XtraMessageBox.Show(confirmText, "Замена файла", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
            != DialogResult.Yes)
            return;

        GridVw.ShowLoadingPanel();

        try
        {
            var updated = await _crud.ReplaceAsync(row.Id, ofd.FileName);

            var storageFilename = FilesCrudService.GetStorageFilePath(updated);
            foreach (var oldPreview in new[] { storageFilename + ".pdf", ThumbnailsService.GetPath(storageFilename) })
            {
                try
                {
                    if (File.Exists(oldPreview)) File.Delete(oldPreview);
                }
                catch (Exception ex)
                {
                    Program.Log.Error(ex);
                }
            }

            await CreatePreviewsAsync(ofd.FileName, updated.MimeType, storageFilename);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            GridVw.HideLoadingPanel();
            await RefreshAsync(row.Id);
        }
    }
    
    private async void RefreshBtn_ItemClick(object? sender, ItemClickEventArgs e) => await RefreshAsync();


    /// <summary>
    /// Reuses the stored document group while the main form still has it. Otherwise it opens the
    /// form in a new group and remembers the returned guid, so this control's viewers stay together
    /// until that group is gone.
    /// </summary>
    private void OpenForm(Form form, string controlName)
    {
        if (!string.IsNullOrWhiteSpace(_docGroupGuid) && Program.MainForm.GetDocumentGroup(_docGroupGuid!) != null)
        {
            _docGroupGuid = Program.MainForm.OpenForm(form, controlName, false,
                Program.MainForm.GetDocumentGroup(_docGroupGuid!));
            return;
        }

        _docGroupGuid = Program.MainForm.OpenForm(form, controlName, true, null);
    }

    /// <summary>
    /// Chooses the viewer by MIME type: PDF, Excel, Word, or the image viewer for everything else.
    /// Each tab is named after the file name.
    /// </summary>
    private void OpenViewer(FileModel file)
    {
        var fullFilename = FilesCrudService.GetStorageFilePath(file);

        if (file.MimeType == "application/pdf")
        {
            var pdfViewForm = new PdfViewForm(fullFilename, file.Filename);
            OpenForm(pdfViewForm, file.Filename);
            return;
        }

        if (file.MimeType is "application/vnd.ms-excel"
            or "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
        {
            var pdfViewForm = new ExcelViewForm(fullFilename, file.Filename);
            OpenForm(pdfViewForm, file.Filename);
            return;
        }

        if (file.MimeType is "application/vnd.openxmlformats-officedocument.wordprocessingml.document"
            or "application/msword")
        {
            var pdfViewForm = new WordViewForm(fullFilename, file.Filename);
            OpenForm(pdfViewForm, file.Filename);
            return;
        }


        var imageViewForm = new ImageViewForm(fullFilename, file.Filename);
        OpenForm(imageViewForm, file.Filename);
    }


    /// <summary>
    /// Opens one viewer tab per distinct selected or focused row.
    /// </summary>
    private void OpenBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>();
        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        selectedRowsData = selectedRowsData.Distinct().ToList();

        foreach (var file in selectedRowsData)
            OpenViewer(file);
    }


    /// <summary>
    /// закрывает все вкладки просмотра файлов, открытые из этого списка
    /// </summary>
    public void CloseAllFilesViewers()
    {
        if (!string.IsNullOrWhiteSpace(_docGroupGuid) && Program.MainForm.GetDocumentGroup(_docGroupGuid!) != null)
            Program.MainForm.CloseAllByGroup(Program.MainForm.GetDocumentGroup(_docGroupGuid!)!);
    }

    /// <summary>
    /// Accepts copied files with the same extensions as the add dialog, and .zip only when Arhive
    /// is in the type set. A clipboard bitmap is saved as a temp JPEG, and everything found is
    /// added in one AddFilesAsync call.
    /// </summary>
    private async void AddClipboardBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (!CheckIsReady()) return;

        var filenames = new List<string>();

        var availableFormats = new List<string> { ".xls", ".xlsx", ".doc", ".docx", ".jpg", ".jpeg", ".png", ".pdf", ".dcr" };
        if (_availableFileTypesNames.Contains(FileType.Arhive)) availableFormats.Add(".zip");

        if (Clipboard.ContainsFileDropList())
        {
            var paths = Clipboard.GetFileDropList().Cast<string>()
                .Where(w => availableFormats.Contains(Path.GetExtension(w), StringComparer.InvariantCultureIgnoreCase))
                .ToList();
            filenames.AddRange(paths);
        }

        if (Clipboard.ContainsImage())
        {
            var image = Clipboard.GetImage();
            if (image != null)
            {
                var path = Path.GetTempFileName() + ".jpg";
                image.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                filenames.Add(path);
            }
        }

        await AddFilesAsync(filenames);
    }

    /// <summary>
    /// Asks once for a type from the available set and applies it to each distinct row with its own
    /// call. A failing row shows a message and the loop continues. Cancelling, or any answer that
    /// is not a FileType, returns with no change; otherwise the grid reloads afterwards.
    /// </summary>
    private async void EditBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>();
        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        selectedRowsData = selectedRowsData.Distinct().ToList();

        var list = _availableFileTypesNames.Select(ft => new FileTypeComboValue
            { Value = ft, Name = ft.GetDisplayName() }).ToList();

        var edit = new SearchLookUpEdit();

        edit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
        edit.Properties.DataSource = list;
        edit.Properties.DisplayMember = nameof(FileTypeComboValue.Name);
        edit.Properties.ValueMember = nameof(FileTypeComboValue.Value);
        edit.Properties.PopupView.Columns.Clear();
        edit.Properties.PopupView.Columns.AddVisible(nameof(FileTypeComboValue.Name), "Вид");

        // Shows DisplayAttribute names in the editor, the same way the grid's Type column does.
        edit.CustomDisplayText += (_, eventArgs) =>
        {
            if (eventArgs.Value is not FileType v) return;

            var displayName = v.GetAttribute<DisplayAttribute>()?.Name;

            if (string.IsNullOrWhiteSpace(displayName)) return;

            eventArgs.DisplayText = displayName;
        };

        const string caption = "Изменение вида файла";

        var ipb = new XtraInputBoxArgs();
        ipb.Caption = caption;
        ipb.Prompt = "Вид";
        ipb.DefaultButtonIndex = 0;
        ipb.Editor = edit;
        // The default file type is preselected even when it is not among the listed types.
        ipb.DefaultResponse = _defaultFileType;

        if (XtraInputBox.Show(ipb) is not FileType chosenType) return;

        foreach (var row in selectedRowsData)
            try
            {
                await _crud.ChangeFileTypeAsync(row.Id, chosenType);
            }
            catch (Exception exc)
            {
                XtraMessageBox.Show(exc.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Program.Log.Error(exc);
            }

        await RefreshAsync();
    }


    /// <summary>
    /// Builds a temp path with a GUID name and the given extension, for example "pdf" gives
    /// "&lt;temp&gt;/&lt;guid&gt;.pdf". No file is created.
    /// </summary>
    private string GetTempFilePathWithExtension(string extension)
    {
        var path = Path.GetTempPath();
        var fileName = Path.ChangeExtension(Guid.NewGuid().ToString(), extension);
        return Path.Combine(path, fileName);
    }

    /// <summary>
    /// Fills thumbnail cells. It reads the row's Id through the view, finds the matching FileModel
    /// in BindingList and gets its thumbnail path. A missing file leaves the cell empty. The image
    /// is loaded from a temp copy and duplicated into a new Bitmap, so the file lock Image.FromFile
    /// holds falls on the copy, which is deleted in finally.
    /// </summary>
    private void GridVw_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
    {
        if (e.Column.FieldName != "Thumbnail" || !e.IsGetData) return;

        if (sender is not GridView view) return;


        // ListSourceRowIndex is turned into a row handle so the Id can be read through the view.
        var cellValue = view.GetRowCellValue(view.GetRowHandle(e.ListSourceRowIndex), "Id");
        if (cellValue is not int id) return;

        var data = BindingList.FirstOrDefault(f => f.Id == id);
        if (data == null) return;

        var filename = ThumbnailsService.GetPath(data);
        if (filename == null || !File.Exists(filename)) return;

        try
        {
            var tempFilename = Path.GetTempFileName();
            try
            {
                File.Copy(filename, tempFilename, true);
                using var img = Image.FromFile(tempFilename);
                e.Value = new Bitmap(img);
            }
            finally
            {
                File.Delete(tempFilename);
            }
        }
        catch (Exception exc)
        {
            Program.Log.Error(exc);
        }
    }

    /// <summary>
    /// Copies each stored file to a temp path named "&lt;random&gt;.&lt;Filename&gt;" and opens
    /// that copy through the shell, leaving the stored file untouched. A missing stored file ends
    /// the loop, so later rows are not opened.
    /// </summary>
    private void OpenExtBtn_ItemClick(object sender, ItemClickEventArgs e)
    {
        var selectedRowsData = GridVw.GetSelectedFocusedRowsData<FileModel>();
        if (selectedRowsData == null || selectedRowsData.Count == 0)
            return;

        selectedRowsData = selectedRowsData.Distinct().ToList();

        foreach (var row in selectedRowsData)
        {
            var srcFilename = FilesCrudService.GetStorageFilePath(row);

            var destFilename = Path.GetRandomFileName() + "." + row.Filename;
            destFilename = Path.Combine(Path.GetTempPath(), destFilename);

            if (!File.Exists(srcFilename)) return;

            File.Copy(srcFilename, destFilename, true);

            Process.Start(ShellStart.Of(destFilename));
        }
    }

    /// <summary>
    /// Toggles each row's type: PhotoExamplesForReport becomes Other, and any other type becomes
    /// PhotoExamplesForReport. The in-memory Type changes only when ChangeFileTypeAsync returns
    /// true; the grid is not reloaded.
    /// </summary>
    private async void ThisIsPhotoBtnOnItemClick(object? sender, ItemClickEventArgs? e)
    {
        var rows = GridVw.GetSelectedFocusedRowsData<FileModel>()?.Distinct().ToList();
        if (rows == null || rows.Count == 0)
            return;

        try
        {
            GridVw.ShowLoadingPanel();
            foreach (var row in rows)
            {
                var newType = row.Type == FileType.PhotoExamplesForReport ? FileType.Other : FileType.PhotoExamplesForReport;
                if (await _crud.ChangeFileTypeAsync(row.Id, newType))
                    row.Type = newType;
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
    }

    /// <summary>
    /// Writes each distinct row's body, fetched from the database by GetWithBodyAsync, into the
    /// chosen folder under its Filename. For an existing file, Yes overwrites it, No skips it and
    /// Cancel stops the remaining rows.
    /// </summary>
    private async void SaveBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        var rows = GridVw.GetSelectedFocusedRowsData<FileModel>()?.Distinct().ToList();
        if (rows == null || rows.Count == 0)
            return;

        var chooseFolderDialog = new FolderBrowserDialog
        {
            Description = "Выберите папку для выгрузки",
            ShowNewFolderButton = true
        };
        if (chooseFolderDialog.ShowDialog() != DialogResult.OK)
            return;

        try
        {
            GridVw.ShowLoadingPanel();

            foreach (var row in rows)
            {
                var fullFile = await _crud.GetWithBodyAsync(row.Id);
                var fullFilePath = Path.Combine(chooseFolderDialog.SelectedPath, fullFile.Filename);

                if (File.Exists(fullFilePath))
                {
                    var result = XtraMessageBox.Show("Файл " + fullFile.Filename + " уже существует. Перезаписать?",
                        "Выгрузка файла", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (result == DialogResult.No) continue;
                    if (result == DialogResult.Cancel) break;
                }

                await File.WriteAllBytesAsync(fullFilePath, fullFile.Data);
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
    }

    /// <summary>
    /// The Z key runs the same toggle as ThisIsPhotoBtn and is ignored while that button is
    /// disabled.
    /// </summary>
    private void GridVw_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Z) return;

        if (ThisIsPhotoBtn.Enabled == false) return;

        ThisIsPhotoBtnOnItemClick(this, null);
    }

    /// <summary>
    /// Dropped file paths go to AddFilesAsync after the IsReady check. Other payloads are ignored.
    /// </summary>
    private async void GridCtrlOnDragDrop(object? sender, DragEventArgs e)
    {
        if (e.Data == null) return;
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

        if (!CheckIsReady()) return;

        if (e.Data.GetData(DataFormats.FileDrop) is string[] rawFilenames)
            await AddFilesAsync(rawFilenames.ToList());
    }

    private IContainer components;
    private GridControl GridCtrl;
    private GridView GridVw;
    private BarManager barManager1;
    private Bar bar1;
    private BarDockControl barDockControlTop;
    private BarDockControl barDockControlBottom;
    private BarDockControl barDockControlLeft;
    private BarDockControl barDockControlRight;
    private BarLargeButtonItem AddBtn;
    private BarLargeButtonItem ReplaceBtn;
    private BarLargeButtonItem AddClipboardBtn;
    private BarLargeButtonItem EditBtn;
    private BarLargeButtonItem OpenBtn;
    private BarLargeButtonItem DeleteBtn;
    private BarLargeButtonItem RefreshBtn;
    private BarLargeButtonItem OpenExtBtn;
    private BarLargeButtonItem RotateLeftBtn;
    private BarLargeButtonItem RotateRightBtn;
    private BarSubItem AddMnu;
    private BarButtonItem AddFromClipboardBtn;
    private BarLargeButtonItem OcrBtn;
    private BarLargeButtonItem ThisIsPhotoBtn;
    private BarLargeButtonItem SaveBtn;

    /// <summary>
    /// The container owns barManager1, so disposing it releases the toolbar before the base control
    /// is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The link order in bar1 sets the button order, and a true flag starts a new
    /// group before that button. Item Ids run from 0 to 14, and MaxItemId is one past the highest.
    /// Only some click handlers are wired here; rotate, photo, save and the OCR items are attached
    /// in FileGridControl_Load.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        GridCtrl = new GridControl();
        GridVw = new GridView();
        barManager1 = new BarManager(components);
        bar1 = new Bar();
        OpenBtn = new BarLargeButtonItem();
        OpenExtBtn = new BarLargeButtonItem();
        SaveBtn = new BarLargeButtonItem();
        AddBtn = new BarLargeButtonItem();
        ReplaceBtn = new BarLargeButtonItem();
        OcrBtn = new BarLargeButtonItem();
        EditBtn = new BarLargeButtonItem();
        DeleteBtn = new BarLargeButtonItem();
        ThisIsPhotoBtn = new BarLargeButtonItem();
        RotateLeftBtn = new BarLargeButtonItem();
        RotateRightBtn = new BarLargeButtonItem();
        RefreshBtn = new BarLargeButtonItem();
        barDockControlTop = new BarDockControl();
        barDockControlBottom = new BarDockControl();
        barDockControlLeft = new BarDockControl();
        barDockControlRight = new BarDockControl();
        AddClipboardBtn = new BarLargeButtonItem();
        AddMnu = new BarSubItem();
        AddFromClipboardBtn = new BarButtonItem();
        ((ISupportInitialize)GridCtrl).BeginInit();
        ((ISupportInitialize)GridVw).BeginInit();
        ((ISupportInitialize)barManager1).BeginInit();
        SuspendLayout();
        // 
        // GridCtrl
        // 
        GridCtrl.Dock = DockStyle.Fill;
        GridCtrl.Location = new Point(0, 22);
        GridCtrl.MainView = GridVw;
        GridCtrl.Name = "GridCtrl";
        GridCtrl.Size = new Size(1086, 509);
        GridCtrl.TabIndex = 0;
        GridCtrl.ViewCollection.AddRange(new BaseView[] { GridVw });
        // 
        // GridVw
        // 
        GridVw.GridControl = GridCtrl;
        GridVw.Name = "GridVw";
        GridVw.CustomUnboundColumnData += GridVw_CustomUnboundColumnData;
        GridVw.KeyDown += GridVw_KeyDown;
        // 
        // barManager1
        // 
        barManager1.Bars.AddRange(new[] { bar1 });
        barManager1.DockControls.Add(barDockControlTop);
        barManager1.DockControls.Add(barDockControlBottom);
        barManager1.DockControls.Add(barDockControlLeft);
        barManager1.DockControls.Add(barDockControlRight);
        barManager1.Form = this;
        barManager1.Items.AddRange(new BarItem[]
        {
            AddBtn, AddClipboardBtn, EditBtn, OpenBtn, DeleteBtn, RefreshBtn, OpenExtBtn, RotateLeftBtn,
            RotateRightBtn, AddMnu, AddFromClipboardBtn, OcrBtn, ThisIsPhotoBtn, SaveBtn, ReplaceBtn
        });
        barManager1.MaxItemId = 15;
        // 
        // bar1
        // 
        bar1.BarName = "Tools";
        bar1.CanDockStyle = BarCanDockStyle.Top;
        bar1.DockCol = 0;
        bar1.DockRow = 0;
        bar1.DockStyle = BarDockStyle.Top;
        bar1.LinksPersistInfo.AddRange(new LinkPersistInfo[]
        {
            new(OpenBtn),
            new(OpenExtBtn),
            new(SaveBtn),
            new(AddBtn, true),
            new(ReplaceBtn),
            new(OcrBtn),
            new(EditBtn),
            new(DeleteBtn),
            new(ThisIsPhotoBtn, true),
            new(RotateLeftBtn, true),
            new(RotateRightBtn),
            new(RefreshBtn, true)
        });
        bar1.OptionsBar.DisableClose = true;
        bar1.OptionsBar.DisableCustomization = true;
        bar1.OptionsBar.DrawBorder = false;
        bar1.OptionsBar.DrawDragBorder = false;
        bar1.OptionsBar.UseWholeRow = true;
        bar1.Text = "Tools";
        // 
        // OpenBtn
        // 
        OpenBtn.Caption = "Просмотр";
        OpenBtn.Id = 3;
        OpenBtn.Name = "OpenBtn";
        OpenBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        OpenBtn.ItemClick += OpenBtn_ItemClick;
        // 
        // OpenExtBtn
        // 
        OpenExtBtn.Caption = "Открыть";
        OpenExtBtn.Id = 6;
        OpenExtBtn.Name = "OpenExtBtn";
        OpenExtBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        OpenExtBtn.ItemClick += OpenExtBtn_ItemClick;
        // 
        // SaveBtn
        // 
        SaveBtn.Caption = "Сохранить";
        SaveBtn.CaptionAlignment = BarItemCaptionAlignment.Bottom;
        SaveBtn.Id = 13;
        SaveBtn.Name = "SaveBtn";
        SaveBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // AddBtn
        // 
        AddBtn.ActAsDropDown = true;
        AddBtn.Caption = "Добавить";
        AddBtn.Id = 0;
        AddBtn.Name = "AddBtn";
        AddBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        AddBtn.ItemClick += AddBtn_ItemClick;
        // 
        // ReplaceBtn
        // 
        ReplaceBtn.Caption = "Заменить";
        ReplaceBtn.Id = 14;
        ReplaceBtn.Name = "ReplaceBtn";
        ReplaceBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        ReplaceBtn.ItemClick += ReplaceBtn_ItemClick;
        // 
        // OcrBtn
        // 
        OcrBtn.Caption = "Распознать";
        OcrBtn.Id = 11;
        OcrBtn.Name = "OcrBtn";
        OcrBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // EditBtn
        // 
        EditBtn.Caption = "Изменить";
        EditBtn.Id = 2;
        EditBtn.Name = "EditBtn";
        EditBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        EditBtn.ItemClick += EditBtn_ItemClick;
        // 
        // DeleteBtn
        // 
        DeleteBtn.Caption = "Удалить";
        DeleteBtn.Id = 4;
        DeleteBtn.Name = "DeleteBtn";
        DeleteBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        DeleteBtn.ItemClick += DeleteBtn_ItemClick;
        // 
        // ThisIsPhotoBtn
        // 
        ThisIsPhotoBtn.Caption = "Это файл для заполнения шаблонов (Z)";
        ThisIsPhotoBtn.Id = 12;
        ThisIsPhotoBtn.Name = "ThisIsPhotoBtn";
        ThisIsPhotoBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // RotateLeftBtn
        // 
        RotateLeftBtn.Caption = "Повернуть влево";
        RotateLeftBtn.Id = 7;
        RotateLeftBtn.Name = "RotateLeftBtn";
        RotateLeftBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // RotateRightBtn
        // 
        RotateRightBtn.Caption = "Повернуть вправо";
        RotateRightBtn.Id = 8;
        RotateRightBtn.Name = "RotateRightBtn";
        RotateRightBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // RefreshBtn
        // 
        RefreshBtn.Caption = "Обновить";
        RefreshBtn.Id = 5;
        RefreshBtn.Name = "RefreshBtn";
        RefreshBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        RefreshBtn.ItemClick += RefreshBtn_ItemClick;
        // 
        // barDockControlTop
        // 
        barDockControlTop.CausesValidation = false;
        barDockControlTop.Dock = DockStyle.Top;
        barDockControlTop.Location = new Point(0, 0);
        barDockControlTop.Manager = barManager1;
        barDockControlTop.Size = new Size(1086, 22);
        // 
        // barDockControlBottom
        // 
        barDockControlBottom.CausesValidation = false;
        barDockControlBottom.Dock = DockStyle.Bottom;
        barDockControlBottom.Location = new Point(0, 531);
        barDockControlBottom.Manager = barManager1;
        barDockControlBottom.Size = new Size(1086, 0);
        // 
        // barDockControlLeft
        // 
        barDockControlLeft.CausesValidation = false;
        barDockControlLeft.Dock = DockStyle.Left;
        barDockControlLeft.Location = new Point(0, 22);
        barDockControlLeft.Manager = barManager1;
        barDockControlLeft.Size = new Size(0, 509);
        // 
        // barDockControlRight
        // 
        barDockControlRight.CausesValidation = false;
        barDockControlRight.Dock = DockStyle.Right;
        barDockControlRight.Location = new Point(1086, 22);
        barDockControlRight.Manager = barManager1;
        barDockControlRight.Size = new Size(0, 509);
        // 
        // AddClipboardBtn
        // 
        AddClipboardBtn.Caption = "Из буфера";
        AddClipboardBtn.Id = 1;
        AddClipboardBtn.Name = "AddClipboardBtn";
        AddClipboardBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        AddClipboardBtn.ItemClick += AddClipboardBtn_ItemClick;
        // 
        // AddMnu
        // 
        AddMnu.Caption = "Добавить";
        AddMnu.Id = 9;
        AddMnu.LinksPersistInfo.AddRange(new LinkPersistInfo[] { new(AddFromClipboardBtn) });
        AddMnu.Name = "AddMnu";
        AddMnu.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // AddFromClipboardBtn
        // 
        AddFromClipboardBtn.Caption = "Из буфера обмена";
        AddFromClipboardBtn.Id = 10;
        AddFromClipboardBtn.Name = "AddFromClipboardBtn";
        AddFromClipboardBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        // 
        // FileGridControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(GridCtrl);
        Controls.Add(barDockControlLeft);
        Controls.Add(barDockControlRight);
        Controls.Add(barDockControlBottom);
        Controls.Add(barDockControlTop);
        Name = "FileGridControl";
        Size = new Size(1086, 531);
        Load += FileGridControl_Load;
        ((ISupportInitialize)GridCtrl).EndInit();
        ((ISupportInitialize)GridVw).EndInit();
        ((ISupportInitialize)barManager1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
