using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters
{
    /// <summary>
    /// The first eleven members run 0..10, from Константа to Вычисляемый. Изображение = 11 and
    /// Факсимиле = 12. Предопределенный is pinned at 99, so new members added before it continue
    /// from 13.
    /// </summary>
    public enum SourceType
    {
        Константа,
        [Display(Name = "Справочник Марки")]
        СправочникМарки,
        [Display(Name = "Справочник Модели")]
        СправочникМодели,
        [Display(Name = "Справочник Кузова")]
        СправочникКузова,
        [Display(Name = "Справочник Двигатели")]
        СправочникДвигатели,
        [Display(Name = "Документ изменение данных окружения")]
        ДокументИзменениеДанныхОкружения,
        [Display(Name = "Документ чек-лист")]
        ДокументЧекЛист,
        [Display(Name = "Справочник Брокеры")]
        СправочникБрокеры,
        [Display(Name = "Справочник Категории ТС")]
        СправочникКатегорииТС,
        [Display(Name = "Документ заявителя")]
        ДокументЗаявителя,
        Вычисляемый,
        Изображение,
        Факсимиле,
        Предопределенный = 99
    }
}
