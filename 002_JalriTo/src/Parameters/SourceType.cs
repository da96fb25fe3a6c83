/*
 * Sources a parameter value can come from. Thirteen primaries, Константа through Факсимиле, take 0
 * to 12, and Предопределенный is 99. Aliases follow that add no values; each equals one primary,
 * and where an alias has a Display attribute, its label matches that primary's label or name.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Parameters
{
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
        /// <summary>
        /// Pinned at 99, leaving 13 to 98 free, so a primary inserted after Факсимиле without a
        /// value would take 13.
        /// </summary>
        Предопределенный = 99,

        // Order chosen so that Mono's ToString gives the Russian name where it can
        [Display(Name = "Документ изменение данных окружения")]
        LastTemperature = ДокументИзменениеДанныхОкружения,
        /// <summary>
        /// Предопределенный (99) has the most aliases, seven of them: Document, Predefined, Js,
        /// State, NumberPages, Children and SourceParam.
        /// </summary>
        Document = Предопределенный,
        [Display(Name = "Документ чек-лист")]
        Measured = ДокументЧекЛист,
        /// <summary>
        /// LastShippingOrder, Facsimile and Фрагмент are 12, the same as Факсимиле.
        /// </summary>
        LastShippingOrder = Факсимиле,
        [Display(Name = "Документ заявителя")]
        ProtocolData = ДокументЗаявителя,
        [Display(Name = "Документ заявителя")]
        Condition = ДокументЗаявителя,
        /// <summary>
        /// Вычисляемый (10) has five aliases: ProtocolAdditionalData, Confirmation, Calc,
        /// Expression and RoslynCode.
        /// </summary>
        ProtocolAdditionalData = Вычисляемый,
        [Display(Name = "Справочник Брокеры")]
        LastStaffData = СправочникБрокеры,
        Facsimile = Факсимиле,
        [Display(Name = "Справочник Модели")]
        CurrencyExchangeRate = СправочникМодели,
        Confirmation = Вычисляемый,
        Image = Изображение,
        [Display(Name = "Справочник Марки")]
        Date = СправочникМарки,
        [Display(Name = "Документ чек-лист")]
        Checklist = ДокументЧекЛист,
        Calc = Вычисляемый,
        [Display(Name = "Справочник Двигатели")]
        Engine = СправочникДвигатели,
        Expression = Вычисляемый,
        [Display(Name = "Документ чек-лист")]
        CheckList = ДокументЧекЛист,
        /// <summary>
        /// Константа (0) is aliased by CondValue, InnerParameter and Manual, and 0 is also what an
        /// unset SourceType field holds.
        /// </summary>
        CondValue = Константа,
        [Display(Name = "Документ чек-лист")]
        DocChecklist = ДокументЧекЛист,
        [Display(Name = "Справочник Кузова")]
        LastPressure = СправочникКузова,
        Predefined = Предопределенный,
        Js = Предопределенный,
        State = Предопределенный,
        NumberPages = Предопределенный,
        [Display(Name = "Справочник Категории ТС")]
        SubprotocolAdditionalStaffData = СправочникКатегорииТС,
        RoslynCode = Вычисляемый,
        Фрагмент = Факсимиле,
        [Display(Name = "Справочник Кузова")]
        Frame = СправочникКузова,
        Children = Предопределенный,
        [Display(Name = "Константа")]
        InnerParameter = Константа,
        [Display(Name = "Справочник Категории ТС")]
        Category = СправочникКатегорииТС,
        /// <summary>
        /// Изображение (11) is aliased by Image, ProtocolObjectData, ImageProtocol and ImageAll.
        /// </summary>
        ProtocolObjectData = Изображение,
        [Display(Name = "Документ чек-лист")]
        LastSubprotocolAdditionalData = ДокументЧекЛист,
        ImageProtocol = Изображение,
        [Display(Name = "Справочник Двигатели")]
        LastHumidity = СправочникДвигатели,
        SourceParam = Предопределенный,
        [Display(Name = "Справочник Марки")]
        Brand = СправочникМарки,
        Manual = Константа,
        [Display(Name = "Документ изменение данных окружения")]
        Engineering = ДокументИзменениеДанныхОкружения,
        [Display(Name = "Справочник Модели")]
        Model = СправочникМодели,
        ImageAll = Изображение,
        [Display(Name = "Справочник Брокеры")]
        Broker = СправочникБрокеры
    }
}
