/*
 * Edits one disposal record of strict-reporting blanks and adds toolbar commands that view or save
 * filled report templates for it. On load it seeds Options with a Dated default and a parameters
 * list panel before the base load runs. SetToolbar adds two drop-down buttons whose menu entries
 * are built from the static TemplateFileTypes set plus a fixed parameters entry, and each entry's
 * Tag carries what to produce. Both click handlers refuse to act on a missing or unsaved record.
 * They then pass the tag, a one-item list holding Record, and the report and parameter-service
 * types to UiExts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalriTo;
using JalriTo.Documents;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Velsabex.Controls;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Blanks;
using Velsabex.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Velsabex.BlanksControls;

namespace Velsabex.Forms.Documents
{
    /// <summary>
    /// Форма редактирования выбытия бланка строгой отчетности
    /// </summary>
    public class DocBlanksDisposedRecordForm : BaseRecordForm<DocBlankDisposeModel>
    {
        #region Constructors

        /// <summary>
        /// Each constructor gives the base a new DocBlanksDisposeService. They differ only in
        /// whether the base also gets nothing, an id or a ready record.
        /// </summary>
        public DocBlanksDisposedRecordForm(BaseRecordFormOptions parameters = null)
            : base(new DocBlanksDisposeService(), parameters)
        {
        }

        public DocBlanksDisposedRecordForm(int id, BaseRecordFormOptions parameters = null) : base(
            new DocBlanksDisposeService(), id, parameters)
        {
        }

        public DocBlanksDisposedRecordForm(DocBlankDisposeModel record, BaseRecordFormOptions parameters = null) : base(
            new DocBlanksDisposeService(), record, parameters)
        {
        }

        #endregion Constructors

        #region BarItems

        protected BarLargeButtonItem ViewTemplateBtn;
        protected PopupMenu ViewTemplateBtnPopUpMenu;
        protected BarLargeButtonItem DownloadTemplateBtn;
        protected PopupMenu DownloadTemplateBtnPopUpMenu;

        #endregion BarItems

        protected override Task BeforeFormOnLoadAsync()
        {
            // The parameters argument may be null in any constructor, so Options is created here
            // before its members are used.
            Options ??= new BaseRecordFormOptions();

            Options.DefaultValues ??= new();
            // The current time passed through Trunc is stored under the Dated key. This happens
            // only after DefaultValues itself has been made non-null.
            Options.DefaultValues.AddOrUpdate(nameof(DocBlankDisposeModel.Dated), DateTime.Now.Trunc());

            // Assigned outright, so any ParametersOptions set by the caller is replaced. The list
            // control type chosen here decides which panel shows the record's parameters.
            Options.ParametersOptions = new BaseRecordFormParametersOptions
            {
                HasParameters = true,
                ParametersListControlType = typeof(DocBlanksDisposedListControl),
                HeightAdd = UiExts.ZoomToHeight(0, 10, 20)
            };
            
            // Runs last so that the base load sees the filled-in Options.
            return base.BeforeFormOnLoadAsync();
        }

        protected override void SetToolbar()
        {
            // The base toolbar is built first because the inserts below place the new buttons at
            // fixed positions among its links.
            base.SetToolbar();
            // Paired with EndUpdate and EndInit at the end of the method so that all additions are
            // applied in one pass.
            this.BarMng.BeginInit();
            this.Toolbar.BeginUpdate();

            //Просмотр
            this.ViewTemplateBtn = new BarLargeButtonItem(this.BarMng, "Просмотр")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = nameof(this.ViewTemplateBtn)
            };
            this.ViewTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
                ? Properties.Resources.viewfile_16
                : Properties.Resources.viewfile_32;
            this.ViewTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
            this.ViewTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            // With DropDown style and ActAsDropDown off, the arrow opens the popup and the
            // button's main part raises ItemClick itself. No Tag is set on the main button.
            this.ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            this.ViewTemplateBtn.ActAsDropDown = false;
            this.ViewTemplateBtnPopUpMenu = new PopupMenu(this.BarMng) { Name = nameof(this.ViewTemplateBtnPopUpMenu) };
            this.ViewTemplateBtn.DropDownControl = this.ViewTemplateBtnPopUpMenu;
            this.ViewTemplateBtn.ItemClick += this.ViewTemplateBtnOnItemClick;
            // The true flag begins a new group, so a separator comes before Просмотр. Index 6
            // requires the base toolbar to hold at least six links.
            this.Toolbar.LinksPersistInfo.Insert(6, new LinkPersistInfo(this.ViewTemplateBtn, true));
            
            //типы файлов
            foreach (var value in TemplateFileTypes)
            {
                var name = value.ToString("G");
                // Only file types whose enum name starts with this prefix, compared ignoring case,
                // get a menu entry.
                if (name.StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase))
                {
                    var descr = value.GetAttribute<DisplayAttribute>()?.Name;
                    // Falls back to the enum name when the Display attribute is absent or its Name
                    // is blank.
                    descr = String.IsNullOrWhiteSpace(descr) ? value.ToString("G") : descr;

                    // The Tag is the FileType value itself, and the handler forwards it. The item
                    // name uses the numeric value, so a value of 5 would give ViewFileType5Btn.
                    var btn = this.ViewTemplateBtnPopUpMenu.AddButton($"ViewFileType{value:D}Btn", descr, false, value);
                    btn.ItemClick += this.ViewTemplateBtnOnItemClick;
                }
            }
            // This entry's Tag is the string parameters, so the handlers receive either a FileType
            // or this string.
            var viewParamBtn = this.ViewTemplateBtnPopUpMenu.AddButton("ViewAllParametersBtn",
                "Параметры и значения", true, "parameters");
            viewParamBtn.ItemClick += this.ViewTemplateBtnOnItemClick;


            //Скачать
            this.DownloadTemplateBtn = new BarLargeButtonItem(this.BarMng, "Скачать")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = nameof(this.DownloadTemplateBtn),
            };
            this.DownloadTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
                ? DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png")
                : DevExpress.Images.ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
            this.DownloadTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
            this.DownloadTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            this.DownloadTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            this.DownloadTemplateBtn.ActAsDropDown = false;
            this.DownloadTemplateBtnPopUpMenu =
                new PopupMenu(this.BarMng) { Name = nameof(this.DownloadTemplateBtnPopUpMenu) };
            this.DownloadTemplateBtn.DropDownControl = this.DownloadTemplateBtnPopUpMenu;
            this.DownloadTemplateBtn.ItemClick += this.DownloadTemplateBtnOnItemClick;
            // Placed right after Просмотр without the group flag, so no separator divides the two
            // buttons.
            this.Toolbar.LinksPersistInfo.Insert(7, new LinkPersistInfo(this.DownloadTemplateBtn));
            
            
            //типы файлов
            foreach (var value in TemplateFileTypes)
            {
                var name = value.ToString("G");
                if (name.StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase))
                {
                    var descr = value.GetAttribute<DisplayAttribute>()?.Name;
                    descr = String.IsNullOrWhiteSpace(descr) ? value.ToString("G") : descr;

                    var btn = this.DownloadTemplateBtnPopUpMenu.AddButton($"DownloadFileType{value:D}Btn", descr, false,
                        value);
                    btn.ItemClick += this.DownloadTemplateBtnOnItemClick;
                }
            }
            var downloadParamBtn = this.DownloadTemplateBtnPopUpMenu.AddButton("DownloadAllParametersBtn",
                "Параметры и значения", true, "parameters");
            downloadParamBtn.ItemClick += this.DownloadTemplateBtnOnItemClick;


            this.Toolbar.EndUpdate();
            this.BarMng.EndInit();
        }

        private async void ViewTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            // There is nothing to report while no record is loaded.
            if (Record == null) return;

            // The report input is the Record object itself. Pending edits stop the action and the
            // user is asked to save first.
            if (HasRecordChanged)
            {
                XtraMessageBox.Show("Сохраните запись", "Просмотр документов", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The handle is kept so that finally hides exactly this panel, whether the report call
            // succeeds or throws.
            var loadScreenHandle = ShowLoadingPanel();
            try
            {
                // Wrapping the single record in a list lets it go through the same multi-record
                // report call that the list form uses for its selected rows.
                await UiExts.ViewReportsAsync(e.Item.Tag,
                    new List<DocBlankDisposeModel> { Record },
                    typeof(DocBlanksDisposedReport),
                    typeof(ParametersValuesDocDisposedBlanksService)
                );
            }
            catch (Exception ex)
            {
                // This is an async void handler, so an escaping exception would reach no caller.
                // Errors are therefore logged and shown here.
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(loadScreenHandle);
            }
        }

        private void DownloadTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            if (Record == null) return;

            if (HasRecordChanged)
            {
                XtraMessageBox.Show("Сохраните запись", "Скачивание документов", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The folder is chosen before the loading panel appears. Cancelling leaves without
            // ever showing the panel.
            var folderDialog = new FolderBrowserDialog
            {
                Description = "Выберите папку для выгрузки",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() != DialogResult.OK) return;


            var loadScreenHandle = ShowLoadingPanel();
            try
            {
                var folderPath = folderDialog.SelectedPath;
                var tag = e.Item.Tag;
                // A capacity of 1 matches the single record placed in the list.
                var record = new List<DocBlankDisposeModel>(1) { Record };

                // This is a synchronous call on the UI thread, so the loading panel stays up until
                // it returns.
                UiExts.DownloadReports(folderPath,
                    tag,
                    record,
                    typeof(DocBlanksDisposedReport),
                    typeof(ParametersValuesDocDisposedBlanksService)
                );
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(loadScreenHandle);
            }
        }

        //типы файлов с шаблонами для заполнения
        public static HashSet<FileType> TemplateFileTypes = new()
        {
            FileType.DocBlanksDisposedTemplate
        };
    }
}
