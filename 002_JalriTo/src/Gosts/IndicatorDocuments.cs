/*
 * Document filter: Все (0) has no Display label, while the other two, 1 and 2, do.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Gosts;

public enum IndicatorDocuments
{
    Все,
    [Display(Name = "Протокол испытаний")]
    ПротоколИспытаний,
    [Display(Name = "Протокол первичных записей")]
    ПротоколПервичныхЗаписей
}
