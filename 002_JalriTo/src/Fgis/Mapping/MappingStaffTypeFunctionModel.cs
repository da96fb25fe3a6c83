using JalriTo.Laboratory;

namespace JalriTo.Fgis.Mapping;

/// <summary>
/// The FGIS function of the signers of one signature type; signers of types without one are not
/// sent to FGIS.
/// </summary>
[Display(Name = "ФГИС Типы подписи и функции")]
[Table("map_staff_type_fgis_functions")]
[MenuPath("RefMenu|ФГИС", caption: "Типы подписи и ФГИС функции")]
[UseView]
public class MappingStaffTypeFunctionModel : BaseModel
{
    [Display(Name = "Тип подписи")]
    [EnumDataType(typeof(StaffPlanType))]
    public StaffPlanType StaffType { get; set; }

    [Display(Name = "ФГИС Функция")]
    [Required]
    [Source(typeof(FgisEmployeeFunctionModel))]
    [ColumnInvisible(true)]
    public int FgisEmployeeFunctionId { get; set; }

    [Display(Name = "ФГИС Функция")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisEmployeeFunctionId))]
    public string? FgisEmployeeFunctionName { get; set; }
}
