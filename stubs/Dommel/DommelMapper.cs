// Stand-in for Dommel (not served here): the InsertAsync, GetAsync and UpdateAsync extensions that
// Velsabex calls, writing SQL Server's T-SQL by Dommel's rules and running it through Dapper.
// Table: [Table(Name, Schema)]. Key: the [Key] property, else the one named Id. Columns: readable and
// writable properties of simple types, named by [Column] or by the property, less [NotMapped] ones;
// the key (unless [DatabaseGenerated(None)]) and [DatabaseGenerated(Computed/Identity)] ones are
// neither inserted nor updated.
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;
using Dapper;

namespace Dommel;

public static class DommelMapper
{
    /// <summary>Inserts the row and returns its new identity (SCOPE_IDENTITY) as an object.</summary>
    public static Task<object> InsertAsync<TEntity>(this IDbConnection connection, TEntity entity,
        IDbTransaction? transaction = null, CancellationToken cancellationToken = default) where TEntity : class
    {
        var columns = Written(typeof(TEntity));
        var sql = $"set nocount on insert into {Table(typeof(TEntity))} ({string.Join(", ", columns.Select(Column))}) " +
                  $"values ({string.Join(", ", columns.Select(p => "@" + p.Name))}); select cast(scope_identity() as int)";
        return connection.ExecuteScalarAsync<object>(new CommandDefinition(sql, entity, transaction, cancellationToken: cancellationToken));
    }

    /// <summary>The row of the table (not a view) with that key, or null.</summary>
    public static Task<TEntity?> GetAsync<TEntity>(this IDbConnection connection, object id,
        IDbTransaction? transaction = null, CancellationToken cancellationToken = default) where TEntity : class
    {
        var table = Table(typeof(TEntity));
        var key = Key(typeof(TEntity));
        var parameters = new DynamicParameters();
        parameters.Add(key.Name, id);
        return connection.QueryFirstOrDefaultAsync<TEntity?>(new CommandDefinition(
            $"select * from {table} where {table}.{Column(key)} = @{key.Name}", parameters, transaction, cancellationToken: cancellationToken));
    }

    /// <summary>Updates the row by its key; true when a row was changed.</summary>
    public static async Task<bool> UpdateAsync<TEntity>(this IDbConnection connection, TEntity entity,
        IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
    {
        var key = Key(typeof(TEntity));
        var sets = Written(typeof(TEntity)).Where(p => p.Name != key.Name).Select(p => $"{Column(p)} = @{p.Name}");
        var sql = $"update {Table(typeof(TEntity))} set {string.Join(", ", sets)} where {Column(key)} = @{key.Name}";
        return await connection.ExecuteAsync(new CommandDefinition(sql, entity, transaction, cancellationToken: cancellationToken)) > 0;
    }

    private static string Table(Type type)
    {
        var table = type.GetCustomAttribute<TableAttribute>();
        var name = "[" + (table?.Name ?? type.Name) + "]";
        return string.IsNullOrEmpty(table?.Schema) ? name : $"[{table!.Schema}].{name}";
    }

    private static string Column(PropertyInfo p) => "[" + (p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name) + "]";

    private static PropertyInfo Key(Type type)
    {
        var properties = type.GetProperties();
        return properties.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)))
               ?? properties.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase))
               ?? throw new InvalidOperationException($"У {type.Name} нет ключа ([Key] или Id)");
    }

    /// <summary>The mapped columns that an insert or update writes.</summary>
    private static List<PropertyInfo> Written(Type type)
    {
        var key = Key(type);
        return type.GetProperties().Where(p =>
        {
            if (!p.CanRead || !p.CanWrite || p.GetSetMethod() == null || p.IsDefined(typeof(NotMappedAttribute)) || !IsSimple(p.PropertyType))
                return false;
            var generated = p.GetCustomAttribute<DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption;
            return p.Name == key.Name ? generated == DatabaseGeneratedOption.None : generated is null or DatabaseGeneratedOption.None;
        }).ToList();
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(byte[]);
    }
}
