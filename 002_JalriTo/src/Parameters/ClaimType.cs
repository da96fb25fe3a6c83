using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters;

/// <summary>
/// ЗаявкаФизическогоЛица = 0 and ЗаявкаЮридическогоЛица = 1.
/// </summary>
public enum ClaimType
{
    [Display(Name = "Заявка от физического лица")]
    ЗаявкаФизическогоЛица,
    [Display(Name = "Заявка от юридического лица")]
    ЗаявкаЮридическогоЛица
}
