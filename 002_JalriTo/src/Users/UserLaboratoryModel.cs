/*
 * Joins users to laboratories: each row pairs one user with one laboratory, and each id has a
 * read-only name column beside it that the database computes.
 */
using JalriTo.Laboratory;

namespace JalriTo;

/// <summary>
/// A laboratory a user works in; the rows of the current user make UserModel.Laboratories.
/// </summary>
[Display(Name = "Лаборатории пользователей")]
[Table("users_laboratories")]
[UseView]
[MenuPath("SettingsMenu|Пользователи", 3, userTypesId: [AccessLevel.SysAdm])]
public class UserLaboratoryModel : BaseModel
{
    /// <summary>
    /// UserId and LaboratoryId are both required, non-nullable ints, so a row cannot leave either
    /// one out.
    /// </summary>
    [Display(Name = "Пользователь")]
    [Required]
    [Source(typeof(UserModel), nameof(UserModel.Id), nameof(UserModel.Name))]
    [ColumnInvisible(true)]
    public int UserId { get; set; }

    /// <summary>
    /// Marked as a value produced by the database rather than by the program; RefSource ties it to
    /// UserId and the user's Name.
    /// </summary>
    [Display(Name = "Пользователь")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(UserId), "Name")]
    public string? UserName { get; set; }

    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    [ColumnInvisible(true)]
    public int LaboratoryId { get; set; }

    /// <summary>
    /// The same pairing as UserName, here for LaboratoryId and the laboratory's Name.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), "Name")]
    public string? LaboratoryName { get; set; }
}
