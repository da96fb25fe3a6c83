/*
 * Claim task states 0 to 3 in declaration order, each with its own Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Documents;

public enum ClaimTaskStatus
{
    [Display(Name = "Ожидает")]
    Ожидает,
    [Display(Name = "Отложена")]
    Отложена,
    [Display(Name = "Выполнена")]
    Выполнена,
    [Display(Name = "Ошибка")]
    Ошибка
}
