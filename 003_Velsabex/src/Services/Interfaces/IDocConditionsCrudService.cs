/*
 * Condition document service adding GetAptAsync, which looks up one condition by date and
 * laboratory address.
 */
using JalriTo.Documents;

namespace Velsabex.Services.Interfaces;

public interface IDocConditionsCrudService : IBaseDocCrudService<DocConditionModel>
{
    Task<DocConditionModel> GetAptAsync(DateTime dated, int laboratoryAddressId);
}
