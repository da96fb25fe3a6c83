using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

/// <summary>
/// Число2 = 3 and Число4 = 4.
/// </summary>
public enum ParameterType
{
    Строка,
    Число,
    Выбор,
    [Display(Name = "2 числа")]
    Число2,
    [Display(Name = "4 числа")]
    Число4,
    Дата,
    Булево
}
