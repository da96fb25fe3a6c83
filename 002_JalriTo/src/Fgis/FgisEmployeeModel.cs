/*
 * Adds to the FGIS base fields the laboratory that the employee belongs to, held as an id with a
 * matching name column.
 */
using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// An employee of a laboratory as registered in FGIS.
/// </summary>
[Display(Name = "ФГИС Сотрудники")]
[Table("fgis_employees")]
[MenuPath("RefMenu|ФГИС", caption: "Сотрудники")]
[UseView]
public class FgisEmployeeModel : FgisBaseModel
{
    /// <summary>
    /// Required and non-nullable, so every employee row names one laboratory.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    [ColumnInvisible(true)]
    public int LaboratoryId { get; set; }

    /// <summary>
    /// Produced by the database for the id that RefSource names and read-only in the form; unlike
    /// FgisEquipmentModel, no column name is passed here.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId))]
    public string? LaboratoryName { get; set; }
}
