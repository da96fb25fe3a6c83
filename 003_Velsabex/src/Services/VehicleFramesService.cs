/*
 * Maintains vehicle frames, where several frames of one model may share a name as variants told
 * apart by transmission and drive type. Each insert and update first queries for an overlapping
 * variant and throws ValidationException when one exists, so the write is skipped. A copied frame
 * loses its category and model. CopyHistoryAsync lets a variant take over the test history of
 * another variant.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Threading.Tasks;
using JalriTo.Vehicle;
using Dapper;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

namespace Velsabex.Services;

public class VehicleFramesService : BaseCrudService<VehicleFrameModel>, IBaseCrudService<VehicleFrameModel>
{
    #region переопределяем манипуляции записи

    /// <summary>
    /// После копирования кузова категорию и модель заполняем заново
    /// </summary>
    protected override void ClearAfterCopy(VehicleFrameModel? payload)
    {
        // The base clearing runs first, even for a null payload, and only then are the two ids
        // zeroed.
        base.ClearAfterCopy(payload);
        if (payload == null)
        {
            return;
        }
        payload.CategoryId = 0;
        payload.ModelId = 0;
    }

    public override async Task<int> InsertAsync(VehicleFrameModel payload, System.Data.IDbTransaction? transaction = null)
    {
        // The variant check runs before the write in both insert and update, inside the caller's
        // transaction when one is given.
        await CheckVariantIsDistinctAsync(payload, transaction);
        return await base.InsertAsync(payload, transaction);
    }

    public override async Task<bool> UpdateAsync(VehicleFrameModel payload, System.Data.IDbTransaction? transaction = null)
    {
        await CheckVariantIsDistinctAsync(payload, transaction);
        return await base.UpdateAsync(payload, transaction);
    }

    /// <summary>
    /// КПП и привод важны: бывает два кузова с одинаковым названием. Варианты не должны пересекаться:
    /// пустой признак — «любой» с обеих сторон; два кузова, у которых оба признака пусты (старые двойники), вариантами не считаются
    /// </summary>
    private static async Task CheckVariantIsDistinctAsync(VehicleFrameModel? payload, System.Data.IDbTransaction? transaction)
    {
        if (payload == null)
            return;
        // A conflict needs the same model, trimmed name, category and engine, where two null
        // engines match through -1, plus a different Id so an updated row does not match itself,
        // plus overlapping transmission and drive. For example, an existing frame with
        // transmission null and drive 1 overlaps a new one with transmission 2 and drive 1, while
        // transmission 1 against 2 does not overlap, and two frames with both values null pass.
        string sql = @"SELECT TOP (1) f.Id
  FROM dbo.vehicle_frames f
 WHERE f.ModelId = @ModelId AND LTRIM(RTRIM(f.[Name])) = LTRIM(RTRIM(@Name)) AND f.Id <> @Id
   AND f.CategoryId = @CategoryId AND ISNULL(f.EngineId, -1) = ISNULL(@EngineId, -1)
   -- пересечение: пустой признак — «любой» с обеих сторон; два кузова, у которых оба признака пусты
   -- (старые двойники), вариантами не считаются
   AND (f.TransmissionType IS NULL OR @TransmissionType IS NULL OR f.TransmissionType = @TransmissionType)
   AND (f.DriveType IS NULL OR @DriveType IS NULL OR f.DriveType = @DriveType)
   AND (f.TransmissionType IS NOT NULL OR f.DriveType IS NOT NULL
        OR @TransmissionType IS NOT NULL OR @DriveType IS NOT NULL)";
        // The casts pass the optional values as nullable integers, so a missing value reaches SQL
        // as NULL.
        var p = new
        {
            payload.ModelId,
            payload.Name,
            payload.Id,
            payload.CategoryId,
            EngineId = (int?)payload.EngineId,
            TransmissionType = (int?)payload.TransmissionType,
            DriveType = (int?)payload.DriveType
        };
        int? twin;
        // Inside a transaction its connection is used, so rows written earlier in that transaction
        // are included in the check; otherwise a connection is opened here and disposed by the
        // using declaration.
        if (transaction?.Connection != null)
        {
#pragma warning disable CA2100
            twin = await transaction.Connection.QueryFirstOrDefaultAsync<int?>(sql, p, transaction);
#pragma warning restore CA2100
        }
        else
        {
            using var connection = new SqlConnection(Program.LocalSettings!.ConnectionString!);
#pragma warning disable CA2100
            twin = await connection.QueryFirstOrDefaultAsync<int?>(sql, p);
#pragma warning restore CA2100
        }
        if (!twin.HasValue)
        {
            return;
        }
        // A frame with both values empty gets a message asking to fill them in, since it would
        // overlap every variant; otherwise the message names the overlapping row.
        var dm = (payload.TransmissionType == null && payload.DriveType == null)
            ? $"У кузова «{payload.Name}» этой модели есть варианты с КПП или приводом (#{twin}) — укажите тип КПП или "
              + "привод и у этого: пустой означает «любой» и перекрыл бы остальные варианты."
            : $"Кузов «{payload.DisplayName}» пересекается с вариантом #{twin} того же кода: машина с такими КПП и "
              + "приводом подошла бы обоим (пустой признак — «любой»). Уточните тип КПП или привод — у этого кузова или у того, если там пусто.";
        throw new ValidationException(dm);
    }

    /// <summary>
    /// Копировать всю историю тестов другого варианта этого кода кузова в этот.
    /// Проверку безопасности выполняет инсёрт (NOT EXISTS — если у целевого варианта
    /// уже есть история — ничего не добавится); возвращает число скопированных записей
    /// </summary>
    public async Task<int> CopyHistoryAsync(int sourceId, int variantId)
    {
        // Requires write rights on frames, and the UnauthorizedAccessException is thrown before
        // any database access.
        if (!HasWrite())
        {
            throw new UnauthorizedAccessException("Нарушение прав доступа к 'Кузова' (ограничения по ролям)");
        }
        using var connection = new SqlConnection(Program.LocalSettings!.ConnectionString!);
        // Copies every history row of the source frame to the target in one statement, without a
        // transaction. Copies get no checklist, CreatedBy "variant:<sourceId>" (for example
        // variant:12) and the current time. The affected row count is returned, which is 0 when
        // the target already had history or the source has none.
        return await connection.ExecuteAsync(@"INSERT INTO dbo.vehicle_test_history (ParameterId, FrameId, EngineId, OptionKind, OptionState, [Value],
                                      ChecklistId, CreatedBy, Created, OptimisticLockField, NotApplicable)
SELECT h.ParameterId, @variantId, h.EngineId, h.OptionKind, h.OptionState, h.[Value],
       NULL, LEFT(CONCAT(N'variant:', @sourceId), 512), GETDATE(), NULL, h.NotApplicable
  FROM dbo.vehicle_test_history h
 WHERE h.FrameId = @sourceId
   AND NOT EXISTS (SELECT 1 FROM dbo.vehicle_test_history x WHERE x.FrameId = @variantId)",
            new { sourceId, variantId });
    }
    #endregion
}
