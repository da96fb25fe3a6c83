using System.Text.RegularExpressions;
using JalriTo.Parameters;

namespace Velsabex.Services;

/// <summary>
/// Проверка таблицы показателей протокола на пустые результаты (пустые ячейки измеренных строк).
/// </summary>
public static class ProtocolResultsCheck
{
    /// <summary>
    /// Пустой результат строки таблицы показателей: строка с признаком InProtocol, у которой часть результатов не заполнена.
    /// </summary>
    public sealed class EmptyResult
    {
        /// <summary>
        /// The row is kept as-is so the message can name its norm document and characteristic.
        /// </summary>
        public required IndicatorsTableRow Row { get; init; }
        /// <summary>
        /// Never empty: Find only creates an entry when at least one slot survives the filter.
        /// </summary>
        public required IReadOnlyList<IndicatorsTableSlot> EmptySlots { get; init; }
    }

    /// <summary>
    /// Captures the tag inside GetParameterByTag("...") in formula text; an empty tag or one
    /// containing a quote does not match.
    /// </summary>
    private static readonly Regex TagReference = new(@"GetParameterByTag\(\s*""([^""]+)""\s*\)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>Сколько строк (заявок) показывать в сообщении, остальные сворачиваются в «и ещё …».</summary>
    public const int ListLimit = 15;

    public const string MessageHeader = "В протоколе останутся пустые результаты (пустые ячейки):";
    public const string MessageFooter = "Заполните эти замеры: введите число, выберите значение из списка или нажмите «Заполнить», если строки в чек-листе нет. Там, где показатель считается по формуле (CO, коэффициент избытка воздуха и подобные), отметка «не применяется» пустую ячейку не заменит.";
    public const string MessageFooterClaim = "Чек-лист уже проведён: откатите его, заполните эти замеры (числом, значением из списка или кнопкой «Заполнить» для отсутствующих строк) и проведите чек-лист и заявку заново.";

    /// <summary>
    /// Пустые результаты строк таблицы показателей, отмеченных к выводу в протокол.
    /// Если задан фильтр isEmptyMeasurement, учитываются только отобранные им ячейки.
    /// </summary>
    public static List<EmptyResult> Find(IndicatorsTableModel? table, Func<IndicatorsTableSlot, bool>? isEmptyMeasurement = null)
    {
        var result = new List<EmptyResult>();
        // A missing table or row list yields an empty list rather than an error.
        if (table?.Rows is null) return result;

        foreach (var row in table.Rows)
        {
            // Rows not marked for the protocol are ignored even when their cells are empty.
            if (!row.InProtocol) continue;

            var empty = FgisResearchValue.EmptySlots(row);
            // Without a filter every empty slot counts; with one, a row whose empty slots are all
            // filtered out is dropped.
            if (isEmptyMeasurement != null)
                empty = empty.Where(isEmptyMeasurement).ToList();
            if (empty.Count > 0)
                result.Add(new EmptyResult { Row = row, EmptySlots = empty });
        }

        return result;
    }

    /// <summary>Является ли ячейка измерением — у неё есть параметр результата с источником «Измеренные значения» или «Формула».</summary>
    public static bool IsMeasurementSlot(IndicatorsTableSlot slot, IReadOnlyList<ParameterModel>? allParameters)
    {
        // A slot without a tag can never be matched to a parameter, so it is not treated as a
        // measurement.
        if (string.IsNullOrWhiteSpace(slot?.Tag) || allParameters is null) return false;
        var parameter = allParameters.FirstOrDefault(p => string.Equals(p.Tag, slot.Tag, StringComparison.Ordinal));
        // Only Measured and Expression sources count; parameters of other sources, such as
        // Children, are excluded.
        return parameter is { Source: SourceType.Measured or SourceType.Expression };
    }

    /// <summary>
    /// Пояснение одной заявки: замеры, которые должны были попасть в протокол, но остались пустыми.
    /// </summary>
    public static List<string> DescribeClaim(int claimNo, IReadOnlyList<EmptyResult> empty,
        IReadOnlyList<ParameterModel>? allParameters, IReadOnlyList<ParameterValueModel>? resultParameters = null)
    {
        var result = new List<string> { $"Заявка №{claimNo}:" };
        foreach (var item in empty.Take(ListLimit))
            result.Add("- " + Describe(item, allParameters, resultParameters));

        // With 20 empty rows, 15 are listed and the tail reads "…и ещё 5"; at 15 or fewer nothing
        // is added.
        var hidden = empty.Count - ListLimit;
        if (hidden > 0)
            result.Add($"- …и ещё {hidden}");
        return result;
    }

    /// <summary>Сообщение о пустых результатах в протоколе с пояснением по каждой строке.</summary>
    public static string FormatMessage(IReadOnlyList<string> lines)
        => MessageHeader + "\r\n" + string.Join("\r\n", lines) + "\r\n" + MessageFooter;

    /// <summary>Сообщение для проводимой заявки: чек-лист уже проведён, заявка нуждается в откате.</summary>
    public static string FormatClaimMessage(IReadOnlyList<string> lines)
        => MessageHeader + "\r\n" + string.Join("\r\n", lines) + "\r\n" + MessageFooterClaim;

    /// <summary>
    /// Проверка заявки перед проведением: таблица показателей рассчитывается в режиме проверки и разбирается на пустые результаты.
    /// Возвращает пояснения по заявке; пустой список — пустых результатов нет или расчёт не удался.
    /// </summary>
    public static async Task<List<string>> ClaimProblemLinesAsync(int claimId, int claimNo)
    {
        ParametersValuesService service;
        ParametersResultModel result;
        try
        {
            // Validation mode computes the table for checking before the claim is posted.
            service = new ParametersValuesService(claimId) { ValidationOnly = true };
            result = await service.ExecuteAsync(true);
        }
        catch (Exception e)
        {
            // A failed calculation must not block posting, so it is logged and reported as "no
            // problems".
            Program.Log.Warn($"Проверка пустых результатов: заявка #{claimId} не рассчитана: {e.Message}");
            return [];
        }

        // Without a table there is nothing to inspect; the message count is logged to help trace
        // why it was not built.
        if (result.IndicatorsTable is null)
        {
            Program.Log.Warn($"Проверка пустых результатов: заявка #{claimId} — таблица показателей не собрана " +
                $"(сообщений расчёта: {result.Messages?.Count ?? 0})");
            return [];
        }

        // The filter drops empty cells whose parameter is not a measured or formula value.
        var empty = Find(result.IndicatorsTable, slot => IsMeasurementSlot(slot, service.AllParameters));
        if (empty.Count == 0) return [];

        // Результатные параметры чек-листа позволяют назвать незаполненные замеры, от которых зависит формула ячейки.
        var lines = DescribeClaim(claimNo, empty, service.AllParameters, result.Parameters);

        // At most three distinct non-blank error texts are appended so the message stays short.
        var errors = (result.Messages ?? [])
            .Where(m => m.MessageType == ParameterResultMessageType.Error)
            .Select(m => m.Message)
            .Where(m => !string.IsNullOrWhiteSpace(m))
            .Distinct(StringComparer.Ordinal)
            .Take(3)
            .ToList();
        lines.AddRange(errors.Select(m => "  ошибка расчёта: " + m));

        return lines;
    }

    /// <summary>
    /// Пояснение строки с пустыми ячейками: перечисляются незаполненные замеры всех пустых ячеек строки;
    /// если замеры определить не удалось — строка помечается как «пустой результат».
    /// </summary>
    public static string Describe(EmptyResult empty, IReadOnlyList<ParameterModel>? allParameters,
        IReadOnlyList<ParameterValueModel>? resultParameters = null)
    {
        // Several empty slots can point at the same measurement, so names are deduplicated across
        // the whole row.
        var measurements = empty.EmptySlots
            .SelectMany(s => MeasurementNames(s.Tag, allParameters, resultParameters))
            .Distinct(StringComparer.Ordinal)
            .ToList();
        var norm = (empty.Row.NormDoc ?? "").Trim();
        var characteristic = (empty.Row.Characteristic ?? "").Trim();
        // Without a norm document only the quoted characteristic is shown.
        var subject = string.IsNullOrWhiteSpace(norm) ? $"«{characteristic}»" : $"{norm} «{characteristic}»";

        // Falls back to a generic phrase when no measurement name could be resolved for any slot.
        if (measurements.Count == 0)
            return $"{subject}: пустой результат";

        return $"{subject}: не заполнен замер {string.Join(", ", measurements.Select(m => $"«{m}»"))}";
    }

    /// <summary>
    /// Замеры, пропажа которых породила пустой результат в ячейке. Без тега или списка параметров — пустой список;
    /// для неизвестного тега — сам тег; для параметра не по формуле — его имя. Для параметра по формуле берутся
    /// зависимости из GetParameterByTag в порядке появления и по очереди:
    /// 1) зависимости без результата в результатных параметрах чек-листа (нет значения, «не применяется» или пусто);
    /// 2) зависимости-измеренные значения;
    /// 3) дочерние зависимости;
    /// 4) иначе — имя самого параметра.
    /// </summary>
    public static List<string> MeasurementNames(string? tag, IReadOnlyList<ParameterModel>? allParameters,
        IReadOnlyList<ParameterValueModel>? resultParameters = null)
    {
        // Returns an empty list, not the tag, so Describe can fall back to "пустой результат".
        if (string.IsNullOrWhiteSpace(tag) || allParameters is null) return [];
        var parameter = allParameters.FirstOrDefault(p => string.Equals(p.Tag, tag, StringComparison.Ordinal));
        // An unknown tag is still reported by itself so the user sees something to look for.
        if (parameter is null) return [tag];

        if (parameter.Source != SourceType.Expression || string.IsNullOrWhiteSpace(parameter.Expression))
            return [parameter.Name];

        // Dependency tags are deduplicated in order of first appearance; tags with no matching
        // parameter are dropped.
        var dependencies = TagReference.Matches(parameter.Expression).Select(m => m.Groups[1].Value)
            .Distinct(StringComparer.Ordinal)
            .Select(t => allParameters.FirstOrDefault(p => string.Equals(p.Tag, t, StringComparison.Ordinal)))
            .Where(p => p is not null)
            .ToList();
        // A formula that references no known parameter is reported under its own name.
        if (dependencies.Count == 0) return [parameter.Name];

        if (resultParameters is not null)
        {
            // Only the first value per tag is kept, so duplicate tags in the results do not throw
            // in ToDictionary.
            var valuesByTag = resultParameters.Where(v => !string.IsNullOrWhiteSpace(v.Tag))
                .GroupBy(v => v.Tag!, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

            var hiddenIn = dependencies.Where(d => IsHiddenDependency(d, valuesByTag)).Select(d => d.Name).ToList();
            // Dependencies that really lost their value are the most precise answer and win over
            // the broader fallbacks below.
            if (hiddenIn.Count > 0) return hiddenIn;
        }

        var measuredIn = dependencies.Where(d => d.Source == SourceType.Measured)
            .Select(d => d.Name).Distinct(StringComparer.Ordinal).ToList();
        if (measuredIn.Count > 0) return measuredIn;

        var childIn = dependencies.Where(d => d.Source == SourceType.Children)
            .Select(d => d.Name).Distinct(StringComparer.Ordinal).ToList();
        if (childIn.Count > 0) return childIn;

        return [parameter.Name];
    }

    /// <summary>
    /// Зависимость косвенного параметра потеряла результат: её нет среди результатных параметров чек-листа,
    /// она отмечена «не применяется» или её значение пусто.
    /// </summary>
    private static bool IsHiddenDependency(ParameterModel dependency, IReadOnlyDictionary<string, ParameterValueModel> valuesByTag)
        => !valuesByTag.TryGetValue(dependency.Tag, out var result)
            || result.NotApplicable
            || string.IsNullOrWhiteSpace(Convert.ToString(result.Value));
}
