/*
 * Trims surrounding whitespace from a gauge's Tag before every insert and update, then hands the
 * record to the base CRUD service. A null, empty or all-blank Tag is passed on unchanged.
 */
using System.Data;
using JalriTo.Laboratory;
using Velsabex.Services.Interfaces;

namespace Velsabex.Services;

public class GaugesService : BaseCrudService<GaugeModel>, IGaugesService
{
    public override Task<int> InsertAsync(GaugeModel? payload, IDbTransaction? transaction = null)
    {
        if (!string.IsNullOrWhiteSpace(payload?.Tag))
        {
            payload.Tag = payload.Tag.Trim();
        }

        return base.InsertAsync(payload, transaction);
    }

    public override Task<bool> UpdateAsync(GaugeModel? payload, IDbTransaction? transaction = null)
    {
        if (!string.IsNullOrWhiteSpace(payload?.Tag))
        {
            payload.Tag = payload.Tag.Trim();
        }

        return base.UpdateAsync(payload, transaction);
    }
}
