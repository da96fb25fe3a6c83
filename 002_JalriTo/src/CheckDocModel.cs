using JalriTo.Interfaces;
using JalriTo.Laboratory;

namespace JalriTo;

/// <summary>
/// A user check of a document: C# code compiled by Roslyn that returns a message when the document
/// fails. Read through check_docs_vw; VersionSeq is kept by the database.
/// </summary>
[Display(Name = "Проверки документов")]
[Table("check_docs")]
[UseView]
[MenuPath("SettingsMenu")]
public class CheckDocModel : BaseModel, IRoslynExpression
{
    [Display(Name = "Наименование")]
    [Required]
    [StringLength(300)]
    public string Name { get; set; } = "";

    [Display(Name = "Описание")]
    public string? Description { get; set; }

    [Display(Name = "Выражение")]
    [ColumnInvisible(true)]
    public string Expression { get; set; } = "";

    [Display(Name = "Активна")]
    public bool IsActive { get; set; }

    [Display(Name = "Документ")]
    [EnumDataType(typeof(CheckDocType))]
    public CheckDocType DocType { get; set; }

    [Display(Name = "Критичность")]
    [EnumDataType(typeof(CheckDocSeverity))]
    public CheckDocSeverity Severity { get; set; }

    /// <summary>
    /// Null applies the check to every laboratory.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [Source(typeof(LaboratoryModel), nameof(LaboratoryModel.Id), nameof(LaboratoryModel.Name))]
    public int? LaboratoryId { get; set; }

    [Display(Name = "Дата начала")]
    [Required]
    [DefaultValueName("Now")]
    public DateTime Start { get; set; }

    [Display(Name = "Дата окончания")]
    public DateTime? Expired { get; set; }

    [Display(Name = "Порядок")]
    public int Sort { get; set; }

    [Display(Name = "Версия")]
    [ColumnInvisible(true)]
    [PropertyInvisible(true)]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int VersionSeq { get; set; }
}
