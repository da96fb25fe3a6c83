/*
 * Blank template entity mapped to templates_blanks, tied to one laboratory through LaboratoryId,
 * which also names the LaboratoryPolicy attribute on the class. It adds a required blank type, a
 * name of at most 300 characters, an active flag that starts false, a start time set to the moment
 * of creation, and an optional end time. The laboratory name is a database-computed companion of
 * the id.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Laboratory;
using Attributes=JalriTo.Attributes;

namespace JalriTo;

[Display(Name = "Шаблоны для бланков")]
[Table("templates_blanks")]

[MenuPath("RefMenu|Шаблоны",999, false, null, MenuFormType.List, Caption="Бланки")]
[UseView]
[Policy(nameof(TemplateBlankModel.LaboratoryId),"LaboratoryPolicy")]
public class TemplateBlankModel:BaseModel
{
    /// <summary>
    /// The Source attribute points this id at LaboratoryModel's Id, with Name as its display field.
    /// </summary>
    [Display(Name = "Лаборатория #")]
    [Required]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    [ColumnInvisible]
    [DefaultValueName(nameof(LaboratoryId))]
    public int LaboratoryId{ get; set; }

    /// <summary>
    /// Marked as computed by the database, so this model only reads it; the RefSource attribute
    /// links it to LaboratoryId and the laboratory Name.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
    public string? LaboratoryName { get; set; }

    // Вид бланков
    [Display(Name = "Вид бланков")]
    [Required]
    [EnumDataType(typeof(BlankType))]
    public BlankType BlankType { get; set; }

    // Наименование шаблона
    [Display(Name = "Наименование")]
    [Required]
    [StringLength(300)]
    public string? Name { get; set; }

    // Используется
    [Display(Name = "Используется")]
    [Required]
    public bool IsActive { get; set; } = false;

    /// <summary>
    /// Начало действия
    /// </summary>
    [Display(Name = "Начало действия")]
    [Required]
    public DateTime Start { get; set; } = DateTime.Now;

    /// <summary>
    /// Конец действия
    /// </summary>
    [Display(Name = "Срок действия")]
    public DateTime? Expired { get; set; }
}
