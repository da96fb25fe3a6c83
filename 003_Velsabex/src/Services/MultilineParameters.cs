/*
 * Keeps an in-memory set of the ids of parameters flagged Multiline. RefreshAsync reloads the set
 * from dbo.parameters, using the caller's transaction when one is given so uncommitted flags are
 * seen. Contains answers from the last loaded set and returns false before any successful refresh.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Dapper;

namespace Velsabex.Services;

/// <summary>
/// Кэш параметров с признаком множественной строки (<c>parameters.Multiline</c>).
/// </summary>
public static class MultilineParameters
{
    /// <summary>
    /// The set is replaced as a whole and never changed in place. Volatile makes each new reference
    /// visible to other threads, so readers see either the old set or the complete new one.
    /// </summary>
    private static volatile HashSet<int> _ids = [];

    public static bool Contains(int parameterId)
    {
        return _ids.Contains(parameterId);
    }

    public static async Task RefreshAsync(IDbTransaction? transaction = null)
    {
        try
        {
            IEnumerable<int> ids;
            if (transaction?.Connection is not null)
            {
                ids = await transaction.Connection.QueryAsync<int>(
                    "SELECT Id FROM dbo.parameters WHERE [Multiline] = 1", null, transaction);
            }
            else
            {
                await using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
                ids = await connection.QueryAsync<int>(
                    "SELECT Id FROM dbo.parameters WHERE [Multiline] = 1");
            }

            // The new set is filled completely before it is published.
            var set = new HashSet<int>();
            foreach (var id in ids)
            {
                set.Add(id);
            }

            _ids = set;
        }
        catch (System.Exception ex)
        {
            // кэш остаётся прежним
            Program.Log.Error(ex);
        }
    }
}
