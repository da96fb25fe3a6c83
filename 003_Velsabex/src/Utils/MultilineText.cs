/*
 * Cleans up line breaks in free text and builds one-line references to clauses and annexes of
 * standards. MultilineText either folds breaks into spaces, keeps them as trimmed CRLF-joined
 * lines, or marks them with an arrow for a cell. NormDocClauses.Build groups (standard, clause)
 * rows by normalized standard in first-seen order. GostPart then sorts each clause into lettered
 * annex items, whole annexes, main-text numbers or leftovers, and Ranges folds runs of consecutive
 * lettered items.
 */
namespace Velsabex.Utils;

using System.Text.RegularExpressions;

public static partial class MultilineText {
    /// <summary>
    /// Null, empty or break-free text comes back unchanged; multiline mode also drops blank lines,
    /// so "a\n\n  b " becomes "a\r\nb".
    /// </summary>
    public static string Normalize(string text, bool multiline) {
        if (string.IsNullOrEmpty(text) || text.IndexOfAny(['\r', '\n']) < 0)
            return text;
        if (!multiline)
            return LineBreak().Replace(text, " ");
        IEnumerable<string> lines = text.Split(["\r\n", "\r", "\n"], StringSplitOptions.None)
            .Select(l => l.Trim())
            .Where(l => l.Length > 0);
        return string.Join("\r\n", lines);
    }

    // В однострочной ячейке строки разделяем знаком перевода строки.
    public static string ForCell(string text) {
        if (string.IsNullOrEmpty(text) || text.IndexOfAny(['\r', '\n']) < 0)
            return text;
        // Unlike Normalize, empty lines are kept, so "a\n\nb" becomes "a ↵  ↵ b".
        return string.Join(" ↵ ", text.Split(["\r\n", "\r", "\n"], StringSplitOptions.None).Select(l => l.Trim()));
    }

    // Схлопывает перевод строки вместе с отступом вокруг него.
    private static Regex LineBreak() => new(@"[ \t]*(?:(?:\r\n|\r|\n)[ \t]*)+");
}

// Ссылки на пункты/приложения стандарта одной строкой (d_nd_clauses).
public static partial class NormDocClauses {
    public const string Tag = "d_nd_clauses";

    public const string TagPrimary = "d_nd_clauses_pz";
    public static readonly string[] ReservedTags = [Tag, TagPrimary];

    /// <summary>
    /// Accepts forms such as "п. 4.2", "п. А.3" (letter А, number 3) and "п. Б 2.1 прил. В"; the
    /// letter and the annex suffix are both optional.
    /// </summary>
    private static Regex LetteredRegex() => new(@"^п\.\s*(?:(?<letter>[А-ЯA-Z])\.?\s*)?(?<number>\d+(?:\.\d+)*)\.?\s*(?<annex>прил\.\s*[А-ЯA-Z])?$");

    private static Regex AnnexRegex() => new(@"^прил\.\s*(?<letters>[А-ЯA-Z](?:\s*,\s*[А-ЯA-Z])*)$");

    /// <summary>
    /// Last resort for any "п." text; its tail is split on commas by the caller.
    /// </summary>
    private static Regex PlainRegex() => new(@"^п\.\s*(?<numbers>.+)$");

    private static Regex SpacesRegex() => new(@"\s+");

