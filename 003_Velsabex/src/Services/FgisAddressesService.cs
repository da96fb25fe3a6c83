/*
 * Validates an FGIS address before it is inserted or updated. The check runs before the base
 * write, so an exception stops the save.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using System.Data;

namespace Velsabex.Services;

public class FgisAddressesService : BaseCrudService<FgisAddressModel>, IBaseCrudService<FgisAddressModel>
{
    private async Task CheckAsync(FgisAddressModel payload)
    {
        // An address with no laboratory address link is written without any check.
        if (payload == null || payload.LaboratoryAddressId == null)
        {
            return;
        }

        var crud = UiExts.GetCrudService<LaboratoryAddressModel>();
        var address = await crud.GetAsync(payload.LaboratoryAddressId.Value);
        if (address == null)
        {
            throw new Exception($"Не найден адрес лаборатории #{payload.LaboratoryAddressId.Value}");
        }

        // For example, an address whose laboratory is 5 fails when the payload names laboratory 7,
        // even if address #N exists.
        if (address.LaboratoryId != payload.LaboratoryId)
        {
            throw new Exception("Адрес не принадлежит указанной лаборатории");
        }
    }

    public override async Task<int> InsertAsync(FgisAddressModel payload, IDbTransaction transaction = null)
    {
        await CheckAsync(payload);
        var res = await base.InsertAsync(payload, transaction);
        return res;
    }

    public override async Task<bool> UpdateAsync(FgisAddressModel payload, IDbTransaction transaction = null)
    {
        await CheckAsync(payload);
        var res = await base.UpdateAsync(payload, transaction);
        return res;
    }
}
