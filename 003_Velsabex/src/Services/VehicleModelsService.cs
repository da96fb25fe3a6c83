/*
 * Plain create, read, update and delete for vehicle models, with no overrides.
 */
using JalriTo.Vehicle;
using Velsabex.Services.Interfaces;

namespace Velsabex.Services;

public class VehicleModelsService : BaseCrudService<VehicleModelModel>, IBaseCrudService<VehicleModelModel>
{

}
