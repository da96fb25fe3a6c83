/*
 * Step states Ждёт 0, Подписан 1 and Ошибка 2, with Ожидание as an alias of 0.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

public enum SignStepStatus
{
    [Display(Name = "Ждёт")]
    Ждёт,
    [Display(Name = "Подписан")]
    Подписан,
    [Display(Name = "Ошибка")]
    Ошибка,

    [Display(Name = "Ждёт")]
    Ожидание = Ждёт
}
