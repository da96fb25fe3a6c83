/*
 * Two views of characteristics: 0 is editable and 1 is conditionally constant. Value and Editable
 * alias 0, Condition and Const alias 1, each with the same Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

public enum ParameterView
{
    [Display(Name = "Изменяемые характеристики")]
    ИзменяемыеХарактеристики,
    [Display(Name = "Условно постоянные характеристики")]
    УсловноПостоянныеХарактеристики,

    [Display(Name = "Изменяемые характеристики")]
    Value = ИзменяемыеХарактеристики,
    [Display(Name = "Изменяемые характеристики")]
    Editable = ИзменяемыеХарактеристики,
    [Display(Name = "Условно постоянные характеристики")]
    Condition = УсловноПостоянныеХарактеристики,
    [Display(Name = "Условно постоянные характеристики")]
    Const = УсловноПостоянныеХарактеристики
}
