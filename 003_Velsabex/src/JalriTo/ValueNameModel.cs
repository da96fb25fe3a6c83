/*
 * Pair of string name and value, both labelled for grid display.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

public class ValueNameModel
{
    [Display(Name = "Наименование")]
    public string? Name { get; set; }

    [Display(Name = "Значение")]
    public string? Value { get; set; }
}
