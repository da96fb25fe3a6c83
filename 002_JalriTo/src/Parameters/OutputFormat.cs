/*
 * Output formats 0 to 6 for a characteristic value, followed by aliases. Each alias repeats its
 * primary's Display label, so two names for one value show the same label.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

/// <summary>
/// Формат вывода значения характеристики в генерируемых документах.
/// </summary>
public enum OutputFormat
{
    /// <summary>
    /// ПоУмолчанию is 0, the value an unset field holds.
    /// </summary>
    [Display(Name = "По умолчанию")]
    ПоУмолчанию,
    [Display(Name = "Дата dd.MM.yyyy")]
    ДатаDDMMYYYY,
    [Display(Name = "Дата dd mon yyyy г.")]
    ДатаDDMonYYYYg,
    [Display(Name = "Дата dd.MM.yy")]
    ДатаDDMMYY,
    [Display(Name = "Дата dd mon yyyy")]
    ДатаDDMonYYYY,
    [Display(Name = "Число +N")]
    ЧислоПлюс,
    [Display(Name = "Дата d mon yyyy г.")]
    ДатаDMonYYYYg,

    /// <summary>
    /// Aliases add no values: Raw and Normal are 0, NormalizeSign and Positive are both 5, and
    /// NormalizeRuLongFirstZero is 6.
    /// </summary>
    [Display(Name = "По умолчанию")]
    Raw = ПоУмолчанию,
    [Display(Name = "По умолчанию")]
    Normal = ПоУмолчанию,
    [Display(Name = "Дата dd.MM.yyyy")]
    Full = ДатаDDMMYYYY,
    [Display(Name = "Дата dd mon yyyy г.")]
    NormalizeRuLong = ДатаDDMonYYYYg,
    [Display(Name = "Дата dd.MM.yy")]
    DateOutChecklist = ДатаDDMMYY,
    [Display(Name = "Дата dd mon yyyy")]
    NormalizeRu = ДатаDDMonYYYY,
    [Display(Name = "Число +N")]
    NormalizeSign = ЧислоПлюс,
    [Display(Name = "Число +N")]
    Positive = ЧислоПлюс,
    [Display(Name = "Дата d mon yyyy г.")]
    NormalizeRuLongFirstZero = ДатаDMonYYYYg
}
