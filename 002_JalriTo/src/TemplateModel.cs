/*
 * Protocol template entity mapped to templates. It belongs to one required laboratory and,
 * optionally, to one laboratory address, and it has an optional claim type, a raw vehicle category
 * string, an active flag, a start time and an optional end time. Each of the laboratory id, the
 * address id and the categories has a read-only text companion that the database computes, so a
 * change is made through the id or the raw value. The class-level Policy attribute names
 * LaboratoryId together with LaboratoryPolicy.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Transactions;
using JalriTo.Attributes;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using Attributes=JalriTo.Attributes;

namespace JalriTo;

[Display(Name = "Шаблоны протоколов")]
[Table("templates")]

[MenuPath("RefMenu|Шаблоны",999, false, null, MenuFormType.List, Caption = "Протоколы")]
[UseView]
[Policy(nameof(TemplateModel.LaboratoryId),"LaboratoryPolicy")]
public class TemplateModel : BaseModel
{

    /// <summary>
    /// Required; the Source attribute points it at LaboratoryModel's Id, with Name as its display
    /// field.
    /// </summary>
    [Display(Name = "Лаборатория #")]
    [Required]
    [Source(typeof(LaboratoryModel),nameof(LaboratoryModel.Id),nameof(LaboratoryModel.Name))]
    [ColumnInvisible]
    [DefaultValueName(nameof(LaboratoryId))]
    public int LaboratoryId{ get; set; }

    /// <summary>
    /// Computed by the database and marked read-only; the RefSource attribute ties it to
    /// LaboratoryId and the laboratory Name.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
    public string? LaboratoryName { get; set; }

    /// <summary>
    /// Nullable, so a template can have no address; the Source attribute points it at
    /// LaboratoryAddressModel's Id and Name.
    /// </summary>
    [Display(Name = "Адрес лаборатории #")]
    [Source(typeof(LaboratoryAddressModel), nameof(LaboratoryAddressModel.Id), nameof(LaboratoryAddressModel.Name))]
    [ColumnInvisible]
    [DefaultValueName(nameof(LaboratoryAddressId))]
    public int? LaboratoryAddressId { get; set; }
    
    [Display(Name = "Адрес лаборатории")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryAddressId), nameof(LaboratoryAddressModel.Name))]
    public string? LaboratoryAddressName { get; set; }
    // Наименование шаблона
    [Display(Name = "Наименование")]
    [Required]
    [StringLength(300)]
    public string? Name { get; set; }

    /// <summary>
    /// Nullable, so a template may have no claim type at all.
    /// </summary>
    [Display(Name = "Тип заявки")]
    public ClaimType? ClaimType { get; set; }

    /// <summary>
    /// Stored as one raw string, with CategoriesName as the database-computed text that goes with
    /// it.
    /// </summary>
    [Display(Name = "Категории ТС #")]
    [ColumnInvisible]
    public string? Categories { get; set; }

    [Display(Name ="Категории ТС")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? CategoriesName { get; set; }

    /// <summary>
    /// Required never fails on a non-nullable bool; a new template starts inactive, and Start takes
    /// the local time at which the instance is created.
    /// </summary>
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
