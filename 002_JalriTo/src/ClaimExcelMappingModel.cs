namespace JalriTo;

/// <summary>
/// A saved markup of a claims Excel file, found again by the file's header key.
/// </summary>
[Display(Name = "Разметки файлов заявок")]
[Table("claims_excel_mappings")]
public class ClaimExcelMappingModel : BaseModel
{
    [Display(Name = "Ключ заголовка")]
    [Required]
    public string? HeaderKey { get; set; }

    [Display(Name = "Наименование")]
    [Required]
    [StringLength(300)]
    public string? Name { get; set; }

    [Display(Name = "Тип")]
    [EnumDataType(typeof(ClaimExcelMappingType))]
    public ClaimExcelMappingType Type { get; set; }
}
