/*
 * Links an FGIS employee to an optional staff member and a role type, each id with a read-only
 * name beside it that the database computes.
 */
using JalriTo.Laboratory;

namespace JalriTo.Fgis;

/// <summary>
/// The FGIS position (FgisId, Name) of an FGIS employee, tied to a staff member and the staff role
/// it signs in.
/// </summary>
[Display(Name = "ФГИС Должности сотрудников")]
[Table("fgis_employee_roles")]
[MenuPath("RefMenu|ФГИС", caption: "Роли сотрудников")]
[UseView]
public class FgisEmployeeRoleModel : FgisBaseModel
{
    /// <summary>
    /// Required and non-nullable, unlike StaffId, so each row belongs to exactly one FGIS employee.
    /// </summary>
    [Display(Name = "Сотрудник ФГИС")]
    [Required]
    [Source(typeof(FgisEmployeeModel), nameof(FgisEmployeeModel.Id), nameof(FgisEmployeeModel.Name))]
    [ColumnInvisible(true)]
    public int FgisEmployeeId { get; set; }

    [Display(Name = "Сотрудник ФГИС")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisEmployeeId))]
    public string? FgisEmployeeName { get; set; }

    /// <summary>
    /// Nullable, so a row may name no staff member; StaffName then has no id to follow.
    /// </summary>
    [Display(Name = "Сотрудник")]
    [Source(typeof(StaffModel), nameof(StaffModel.Id), nameof(StaffModel.Name))]
    [ColumnInvisible(true)]
    public int? StaffId { get; set; }

    [Display(Name = "Сотрудник")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(StaffId))]
    public string? StaffName { get; set; }

    /// <summary>
    /// Not nullable: a row saved without a choice keeps the enum's zero value rather than an empty
    /// one.
    /// </summary>
    [Display(Name = "Роль")]
    [EnumDataType(typeof(StaffPlanType))]
    public StaffPlanType StaffType { get; set; }
}
