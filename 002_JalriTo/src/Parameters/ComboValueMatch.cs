/*
 * Matches typed values against a list of names regardless of case, surrounding or repeated
 * whitespace, and Ё versus Е. BuildIndex maps each normalized key to its first name. Canonical
 * looks a value up and returns the listed spelling, or the trimmed input when there is no match.
 */
using System.Text.RegularExpressions;

namespace JalriTo.Parameters;

public static class ComboValueMatch
{
    private static readonly Regex Spaces = new(@"\s+", RegexOptions.Compiled);

    /// <summary>
    /// Example: "  ёлка   зелёная " trims, collapses to single spaces and uppercases to "ЁЛКА
    /// ЗЕЛЁНАЯ", then becomes "ЕЛКА ЗЕЛЕНАЯ". Blank or null input gives null.
    /// </summary>
    public static string? Key(string? value)
        => !string.IsNullOrWhiteSpace(value)
            ? Spaces.Replace(value.Trim(), " ").ToUpperInvariant().Replace('Ё', 'Е')
            : null;

    public static Dictionary<string, string> BuildIndex(IEnumerable<string> names)
    {
        var idx = new Dictionary<string, string>();
        foreach (var name in names ?? Array.Empty<string>())
        {
            var k = Key(name);
            // The first name wins, so for "A b" and "a  B" the key "A B" keeps "A b". Blank names
            // are skipped.
            if (k != null && !idx.ContainsKey(k)) idx[k] = name;
        }
        return idx;
    }

    public static string? Canonical(IReadOnlyDictionary<string, string>? index, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var k = Key(value);
        return k != null && index != null && index.TryGetValue(k, out var canonical) ? canonical : value.Trim();
    }
}
