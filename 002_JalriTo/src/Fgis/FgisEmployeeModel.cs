using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// An employee of a laboratory as registered in FGIS.
/// </summary>
[Display(Name = "ФГИС Сотрудники")]
[Table("fgis_employees")]
public class FgisEmployeeModel : FgisBaseModel
{
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    public int LaboratoryId { get; set; }
}
