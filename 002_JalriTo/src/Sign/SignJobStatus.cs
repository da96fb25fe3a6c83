/*
 * Sign job states 0 to 6, from queued to replaced, each with a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

public enum SignJobStatus
{
    /// <summary>
    /// ВОчереди is 0, so a job with an unset status reads as queued.
    /// </summary>
    [Display(Name = "В очереди")]
    ВОчереди,
    [Display(Name = "Подписывается")]
    Подписывается,
    [Display(Name = "Подписано")]
    Подписано,
    [Display(Name = "Ошибка")]
    Ошибка,
    [Display(Name = "Отменено")]
    Отменено,
    [Display(Name = "Дозаверяется")]
    Дозаверяется,
    [Display(Name = "Заменено")]
    Заменено,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    [Display(Name = "Подписано")]
    Signed = Подписано,
    [Display(Name = "В очереди")]
    Queued = ВОчереди,
    [Display(Name = "Подписано")]
    Подписана = Подписано,
    [Display(Name = "Дозаверяется")]
    УсиливаетсяПодпись = Дозаверяется,
    [Display(Name = "Подписано")]
    Completed = Подписано,
    [Display(Name = "Отменено")]
    Cancelled = Отменено,
    [Display(Name = "Дозаверяется")]
    Enhancing = Дозаверяется,
    [Display(Name = "Подписывается")]
    Signing = Подписывается,
    [Display(Name = "Подписывается")]
    Processing = Подписывается
}
