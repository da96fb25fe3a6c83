/*
 * Check severities Запрет (0) and Предупреждение (1). Error and Warning alias them and repeat the
 * same Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

public enum CheckDocSeverity
{
    [Display(Name = "Запрет")]
    Запрет,

    [Display(Name = "Предупреждение")]
    Предупреждение,

    [Display(Name = "Запрет")]
    Error = Запрет,

    [Display(Name = "Предупреждение")]
    Warning = Предупреждение
}
