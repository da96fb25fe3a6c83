using JalriTo.Laboratory;
using System.ComponentModel.DataAnnotations;
using JalriTo.Attributes;
using JalriTo;

namespace JalriTo;


/// <summary>
/// Staff names and position text for one staff plan entry. The Tag attributes key each text value.
/// </summary>
public class StaffPlanNames
{
    public int StaffId { get; set; }
    public StaffPlanType StaffType { get; set; }
    public int PositionId { get; set; }

    /// <summary>
    ///  Ссылка на линию, на которой работает специалист
    /// </summary>
    public int? LaboratoryLaneId { get; set; }

    /// <summary>
    /// Дата приёма на работу на должность
    /// </summary>
    public DateTime Start { get; set; }

    /// <summary>
    /// Дата увольнения с должности
    /// </summary>
    public DateTime? Expired { get; set; }

    /// <summary>
    /// Ordering value among a person's entries.
    /// </summary>
    public int Sort { get; set; }

    /// <summary>
    /// Должность
    /// </summary>
    [Tag("pos")]
    [Display(Name = "Должность")]
    public string? Position { get; set; }

    /// <summary>
    /// Должность в родительном падеже
    /// </summary>
    [Tag("pos_rod")]
    [Display(Name = "Должность (род.падеж)")]
    public string? PositionRod { get; set; }

    /// <summary>
    /// Полное ФИО сотрудника
    /// </summary>
    [Tag("name")]
    [Display(Name = "ФИО")]
    public string? NameFull { get; set; }


    /// <summary>
    /// Сокращенное ФИО сотрудника (Фамилия И.О.)
    /// </summary>
    [Tag("name_short")]
    [Display(Name = "Фамилия и инициалы")]
    public string? NameShort { get; set; }


    /// <summary>
    /// Полное ФИО сотрудника в родительном падеже
    /// </summary>
    [Tag("name_rod")]
    [Display(Name = "ФИО (род.падеж)")]
    public string? NameRod { get; set; }

    /// <summary>
    /// Сокращенное ФИО сотрудника в родительном падеже
    /// </summary>
    [Tag("name_short_rod")]
    [Display(Name = "Фамилия и инициалы (род.падеж)")]
    public string? NameShortRod { get; set; }
}
