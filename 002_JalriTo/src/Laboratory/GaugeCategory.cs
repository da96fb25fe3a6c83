/*
 * Equipment categories 0 to 2, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Laboratory;

public enum GaugeCategory
{
    [Display(Name = "Средство измерения (СИ)")]
    СредствоИзмерения,
    [Display(Name = "Испытательное оборудование (ИО)")]
    ИспытательноеОборудование,
    [Display(Name = "Вспомогательное оборудование (ВО)")]
    ВспомогательноеОборудование,

    /// <summary>
    /// Required is an alias of 0 with the same label, not a fourth category.
    /// </summary>
    [Display(Name = "Средство измерения (СИ)")]
    Required = СредствоИзмерения
}
