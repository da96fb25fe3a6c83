using JalriTo.Parameters;

namespace Velsabex.Services;

/// <summary>
/// Склейка ячеек показателя в текст результата исследования (ВРИ/ВРИИ, результат_исследования).
/// </summary>
public static class FgisResearchValue
{
    /// <summary>
    /// Результат по ячейкам показателя: заголовок и пара «подпись + значение» построчно.
    /// Если ячейка «не применяется», берётся только первая строка подписи с её значением.
    /// Если в подписи ячейки несколько строк и значений на одно меньше — значит, первая строка общая для всех (testo: «Испытательное оборудование»,
    /// в какой камере травили, и «вводная камера, типа 535»/«Max Speed, м/с» по каждой камере), и она идёт отдельной строкой без значения.
    /// Деление «меньше подписей на одно» — чтобы соседние ячейки с одинаковой шапкой («1-ый модуль» трёх каналов прибора) оставались парами.
    /// </summary>
    public static string? FromIndicatorRow(IndicatorsTableRow row)
    {
        // Returning null instead of an empty string lets callers tell "no result" from one that is
        // filled in.
        if (row == null || !HasValue(row)) return null;
        var lines = new List<string>();
        if (!string.IsNullOrWhiteSpace(row.SlotsHeader)) lines.Add(row.SlotsHeader.Trim());
        foreach (var slot in row.Slots ?? new List<IndicatorsTableSlot>())
        {
            var value = (slot.Value ?? "").Trim();
            var labelText = (slot.Label ?? "").Trim();
            if (labelText.Length == 0)
            {
                // A slot with no label contributes its value alone, and nothing at all when it is
                // empty too.
                if (value.Length > 0) lines.Add(value);
                continue;
            }
            var labels = SplitLines(labelText).Select(l => l.Trim()).ToList();
            var values = SplitLines(value);
            // A not-applicable slot keeps the whole value (for example "-") next to the first
            // label line only. The rest of the label would have no values to pair with.
            if (labels.Count > 1 && IsNotApplicable(slot))
            {
                lines.Add(Pair(labels[0], value));
            }
            else if (labels.Count > 1 && values.Count == labels.Count - 1)
            {
                // Example: labels "A\nB\nC" with values "1\n2" give "A", "B 1", "C 2".
                lines.Add(labels[0]);
                for (var i = 0; i < values.Count; i++) lines.Add(Pair(labels[i + 1], values[i]));
            }
            else if (labels.Count > 1 && values.Count == labels.Count)
            {
                for (var i = 0; i < values.Count; i++) lines.Add(Pair(labels[i], values[i]));
            }
            else
                lines.Add(Pair(string.Join(" ", labels), value));
        }
        return string.Join("\n", lines);
    }

    /// <summary> Ячейка сказала явно «не проводился»/«не применяется» — пустой она не считается и собирать её в алярм не надо. </summary>
    public static bool IsNotApplicable(IndicatorsTableSlot slot)
    {
        var value = (slot?.Value ?? "").Trim();
        // Only an exact "-" or "Не применяется" (any case) counts, after trimming; text that
        // merely contains them does not.
        return slot?.NotApplicable == true ||
               value == "-" ||
               string.Equals(value, "Не применяется", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary> В показателе есть хоть одна ячейка с текстом. </summary>
    public static bool HasValue(IndicatorsTableRow row) =>
        (row?.Slots?.Any(s => !string.IsNullOrWhiteSpace(s.Value)) == true);

    /// <summary> Ячейки без значения. </summary>
    public static List<IndicatorsTableSlot> EmptySlots(IndicatorsTableRow row) =>
        row?.Slots?.Where(s => string.IsNullOrWhiteSpace(s.Value)).ToList() ?? new List<IndicatorsTableSlot>();

    private static List<string> SplitLines(string text) => text.Replace("\r\n", "\n").Split('\n').ToList();

    /// <summary>
    /// An empty value leaves just the label, with no trailing space.
    /// </summary>
    private static string Pair(string label, string value) => value.Trim().Length == 0 ? label : label + " " + value.Trim();
}
