/*
 * File roles in a sign job: Документ is 0 and Фото is 1, and ЧастьДела aliases 0.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

public enum SignJobFileKind
{
    [Display(Name = "Документ")]
    Документ,
    [Display(Name = "Фото")]
    Фото,

    [Display(Name = "Документ")]
    ЧастьДела = Документ
}
