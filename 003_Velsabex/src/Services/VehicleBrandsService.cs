/*
 * Plain create, read, update and delete for vehicle brands, with no overrides.
 */
using JalriTo.Vehicle;
using Velsabex.Services.Interfaces;

namespace Velsabex.Services;

public class VehicleBrandsService : BaseCrudService<VehicleBrandModel>, IBaseCrudService<VehicleBrandModel>
{
}
