using System.Data;
using JalriTo;

namespace Velsabex.Policies;

/// <summary>
/// The key is a gauge: a gauge linked to lanes is reached when one of its lanes is in the user's
/// laboratories. A gauge not linked to any lane yet (a new one, say) is reached by everybody.
/// </summary>
public class GaugeLanePolicy<T> : BasePolicy<T> where T : BaseModel
{
    protected override async Task<Func<int, bool>> RuleAsync(List<int> laboratories, IDbTransaction? transaction)
    {
        var denied = await IdsAsync("""
            SELECT DISTINCT g.GaugeId FROM gauges_lanes g
            WHERE NOT EXISTS (SELECT NULL FROM gauges_lanes o
                              JOIN laboratory_lanes l ON l.Id = o.LaboratoryLaneId
                              JOIN laboratories_address a ON a.Id = l.LaboratoryAddressId
                              WHERE o.GaugeId = g.GaugeId AND a.LaboratoryId IN @labs)
            """, laboratories, transaction);
        return id => !denied.Contains(id);
    }
}
