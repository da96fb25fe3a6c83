/*
 * Records one load applied under a checklist, linking a DocChecklistModel and a GaugeModel row in
 * doc_checklists_loads. Setters raise OnChanged only on a real change, and the gauge name and
 * weight are database-computed, read-only values.
 */
using JalriTo.Attributes;
using JalriTo.Laboratory;

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Documents;

/// <summary>
/// Применённый груз документа «Чек‑лист».
/// </summary>
[Display(Name = "Применённый груз")]
[Table("doc_checklists_loads")]
[UseView]
public class DocChecklistLoadModel : BaseModel
{
    /// <summary>
    /// Required key of the owning checklist; as an int it is 0 until set.
    /// </summary>
    private int checklistId;
    [Display(Name = "Чек-лист #"), Required, ColumnInvisible]
    [Source(typeof(DocChecklistModel), "Id", "Name")]
    public int ChecklistId { get => checklistId; set { if (checklistId == value) { return; } checklistId = value; OnChanged(nameof(ChecklistId)); } }

    /// <summary>
    /// Required key of the gauge used as the load; Source uses nameof, so renaming GaugeModel
    /// members keeps it in step.
    /// </summary>
    private int gaugeId;
    [Display(Name = "Груз #"), Required, ColumnInvisible]
    [Source(typeof(GaugeModel), nameof(GaugeModel.Id), nameof(GaugeModel.Name))]
    public int GaugeId { get => gaugeId; set { if (gaugeId == value) { return; } gaugeId = value; OnChanged(nameof(GaugeId)); } }

    /// <summary>
    /// Mirrors the gauge's Name through GaugeId and is not written back.
    /// </summary>
    private string gaugeName;
    [Display(Name = "Груз")]
    [ReadOnly(true), PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(GaugeId), nameof(GaugeModel.Name))]
    public string GaugeName { get => gaugeName; set { if (String.Equals(gaugeName, value, StringComparison.Ordinal)) { return; } gaugeName = value; OnChanged(nameof(GaugeName)); } }

    /// <summary>
    /// Whole kilograms as an int, computed by the database; 0 until a saved row is read back.
    /// </summary>
    private int weightKg = 0;
    [Display(Name = "Вес, кг")]
    [ReadOnly(true), PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int WeightKg { get => weightKg; set { if (weightKg == value) { return; } weightKg = value; OnChanged(nameof(WeightKg)); } }
}
