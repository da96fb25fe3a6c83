namespace JalriTo;

/// <summary>
/// A user is a SQL Server login (Login = SUSER_SNAME()). Roles, Menus, Laboratories and Rights are
/// filled by the program at start-up and are not columns of users.
/// </summary>
[Display(Name = "Пользователи")]
[Table("users")]
[MenuPath("SettingsMenu|Пользователи", 1, userTypesId: [AccessLevel.SysAdm])]
public class UserModel : BaseModel
{
    [Display(Name = "Логин")]
    [Required]
    [StringLength(128)]
    public string? Login { get; set; }

    /// <summary>
    /// Passed to dbo.user_add / dbo.user_change_password only; never stored in users.
    /// </summary>
    [Display(Name = "Пароль")]
    [PasswordPropertyText(true)]
    [ColumnInvisible(true)]
    [NotMapped]
    public string? Password { get; set; }

    [Display(Name = "Имя")]
    [Required]
    [StringLength(300)]
    public string? Name { get; set; }

    [Display(Name = "Тип")]
    [EnumDataType(typeof(UserType))]
    public UserType Type { get; set; }

    /// <summary>
    /// Set by dbo.user_disable through the list form's lock buttons.
    /// </summary>
    [Display(Name = "Заблокирован")]
    [ReadOnly(true)]
    public bool Locked { get; set; }

    [Display(Name = "Показывать уведомления")]
    public bool ShowAlerts { get; set; }

    [Browsable(false)]
    [NotMapped]
    public HashSet<UserType> Roles { get; set; } = [];

    [Browsable(false)]
    [NotMapped]
    public List<UsersMenuVisibleModel> Menus { get; set; } = [];

    [Browsable(false)]
    [NotMapped]
    public List<int> Laboratories { get; set; } = [];

    [Browsable(false)]
    [NotMapped]
    public Dictionary<Type, UserRoleRightModel> Rights { get; set; } = [];
}
