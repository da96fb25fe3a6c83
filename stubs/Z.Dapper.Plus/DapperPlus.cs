// Stand-in for Z.Dapper.Plus (commercial, not served here): DapperPlusManager.Entity<T>().Identity,
// BulkActionAsync with BulkInsert and BulkMerge, and UseBulkOptions with a transaction, as Velsabex
// calls them. Rows go one by one through Dapper into the [Table] of T; the columns written are the
// entity's properties that the table really has (asked of INFORMATION_SCHEMA.COLUMNS), less the
// identity, whose new values are filled back into the entities.
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;

namespace Z.Dapper.Plus;

public static class DapperPlusManager
{
    /// <summary>Identity property per entity type, as mapped by Identity().</summary>
    internal static readonly ConcurrentDictionary<Type, PropertyInfo> Identities = new();

    public static DapperPlusEntityMapper<T> Entity<T>() => new();
}

public class DapperPlusEntityMapper<T>
{
    /// <summary>Maps the identity column; after an insert its new value is written back into the entity.</summary>
    public DapperPlusEntityMapper<T> Identity(Expression<Func<T, object>> selector, bool propagate = false)
    {
        var body = selector.Body is UnaryExpression unary ? unary.Operand : selector.Body;
        DapperPlusManager.Identities[typeof(T)] = (PropertyInfo)((MemberExpression)body).Member;
        return this;
    }
}

public class DapperPlusOptions
{
    public IDbTransaction? Transaction { get; set; }
}

/// <summary>Collects the bulk actions of one BulkActionAsync call; they run in order afterwards.</summary>
public class DapperPlusActionSet
{
    internal readonly List<Func<IDbConnection, IDbTransaction?, Task>> Actions = [];

    public DapperPlusActionSet BulkInsert<T>(IEnumerable<T> items)
    {
        Actions.Add((c, t) => BulkWriter.WriteAsync(c, t, items, false));
        return this;
    }

    /// <summary>Updates the rows found by identity and inserts the others.</summary>
    public DapperPlusActionSet BulkMerge<T>(IEnumerable<T> items)
    {
        Actions.Add((c, t) => BulkWriter.WriteAsync(c, t, items, true));
        return this;
    }
}

public class DapperPlusContext(IDbConnection connection, DapperPlusOptions options)
{
    public async Task BulkActionAsync(Action<DapperPlusActionSet> action)
    {
        var set = new DapperPlusActionSet();
        action(set);
        var opened = connection.State == ConnectionState.Closed;
        if (opened)
            await ((DbConnection)connection).OpenAsync();
        try
        {
            foreach (var run in set.Actions)
                await run(connection, options.Transaction);
        }
        finally
        {
            if (opened)
                connection.Close();
        }
    }
}

public static class DapperPlusExtensions
{
    public static DapperPlusContext UseBulkOptions(this IDbConnection connection, Action<DapperPlusOptions> configure)
    {
        var options = new DapperPlusOptions();
        configure(options);
        return new DapperPlusContext(connection, options);
    }

    public static Task BulkActionAsync(this IDbConnection connection, Action<DapperPlusActionSet> action)
        => new DapperPlusContext(connection, new DapperPlusOptions()).BulkActionAsync(action);
}

internal static class BulkWriter
{
    public static async Task WriteAsync<T>(IDbConnection connection, IDbTransaction? transaction, IEnumerable<T> items, bool merge)
    {
        var type = typeof(T);
        var table = type.GetCustomAttribute<TableAttribute>();
        var name = table?.Name ?? type.Name;
        var target = string.IsNullOrEmpty(table?.Schema) ? $"[{name}]" : $"[{table!.Schema}].[{name}]";
        var identity = DapperPlusManager.Identities.TryGetValue(type, out var mapped)
            ? mapped
            : type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)));

        var columns = (await connection.QueryAsync<string>(
            "select COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @name"
            + (string.IsNullOrEmpty(table?.Schema) ? "" : " and TABLE_SCHEMA = @Schema"),
            new { name, table?.Schema }, transaction)).ToList();
        var written = type.GetProperties()
            .Where(p => p.CanRead && p.GetSetMethod() != null && p.Name != identity?.Name)
            .Select(p => (Property: p, Column: columns.FirstOrDefault(c => string.Equals(c, p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name, StringComparison.OrdinalIgnoreCase))))
            .Where(p => p.Column != null)
            .ToList();
        if (written.Count == 0)
            throw new InvalidOperationException($"В таблице {target} нет столбцов для свойств {type.Name}");

        var insert = $"insert into {target} ({string.Join(", ", written.Select(w => $"[{w.Column}]"))}) " +
                     $"values ({string.Join(", ", written.Select(w => "@" + w.Property.Name))}); select cast(scope_identity() as int)";
        var update = identity == null ? null
            : $"update {target} set {string.Join(", ", written.Select(w => $"[{w.Column}] = @{w.Property.Name}"))} where [{identity.Name}] = @{identity.Name}";

        foreach (var item in items.ToList())
        {
            if (merge && update != null && !Equals(identity!.GetValue(item), Activator.CreateInstance(identity.PropertyType))
                && await connection.ExecuteAsync(update, item, transaction) > 0)
                continue;
            var id = await connection.ExecuteScalarAsync<object>(insert, item, transaction);
            if (identity != null && id is not null and not DBNull)
                identity.SetValue(item, Convert.ChangeType(id, Nullable.GetUnderlyingType(identity.PropertyType) ?? identity.PropertyType));
        }
    }
}
