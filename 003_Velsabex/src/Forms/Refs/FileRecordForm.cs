/*
 * Adds a view button to the file record toolbar that opens the current FileModel record in a
 * viewer through UiExts.OpenViewerDialog; it does nothing while no record is loaded.
 */
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using DevExpress.XtraBars;
using Velsabex.Properties;

namespace Velsabex.Forms.Refs
{
    public class FileRecordForm : BaseRecordForm<FileModel>
    {
        protected BarLargeButtonItem ViewFileBtn;
        
        public FileRecordForm(IBaseCrudService<FileModel> crud, BaseRecordFormOptions? parameters = null)
            : base(crud, parameters)
        {
        }

        public FileRecordForm(IBaseCrudService<FileModel> crud, int id,
            BaseRecordFormOptions? parameters = null)
            : base(crud, id, parameters)
        {
        }

        public FileRecordForm(IBaseCrudService<FileModel> crud, FileModel record,
            BaseRecordFormOptions? parameters = null)
            : base(crud, record, parameters)
        {
        }

        protected override void SetToolbar()
        {
            base.SetToolbar();

            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            ViewFileBtn = new BarLargeButtonItem(BarMng, "Просмотр")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "ViewFileBtn",
            };
            // The icon comes from project resources, 16 or 32 pixels depending on ShowSmallIcons,
            // and the caption position follows the same setting.
            ViewFileBtn.ImageOptions.Image =
                Program.LocalSettings.ShowSmallIcons
                    ? Resources.viewfile_16 
                    : Resources.viewfile_32;
            ViewFileBtn.CaptionAlignment =
                Program.LocalSettings.ShowSmallIcons
                    ? BarItemCaptionAlignment.Right
                    : BarItemCaptionAlignment.Bottom;
            ViewFileBtn.ItemClick += ViewFileBtnOnItemClick;
            // Inserted at index 3 after the base items, starting a new group.
            Toolbar.LinksPersistInfo.Insert(3, new LinkPersistInfo(ViewFileBtn, true));

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        private void ViewFileBtnOnItemClick(object? sender, ItemClickEventArgs e)
        {
            // A form that has not yet loaded or created a record has nothing to view.
            if (Record == null)
                return;

            UiExts.OpenViewerDialog(Record);
        }
    }
}
