/*
 * Deletes a broker and keeps a record of its e-mail addresses. The broker's rows in
 * dbo.brokers_emails are read first, and then the base delete runs. If the delete returns true and
 * addresses were found, they are written as JSON into a log entry on a background task. The method
 * does not wait for that write to finish.
 */
using System.Data;
using System.Data.SqlClient;
using Velsabex.Services.Interfaces;
using JalriTo;
using Dapper;
using Newtonsoft.Json;
using static Velsabex.Program;

namespace Velsabex.Services;

/// <summary>
/// CRUD сервис для брокеров
/// </summary>
public class BrokersCrudService : BaseCrudService<BrokerModel>, IBaseCrudService<BrokerModel>
{
    public override async Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null)
    {
        // Адреса e-mail брокера перед удалением сохраняются в лог
        List<BrokerEmailModel> addresses;

        // Reuses the transaction's connection so the read joins it; otherwise it opens its own
        // connection, which is disposed in finally only in that case.
        var db = transaction?.Connection as SqlConnection ?? new SqlConnection(LocalSettings.ConnectionString);

        try
        {
            var result = await db.QueryAsync<BrokerEmailModel>(
                "SELECT * FROM dbo.brokers_emails WHERE BrokerId = @id", new { id }, transaction);

            addresses = result.ToList();
        }
        finally
        {
            if (transaction?.Connection == null)
                await db.DisposeAsync();
        }

        // The addresses were read before this call so the log holds the rows as they stood before
        // deletion.
        var r = await base.DeleteAsync(id, transaction);

        if (r && addresses.Count > 0)
            Task.Run(async () =>
            {
                try
                {
                    await new LogsCrudService().InsertAsync(new()
                    {
                        Operation = LogOperationType.Delete,
                        Source = "brokers_emails",
                        SourceId = id,
                        Data = JsonConvert.SerializeObject(addresses)
                    });
                }
                catch (Exception ex)
                {
                    // A failed log write is only recorded here and does not change the returned
                    // result.
                    Log.Error(ex);
                }
            });

        return r;
    }
}
