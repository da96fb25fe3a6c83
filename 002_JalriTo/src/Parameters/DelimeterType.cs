using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

/// <summary>
/// Действие разделителя строк (Parser.SimpleCombineDelimeter) при нанесении значения характеристики на документ.
/// </summary>
public enum DelimeterType
{
    /// <summary>
    /// НеМенять = 0 is the default and leaves the delimiter as it is.
    /// </summary>
    [Display(Name = "Не менять")]
    НеМенять,
    [Display(Name = "Переносить на следующую строку")]
    ПереносНаСтроку,

    [Display(Name = "Переносить на следующую строку")]
    NewRow = ПереносНаСтроку
}
