/*
 * Kinds of extra-equipment check, pinned 0 to 7, each with a Display label. Values 0 to 6 match
 * ChecklistOption's labels, but 7 is СтояночныйТормоз here and Фаркоп there.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Vehicle;

/// <summary>Вид проверяемой характеристики «Наличие дополнительного оборудования...».</summary>
public enum HistoryOptionKind
{
    [Display(Name = "Передний ПТФ")]
    ПереднийПТФ = 0,
    [Display(Name = "Задний ПТФ")]
    ЗаднийПТФ = 1,
    [Display(Name = "Дневные ходовые огни")]
    ДневныеХодовыеОгни = 2,
    [Display(Name = "Фароочистка")]
    Фароочистка = 3,
    [Display(Name = "Ветровики")]
    Ветровики = 4,
    [Display(Name = "Подножки")]
    Подножки = 5,
    [Display(Name = "Светозащитная полоса")]
    СветозащитнаяПолоса = 6,
    [Display(Name = "Стояночный тормоз")]
    СтояночныйТормоз = 7
}
