/*
 * Pairs a laboratory with an FGIS norm document, both required, and shows each through a read-only
 * name that the database computes.
 */
using JalriTo.Laboratory;

namespace JalriTo.Fgis.Mapping;

/// <summary>
/// An FGIS norm document that goes with the protocols of a laboratory.
/// </summary>
[Display(Name = "ФГИС Нормативные документы лабораторий")]
[Table("map_norm_docs")]
[MenuPath("RefMenu|ФГИС", caption: "Нормативные документы лабораторий")]
[UseView]
public class MappingNormDocModel : BaseModel
{
    /// <summary>
    /// Non-nullable, so every row names one laboratory.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [Required]
    [Source(typeof(LaboratoryModel))]
    [ColumnInvisible(true)]
    public int LaboratoryId { get; set; }

    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId))]
    public string? LaboratoryName { get; set; }

    /// <summary>
    /// Source names only the type, with no id or display member, the same form the laboratory's
    /// Source uses.
    /// </summary>
    [Display(Name = "ФГИС Нормативный документ")]
    [Required]
    [Source(typeof(FgisNormDocModel))]
    [ColumnInvisible(true)]
    public int FgisNormDocId { get; set; }

    /// <summary>
    /// Like LaboratoryName, its RefSource gives just the id property and no column name.
    /// </summary>
    [Display(Name = "ФГИС Нормативный документ")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisNormDocId))]
    public string? FgisNormDocName { get; set; }
}
