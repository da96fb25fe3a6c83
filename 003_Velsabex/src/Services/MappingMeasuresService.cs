/*
 * Validates and stores mappings of test-protocol indicators to FGIS records. Insert and update
 * first run Check, which enforces the field rules of a single record, then CheckDuplicateAsync,
 * which compares the record with others for the same address and protocol indicator; only after
 * both does the base service write. SetStartDateAsync changes just the start date through direct
 * SQL, after the same duplicate check with the new date. Reads fill ClaimTypesName from the
 * comma-separated ClaimTypes ids, using a lookup built once per service instance from the
 * ClaimType enum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using JalriTo;
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Fgis.Mapping;
using JalriTo.Parameters;
using Dapper;
using Newtonsoft.Json;

namespace Velsabex.Services;

public class MappingMeasuresService : BaseCrudService<MappingMeasureModel>, IMappingMeasureService
{
    /// <summary>
    /// Id and Code both hold the enum member's integer value, and Name holds its display name.
    /// GetClaimTypeNames matches stored ids against Id.
    /// </summary>
    private readonly List<CodeNameModel> _claimTypes;

    public MappingMeasuresService()
    {
        // Distinct drops enum members whose value repeats another member's, so each numeric id
        // yields one entry.
        _claimTypes = Enum.GetValues(typeof(ClaimType))
            .Cast<ClaimType>().Distinct()
            .Select(e => new CodeNameModel
            {
                Id = Convert.ToInt32(e),
                Code = ((int)e).ToString(),
                Name = e.GetDisplayName()
            }).ToList()!;
    }

    /// <summary>
    /// Turns a stored list such as "3, 1" into the display names for ids 3 and 1, joined by commas.
    /// The names follow the order of _claimTypes, not the input order. Ids with no ClaimType member
    /// are dropped, and a key that is not an integer makes Convert.ToInt32 throw.
    /// </summary>
    private string GetClaimTypeNames(string? claimTypes)
    {
        if (string.IsNullOrWhiteSpace(claimTypes))
        {
            return string.Empty;
        }

        var keys = claimTypes.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        return string.Join(',', _claimTypes.Where(w => keys.Any(a => Convert.ToInt32(a) == w.Id)).Select(s => s.Name));
    }

    /// <summary>
    /// A null payload passes unchecked. Each of the three pairs (norm doc, method, measure) needs
    /// either the custom flag with non-blank custom text, or, without the flag, the FGIS id.
    /// </summary>
    private void Check(MappingMeasureModel? payload)
    {
        if (payload is null)
        {
            return;
        }

        if (payload.HasCustomNormDoc && string.IsNullOrWhiteSpace(payload.CustomNormDoc))
        {
            throw new Exception("Не указана `Отсутствующая методика`");
        }

        if (!payload.HasCustomNormDoc)
        {
            _ = payload.FgisNormDocId ?? throw new Exception("Не указана `ФГИС Методика`");
        }

        if (payload.HasCustomMethodik && string.IsNullOrWhiteSpace(payload.CustomMethodik))
        {
            throw new Exception("Не указан `Отсутствующий метод`");
        }

        if (!payload.HasCustomMethodik)
        {
            _ = payload.FgisMethodikId ?? throw new Exception("Не указан `ФГИС Метод`");
        }

        if (payload.HasCustomMeasure && string.IsNullOrWhiteSpace(payload.CustomMeasure))
        {
            throw new Exception("Не указан `Отсутствующий показатель`");
        }

        if (!payload.HasCustomMeasure)
        {
            _ = payload.FgisMeasureId ?? throw new Exception("Не указан `ФГИС Показатель`");
        }

        // Only the Test protocol type may leave IndicatorId null. The next check is therefore
        // reached with a null IndicatorId only for Test records, and those then need a non-blank
        // Value.
        if (payload.IndicatorId is null && payload.ProtocolType != MeasureProtocolType.Test)
        {
            throw new Exception("Укажите `Показатель протокола`: по протоколу испытаний во ФГИС уходят только показатели протокола, по одной записи на показатель");
        }

        if (payload.IndicatorId is null && string.IsNullOrWhiteSpace(payload.Value))
        {
            throw new Exception("Укажите `Показатель протокола` или `Значение`");
        }
    }

    /// <summary>
    /// По одному и тому же показателю протокола во ФГИС может уходить только один маппинг.
    /// </summary>
    private static async Task CheckDuplicateAsync(MappingMeasureModel? payload, IDbTransaction? transaction)
    {
        // Records without an indicator are never compared with others here.
        if (payload?.IndicatorId is null)
        {
            return;
        }

        // The transaction's connection is used when it is a SqlConnection, so rows written earlier
        // in the same uncommitted transaction are seen. Otherwise a fresh connection is opened.
        var db = transaction?.Connection as SqlConnection ?? new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // The candidates are other rows with the same address and indicator. Id <> @Id keeps
            // an updated record from matching its own stored row.
            const string sql = @"SELECT Id, IndicatorId, LaboratoryAddressId, ProtocolType, StartDate, EndDate, ClaimTypes
                  FROM map_measures
                  WHERE LaboratoryAddressId = @LaboratoryAddressId AND IndicatorId = @IndicatorId AND Id <> @Id";
            var rows = await db.QueryAsync<FgisMeasuresCheck.Candidate>(sql, new
            {
                LaboratoryAddressId = payload.LaboratoryAddressId,
                IndicatorId = payload.IndicatorId,
                Id = payload.Id
            }, transaction);
            // The payload is shaped like the queried rows so that FgisMeasuresCheck.Overlaps can
            // compare it with each one. The first overlapping row is named by its Id in the
            // exception.
            var self = new FgisMeasuresCheck.Candidate
            {
                Id = payload.Id,
                IndicatorId = payload.IndicatorId!.Value,
                LaboratoryAddressId = payload.LaboratoryAddressId,
                ProtocolType = payload.ProtocolType,
                StartDate = payload.StartDate,
                EndDate = payload.EndDate,
                ClaimTypes = payload.ClaimTypes
            };
            var conflict = rows.FirstOrDefault(o => FgisMeasuresCheck.Overlaps(self, o));
            if (conflict is not null)
            {
                throw new Exception($"Для этого показателя протокола на этот адрес уже есть запись #{conflict.Id} " +
                                    "с пересекающимися условиями (вид протокола, период, типы заявок): во ФГИС показатель ушёл бы дважды. Измените условия или закройте прежнюю запись датой окончания");
            }
        }
        finally
        {
            // A connection is disposed only when the call had no transaction connection.
            if (transaction?.Connection is null)
            {
                await db.DisposeAsync();
            }
        }
    }

    public override async Task<int> InsertAsync(MappingMeasureModel? payload, IDbTransaction? transaction = null)
    {
        // Field rules run before the database query, so a record that breaks them fails without a
        // round trip.
        Check(payload);
        await CheckDuplicateAsync(payload, transaction);
        return await base.InsertAsync(payload, transaction);
    }

    public override async Task<bool> UpdateAsync(MappingMeasureModel? payload, IDbTransaction? transaction = null)
    {
        Check(payload);
        await CheckDuplicateAsync(payload, transaction);
        return await base.UpdateAsync(payload, transaction);
    }

    public async Task<bool> SetStartDateAsync(int id, DateTime startDate, IDbTransaction? transaction = null)
    {
        // GetAsync here also fills ClaimTypesName. A missing id throws rather than returning
        // false.
        var model = await GetAsync(id, transaction)
                    ?? throw new Exception($"Запись «Выгружаемые показатели испытаний» #{id} не найдена");
        // Only the dates are compared. For example, a start at 14:00 on the same day as an end
        // stored at 00:00 passes, because both reduce to the same date.
        if (model.EndDate.HasValue && startDate.Date > model.EndDate.Value.Date)
        {
            throw new Exception($"Дата начала {startDate:dd.MM.yyyy} позже даты окончания {model.EndDate:dd.MM.yyyy}");
        }

        // The new start is set on the loaded model so the duplicate check sees the period as it
        // will be after the update. The model itself is not saved; only the SQL below writes.
        model.StartDate = startDate;
        await CheckDuplicateAsync(model, transaction);

        var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection is not null)
        {
            connection = (SqlConnection)transaction.Connection;
        }

        // OptimisticLockField is bumped, with NULL counted as 0. True means a row with that Id was
        // changed.
        const string sql = "UPDATE map_measures SET StartDate = @startDate, OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 WHERE Id = @id";
        var result = await connection.ExecuteAsync(sql, new
        {
            id,
            startDate
        }, transaction) > 0;

        // The audit entry is written on its own connection, outside any transaction, and is not
        // awaited. Errors only reach Program.Log.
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

        // A connection taken from the caller's transaction stays open for the caller.
        if (transaction?.Connection is null)
        {
            await connection.DisposeAsync();
        }

        return result;
    }

    public override async Task<MappingMeasureModel?> GetAsync(int id, IDbTransaction? transaction = null)
    {
        var model = await base.GetAsync(id, transaction);
        // Blank ClaimTypes leaves ClaimTypesName as it was loaded.
        if (model is not null && !string.IsNullOrWhiteSpace(model.ClaimTypes))
        {
            model.ClaimTypesName = GetClaimTypeNames(model.ClaimTypes);
        }

        return model;
    }

    /// <inheritdoc/>
    public override async Task<List<MappingMeasureModel>> GetListAsync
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
        // Every item gets ClaimTypesName set, to an empty string when its ClaimTypes is blank.
        if (list is not null && list.Count > 0)
        {
            foreach (var item in list)
            {
                item.ClaimTypesName = GetClaimTypeNames(item.ClaimTypes);
            }
        }

        return list;
    }
}
