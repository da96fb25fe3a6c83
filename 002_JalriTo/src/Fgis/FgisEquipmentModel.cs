/*
 * Ties an FGIS equipment entry to its laboratory and, optionally, to a gauge, each id paired with
 * a name that the database computes from the referenced row's Name column.
 */
using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// Equipment of a laboratory as registered in FGIS, matched to a gauge by inventory or factory
/// number.
/// </summary>
[Display(Name = "ФГИС Оборудование")]
[Table("fgis_equipments")]
[MenuPath("RefMenu|ФГИС")]
[UseView]
public class FgisEquipmentModel : FgisBaseModel
{
    /// <summary>
    /// Required: unlike the gauge, the laboratory must always be set.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    [ColumnInvisible(true)]
    public int LaboratoryId { get; set; }

    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), "Name")]
    public string? LaboratoryName { get; set; }

    /// <summary>
    /// Nullable, so an entry can stay unmatched to any gauge; GaugeName follows this id.
    /// </summary>
    [Display(Name = "Оборудование")]
    [Source(typeof(GaugeModel), nameof(GaugeModel.Id), nameof(GaugeModel.Name))]
    [ColumnInvisible(true)]
    public int? GaugeId { get; set; }

    [Display(Name = "Оборудование")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(GaugeId), "Name")]
    public string? GaugeName { get; set; }

    /// <summary>
    /// Both numbers are optional strings of at most 100 characters, so either, both or neither may
    /// be filled.
    /// </summary>
    [Display(Name = "Инв. номер")]
    [StringLength(100)]
    public string? InventoryNumber { get; set; }

    [Display(Name = "Зав. номер")]
    [StringLength(100)]
    public string? FactoryNumber { get; set; }
}
