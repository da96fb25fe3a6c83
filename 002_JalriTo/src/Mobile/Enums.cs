/*
 * Vehicle option enums for the mobile checklist. Every member carries a MobileDisplay label, and a
 * few also have a Display label. Where values are pinned explicitly, reordering members keeps
 * their numbers; in the other enums it shifts them.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Mobile
{
    /// <summary>
    /// Engine kinds 0 to 5. The English members after ГБО are aliases that repeat each primary's
    /// labels; Diesel, for example, equals Дизель, 2.
    /// </summary>
    public enum EngineType
    {
        [MobileDisplay("Бензин")]
        Бензин,
        [MobileDisplay("Бензин+Гибрид")]
        [Display(Name = "Бензин+Гибрид")]
        БензинГибрид,
        [MobileDisplay("Дизель")]
        Дизель,
        [MobileDisplay("Дизель+Гибрид")]
        [Display(Name = "Дизель+Гибрид")]
        ДизельГибрид,
        [MobileDisplay("Электр.")]
        [Display(Name = "Электро")]
        Электр,
        [MobileDisplay("ГБО")]
        ГБО,

        /// <summary>
        /// Alias names do not tell the value: GasolineEight is 0 and Hydrogen is 5, equal to Бензин
        /// and ГБО.
        /// </summary>
        [MobileDisplay("Бензин")]
        GasolineEight = Бензин,
        [MobileDisplay("Бензин+Гибрид")]
        [Display(Name = "Бензин+Гибрид")]
        GasolineTurbo = БензинГибрид,
        [MobileDisplay("Дизель")]
        [Display(Name = "Дизель")]
        Diesel = Дизель,
        [MobileDisplay("Дизель+Гибрид")]
        [Display(Name = "Дизель+Гибрид")]
        DieselTurbo = ДизельГибрид,
        [MobileDisplay("Электр.")]
        [Display(Name = "Электро")]
        Electric = Электр,
        [MobileDisplay("ГБО")]
        Hydrogen = ГБО
    }

    /// <summary>
    /// Drive layouts 0 to 2 in declaration order, each labelled with its axle formula.
    /// </summary>
    public enum WheelFormula
    {
        [MobileDisplay("4x2-передний")]
        Привод4x2Передний,
        [MobileDisplay("4x2-задний")]
        Привод4x2Задний,
        [MobileDisplay("4x4-полный")]
        Привод4x4Полный
    }

    public enum ParkingBrake
    {
        [MobileDisplay("Механический")]
        Механический,
        [MobileDisplay("Электрический")]
        Электрический
    }

    public enum HeadlightsType
    {
        [MobileDisplay("Галоген (HC/R)")]
        Галоген = 0,
        [MobileDisplay("Ксенон (DC/R)")]
        Ксенон = 1,
        [MobileDisplay("LED")]
        LED = 2
    }

    /// <summary>
    /// Options are pinned 0 to 7. HistoryOptionKind uses the same labels for 0 to 6, but its 7 is
    /// СтояночныйТормоз, not Фаркоп.
    /// </summary>
    public enum ChecklistOption
    {
        [MobileDisplay("Передний ПТФ")]
        ПереднийПТФ = 0,
        [MobileDisplay("Задний ПТФ")]
        ЗаднийПТФ = 1,
        [MobileDisplay("Дневные ходовые огни")]
        ДневныеХодовыеОгни = 2,
        [MobileDisplay("Фароочистка")]
        Фароочистка = 3,
        [MobileDisplay("Ветровики")]
        Ветровики = 4,
        [MobileDisplay("Подножки")]
        Подножки = 5,
        [MobileDisplay("Светозащитная полоса")]
        СветозащитнаяПолоса = 6,
        [MobileDisplay("Фаркоп")]
        Фаркоп = 7
    }

    public enum BrakeSystem
    {
        [MobileDisplay("Дисковая/дисковая")]
        Дисковая,
        [MobileDisplay("Дисковая/барабанная")]
        ДисковаяБарабанная
    }

    /// <summary>
    /// Наличие is 0, so a default value reads as present, not absent.
    /// </summary>
    public enum EngineTurbo
    {
        [MobileDisplay("Наличие")]
        Наличие,
        [MobileDisplay("Отсутствие")]
        Отсутствие
    }

    public enum CylinderArrangement
    {
        [MobileDisplay("V-образное")]
        Vобразное,
        [MobileDisplay("Рядное")]
        Рядное,
        [MobileDisplay("Оппозитное")]
        Оппозитное,
        [MobileDisplay("Электродвигатель")]
        Электродвигатель
    }

    public enum EnginePlacement
    {
        [MobileDisplay("Поперечное")]
        Поперечное,
        [MobileDisplay("Продольное")]
        Продольное
    }

    /// <summary>
    /// Implicit values equal the displayed count: Ноль 0, Один 1, Два 2.
    /// </summary>
    public enum MufflersCount
    {
        [MobileDisplay("0")]
        Ноль,
        [MobileDisplay("1")]
        Один,
        [MobileDisplay("2")]
        Два
    }
}
