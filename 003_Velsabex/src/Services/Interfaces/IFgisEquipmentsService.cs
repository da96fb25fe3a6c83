/*
 * FGIS equipment CRUD plus SetMappingAsync, which takes a mapping kind and returns an integer.
 */
using JalriTo.Fgis;

namespace Velsabex.Services.Interfaces;

public interface IFgisEquipmentsService : IBaseCrudService<FgisEquipmentModel>
{
    Task<int> SetMappingAsync(FgisEquipmentMappingType type);
}
