/*
 * Check document sources are ЧекЛист (0) and ДокументЗаявителя (1). Checklist and Claim are
 * aliases with identical Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

public enum CheckDocType
{
    [Display(Name = "Чек-лист")]
    ЧекЛист,

    [Display(Name = "Документ заявителя")]
    ДокументЗаявителя,

    [Display(Name = "Чек-лист")]
    Checklist = ЧекЛист,

    [Display(Name = "Документ заявителя")]
    Claim = ДокументЗаявителя
}
