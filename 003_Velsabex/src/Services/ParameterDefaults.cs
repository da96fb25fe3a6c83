/*
 * Turns a parameter's configured default text into a Substitution: a checked value, a
 * not-applicable marker, or null when nothing usable exists. Resolve checks the text against the
 * parameter type, the combo catalog and the range. ForFill then passes accepted values through
 * VehicleTestHistoryService.JitterValue with the parameter's fraction, delta, step and range.
 */
using System;
using System.Collections.Generic;
using JalriTo;
using JalriTo.Parameters;
using Newtonsoft.Json;
using System.Linq;
using static Velsabex.Services.VehicleTestHistoryService;
using Exts = Velsabex.Utils.Exts;

namespace Velsabex.Services;

/// <summary>
/// Значение параметра по умолчанию.
/// </summary>
public static class ParameterDefaults
{
    /// <summary>
    /// То же самое, что <see cref="Resolve"/>, но с разбросом значения
    /// (<see cref="VehicleTestHistoryService.JitterValue"/>).
    /// </summary>
    public static Substitution? ForFill(ParameterModel parameter, string? comboValuesJson)
    {
        var substitution = Resolve
        (
            parameter.Type,
            parameter.DefaultValue,
            comboValuesJson,
            parameter.RangeFrom,
            parameter.RangeTo
        );

        // Null and not-applicable results are returned as they are, since there is no value to
        // vary.
        if (substitution is null || substitution.NotApplicable)
        {
            return substitution;
        }

        return substitution with
        {
            Value = VehicleTestHistoryService.JitterValue
            (
                substitution.Value,
                parameter.Type,
                parameter.Fraction,
                parameter.Delta,
                parameter.Step,
                parameter.RangeFrom,
                parameter.RangeTo
            )
        };
    }

    public const string NotApplicableText = "Не применяется";

    /// <summary>
    /// null — значения нет (или оно для этого типа недопустимо).
    /// </summary>
    public static Substitution? Resolve(ParameterType type, string? defaultValue, string? comboValuesJson, decimal? rangeFrom = null, decimal? rangeTo = null)
    {
        if (string.IsNullOrWhiteSpace(defaultValue))
        {
            return null;
        }

        var value = defaultValue.Trim();
        // For a combobox, a non-archived catalog entry named exactly like the text keeps that text
        // as a regular value, even when it equals NotApplicableText.
        var catalogMatch = type == ParameterType.Combobox && InCatalog(comboValuesJson, value);
        if (value == NotApplicableText && !catalogMatch)
        {
            return new Substitution(null, true);
        }

        if (type == ParameterType.Number)
        {
            // Number defaults are checked with a comma separator, so "12.5" becomes "12,5".
            value = value.Replace('.', ',');
        }

        if (!IsAcceptable(type, value, catalogMatch, rangeFrom, rangeTo))
        {
            return null;
        }

        try
        {
            // ConvertValue serves only as a test: its result is discarded, and any exception turns
            // the default into null.
            Exts.ConvertValue(new BaseEntityParameterModel
            {
                ParameterType = type,
                Value = value
            });
        }
        catch
        {
            return null;
        }

        return new Substitution(value, false);
    }

    private static bool InCatalog(string? comboValuesJson, string value)
    {
        if (string.IsNullOrWhiteSpace(comboValuesJson))
        {
            return false;
        }

        // A JSON literal null is treated as an empty catalog. Matching is case-sensitive and skips
        // archived entries.
        return (JsonConvert.DeserializeObject<List<IdComboValueModel>>(comboValuesJson) ?? [])
            .Any(c => !c.IsArchive && string.Equals(c.Name, value, StringComparison.Ordinal));
    }
}
