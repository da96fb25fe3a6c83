using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// Equipment of a laboratory as registered in FGIS, matched to a gauge by inventory or factory
/// number.
/// </summary>
[Display(Name = "ФГИС Оборудование")]
[Table("fgis_equipments")]
[MenuPath("RefMenu|ФГИС")]
public class FgisEquipmentModel : FgisBaseModel
{
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    public int LaboratoryId { get; set; }

    [Display(Name = "Оборудование")]
    [Source(typeof(GaugeModel), nameof(GaugeModel.Id), nameof(GaugeModel.Name))]
    public int? GaugeId { get; set; }

    [Display(Name = "Инв. номер")]
    [StringLength(100)]
    public string? InventoryNumber { get; set; }

    [Display(Name = "Зав. номер")]
    [StringLength(100)]
    public string? FactoryNumber { get; set; }
}
