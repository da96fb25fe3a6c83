/*
 * Grid-cell search lookup for vehicle brands. It uses the brand CRUD service and hides only the
 * Code1C column.
 */
using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo.Vehicle;
using DevExpress.XtraGrid.Views.Grid;

namespace Velsabex.RepositoryLookups;

public class VehicleBrandsRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<VehicleBrandModel>
{
    public VehicleBrandsRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<VehicleBrandModel>
        {
            CrudService = UiExts.GetCrudService<VehicleBrandModel>(),
            Hidden = [nameof(VehicleBrandModel.Code1C)],
        })
    {

    }
}
