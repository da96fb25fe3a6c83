using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

/// <summary>
/// Значения комбоБокса
/// </summary>
public class IdComboValueModel
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    [Browsable(false)]
    public int Id { get; set; }

    /// <summary>
    /// Название
    /// </summary>
    [Display(Name = "Значение")]
    public string? Name { get; set; }

    /// <summary>
    /// Архив
    /// </summary>
    [Browsable(false)]
    public bool IsArchive { get; set; }
}
