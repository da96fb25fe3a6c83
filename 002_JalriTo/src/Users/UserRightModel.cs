namespace JalriTo;

/// <summary>
/// One role of a user; the rows of the current user make UserModel.Roles.
/// </summary>
[Display(Name = "Роли пользователей")]
[Table("users_rights")]
[MenuPath("SettingsMenu|Пользователи", 2, userTypesId: [AccessLevel.SysAdm])]
public class UserRightModel : BaseModel
{
    [Display(Name = "Пользователь")]
    [Required]
    [Source(typeof(UserModel), nameof(UserModel.Id), nameof(UserModel.Name))]
    public int UserId { get; set; }

    [Display(Name = "Роль")]
    [EnumDataType(typeof(UserType))]
    public UserType UserType { get; set; }
}
