namespace JalriTo;

/// <summary>
/// Rights of a role on one model type (ObjectType is the type's FullName); ObjectTypeName is filled
/// by the service for display.
/// </summary>
[Display(Name = "Права ролей")]
[Table("users_roles_rights")]
[MenuPath("SettingsMenu|Пользователи", 4, userTypesId: [AccessLevel.SysAdm])]
public class UserRoleRightModel : BaseModel
{
    [Display(Name = "Роль")]
    [EnumDataType(typeof(UserType))]
    public UserType UserType { get; set; }

    [Display(Name = "Тип объекта")]
    [Required]
    [StringLength(500)]
    [ColumnInvisible(true)]
    public string? ObjectType { get; set; }

    [Display(Name = "Объект")]
    [ReadOnly(true)]
    [NotMapped]
    public string? ObjectTypeName { get; set; }

    [Display(Name = "Чтение")]
    public bool HasRead { get; set; }

    [Display(Name = "Запись")]
    public bool HasWrite { get; set; }

    [Display(Name = "Удаление")]
    public bool HasDelete { get; set; }

    [Display(Name = "Проведение")]
    public bool HasDoc { get; set; }
}
