namespace JalriTo;

/// <summary>
/// One marked cell (column and row) of a mapping and the ClaimExcelModel property it fills.
/// </summary>
[Display(Name = "Ячейки разметки файлов заявок")]
[Table("claims_excel_mappings_items")]
public class ClaimExcelMappingItemModel : BaseModel
{
    [Display(Name = "Разметка")]
    [Required]
    [Source(typeof(ClaimExcelMappingModel), nameof(ClaimExcelMappingModel.Id), nameof(ClaimExcelMappingModel.Name))]
    public int ClaimExcelMappingId { get; set; }

    [Display(Name = "Колонка")]
    public int ColumnIndex { get; set; }

    [Display(Name = "Строка")]
    public int RowIndex { get; set; }

    [Display(Name = "Заголовок")]
    public string? HeaderName { get; set; }

    [Display(Name = "Свойство")]
    [Required]
    [StringLength(128)]
    public string? PropertyName { get; set; }
}
