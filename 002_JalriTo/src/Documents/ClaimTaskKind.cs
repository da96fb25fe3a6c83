/*
 * Claim task kinds with Display labels. The first three take 0 to 2 and Прочее is pinned at 9, so
 * 3 to 8 are free.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Documents;

public enum ClaimTaskKind
{
    [Display(Name = "Расхождение в данных")]
    РасхождениеВДанных,
    [Display(Name = "Неполный комплект")]
    НеполныйКомплект,
    [Display(Name = "Письмо не разобрано")]
    ПисьмоНеРазобрано,
    [Display(Name = "Прочее")]
    Прочее = 9
}
