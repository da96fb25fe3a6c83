/*
 * Record form for an incoming blanks document, built on BaseRecordForm with a
 * DocBlanksIncomeService. Before the form loads, it sets a default for Dated and turns on a
 * parameters panel backed by DocBlanksIncomeListControl. SetToolbar adds View and Download
 * drop-down buttons. Their menus list the file types in TemplateFileTypes plus a parameters entry,
 * and each main button and its menu items send clicks to one handler per action. Each handler acts
 * only on a saved current record and passes it, with the report type and the parameters service
 * type, to UiExts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.BlanksControls;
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
using DevExpress.XtraSplashScreen;

namespace Velsabex.Forms.Documents
{
    public class DocBlanksIncomeRecordForm : BaseRecordForm<DocBlankIncomeModel>
    {
        /// <summary>
        ///     Просмотр документа
        /// </summary>
        protected BarLargeButtonItem ViewTemplateBtn;

        /// <summary>
        ///     Просмотр документа меню
        /// </summary>
        protected PopupMenu ViewTemplateBtnPopUpMenu;

        /// <summary>
        ///     Скачать
        /// </summary>
        protected BarLargeButtonItem DownloadTemplateBtn;

        /// <summary>
        ///     Скачать меню
        /// </summary>
        protected PopupMenu DownloadTemplateBtnPopUpMenu;

        /// <summary>
        /// Each constructor creates its own DocBlanksIncomeService. This overload passes no record
        /// or id to the base, while the next two pass an id or a ready model.
        /// </summary>
        public DocBlanksIncomeRecordForm(BaseRecordFormOptions parameters = null)
            : base(new DocBlanksIncomeService(), parameters)
        {
        }

        public DocBlanksIncomeRecordForm(int id, BaseRecordFormOptions parameters = null) :
            base(new DocBlanksIncomeService(), id, parameters)
        {
        }

        public DocBlanksIncomeRecordForm(DocBlankIncomeModel record, BaseRecordFormOptions parameters = null) :
            base(new DocBlanksIncomeService(), record, parameters)
        {
        }

        protected override System.Threading.Tasks.Task BeforeFormOnLoadAsync()
        {
            // This runs before the base load step so that the base sees these options. A null
            // Options is replaced and a missing DefaultValues dictionary is created, so the Dated
            // default can always be stored.
            Options = Options ?? new BaseRecordFormOptions();
            if (Options.DefaultValues == null) Options.DefaultValues = new Dictionary<string, object>();
            // Dated defaults to DateTime.Now passed through Trunc, which replaces any Dated
            // default the caller supplied.
            Options.DefaultValues.AddOrUpdate("Dated", DateTime.Now.Trunc());
            // ParametersOptions is replaced outright, so any parameters settings passed in by the
            // caller are discarded.
            Options.ParametersOptions = new BaseRecordFormParametersOptions
            {
                HasParameters = true,
                ParametersListControlType = typeof(DocBlanksIncomeListControl),
                HeightAdd = UiExts.ZoomToHeight(
                    0,
                    10,
                    20)
            };
            return base.BeforeFormOnLoadAsync();
        }

        #region Toolbar

        /// <summary>
        ///     Шаблоны доступные для просмотра
        /// </summary>
        public static HashSet<FileType> TemplateFileTypes = new HashSet<FileType>
        {
            FileType.ШаблонДокВходящегоБланкаПисьмо
        };

        /// <summary>
        /// The base is called first because the inserts below use positions among the links it has
        /// already placed. BeginInit and BeginUpdate batch the changes until the matching calls at
        /// the end.
        /// </summary>
        protected override void SetToolbar()
        {
            base.SetToolbar();
            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            #region Посмотреть

            ViewTemplateBtn = new BarLargeButtonItem(BarMng, "Просмотр")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "ViewTemplateBtn"
            };
            // Icon size and caption side follow ShowSmallIcons: small icons put the caption below,
            // and large ones put it to the right.
            ViewTemplateBtn.ImageOptions.Image =
                Program.LocalSettings.ShowSmallIcons
                    ? Resources.viewfile_16
                    : Resources.viewfile_32;
            ViewTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Bottom
                : BarItemCaptionAlignment.Right;
            ViewTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            // DropDown style with ActAsDropDown off splits the button. Its main part raises
            // ItemClick, wired to the same handler as the menu items, while the arrow opens the
            // popup menu.
            ViewTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            ViewTemplateBtn.ActAsDropDown = false;

            ViewTemplateBtnPopUpMenu = new PopupMenu(BarMng)
            {
                Name = "ViewTemplateBtnPopUpMenu"
            };
            ViewTemplateBtn.DropDownControl = ViewTemplateBtnPopUpMenu;
            ViewTemplateBtn.ItemClick += ViewTemplateBtnOnItemClick;
            // The button is inserted at index 6 of the toolbar links, and true starts a new group.
            // The index must not exceed the number of links the base created.
            Toolbar.LinksPersistInfo.Insert(6, new LinkPersistInfo(ViewTemplateBtn, true));

            // The static set is read only when the toolbar is built, so later changes to it do not
            // reach a form already built. A member whose enum name lacks the prefix gets no menu
            // entry.
            foreach (var t in TemplateFileTypes)
                if (t.ToString("G").StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase))
                {
                    var caption = t.GetAttribute<DisplayAttribute>()?.Name;
                    // The caption is the DisplayAttribute Name, or the enum name when the
                    // attribute is absent or its name is blank.
                    caption = string.IsNullOrWhiteSpace(caption) ? t.ToString("G") : caption;
                    // Button names embed the enum's numeric value, so a member with value 5 would
                    // give ViewFileType5Btn.
                    var button = ViewTemplateBtnPopUpMenu.AddButton($@"ViewFileType{(int)t:D}Btn", caption, false, t);
                    button.ItemClick += ViewTemplateBtnOnItemClick;
                }

            // The parameters entry comes after the file-type entries and carries the string
            // parameters instead of a FileType.
            var parameterBtn = ViewTemplateBtnPopUpMenu.AddButton("ViewAllParametersBtn",
                "Параметры и значения", true, "parameters");
            parameterBtn.ItemClick += ViewTemplateBtnOnItemClick;

            #endregion

            #region Скачать

            // This is built the same way as the view button, but its icon is taken by size from
            // the DevExpress image cache.
            DownloadTemplateBtn = new BarLargeButtonItem(BarMng, "Скачать")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "DownloadTemplateBtn"
            };

            DownloadTemplateBtn.ImageOptions.Image =
                Program.LocalSettings.ShowSmallIcons
                    ? ImageResourceCache.Default.GetImage("office2013/actions/download_16x16.png")
                    : ImageResourceCache.Default.GetImage("office2013/actions/download_32x32.png");
            DownloadTemplateBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Bottom
                : BarItemCaptionAlignment.Right;
            DownloadTemplateBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            DownloadTemplateBtn.ButtonStyle = BarButtonStyle.DropDown;
            DownloadTemplateBtn.ActAsDropDown = false;
            DownloadTemplateBtnPopUpMenu = new PopupMenu(BarMng)
            {
                Name = "DownloadTemplateBtnPopUpMenu"
            };
            DownloadTemplateBtn.DropDownControl = DownloadTemplateBtnPopUpMenu;
            DownloadTemplateBtn.ItemClick += DownloadTemplateBtnOnItemClick;
            // Index 7 puts it straight after the view button inserted at 6. No group flag is
            // passed, so it stays in that button's group.
            Toolbar.LinksPersistInfo.Insert(7, new LinkPersistInfo(DownloadTemplateBtn));

            // The filtering and captions match the view menu, but the button names use the
            // DownloadFileType prefix.
            foreach (var t in TemplateFileTypes)
                if (t.ToString("G").StartsWith("Шаблон", StringComparison.InvariantCultureIgnoreCase))
                {
                    var caption = t.GetAttribute<DisplayAttribute>()?.Name;
                    caption = string.IsNullOrWhiteSpace(caption) ? t.ToString("G") : caption;
                    var button = DownloadTemplateBtnPopUpMenu.AddButton($@"DownloadFileType{(int)t:D}Btn", caption,
                        false, t);
                    button.ItemClick += DownloadTemplateBtnOnItemClick;
                }

            var downloadParameterBtn = DownloadTemplateBtnPopUpMenu.AddButton("DownloadAllParametersBtn",
                "Параметры и значения", true, "parameters");
            downloadParameterBtn.ItemClick += DownloadTemplateBtnOnItemClick;

            #endregion

            // These calls close, in reverse order, the batch opened at the start.
            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        /// <summary>
        /// This is an async void event handler, so every exception from the report call is caught
        /// here, logged and shown.
        /// </summary>
        private async void ViewTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            // With no record the handler does nothing. With unsaved edits (HasRecordChanged) the
            // user is told to save first, so the report is only built from a saved record.
            if (Record == null) return;
            if (HasRecordChanged)
            {
                XtraMessageBox.Show("Сохраните запись", "Просмотр документов", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The loading panel is hidden in finally, so it closes whether the report succeeds or
            // throws.
            var handle = ShowLoadingPanel();
            try
            {
                // e.Item.Tag is forwarded as the choice of what to view. The main button gets no
                // Tag in this file. The single record is wrapped in a one-item list.
                await UiExts.ViewReportsAsync(e.Item.Tag, new List<DocBlankIncomeModel> {Record},
                    typeof(DocBlanksIncomeReport),
                    typeof(ParametersValuesDocIncomeBlanksService));
            }
            catch (Exception exception)
            {
                Program.Log.Error(exception);
                XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }

        /// <summary>
        /// This is the synchronous counterpart of the view handler, with the same record checks
        /// plus a choice of folder.
        /// </summary>
        private void DownloadTemplateBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            if (Record == null) return;
            if (HasRecordChanged)
            {
                XtraMessageBox.Show("Сохраните запись", "Скачивание документов", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The user picks a target folder and may create a new one.
            FolderBrowserDialog folderDlg = new FolderBrowserDialog
            {
                Description = "Выберите папку для выгрузки",
                ShowNewFolderButton = true
            };

            var resultf = folderDlg.ShowDialog();


            // Cancelling the dialog returns before the loading panel is shown, so nothing needs
            // hiding.
            if (resultf != DialogResult.OK) return;
            var handle = ShowLoadingPanel();
            try
            {
                var folder = folderDlg.SelectedPath;
                // The download runs on the UI thread while the loading panel is visible. The last
                // argument is passed as null.
                UiExts.DownloadReports(
                    folder,
                    e.Item.Tag,
                    new List<DocBlankIncomeModel> {Record}, typeof(DocBlanksIncomeReport),
                    typeof(ParametersValuesDocIncomeBlanksService),
                    null);
            }
            catch (Exception exception)
            {
                Program.Log.Error(exception);
                XtraMessageBox.Show(exception.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoadingPanel(handle);
            }
        }

        #endregion
    }
}
