/*
 * Reads gauge-applicability records and fills EngineTypesName from the stored EngineTypes through
 * EngineTypesFilter.Names, both for a single record and for every item of a list.
 * SetStartDateAsync writes only the DateBegin column with a direct SQL update, works on the
 * caller's transaction connection when one is given, and queues an audit entry in the background.
 */
using System.Data;
using System.Data.SqlClient;
using JalriTo;
using JalriTo.Laboratory;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using Dapper;
using Newtonsoft.Json;

namespace Velsabex.Services;

public class GaugeApplicableService : BaseCrudService<GaugeApplicableModel>, IGaugeApplicableService
{
    public override async Task<GaugeApplicableModel?> GetAsync(int id, IDbTransaction? transaction = null)
    {
        var model = await base.GetAsync(id, transaction);
        // A missing record comes back as null, without the name fill.
        if (model != default)
        {
            model.EngineTypesName = EngineTypesFilter.Names(model.EngineTypes);
        }

        return model;
    }

    public override async Task<List<GaugeApplicableModel>> GetListAsync
    (
        string? conditions = null,
        object? parameters = null,
        IDbTransaction? transaction = null,
        string? orderBy = null,
        bool useView = true,
        int? page = null,
        int? rows = null
    )
    {
        var list = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);
        if (list is { Count: > 0 })
        {
            foreach (var e in list)
            {
                e.EngineTypesName = EngineTypesFilter.Names(e.EngineTypes);
            }
        }

        return list;
    }

    public async Task<bool> SetStartDateAsync(int id, DateTime startDate, IDbTransaction? transaction = null)
    {
        var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection is not null)
        {
            connection = (SqlConnection)transaction.Connection;
        }

        const string fl = nameof(GaugeApplicableModel.DateBegin);
        // The column name is taken from the model property DateBegin. OptimisticLockField is
        // incremented, with NULL counted as 0, so a later optimistic-lock comparison sees the
        // record as changed. The result is true only when a row with that Id was updated.
        var sql = $@"UPDATE {TableName} SET {fl} = @{nameof(startDate)}, OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 WHERE Id = @{nameof(id)}";
        var result = await connection.ExecuteAsync(sql, new
        {
            id = id,
            startDate = startDate
        }, transaction) > 0;

        // LogsCrudService writes the entry in the background on its own connection, outside the
        // transaction. The method does not wait for it, and a failure there only reaches
        // Program.Log.
        _ = Task.Run(async () =>
        {
            try
            {
                var log = new LogModel
                {
                    Operation = LogOperationType.Update,
                    Source = TableName,
                    SourceId = id,
                    Data = JsonConvert.SerializeObject(startDate)
                };
                await new LogsCrudService().InsertAsync(log);
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
            }
        });

        // The connection is disposed only when it was opened here, never when it belongs to the
        // caller's transaction.
        if (transaction?.Connection is null)
        {
            await connection.DisposeAsync();
        }

        return result;
    }
}
