/*
 * Describes the period in which a link to a test indicator applies, and the engine types it
 * applies to, as a change-notifying record mapped to the gosts_indicators_applicable table.
 * IndicatorId and EngineTypes hold the stored values, while IndicatorName and EngineTypesName are
 * read-only, database-computed texts beside them. The period runs from DateBegin to an optional
 * DateEnd, and every setter notifies only on an actual change.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Gosts;
/// <summary>
/// Сроки действия связки ГОСТ-показатель и типы двигателей, к которым применим.
/// </summary>
[Display(Name = "Применимость показателей")]
[Table("gosts_indicators_applicable")]
[UseView]
[MenuPath("RefMenu|Показатели", 5)]
public class TestIndicatorApplicableModel : BaseModel
{
    /// <summary>
    /// Показатель ГОСТ #
    /// </summary>
    [Display(Name = "Показатель #")]
    [Required, Source(typeof(TestIndicatorModel), "Id", "DisplayName")]
    [ColumnInvisible(true)]
    public int IndicatorId { get => _IndicatorId; set { if (_IndicatorId == value) return; _IndicatorId = value; OnPropertyChanged(nameof(IndicatorId)); } }
    int _IndicatorId;

    /// <summary>
    /// Показатель ГОСТ
    /// </summary>
    [Display(Name = "Показатель")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(IndicatorId), "Name")]
    public string IndicatorName { get => _IndicatorName; set { if (_IndicatorName == value) return; _IndicatorName = value; OnPropertyChanged(nameof(IndicatorName)); } }
    /// <summary>
    /// RefSource ties this text to IndicatorId and a Name member; being marked computed, its value
    /// comes from the database rather than from the model.
    /// </summary>
    string _IndicatorName;

    /// <summary>
    /// Типы двигателя #
    /// </summary>
    [Display(Name = "Типы двигателя #")]
    [ColumnInvisible(true)]
    [StringLength(100)]
    public string? EngineTypes { get => _EngineTypes; set { if (_EngineTypes == value) return; _EngineTypes = value; OnPropertyChanged(nameof(EngineTypes)); } }
    /// <summary>
    /// Engine types are stored as one nullable string of at most 100 characters, and no RefSource
    /// pairs this property with EngineTypesName.
    /// </summary>
    string? _EngineTypes;

    /// <summary>
    /// Типы двигателя
    /// </summary>
    [Display(Name = "Типы двигателя")]
    [ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? EngineTypesName { get => _EngineTypesName; set { if (_EngineTypesName == value) return; _EngineTypesName = value; OnPropertyChanged(nameof(EngineTypesName)); } }
    string? _EngineTypesName;

    /// <summary>
    /// Дата начала действия
    /// </summary>
    [Display(Name = "Дата начала действия")]
    [Required]
    [DefaultValueName(value: "Now")]
    public DateTime DateBegin { get => _DateBegin; set { if (_DateBegin == value) return; _DateBegin = value; OnPropertyChanged(nameof(DateBegin)); } }
    DateTime _DateBegin;

    /// <summary>
    /// Дата окончания действия
    /// </summary>
    [Display(Name = "Дата окончания действия")]
    public DateTime? DateEnd { get => _DateEnd; set { if (_DateEnd == value) return; _DateEnd = value; OnPropertyChanged(nameof(DateEnd)); } }
    /// <summary>
    /// A null DateEnd leaves the period without an end; nullable equality treats two nulls as
    /// equal, so clearing an already empty date raises no notification.
    /// </summary>
    DateTime? _DateEnd;
}
