/*
 * Tracks alert read state per database login on top of the generic CRUD service: SetReadAsync
 * records that the current login has read an alert, and GetUnReadListAsync returns the alerts with
 * no such record.
 */
using System.Data.SqlClient;
using Velsabex.Services.Interfaces;
using JalriTo;
using Dapper;
using DevExpress.Xpo.DB.Exceptions;
using Newtonsoft.Json;

namespace Velsabex.Services;

public class AlertService : BaseCrudService<AlertModel>, IAlertService
{
    public async Task SetReadAsync(AlertModel alert)
    {
        try
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            
            // The MERGE inserts only when no row exists yet for this alert and login, so marking
            // the same alert twice leaves one row; the login is taken from SUSER_SNAME on the
            // server.
            var sql = @"MERGE INTO users_alerts_read AS target
                    USING (SELECT @Id AS AlertId,
                                  GETDATE () AS Created,
                                  SUSER_SNAME () AS CreatedBy) AS source
                    ON target.AlertId = source.AlertId AND target.CreatedBy = source.CreatedBy
                    WHEN NOT MATCHED BY TARGET
                    THEN
                       INSERT (AlertId, Created, CreatedBy)
                       VALUES (source.AlertId, source.Created, source.CreatedBy);";

            await db.ExecuteAsync(sql, alert);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the caller never learns whether the mark was
            // stored.
            Program.Log.Error(ex);
        }
    }

    public async Task<List<AlertModel>> GetUnReadListAsync()
    {
        if (!Program.CurrentUser.ShowAlerts)
            return [];

        // x is the alias GetListAsync gives the view, so the subquery checks for read marks of the
        // current login.
        return await GetListAsync(conditions: @" NOT EXISTS
         (SELECT NULL
          FROM users_alerts_read a
          WHERE a.AlertId = x.Id AND a.CreatedBy = suser_sname()) ",
            orderBy: " x.Id ");
    }
}