    // rows — пары (ГОСТ, строка) в порядке документов. Результат — ссылки по стандартам через запятую
    // («п. 4.2, п. 5.3 ГОСТ …»); стандарт без разобранных пунктов выводится как есть.
    public static string Build(IEnumerable<(string GOST, string NormDoc)> rows) {
        var gosts = new List<string>();
        // Ordinal comparison means keys must already be normalized to merge; the gosts list keeps
        // their first-seen order.
        var clausesByGost = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var (gost, normDoc) in rows) {
            string g = Normalize(gost);
            // A row whose standard is blank after normalization is dropped along with its clause.
            if (g.Length == 0)
                continue;
            if (!clausesByGost.TryGetValue(g, out var clauses)) {
                gosts.Add(g);
                clausesByGost[g] = clauses = [];
            }
            // Empty clauses are still stored here and only filtered out in GostPart; duplicates
            // are compared after space normalization.
            string clause = Normalize(normDoc);
            if (!clauses.Contains(clause))
                clauses.Add(clause);
        }
        return string.Join(", ", gosts.Select(g => GostPart(g, clausesByGost[g])));
    }

    // Ссылки стандарта: пункты с буквой — по приложениям, диапазонами через ÷;
    // приложения целиком — перечнем; пункты основного текста — через запятую; что не разобралось —
    // своей частью как есть.
    private static string GostPart(string gost, List<string> clauses) {
        var lettered = new List<(string Annex, List<(string Letter, string Number)> Items)>();
        var annexes = new List<string>();
        var plain = new List<string>();
        var other = new List<string>();
        // The order of the three matches matters: lettered or annex-suffixed clauses first, then
        // whole-annex lists, then any other "п." text.
        foreach (string clause in clauses.Where(c => c.Length > 0)) {
            var m = LetteredRegex().Match(clause);
            if (m.Success) {
                string annex = Normalize(m.Groups["annex"].Value);
                string letter = m.Groups["letter"].Value;
                if (letter.Length == 0 && annex.Length == 0)
                    Add(m.Groups["number"].Value);
                else
                    AddLettered(annex, letter, m.Groups["number"].Value);
                continue;
            }
            m = AnnexRegex().Match(clause);
            if (m.Success) {
                // "прил. А, Б" yields "прил. А" and "прил. Б", each kept once.
                foreach (string letter in m.Groups["letters"].Value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)) {
                    string a = "прил. " + letter;
                    if (!annexes.Contains(a))
                        annexes.Add(a);
                }
                continue;
            }
            m = PlainRegex().Match(clause);
            if (m.Success) {
                foreach (string number in m.Groups["numbers"].Value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                    Add(number);
                continue;
            }
            if (!other.Contains(clause))
                other.Add(clause);
        }

        var parts = new List<string>();
        foreach ((string annex, var items) in lettered)
            parts.Add(string.Join(", ", Ranges(items)) + " " + gost + (annex.Length > 0 ? " " + annex : ""));
        if (annexes.Count > 0)
            parts.Add(string.Join(", ", annexes.OrderBy(a => a, StringComparer.Ordinal)) + " " + gost);
        if (plain.Count > 0)
            parts.Add("п. " + string.Join(", ", plain) + " " + gost);
        parts.AddRange(other.Select(o => o + " " + gost));
        // When every clause was empty, only the standard itself is returned.
        return parts.Count == 0 ? gost : string.Join(", ", parts);

        // Пункт с буквой относится к пунктам приложения, без буквы — к основному тексту.
        void Add(string text) {
            var m = LetteredRegex().Match("п. " + text);
            if (m.Success && m.Groups["letter"].Value.Length > 0)
                AddLettered(Normalize(m.Groups["annex"].Value), m.Groups["letter"].Value, m.Groups["number"].Value);
            else if (!plain.Contains(text))
                plain.Add(text);
        }

        void AddLettered(string annex, string letter, string number) {
            // A missing annex yields a default tuple whose Items is null; the list reference is
            // shared, so later adds reach the stored group.
            var group = lettered.FirstOrDefault(l => l.Annex == annex);
            if (group.Items == null) {
                group = (annex, []);
                lettered.Add(group);
            }
            if (!group.Items.Contains((letter, number)))
                group.Items.Add((letter, number));
        }
    }

    // Три и более пункта подряд без пропуска — одним диапазоном.
    private static IEnumerable<string> Ranges(List<(string Letter, string Number)> items) {
        int i = 0;
        while (i < items.Count) {
            int j = i;
            while (j + 1 < items.Count && IsNext(items[j], items[j + 1]))
                j++;
            // A run needs at least three items; two neighbours such as А 1 and А 2 stay separate.
            if (j - i >= 2)
                yield return "п. " + Item(items[i]) + "÷" + Item(items[j]);
            else
                for (int k = i; k <= j; k++)
                    yield return "п. " + Item(items[k]);
            i = j + 1;
        }
    }

    private static string Item((string Letter, string Number) item) => item.Letter.Length == 0 ? item.Number : item.Letter + " " + item.Number;

    /// <summary>
    /// Consecutive means same letter, same depth, same leading parts and last part larger by one:
    /// "4.2" then "4.3" is, "4.9" then "5.1" is not, and non-numeric parts never are.
    /// </summary>
    private static bool IsNext((string Letter, string Number) a, (string Letter, string Number) b) {
        if (a.Letter != b.Letter)
            return false;
        var na = a.Number.Split('.');
        var nb = b.Number.Split('.');
        if (na.Length != nb.Length)
            return false;
        for (int i = 0; i < na.Length - 1; i++)
            if (na[i] != nb[i])
                return false;
        return int.TryParse(na[^1], out int x) && int.TryParse(nb[^1], out int y) && y == x + 1;
    }

    /// <summary>
    /// Null becomes empty, non-breaking spaces count as spaces, and whitespace runs shrink to one
    /// space before trimming.
    /// </summary>
    private static string Normalize(string text) => SpacesRegex().Replace((text ?? "").Replace('\u00A0', ' '), " ").Trim();
}
