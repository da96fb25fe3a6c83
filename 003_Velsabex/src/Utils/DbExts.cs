/*
 * Database helpers built on Dapper and SQL Server. They work out the table or view name an entity
 * type maps to from its attributes, load a user by login, run a stored procedure and read its
 * return value, and turn a unique-index violation message into readable text. The name helpers
 * only read attributes. The other methods either open a SqlConnection from
 * Program.LocalSettings.ConnectionString or use a connection passed in.
 */
using JalriTo;
using JalriTo.Attributes;
using Dapper;
using NLog;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Velsabex.Utils;

public static class DbExts
{
    /// <summary>
    /// UseViewAttribute.ViewName wins over TableAttribute.Name, and TableAttribute.Schema is put in
    /// front when it is set. "_vw" is appended only when UseView is true and no ViewName is given.
    /// For example, Table("Orders", Schema = "dbo") plus UseView with UseView true gives
    /// "dbo.Orders_vw"; with ViewName "OrdersView" instead, it gives "dbo.OrdersView".
    /// </summary>
    public static string? GetTableViewName(this Type t)
    {
        var res = "";

        if (t == null)
        {
            return null;
        }

        var tableAtt = t.GetCustomAttribute<TableAttribute>();
        var useViewAtt = t.GetCustomAttribute<UseViewAttribute>();

        if (tableAtt == null && useViewAtt == null)
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(useViewAtt?.ViewName))
        {
            res = useViewAtt.ViewName;
        }
        else if (!string.IsNullOrWhiteSpace(tableAtt?.Name))
        {
            res = tableAtt.Name;
        }

        if (string.IsNullOrWhiteSpace(res))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(tableAtt?.Schema))
        {
            res = tableAtt.Schema + "." + res;
        }

        if (useViewAtt != null && string.IsNullOrWhiteSpace(useViewAtt.ViewName) && useViewAtt.UseView)
        {
            res += "_vw";
        }

        return res;
    }

    /// <summary>
    /// Works like GetTableViewName but ignores view attributes. Table("Orders", Schema = "dbo")
    /// gives "dbo.Orders", and a blank Name gives null.
    /// </summary>
    public static string? GetTableName(this Type t)
    {
        if (t == null)
        {
            return null;
        }

        var tableAtt = t.GetCustomAttribute<TableAttribute>();

        if (tableAtt == null)
        {
            return null;
        }

        var table = tableAtt.Name;

        if (string.IsNullOrWhiteSpace(table))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(tableAtt.Schema))
        {
            table = tableAtt.Schema + "." + table;
        }

        return table;
    }

    /// <summary>
    /// Runs on the connection of a transaction passed in, else opens its own connection.
    /// </summary>
    public static async Task<UserModel> GetUserByLogin(string login, IDbTransaction? transaction = null)
    {
        // This connection is created even when a transaction is given, but it is queried only when
        // the transaction is null or has no Connection. Dapper opens a closed connection itself
        // for the call.
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        IDbConnection conn = transaction?.Connection ?? db;
        return await conn.QueryFirstOrDefaultAsync<UserModel>("select * from users where Login = @login", new
        {
            login,
        }, transaction);
    }

    public static async Task<T?> ExecuteProcedureWithRetValAsync<T>(this IDbConnection connection, string procedureName, object? parameters = null, IDbTransaction? transaction = null, int? commandTimeout = null)
    {
        // The caller's parameters are wrapped so that @RetVal can be added next to them. A
        // procedure's RETURN value is an Int32, so T is normally int or int?.
        var resultParameters = new DynamicParameters(parameters);
        resultParameters
            .Add("@RetVal", DbType.Int32, direction: ParameterDirection.ReturnValue);

        await connection.ExecuteAsync(procedureName, resultParameters, transaction, commandTimeout, commandType: System.Data.CommandType.StoredProcedure);
        // Return parameters are filled only once the command has run, so this read must come after
        // ExecuteAsync.
        return resultParameters.Get<T?>("@RetVal");
    }

    /// <summary>
    /// Парсит строку sql exception и возвращает больее читабельную строку 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="message"></param>
    /// <returns></returns>
    public static async Task<string> GetSqlUniqueIndexExceptionDescription<T>(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        // Captures the quoted index name that follows either the English or the Russian wording of
        // the server message, into the group named index.
        var regex = @"(?:unique index|уникальным индексом)\s[""'](?<index>[^""']+)[""']";
        var match = Regex.Match(message, regex);

        if (!match.Success)
        {
            return message;
        }

        var index = default(string);

        foreach (Group group in match.Groups)
        {
            // nameof(index) yields "index", which ties this lookup to the regex group name.
            // Renaming the local variable would stop the group from being found.
            if (group.Success && group.Name == nameof(index))
            {
                index = group.Value;
                break;
            }
        }

        if (string.IsNullOrWhiteSpace(index))
        {
            return message;
        }

        // Only the bare table name, without schema, is used, because the query compares it with
        // sys.objects.name.
        var table = typeof(T).GetCustomAttribute<TableAttribute>()?.Name;

        if (string.IsNullOrWhiteSpace(table))
        {
            return message;
        }

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        var sql = @"SELECT col.[name] AS ColumnName
                    /*t.[name] AS TableName, i.[name] AS IndexName, col.[name] AS ColumnName*/
                    FROM sys.objects t
                         INNER JOIN sys.indexes i ON t.object_id = i.object_id
                         INNER JOIN sys.index_columns ic
                            ON ic.object_id = t.object_id AND ic.index_id = i.index_id
                         INNER JOIN sys.columns col
                            ON ic.object_id = col.object_id AND ic.column_id = col.column_id
                    WHERE i.[name] = @indexName AND t.[name] = @tableName";
        // A column becomes "Display name (Column)" when the entity property with that name has a
        // DisplayAttribute Name. Otherwise the bare column name is used.
        var res = (await db.QueryAsync<string>(sql, new { indexName = index, tableName = table }))
            .ToList()
            .Select(column => new
            {
                column,
                propertyDisplayName = typeof(T).GetProperty(column)?.GetCustomAttribute<DisplayAttribute>()?.Name
            })
            .Select(a => string.IsNullOrWhiteSpace(a.propertyDisplayName) ? a.column : $"{a.propertyDisplayName} ({a.column})")
            .ToList();

        var propertyValue = "";
        // The first parenthesized text in the message is taken as the duplicate value, so "(bob)"
        // gives "bob". With no parentheses, the value part is left out of the result.
        regex = @"\((?<value>[^)]+)\)";
        match = Regex.Match(message, regex);

        foreach (Group group in match.Groups)
        {
            if (group.Success && group.Name == "value")
            {
                propertyValue = group.Value;
                break;
            }
        }

        return ($"Запрещено вставлять повторяющиеся значения для `{string.Join(',', res)}{(string.IsNullOrWhiteSpace(propertyValue) ? "`." : $". Значения `{propertyValue}`")}").Trim();
    }
}
