namespace JalriTo;

/// <summary>
/// A main-menu item (MenuType is the model type's FullName) shown to a role; MenuTypeName is
/// filled by the service for display.
/// </summary>
[Display(Name = "Видимость меню")]
[Table("users_menus_visible")]
[MenuPath("SettingsMenu|Пользователи", 5, userTypesId: [AccessLevel.SysAdm])]
public class UsersMenuVisibleModel : BaseModel
{
    [Display(Name = "Роль")]
    [EnumDataType(typeof(UserType))]
    public UserType UserType { get; set; }

    [Display(Name = "Тип пункта меню")]
    [Required]
    [StringLength(500)]
    [ColumnInvisible(true)]
    public string? MenuType { get; set; }

    [Display(Name = "Пункт меню")]
    [ReadOnly(true)]
    [NotMapped]
    public string? MenuTypeName { get; set; }

    [Display(Name = "Видимость")]
    public bool Visible { get; set; }
}
