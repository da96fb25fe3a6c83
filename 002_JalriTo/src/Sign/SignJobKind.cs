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
    Переподписать
}
