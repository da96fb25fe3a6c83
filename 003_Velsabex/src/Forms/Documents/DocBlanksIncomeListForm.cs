/*
 * Lists incoming strict-reporting blank documents and adds toolbar commands that view or save
 * filled templates for the selected rows. SetToolbar builds two drop-down buttons whose entries
 * come from DocBlanksIncomeRecordForm.TemplateFileTypes plus a fixed parameters entry, which keeps
 * the list and the record form on one set of template types. Each handler gathers the selected and
 * focused rows and drops repeats. It then hands them to UiExts with the entry's Tag, the income
 * report type and the income parameter-service type. Download first asks for a target folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalriTo;
using JalriTo.Documents;
using Velsabex.Controls;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Blanks;
using Velsabex.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DevExpress.Images;

namespace Velsabex.Forms.Documents
{
    /// <summary>
    /// Форма списка поступления бланков строгой отчетности
    /// </summary>
    public class DocBlanksIncomeListForm : BaseListForm<DocBlankIncomeModel>
    {
        #region Constructors

        /// <summary>
        /// Built inline so that the base receives the CRUD service and the name of the Dated
        /// property as PeriodProperty in one options object.
        /// </summary>
        public DocBlanksIncomeListForm() : base(
            new BaseListFormOptions<DocBlankIncomeModel>
            {
                CrudService = new DocBlanksIncomeService(), PeriodProperty = nameof(DocBlankIncomeModel.Dated)
            })
        {
        }

        #endregion Constructors

        #region BarItems

        protected BarLargeButtonItem ViewTemplateBtn;
        protected PopupMenu ViewTemplateBtnPopUpMenu;
        protected BarLargeButtonItem DownloadTemplateBtn;
        protected PopupMenu DownloadTemplateBtnPopUpMenu;

        #endregion BarItems

        protected override void SetToolbar()
        {
            // The base toolbar is built first because indexes 8 and 9 below count positions among
            // its links, so the base must already hold at least eight.
            base.SetToolbar();
            // Matched by EndUpdate and EndInit at the end of the method.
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
            this.ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            // The arrow opens the popup, while the main part raises ItemClick with the button's
            // own Tag, which is not set.
            this.ViewTemplateBtn.ActAsDropDown = false;
            this.ViewTemplateBtnPopUpMenu = new PopupMenu(this.BarMng) { Name = nameof(this.ViewTemplateBtnPopUpMenu) };
            this.ViewTemplateBtn.DropDownControl = this.ViewTemplateBtnPopUpMenu;
            this.ViewTemplateBtn.ItemClick += ViewTemplateBtnOnItemClick;
            // The true flag starts a new group, putting a separator before Просмотр.
            this.Toolbar.LinksPersistInfo.Insert(8, new LinkPersistInfo(this.ViewTemplateBtn, true));

            //типы файлов
            foreach (var value in DocBlanksIncomeRecordForm.TemplateFileTypes)
            {
                var name = value.ToString("G");
                // Only enum names starting with this prefix, compared ignoring case, become
                // entries.
                if (name.StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase))
                {
                    var descr = value.GetAttribute<DisplayAttribute>()?.Name;
                    // The enum name is used when the Display Name is missing or blank.
                    descr = String.IsNullOrWhiteSpace(descr) ? value.ToString("G") : descr;

                    // The FileType is stored as the Tag and forwarded by the handler. The numeric
                    // form in the name gives each type its own item name.
                    var btn = this.ViewTemplateBtnPopUpMenu.AddButton($"ViewFileType{value:D}Btn", descr, false, value);
                    btn.ItemClick += this.ViewTemplateBtnOnItemClick;
                }
            }
            // This entry's Tag is the string parameters rather than a FileType.
            var viewParamBtn = this.ViewTemplateBtnPopUpMenu.AddButton("ViewAllParametersBtn", "Параметры и значения",
                true, "parameters");
            viewParamBtn.ItemClick += this.ViewTemplateBtnOnItemClick;


            //Скачать
            this.DownloadTemplateBtn = new BarLargeButtonItem(this.BarMng, "Скачать")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph, Name = nameof(this.DownloadTemplateBtn)
            };
            this.DownloadTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
                ? ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png")
                : ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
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
            // Placed right after Просмотр, without a group separator.
            this.Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(this.DownloadTemplateBtn));


            //типы файлов
            foreach (var value in DocBlanksIncomeRecordForm.TemplateFileTypes)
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
            // Guards against a click that carries no item, since its Tag is read below.
            if (e.Item == null) return;

            var records = this.GridVw.GetSelectedFocusedRowsData<DocBlankIncomeModel>();
            // A null or empty result leaves before the loading panel is shown.
            if (records == null || records.Count == 0) return;

            // Distinct relies on the model's equality, so a record that appears more than once is
            // reported once. Without an equality override, only the same instance counts as a
            // repeat.
            var uniqueRecords = records.Distinct().ToList();

            // The panel is shown on the grid view rather than the form, and finally hides it even
            // when the report call throws.
            this.GridVw.ShowLoadingPanel();
            try
            {
                await UiExts.ViewReportsAsync(e.Item.Tag, uniqueRecords, typeof(DocBlanksIncomeReport),
                    typeof(ParametersValuesDocIncomeBlanksService));
            }
            catch (Exception ex)
            {
                // This is an async void handler, so an exception has no caller to go to. It is
                // logged and shown here instead.
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.GridVw.HideLoadingPanel();
            }
        }

        private void DownloadTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item == null) return;

            var records = this.GridVw.GetSelectedFocusedRowsData<DocBlankIncomeModel>();
            if (records == null || records.Count == 0) return;

            var uniqueRecords = records.Distinct().ToList();


            // Rows are checked before the dialog opens, so an empty selection never prompts for a
            // folder. Cancelling returns before the panel appears.
            var folderDialog = new FolderBrowserDialog
            {
                Description = "Выберите папку для выгрузки",
                ShowNewFolderButton = true
            };
            if (folderDialog.ShowDialog() != DialogResult.OK) return;

            this.GridVw.ShowLoadingPanel();
            try
            {
                // This is a synchronous call, so the grid stays covered by the loading panel until
                // it returns.
                UiExts.DownloadReports(folderDialog.SelectedPath, e.Item.Tag, uniqueRecords,
                    typeof(DocBlanksIncomeReport), typeof(ParametersValuesDocIncomeBlanksService));
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.GridVw.HideLoadingPanel();
            }
        }
    }
}
