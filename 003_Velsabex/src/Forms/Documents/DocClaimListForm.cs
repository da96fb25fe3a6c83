using Velsabex.Controls;
using Velsabex.Properties;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Sign;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using JalriTo.Parameters;
using Velsabex.Forms.Utils;
using JalriTo;
using System.Data.SqlClient;

namespace Velsabex.Forms.Documents;

/// <summary>
/// Grid rows are DocClaimModel items served by the DocClaimsService passed in the constructor. The
/// date, status and commit-check code paths cast Options.CrudService back to that type and throw if
/// it has been replaced.
/// </summary>
public class DocClaimListForm : BaseListForm<DocClaimModel>
{
    /// <summary>
    /// File types grouped as case files. The set is a public static field, so it is shared by every
    /// instance and every caller that reads it.
    /// </summary>
    public static HashSet<FileType> CaseFileTypes = new()
    {
        FileType.FilesFormed,
        FileType.FilesCreated,
        FileType.FilesSent,
        FileType.FilesGot,
        FileType.FilesDoneByFtp,       
        FileType.FilesClaimSigned,      
        FileType.FilesRepeatReturned
    };

    /// <summary>
    /// File types of documents that carry their own signature apart from the case. The refill error
    /// text below names these two kinds.
    /// </summary>
    public static HashSet<FileType> SeparateDocumentTypes = new()
    {
        FileType.ProtocolSigned,        // Протокол Испытаний
        FileType.RecordSigned,          // Первичная регистрация
    };
    
    /// <summary>
    /// Toolbar items and their popup menus are created in SetToolbar. Until it runs, they are null.
    /// </summary>
    protected DevExpress.XtraBars.BarLargeButtonItem OpenDocCheckListsBtn;
    
    protected BarLargeButtonItem BulkOperationsBtn;

    // ReSharper disable once InconsistentNaming
    protected PopupMenu BulkOperationsBtnPopUpMenu;

    protected BarLargeButtonItem ViewTemplateBtn;

    // ReSharper disable once InconsistentNaming
    protected PopupMenu ViewTemplateBtnPopUpMenu;

    protected BarLargeButtonItem DownloadTemplateBtn;

    // ReSharper disable once InconsistentNaming
    protected PopupMenu DownloadTemplateBtnPopUpMenu;
    
    protected BarLargeButtonItem SignBtn;

    // ReSharper disable once InconsistentNaming
    protected PopupMenu SignBtnPopUpMenu;

    /// <summary>
    /// The grid is sorted first by WorkReady descending, so ready rows come first. Within that it
    /// sorts by WorkQueued ascending, then by newest Dated, then by highest No. Dated is the period
    /// column, and the expression WorkReady = 1 is given as the period exemption.
    /// </summary>
    public DocClaimListForm()
        : base(new BaseListFormOptions<DocClaimModel>
        {
            CrudService = new DocClaimsService(),
            Sort = new Dictionary<string, DevExpress.Data.ColumnSortOrder>
            {
                { nameof(DocClaimModel.WorkReady), DevExpress.Data.ColumnSortOrder.Descending },
                { nameof(DocClaimModel.WorkQueued), DevExpress.Data.ColumnSortOrder.Ascending },
                { nameof(DocClaimModel.Dated), DevExpress.Data.ColumnSortOrder.Descending },
                { nameof(DocClaimModel.No), DevExpress.Data.ColumnSortOrder.Descending },
            },
            PeriodProperty = nameof(DocClaimModel.Dated),
            PeriodExemption = $"{nameof(DocClaimModel.WorkReady)} = 1"
        })
    { }

    /// <summary>
    /// Переопределить панель инструментов
    /// </summary>
    protected override void SetToolbar()
    {
        // The base toolbar has to exist first, because the links below are inserted at fixed
        // positions among its existing links. Inserting at an index past the end of the link
        // collection would fail.
        base.SetToolbar();
        
        ((System.ComponentModel.ISupportInitialize)this.BarMng).BeginInit();
        // BeginInit/BeginUpdate, matched by EndUpdate/EndInit at the end of the method, batch all
        // the item and link changes into one layout pass.
        this.Toolbar.BeginUpdate();
        
        this.OpenDocCheckListsBtn = new DevExpress.XtraBars.BarLargeButtonItem(this.BarMng, "Чек-лист")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "OpenDocCheckListsBtn",
        };
        this.OpenDocCheckListsBtn.ImageOptions.Image = (System.Drawing.Image)(Program.LocalSettings.ShowSmallIcons ? Resources.checklist_16 : Resources.checklist_32);
        this.OpenDocCheckListsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        this.OpenDocCheckListsBtn.ItemClick += OpenDocCheckListsBtnOnItemClick;
        // The true argument starts a new group before this link. Because of the inserts that
        // follow, this link ends up four places to the right, at index 12.
        this.Toolbar.LinksPersistInfo.Insert(9, new DevExpress.XtraBars.LinkPersistInfo(this.OpenDocCheckListsBtn, true));

