/*
 * CRUD for gauge applicability records plus setting a record's start date, optionally within a
 * transaction.
 */
using JalriTo.Laboratory;

namespace Velsabex.Services.Interfaces;

public interface IGaugeApplicableService : IBaseCrudService<GaugeApplicableModel>
{
    Task<bool> SetStartDateAsync(int id,DateTime startDate, System.Data.IDbTransaction? transaction = null);
}
