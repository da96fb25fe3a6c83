/*
 * Grid-cell search lookup for vehicle models. It uses the model CRUD service and hides only the
 * Code1C column.
 */
using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo.Vehicle;
using DevExpress.XtraGrid.Views.Grid;

namespace Velsabex.RepositoryLookups;

public class VehicleModelsRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<VehicleModelModel>
{
    public VehicleModelsRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<VehicleModelModel>
        {
            CrudService = UiExts.GetCrudService<VehicleModelModel>(),
            Hidden = [
                nameof(VehicleModelModel.Code1C),
            ],
        })
    {

    }
}
