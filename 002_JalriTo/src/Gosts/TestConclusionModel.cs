/*
 * Holds the text of a conformity conclusion and its sort key as a change-notifying record mapped
 * to the test_conclusions table; each setter notifies only when the value actually changes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Gosts;
/// <summary>
/// Заключения о соответствии требованиям ГОСТ
/// </summary>
[Display(Name = "Заключения о соответствии")]
[Table("test_conclusions")]
[UseView]
[MenuPath("RefMenu|Показатели", 5)]
public class TestConclusionModel : BaseModel
{
    /// <summary>
    /// Текст заключения
    /// </summary>
    [Display(Name = "Текст заключения")]
    [Required]
    [UseMemo]
    public string Text { get => _Text; set { if (_Text == value) return; _Text = value; OnPropertyChanged(nameof(Text)); } }
    /// <summary>
    /// Required rejects null, empty or whitespace-only text; no length limit is declared for it.
    /// </summary>
    string _Text;

    /// <summary>
    /// Код сортировки
    /// </summary>
    [Display(Name = "Код сортировки")]
    [Required]
    public int Sort { get => _Sort; set { if (_Sort == value) return; _Sort = value; OnPropertyChanged(nameof(Sort)); } }
    int _Sort;
}
