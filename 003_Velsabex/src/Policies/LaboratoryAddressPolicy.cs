using System.Data;
using JalriTo;

namespace Velsabex.Policies;

/// <summary>
/// The key is a laboratory address; the address belongs to one laboratory.
/// </summary>
public class LaboratoryAddressPolicy<T> : BasePolicy<T> where T : BaseModel
{
    protected override async Task<Func<int, bool>> RuleAsync(List<int> laboratories, IDbTransaction? transaction)
    {
        var ids = await IdsAsync("SELECT a.Id FROM laboratories_address a WHERE a.LaboratoryId IN @labs",
            laboratories, transaction);
        return ids.Contains;
    }
}
