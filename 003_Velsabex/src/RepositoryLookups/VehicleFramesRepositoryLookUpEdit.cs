/*
 * Grid-cell search lookup for vehicle frames. It uses the frame CRUD service and hides the Code1C
 * and CategoryCode columns.
 */
using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo.Vehicle;
using DevExpress.XtraGrid.Views.Grid;

namespace Velsabex.RepositoryLookups;

public class VehicleFramesRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<VehicleFrameModel>
{
    public VehicleFramesRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<VehicleFrameModel>
        {
            CrudService = UiExts.GetCrudService<VehicleFrameModel>(),
            Hidden = [
                nameof(VehicleFrameModel.Code1C),
                nameof(VehicleFrameModel.CategoryCode)
            ],
        })
    {

    }
}
