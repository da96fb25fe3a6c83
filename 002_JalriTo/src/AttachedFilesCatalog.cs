/*
 * Maps pipe-separated attachment paths to an owning model type and a FileType, and holds the
 * FileType lists each kind of owner offers. TryParsePath resolves the first segment to a BaseModel
 * subclass by its simple name. It follows any property segments through their SourceAttribute
 * types and requires the "AttachedFiles" marker second to last and a defined FileType last. The
 * resolved type must be a key of AttachedFilePathModels. Static fields initialise in textual
 * order, so each list must stay above any field that reads it.
 */
using JalriTo.Documents;
using JalriTo.Attributes;
using JalriTo.Laboratory;
using System.Reflection;

namespace JalriTo;

/// <summary>
/// Единый каталог вложений. Для новых моделей допишите строку в
/// <see cref="AttachedFilePathModels"/> — списки FileType переиспользуются.
/// </summary>
public static class AttachedFilesCatalog
{
    /// <summary>
    /// Marker segment that separates the owner path from the file type in a parsed path.
    /// </summary>
    public const string Segment = "AttachedFiles";

    /// <summary>
    /// Both out values are reset first, so callers see null and default on every false return.
    /// </summary>
    public static bool TryParsePath(string path, out Type? ownerType, out FileType fileType)
    {
        ownerType = null;
        fileType = default;
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }
        // Blank segments are dropped and the rest trimmed, so "DocChecklistModel | | AttachedFiles
        // | Фотография" still yields three parts.
        string[] parts = path.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        int segment = Array.IndexOf(parts, Segment);
        // The marker must have at least one owner segment before it and exactly one file-type
        // segment after it; "AttachedFiles|Фотография" fails with segment 0.
        if (segment < 1 || segment != parts.Length - 2)
        {
            return false;
        }
        // An unknown model name leaves type null, which skips the loop and fails the check below.
        ModelTypes.Value.TryGetValue(parts[0], out Type? type);
        for (int i = 1; type != null && i < segment; i++)
        {
            // Each middle segment names a property whose SourceAttribute gives the next type. For
            // "BrokerEmailModel|BrokerId|AttachedFiles|Факсимиле", BrokerId leads to BrokerModel.
            // A missing property or attribute yields null and stops the walk.
            type = type.GetProperty(parts[i])?.GetCustomAttribute<SourceAttribute>()?.Type;
        }
        // Enum.TryParse also accepts numeric text, so IsDefined is what rejects numbers that name
        // no FileType. The resolved type only has to be a dictionary key; its FileType list is not
        // read here.
        if (type == null || !AttachedFilePathModels.ContainsKey(type) || !Enum.TryParse(parts[segment + 1], out fileType) || !Enum.IsDefined(fileType))
        {
            return false;
        }
        ownerType = type;
        return true;
    }
    // Тип каждого подходящего владельца перечислен явно — новый документ
    // подключается одной строкой.

    // --- Документы: чек-лист ---
    public static readonly IReadOnlyList<FileType> DocChecklist =
    [
        FileType.Фотография, FileType.ФотоТриЧетвертиСпередиСлева,
        FileType.ФотоТриЧетвертиСпередиСправа, FileType.ФотоТриЧетвертиСзадиСлева,
        FileType.ФотоТриЧетвертиСзадиСправа, FileType.ФотоVinНомер,
        FileType.ФотоИдентификационнаяТабличка, FileType.ФотоПанельПриборов,
        FileType.ФотоМаркировкаШин, FileType.ФотоВидСалона, FileType.ФотоДымность,
        FileType.ФотоТормоз, FileType.ФотоШумомер, FileType.ФотоСилаСветаФар,
        FileType.ФотоХодоваяЧасть, FileType.ФотоДавлениеШин, FileType.ФотоГазоанализатор,
        FileType.ФотоИПФОПК, FileType.ФотоЧекЛист, FileType.ФотоНомерРамы,
        FileType.ДанныеЧекЛистаМоб, FileType.ЧекЛистМоб, FileType.Прочее
    ];

    /// <summary>
    /// Same entries as DocChecklist without ДанныеЧекЛистаМоб and ЧекЛистМоб.
    /// </summary>
    public static readonly IReadOnlyList<FileType> ChecklistPhotos =
    [
        FileType.Фотография, FileType.ФотоТриЧетвертиСпередиСлева,
        FileType.ФотоТриЧетвертиСпередиСправа, FileType.ФотоТриЧетвертиСзадиСлева,
        FileType.ФотоТриЧетвертиСзадиСправа, FileType.ФотоVinНомер,
        FileType.ФотоИдентификационнаяТабличка, FileType.ФотоПанельПриборов,
        FileType.ФотоМаркировкаШин, FileType.ФотоВидСалона, FileType.ФотоДымность,
        FileType.ФотоТормоз, FileType.ФотоШумомер, FileType.ФотоСилаСветаФар,
        FileType.ФотоХодоваяЧасть, FileType.ФотоДавлениеШин, FileType.ФотоГазоанализатор,
        FileType.ФотоИПФОПК, FileType.ФотоЧекЛист, FileType.ФотоНомерРамы,
        FileType.Прочее
    ];

    /// <summary>
    /// Filters ChecklistPhotos, so it must stay below it; ToArray fixes the result when the class
    /// initialises.
    /// </summary>
    public static readonly IReadOnlyList<FileType> VehiclePhotos = ChecklistPhotos.Where(t => t != FileType.Прочее).ToArray();

    /// <summary>Фотографии ТС испытательной карты — чек-лист + видеозапись ЭРА-ГЛОНАСС.</summary>
    public static readonly IReadOnlyList<FileType> Inspection =
    [
        FileType.Фотография, FileType.ФотоТриЧетвертиСпередиСлева,
        FileType.ФотоТриЧетвертиСпередиСправа, FileType.ФотоТриЧетвертиСзадиСлева,
        FileType.ФотоТриЧетвертиСзадиСправа, FileType.ФотоVinНомер,
        FileType.ФотоИдентификационнаяТабличка, FileType.ФотоПанельПриборов,
        FileType.ФотоМаркировкаШин, FileType.ФотоВидСалона, FileType.ФотоДымность,
        FileType.ФотоТормоз, FileType.ФотоШумомер, FileType.ФотоСилаСветаФар,
        FileType.ФотоХодоваяЧасть, FileType.ФотоДавлениеШин, FileType.ФотоГазоанализатор,
        FileType.ФотоИПФОПК, FileType.ФотоЧекЛист, FileType.ФотоНомерРамы,
        FileType.ВидеоЭРАГЛОНАСС, FileType.Прочее
    ];

    // --- Документы: исковое заявление ---
    public static readonly IReadOnlyList<FileType> DocClaim =
    [
        FileType.ПротоколИспытания, FileType.ПротоколЭкспертизы,
        FileType.ПодписанныйПИ, FileType.ПодписьПИ, FileType.ПодписаннаяПЗ,
        FileType.ПодписьПЗ, FileType.ПодготовленноеДело, FileType.ПодписанноеДело,
        FileType.СканПаспорта, FileType.СнилсДокумент, FileType.ИннДокумент,
        FileType.Коносамент, FileType.Инвойс, FileType.Контракт,
        FileType.ТаможеннаяДекларация, FileType.ФотоИдентификационнаяТабличка,
        FileType.Фотография, FileType.Прочее
    ];

    // --- Факсимиле ---
    public static readonly IReadOnlyList<FileType> Facsimiles =
    [
        FileType.Факсимиле, FileType.ФаксимилеСерыйФон
    ];

    // --- Брокер, сотрудник ---
    public static readonly IReadOnlyList<FileType> Broker =
    [
        FileType.Факсимиле, FileType.ФаксимилеСерыйФон, FileType.СканПаспорта,
        FileType.Доверенность, FileType.ДоговорОказаниеУслуг, FileType.Прочее
    ];

    /// <summary>
    /// Facsimile types plus Прочее.
    /// </summary>
    public static readonly IReadOnlyList<FileType> Staff =
    [
        FileType.Факсимиле, FileType.ФаксимилеСерыйФон, FileType.Прочее
    ];

    // --- ТПО ---
    public static readonly IReadOnlyList<FileType> TemplateBlank =
        [FileType.ШаблонПоступлениеБланков];

    /// <summary>
    /// Document templates as FileType values.
    /// </summary>
    public static readonly IReadOnlyList<FileType> Template =
    [
        FileType.ШаблонТитульныйЛист, FileType.ШаблонЗаявка, FileType.ШаблонРешение,
        FileType.ШаблонПриложениеКЗаявке, FileType.ШаблонАктПриемаПередачи,
        FileType.ШаблонПервичнаяЗапись, FileType.ШаблонПИ, FileType.ШаблонДокумента,
        FileType.ШаблонСБКТС, FileType.ШаблонПриложение1КПервичнойЗаписи
    ];

    /// <summary>
    /// Lazy defers the scan of the assembly's types until the first parse and runs it once.
    /// Grouping by Name keeps the first type of any two that share a simple name, so path lookups
    /// stay unambiguous.
    /// </summary>
    private static readonly Lazy<Dictionary<string, Type>> ModelTypes = new(() => typeof(BaseModel).Assembly.GetTypes()
        .Where(t => t is { IsClass: true, IsAbstract: false } && t.IsSubclassOf(typeof(BaseModel)))
        .GroupBy(t => t.Name)
        .ToDictionary(g => g.Key, g => g.First()));

    /// <summary>
    /// Declared after DocChecklist and Facsimiles because static initialisers run in order; placed
    /// above them, those lists would still be null here. A type missing from this map fails
    /// TryParsePath even if its path resolves.
    /// </summary>
    public static readonly IReadOnlyDictionary<Type, IReadOnlyList<FileType>> AttachedFilePathModels = new Dictionary<Type, IReadOnlyList<FileType>>
    {
        { typeof(DocChecklistModel), DocChecklist },

        { typeof(BrokerModel), Facsimiles },
        { typeof(StaffModel), Facsimiles },
    };
}