        // Операции
        this.BulkOperationsBtn = new BarLargeButtonItem(BarMng, "Операции") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "BulkOperationsBtn",
        };
        this.BulkOperationsBtn.ImageOptions.Image = (System.Drawing.Image)(Program.LocalSettings.ShowSmallIcons ? Resources.batch_processing_16 : Resources.batch_processing_32);
        this.BulkOperationsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        this.BulkOperationsBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        this.BulkOperationsBtn.ButtonStyle = BarButtonStyle.DropDown;
        this.BulkOperationsBtn.ActAsDropDown = true;
        // ActAsDropDown is true and no ItemClick handler is attached, so clicking anywhere on this
        // button only opens the popup.
        this.BulkOperationsBtn.DropDownControl = this.BulkOperationsBtnPopUpMenu = new PopupMenu(this.BarMng)
        {
            Name = "BulkOperationsBtnPopUpMenu",
        };
        // Trace of the five inserts at 9, 10, 8, 9, 10: the final order from index 8 is view,
        // download, sign, the former base link at 8, checklist, bulk operations.
        this.Toolbar.LinksPersistInfo.Insert(10, new DevExpress.XtraBars.LinkPersistInfo(this.BulkOperationsBtn, true));
        
        var setStatusBtn = new BarLargeButtonItem(this.BarMng, "Изменить статус") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "setStatusBtn",
        };
        setStatusBtn.ImageOptions.Image = (System.Drawing.Image)(Program.LocalSettings.ShowSmallIcons ? Resources.status_16 : Resources.status_32);
        setStatusBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        setStatusBtn.ItemClick += this.SetStatusBtnOnItemClick;
        this.BulkOperationsBtnPopUpMenu.AddItem(setStatusBtn);
        
        var setDateBtn = new BarLargeButtonItem(this.BarMng, "Изменить дату") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "setDateBtn",
        };
        setDateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? DevExpress.Images.ImageResourceCache.Default.GetImage("images/scheduling/calendar_16x16.png") : DevExpress.Images.ImageResourceCache.Default.GetImage("images/scheduling/calendar_32x32.png");
        setDateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        setDateBtn.ItemClick += this.SetDateBtnOnItemClick;
        this.BulkOperationsBtnPopUpMenu.AddItem(setDateBtn);
        
        // Перезаполнить результаты
        var fillResultsBtn = new BarLargeButtonItem(this.BarMng, "Перезаполнить результаты") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "fillResultsBtn",
        };
        fillResultsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? DevExpress.Images.ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png") : DevExpress.Images.ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");
        fillResultsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        fillResultsBtn.ItemClick += this.FillResultsBtnOnItemClick;
        this.BulkOperationsBtnPopUpMenu.AddItem(fillResultsBtn);
        
        // Просмотр
        this.ViewTemplateBtn = new BarLargeButtonItem(this.BarMng, "Просмотр") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "ViewTemplateBtn",
        };
        this.ViewTemplateBtn.ImageOptions.Image = (System.Drawing.Image)(Program.LocalSettings.ShowSmallIcons ? Resources.viewfile_16 : Resources.viewfile_32);
        this.ViewTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        this.ViewTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        this.ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
        // ActAsDropDown is false, so the main part of the button raises ItemClick itself. The same
        // handler serves the popup entries, and it reads which item was clicked from the event
        // arguments.
        this.ViewTemplateBtn.ActAsDropDown = false;
        this.ViewTemplateBtn.DropDownControl = this.ViewTemplateBtnPopUpMenu = new PopupMenu(this.BarMng)
        {
            Name = "ViewTemplateBtnPopUpMenu",
        };
        this.ViewTemplateBtn.ItemClick += this.ViewTemplateBtnOnItemClick;
        this.Toolbar.LinksPersistInfo.Insert(8, new DevExpress.XtraBars.LinkPersistInfo(this.ViewTemplateBtn, true));

        // Fills the popup with one entry per template, each wired to the same click handler as the
        // button.
        DocClaimTemplateActions.PopulateTemplatePopup(this.ViewTemplateBtnPopUpMenu, "View", this.ViewTemplateBtnOnItemClick, true);

        // Скачать
        this.DownloadTemplateBtn = new BarLargeButtonItem(this.BarMng, "Скачать") {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "DownloadTemplateBtn",
        };
        this.DownloadTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png") : DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
        this.DownloadTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        this.DownloadTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
        this.DownloadTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
        this.DownloadTemplateBtn.ActAsDropDown = false;
        this.DownloadTemplateBtn.DropDownControl = this.DownloadTemplateBtnPopUpMenu = new PopupMenu(this.BarMng)
        {
            Name = "DownloadTemplateBtnPopUpMenu",
        };
        this.DownloadTemplateBtn.ItemClick += this.DownloadTemplateBtnOnItemClick;
        this.Toolbar.LinksPersistInfo.Insert(9, new DevExpress.XtraBars.LinkPersistInfo(this.DownloadTemplateBtn));

        DocClaimTemplateActions.PopulateTemplatePopup(this.DownloadTemplateBtnPopUpMenu, "Download", this.DownloadTemplateBtnOnItemClick, true);

        // Подписать
        var signItems = DocClaimSign.CreateButton(this.BarMng, this.SignBtnOnItemClick);
        this.SignBtn = signItems.Item1;
        this.SignBtnPopUpMenu = signItems.Item2;
        this.Toolbar.LinksPersistInfo.Insert(10, new DevExpress.XtraBars.LinkPersistInfo(this.SignBtn));

        this.Toolbar.EndUpdate();
        ((System.ComponentModel.ISupportInitialize)this.BarMng).EndInit();
    }

    /// <summary>
    /// Asks for a single date and writes it to every selected claim one at a time. A failure on one
    /// claim is logged and shown, and the loop goes on to the next claim.
    /// </summary>
    private async void SetDateBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        // Returns when nothing is selected or focused. The pattern also rejects a null list.
        if (rows is not { Count: > 0 }) return;
        
        // Repeated rows are dropped using the model's equality, so no claim is updated twice.
        rows = [.. rows.Distinct()];
        if (!rows.Any()) return;

        var iib = new XtraInputBoxArgs
        {
            Caption = "Задать дату",
            Prompt = "Дата",
            DefaultButtonIndex = 0,
            Editor = new DateEdit(),
            DefaultResponse = DateTime.Now.Trunc()
        };
        // A cancelled dialog returns null and nothing is changed. The editor is a DateEdit, so a
        // confirmed value is cast to DateTime below.
        var dated = XtraInputBox.Show(iib);
        if (dated == null) return;
        
        // This check runs before the loading panel appears, so a throw here leaves the grid
        // untouched.
        if (this.Options.CrudService is not DocClaimsService crud)
            throw new Exception("Не удалось преобразовать crud");

        try
        {
            this.GridVw.ShowLoadingPanel();
            var _dated = (DateTime)dated;
            
            foreach (var row in rows)
            {
                try
                {
                    // The local row is changed only when the service reports success. A false
                    // result leaves the row as it was, with no message.
                    if (await crud.SetDatedAsync(row.Id, _dated))
                    {
                        row.Dated = _dated;
                        // The row is not reloaded, so its lock counter is advanced here by one. A
                        // null counter counts as 0 and becomes 1.
                        row.OptimisticLockField = (row.OptimisticLockField ?? 0) + 1;
                    }
                }
                catch (Exception exception)
                {
                    Program.Log.Error(exception);
                    XtraMessageBox.Show($"{row.Name}: {exception.Message}", "Ошибка изменения даты документа заявителя", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        finally{
            this.GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Opens report previews for all distinct selected claims, using the template or templates
    /// resolved from the clicked button or popup entry.
    /// </summary>
    private async void ViewTemplateBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        // A click that carries no item has nothing to resolve templates from.
        if (e.Item == null) return;

        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;

        rows = [.. rows.Distinct()];

        try
        {
            this.GridVw.ShowLoadingPanel();
            var templates = DocClaimTemplateActions.ResolveReports(e);
            // All claims and templates go in one call, so any exception in it is reported once, in
            // a single error box.
            await UiExts.OpenDocClaimsReportsAsync(rows, templates);
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            this.GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Opens the checklist form for the distinct Ids of the selected claims. Here duplicates are
    /// removed by Id, not by model equality.
    /// </summary>
    private async void OpenDocCheckListsBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;

        await UiExts.OpenDocCheckListsFormFromDocClaimAsync(rows.Select(s => s.Id).Distinct().ToList());
    }

    /// <summary>
    /// Asks for a status through a search lookup over StatusModel and applies it to each distinct
    /// selected claim in turn, reporting failures per claim.
    /// </summary>
    private async void SetStatusBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;
        rows = [.. rows.Distinct()];
        if (!rows.Any()) return;
        
        
        var crudStatus = UiExts.GetCrudService<StatusModel>();
        var iib = new XtraInputBoxArgs
        {
            Caption = "Задать статус",
            Prompt = "Статус",
            DefaultButtonIndex = 0,
            Editor = new BaseSearchLookUpEdit<StatusModel>(new()
            {
                CrudService = crudStatus
            }),
            DefaultResponse = null,
        };
        // A cancelled dialog returns null. Otherwise the lookup's value is cast to int and used as
        // the status Id.
        var value = XtraInputBox.Show(iib);
        if (value == null) return;
        
        if (this.Options.CrudService is not DocClaimsService crud)
            throw new Exception("Не удалось преобразовать crud");

        try
        {
            this.GridVw.ShowLoadingPanel();
            var statusId = (int)value;
            // The status is fetched once and the same object is applied to every row, so its Id
            // and Name are copied into the local rows on success.
            var status = await crudStatus.GetAsync(statusId);
            
            foreach (var row in rows)
            {
                try
                {
                    if (await crud.SetStatusAsync(row.Id, status))
                    {
                        row.StatusId = status.Id;
                        row.StatusName = status.Name;
                        row.OptimisticLockField = (row.OptimisticLockField ?? 0) + 1;
                    }
                }
                catch (Exception exception)
                {
                    Program.Log.Error(exception);
                    XtraMessageBox.Show($"{row.Name}: {exception.Message}", "Ошибка изменения статуса заявки", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        finally{
            this.GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// When the clicked item resolves to no document type, the whole selection goes to EnqueueAsync
    /// and the handler ends. Otherwise OnDocumentAsync gets the rows, the type, and a callback that
    /// opens the signing preview under the loading panel.
    /// </summary>
    private async void SignBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.Item == null) return;

        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;

        var rowsUniq = rows.Distinct().ToList();
        var documentType = DocClaimTemplateActions.SignDocumentType(e);
        if (documentType == null)
        {
            await DocClaimSign.EnqueueAsync(rowsUniq);
            return;
        }

        // The callback handles its own errors and hides the loading panel when it finishes, so
        // anything it throws is logged and shown instead of leaving the async void handler.
        await DocClaimSign.OnDocumentAsync(rowsUniq, documentType.Value, async () =>
        {
            try
            {
                this.GridVw.ShowLoadingPanel();
                await UiExts.OpenSignPreviewAsync(rowsUniq, documentType.Value);
            }
            catch (Exception exception)
            {
                Program.Log.Error(exception);
                XtraMessageBox.Show(exception.Message, "Подписать", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.GridVw.HideLoadingPanel();
            }
        });
    }

    private void DownloadTemplateBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        if (e.Item == null) return;

        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;

        // The rows become dictionary keys below. ToDictionary throws on a duplicate key, so the
        // duplicates are removed first.
        var uniq = rows.Distinct().ToList();

        var owd = new FolderBrowserDialog
        {
            Description = @"Выберите папку для выгрузки",
            ShowNewFolderButton = true,
        };
        var result = owd.ShowDialog();
        // Any answer other than OK cancels before anything is generated.
        if (result != DialogResult.OK) return;

        try
        {
            this.GridVw.ShowLoadingPanel();
            // Besides the report list, the clicked item also decides whether attachment files are
            // downloaded next to the reports.
            var reports = DocClaimTemplateActions.ResolveReports(e, out var downloadAttachmentFiles);
            var fm = new ProcessForm<DocClaimModel>(uniq.ToDictionary(k => k, _ => ToDoActionEnum.Сформировать), typeof(ParametersValuesService), new()
            {
                Directory = owd.SelectedPath,
                Reports = reports.Cast<IReport<DocClaimModel>>().ToList(),
                DownloadAttachmentFiles = downloadAttachmentFiles,
            }) {
                Text = "Скачивание документов"
            };
            fm.ToDoAction += ToDoAction;
            // ShowDialog blocks until the process form closes, so the loading panel stays up for
            // the whole download.
            fm.ShowDialog();
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            this.GridVw.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Handles one claim for the download ProcessForm and reports the outcome only through
    /// formResult. The possible results are Ошибка when the parameters have errors or something
    /// throws, Отменен when the user declines to overwrite the folder, Предупреждение when there
    /// were warnings, and Успех otherwise. Only the Сформировать action is handled.
    /// </summary>
    public static async Task ToDoAction(KeyValuePair<DocClaimModel, ToDoActionEnum> payload, Type parametersValuesServiceType,
        ProcessFormParametersModel<DocClaimModel> parameters, ProcessItemModel formResult)
    {
        // Resets the result so a reused ProcessItemModel carries nothing over from an earlier run.
        formResult.Name = payload.Key.Name;
        formResult.Result = ProcessItemResult.Ожидание;
        formResult.ErrorMessage = "";
        try
        {
            if (payload.Value == ToDoActionEnum.Сформировать)
            {
                var parametersValuesService = new ParametersValuesService(payload.Key.Id);
                // Parameter computation runs on the thread pool. Error messages stop this claim
                // before any file is written.
                var parametersValues = await Task.Run(() => parametersValuesService.ExecuteAsync(true));
                var msgE = parametersValues.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error).ToList();
                if (msgE.Any())
                {
                    formResult.Result = ProcessItemResult.Ошибка;
                    formResult.ErrorMessage = string.Join("\r\n", msgE.Select(s => s.Message));
                    return;
                }
                var msgW = parametersValues.Messages.Where(w => w.MessageType == ParameterResultMessageType.Warning).ToList();
                var hasWarnings = msgW.Any();
                // Warnings are kept in ErrorMessage and turn the final result into Предупреждение
                // instead of Успех.
                if (hasWarnings)
                    formResult.ErrorMessage = string.Join("\r\n", msgW.Select(s => s.Message));
                formResult.Result = ProcessItemResult.Обработка;
                // The folder name is the number left-padded with zeros to five digits, followed by
                // the date. For example, No 42 gives "00042 от " and then the date as dd.MM.yyyy.
                // Longer numbers are not cut.
                var claimDirName = $"{Convert.ToString(payload.Key.No).PadLeft(5, '0')} от {payload.Key.Dated:dd.MM.yyyy}";
                var claimDirFilepath = Path.Combine(parameters.Directory, claimDirName);
                
                var results = new List<ReportResultModel>();
                foreach (var report in parameters.Reports)
                {
                    // A report may return several results, and each becomes its own file named
                    // after its trimmed Title.
                    var reportResults = await Task.Run(() => report.ExecuteAsync(payload.Key, parametersValues));
                    foreach (var reportResult in reportResults)
                    {
                        // PathInside throws if a title would escape the claim folder. That aborts
                        // the whole claim through the catch below.
                        var filepath = PathInside(claimDirFilepath, reportResult.Title.Trim());
                        // If the file already exists, the user is asked about it. A No answer
                        // drops only that file from the list. These prompts come before the folder
                        // check, so a user can approve files and still decline the folder.
                        if (!File.Exists(filepath) || XtraMessageBox.Show($"Файл {reportResult.Title} уже существует. Перезаписать?", "Скачивание файлов", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            reportResult.NewFilename = filepath;
                            results.Add(reportResult);
                        }
                    }
                }
                if (results.Any())
                {
                    if (Directory.Exists(claimDirFilepath))
                    {
                        // Declining here marks the claim Отменен and returns before any file is
                        // moved or any attachment is downloaded. The generated source files stay
                        // where the reports left them.
                        if (XtraMessageBox.Show($"Папка {claimDirName} уже существует. Перезаписать?", "Скачивание файлов", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            formResult.Result = ProcessItemResult.Отменен;
                            return;
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(claimDirFilepath);
                    }

                    foreach (var reportResult in results)
                    {
                        // Copy with overwrite followed by Delete acts as a move that replaces an
                        // existing target.
                        File.Copy(reportResult.Filename, reportResult.NewFilename, true);
                        File.Delete(reportResult.Filename);
                    }
                }

                // Attachments are fetched even when no report file was written.
                // Directory.CreateDirectory also creates the claim folder itself if it is missing.
                if (parameters.DownloadAttachmentFiles)
                {
                    // The vehicle folder is named after the checklist's VIN, cleaned by DirName.
                    // When there is no VIN, the fallback is "Чек-лист" plus the claim's
                    // CheckListId.
                    var vehicleDirName = DirName(parametersValuesService.Checklist?.Vin, $"Чек-лист {payload.Key.CheckListId}");
                    var filesCrud = new FilesCrudService();
                    // The claim model is passed along with the filter, supplying the value for its
                    // @Id placeholder. The query selects files linked to this claim through
                    // files_sources.
                    var files = await filesCrud.GetListAsync(@" EXISTS
                         (SELECT NULL
                          FROM files_sources fs
                          WHERE     fs.FileId = x.Id
                                AND fs.Source = 'doc_claims'
                                AND fs.SourceId = @Id) ",
                        payload.Key);
                    if (files.Any())
                    {
                        // Files of the claim itself go into a folder named after the client and
                        // the vehicle folder name.
                        var clientDirName = DirName($"{payload.Key.Client} {vehicleDirName}", vehicleDirName);
                        var clientDirFilepath = Path.Combine(claimDirFilepath, clientDirName);
                        if (!Directory.Exists(clientDirFilepath))
                        {
                            Directory.CreateDirectory(clientDirFilepath);
                        }
                        foreach (var file in files)
                        {
                            var clientFilename = PathInside(clientDirFilepath, file.Filename);
                            var modelWithBody = await filesCrud.GetWithBodyAsync(file.Id);
                            // WriteAllBytesAsync replaces a file of the same name without asking,
                            // so an attachment with a repeated name ends up holding the last body
                            // written.
                            await File.WriteAllBytesAsync(clientFilename, modelWithBody.Data);
                        }
                    }
                    // Files linked to the claim's checklist are written into the vehicle folder,
                    // one level above the claim's own files.
                    var linkedFiles = await filesCrud.GetListAsync(@" EXISTS
                         (SELECT NULL
                          FROM files_sources fs
                          WHERE     fs.FileId = x.Id
                                AND fs.Source = 'doc_checklists'
                                AND fs.SourceId = @CheckListId) ",
                        payload.Key);
                    if (linkedFiles.Any())
                    {
                        var clientDirFilepath = Path.Combine(claimDirFilepath, vehicleDirName);
                        if (!Directory.Exists(clientDirFilepath))
                        {
                            Directory.CreateDirectory(clientDirFilepath);
                        }
                        var photoIndex = 1;
                        // Files are sorted by Id so that photo numbering is stable between runs.
                        foreach (var file in linkedFiles.OrderBy(o => o.Id))
                        {
                            var clientFilename = PathInside(clientDirFilepath, file.Filename);
                            if (file.Type == FileType.FileJpg)
                                clientFilename = Path.Combine(clientDirFilepath, $"Фотография {photoIndex++}{(string.IsNullOrWhiteSpace(Path.GetExtension(file.Filename)) ? ".file" : Path.GetExtension(file.Filename))}");
                            var modelWithBody = await filesCrud.GetWithBodyAsync(file.Id);
                            await File.WriteAllBytesAsync(clientFilename, modelWithBody.Data);
                        }
                    }
                    // Files linked to the claim's broker go into a Брокер subfolder of the vehicle
                    // folder.
                    var linkedBrokerFiles = await filesCrud.GetListAsync(@" EXISTS
                                     (SELECT NULL
                                      FROM files_sources fs
                                      WHERE     fs.FileId = x.Id
                                            AND fs.Source = 'brokers'
                                            AND fs.SourceId = @BrokerId) ",
                        payload.Key);
                    if (linkedBrokerFiles.Any())
                    {
                        var vehicleDirFilepath = Path.Combine(claimDirFilepath, vehicleDirName);
                        if (!Directory.Exists(vehicleDirFilepath))
                        {
                            Directory.CreateDirectory(vehicleDirFilepath);
                        }
                        const string brokerDirName = "Брокер";
                        var brokerDirFilepath = Path.Combine(vehicleDirFilepath, brokerDirName);
                        if (!Directory.Exists(brokerDirFilepath))
                        {
                            Directory.CreateDirectory(brokerDirFilepath);
                        }
                        foreach (var file in linkedBrokerFiles)
                        {
                            var clientFilename = PathInside(brokerDirFilepath, file.Filename);
                            var modelWithBody = await filesCrud.GetWithBodyAsync(file.Id);
                            await File.WriteAllBytesAsync(clientFilename, modelWithBody.Data);
                        }
                    }
                }
                
                formResult.Result = hasWarnings ? ProcessItemResult.Предупреждение : ProcessItemResult.Успех;
                return;
            }
            // Any action other than Сформировать ends up here and is reported as an error for this
            // claim.
            throw new Exception($"Необработанная команда {payload.Value:G}");
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            // The exception text is put before any warnings already gathered. The trim removes the
            // dangling line break when there were none: "X" with no warnings gives "X\r\n", which
            // is trimmed to "X".
            formResult.ErrorMessage = $"{exception.Message}\r\n{formResult.ErrorMessage}".Trim('\r', '\n');
            formResult.Result = ProcessItemResult.Ошибка;
        }
    }
    
    /// <summary>
    /// Resolves name under dir and throws IOException if the result falls outside dir. For example,
    /// dir C:\out with name ..\x.txt resolves to C:\x.txt, which fails the check. An empty name or
    /// "." resolves to dir itself, which lacks the trailing separator and is rejected as well.
    /// </summary>
    private static string PathInside(string dir, string name)
    {
        var baseFull = Path.GetFullPath(dir);
        var full = Path.GetFullPath(Path.Combine(baseFull, name));
        // The trailing separator makes the check match whole folder names, so C:\outer\x does not
        // pass for dir C:\out. The comparison ignores case.
        var prefix = Path.EndsInDirectorySeparator(baseFull) ? baseFull : baseFull + Path.DirectorySeparatorChar;
        if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            throw new IOException($"Недопустимое имя файла: {name}");
        return full;
    }

    /// <summary>Имя папки на диске: без недопустимых символов, резерв при пустом имени.</summary>
    public static string DirName(string? name, string fallback)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Each character that is invalid in a file name becomes an underscore, then spaces and
        // trailing dots are trimmed. For example, "A/B. " becomes "A_B". A null name, or one that
        // ends up empty, returns the fallback.
        var safe = new string((name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim().TrimEnd('.', ' ');
        return safe.Length > 0 ? safe : fallback;
    }
    
    /// <summary>
    /// Returns true at once when the service reports no warnings for the claim. Otherwise it lists
    /// the warnings and returns true only if the user answers Yes.
    /// </summary>
    protected override async Task<bool> CheckBeforeCommitAsync(DocClaimModel row)
    {
        if (this.Options.CrudService is not DocClaimsService crud)
            throw new Exception("Не удалось преобразовать crud");

        var warningMessages = await crud.GetWarningsAsync(row.Id);
        if (warningMessages is not { Count: > 0 }) return true;

        return XtraMessageBox.Show($"Продолжить?\r\n{string.Join("\r\n", warningMessages)}", $"Проведение документа, номер {row.No} от {row.Dated:dd.MM.yyyy}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ==
               DialogResult.Yes;
    }
    
    /// <summary>
    /// Asks once for confirmation and then refills results for each distinct selected claim through
    /// a modal ProcessForm, which calls FillResultsToDoAction per claim.
    /// </summary>
    private void FillResultsBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        var dialogResult = XtraMessageBox.Show("Перезаполнить результаты?", "Результаты", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        // The confirmation comes before the selection is read, so it is shown even when no rows
        // are selected.
        if (dialogResult != DialogResult.OK) return;

        var rows = this.GridVw.GetSelectedFocusedRowsData<DocClaimModel>();
        if (rows is not { Count: > 0 }) return;
        
        // The rows become dictionary keys below, so duplicates have to be removed first.
        rows = [.. rows.Distinct()];

        try
        {
            this.GridVw.ShowLoadingPanel();
            // No directory or reports are needed, so an empty parameters model is passed.
            var fm = new ProcessForm<DocClaimModel>(rows.ToDictionary(k => k, _ => ToDoActionEnum.Перезаполнить), typeof(ParametersValuesService), new()) {
                Text = "Перезаполнение результатов"
            };
            fm.ToDoAction += this.FillResultsToDoAction;
            fm.ShowDialog();
        }
        catch (Exception exception)
        {
            Program.Log.Error(exception);
            XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            this.GridVw.HideLoadingPanel();
        }
    }
    
    /// <summary>
    /// Refills one claim's stored parameters inside its own connection and transaction. Every early
    /// exit rolls back, so nothing partial is saved. Signed claims and claims with an active
    /// signing job are refused with an error result.
    /// </summary>
    private async Task FillResultsToDoAction(KeyValuePair<DocClaimModel, ToDoActionEnum> payload, Type parametersValuesServiceType,
        ProcessFormParametersModel<DocClaimModel> notUsed, ProcessItemModel formResult)
    {
        formResult.Name = payload.Key.Name;
        formResult.Result = ProcessItemResult.Ожидание;
        formResult.ErrorMessage = "";
        
        // The connection and transaction are disposed when the method returns, on every path.
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        await db.OpenAsync();
        await using var trn = await db.BeginTransactionAsync();
        
        try
        {
            // The signed-claim check and the active-job check run inside the transaction.
            var signedClaim = await SignQueueService.SignedClaimAsync(payload.Key.Id, null, trn);
            if (signedClaim != null)
            {
                formResult.ErrorMessage = "У заявки есть подписанное дело или документ, подписанный ЭП отдельно (протокол испытаний, первичная запись), — результаты не перезаполняются";
                formResult.Result = ProcessItemResult.Ошибка;
                await trn.RollbackAsync();
                return;
            }

            if (await SignQueueService.HasActiveJobAsync(payload.Key.Id, trn))
            {
                formResult.ErrorMessage = "Заявка на подписи (дело или отдельный документ) — результаты не перезаполняются (снять — «Отменить» в очереди подписи)";
                formResult.Result = ProcessItemResult.Ошибка;
                await trn.RollbackAsync();
                return;
            }

            var parametersValuesService = new ParametersValuesService(payload.Key.Id);
            var parametersValues = await parametersValuesService.ExecuteAsync(false);
            if (parametersValues.Messages.Any(a => a.MessageType == ParameterResultMessageType.Error))
            {
                var messagesE = parametersValues.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error).Select(s => s.Message);
                formResult.ErrorMessage = string.Join("\r\n", messagesE);
                formResult.Result = ProcessItemResult.Ошибка;
                await trn.RollbackAsync();
                return;
            }
            
            // Every non-error message counts as a warning here. All of them are joined with
            // Environment.NewLine, and the final result becomes Предупреждение.
            var hasMessages = parametersValues.Messages.Count > 0;
            if (hasMessages)
            {
                formResult.ErrorMessage = string.Join(Environment.NewLine, parametersValues.Messages.Select(s => s.Message));
            }

            if (parametersValues.Parameters != null)
            {
                // Only frozen parameters are written back, in Sort order. Stored parameters that
                // are neither frozen now nor deterministic are left as they are.
                var rows = parametersValues.Parameters
                    .Where(parametersValuesService.IsFrozen)
                    .OrderBy(o => o.Sort);

                var parametersCrud = UiExts.GetEntityService<DocClaimParameterModel>();
                // The stored parameters are read inside the transaction, by MasterId equal to the
                // claim Id.
                var existsParameters = await parametersCrud.GetListAsync(" MasterId=@Id ", payload.Key, trn);
                // Stored rows of deterministically calculated parameters are deleted first. Those
                // deleted rows are not matched below, so such parameters are inserted anew.
                foreach (var ro in existsParameters
                             .Where(w => parametersValuesService.IsDeterministicCalc(w.ParameterId)))
                {
                    await parametersCrud.DeleteAsync(ro.Id, trn);
                }
                foreach (var row in rows)
                {
                    // A frozen parameter reuses the stored row with the same ParameterId unless
                    // that parameter is deterministic. Otherwise a new model is created, and its
                    // Id of 0 or less sends it to InsertAsync.
                    var parameter = existsParameters
                                        .FirstOrDefault(f => f.ParameterId == row.ParameterId && !parametersValuesService.IsDeterministicCalc(f.ParameterId)) ?? new();
                    parameter.ParameterId = row.ParameterId;
                    parameter.ParameterName = row.ParameterName;
                    parameter.ParameterType = row.ParameterType;
                    parameter.ParameterFraction = row.ParameterFraction;
                    parameter.ParameterComboValues = row.ParameterComboValues;
                    parameter.Sort = row.Sort;
                    parameter.Value = row.Value;
                    parameter.OutputFormat = row.OutputFormat;
                    parameter.RangeFrom = row.RangeFrom;
                    parameter.RangeTo = row.RangeTo;
                    parameter.ParameterTag = row.Tag;
                    // MasterId is set every time, so new rows are tied to this claim.
                    parameter.MasterId = payload.Key.Id;
                    if (parameter.Id <= 0)
                        await parametersCrud.InsertAsync(parameter, trn);
                    else
                        await parametersCrud.UpdateAsync(parameter, trn);
                }
            }            
        
            // The result is set before the commit. If the commit throws, the catch overwrites it
            // with Ошибка.
            formResult.Result = hasMessages ? ProcessItemResult.Предупреждение : ProcessItemResult.Успех;
            await trn.CommitAsync();
        }
        catch (Exception e)
        {
            await trn.RollbackAsync();
            Program.Log.Error(e);
            formResult.ErrorMessage = $"{e.Message}\r\n{formResult.ErrorMessage}".Trim('\r', '\n');
            formResult.Result = ProcessItemResult.Ошибка;
        }
    }
}
