using System.Data;
using JalriTo.Laboratory;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

namespace Velsabex.Services;

public class GaugeChecksService : BaseCrudService<GaugesCheckModel>, IGaugeChecksService
{
    /// <summary>
    /// A check can be recorded only for equipment whose HasChecks flag is set; a null payload skips
    /// this test and goes on to the base insert.
    /// </summary>
    public override async Task<int> InsertAsync(GaugesCheckModel? payload, IDbTransaction? transaction = null)
    {
        if (payload is not null)
        {
            // Reads the gauge inside the given transaction, so a gauge inserted in the same
            // uncommitted transaction is visible.
            var gauge = await UiExts.GetCrudService<GaugeModel>().GetAsync(payload.GaugeId, transaction);
            if (!gauge.HasChecks)
            {
                throw new Exception("Оборудование не требует поверки");
            }
        }

        return await base.InsertAsync(payload, transaction);
    }
}
