using System.Data;
using JalriTo;

namespace Velsabex.Policies;

/// <summary>
/// The key is a laboratory lane; the lane belongs to an address, and the address to a laboratory.
/// </summary>
public class LaboratoryLanePolicy<T> : BasePolicy<T> where T : BaseModel
{
    protected override async Task<Func<int, bool>> RuleAsync(List<int> laboratories, IDbTransaction? transaction)
    {
        var ids = await IdsAsync("""
            SELECT l.Id FROM laboratory_lanes l
            JOIN laboratories_address a ON a.Id = l.LaboratoryAddressId
            WHERE a.LaboratoryId IN @labs
            """, laboratories, transaction);
        return ids.Contains;
    }
}
