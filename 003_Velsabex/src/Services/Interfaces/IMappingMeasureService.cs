/*
 * Measure mapping CRUD plus a start-date setter that can join an existing transaction.
 */
using JalriTo.Fgis.Mapping;

namespace Velsabex.Services.Interfaces;

public interface IMappingMeasureService :  IBaseCrudService<MappingMeasureModel>
{
    Task<bool> SetStartDateAsync(int id,DateTime startDate, System.Data.IDbTransaction? transaction = null);
}
