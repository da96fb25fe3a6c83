using System;
using System.Globalization;

namespace JalriTo.Attributes;

/// <summary>
/// Норма значения измерения.
/// Минимум и максимум необязательны - можно задать только верхнюю или только нижнюю границу.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class MeasureNormAttribute : Attribute
{
    /// <summary>
    /// Признак заданной нижней границы нормы
    /// </summary>
    public bool HasMin => !double.IsNegativeInfinity(Min);

    /// <summary>
    /// Признак заданной верхней границы нормы
    /// </summary>
    public bool HasMax => !double.IsPositiveInfinity(Max);

    /// <summary>
    /// Нижняя граница нормы (по умолчанию - не задана)
    /// </summary>
    public double Min { get; set; } = double.NegativeInfinity;

    /// <summary>
    /// Верхняя граница нормы (по умолчанию - не задана)
    /// </summary>
    public double Max { get; set; } = double.PositiveInfinity;

    /// <summary>
    /// Единица измерения, добавляемая к значению в описании нормы
    /// </summary>
    public string Unit { get; set; } = "мм";

    /// <summary>
    /// Проверяет значение измерения на попадание в норму
    /// </summary>
    /// <param name="value">Проверяемое значение измерения</param>
    public bool IsWithin(decimal value)
    {
        // Both bounds are inclusive; for example, with Min 40 and Max 50 both 40 and 50 pass. The
        // decimal is converted to double, so digits beyond double precision are lost.
        return (!HasMin || (double)value >= Min) && (!HasMax || (double)value <= Max);
    }

    /// <summary>
    /// Текст описания нормы: "от 40 до 50 мм", "не менее 45 мм", "не более 50 мм".
    /// Дробные числа выводятся с разделителем-запятой (CultureInfo "ru-RU")
    /// </summary>
    public string Describe()
    {
        // A null, empty or blank Unit adds no trailing space.
        string unit = string.IsNullOrWhiteSpace(Unit) ? "" : " " + Unit;
        if (HasMin && HasMax) return $"от {Number(Min)} до {Number(Max)}{unit}";
        if (HasMin) return "не менее " + Number(Min) + unit;
        if (HasMax) return "не более " + Number(Max) + unit;

        // Without either bound there is no norm, so the description is empty.
        return "";
    }

    private static string Number(double value)
    {
        // Fractional values keep at most two decimals with a comma, so 45.678 becomes "45,68";
        // whole values are cast to long, so 45.0 prints "45".
        if (value != Math.Truncate(value))
            return value.ToString("0.##", CultureInfo.GetCultureInfo("ru-RU"));

        return ((long)value).ToString();
    }
}
