/*
 * Bank record for display and editing: name, BIK, correspondent account and address, each labelled
 * through Display attributes, plus the members of the base model.
 */
using JalriTo;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

/// <summary>
/// Модель данных Банка
/// </summary>
[Display(Name = "Банк")]
public class BankModel : BaseModel
{
    [Display(Name = "Наименование")]
    public string? Name { get; set; }

    [Display(Name = "БИК")]
    public string? Bik { get; set; }

    [Display(Name = "Корр.счет")]
    public string? Account { get; set; }

    [Display(Name = "Адрес")]
    public string? Address { get; set; }
}
