/*
 * Status entity mapped to the statuses table, listed under the settings menu; each status has a
 * required name of at most 300 characters, a required type that must be a defined StatusType
 * value, and a flag marking it as final.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using Attributes = JalriTo.Attributes;

namespace JalriTo;

[Display(Name = "Статусы")]
[Table("statuses")]
[MenuPath("SettingsMenu",999, false, null, MenuFormType.List , new[]{AccessLevel.Delete , AccessLevel.SysAdm})]
public class StatusModel : BaseModel
{
    // Наименование статуса
    [Display(Name = "Наименование")]
    [StringLength(300)]
    [Required]
    public string? Name { get; set; }

    // Тип статуса
    [Display(Name = "Наименование")]
    [Required]
    [EnumDataType(typeof(StatusType))]
    public StatusType Type { get; set; }

    // Конечный статус обработки
    [Display(Name = "Конечный статус обработки")]
    public bool IsFinal { get; set; }
}
