/*
 * Grid-cell search lookup for checklist documents. It takes its hidden columns and column order
 * from DocChecklistsLookupEdit, so the in-grid editor lists the same columns in the same order as
 * that lookup.
 */
using Velsabex.Controls;
using Velsabex.LookUps;
using Velsabex.Utils;
using JalriTo.Documents;
using DevExpress.XtraGrid.Views.Grid;
using System.Linq;

namespace Velsabex.RepositoryLookups;

public class DocChecklistsRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<DocChecklistModel>
{
    public DocChecklistsRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<DocChecklistModel>
        {
            CrudService = UiExts.GetCrudService<DocChecklistModel>(),
            Hidden = DocChecklistsLookupEdit.HiddenColumns(),
            ColumnOrder = DocChecklistsLookupEdit.Columns.ToList(),
        })
    {

    }
}
