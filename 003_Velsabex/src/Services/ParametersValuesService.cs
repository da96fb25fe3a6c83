using System.Data.SqlClient;
using Dapper;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Gosts;
using JalriTo.Laboratory;
using JalriTo.Parameters;

namespace Velsabex.Services;

/// <summary>
/// Builds the parameter values of one claim for its documents: values from the claim, its checklist,
/// the environment document, the vehicle and broker references and the formulas, the gauges table,
/// the indicators table of the laboratory's accreditation scope and, on request, the signature marks.
/// The claim's saved results («Результаты») stand for their parameters when useDocClaim is set.
/// </summary>
public class ParametersValuesService(int claimId) :
    AParametersValuesService<DocClaimModel>(claimId), IParametersValuesService
{
    /// <summary>
    /// Name the gauge values carry as master, by which the FGIS upload finds the gauges of a protocol.
    /// </summary>
    public const string GaugesMasterName = "Оборудование";

    private readonly List<ParameterResultMessageModel> _messages = [];

    /// <summary>
    /// Parameters that fill the cells of the indicators table: the results of the tests.
    /// </summary>
    private readonly HashSet<int> _resultParameterIds = [];

    /// <summary>
    /// Signature marks of the signers are added to the result (sign preview and signing queue).
    /// </summary>
    public bool UseSignatureMarks { get; set; }

    /// <summary>
    /// Only the values and tables are needed (checks before posting): no images and no marks.
    /// </summary>
    public bool ValidationOnly { get; set; }

    /// <summary>
    /// The claim's checklist, read by ExecuteAsync.
    /// </summary>
    public DocChecklistModel? Checklist { get; private set; }

    /// <summary>
    /// Parameters of the protocols active on the claim date, read by ExecuteAsync.
    /// </summary>
    public List<ParameterModel> AllParameters { get; private set; } = [];

    /// <summary>
    /// A formula without jitter gives the same value from the same data, so it is computed each time
    /// rather than kept in the claim.
    /// </summary>
    public bool IsDeterministicCalc(int parameterId) =>
        AllParameters.FirstOrDefault(p => p.Id == parameterId) is { Source: SourceType.RoslynCode } parameter
        && !(parameter.Delta > 0 && parameter.Step > 0);

    /// <summary>
    /// A value kept in the claim's results by «Заполнить»: a test result (a cell of the indicators
    /// table) that is not an image.
    /// </summary>
    public bool IsFrozen(ParameterValueModel value) =>
        _resultParameterIds.Contains(value.ParameterId)
        && value.SourceType is not (SourceType.ImageAll or SourceType.ImageProtocol)
        && (value.Value != null || value.NotApplicable);

    /// <summary>
    /// Never throws: a failure is logged and returned as an error message with whatever was built
    /// before it.
    /// </summary>
    public async Task<ParametersResultModel> ExecuteAsync(bool useDocClaim = true)
    {
        var result = new ParametersResultModel { Messages = [], Parameters = [] };
        _messages.Clear();
        _resultParameterIds.Clear();
        try
        {
            await SetRecordAsync();
            if (Record.CheckListId is not { } checklistId)
                throw new Exception($"Не указан чек-лист в {Record.Name}");
            Checklist = await UiExts.GetCrudService<DocChecklistModel>().GetAsync(checklistId)
                        ?? throw new Exception($"Не найден чек-лист #{checklistId} в {Record.Name}");
            var lane = await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(Checklist.LaboratoryLaneId)
                       ?? throw new Exception($"Не найдена линия #{Checklist.LaboratoryLaneId}");
            var conditions = await new DocConditionsCrudService().GetAptAsync(Checklist.Dated, lane.LaboratoryAddressId);
            if (conditions == null)
                Warn($"Нет проведённого документа изменения данных окружения на {Checklist.Dated:dd.MM.yyyy} для адреса «{lane.LaboratoryAddressName}»");
            if (DocumentVehicle.VinMismatchWarning(Record, Checklist) is { } vinWarning)
                Warn(vinWarning);
            var vehicle = await DocumentVehicle.LoadAsync(Record, Checklist);

            AllParameters = await ParametersExts.GetParametersAsync(Record.Dated, UsageType.Протоколы) ?? [];

            // Saved results stand for their parameters, so those are not computed again; formulas
            // without jitter are always computed from the data.
            var saved = useDocClaim
                ? (await UiExts.GetEntityService<DocClaimParameterModel>().GetListAsync(" x.MasterId = @Id ", Record))
                    .Where(w => AllParameters.Any(p => p.Id == w.ParameterId) && !IsDeterministicCalc(w.ParameterId)).ToList()
                : [];
            var savedIds = saved.Select(s => s.ParameterId).ToHashSet();
            var computed = AllParameters.Where(p => !savedIds.Contains(p.Id)).ToList();

            result.Parameters = computed.Where(w => w.Source == SourceType.CondValue)
                .Select(s => ValueOf(s, s.DefaultValue, 0, null)).ToList();

            var documentValues = saved.Cast<BaseEntityParameterModel>().ToList();
            documentValues.AddRange(await EntityValuesAsync<DocChecklistParameterModel>(Checklist.Id));
            documentValues.AddRange(await EntityValuesAsync<DocChecklistConditionModel>(Checklist.Id));
            documentValues.AddRange(await EntityValuesAsync<DocConditionParameterModel>(conditions?.Id));
            documentValues.AddRange(await EntityValuesAsync<VehicleBrandParameterModel>(vehicle.BrandId));
            documentValues.AddRange(await EntityValuesAsync<VehicleModelParameterModel>(vehicle.ModelId));
            documentValues.AddRange(await EntityValuesAsync<VehicleFrameParameterModel>(vehicle.FrameId));
            documentValues.AddRange(await EntityValuesAsync<VehicleEngineParameterModel>(vehicle.EngineId));
            documentValues.AddRange(await EntityValuesAsync<VehicleCategoryParameterModel>(vehicle.CategoryId));
            documentValues.AddRange(await EntityValuesAsync<VehicleCategoryConditionModel>(vehicle.CategoryId));
            documentValues.AddRange(await EntityValuesAsync<BrokerParameterModel>(Record.BrokerId));
            var docValues = documentValues
                .Where(v => savedIds.Contains(v.ParameterId) ? v is DocClaimParameterModel : computed.Any(p => p.Id == v.ParameterId))
                .Select(v => ValueOf(AllParameters.First(p => p.Id == v.ParameterId), v.Value, v.MasterId, v.MasterName,
                    v is INotApplicableRow { NotApplicable: true }))
                .ToList();

            var pathDictionary = new Dictionary<string, object?>
            {
                { nameof(DocClaimModel), Record },
                { nameof(DocChecklistModel), Checklist },
            };
            // Без документа окружения путь к нему — ошибка с его именем, а не пустое значение.
            if (conditions != null)
                pathDictionary.Add(nameof(DocConditionModel), conditions);
            // параметры (значения) по путям к данным + посчитанные в документах и справочниках
            result.Parameters.AddRange(await ParametersExts.GetParametersValuesAsync(pathDictionary, computed, docValues));

            ParametersExts.SetParametersTags(result.Parameters, AllParameters);
            ParametersExts.ProceedDuplicates(result.Parameters, _messages);
            await ParametersExts.ExecuteRoslynCodeAsync(result.Parameters, computed, _messages,
                new ParametersExts.ExecuteRoslynCodePayload { DocClaim = Record, DocChecklist = Checklist, DocCondition = conditions });
            ParametersExts.ProceedDuplicates(result.Parameters, _messages);
            // Случайный допуск — только у считаемых заново значений: сохранённые в заявке не меняются.
            ParametersExts.ApplyNumericJitter(result.Parameters.Where(p => !savedIds.Contains(p.ParameterId)).ToList(), AllParameters);

            var history = (Checklist.FrameId ?? 0) > 0
                ? await new VehicleTestHistoryService().GetValuesForVehicleAsync(Checklist.FrameId!.Value, Checklist.EngineId,
                    VehicleTestHistoryService.OptionsPayload.Of(Checklist), true)
                : null;
            // Saved results were stored already formatted, so only computed values are formatted.
            ParametersExts.SetParametersOutput(result.Parameters, computed, pathDictionary, _messages, history);
            if (useDocClaim && !ValidationOnly)
                await ParametersExts.SetImagesAsync(result.Parameters, _messages);

            // Values of the program's own (gauges, norm document lists) join after the tag checks.
            var own = new List<ParameterValueModel>();
            result.GaugesTable = await GaugesTableAsync(own);
            result.IndicatorsTable = await IndicatorsTableAsync(result.Parameters, own);

            result.EmptyParameters = AllParameters.Where(w => result.Parameters.All(a => a.ParameterId != w.Id)).ToList();
            // Дедупликация абсолютных параметров (например, SUBST_AGN_WORK и SUBST_AGN_WORK_G))
            ParametersExts.ProceedDuplicatesAbs(result.Parameters, _messages);
            var nextId = result.Parameters.Count == 0 ? 1 : result.Parameters.Max(v => v.Id) + 1;
            foreach (var value in own)
                value.Id = nextId++;
            result.Parameters.AddRange(own);

            if (UseSignatureMarks && !ValidationOnly)
                result.SignatureMarks = await SignatureMarks.BuildAsync(result.Parameters, Record, Checklist);
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            result.Messages.Add(new ParameterResultMessageModel { Message = e.Message, MessageType = ParameterResultMessageType.Ошибка });
        }

        // The collected messages follow any error message, so on failure the error comes first.
        result.Messages.AddRange(_messages.ToList());
        return result;
    }

    private void Warn(string message) =>
        _messages.Add(new ParameterResultMessageModel { MessageType = ParameterResultMessageType.Предупреждение, Message = message });

    private static ParameterValueModel ValueOf(ParameterModel parameter, object? value, int masterId, string? masterName, bool notApplicable = false) => new()
    {
        MasterId = masterId,
        MasterName = masterName,
        ParameterId = parameter.Id,
        ParameterName = parameter.Name,
        ParameterType = parameter.Type,
        ParameterFraction = parameter.Fraction,
        ParameterComboValues = parameter.ComboValues,
        Value = value,
        NotApplicable = notApplicable,
        Sort = parameter.Sort,
        SourceType = parameter.Source,
        Tag = parameter.Tag,
        OutputFormat = parameter.OutputFormat,
        RangeFrom = parameter.RangeFrom,
        RangeTo = parameter.RangeTo,
        ParameterPath = parameter.Path,
    };

    /// <summary>
    /// Parameter rows of one document or reference record; none when the record is not given.
    /// </summary>
    private static async Task<List<BaseEntityParameterModel>> EntityValuesAsync<T>(int? masterId) where T : BaseEntityParameterModel
    {
        if (masterId is not > 0)
            return [];
        return (await UiExts.GetEntityService<T>().GetListAsync(" x.MasterId = @masterId ", new { masterId }))
            .Cast<BaseEntityParameterModel>().ToList();
    }

    /// <summary>
    /// The gauges of the checklist's lane that apply to the vehicle on the claim date, grouped by
    /// category. Each gauge also becomes a value (its check, printed where the gauge's tag stands),
    /// by which the FGIS upload finds the gauges of the protocol.
    /// </summary>
    private async Task<GaugesTableModel> GaugesTableAsync(List<ParameterValueModel> own)
    {
        var dated = Checklist!.Dated.Date;
        var gauges = (await UiExts.GetCrudService<GaugeModel>().GetListAsync(
                " x.IsActive = 1 AND EXISTS (SELECT NULL FROM gauges_lanes gl WHERE gl.GaugeId = x.Id AND gl.LaboratoryLaneId = @LaboratoryLaneId) ",
                Checklist))
            .OrderBy(g => g.GaugeCategory).ThenBy(g => g.Sort).ThenBy(g => g.Name).ToList();
        var ids = gauges.Select(g => g.Id).ToList();
        if (ids.Count == 0)
        {
            Warn($"На линии «{Checklist.LaboratoryLaneName}» нет действующего оборудования");
            return new GaugesTableModel();
        }

        var applicable = await UiExts.GetCrudService<GaugeApplicableModel>().GetListAsync(" x.GaugeId IN @ids ", new { ids });
        var checks = await UiExts.GetCrudService<GaugesCheckModel>().GetListAsync(
            " x.GaugeId IN @ids AND @dated BETWEEN x.Start AND x.Expired ", new { ids, dated });
        // Грузы попадают в протокол, только если их взвешивали по этому чек-листу.
        var loads = (await UiExts.GetCrudService<DocChecklistLoadModel>().GetListAsync(" x.ChecklistId = @Id ", Checklist))
            .Select(l => l.GaugeId).ToHashSet();

        var table = new GaugesTableModel();
        foreach (var gauge in gauges)
        {
            var rules = applicable.Where(a => a.GaugeId == gauge.Id).ToList();
            if (rules.Count > 0 && !rules.Any(a => dated >= a.DateBegin && dated <= (a.DateEnd ?? DateTime.MaxValue)
                                                   && EngineTypesFilter.Matches(a.EngineTypes, Checklist.EngineType)))
                continue;
            if (gauge.IsLoad && !loads.Contains(gauge.Id))
                continue;

            var check = checks.Where(c => c.GaugeId == gauge.Id).OrderByDescending(c => c.Start).FirstOrDefault();
            if (gauge.HasChecks && check == null)
                Warn($"У оборудования «{gauge.Name}» нет действующей поверки на {dated:dd.MM.yyyy}");

            var category = (int)gauge.GaugeCategory;
            var group = table.Groups.FirstOrDefault(g => g.Category == category);
            if (group == null)
                table.Groups.Add(group = new GaugesTableGroup { Category = category, Title = gauge.GaugeCategory.GetDisplayName() });
            group.Rows.Add(new GaugesTableRow
            {
                Name = gauge.GaugeName ?? gauge.Name,
                Range = gauge.MeasurementRange,
                Accuracy = gauge.AccuracyClass ?? "",
                CheckInfo = ParametersExts.GaugeCheckToString(check),
                Purpose = gauge.Purpose,
                FactoryInvNo = string.Join(" / ", new[] { gauge.FactoryNo, gauge.InvNo }.Where(s => !string.IsNullOrWhiteSpace(s))),
            });

            own.Add(new ParameterValueModel
            {
                MasterId = gauge.Id,
                MasterName = GaugesMasterName,
                ParameterName = gauge.Name,
                ParameterType = ParameterType.Varchar,
                Value = ParametersExts.GaugeCheckToString(check),
                Sort = gauge.Sort,
                SourceType = SourceType.SourceParam,
                Tag = string.IsNullOrWhiteSpace(gauge.Tag) ? null : gauge.Tag.Trim(),
            });
        }

        return table;
    }

    private sealed class IndicatorRow
    {
        public int Id { get; set; }
        public int GostClauseId { get; set; }
        public string GostCode { get; set; } = "";
        public string ClauseCode { get; set; } = "";
        public string Characteristic { get; set; } = "";
        public string? Unit { get; set; }
        public string? Requirement { get; set; }
        public int? ConclusionId { get; set; }
        public string? Conclusion { get; set; }
        public bool ConclusionGroupBreak { get; set; }
        public string? SlotsHeader { get; set; }
        public IndicatorDocuments Documents { get; set; }
    }

    private sealed class SlotRow
    {
        public int TestIndicatorId { get; set; }
        public string? Label { get; set; }
        public int ParameterId { get; set; }
    }

    /// <summary>
    /// One row per indicator of the laboratory's accreditation scope on the claim date that applies
    /// to the vehicle's engine type; a cell per indicator value, filled with the value of its
    /// parameter. The clauses of the rows also give the norm document lists (protocol and primary
    /// record) under their reserved tags.
    /// </summary>
    private async Task<IndicatorsTableModel> IndicatorsTableAsync(List<ParameterValueModel> values, List<ParameterValueModel> own)
    {
        var dated = Record.Dated.Date;
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        var indicators = (await db.QueryAsync<IndicatorRow>("""
            SELECT i.Id, i.GostClauseId, g.Code AS GostCode, c.Code AS ClauseCode, i.Characteristic, i.Unit, i.Requirement,
                   i.ConclusionId, t.[Text] AS Conclusion, i.ConclusionGroupBreak, i.SlotsHeader, i.Documents
            FROM laboratory_scope s
            JOIN gosts_indicators i ON i.Id = s.IndicatorId
            JOIN gost_clauses c ON c.Id = i.GostClauseId
            JOIN gosts g ON g.Id = c.GostId
            LEFT JOIN test_conclusions t ON t.Id = i.ConclusionId
            WHERE s.LaboratoryId = @LaboratoryId AND @dated BETWEEN s.DateBegin AND ISNULL(s.DateEnd, '99991231')
              AND i.IsActive = 1 AND @dated BETWEEN i.[Start] AND ISNULL(i.Expired, '99991231')
              AND g.IsActive = 1 AND @dated BETWEEN g.[Start] AND ISNULL(g.Expired, '99991231')
            ORDER BY g.Sort, g.Id, c.Sort, c.Id, i.Sort, i.Id
            """, new { Record.LaboratoryId, dated })).ToList();
        var ids = indicators.Select(i => i.Id).Distinct().ToList();
        var rules = ids.Count == 0 ? [] : (await db.QueryAsync<(int IndicatorId, string? EngineTypes)>("""
            SELECT a.IndicatorId, a.EngineTypes FROM gosts_indicators_applicable a
            WHERE a.IndicatorId IN @ids AND @dated BETWEEN a.DateBegin AND ISNULL(a.DateEnd, '99991231')
            """, new { ids, dated })).ToList();
        var slots = ids.Count == 0 ? [] : (await db.QueryAsync<SlotRow>("""
            SELECT v.TestIndicatorId, v.Label, v.ParameterId FROM gosts_indicator_values v
            WHERE v.TestIndicatorId IN @ids ORDER BY v.Sort, v.Id
            """, new { ids })).ToList();

        var table = new IndicatorsTableModel();
        var clauses = new List<(IndicatorDocuments Documents, string Gost, string Clause)>();
        foreach (var indicator in indicators.Where(i => EngineTypesFilter.IsApplicable(
                     rules.Where(r => r.IndicatorId == i.Id).Select(r => r.EngineTypes), Checklist!.EngineType)))
        {
            var row = new IndicatorsTableRow
            {
                IndicatorId = indicator.Id,
                ClauseId = indicator.GostClauseId,
                NormDoc = $"{indicator.ClauseCode} {indicator.GostCode}".Trim(),
                Characteristic = string.IsNullOrWhiteSpace(indicator.Unit) ? indicator.Characteristic : $"{indicator.Characteristic}, {indicator.Unit}",
                Conclusion = indicator.Conclusion,
                ConclusionExtra = string.IsNullOrWhiteSpace(indicator.Requirement) ? null : $"Требование: {indicator.Requirement}",
                ConclusionId = indicator.ConclusionId,
                ConclusionGroupBreak = indicator.ConclusionGroupBreak,
                SlotsHeader = indicator.SlotsHeader,
                Documents = indicator.Documents,
            };
            foreach (var slot in slots.Where(s => s.TestIndicatorId == indicator.Id))
            {
                var parameter = AllParameters.FirstOrDefault(p => p.Id == slot.ParameterId);
                var value = values.FirstOrDefault(v => v.ParameterId == slot.ParameterId);
                _resultParameterIds.Add(slot.ParameterId);
                row.Slots.Add(new IndicatorsTableSlot
                {
                    Label = slot.Label ?? "",
                    Value = Convert.ToString(value?.Value),
                    NotApplicable = value?.NotApplicable ?? false,
                    Tag = parameter?.Tag,
                });
            }

            table.Rows.Add(row);
            clauses.Add((indicator.Documents, indicator.GostCode, indicator.ClauseCode));
        }

        // перечень пунктов НД: протокол испытаний и первичная запись
        foreach (var (tag, primary) in new[] { (NormDocClauses.Tag, false), (NormDocClauses.TagPrimary, true) })
        {
            var text = NormDocClauses.Build(clauses
                .Where(c => primary ? c.Documents != IndicatorDocuments.ПротоколИспытаний : c.Documents != IndicatorDocuments.ПротоколПервичныхЗаписей)
                .Select(c => (c.Gost, c.Clause)));
            own.Add(new ParameterValueModel
            {
                ParameterName = tag, ParameterType = ParameterType.Varchar, Value = text, Tag = tag,
                SourceType = SourceType.RoslynCode,
            });
        }

        return table;
    }
}
