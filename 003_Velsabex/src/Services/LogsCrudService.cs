/*
 * Writes audit log records. An insert goes through Dommel on the caller's transaction connection
 * or on a fresh one. Update, delete and copy always throw NotSupportedException, so stored entries
 * stay as written.
 */
using System.Data;
using System.Data.SqlClient;
using Dommel;
using JalriTo;

namespace Velsabex.Services;

public class LogsCrudService : BaseCrudService<LogModel>
{
    public override async Task<int> InsertAsync(LogModel? payload, IDbTransaction? transaction = null)
    {
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            if (transaction?.Connection is not null)
            {
                db = (SqlConnection)transaction.Connection;
            }

            // Dommel returns the new key as an object, and Convert.ToInt32 turns it into the
            // returned id.
            var result = await db.InsertAsync(payload, transaction);
            return Convert.ToInt32(result);
        }
        finally
        {
            // This finally block disposes the fresh connection even when the insert throws, but
            // leaves a transaction's connection open.
            if (transaction?.Connection is null)
            {
                await db.DisposeAsync();
            }
        }
    }

    public override Task<bool> UpdateAsync(LogModel? payload, IDbTransaction? transaction = null)
    {
        throw new NotSupportedException();
    }

    public override Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null)
    {
        throw new NotSupportedException();
    }

    public override Task<LogModel?> GetCopyAsync(int id, IDbTransaction? transaction = null)
    {
        throw new NotSupportedException();
    }
}
