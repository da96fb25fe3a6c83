/*
 * System-wide settings mapped to sys_options and opened as a record form from the settings menu
 * for the SysAdm level only. Range and length attributes bound each value, and the defaults below
 * apply to a newly created instance.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo;

[Display(Name = "Системные настройки")]
[Table("sys_options")]

[MenuPath("SettingsMenu", 999, false, null, MenuFormType.Record, [AccessLevel.SysAdm])]
public class SysOptionModel : BaseModel
{
    /// <summary>
    /// Allowed range is 1 to 60 days.
    /// </summary>
    [Display(Name = "Период до поверки для уведомлений (дней)")]
    [Required]
    [Range(1, 60)]
    public int GaugeChecksDays { get; set; }

    [Display(Name = "Разрешить копирование/вставку Vin номера в чек-листе")]
    public bool VinClipboard { get; set; }

    [Display(Name = "Проверять бланки при проведении документов заявителей")]
    public bool CheckClaimBlanks { get; set; }

    /// <summary>
    /// Defaults to 25 kg; the allowed range is 1 to 100000.
    /// </summary>
    [Display(Name = "Вес одного груза, кг")]
    [Required]
    [Range(1, 100_000)]
    public int LoadWeightKg { get; set; } = 25;

    /// <summary>
    /// Defaults to 70 percent; the allowed range is 1 to 100.
    /// </summary>
    [Display(Name = "Процент загрузки ТС для N1, %")]
    [Required]
    [Range(1, 100)]
    public int LoadPercentN1 { get; set; } = 70;

    /// <summary>
    /// The From/To pair defaults to 10 and 20 seconds, and each is limited to 0–3600 on its own;
    /// the attributes do not compare the two bounds.
    /// </summary>
    [Display(Name = "Пауза между протоколами во ФГИС: от, с", ShortName = "от, с", GroupName = "Пауза между протоколами во ФГИС")]
    [Required]
    [Range(0, 3600)]
    public int FgisPauseFromSec { get; set; } = 10;

    [Display(Name = "Пауза между протоколами во ФГИС: до, с", ShortName = "до, с", GroupName = "Пауза между протоколами во ФГИС")]
    [Required]
    [Range(0, 3600)]
    public int FgisPauseToSec { get; set; } = 20;

    /// <summary>
    /// Both DaData fields are optional and hold at most 250 characters each.
    /// </summary>
    [Display(Name = "DaData API-ключ", ShortName = "API-ключ", GroupName = "Доступ к API DaData")]
    [StringLength(250)]
    public string? DadataKey { get; set; }

    [Display(Name = "DaData Секретный ключ", ShortName = "Секретный ключ", GroupName = "Доступ к API DaData")]
    [StringLength(250)]
    public string? DadataToken { get; set; }
}
