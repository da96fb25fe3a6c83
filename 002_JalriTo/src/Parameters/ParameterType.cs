/*
 * Parameter value kinds 0 to 6, followed by aliases that add no values. An alias's name does not
 * tell its value; only its right-hand side does.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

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
    Булево,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    Money = Выбор,
    Decimal = Число,
    [Display(Name = "Булево")]
    Bool = Булево,
    [Display(Name = "4 числа")]
    Digital = Число4,
    Number = Число,
    [Display(Name = "4 числа")]
    MultilineText = Число4,
    [Display(Name = "Строка")]
    Varchar = Строка,
    [Display(Name = "2 числа")]
    Sql = Число2,
    Combobox = Выбор,
    [Display(Name = "2 числа")]
    Digits2 = Число2,
    [Display(Name = "2 числа")]
    ListOfString = Число2,
    String = Строка,
    [Display(Name = "2 числа")]
    Integer = Число2,
    [Display(Name = "4 числа")]
    ScriptCsharp = Число4,
    Boolean = Булево,
    [Display(Name = "Выбор")]
    Unchnaged = Выбор,
    [Display(Name = "4 числа")]
    Digits4 = Число4,
    [Display(Name = "4 числа")]
    Table = Число4,
    DateTime = Дата,
    Combo = Выбор,
    Map = Выбор,
    Date = Дата,
    Text = Строка
}
