/*
 * Describes one clause of a GOST standard as a change-notifying record mapped to the gost_clauses
 * table, linked to its parent standard by GostId and ordered by Sort. Each setter returns early
 * when the new value equals the stored one, so OnPropertyChanged is called with the property's
 * name only on a real change.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Gosts;

/// <summary>
/// Подпункт ГОСТ на показатели
/// </summary>
[Display(Name = "Подпункты ГОСТ")]
[Table("gost_clauses")]
[UseView]
[MenuPath("RefMenu|Показатели", pos: 2)]
public class GostClauseModel : BaseModel
{
    /// <summary>
    /// ГОСТ #
    /// </summary>
    [Display(Name = "ГОСТ #")]
    [Source(typeof(GostModel), "Id", "Code")]
    [ColumnInvisible(true)]
    [Required]
    public int GostId { get => _GostId; set { if (_GostId == value) return; _GostId = value; OnPropertyChanged(nameof(GostId)); } }
    int _GostId;

    /// <summary>
    /// ГОСТ
    /// </summary>
    [Display(Name = "ГОСТ")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(GostId), nameof(GostModel.Name))]
    public string GostName { get => _GostName; set { if (_GostName == value) return; _GostName = value; OnPropertyChanged(nameof(GostName)); } }
    /// <summary>
    /// GostName is declared read-only and database-computed, and its RefSource pairs it with GostId
    /// and GostModel.Name.
    /// </summary>
    string _GostName;

    /// <summary>
    /// Подпункт
    /// </summary>
    [Display(Name = "Подпункт")]
    [Required, StringLength(300)]
    public string Code { get => _Code; set { if (_Code == value) return; _Code = value; OnPropertyChanged(nameof(Code)); } }
    /// <summary>
    /// Required rejects null, empty and whitespace-only codes, and StringLength caps the code at
    /// 300 characters.
    /// </summary>
    string _Code;

    /// <summary>
    /// Код сортировки
    /// </summary>
    [Display(Name = "Код сортировки")]
    [Required]
    public int Sort { get => _Sort; set { if (_Sort == value) return; _Sort = value; OnPropertyChanged(nameof(Sort)); } }
    int _Sort;
}
