/*
 * Describes a GOST standard as a change-notifying record mapped to the gosts table, with a code,
 * an optional name, a sort key and a validity period from Start to an optional Expired. Every
 * setter compares the new value with the stored one first and calls OnPropertyChanged only when
 * they differ.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Gosts;
[Display(Name = "ГОСТ")]
[Table("gosts")]
[UseView]
[MenuPath("RefMenu|Показатели", 1)]
public class GostModel : BaseModel
{
    /// <summary>
    /// Код
    /// </summary>
    [Display(Name = "Код")]
    [Required, StringLength(100)]
    public string Code { get => _Code; set { if (_Code == value) return; _Code = value; OnPropertyChanged(nameof(Code)); } }
    string _Code;

    /// <summary>
    /// Наименование
    /// </summary>
    [Display(Name = "Наименование")]
    [StringLength(500)]
    public string? Name { get => _Name; set { if (_Name == value) return; _Name = value; OnPropertyChanged(nameof(Name)); } }
    string? _Name;

    /// <summary>
    /// Код сортировки
    /// </summary>
    [Display(Name = "Код сортировки")]
    [Required]
    public int Sort { get => _Sort; set { if (_Sort == value) return; _Sort = value; OnPropertyChanged(nameof(Sort)); } }
    int _Sort;

    /// <summary>
    /// Дата начала действия
    /// </summary>
    [Display(Name = "Дата начала действия")]
    [DefaultValueName(value: "Now")]
    [Required]
    public DateTime Start { get => _Start; set { if (_Start == value) return; _Start = value; OnPropertyChanged(nameof(Start)); } }
    /// <summary>
    /// DateTime equality compares ticks only, so assigning the same instant with a different Kind
    /// counts as unchanged and raises no notification.
    /// </summary>
    DateTime _Start;

    /// <summary>
    /// Дата окончания действия
    /// </summary>
    [Display(Name = "Дата окончания действия")]
    public DateTime? Expired { get => _Expired; set { if (_Expired == value) return; _Expired = value; OnPropertyChanged(nameof(Expired)); } }
    DateTime? _Expired;

    /// <summary>
    /// Действует
    /// </summary>
    [Display(Name = "Действует")]
    [Required]
    public bool IsActive { get => _IsActive; set { if (_IsActive == value) return; _IsActive = value; OnPropertyChanged(nameof(IsActive)); } }
    /// <summary>
    /// The initializer makes a new record start active without passing through the setter, so no
    /// change notification is raised for it.
    /// </summary>
    bool _IsActive = true;
}
