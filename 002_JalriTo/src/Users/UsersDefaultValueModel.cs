using JalriTo.Laboratory;

namespace JalriTo;

/// <summary>
/// The current user's defaults for new records; a property here is found by the name given in
/// DefaultValueName.
/// </summary>
[Display(Name = "Значения по умолчанию")]
[Table("users_default_values")]
[MenuPath("SettingsMenu", formType: MenuFormType.Record)]
public class UsersDefaultValueModel : BaseModel
{
    /// <summary>
    /// Always the current user; the service sets it on save.
    /// </summary>
    [Display(Name = "Пользователь")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [ColumnInvisible(true)]
    public int UserId { get; set; }

    [Display(Name = "Линия лаборатории")]
    [Source(typeof(LaboratoryLaneModel), nameof(LaboratoryLaneModel.Id), nameof(LaboratoryLaneModel.DisplayName))]
    public int? LaboratoryLaneId { get; set; }
}
