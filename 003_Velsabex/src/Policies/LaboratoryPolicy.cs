using System.Data;
using JalriTo;

namespace Velsabex.Policies;

/// <summary>
/// The key is a laboratory id.
/// </summary>
public class LaboratoryPolicy<T> : BasePolicy<T> where T : BaseModel
{
    protected override Task<Func<int, bool>> RuleAsync(List<int> laboratories, IDbTransaction? transaction) =>
        Task.FromResult<Func<int, bool>>(laboratories.Contains);
}
