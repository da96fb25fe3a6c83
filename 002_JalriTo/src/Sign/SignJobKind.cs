using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

/// <summary>
/// Подписать = 0 and Переподписать = 1.
/// </summary>
public enum SignJobKind
{
    [Display(Name = "Подписать")]
    Подписать,
    [Display(Name = "Переподписать")]
    Переподписать,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    [Display(Name = "Переподписать")]
    Переподпись = Переподписать,
    [Display(Name = "Подписать")]
    Sign = Подписать,
    [Display(Name = "Переподписать")]
    Resign = Переподписать,
    [Display(Name = "Подписать")]
    ПервоначальнаяЗадача = Подписать
}
