/*
 * Decides whether items apply to an engine type, where a rule is a comma-separated list of integer
 * EngineType codes. Matches tests one rule, and IsApplicable accepts when any of several rules
 * matches. ApplicableParameters filters parameter ids through the rules of their indicators, and
 * Names renders a rule for display.
 */
using System.Diagnostics.CodeAnalysis;
using JalriTo.Mobile;

namespace Velsabex.Utils;

/// <summary>
/// Фильтрация НД/показателей по типу насоса/привода из поля Exp (CSV идентификаторов).
/// </summary>
public static class EngineTypesFilter
{
    public static bool Matches(string? engineTypes, EngineType? engineType)
    {
        // An empty rule places no restriction, so it matches even a null engine type.
        if (string.IsNullOrWhiteSpace(engineTypes))
        {
            return true;
        }

        // A non-empty rule never matches a null engine type.
        if (engineType is not { } t)
        {
            return false;
        }

        var code = (int)t;

        // Non-numeric entries are skipped, so "1, x, 3" matches codes 1 and 3 only.
        foreach (var part in engineTypes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (int.TryParse(part, out var v) && v == code)
            {
                return true;
            }
        }

        return false;
    }

    public static bool IsApplicable(IEnumerable<string?>? rules, EngineType? engineType)
    {
        var list = rules?.ToList();
        if (list is null || list.Count == 0)
        {
            return true;
        }

        return list.Any(r => Matches(r, engineType));
    }

    public static HashSet<int> ApplicableParameters(
        IEnumerable<int> parameterIds,
        ILookup<int, int> indicatorsByParameter,
        ILookup<int, string?> rulesByIndicator,
        EngineType? engineType)
    {
        var allowed = new HashSet<int>();

        foreach (var paramId in parameterIds)
        {
            var indicators = indicatorsByParameter[paramId].ToList();

            // A parameter with no indicators is always kept. Otherwise at least one of its
            // indicators must apply, and an indicator with no rules counts as applying.
            if (indicators.Count > 0)
            {
                var covered = indicators.Any(i => IsApplicable(rulesByIndicator[i], engineType));

                if (!covered)
                {
                    continue;
                }
            }

            allowed.Add(paramId);
        }

        return allowed;
    }

    public static string? Names(string? engineTypes)
    {
        if (string.IsNullOrWhiteSpace(engineTypes))
        {
            return null;
        }

        var names = new List<string>();

        foreach (var part in engineTypes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (int.TryParse(part, out var v) && Enum.IsDefined(typeof(EngineType), v))
            {
                names.Add(((EngineType)v).GetDisplayName());
            }
            else
            {
                // Non-numeric entries and numbers outside the enum are shown as "#" plus the raw
                // entry, so an undefined "7" gives "#7".
                names.Add($"#{part}");
            }
        }

        return string.Join(", ", names);
    }
}
