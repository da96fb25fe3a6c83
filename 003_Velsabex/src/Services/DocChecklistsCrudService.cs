/*
 * Guards the checklist document's lifecycle around the base document service: saving, deleting,
 * copying, committing and rolling back. Insert and update normalise the VIN before the base write.
 * Delete refuses while any claim still refers to the checklist. CheckBeforeCommit runs a fixed
 * chain of validations that each throw on the first failure, then hands over to the base commit;
 * the static warning helpers build the optional confirmation text instead of throwing. After a
 * commit the checklist's values go into the vehicle test history, and a rollback removes them
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Mobile;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Dapper;
using System.Data.SqlClient;

namespace Velsabex.Services
{
    public class DocChecklistsCrudService : BaseDocCrudService<DocChecklistModel>
    {
        /// <summary>
        /// Suffix joined to a measurement property name to find its boolean "not applicable" flag,
        /// e.g. a measure "Noise" is paired with "NoiseNotApplicable"; IsNotApplicable depends on
        /// this naming.
        /// </summary>
        public const string NotApplicableSuffix = "NotApplicable";

        public override Task<int> InsertAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction = null)
        {
            if (payload is not null)
            {
                // Upper-cases with the invariant culture and then trims, so " wdb123 " is stored
                // as "WDB123"; a null VIN stays null.
                payload.Vin = payload.Vin?.ToUpperInvariant().Trim();
            }
            return base.InsertAsync(payload, transaction);
        }

        public override Task<bool> UpdateAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction = null)
        {
            if (payload is not null)
            {
                // Same VIN normalisation as InsertAsync, so an updated VIN is stored in the same
                // form as an inserted one.
                payload.Vin = payload.Vin?.ToUpperInvariant().Trim();
            }
            return base.UpdateAsync(payload, transaction);
        }

        public override async Task<bool> DeleteAsync(int id, System.Data.IDbTransaction transaction = null)
        {
            // Without a transaction the lookup uses its own connection from the local settings;
            // with one, it reuses the transaction's connection so the query sees uncommitted rows
            // of that transaction.
            var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            if (transaction?.Connection is not null)
            {
                db = (SqlConnection)transaction.Connection;
            }
            try
            {
                // Claims are listed in Id order, so the error names them in the order they were
                // created in the table.
                const string sql = @"SELECT Name FROM doc_claims_vw
                   WHERE CheckListId = @id
                   ORDER BY Id";
                var claims = (await db.QueryAsync<string>(sql, new { id }, transaction)).ToList();
                if (claims.Count > 0)
                {
                    // Any referencing claim blocks deletion: one claim gives a singular message
                    // with its name, several give a comma-joined list. Because it throws here,
                    // base.DeleteAsync is never reached.
                    throw new ArgumentException(claims.Count == 1
                        ? $"Чек-лист указан в заявке {claims[0]}. Снимите ссылку в карточке заявки, после этого чек-лист можно будет удалить."
                        : $"Чек-лист указан в заявках: {string.Join(", ", claims)}. Снимите ссылки в карточках этих заявок, после этого чек-лист можно будет удалить.");
                }
            }
            finally
            {
                // Only the connection created by this method is disposed; a connection borrowed
                // from the caller's transaction stays open for the caller.
                if (transaction?.Connection is null)
                {
                    await db.DisposeAsync();
                }
            }
            return await base.DeleteAsync(id, transaction);
        }

        /// <summary>После копирования VIN, линия, тип двигателя, привода и трансмиссии сбрасываются.</summary>
        protected override void ClearAfterCopy(DocChecklistModel payload)
        {
            base.ClearAfterCopy(payload);
            payload.Vin = null;
            // Lane 0 counts as "no lane", so a fresh copy gets no document warnings from
            // GetCheckWarningsAsync until a lane is chosen.
            payload.LaboratoryLaneId = 0;
            payload.EngineType = null;
            payload.DriveType = null;
            payload.TransmissionType = null;
        }

        protected override async Task CheckBeforeCommit(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            if (payload is not null)
            {
                // A missing lane throws at once, because the lane's laboratory address is needed
                // to find the environment-conditions document below.
                var labLane = await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(payload.LaboratoryLaneId);
                if (labLane is null)
                {
                    throw new Exception($"Не найдена линия #{payload.LaboratoryLaneId}");
                }

                var docConditionService = new DocConditionsCrudService();
                // Looks up the conditions document that applies to the checklist date at the
                // lane's laboratory address; without one the commit is refused.
                var docConditions = await docConditionService.GetAptAsync(payload.Dated, labLane.LaboratoryAddressId);
                if (docConditions is null)
                {
                    throw new Exception($"Не существует документа изменения данных окружения на {payload.Dated:dd.MM.yyyy} " + $"для адреса лаборатории {labLane.LaboratoryAddressName} #{labLane.LaboratoryAddressId}");
                }

                // Checks run in this order and each throws on its first problem, so the user sees
                // one kind of error at a time. Required fields come first, so the engine check
                // below already has an engine id and engine type.
                CheckRequiredFields(payload);
                await CheckCategoryGAsync(payload, transaction);
                await CheckEngineTypeMatchesAsync(payload, transaction);
                // Only a blocking frame verdict stops the commit here; a non-blocking one is shown
                // by CommitQuestionAsync as a warning instead.
                var frameVerdict = await FrameVariantCheck.EvaluateAsync(payload, transaction);
                if (frameVerdict is { Block: true })
                {
                    throw new ValidationException(FrameVariantCheck.Message(frameVerdict));
                }
                await CheckMeasurementsFilledAsync(payload, transaction);
                await CheckProtocolResultsFilledAsync(payload, transaction);

                var staffPlanService = new StaffPlanService();
                // Staff plan entries for the checklist's lane on its date feed the signer check;
                // all signer errors are joined by CRLF into one exception.
                var staffPlanNames = await staffPlanService.GetStaffPlanNamesAsync(payload.LaboratoryLaneId, payload.Dated);
                var errors = SignerAuthorityErrors(payload, staffPlanNames.Select(p => (p.StaffId, p.StaffType)));
                if (errors.Count > 0)
                {
                    throw new Exception(string.Join("\r\n", errors));
                }

                // Document checks run at Error severity inside the transaction; the same checks at
                // Warning severity feed the confirmation dialog.
                DocChecks.ThrowIfAny(await DocChecks.ForChecklistAsync(payload, docConditions, CheckDocSeverity.Error, transaction));
            }
            await base.CheckBeforeCommit(payload, transaction);
        }

        /// <summary>
        /// Руководитель, эксперт и стажёр чек-листа должны значиться в штатном расписании
        /// с соответствующей ролью на дату чек-листа.
        /// </summary>
        public static List<string> SignerAuthorityErrors(DocChecklistModel payload, IEnumerable<(int staffId, StaffPlanType staffType)> plan)
        {
            // A set of (staffId, type) pairs, so a person must hold the exact role: an expert with
            // id 7 whose only plan entry is (7, Bos) still fails the expert check.
            var granted = plan.ToHashSet();
            var errors = new List<string>();
            void Check(int? staffId, string name, StaffPlanType type, string role)
            {
                // An unassigned role (null id) is not checked; required-field checks are done by
                // CheckRequiredFields.
                if (staffId is not { } id || granted.Contains((id, type)))
                {
                    return;
                }

                // A blank name falls back to "#id", e.g. "#7". The role type is printed in its
                // enum name form via the "G" format.
                errors.Add($"{role} «{(string.IsNullOrWhiteSpace(name) ? $"#{id}" : name)}» не значится в штатном расписании " + $"как «{type:G}» на {payload.Dated:dd.MM.yyyy} по линии чек-листа");
            }

            Check(payload.BossId, payload.BossName, StaffPlanType.Bos, "Руководитель");
            Check(payload.ExpertId, payload.ExpertName, StaffPlanType.Ins, "Эксперт");
            Check(payload.TraineeId, payload.TraineeName, StaffPlanType.Trn, "Стажёр");
            return errors;
        }

        /// <summary>
        /// Вопрос перед проведением, если есть замечания по кузову, замерам вне норм или проверкам документов.
        /// Нет замечаний — null, проводим без лишнего диалога.
        /// </summary>
        public static async Task<string> CommitQuestionAsync(DocChecklistModel actual)
        {
            // Collects three independent warning sources; if all are empty, null tells the caller
            // to commit without asking.
            var norms = GetWarnings(actual);
            var checks = await GetCheckWarningsAsync(actual);
            var frameMessage = await FrameVariantCheck.EvaluateAsync(actual);
            // Blocking verdicts are left out here because CheckBeforeCommit throws them during the
            // commit itself.
            string frameWarning = frameMessage is { Block: false } ? FrameVariantCheck.Message(frameMessage) : null;
            if (norms.Count == 0 && checks.Count == 0 && frameWarning == null)
            {
                return null;
            }
            var body = new StringBuilder();
            if (frameWarning != null)
            {
                // Each section is a heading, a blank line, its lines, then a blank line, in the
                // fixed order frame, measurements, document checks; the question always comes
                // last.
                body.Append("Кузов:").Append(Environment.NewLine).Append(Environment.NewLine).Append(frameWarning).Append(Environment.NewLine).Append(Environment.NewLine);
            }
            if (norms.Count > 0)
            {
                body.Append("Замеры вне нормы:").Append(Environment.NewLine).Append(Environment.NewLine).Append(string.Join(Environment.NewLine, norms)).Append(Environment.NewLine).Append(Environment.NewLine);
            }
            if (checks.Count > 0)
            {
                body.Append("Проверки документов:").Append(Environment.NewLine).Append(Environment.NewLine).Append(string.Join(Environment.NewLine, checks)).Append(Environment.NewLine).Append(Environment.NewLine);
            }
            return body.Append("Провести чек-лист?").ToString();
        }

        /// <summary>Предупреждения по документам для диалога «Провести чек-лист?».</summary>
        public static async Task<List<string>> GetCheckWarningsAsync(DocChecklistModel payload)
        {
            // A null payload or a lane id of 0 or less gives no warnings, rather than an error.
            if (payload is null || payload.LaboratoryLaneId <= 0)
            {
                return new List<string>();
            }
            var labLane = await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(payload.LaboratoryLaneId);
            // If the lane is not found, null conditions are passed on, unlike CheckBeforeCommit,
            // which throws in that case. No transaction is used, so the checks see committed data
            // only.
            var docConditions = labLane is not null ? await new DocConditionsCrudService().GetAptAsync(payload.Dated, labLane.LaboratoryAddressId) : null;
            return await DocChecks.ForChecklistAsync(payload, docConditions, CheckDocSeverity.Warning);
        }

        /// <summary>
        /// Замеры вне норм — текст для диалога подтверждения проведения.
        /// </summary>
        public static List<string> GetWarnings(DocChecklistModel payload)
        {
            var warnings = new List<string>();
            if (payload is null)
            {
                return warnings;
            }
            // Reflection over every public property: only those marked with a norm are considered,
            // and a norm is skipped when its "not applicable" flag is set.
            foreach (var property in typeof(DocChecklistModel).GetProperties())
            {
                var measure = property.GetCustomAttribute<MeasureNormAttribute>();
                if (measure is null)
                {
                    continue;
                }
                if (IsNotApplicable(payload, property.Name))
                {
                    continue;
                }
                var raw = property.GetValue(payload);
                // A non-decimal or null value (an unfilled measurement) gives no warning; missing
                // values are reported by CheckMeasurementsFilledAsync at commit.
                if (raw is not decimal value)
                {
                    continue;
                }
                if (measure.IsWithin(value))
                {
                    continue;
                }
                // Example line: "<display name>: 120 — норма <norm text>", with the number
                // formatted by FormatNumber.
                warnings.Add($"{DisplayName(property)}: {FormatNumber(value)} — норма {measure.Describe()}");
            }
            return warnings;
        }

        public static bool IsNotApplicable(DocChecklistModel payload, string measureName)
        {
            // A missing flag property, or a flag that is false or null, counts as applicable; only
            // a boxed true returns true.
            var flag = typeof(DocChecklistModel).GetProperty(measureName + NotApplicableSuffix);
            if (flag is not null)
            {
                return flag.GetValue(payload) is true;
            }
            return false;
        }

        private static string DisplayName(PropertyInfo property)
        {
            var display = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
            // Falls back to the property name when there is no Display attribute or its Name is
            // blank.
            return string.IsNullOrWhiteSpace(display?.Name) ? property.Name : display.Name;
        }

        /// <summary>Целые замеры печатаем без дробной части (120, а не 120.00).</summary>
        private static string FormatNumber(decimal value)
        {
            // Whole values are cast to long and printed without decimals. Fractional ones use up
            // to two decimals with the Russian comma, so 12.345 prints as "12,35".
            return value == decimal.Truncate(value)
                ? ((long)value).ToString()
                : value.ToString("0.##", CultureInfo.GetCultureInfo("ru-RU"));
        }

        /// <summary>
        /// При отметке «Категория Г» категория ТС (из справочника по кузову ТС) должна допускать Г.
        /// </summary>
        private static async Task CheckCategoryGAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // Only checklists marked as category G are checked.
            if (!payload.OptG)
            {
                return;
            }
            // The category is reached through the frame. A missing or non-positive frame id, or a
            // frame without a positive category id, leaves the category null.
            var frame = payload.FrameId is > 0
                ? await UiExts.GetCrudService<VehicleFrameModel>().GetAsync(payload.FrameId.Value, transaction)
                : null;
            var category = frame?.CategoryId is > 0
                ? await UiExts.GetCrudService<VehicleCategoryModel>().GetAsync(frame.CategoryId, transaction)
                : null;
            // With no category found, a null code and CanBeG false are passed. The return value,
            // if any, is ignored.
            VehicleCategoryCode.ForDocuments(category?.Code, category?.CanBeG ?? false, checklistOptG: true);
        }

        /// <summary>Обязательные поля чек-листа перед проведением.</summary>
        public static void CheckRequiredFields(DocChecklistModel payload)
        {
            if (payload is null)
            {
                return;
            }
            // Fields are checked in this fixed order and only the first missing one is reported.
            // Ids use HasValue, or greater than 0 where 0 means unset: BrandId and ModelId must be
            // positive, and EngineId must be both present and positive.
            if (!payload.BossId.HasValue)
            {
                throw new Exception("Не указан руководитель");
            }
            if (!payload.ExpertId.HasValue)
            {
                throw new Exception("Не указан эксперт");
            }
            if (string.IsNullOrWhiteSpace(payload.Vin))
            {
                throw new Exception("Не указан VIN");
            }
            if (payload.BrandId <= 0)
            {
                throw new Exception("Не указана марка");
            }
            if (payload.ModelId <= 0)
            {
                throw new Exception("Не указана модель");
            }
            if (!payload.FrameId.HasValue)
            {
                throw new Exception("Не указан кузов");
            }
            if (!payload.EngineId.HasValue || payload.EngineId <= 0)
            {
                throw new Exception("Не указан двигатель");
            }
            if (payload.EngineType is null)
            {
                throw new Exception("Не указан тип двигателя");
            }
            if (payload.DriveType is null)
            {
                throw new Exception("Не указан тип привода");
            }
            if (payload.TransmissionType is null)
            {
                throw new Exception("Не указан тип КПП");
            }
            if (payload.ParkingBrake is null)
            {
                throw new Exception("Не указан стояночный тормоз");
            }
            if (string.IsNullOrWhiteSpace(payload.SeatsScheme))
            {
                throw new Exception("Не указана схема мест");
            }
        }

        /// <summary>Тип двигателя из справочника двигателей и тип, указанный в «Осмотре», не должны расходиться.</summary>
        private static async Task CheckEngineTypeMatchesAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // A null or non-positive engine id skips the check.
            if (payload.EngineId is not > 0)
            {
                return;
            }
            var engine = await UiExts.GetCrudService<VehicleEngineModel>().GetAsync(payload.EngineId.Value, transaction);
            // When the engine is not found, its type is null, FuelConflicts returns false, and the
            // method returns; so the message below is only built with a loaded engine and both
            // types set.
            if (!FuelConflicts(engine?.EngineType, payload.EngineType))
            {
                return;
            }
            throw new Exception($"Двигатель «{engine.Name}» числится в справочнике как «{engine.EngineType.GetDisplayName()}», " + $"а в «Осмотре» указан тип «{payload.EngineType.GetDisplayName()}». " + "Исправьте одно из двух: от типа двигателя зависит состав протокола.");
        }

        /// <summary>
        /// Все измеряемые показатели чек-листа должны быть заполнены до проведения;
        /// недостающие значения могут быть взяты из истории испытаний кузова.
        /// </summary>
        private static async Task CheckMeasurementsFilledAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // Active checklist parameters from source Js whose path starts with
            // "DocChecklistModel|", that have a show-value or fallback expression, and that are
            // valid on the checklist date; a null Expired counts as open-ended.
            var all = await transaction.Connection.QueryAsync<ParameterModel>($@"SELECT * FROM dbo.parameters
                    WHERE IsActive = 1 AND Source = {(int)SourceType.Js}
                      AND [Path] LIKE N'{nameof(DocChecklistModel)}|%'
                      AND (ISNULL(ShowValueWhenSet, N'') <> N'' OR ISNULL(ShowFallbackWhenSet, N'') <> N'')
                      AND @dated BETWEEN [Start] AND ISNULL(Expired, @dated)", new { payload.Dated }, transaction);
            var measurements = all.Where(ParametersExts.IsChecklistMeasurement).ToList();
            if (measurements.Count == 0)
            {
                return;
            }
            // Evaluates the parameter values with the checklist itself as the only named source.
            var values = await new Dictionary<string, object> { [nameof(DocChecklistModel)] = payload }.GetParametersValuesAsync(measurements);
            Dictionary<int, VehicleTestHistoryService.Substitution> historyValues = null;
            // Vehicle test history substitutes are loaded only for a positive frame id; otherwise
            // null is passed, and no history value can fill a gap.
            if (payload.FrameId is > 0)
            {
                historyValues = await new VehicleTestHistoryService().GetValuesForVehicleAsync(payload.FrameId.Value, payload.EngineId, VehicleTestHistoryService.OptionsPayload.Of(payload));
            }
            // Leaves only the measurements that would print empty, after their output conditions
            // and any history substitutes are applied.
            var empty = values.EmptyByOutputCondition(measurements, payload, historyValues);
            if (empty.Count == 0)
            {
                return;
            }
            throw new ValidationException("Не заполнены замеры, которых нет и в истории кузова (в протоколе была бы пустая ячейка):\r\n" + string.Join("\r\n", empty.Select(p => "- " + p.Name)) + "\r\nИзмерьте и введите их или отметьте «не применяется»; у ПТФ — снимите отметку оснащения, если фар нет.");
        }

        public static bool FuelConflicts(EngineType? engineType, EngineType? inspectionType)
        {
            static string Fuel(EngineType type) => type switch
            {
                EngineType.Diesel or EngineType.DieselTurbo => "дизель",
                EngineType.GasolineEight or EngineType.GasolineTurbo => "бензин",
                _ => null
            };
            // When either type is unknown there is no conflict.
            if (engineType is null || inspectionType is null)
            {
                return false;
            }
            var electric = engineType == EngineType.Electric;
            var hybrid = inspectionType == EngineType.Electric;
            // A conflict arises when exactly one side is Electric: an Electric engine with a
            // Diesel inspection type returns true.
            if (electric != hybrid)
            {
                return true;
            }
            if (electric)
            {
                return false;
            }
            // A Hydrogen inspection type only matches a Hydrogen engine. With a Hydrogen engine
            // and a Diesel inspection type, Fuel gives null for the engine and the result is
            // false.
            if (inspectionType == EngineType.Hydrogen)
            {
                return engineType != EngineType.Hydrogen;
            }
            var fromEngine = Fuel(engineType.Value);
            var fromInspection = Fuel(inspectionType.Value);
            // Only types that map to a fuel family are compared: Diesel against GasolineTurbo
            // gives "дизель" vs "бензин" and returns true, while DieselTurbo against Diesel
            // returns false.
            return fromEngine is not null && fromInspection is not null && fromEngine != fromInspection;
        }

        protected override async Task AfterCommit(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // The test history is written first, then loads are synced for this checklist id, all
            // inside the same transaction as the commit.
            await VehicleTestHistoryService.SaveFromChecklistAsync(payload, transaction);
            await ChecklistLoads.SyncAsync(payload.Id, null, transaction);
        }

        protected override async Task BeforeRollback(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // If a claim of this checklist has signed material, the rollback is refused before the
            // base rollback steps run.
            var signedClaim = await SignQueueService.SignedClaimAsync(null, payload.Id, transaction);
            if (signedClaim is not null)
            {
                throw new ValidationException($"У заявки «{signedClaim}» этого чек-листа есть подписанное дело или документ, подписанный ЭП отдельно (протокол испытаний, первичная запись), — откатить чек-лист нельзя");
            }
            await base.BeforeRollback(payload, transaction);
        }

        /// <summary>
        /// Откат снимает с кузова записи истории испытаний, внесённые этим чек-листом.
        /// </summary>
        protected override async Task AfterRollback(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // Removes the history rows this checklist added to its frame; together with
            // AfterCommit this keeps the history in step with commits.
            await VehicleTestHistoryService.RemoveChecklistTraceAsync(payload.Id, payload.FrameId, transaction);
        }

        /// <summary>
        /// При проведении проверяем, что в протоколах заявок, ссылающихся на этот чек-лист, заполнены результаты.
        /// </summary>
        private static async Task CheckProtocolResultsFilledAsync(DocChecklistModel payload, System.Data.IDbTransaction transaction)
        {
            // Runs only for a checklist with no HeaderId and with an open transaction connection;
            // otherwise the check is skipped without error.
            if (payload is not null && payload.HeaderId is null && transaction?.Connection is not null)
            {
                var claims = (await transaction.Connection.QueryAsync<ClaimForResultsCheck>("SELECT Id, No FROM doc_claims WHERE CheckListId = @id ORDER BY Id", new { id = payload.Id }, transaction)).ToList();
                if (claims.Count == 0)
                {
                    return;
                }
                var errors = new List<string>();
                foreach (var claim in claims)
                {
                    // Problems are collected from every referencing claim, so one exception lists
                    // all of them, not just the first claim.
                    errors.AddRange(await ProtocolResultsCheck.ClaimProblemLinesAsync(claim.Id, claim.No));
                }
                if (errors.Count == 0)
                {
                    return;
                }
                throw new ValidationException(ProtocolResultsCheck.FormatMessage(errors));
            }
        }

        /// <summary>
        /// Row shape for the claim query; Dapper fills Id and No by column name.
        /// </summary>
        private sealed class ClaimForResultsCheck
        {
            public int Id { get; set; }
            public int No { get; set; }
        }
    }
}
