/*
 * Maps users_rights rows, each pairing a user with one UserType, to a list in the users settings
 * menu that is limited to the administrator user type.
 */
namespace JalriTo;

/// <summary>
/// One role of a user; the rows of the current user make UserModel.Roles.
/// </summary>
[Display(Name = "Роли пользователей")]
[Table("users_rights")]
[UseView]
[MenuPath("SettingsMenu|Пользователи", 2, userTypesId: [AccessLevel.SysAdm])]
public class UserRightModel : BaseModel
{
    /// <summary>
    /// Hidden from grid columns; UserName shows the chosen user instead.
    /// </summary>
    [Display(Name = "Пользователь")]
    [Required]
    [Source(typeof(UserModel), nameof(UserModel.Id), nameof(UserModel.Name))]
    [ColumnInvisible(true)]
    public int UserId { get; set; }

    /// <summary>
    /// Computed, read-only display of the Name of the user that UserId points to.
    /// </summary>
    [Display(Name = "Пользователь")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(UserId), "Name")]
    public string? UserName { get; set; }

    [Display(Name = "Роль")]
    [EnumDataType(typeof(UserType))]
    public UserType UserType { get; set; }
}
