/*
 * Grid-cell search lookup for vehicle engines. It hides Code1C and sets a sort on BrandName and
 * then Name, both ascending, so engines are listed grouped by brand.
 */
using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo.Vehicle;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Collections.Generic;

namespace Velsabex.RepositoryLookups;

public class VehicleEnginesRepositoryLookUpEdit
    : BaseRepositorySearchLookUpEdit<VehicleEngineModel>
{
    public VehicleEnginesRepositoryLookUpEdit(GridView? ownerGridView)
        : base(ownerGridView, new BaseSearchLookUpEditOptions<VehicleEngineModel>
        {
            CrudService = UiExts.GetCrudService<VehicleEngineModel>(),
            Hidden = [nameof(VehicleEngineModel.Code1C)],
            Sort = new Dictionary<string, ColumnSortOrder>
            {
                { nameof(VehicleEngineModel.BrandName), ColumnSortOrder.Ascending},
                { nameof(VehicleEngineModel.Name), ColumnSortOrder.Ascending}
            },
        })
    {

    }
}
