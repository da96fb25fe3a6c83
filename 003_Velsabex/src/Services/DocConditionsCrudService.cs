/*
 * Finds the newest record for one laboratory address dated exactly on a given moment that has a
 * positive HeaderId, returning null when none exists.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Documents;

namespace Velsabex.Services;

public class DocConditionsCrudService : BaseDocCrudService<DocConditionModel>, IDocConditionsCrudService
{
    public async Task<DocConditionModel> GetAptAsync(DateTime dated, int laboratoryAddressId)
    {
        // The isnull guard counts rows with a null HeaderId as zero, so they are excluded; ties on
        // Dated fall to the higher Id.
        var apt = await GetListAsync(" Dated = @dated AND LaboratoryAddressId = @laboratoryAddressId AND isnull(HeaderId, 0) > 0 ",
                new { dated, laboratoryAddressId },
                orderBy: " Dated DESC, Id DESC "
        );
        var res = apt?.FirstOrDefault();
        return res;
    }
}
