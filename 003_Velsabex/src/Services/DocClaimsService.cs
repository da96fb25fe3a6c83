/*
 * Validates, copies and posts applicant claim documents against blanks, checklists, laboratories
 * and signing state, through overrides of the base CRUD service's lifecycle hooks. On commit,
 * CheckBeforeCommit first requires a checklist and a broker. It runs the blank checks only when
 * the sys_options flag is set, then checks the laboratory match, the M1 mass rules, the required
 * fields and the test results; AfterCommit then records the claim's blanks as disposed and syncs
 * the checklist. Several methods reuse the transaction's connection when one is given, and
 * otherwise create their own SqlConnection from local settings and dispose it at the end. Status
 * and date changes bump OptimisticLockField and write a journal entry on a background task.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Blanks;
using JalriTo.Documents;
using JalriTo.Laboratory;
using Dapper;
using Dommel;
using Newtonsoft.Json;
using DocModelClaims = JalriTo.Documents.DocClaimModel;

namespace Velsabex.Services;

/// <summary>
/// Методы для работы с документом "Заявители"
/// </summary>
public class DocClaimsService : BaseDocCrudService<DocModelClaims>, IDocClaimsService
{
    /// <summary>
    /// Проверка бланков заявителя
    /// </summary>
    private async Task CheckBlanksAsync(DocModelClaims payload, IDbTransaction transaction)
    {
        // A null payload skips every blank check; CheckBeforeCommit never passes null here,
        // because it throws on a null payload before calling this method.
        if (payload == null)
        {
            return;
        }

        // Проверка на пустые бланки
        if (payload.BlankNoId == null || payload.BlankAddNoId == null || payload.BlankAdd2NoId == null)
        {
            // All three blanks, the main one and both additional ones, are required, so any single
            // missing ID fails the whole check.
            throw new Exception("Укажите бланки");
        }

        // Проверка на дубликаты в бланках
        if (payload.BlankAddNoId == payload.BlankAdd2NoId)
        {
            // Only the two additional blanks are compared with each other here; the main blank is
            // matched only against other claims' main blanks in the query below.
            throw new Exception("В качестве доп.бланков указан один и тот же бланк");
        }

        // Проверка на дубликаты в заявителях
        var existed = await new DocClaimsService().GetListAsync(
            " isnull(x.HeaderId, 0) > 0 " +
            " AND (x.BlankNoId = @BlankNoId OR " +
            "  x.BlankAddNoId in (@BlankAddNoId, @BlankAdd2NoId) OR " +
            "  x.BlankAdd2NoId in (@BlankAddNoId, @BlankAdd2NoId)" +
            " ) " +
            " AND x.Id <> @Id ",
            payload,
            transaction: transaction);
        // The query sees only other claims with a nonzero HeaderId. The main blank is matched
        // against their main blank, and each additional blank against both of their additional
        // columns; for example, this claim's BlankAdd2NoId 7 conflicts with another claim's
        // BlankAddNoId 7. Every conflicting claim name is listed in the message.
        if (existed != null && existed.Count > 0)
        {
            throw new Exception("Существуют документы заявителей с такими же бланками:\r\n" +
                                string.Join("\r\n", existed.Select(s => s.Name)));
        }

        // Проверка на бланки выбывшие из ведения
        var disposedBlank = await UiExts.GetCrudService<GlBlankDisposedModel>()
            .GetListAsync(
                " x.GlBlankId = @BlankNoId ",
                payload,
                transaction: transaction);
        // Only the first disposed record of the main blank is reported; Reason is formatted with
        // the G specifier, followed by its free text.
        if (disposedBlank != null && disposedBlank.Count > 0)
        {
            var item = disposedBlank.First();
            throw new Exception($"Бланк {item.Name} выбыл:\r\n" +
                                $"{item.Reason:G} {item.ReasonText}");
        }

        // Проверка на доп бланки выбывшие из ведения
        var disposedAddBlank = await UiExts.GetCrudService<GlBlankAddDisposedModel>()
            .GetListAsync(
                " x.GlBlankId in (@BlankAddNoId, @BlankAdd2NoId) ",
                payload,
                transaction: transaction);
        // Unlike the main blank, every disposed additional blank is reported, one per line,
        // showing its reason and text but not the blank name.
        if (disposedAddBlank != null && disposedAddBlank.Count > 0)
        {
            throw new Exception("Бланки выбыли:\r\n" +
                                string.Join("\r\n",
                                    disposedAddBlank.Select(s => $"{s.Reason:G} {s.ReasonText}")));
        }
    }

    /// <summary>
    /// Проверка включен ли флаг учета бланков
    /// </summary>
    /// <returns>true - бланки будут проверяться</returns>
    private static async Task<bool> IsBlanksCheckOnAsync(IDbTransaction transaction)
    {
        // When a transaction is given, its connection is used so that the read runs inside the
        // same transaction; otherwise a separate connection built from local settings is used and
        // disposed below.
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }

        // Reads the flag from the sys_options row with the lowest Id; a missing row or a NULL
        // column both yield null.
        bool? result = await db.ExecuteScalarAsync<bool?>(
            "SELECT TOP 1 CheckClaimBlanks FROM sys_options ORDER BY Id",
            transaction: transaction);

        // Only the locally created connection is disposed, because the transaction's connection
        // stays in use by the caller.
        if (transaction?.Connection == null)
        {
            await db.DisposeAsync();
        }

        // A missing or NULL setting counts as off, so blank checks are skipped.
        return result ?? false;
    }

    /// <inheritdoc />
    protected override void ClearAfterCopy(DocModelClaims payload)
    {
        // The copy loses its blank references and their display names, since CheckBlanksAsync
        // rejects a blank already used by another claim with a header.
        base.ClearAfterCopy(payload);
        payload.BlankNoId = null;
        payload.BlankNoName = null;
        payload.BlankAddNoId = null;
        payload.BlankAddNoName = null;
        payload.BlankAdd2NoId = null;
        payload.BlankAdd2NoName = null;
    }

    /// <inheritdoc />
    protected override async Task AfterCommit(DocModelClaims payload, IDbTransaction transaction)
    {
        // The reason text combines the claim number, its date as dd.MM.yyyy and its Id, and it is
        // stored on every disposed-blank row this commit inserts.
        var reasonText = $"Документы заявителя №{payload.No} от {payload.Dated:dd.MM.yyyy} #{payload.Id}";
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }

        // Добавление в базу выбывших бланков
        if (payload.BlankNoId != null)
        {
            // The main blank gets a gl_blanks_disposed row only if none exists yet, so committing
            // the same claim again inserts nothing new.
            var blankId = (int)payload.BlankNoId;
            if (!await db.ExecuteScalarAsync<bool>(
                    "SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM gl_blanks_disposed WHERE GlBlankId = @blankId) THEN 1 ELSE 0 END AS BIT)",
                    new { blankId },
                    transaction))
            {
                // The cast of HeaderId throws InvalidOperationException if the claim still has no
                // header at this point.
                await db.InsertAsync(new GlBlankDisposedModel
                {
                    Reason = 0,
                    ReasonText = reasonText,
                    GlBlankId = blankId,
                    Dated = payload.Dated,
                    GlHeaderId = (int)payload.HeaderId!
                }, transaction);
            }
        }

        // OfType<int> drops null slots and Distinct merges equal ones, so {5, 5} inserts blank 5
        // once and {null, 8} inserts only 8.
        var addBlanks = new List<int?> { payload.BlankAddNoId, payload.BlankAdd2NoId }
            .OfType<int>()
            .Distinct();
        foreach (var addBlankId in addBlanks)
        {
            // Additional blanks are tracked in their own table, gl_blanks_add_disposed, with the
            // same existence check as the main blank.
            if (!await db.ExecuteScalarAsync<bool>(
                    "SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM gl_blanks_add_disposed WHERE GlBlankId = @addBlankId) THEN 1 ELSE 0 END AS BIT)",
                    new { addBlankId },
                    transaction))
            {
                await db.InsertAsync(new GlBlankAddDisposedModel
                {
                    Reason = 0,
                    ReasonText = reasonText,
                    GlBlankId = addBlankId,
                    Dated = payload.Dated,
                    GlHeaderId = (int)payload.HeaderId!
                }, transaction);
            }
        }

        // The local connection is disposed before the checklist sync, which receives only the
        // transaction.
        if (transaction?.Connection == null)
        {
            await db.DisposeAsync();
        }

        // The checklist sync runs only when the claim references a checklist.
        if (payload.CheckListId != null)
        {
            var checkListId = (int)payload.CheckListId;
            await ChecklistLoads.SyncAsync(checkListId, payload, transaction);
        }

        // The base post-commit hook runs after the blank and checklist work.
        await base.AfterCommit(payload, transaction);
    }

    /// <inheritdoc />
    [SuppressMessage("ReSharper.DPA", "DPA0015: Database interaction inside loop, may cause performance issues",
        MessageId = "type: Dapper.SqlMapper; DB queries: 1"),
     SuppressMessage("Major Bug", "S3168:\"async\" methods should not return \"void\"",
         Justification = "<Ожидание>")]
    protected override async Task CheckBeforeCommit(DocModelClaims payload, IDbTransaction transaction)
    {
        // A null payload and a missing checklist both land here; for a null payload the message
        // shows an empty Id.
        if (payload?.CheckListId == null)
        {
            throw new Exception($"Укажите Чек-лист в заявке #{payload?.Id}");
        }

        // The pattern rejects null as well as zero or negative broker IDs.
        if (payload.BrokerId is null or <= 0)
        {
            throw new Exception($"Укажите Брокера в заявке #{payload.Id}");
        }

        // Если доступно отслеживание жизненного цикла бланков, то, проверяем
        if (await IsBlanksCheckOnAsync(transaction))
        {
            // Blank checks use the same transaction as the commit, so they see claims changed
            // earlier in it.
            await CheckBlanksAsync(payload, transaction);
        }

        if (payload.CheckListId != null)
        {
            var checkList = await UiExts.GetCrudService<DocChecklistModel>()
                .GetAsync((int)payload.CheckListId);
            if (checkList == null)
            {
                throw new Exception($"Чек-лист #{payload.CheckListId} не найден для заявке #{payload.Id}");
            }

            // Проверка на лабораторию
            var lane = await UiExts.GetCrudService<LaboratoryLaneModel>()
                .GetAsync(checkList.LaboratoryLaneId);
            var adr = await UiExts.GetCrudService<LaboratoryAddressModel>()
                .GetAsync(lane.LaboratoryAddressId);
            if (adr == null)
            {
                throw new Exception($"Не найден адрес лаборатории #{lane.LaboratoryAddressId} в Чек-листе #{payload.CheckListId}");
            }

            // The checklist's laboratory is found through its lane and then the lane's address,
            // and that laboratory must equal the claim's LaboratoryId.
            if (adr.LaboratoryId != payload.LaboratoryId)
            {
                throw new Exception($"Чек-лист в заявке #{payload.Id} от другой лаборатории");
            }

            // M1 — категория определяется по Чек-листу, так как не заполняется в Заявителе
            var categoryId = (await DocumentVehicle.LoadAsync(payload, checkList)).CategoryId;
            // A null category from the vehicle data, or a category row that is not found, yields a
            // null code, which the M1 test receives as is.
            var categoryCode = categoryId != null
                ? (await UiExts.GetCrudService<JalriTo.Vehicle.VehicleCategoryModel>().GetAsync((int)categoryId))
                ?.Code
                : null;
            // The mass rules apply only to M1; the seat count comes from the checklist, and every
            // error is listed on its own line under the claim Id.
            if (ClaimMassCheck.IsM1(categoryCode))
            {
                var massErrors = ClaimMassCheck.Errors(payload, ClaimMassCheck.Seats(checkList));
                if (massErrors.Count > 0)
                {
                    throw new Exception($"Заявка #{payload.Id}:\r\n{string.Join("\r\n", massErrors)}");
                }
            }

            // проверки на обязательные поля
            DocChecks.ThrowIfAny(
                await DocChecks.ForClaimAsync(payload, checkList, CheckDocSeverity.Error, transaction));

            // проверка результатов испытаний по заявке
            if (checkList.HeaderId != null && await ProtocolResultsCheck.ClaimProblemLinesAsync(payload.Id, payload.No) is { Count: > 0 } problems)
            {
                // Test results are checked only for a checklist that has a header, and any problem
                // lines fail the commit as a ValidationException.
                throw new ValidationException(ProtocolResultsCheck.FormatClaimMessage(problems));
            }
        }

        // The base checks run only after all claim-specific checks have passed.
        await base.CheckBeforeCommit(payload, transaction);
    }

    /// <inheritdoc />
    protected override async Task BeforeRollback(DocModelClaims payload, IDbTransaction transaction)
    {
        // если хотя бы один ресурс по чек-листу попал в подписанное дело или подписан ЭП отдельно
        // (протокол испытаний, первичная запись), откат не даём
        if (await SignQueueService.SignedClaimAsync(claimId: payload.Id, checklistId: null, transaction) != null)
        {
            // Any non-null result from the signing queue for this claim, with no checklist filter,
            // blocks the rollback.
            throw new ValidationException($"У заявки «{payload.No} от {payload.Dated:dd.MM.yyyy}» есть подписанное дело или документ, подписанный ЭП " +
                                          $"отдельно (протокол испытаний, первичная запись), — откатить её нельзя");
        }

        // The base rollback hook is reached only when nothing signed was found.
        await base.BeforeRollback(payload, transaction);
    }

    /// <inheritdoc />
    public async Task<bool> SetStatusAsync(int claimId, StatusModel status, IDbTransaction transaction = null)
    {
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }

        // A null status writes NULL to StatusId; OptimisticLockField treats NULL as 0 before
        // adding 1. The result is true when at least one row was updated.
        var result = (await db.ExecuteAsync(
            "UPDATE doc_claims " +
            "SET StatusId = @Id, " +
            "OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 " +
            "WHERE Id = @claimId",
            new { claimId, status?.Id }, transaction)) > 0;

        // The journal write runs on a background task outside the transaction and is not awaited;
        // its errors are only logged, so the entry is independent of whether the update is
        // committed.
        _ = Task.Run(async () =>
        {
            try
            {
                // добавление в журнал
                await new LogsCrudService()
                    .InsertAsync(new LogModel
                    {
                        Operation = LogOperationType.Write,
                        Source = TableName,
                        SourceId = claimId,
                        Data = status == null
                            ? null
                            : JsonConvert.SerializeObject(status)
                    });
            }
            catch (Exception e)
            {
                Program.Log.Error(e);
            }
        });

        // Only a connection created here is disposed; a caller's transaction connection stays
        // open.
        if (transaction?.Connection == null)
        {
            await db.DisposeAsync();
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<bool> SetDatedAsync(int claimId, DateTime dated, IDbTransaction transaction = null)
    {
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }

        //Проверка доступности изменения
        if ((await GetAsync(claimId, transaction)).IsCommitted())
        {
            // Once the claim is committed, its date can no longer be changed through this method.
            throw new Exception("Нельзя менять дату в проведенном документе");
        }

        // As with the status, the lock counter is incremented, and true means at least one row
        // matched claimId.
        var result = (await db.ExecuteAsync(
            "UPDATE doc_claims " +
            "SET Dated = @dated, " +
            "OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 " +
            "WHERE Id = @claimId",
            new { claimId, dated }, transaction)) > 0;

        // The journal entry stores the new date serialized as JSON, again on an unawaited task
        // that only logs its errors.
        _ = Task.Run(async () =>
        {
            try
            {
                // добавление в журнал
                await new LogsCrudService()
                    .InsertAsync(new LogModel
                    {
                        Operation = LogOperationType.Write,
                        Source = TableName,
                        SourceId = claimId,
                        Data = JsonConvert.SerializeObject(dated)
                    });
            }
            catch (Exception e)
            {
                Program.Log.Error(e);
            }
        });

        if (transaction?.Connection == null)
        {
            await db.DisposeAsync();
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<List<string>> GetWarningsAsync(int claimId)
    {
        var result = new List<string>();

        // A missing claim throws instead of returning an empty warning list.
        var claim = await GetAsync(claimId)
                    ?? throw new Exception($"Документ заявителя #{claimId} не найден");

        // Если чек лист на 2 места (М1) то, проверка на категорию машины для заявки
        var checklist = claim.CheckListId == null
            ? null
            : await UiExts.GetCrudService<DocChecklistModel>().GetAsync((int)claim.CheckListId);
        // Seats are known only when the checklist exists; otherwise null is passed on to the mass
        // warnings.
        var seats = checklist == null ? null : ClaimMassCheck.Seats(checklist);
        // The vehicle category is looked up only for a two-seat checklist; in every other case the
        // code stays null.
        var categoryCode = seats == 2 && checklist != null
            ? (await DocumentVehicle.LoadAsync(claim, checklist))?.CategoryId is { } categoryId
                ? (await UiExts.GetCrudService<JalriTo.Vehicle.VehicleCategoryModel>().GetAsync(categoryId))?.Code
                : null
            : null;
        // Mass warnings are added even for a claim without a checklist, before the early return
        // below.
        result.AddRange(ClaimMassCheck.Warnings(claim, seats, categoryCode));

        // Without a checklist, the VIN, duplicate and field checks are skipped.
        if (claim.CheckListId == null)
        {
            return result;
        }

        // проверка Vin Заявителя и VIN-кода Чек-листа
        var vinWarning = DocumentVehicle.VinMismatchWarning(claim, checklist);
        // A VIN mismatch between the claim and the checklist adds at most one warning.
        if (vinWarning != null)
        {
            result.Add(vinWarning);
        }

        //Поиск по одинаковым
        var duplicates = await GetListAsync(
            " CheckListId = @CheckListId " +
            " AND Id <> @Id " +
            " AND HeaderId IS NOT NULL ", claim);
        // Duplicates are other claims with the same checklist that already have a header, listed
        // by number and date, for example "№12 от dd.MM.yyyy, №15 от dd.MM.yyyy".
        if (duplicates.Any())
        {
            result.Add(
                "Существуют заявки с таким же Чек-листом: " +
                $"{string.Join(", ", duplicates.Select(s => $"№{s.No} от {s.Dated:dd.MM.yyyy}"))}" +
                "! ");
        }

        // This guards against a CheckListId whose checklist row was not found.
        if (checklist != null)
        {
            result.AddRange(
                await DocChecks.ForClaimAsync(claim, checklist, CheckDocSeverity.Warning));
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<List<FgisDocClaimModel>> GetFgisDocClaimsAsync(List<int> claimsIds)
    {
        // An empty ID list returns at once, because the query would otherwise end in an empty IN
        // () list.
        if (!claimsIds.Any())
        {
            return new List<FgisDocClaimModel>();
        }

        // This method always uses its own connection and disposes it in the finally block, even
        // when the query throws.
        var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // The inner union yields one row per enabled protocol type: UsePi gives type 0 with
            // PiMask, and UsePte gives type 1 with PteMask. A laboratory with both flags therefore
            // returns each claim twice, and one with neither drops it. The OUTER APPLY returns no
            // row when no protocol of that type exists, so isnull turns HasProtocol into 0. The
            // integer IDs are joined straight into the IN list.
            var query =
                "SELECT c.*,\n" +
                "                           z.ProtocolType,\n" +
                "                           z.FgisPhone,\n" +
                "                           z.PathToScanProtocols,\n" +
                "                           isnull(e.HasProtocol, 0) as HasProtocol,\n" +
                "                           l.LicenseNo as LaboratoryRegNumber,\n" +
                "                           z.NumberMask\n" +
                "                    FROM doc_claims_vw c\n" +
                "                         INNER JOIN laboratories l ON c.LaboratoryId = l.Id\n" +
                "                         INNER JOIN (SELECT ls.LaboratoryId,\n" +
                "                                            0  AS ProtocolType,\n" +
                "                                            ls.FgisPhone,\n" +
                "                                            ls.PathToScanProtocols,\n" +
                "                                            ls.PiMask as NumberMask\n" +
                "                                     FROM fgis_laboratory_settings ls\n" +
                "                                     WHERE ls.UsePi = 1\n" +
                "                                     UNION ALL\n" +
                "                                     SELECT ls.LaboratoryId,\n" +
                "                                            1  AS ProtocolType,\n" +
                "                                            ls.FgisPhone,\n" +
                "                                            ls.PathToScanProtocols,\n" +
                "                                            ls.PteMask as NumberMask\n" +
                "                                     FROM fgis_laboratory_settings ls\n" +
                "                                     WHERE ls.UsePte = 1) z\n" +
                "                            ON z.LaboratoryId = c.LaboratoryId\n" +
                "                         OUTER APPLY\n" +
                "                         (SELECT (CASE WHEN count(*) = 0 THEN 0 ELSE 1 END) AS HasProtocol\n" +
                "                          FROM fgis_protocols p\n" +
                "                          WHERE p.DocClaimId = c.Id\n" +
                "                          and p.[Type] = z.ProtocolType\n" +
                "                          GROUP BY p.DocClaimId) e\n" +
                "                    WHERE c.Id IN (" + string.Join(',', claimsIds) + ")";
            // Dapper maps the result columns by name onto FgisDocClaimModel, one object per claim
            // and protocol type.
            var q = await connection.QueryAsync<FgisDocClaimModel>(query);
            return q.ToList();
        }
        finally
        {
            await connection.DisposeAsync();
        }
    }
}
