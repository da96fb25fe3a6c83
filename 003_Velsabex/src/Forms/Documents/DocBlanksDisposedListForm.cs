/*
 * Lists disposed blank documents filtered by their Dated value and adds two toolbar drop-downs.
 * One opens reports for the selected rows and the other saves them to a folder. SetToolbar builds
 * both menus from the same template file types, and it wires each menu item and the main button to
 * one shared handler per action. Both handlers take the selected or focused rows, drop duplicates,
 * and pass the clicked item's Tag, the report type and the parameters service type to a report
 * helper. The view path awaits that helper, while the download path first asks for a target folder
 * and then runs synchronously.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Properties;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Services.Blanks;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Documents
{
    /// <summary> Реализованные бланки </summary>
    public class DocBlanksDisposedListForm : BaseListForm<DocBlankDisposeModel>
    {
        protected BarLargeButtonItem ViewTemplateBtn;
        protected PopupMenu ViewTemplateBtnPopUpMenu;
        protected BarLargeButtonItem DownloadTemplateBtn;
        protected PopupMenu DownloadTemplateBtnPopUpMenu;

        public DocBlanksDisposedListForm()
            : base(new BaseListFormOptions<DocBlankDisposeModel>
            {
                CrudService = new DocBlanksDisposeService()
                , PeriodProperty = nameof(DocBlankDisposeModel.Dated)
            })
        {
        }

        /// <summary>
        /// The base toolbar is built first so the inserts below land among its existing links.
        /// BeginInit and BeginUpdate are closed in reverse order at the end to batch all the
        /// additions.
        /// </summary>
        protected override void SetToolbar()
        {
            base.SetToolbar();
            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            ViewTemplateBtn = new BarLargeButtonItem(BarMng, "Просмотр") { PaintStyle = BarItemPaintStyle.CaptionGlyph, Name = nameof(ViewTemplateBtn) };
            ViewTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.viewfile_16 : Resources.viewfile_32;
            ViewTemplateBtn.CaptionAlignment = (Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom);
            ViewTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            // With ActAsDropDown off, clicking the button body raises ItemClick on its own and
            // only the arrow opens the menu. That body click reaches the same handler with the
            // button's own Tag.
            ViewTemplateBtn.ActAsDropDown = false;
            ViewTemplateBtnPopUpMenu = new PopupMenu(BarMng) { Name = "ViewTemplateBtnPopUpMenu" };
            ViewTemplateBtn.DropDownControl = ViewTemplateBtnPopUpMenu;
            ViewTemplateBtn.ItemClick += ViewTemplateBtnOnItemClick;
            // Inserting at index 8 makes View the ninth toolbar link, and the true flag starts a
            // new group. The insert requires the base toolbar to already hold at least 8 links.
            Toolbar.LinksPersistInfo.Insert(8, new LinkPersistInfo(ViewTemplateBtn, true));
            foreach (var fileType in DocBlanksDisposedRecordForm.TemplateFileTypes)
            {
                // Only file types whose enum name starts with "Шаблон", ignoring case, get a menu
                // entry; other entries of TemplateFileTypes are skipped.
                if (!fileType.ToString("G").StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase)) continue;

                var displayAttribute = fileType.GetAttribute<DisplayAttribute>();
                var caption = displayAttribute?.Name;
                // The caption falls back to the enum name when the Display attribute is missing or
                // its Name is blank.
                caption = string.IsNullOrWhiteSpace(caption) ? fileType.ToString("G") : caption;
                // Item names embed the numeric enum value, which keeps them distinct per file
                // type. The file type itself is handed over so the shared handler can tell which
                // template was chosen.
                var button = ViewTemplateBtnPopUpMenu.AddButton($"ViewFileType{(int)fileType}Btn", caption, false, fileType);
                button.ItemClick += ViewTemplateBtnOnItemClick;
            }

            // The string "parameters" is passed here in place of a file type, and it reaches the
            // report helper by the same route.
            var viewParameters = ViewTemplateBtnPopUpMenu.AddButton("ViewAllParametersBtn", "Параметры и значения", true, "parameters");
            viewParameters.ItemClick += ViewTemplateBtnOnItemClick;

            DownloadTemplateBtn = new BarLargeButtonItem(BarMng, "Скачать") { PaintStyle = BarItemPaintStyle.CaptionGlyph, Name = nameof(DownloadTemplateBtn) };
            DownloadTemplateBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png") : ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
            DownloadTemplateBtn.CaptionAlignment = (Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom);
            DownloadTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            DownloadTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            DownloadTemplateBtn.ActAsDropDown = false;
            DownloadTemplateBtnPopUpMenu = new PopupMenu(BarMng) { Name = "DownloadTemplateBtnPopUpMenu" };
            DownloadTemplateBtn.DropDownControl = DownloadTemplateBtnPopUpMenu;
            DownloadTemplateBtn.ItemClick += DownloadTemplateBtnOnItemClick;
            // Index 9 puts Download directly after View; unlike View, it is inserted without a
            // group separator.
            Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(DownloadTemplateBtn));
            foreach (var fileType in DocBlanksDisposedRecordForm.TemplateFileTypes)
            {
                if (!fileType.ToString("G").StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase)) continue;

                var displayAttribute = fileType.GetAttribute<DisplayAttribute>();
                var caption = displayAttribute?.Name;
                caption = string.IsNullOrWhiteSpace(caption) ? fileType.ToString("G") : caption;
                var button = DownloadTemplateBtnPopUpMenu.AddButton($"DownloadFileType{(int)fileType}Btn", caption, false, fileType);
                button.ItemClick += DownloadTemplateBtnOnItemClick;
            }

            var downloadParameters = DownloadTemplateBtnPopUpMenu.AddButton("DownloadAllParametersBtn", "Параметры и значения", true, "parameters");
            downloadParameters.ItemClick += DownloadTemplateBtnOnItemClick;

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        async void ViewTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item == null) return;

            // Rows come from the selection or the focused row, and nothing happens when neither
            // yields data.
            var rows = GridVw.GetSelectedFocusedRowsData<DocBlankDisposeModel>();
            if (rows == null || rows.Count == 0) return;

            // Duplicates are removed according to the model's equality before reports are built.
            var docs = rows.Distinct().ToList();

            // The loading panel is hidden in finally, so it goes away whether the report call
            // succeeds or throws.
            GridVw.ShowLoadingPanel();
            // This is an async void event handler, so errors must be caught here; they are logged
            // and shown rather than escaping to the UI thread.
            try { await e.Item.Tag.ViewReportsAsync(docs, typeof(DocBlanksDisposedReport), typeof(ParametersValuesDocDisposedBlanksService)); }
            catch (Exception exception)
            {
                Program.Log.Error(exception);
                XtraMessageBox.Show(exception.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { GridVw.HideLoadingPanel(); }
        }

        void DownloadTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.Item == null) return;

            var rows = GridVw.GetSelectedFocusedRowsData<DocBlankDisposeModel>();
            if (rows == null || rows.Count == 0) return;

            var docs = rows.Distinct().ToList();

            var fileDlg = new FolderBrowserDialog
            {
                Description = @"Выберите папку для выгрузки",
                ShowNewFolderButton = true
            };

            // The folder is chosen before the loading panel appears, and a cancelled dialog leaves
            // the grid untouched.
            if (fileDlg.ShowDialog() != DialogResult.OK) return;

            GridVw.ShowLoadingPanel();
            try
            {
                // Unlike viewing, the download runs synchronously on the UI thread while the
                // loading panel is shown.
                UiExts.DownloadReports(fileDlg.SelectedPath, e.Item.Tag, docs, typeof(DocBlanksDisposedReport), typeof(ParametersValuesDocDisposedBlanksService));
            }
            catch (Exception exception)
            {
                Program.Log.Error(exception);
                XtraMessageBox.Show(exception.Message, @"Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { GridVw.HideLoadingPanel(); }
        }
    }
}
