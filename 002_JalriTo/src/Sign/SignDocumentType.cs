/*
 * Document kinds for signing. The values 21, 22, 25, 27, 32, 33 and 35 equal those of FileType's
 * ШаблонЗаявка, ШаблонРешение, ШаблонСБКТС, ШаблонПИ, ШаблонПриложениеКЗаявке,
 * ШаблонАктПриемаПередачи and ШаблонПервичнаяЗапись, while Фото stands apart at 1000.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

/// <summary>
/// No member has 0, so an unset field holds a value outside the named set.
/// </summary>
public enum SignDocumentType
{
    [Display(Name = "Заявка")]
    Заявка = 21,
    [Display(Name = "Решение")]
    Решение = 22,
    [Display(Name = "СБКТС")]
    СБКТС = 25,
    [Display(Name = "Протокол испытаний")]
    ПротоколИспытаний = 27,
    [Display(Name = "Приложение к заявке")]
    ПриложениеКЗаявке = 32,
    [Display(Name = "Акт приема-передачи")]
    АктПриемаПередачи = 33,
    [Display(Name = "Первичная запись")]
    ПервичнаяЗапись = 35,
    [Display(Name = "Фото")]
    Фото = 1000,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    [Display(Name = "Акт приема-передачи")]
    Explication = АктПриемаПередачи,
    [Display(Name = "Первичная запись")]
    Minutes = ПервичнаяЗапись,
    [Display(Name = "Решение")]
    SignedQuestion = Решение,
    [Display(Name = "Заявка")]
    Review = Заявка,
    [Display(Name = "Приложение к заявке")]
    ReviewAppendix = ПриложениеКЗаявке,
    [Display(Name = "Первичная запись")]
    СуммарныйПротокол = ПервичнаяЗапись,
    [Display(Name = "Фото")]
    Photo = Фото,
    [Display(Name = "Протокол испытаний")]
    DelayReasonProtocol = ПротоколИспытаний,
    [Display(Name = "Протокол испытаний")]
    ResultForm = ПротоколИспытаний,
    [Display(Name = "СБКТС")]
    ReviewRegulatory = СБКТС,
    [Display(Name = "Протокол испытаний")]
    ПрошитыйФайл = ПротоколИспытаний
}
