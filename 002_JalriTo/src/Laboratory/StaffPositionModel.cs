/*
 * Lists staff positions as a change-notifying record mapped to the staff_positions table, with a
 * required name and an optional genitive form of it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Laboratory;

/// <summary>
/// Должность сотрудника
/// </summary>
[Display(Name = "Должности сотрудников")]
[Table("staff_positions")]
[MenuPath("RefMenu|Лаборатории", pos: 6)]
public class StaffPositionModel : BaseModel
{
    /// <summary>
    /// Наименование
    /// </summary>
    [Display(Name = "Наименование")]
    [Required, StringLength(300)]
    public string Name { get => _Name; set { if (_Name == value) return; _Name = value; OnPropertyChanged(nameof(Name)); } }
    string _Name;

    /// <summary>
    /// Наименование (род.падеж)
    /// </summary>
    [Display(Name = "Наименование (род.падеж)")]
    [StringLength(300)]
    public string? NameRod { get => _NameRod; set { if (_NameRod == value) return; _NameRod = value; OnPropertyChanged(nameof(NameRod)); } }
    /// <summary>
    /// NameRod is capped at 300 characters like Name, but unlike Name it is nullable and not
    /// Required, so it may be left empty.
    /// </summary>
    string? _NameRod;
}
