/*
 * Pairs a property path with its readable name; the lookup editor below stores the path and shows
 * the name.
 */
using JalriTo;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace JalriTo;

public class ClassPropertyDisplayName
{
    [Display(Name = "Наименование")]
    public string? DisplayName { get; set; }

    [Display(Name = "Путь")]
    public string? ClassProperty { get; set; }

}
