using JalriTo.Fgis.Mapping;
using JalriTo.Parameters;
using JalriTo;
using Velsabex.Utils;

namespace Velsabex.Services;

/// <summary>
/// Разбор показателей протокола по строкам справочника «Выгружаемые показатели испытаний» (FgisResearchMeasureValue).
/// </summary>
public static class FgisMeasuresCheck
{
    /// <summary> Сколько строк перечня показывать в сообщении целиком. Дальше пишется «и ещё N», чтобы окно не растягивалось. </summary>
    public const int ListLimit = 15;

    public sealed class Result
    {
        /// <summary> То, из-за чего отправлять нельзя: пустой результат, неподставленный тег, перепутанные записи. </summary>
        public List<string> Errors { get; } = new();

        /// <summary> Пригодные показатели, по порядку протокола. </summary>
        public List<(IndicatorsTableRow Row, FgisDraftMeasureValueModel Mapping)> Items { get; } = new();

        /// <summary>
        /// Строки, для которых записи нет совсем — их меру не во что положить.
        /// </summary>
        public List<IndicatorsTableRow> Unmapped { get; } = new();
    }

    /// <summary> Где действует соответствие. </summary>
    public sealed record Context(int AddressId, string AddressName, MeasureProtocolType ProtocolType, DateTime Dated, ClaimType ClaimType);

    /// <summary> Показатель из основного списка с его условиями — нужен только для сообщения, что мешает подобрать. </summary>
    public sealed class Candidate
    {
        public int Id { get; set; }
        public int IndicatorId { get; set; }
        public int LaboratoryAddressId { get; set; }
        public string AddressName { get; set; }
        public MeasureProtocolType ProtocolType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string ClaimTypes { get; set; }
    }

