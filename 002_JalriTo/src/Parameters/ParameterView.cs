using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

/// <summary>
/// ИзменяемыеХарактеристики = 0 and УсловноПостоянныеХарактеристики = 1.
/// </summary>
public enum ParameterView
{
    [Display(Name = "Изменяемые характеристики")]
    ИзменяемыеХарактеристики,
    [Display(Name = "Условно постоянные характеристики")]
    УсловноПостоянныеХарактеристики
}
