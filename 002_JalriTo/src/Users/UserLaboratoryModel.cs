using JalriTo.Laboratory;

namespace JalriTo;

/// <summary>
/// A laboratory a user works in; the rows of the current user make UserModel.Laboratories.
/// </summary>
[Display(Name = "Лаборатории пользователей")]
[Table("users_laboratories")]
[MenuPath("SettingsMenu|Пользователи", 3, userTypesId: [AccessLevel.SysAdm])]
public class UserLaboratoryModel : BaseModel
{
    [Display(Name = "Пользователь")]
    [Required]
    [Source(typeof(UserModel), nameof(UserModel.Id), nameof(UserModel.Name))]
    public int UserId { get; set; }

    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    public int LaboratoryId { get; set; }
}
