/*
 * Lists templates in a grid with master-detail display switched off: before the base builds the
 * columns, SetColumns disables master view mode, empty-detail expansion and detail tabs, and
 * clears the grid's level tree, so rows show no child views.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTab;

namespace Velsabex.Forms.Refs
{
    /// <summary>
    /// Шаблоны
    /// </summary>
    public class TemplatesListForm : BaseListForm<TemplateModel>
    {
        public TemplatesListForm(BaseListFormOptions<TemplateModel>? options) : base(options)
        {
        }

        public TemplatesListForm()
        {
        }

        protected override void SetColumns()
        {
            GridVw.OptionsDetail.EnableMasterViewMode = false;
            GridVw.OptionsDetail.AllowExpandEmptyDetails = false;
            GridVw.OptionsDetail.ShowDetailTabs = false;
            GridCtrl.LevelTree.Nodes.Clear();

            base.SetColumns();
        }
    }
}
