namespace JalriTo;

using JalriTo;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Модель кода и наименования
/// </summary>
public class CodeNameModel : BaseModel
{
    /// <summary>
    /// Код
    /// </summary>
    [Display(Name = "Код")]
    public string? Code { get; set; }

    /// <summary>
    /// Наименование
    /// </summary>
    [Display(Name = "Наименование")]
    public string? Name { get; set; }

}
