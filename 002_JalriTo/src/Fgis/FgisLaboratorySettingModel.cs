using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// What a laboratory sends to FGIS: which protocol kinds, the phone, the folder of protocol scans
/// and the number masks ({{No}} is the claim number).
/// </summary>
[Display(Name = "ФГИС Настройки лабораторий")]
[Table("fgis_laboratory_settings")]
[MenuPath("RefMenu|ФГИС", caption: "Настройки лабораторий")]
[UseView]
public class FgisLaboratorySettingModel : BaseModel
{
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel))]
    [ColumnInvisible(true)]
    public int LaboratoryId { get; set; }

    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId))]
    public string? LaboratoryName { get; set; }

    [Display(Name = "Протоколы испытаний")]
    public bool UsePi { get; set; }

    [Display(Name = "Протоколы тех. экспертизы")]
    public bool UsePte { get; set; }

    [Display(Name = "Телефон")]
    [StringLength(50)]
    public string? FgisPhone { get; set; }

    [Display(Name = "Папка сканов протоколов")]
    [StringLength(500)]
    public string? PathToScanProtocols { get; set; }

    [Display(Name = "Маска номера ПИ")]
    [StringLength(100)]
    public string? PiMask { get; set; }

    [Display(Name = "Маска номера ПТЭ")]
    [StringLength(100)]
    public string? PteMask { get; set; }
}
