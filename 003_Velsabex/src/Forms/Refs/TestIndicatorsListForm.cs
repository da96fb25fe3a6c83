/*
 * Lists test indicators through the CRUD service returned by UiExts.GetCrudService, and adds a
 * toolbar button that opens TestIndicatorsTreeForm through the main form. SetToolbar lets the base
 * build the toolbar first, then adds the button between BeginInit/BeginUpdate and
 * EndUpdate/EndInit.
 */
using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo.Gosts;
using DevExpress.XtraBars;

namespace Velsabex.Forms.Refs
{
    public class TestIndicatorsListForm : BaseListForm<TestIndicatorModel>
    {
        /// <summary>
        /// Marked null! because it is assigned only in SetToolbar, not in the constructor.
        /// </summary>
        protected BarLargeButtonItem OpenTreeBtn = null!;

        public TestIndicatorsListForm() : base(new BaseListFormOptions<TestIndicatorModel>
        {
            CrudService = UiExts.GetCrudService<TestIndicatorModel>()
        })
        {
        }

        protected override void SetToolbar()
        {
            base.SetToolbar();

            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            // ShowSmallIcons chooses both the caption position (right for small, bottom for large)
            // and, below, the 16 or 32 pixel image.
            OpenTreeBtn = new BarLargeButtonItem(BarMng, "Дерево показателей")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "OpenTreeBtn",
                CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom
            };
            // Any failure while loading the image is swallowed, so the button is still added, just
            // without an icon.
            try
            {
                OpenTreeBtn.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(Program.LocalSettings.ShowSmallIcons ? "images/data/managerelations_16x16.png" : "images/data/managerelations_32x32.png");
            }
            catch
            {
            }

            OpenTreeBtn.ItemClick += OpenTreeBtnOnItemClick;

            // Index 9 assumes the base toolbar already holds at least nine links at that point.
            Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(OpenTreeBtn, true));

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        private void OpenTreeBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            var frm = new TestIndicatorsTreeForm();
            Program.MainForm!.OpenForm(frm, "TestIndicatorsTreeForm");
        }
    }
}
