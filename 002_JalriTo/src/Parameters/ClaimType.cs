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
    ЗаявкаЮридическогоЛица,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    [Display(Name = "Заявка от юридического лица")]
    НеФгис = ЗаявкаЮридическогоЛица,
    [Display(Name = "Заявка от физического лица")]
    Person = ЗаявкаФизическогоЛица,
    [Display(Name = "Заявка от физического лица")]
    Физ = ЗаявкаФизическогоЛица,
    [Display(Name = "Заявка от юридического лица")]
    OrgOrIp = ЗаявкаЮридическогоЛица
}
