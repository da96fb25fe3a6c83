using System;
using System.Globalization;
using System.Linq;

namespace JalriTo.Mobile;

/// <summary>
/// Контроль числа мест: разбор схемы мест, сумма параметров и сравнение
/// суммы схемы со счётом мест.
/// </summary>
public static class SeatsRows
{
    /// <summary>Число параметров в схеме мест.</summary>
    private const int Rows = 5;

    /// <summary>Предельная длина разбираемой схемы.</summary>
    private const int MaxLength = 50;

    /// <summary>
    /// Разбор схемы мест: параметры, разделённые символом '/', — до пяти целых
    /// без знака каждый (например "2/2/0/0/0"). Недопустимая схема — null.
    /// </summary>
    public static int?[]? Parse(string? scheme)
    {
        if (string.IsNullOrWhiteSpace(scheme)) return null;
        // The length cap is checked before splitting so that long free text is rejected cheaply; a
        // scheme of up to 50 characters can still fail the later checks.
        if (scheme.Length > MaxLength) return null;   // например сырой текст

        // int.TryParse allows spaces around each number, so " 2 / 2 " parses the same as "2/2". An
        // empty part, as in "2//0" or a trailing "2/", fails TryParse, and the whole scheme
        // becomes null.
        var parts = scheme.Split('/');
        // A scheme with more than five parts is rejected outright, not cut short. "1/1/1/1/1/1"
        // gives null.
        if (parts.Length > Rows) return null;

        // Positions with no part stay null rather than 0, so "2/3" gives [2, 3, null, null, null].
        // Callers can tell a missing parameter from a zero.
        var counts = new int?[Rows];
        for (var i = 0; i < parts.Length; i++)
        {
            // A single bad or negative part makes the whole scheme invalid; there is no partial
            // result.
            if (!int.TryParse(parts[i], out var value) || value < 0) return null;
            counts[i] = value;
        }
        return counts;
    }

    /// <summary>Сумма параметров, null — схему мест разобрать не удалось.</summary>
    public static long? Total(string? scheme)
    {
        var counts = Parse(scheme);
        // The sum is taken in long, so five parts each at int.MaxValue cannot overflow. Null
        // positions count as 0, so "2/3" totals 5.
        return counts is null ? null : counts.Sum(v => (long)(v ?? 0));
    }

    /// <summary>Сумма параметров счёта мест; null — параметров нет или есть отрицательный.</summary>
    public static long? Counted(SeatsDto? counted)
    {
        // A negative parameter voids the whole count instead of being skipped, matching Parse,
        // which rejects negative parts.
        if (counted is null || HasNegative(counted)) return null;
        var fields = Fields(counted);
        // A count with no parameters at all is null, not 0, so an empty SeatsDto cannot match a
        // scheme such as "0". For Param1 = 2 and Param4 = 3 the result is 5.
        return fields.All(v => v is null) ? null : fields.Sum(v => (long)(v ?? 0));
    }

    /// <summary>Есть ли отрицательный параметр.</summary>
    public static bool HasNegative(SeatsDto? counted) =>
        counted is not null && Fields(counted).Any(v => v is < 0);

    private static int?[] Fields(SeatsDto counted) =>
        [counted.Param1, counted.Param2, counted.Param3, counted.Param4, counted.Param5];

    /// <summary>
    /// Сравнение суммы схемы со счётом мест: true — совпало, false — нет,
    /// null — сравнение не провести.
    /// </summary>
    public static bool? Matches(string? scheme, SeatsDto? counted)
    {
        // Only the sums are compared, not the positions. "2/3" and Param1 = 5 both total 5 and
        // therefore match.
        if (Total(scheme) is not { } total) return null;
        var numbers = Counted(counted);
        // The result is null rather than false whenever either side is unusable. Callers must
        // treat null as "not checked", not as a mismatch.
        return numbers is null ? null : total == numbers;
    }

    /// <summary>
    /// Выбор схемы мест для хранения: значение из справочника остаётся как
    /// прислано; иначе схема строится из параметров, а без них — присланная.
    /// </summary>
    public static string? ChooseScheme(bool fromDictionary, string? sent, SeatsDto? counted)
    {
        // A dictionary value is kept even when parameters are present. The parameters are then
        // neither used nor checked against it here.
        if (fromDictionary) return sent;
        // Parameters win over the sent text whenever they yield a scheme. The sent text is kept
        // only when Scheme returns null.
        return Scheme(counted) ?? sent;
    }

    /// <summary>
    /// Схема мест из параметров через '/'; null — параметров нет
    /// или есть отрицательный.
    /// </summary>
    public static string? Scheme(SeatsDto? counted)
    {
        // Null here makes ChooseScheme fall back to the sent text, both when there are no
        // parameters and when one of them is negative.
        if (counted is null || HasNegative(counted)) return null;
        // Null parameters are dropped, not written as 0, so later values shift left. Param1 = 2
        // and Param3 = 3 give "2/3", which Parse reads back as positions 1 and 2.
        var parts = Fields(counted)
            .Where(v => v is not null)
            .Select(v => v!.Value.ToString(CultureInfo.InvariantCulture))
            .ToList();
        return parts.Count == 0 ? null : string.Join("/", parts);
    }
}
