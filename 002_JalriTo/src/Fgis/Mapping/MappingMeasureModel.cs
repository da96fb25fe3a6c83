/*
 * Each setting in a mapping row has an id column, hidden in the list, and a read-only name column
 * computed by the database. For the measure, unit, norm document and method, a bool and a free
 * text sit beside the id. MapMeasureModel exposes the StartDate and EndDate names as constants
 * taken by nameof, so a rename of either property changes them too.
 */
using JalriTo.Gosts;
using JalriTo.Laboratory;

namespace JalriTo.Fgis.Mapping;

/// <summary>
/// What is sent to FGIS for a protocol indicator at a laboratory address: the FGIS measure, unit,
/// norm document and method, or custom texts where FGIS has none. Applies from StartDate to
/// EndDate (null is open) to the claim types listed in ClaimTypes (blank is all).
/// </summary>
[Display(Name = "Выгружаемые показатели испытаний")]
[Table("map_measures")]
[MenuPath("RefMenu|ФГИС")]
[UseView]
public class MappingMeasureModel : BaseModel
{
    /// <summary>
    /// Optional; Source shows TestIndicatorModel.DisplayName, and IndicatorName reads the same
    /// DisplayName column.
    /// </summary>
    [Display(Name = "Показатель протокола")]
    [Source(typeof(TestIndicatorModel), nameof(TestIndicatorModel.Id), nameof(TestIndicatorModel.DisplayName))]
    [ColumnInvisible(true)]
    public int? IndicatorId { get; set; }

    [Display(Name = "Показатель протокола")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(IndicatorId), "DisplayName")]
    public string? IndicatorName { get; set; }

    /// <summary>
    /// Required and non-nullable; its starting value is the default named LaboratoryAddressId, just
    /// as StartDate's is the one named Now.
    /// </summary>
    [Display(Name = "Адрес лаборатории")]
    [Required]
    [Source(typeof(LaboratoryAddressModel), nameof(LaboratoryAddressModel.Id), nameof(LaboratoryAddressModel.Name))]
    [ColumnInvisible(true)]
    [DefaultValueName("LaboratoryAddressId")]
    public int LaboratoryAddressId { get; set; }

    [Display(Name = "Адрес лаборатории")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryAddressId), "Name")]
    public string? LaboratoryAddressName { get; set; }

    /// <summary>
    /// Not nullable; a row where nothing is chosen takes the enum's zero value.
    /// </summary>
    [Display(Name = "Вид протокола")]
    [EnumDataType(typeof(MeasureProtocolType))]
    public MeasureProtocolType ProtocolType { get; set; }

    /// <summary>
    /// Required, non-nullable and started from the default named Now; EndDate has no default.
    /// </summary>
    [Display(Name = "Дата начала")]
    [Required]
    [DefaultValueName("Now")]
    public DateTime StartDate { get; set; }

    [Display(Name = "Дата окончания")]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Comma list of ClaimType numbers, e.g. "0,1".
    /// </summary>
    [Display(Name = "Типы заявок")]
    [ColumnInvisible(true)]
    public string? ClaimTypes { get; set; }

    /// <summary>
    /// NotMapped, so it is neither loaded from nor saved to map_measures; any code that shows it
    /// must set it itself.
    /// </summary>
    [Display(Name = "Типы заявок")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [NotMapped]
    public string? ClaimTypesName { get; set; }

    /// <summary>
    /// May hold {{tag}} placeholders.
    /// </summary>
    [Display(Name = "Значение")]
    public string? Value { get; set; }

    /// <summary>
    /// Source here names only FgisMeasureModel, with no id or display member; the three other FGIS
    /// groups below use the same form.
    /// </summary>
    [Display(Name = "ФГИС Показатель")]
    [Source(typeof(FgisMeasureModel))]
    [ColumnInvisible(true)]
    public int? FgisMeasureId { get; set; }

    [Display(Name = "ФГИС Показатель")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisMeasureId), "Name")]
    public string? FgisMeasureName { get; set; }

    /// <summary>
    /// The flag and CustomMeasure are separate columns from FgisMeasureId, and nothing in this
    /// model keeps them consistent, so the code that fills a row decides which of them applies.
    /// </summary>
    [Display(Name = "Отсутствует показатель")]
    public bool HasCustomMeasure { get; set; }

    [Display(Name = "Отсутствующий показатель")]
    public string? CustomMeasure { get; set; }

    [Display(Name = "ФГИС Единица измерения")]
    [Source(typeof(FgisUnitModel))]
    [ColumnInvisible(true)]
    public int? FgisUnitId { get; set; }

    [Display(Name = "ФГИС Единица измерения")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisUnitId), "Name")]
    public string? FgisUnitName { get; set; }

    /// <summary>
    /// The same flag and text pair for the unit, beside FgisUnitId.
    /// </summary>
    [Display(Name = "Отсутствует единица измерения")]
    public bool HasCustomMark { get; set; }

    [Display(Name = "Отсутствующая единица измерения")]
    public string? CustomMark { get; set; }

    [Display(Name = "ФГИС Методика")]
    [Source(typeof(FgisNormDocModel))]
    [ColumnInvisible(true)]
    public int? FgisNormDocId { get; set; }

    [Display(Name = "ФГИС Методика")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisNormDocId), "Name")]
    public string? FgisNormDocName { get; set; }

    /// <summary>
    /// The same pair for the norm document, beside FgisNormDocId.
    /// </summary>
    [Display(Name = "Отсутствует методика")]
    public bool HasCustomNormDoc { get; set; }

    [Display(Name = "Отсутствующая методика")]
    public string? CustomNormDoc { get; set; }

    [Display(Name = "ФГИС Метод")]
    [Source(typeof(FgisTestingMethodModel))]
    [ColumnInvisible(true)]
    public int? FgisMethodikId { get; set; }

    [Display(Name = "ФГИС Метод")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(FgisMethodikId), "Name")]
    public string? FgisMethodikName { get; set; }

    /// <summary>
    /// The same pair for the method, beside FgisMethodikId.
    /// </summary>
    [Display(Name = "Отсутствует метод")]
    public bool HasCustomMethodik { get; set; }

    [Display(Name = "Отсутствующий метод")]
    public string? CustomMethodik { get; set; }
}

/// <summary>
/// map_measures column names as the FGIS draft query writes them.
/// </summary>
public static class MapMeasureModel
{
    /// <summary>
    /// Equals "StartDate"; nameof keeps it in step with the property name.
    /// </summary>
    public const string StartDate = nameof(MappingMeasureModel.StartDate);
    /// <summary>
    /// Equals "EndDate" by the same rule.
    /// </summary>
    public const string EndDate = nameof(MappingMeasureModel.EndDate);
}
