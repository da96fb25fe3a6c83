/*
 * Check date formats: 0 shows a from–to range and 1 only an end date. DoubleDate and SingleDate
 * are aliases with the same labels.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Laboratory;

public enum GaugesCheckDateFormat
{
    [Display(Name = "от ДД.ММ.ГГГГ до ДД.ММ.ГГГГ")]
    ОтДДММГГГГДоДДММГГГГ,
    [Display(Name = "до ДД.ММ.ГГГГ")]
    ДоДДММГГГГ,

    [Display(Name = "от ДД.ММ.ГГГГ до ДД.ММ.ГГГГ")]
    DoubleDate = ОтДДММГГГГДоДДММГГГГ,
    [Display(Name = "до ДД.ММ.ГГГГ")]
    SingleDate = ДоДДММГГГГ
}
