/*
 * Vehicle category CRUD plus a synchronous GetList that returns categories without awaiting.
 */
using JalriTo.Vehicle;
using Velsabex.Services;

namespace Velsabex.Services.Interfaces;

public interface IVehicleCategoriesService: IBaseCrudService<VehicleCategoryModel>
{
    List<VehicleCategoryModel> GetList();
}
