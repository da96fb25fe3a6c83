/*
 * Two protocol kinds, 0 and 1. ПИ and Проверка both equal 0, OneClick equals 1, and each alias
 * repeats its primary's Display label, so any stored value is one of just two.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Fgis;

public enum FgisProtocolType
{
    [Display(Name = "Протокол испытаний")]
    ПротоколИспытаний,
    [Display(Name = "Протокол технической экспертизы")]
    ПротоколТехническойЭкспертизы,

    [Display(Name = "Протокол испытаний")]
    ПИ = ПротоколИспытаний,
    [Display(Name = "Протокол испытаний")]
    Проверка = ПротоколИспытаний,
    [Display(Name = "Протокол технической экспертизы")]
    OneClick = ПротоколТехническойЭкспертизы
}