    public static Result Match(IReadOnlyList<IndicatorsTableRow> protocolRows, IReadOnlyList<FgisDraftMeasureValueModel> mappings, bool strict)
    {
        var result = new Result();
        // Mappings without an indicator are left out of the lookup here and handled after the
        // protocol rows, so they never match a row.
        var byIndicator = mappings.Where(m => m.IndicatorId.HasValue).ToLookup(m => m.IndicatorId!.Value);

        foreach (var row in protocolRows)
        {
            // A lookup returns an empty sequence for a missing key, so an indicator with no
            // mapping lands in Unmapped rather than throwing.
            var found = byIndicator[row.IndicatorId].ToList();
            if (found.Count == 0)
            {
                result.Unmapped.Add(row);
                continue;
            }
            // Two or more mappings for one indicator are an error, not a pick: none of them goes
            // to Items, so the row is neither sent nor counted as unmapped.
            if (found.Count > 1)
            {
                result.Errors.Add($"{Describe(row)}: несколько записей — {string.Join(", ", found.Select(m => $"#{m.Id}"))}; ушёл бы во ФГИС не один раз, оставьте одну");
                continue;
            }

            var mapping = found[0];
            // Both checks run even when the mapping itself is broken, so one message lists every
            // problem of the row at once.
            var problems = MappingProblems(mapping).Concat(ValueProblems(row, mapping)).ToList();
            if (problems.Count > 0)
                result.Errors.Add($"{Describe(row)}: {string.Join("; ", problems)}");
            else
                result.Items.Add((row, mapping));
        }

        // Записи без показателя протокола: сверить их с перечнем не с чем.
        foreach (var mapping in mappings.Where(m => !m.IndicatorId.HasValue))
        {
            // In strict mode a mapping with no protocol indicator cannot be checked against a row,
            // so it blocks sending instead of being added to Items.
            if (strict)
            {
                result.Errors.Add($"Запись #{mapping.Id} без показателя протокола (по тегам в «Значении»): " +
                                  "с протоколом её не сверить, и во ФГИС ушёл бы лишний показатель — укажите в ней «Показатель протокола», поставьте в «Протоколы» ПТЭ или удалите её");
                continue;
            }
            // Outside strict mode only the mapping fields are checked; there is no row, so the
            // Items entry carries a null row.
            var problems = MappingProblems(mapping);
            if (problems.Count > 0)
                result.Errors.Add($"Запись #{mapping.Id}: {string.Join("; ", problems)}");
            else
                result.Items.Add((null, mapping));
        }

        // В строгом режиме число показателей к отправке должно совпасть с числом показателей в протоколе.
        if (strict && result.Errors.Count == 0 && result.Unmapped.Count == 0 && result.Items.Count != protocolRows.Count)
            result.Errors.Add($"Во ФГИС ушло бы показателей: {result.Items.Count}, в протоколе — {protocolRows.Count}");

        // The count check runs only when nothing else failed, so it reports a real surplus or
        // shortfall. Example: 10 protocol rows, 10 matched rows plus 1 mapping with no indicator
        // gives 11 against 10.
        return result;
    }

    /// <summary> Почему поля записи, которые укажут при выгрузке, в ней пусты. Пустое поле вместо текста — не гадаем. </summary>
    public static List<string> MappingProblems(FgisDraftMeasureValueModel m)
    {
        var s = new List<string>();
        var id = $"запись #{m.Id}";

        // For each of measure, method and technique the "missing document" flag wins: then only
        // the free text is required and the reference is not checked. Otherwise a lost reference
        // is reported before an empty one.
        if (m.MissingMeasuredPropertyDocument)
        {
            if (string.IsNullOrWhiteSpace(m.MeasuredPropertyText)) s.Add(id + ": не указан «Отсутствующий показатель»");
        }
        else if (m.LostMeasure)
        {
            s.Add(id + ": «ФГИС Показатель» не найден в справочнике ФГИС (выпал при синхронизации) — выберите заново");
        }
        else if (!m.MeasuredPropertyId.HasValue) s.Add(id + ": не указан «ФГИС Показатель»");

        if (m.MissingDocument)
        {
            if (string.IsNullOrWhiteSpace(m.Method)) s.Add(id + ": не указана «Отсутствующая методика»");
        }
        else if (m.LostMethod)
        {
            s.Add(id + ": «ФГИС Методика» не найдена в справочнике ФГИС (выпала при синхронизации) — выберите заново");
        }
        else if (!m.IdMethodId.HasValue) s.Add(id + ": не указана «ФГИС Методика»");

        if (m.MissingMethodikDocument)
        {
            if (string.IsNullOrWhiteSpace(m.Methodik)) s.Add(id + ": не указан «Отсутствующий метод»");
        }
        else if (m.LostMethodik)
        {
            s.Add(id + ": «ФГИС Метод» не найден в справочнике ФГИС (выпал при синхронизации) — выберите заново");
        }
        else if (!m.IdMethodik.HasValue) s.Add(id + ": не указан «ФГИС Метод»");

        // Единицы измерения необязательны, но если запись на них указана, а ссылка выпала — это ошибка, не пропуск.
        if (!m.MissingMark && m.LostMark)
            s.Add(id + ": «ФГИС Единица измерения» не найдена в справочнике ФГИС (выпала при синхронизации) — выберите заново");

        // An empty list means every field that export will use is filled.
        return s;
    }

    /// <summary> Проверка результата показателя: пустые ячейки, неподставленный тег и нечисловой результат при единице измерения в записи. </summary>
    public static List<string> ValueProblems(IndicatorsTableRow row, FgisDraftMeasureValueModel mapping)
    {
        var s = new List<string>();
        // A null value means no slot has text, so the later checks would have nothing to examine
        // and are skipped.
        var value = FgisResearchValue.FromIndicatorRow(row);
        if (value == null) { s.Add("пустой результат"); return s; }

        // Slots marked not applicable still have text, so they do not show up as empty here.
        var empty = FgisResearchValue.EmptySlots(row);
        if (empty.Count > 0)
            s.Add("результат заполнен не целиком, пусто: " + string.Join(", ", empty.Select(x => $"«{SlotName(x)}»")));

        // Остались скобки `{{…}}` — тег не подставился.
        if (value.Contains("{{") || value.Contains("}}")) s.Add($"в результате остался неподставленный тег: «{Short(value)}»");

        var unit = UnitOf(mapping);
        // The unit check only runs when the mapping names a unit; a text result is normal for a
        // mapping without one.
        if (unit != null && !HasNumber(row)) s.Add($"у записи #{mapping.Id} единица измерения «{unit}», а результат не число: «{Short(value)}» — " +
                                                   "проверьте, к тому ли показателю поставлена запись");

        return s;
    }

    /// <summary> Сообщение про показатели без соответствия: и что именно, и почему подобранные записи не подошли. </summary>
    public static string UnmappedMessage(IReadOnlyList<IndicatorsTableRow> unmapped, int protocolCount, IReadOnlyList<Candidate> candidates, Context context)
    {
        var byIndicator = candidates.ToLookup(c => c.IndicatorId);
        var items = unmapped.Select(row =>
        {
            // Candidates come from the full list, not from the mappings already matched, so the
            // reasons explain why each one was filtered out.
            var found = byIndicator[row.IndicatorId].ToList();
            var why = found.Count == 0
                ? "записи нет"
                : string.Join("; ", found.Select(c => $"запись #{c.Id} — {WhyNotApplied(c, context)}"));
            return $"{Describe(row)}: {why}";
        }).ToList();

        return ListMessage(
            $"Не настроено соответствие с ФГИС у {unmapped.Count} из {protocolCount} показателей протокола " +
            $"(справочник «Выгружаемые показатели испытаний»: адрес «{context.AddressName}», {context.ProtocolType}, " +
            $"на {context.Dated:dd.MM.yyyy}, {ClaimTypeName((int)context.ClaimType)}):", items);
    }

    /// <summary> Почему запись, которую иначе взяли бы, не подходит здесь. </summary>
    public static string WhyNotApplied(Candidate c, Context context)
    {
        var reasons = new List<string>();
        if (c.LaboratoryAddressId != context.AddressId) reasons.Add($"для другого адреса «{c.AddressName}»");
        // A universal protocol type matches any protocol, so it is never given as a reason.
        if (c.ProtocolType != MeasureProtocolType.УниверсальИндикатор && c.ProtocolType != context.ProtocolType)
            reasons.Add($"только для {c.ProtocolType}");
        // Both bounds are inclusive: a date equal to StartDate or EndDate still counts as valid.
        if (context.Dated < c.StartDate)
            reasons.Add($"действует с {c.StartDate:dd.MM.yyyy}");
        else if (c.EndDate is { } end && context.Dated > end)
            reasons.Add($"действовала по {end:dd.MM.yyyy}");

        var types = ParseClaimTypes(c.ClaimTypes);
        // An empty or wholly non-numeric claim-type list means any claim type.
        if (types.Count > 0 && !types.Contains((int)context.ClaimType))
            reasons.Add("только для типов заявки: " + string.Join(", ", types.Select(ClaimTypeName)));

        // If no condition fails, the candidate was excluded for some other reason, so the message
        // says that.
        return reasons.Count > 0 ? string.Join(", ", reasons) : "подходит по условиям, но не выбрана";
    }

    /// <summary> Перекрывает ли одна запись по условиям другую. Два разных ответа на одно условие выйдут одновременно, какой взять — уже не решить. </summary>
    public static bool Overlaps(Candidate a, Candidate b)
    {
        // Each condition overlaps when either side is open (universal protocol, no end date, no
        // claim types). Only if all three overlap can both records apply at once.
        bool ProtocolOverlaps = a.ProtocolType == MeasureProtocolType.УниверсальИндикатор ||
                                b.ProtocolType == MeasureProtocolType.УниверсальИндикатор ||
                                a.ProtocolType == b.ProtocolType;
        // A null end date becomes DateTime.MaxValue, so open periods overlap every later start.
        bool PeriodOverlaps = a.StartDate <= (b.EndDate ?? DateTime.MaxValue) &&
                              b.StartDate <= (a.EndDate ?? DateTime.MaxValue);

        var typesA = ParseClaimTypes(a.ClaimTypes);
        var typesB = ParseClaimTypes(b.ClaimTypes);
        bool typesOverlap = typesA.Count == 0 || typesB.Count == 0 || typesA.Intersect(typesB).Any();

        return ProtocolOverlaps && PeriodOverlaps && typesOverlap;
    }

    /// <summary> Ограничивает перечень нескольких сообщений: одиночное сообщение раздувало окно ошибок на сотни строк, от которых толку ноль. </summary>
    public static string ListMessage(string title, IReadOnlyList<string> items)
    {
        var lines = new List<string> { title };
        lines.AddRange(items.Take(ListLimit).Select(i => "- " + i));
        // Example: 20 items with ListLimit 15 gives 15 lines and "…и ещё 5".
        if (items.Count > ListLimit) lines.Add($"…и ещё {items.Count - ListLimit}");
        return string.Join("\n", lines);
    }

    /// <summary> Как показатель назван в сообщении: документ, характеристика и номер показателя. </summary>
    public static string Describe(IndicatorsTableRow row)
    {
        var doc = (row.NormDoc ?? "").Trim();
        var slot = Short(row.Characteristic);
        return doc.Length > 0 ? $"{doc} — {slot} (#{row.IndicatorId})" : $"{slot} (#{row.IndicatorId})";
    }

    /// <summary> Единица измерения из самой записи словаря: поле-текст — как есть, ссылка на справочник — название оттуда же. </summary>
    private static string? UnitOf(FgisDraftMeasureValueModel m)
    {
        var unit = m.MissingMark ? m.MarkText : (m.MarkId.HasValue ? m.MarkName : null);
        return string.IsNullOrWhiteSpace(unit) ? null : unit.Trim();
    }

    /// <summary> Есть ли среди ячеек хоть одна с числом. Без числа сравнивать нечего: «testo 535» не концентрация. </summary>
    private static bool HasNumber(IndicatorsTableRow row)
    {
        var values = (row.Slots ?? new List<IndicatorsTableSlot>())
            .Where(s => !string.IsNullOrWhiteSpace(s.Value) && !IsNotApplicableSlot(s))
            .Select(s => s.Value.Trim()).ToList();
        // A row with no filled, applicable slot counts as numeric, so a result that is all "not
        // applicable" never triggers the unit error.
        return values.Count == 0 || values.Any(v => v.Any(char.IsDigit));
    }

    public static bool IsNotApplicableSlot(IndicatorsTableSlot slot) => FgisResearchValue.IsNotApplicable(slot);

    public static bool IsNotApplicable(IndicatorsTableRow row)
    {
        var filled = (row?.Slots ?? new List<IndicatorsTableSlot>()).Where(s => !string.IsNullOrWhiteSpace(s.Value)).ToList();
        // A row with no filled slots is not "not applicable", so an empty result is not mistaken
        // for an explicit dash.
        return filled.Count > 0 && filled.All(IsNotApplicableSlot);
    }

    /// <summary> Подпись ячейки для сообщения об ошибке, только читаемый кусок. </summary>
    private static string SlotName(IndicatorsTableSlot slot)
    {
        // Only the first line of the label is kept, and its trailing colon is removed. An empty
        // label falls back to "значение".
        var label = (slot.Label ?? "").Replace("\r\n", "\n").Split('\n')[0].Trim().TrimEnd(':').Trim();
        return label.Length > 0 ? label : "значение";
    }

    /// <summary> Типы заявки записаны через запятую, например «1,2»; нечисловое пропускается. </summary>
    private static List<int> ParseClaimTypes(string? text)
    {
        return (text ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s, out var v) ? (int?)v : null).Where(v => v.HasValue).Select(v => v!.Value).ToList();
    }

    private static string ClaimTypeName(int value)
        => Enum.IsDefined(typeof(ClaimType), value) ? ((ClaimType)value).GetDisplayName() : $"тип {value}";

    /// <summary> Обрезает по символам: края склеенного текста границ слов не знают. </summary>
    private static string Short(string? text, int max = 80)
    {
        var oneLine = (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Trim();
        // Example: 100 characters with max 80 gives the first 80, with trailing spaces trimmed,
        // plus "…".
        return oneLine.Length <= max ? oneLine : oneLine[..max].TrimEnd() + "…";
    }
}
