/*
 * Lists the kinds of file kept or generated for a claim: scans, device photos and results,
 * document templates, prepared and signed packages, and signatures. Primary members start new runs
 * at explicit values: 10 for device files, 20 for templates, 36 for identity and customs papers,
 * 80 for packages, 91 for protocols and signatures, 100 for vehicle photos, 200 for mobile
 * checklist data and 99 for other. Implicit members count up from the last explicit value. Members
 * after Прочее are aliases of earlier values, except 202 to 208, which exist only under English
 * names, and Tag attributes give short keys to a few kinds.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

/// <summary>
/// The underlying type is int. Inserting a member without an explicit value inside a run shifts
/// every implicit member after it, so a new member needs its own number.
/// </summary>
public enum FileType
{
    /// <summary>
    /// На основе этой фотографии строится факсимиле
    /// </summary>
    [Tag("Template")]
    Макет,

    /// <summary>
    /// Скан заявки
    /// </summary>
    [Tag("Claim")]
    Заявка,

    /// <summary>
    /// Implicit value 2, after Макет 0 and Заявка 1.
    /// </summary>
    [Display(Name = "Титульный лист")]
    ШаблонТитульныйЛист,

    /// <summary>
    /// Restarts at 10, and ФотоШумомер through Факсимиле follow as 11 to 19.
    /// </summary>
    [Display(Name = "Фото Тормозной стенд")]
    [Tag("Brake")]
    ФотоТормоз = 10,

    [Display(Name = "Фото Шумомер")]
    [Tag("Noise")]
    ФотоШумомер,

    [Display(Name = "Фото Дымность")]
    [Tag("Smoke")]
    ФотоДымность,

    [Display(Name = "Файл результат шумомера")]
    РезультатШумомер,

    [Display(Name = "Файл результат тормозного стенда")]
    РезультатТормознойСтенд,

    [Display(Name = "Скан паспорта")]
    СканПаспорта,

    [Display(Name = "Доверенность")] 
    Доверенность,

    [Display(Name = "Договор на оказание услуг")] 
    ДоговорОказаниеУслуг,

    Фотография,

    Факсимиле,

    /// <summary>
    /// Pinned at 42. The run that starts at СнилсДокумент = 36 ends with ТаможеннаяДекларация at
    /// 41, so the two ranges do not collide.
    /// </summary>
    [Display(Name = "Факсимиле (серый фон)")]
    ФаксимилеСерыйФон = 42,

    [Display(Name = "СНИЛС")]
    СнилсДокумент = 36,

    [Display(Name = "ИНН")]
    ИннДокумент,

    [Display(Name = "Коносамент")]
    Коносамент,

    [Display(Name = "Инвойс")]
    Инвойс,

    [Display(Name = "Контракт")]
    Контракт,

    [Display(Name = "Таможенная декларация")]
    ТаможеннаяДекларация,

    /// <summary>
    /// Vehicle photos run from 100 to 116, ending with ФотоНомерРамы at 116.
    /// </summary>
    [Display(Name = "Фото ¾ спереди слева")] 
    ФотоТриЧетвертиСпередиСлева = 100,

    [Display(Name = "Фото ¾ спереди справа")] 
    ФотоТриЧетвертиСпередиСправа,

    [Display(Name = "Фото ¾ сзади слева")]
    ФотоТриЧетвертиСзадиСлева,

    [Display(Name = "Фото ¾ сзади справа")]
    ФотоТриЧетвертиСзадиСправа,

    [Display(Name = "Фото VIN номер, на кузове или под лобовым стеклом")]
    ФотоVinНомер,

    [Display(Name = "Фото Идентификационная табличка")]
    ФотоИдентификационнаяТабличка,

    [Display(Name = "Фото Панель приборов")]
    ФотоПанельПриборов,

    [Display(Name = "Фото Маркировка шин")] 
    ФотоМаркировкаШин,

    [Display(Name = "Фото Вид салона")] 
    ФотоВидСалона,

    [Display(Name = "Фото Измерение силы света фар")]
    ФотоСилаСветаФар,

    [Display(Name = "Фото Ходовая часть")]
    ФотоХодоваяЧасть,

    [Display(Name = "Фото Давление шин")]
    ФотоДавлениеШин,

    [Display(Name = "Видео ЭРА-ГЛОНАСС")]
    ВидеоЭРАГЛОНАСС,

    [Display(Name = "Фото Газоанализатор")]
    ФотоГазоанализатор,

    [Display(Name = "Фото ИПФ/ОПК")]
    ФотоИПФОПК,

    [Display(Name = "Фото Чек-лист")]
    ФотоЧекЛист,

    [Display(Name = "Фото Номер рамы")]
    ФотоНомерРамы,

    /// <summary>
    /// Templates restart at 20 and run from ШаблонЗаявка at 21 to ШаблонАктПриемаПередачи at 33,
    /// and no member has 34.
    /// </summary>
    [Display(Name = "Шаблон документа")]
    ШаблонДокумента = 20, 

    [Display(Name = "Заявка")]
    ШаблонЗаявка, 

    [Display(Name = "Решение")]
    ШаблонРешение,

    [Display(Name = "Лист осмотра")]
    ШаблонЛистОсмотра,

    [Display(Name = "ТО")]
    ШаблонТО,

    [Display(Name = "СБКТС")]
    ШаблонСБКТС,

    [Display(Name = "Опись")]
    ШаблонОпись,

    [Display(Name = "Протокол испытаний")]
    ШаблонПИ,

    [Display(Name = "ПТЭ")]
    ШаблонПТЭ,

    [Display(Name = "Чек-лист")]
    ШаблонЧекЛист,

    [Display(Name = "КУТС")]
    ШаблонКУТС,

    [Display(Name = "Приложение ПИ")]
    ШаблонПриложениеПИ,

    [Display(Name = "Приложение к заявке")]
    ШаблонПриложениеКЗаявке,

    [Display(Name = "Акт приема передачи")]
    ШаблонАктПриемаПередачи,

    /// <summary>
    /// Pinned at 43, right after ФаксимилеСерыйФон at 42, while ШаблонПервичнаяЗапись below is
    /// pinned back to 35.
    /// </summary>
    [Display(Name = "Приложение 1 к первичной записи")]
    ШаблонПриложение1КПервичнойЗаписи = 43,

    [Display(Name = "Первичная запись")]
    ШаблонПервичнаяЗапись = 35,

    [Display(Name = "Поступление бланков")]
    ШаблонПоступлениеБланков = 50,

    [Display(Name = "Выбытие бланков")]
    ШаблонВыбытиеБланков = 51,

    [Display(Name = "Подготовленное дело")]
    ПодготовленноеДело = 80,

    [Display(Name = "Подписанное дело")]
    ПодписанноеДело = 81,

    [Display(Name = "Документ к подписи (PDF)")]
    ДокументКПодписи = 82,

    /// <summary>
    /// Protocol files run from 91 to 96: ПротоколЭкспертизы 92, ПодписанныйПИ 93, ПодписьПИ 94,
    /// ПодписаннаяПЗ 95 and ПодписьПЗ 96.
    /// </summary>
    [Display(Name = "Протокол испытаний")]
    ПротоколИспытания = 91,

    [Display(Name = "Протокол экспертизы")]
    ПротоколЭкспертизы,

    [Display(Name = "Подписанный протокол испытаний")]
    ПодписанныйПИ,

    [Display(Name = "Подпись протокола испытаний (.sig)")]
    ПодписьПИ,

    [Display(Name = "Подписанная первичная запись")]
    ПодписаннаяПЗ,

    [Display(Name = "Подпись первичной записи (.sig)")]
    ПодписьПЗ,

    /// <summary>
    /// Mobile checklist data is 200 and ЧекЛистМоб is 201, so the English-only values begin at 202.
    /// </summary>
    [Display(Name = "Данные чек-листа (моб.)")]
    ДанныеЧекЛистаМоб = 200,

    [Display(Name = "Чек-лист (моб.)")]
    ЧекЛистМоб,

    /// <summary>
    /// Other has the same value 99 and carries the same Tag.
    /// </summary>
    [Tag("Other")]
    Прочее = 99,

    // Names the program uses for these values, and its new values 202..208
    [Display(Name = "Экспертное заключение")]
    ExpertiseConclusion = 206,

    // Names the program uses for these values, and its new values 202..208 (order chosen so that Mono's ToString gives the Russian names where it can)
    BrokerFacsimile = Факсимиле,
    /// <summary>
    /// PhotoExamplesForReport 202, ExcelFormat 203, Word 204, LegacyWord 205, ExpertiseConclusion
    /// 206, TransportPassportScan 207 and VehicleApplicationPackage 208 are the only members with
    /// these values.
    /// </summary>
    [Display(Name = "Фото для отчёта")]
    PhotoExamplesForReport = 202,
    [Display(Name = "Инвойс")]
    InspectionInvoice = Инвойс,
    [Display(Name = "Акт приема передачи")]
    FilesDoneByFtp = ШаблонАктПриемаПередачи,
    [Display(Name = "Протокол экспертизы")]
    ExpertiseProtocol = ПротоколЭкспертизы,
    [Display(Name = "Скан ПТС")]
    TransportPassportScan = 207,
    [Display(Name = "Файл результат шумомера")]
    Decibelmeter = РезультатШумомер,
    /// <summary>
    /// Sign, sign and Template all equal ШаблонДокумента (20), and C# treats sign and Sign as two
    /// separate members.
    /// </summary>
    [Display(Name = "Шаблон документа")]
    Sign = ШаблонДокумента,
    [Display(Name = "Пакет заявки на ТС")]
    VehicleApplicationPackage = 208,
    [Display(Name = "Поступление бланков")]
    ШаблонДокВходящегоБланкаПисьмо = ШаблонПоступлениеБланков,
    FileJpg = Фотография,
    [Display(Name = "Документ Word 97-2003")]
    LegacyWord = 205,
    [Display(Name = "Выбытие бланков")]
    DocBlanksDisposedTemplate = ШаблонВыбытиеБланков,
    [Display(Name = "Подготовленное дело")]
    PreparedDocumentPackage = ПодготовленноеДело,
    [Display(Name = "Файл Excel")]
    ExcelFormat = 203,
    [Display(Name = "Приложение 1 к первичной записи")]
    FilesRepeatReturned = ШаблонПриложение1КПервичнойЗаписи,
    [Display(Name = "Поступление бланков")]
    BlankTemplate = ШаблонПоступлениеБланков,
    [Display(Name = "Первичная запись")]
    RecordSigned = ШаблонПервичнаяЗапись,
    [Display(Name = "Решение")]
    FilesSent = ШаблонРешение,
    [Display(Name = "Подпись протокола испытаний (.sig)")]
    SignedDocumentSignature = ПодписьПИ,
    [Display(Name = "Подпись первичной записи (.sig)")]
    ПодписьСуммарногоПротокола = ПодписьПЗ,
    [Display(Name = "Подготовленное дело")]
    Case = ПодготовленноеДело,
    [Display(Name = "Подпись протокола испытаний (.sig)")]
    ПодписьПрошитогоФайла = ПодписьПИ,
    [Display(Name = "Документ к подписи (PDF)")]
    PDF = ДокументКПодписи,
    [Display(Name = "Шаблон документа")]
    Template = ШаблонДокумента,
    [Display(Name = "Подписанная первичная запись")]
    СуммарныйПротокол = ПодписаннаяПЗ,
    [Display(Name = "Подписанное дело")]
    SignedDocumentPackage = ПодписанноеДело,
    /// <summary>
    /// Arhive, SignedDocumentPackage and ИтоговоеСостояниеЗаявки all equal ПодписанноеДело, 81.
    /// </summary>
    [Display(Name = "Подписанное дело")]
    Arhive = ПодписанноеДело,
    [Display(Name = "СБКТС")]
    FilesClaimSigned = ШаблонСБКТС,
    [Display(Name = "Подписанное дело")]
    ИтоговоеСостояниеЗаявки = ПодписанноеДело,
    [Tag("Other")]
    Other = Прочее,
    [Display(Name = "Заявка")]
    FilesCreated = ШаблонЗаявка,
    [Display(Name = "Подпись первичной записи (.sig)")]
    SignedDocumentSupplementSignature = ПодписьПЗ,
    [Display(Name = "Шаблон документа")]
    sign = ШаблонДокумента,
    [Display(Name = "Подписанный протокол испытаний")]
    ПрошитОбщийФайл = ПодписанныйПИ,
    [Display(Name = "Протокол испытаний")]
    TestProtocol = ПротоколИспытания,
    /// <summary>
    /// Подпись, BrokerFacsimile and Факсимиле are all 19, and none of the three has a Display
    /// label.
    /// </summary>
    Подпись = Факсимиле,
    [Display(Name = "Приложение к заявке")]
    FilesGot = ШаблонПриложениеКЗаявке,
    [Display(Name = "Документ Word")]
    Word = 204,
    [Display(Name = "Титульный лист")]
    FilesFormed = ШаблонТитульныйЛист,
    /// <summary>
    /// ProtocolSigned is 27, the template ШаблонПИ, not ПротоколИспытания at 91, even though both
    /// carry the label Протокол испытаний.
    /// </summary>
    [Display(Name = "Протокол испытаний")]
    ProtocolSigned = ШаблонПИ
}
