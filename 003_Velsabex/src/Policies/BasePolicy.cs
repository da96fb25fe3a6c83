using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Dapper;
using JalriTo;
using JalriTo.Attributes;

namespace Velsabex.Policies;

/// <summary>
/// Restricts the rows of T to the laboratories of the signed-in user. The key is the property that
/// the model's PolicyAttribute names; each policy says which keys the user may reach. A user with no
/// laboratories is not restricted.
/// </summary>
public abstract class BasePolicy<T> where T : BaseModel
{
    private readonly PropertyInfo _key;

    protected BasePolicy()
    {
        var name = typeof(T).GetCustomAttribute<PolicyAttribute>()?.PropertyName;
        _key = (string.IsNullOrWhiteSpace(name) ? null : typeof(T).GetProperty(name))
               ?? throw new Exception($"У {typeof(T).Name} не задано свойство политики доступа");
    }

    /// <summary>
    /// Laboratories of the current user; null when nothing is restricted.
    /// </summary>
    protected static List<int>? Laboratories =>
        Program.CurrentUser?.Laboratories is { Count: > 0 } labs ? labs : null;

    /// <summary>
    /// The rule for keys; called only when the user is restricted.
    /// </summary>
    protected abstract Task<Func<int, bool>> RuleAsync(List<int> laboratories, IDbTransaction? transaction);

    /// <summary>
    /// Removes the rows the user may not reach.
    /// </summary>
    public async Task ClearAsync(List<T> data, IDbTransaction? transaction)
    {
        if (Laboratories is not { } labs || data.Count == 0)
            return;

        var allowed = await RuleAsync(labs, transaction);
        data.RemoveAll(r => !Allowed(r, allowed));
    }

    /// <summary>
    /// Returns the record, or null when the user may not reach it.
    /// </summary>
    public async Task<T?> ClearAsync(T? payload, IDbTransaction? transaction) =>
        payload != null && await HasAccessAsync(payload, transaction) ? payload : null;

    /// <summary>
    /// A missing record passes, so the caller reports it in its own way.
    /// </summary>
    public async Task<bool> HasAccessAsync(T? payload, IDbTransaction? transaction)
    {
        if (payload == null || Laboratories is not { } labs)
            return true;

        return Allowed(payload, await RuleAsync(labs, transaction));
    }

    /// <summary>
    /// An empty key (null) binds the row to no laboratory, so it passes.
    /// </summary>
    private bool Allowed(T row, Func<int, bool> rule) =>
        _key.GetValue(row) is not { } value || rule(Convert.ToInt32(value));

    /// <summary>
    /// Ids from a query that takes the laboratories as @labs, on the caller's transaction when
    /// there is one.
    /// </summary>
    protected static async Task<HashSet<int>> IdsAsync(string sql, List<int> laboratories, IDbTransaction? transaction)
    {
        if (transaction?.Connection != null)
            return (await transaction.Connection.QueryAsync<int>(sql, new { labs = laboratories }, transaction)).ToHashSet();

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        return (await db.QueryAsync<int>(sql, new { labs = laboratories })).ToHashSet();
    }
}
