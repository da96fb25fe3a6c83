/*
 * Defines the vehicle reference entities (brands, categories, engines), each mapped to a table
 * with display and validation attributes and with setters going through the base Set helper. It
 * also defines static helpers that compare a chosen gearbox type and drive with catalog frame
 * variants. Free catalog text is normalized and matched on Russian word stems to get a gearbox
 * kind or drive type. TextConflicts uses that text only for an aspect that the frame has no
 * structured Kpp or Drive for. MismatchesVariant and Fits compare the structured values directly,
 * and FrameValues builds its label from the same helpers.
 */
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Mobile;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.RegularExpressions;

namespace JalriTo.Vehicle;

[MenuPath("RefMenu|Транспортные средства", 999, MenuForm = MenuFormType.List)]
[Table("vehicle_brands")]
[Display(Name = "Марки")]
public class VehicleBrandModel : BaseModel
{
    [Display(Name = "Наименование", GroupName = "{Tabs}/Основные")]
    [Required]
    [StringLength(50)]
    public string Name { get; set => Set(ref field, value); }

    [Display(Name = "Код 1С", GroupName = "{Tabs}/Дополнительно")]
    [StringLength(50)]
    public string? Code1C { get; set => Set(ref field, value); }
}

[MenuPath("RefMenu|Транспортные средства", 999, MenuForm = MenuFormType.List)]
[Table("vehicle_categories")]
[Display(Name = "Категории")]
public class VehicleCategoryModel : BaseModel
{
    [Display(Name = "Код", GroupName = "{Tabs}/Основные")]
    [StringLength(4)]
    [Required]
    public string Code { get; set => Set(ref field, value); }

    [Display(Name = "Наименование", GroupName = "{Tabs}/Основные")]
    [StringLength(300)]
    public string? Name { get; set => Set(ref field, value); }

    [Display(Name = "Код 1С", GroupName = "{Tabs}/Дополнительно")]
    [StringLength(50)]
    public string? Code1C { get; set => Set(ref field, value); }

    [Display(Name = "Может быть повышенной проходимости (G)", GroupName = "{Tabs}/Основные", Order = 10)]
    public bool CanBeG { get; set => Set(ref field, value); }
}

[MenuPath("RefMenu|Транспортные средства", 999, MenuForm = MenuFormType.List)]
[Table("vehicle_engines")]
[Display(Name = "Двигатели")]
[UseView]
public class VehicleEngineModel : BaseModel
{
    /// <summary>
    /// Stores the brand row's Id while editors show the brand Name. The column is hidden in lists,
    /// and BrandName below gives the readable value.
    /// </summary>
    [Display(Name = "Марка #", GroupName = "{Tabs}/Основные")]
    [Required]
    [ColumnInvisible(true)]
    [Source(typeof(VehicleBrandModel), nameof(VehicleBrandModel.Id), nameof(VehicleBrandModel.Name))]
    public int BrandId { get; set => Set(ref field, value); }

    /// <summary>
    /// Marked as database-computed, so Entity Framework reads this value but does not write it on
    /// insert or update. It is filled from the brand Name through BrandId.
    /// </summary>
    [Display(Name = "Марка", GroupName = "{Tabs}/Основные")]
    [ReadOnly(true)]
    [PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(BrandId), nameof(VehicleBrandModel.Name))]
    public string? BrandName { get; set => Set(ref field, value); }

    [Display(Name = "Наименование", GroupName = "{Tabs}/Основные")]
    [Required]
    [StringLength(300)]
    public string Name { get; set => Set(ref field, value); }

    [Display(Name = "Тип двигателя", GroupName = "{Tabs}/Основные")]
    public EngineType? EngineType { get; set => Set(ref field, value); }

    [Display(Name = "Проверено", GroupName = "{Tabs}/Основные")]
    public bool Checked { get; set => Set(ref field, value); }

    [Display(Name = "Код 1С", GroupName = "{Tabs}/Дополнительно")]
    [StringLength(50)]
    public string Code1C { get; set => Set(ref field, value); }
}

public static class FrameVariants
{
    /// <summary>Тип каталожной строки N — какой КПП она описывает.</summary>
    public static GearboxKind ClassifyGearbox(string? text)
    {
        var v = Normalize(text);
        // Blank text, a lone dash, "absent" wording or steering-gear rows give Неизвестно before
        // any other check, so such rows never count as a gearbox.
        if (v == "" || v == "-" || v.Contains("отсутств") || v.Contains("рулев")) return GearboxKind.Неизвестно;

        // The order matters: robot and variator stems are tested before the broader "automatic"
        // and "mechanical" checks, which would also match.
        if (v.Contains("робот") || v.Contains("автоматизир")) return GearboxKind.Робот;
        if (v.Contains("вариатор") || v.Contains("бесступенч")) return GearboxKind.Вариатор;
        if (v.Contains("электромех") || v.Contains("редуктор") || v.Contains("электрическ")) return GearboxKind.Электро;
        if (v.Contains("гидромех") || v.Contains("гидравлич") || v.Contains("автоматическая")) return GearboxKind.Автомат;
        // "механическая с автоматическим управлением" does not contain the exact word checked
        // above, but it has both stems, so it gives Робот.
        if (v.Contains("механическ")) return v.Contains("автоматическ") ? GearboxKind.Робот : GearboxKind.Механика;

        // These are fallbacks for texts that only say manual, or that use other forms of
        // "automatic".
        if (v.Contains("ручн")) return GearboxKind.Механика;
        if (v.Contains("автоматическ")) return GearboxKind.Автомат;
        return GearboxKind.Неизвестно;
    }

    /// <summary>Строки каталога N противоречат типу КПП выбранного АНПА.</summary>
    public static bool GearboxConflicts(TransmissionType? kpp, params string?[] catalog)
    {
        // With no gearbox chosen there is nothing to contradict.
        if (kpp == null) return false;
        // Unclassifiable rows are dropped, and repeated kinds collapse into one entry.
        var kinds = catalog.Select(ClassifyGearbox).Where(k => k != GearboxKind.Неизвестно).ToHashSet();
        if (kinds.Count == 0) return false;

        // Manual conflicts when no row says manual. Any other choice conflicts only when every
        // classified row is manual. For example, Автомат with rows "механическая" and "-" gives
        // {Механика}, which is a conflict.
        return kpp == TransmissionType.Механика
            ? !kinds.Contains(GearboxKind.Механика)
            : kinds.All(k => k == GearboxKind.Механика);
    }

    public static DriveType? ClassifyDrive(string? layout)
    {
        var v = Normalize(layout);
        // All-wheel drive is tested first, so text naming it plus an axle still counts as Полный.
        if (v.Contains("полнопривод") || v.Contains("полный привод") || v.Contains("4wd") || v.Contains("awd")) return DriveType.Полный;
        if (v.Contains("заднепривод") || v.Contains("задний привод")) return DriveType.Задний;
        if (v.Contains("переднепривод") || v.Contains("передний привод")) return DriveType.Передний;
        return null;
    }

    /// <summary>Строка комплектации говорит о привод, не совместимом с выбранным у Рамы АНПА.</summary>
    public static bool DriveConflicts(DriveType? drive, string? layout)
    {
        var cls = ClassifyDrive(layout);
        // A conflict needs both drives known and different.
        return drive != null && cls != null && cls != drive;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so each text check runs only when the frame lacks the
    /// matching structured value.
    /// </summary>
    public static bool TextConflicts(TransmissionType? kpp, DriveType? drive, FrameValues frame) =>
        !frame.Kpp.HasValue && GearboxConflicts(kpp, frame.Transmission, frame.Gearbox)
        || !frame.Drive.HasValue && DriveConflicts(drive, frame.Layout);

    /// <summary>
    /// A side with no value on either part never counts as a mismatch.
    /// </summary>
    public static bool MismatchesVariant(TransmissionType? kpp, DriveType? drive, FrameValues frame) =>
        frame.Kpp.HasValue && kpp.HasValue && frame.Kpp != kpp
        || frame.Drive.HasValue && drive.HasValue && frame.Drive != drive;

    /// <summary>
    /// For the structured values this is the negation of MismatchesVariant, so an unknown value on
    /// either side fits.
    /// </summary>
    public static bool Fits(TransmissionType? kpp, DriveType? drive, TransmissionType? frameKpp, DriveType? frameDrive) =>
        !(frameKpp.HasValue && kpp.HasValue && frameKpp != kpp)
        && !(frameDrive.HasValue && drive.HasValue && frameDrive != drive);

    /// <summary>
    /// Blank parts are skipped. For example, name "X", Механика and no drive give "X, МКПП".
    /// </summary>
    public static string DisplayName(string? name, TransmissionType? kpp, DriveType? drive) =>
        string.Join(", ", new[] { name, KppText(kpp), DriveText(drive) }.Where(x => !string.IsNullOrWhiteSpace(x)));

    /// <summary>
    /// Any other transmission value, or null, gives null, which DisplayName leaves out.
    /// </summary>
    public static string? KppText(TransmissionType? kpp) => kpp switch
    {
        TransmissionType.Механика => "МКПП",
        TransmissionType.Автомат => "АКПП",
        TransmissionType.Электромех => "Электромех.",
        _ => null,
    };

    public static string? DriveText(DriveType? drive) => drive switch
    {
        DriveType.Передний => "передний",
        DriveType.Задний => "задний",
        DriveType.Полный => "полный",
        _ => null,
    };

    /// <summary>
    /// Null becomes "". The literal backslash sequence and double quotes are removed, and
    /// whitespace runs become single spaces, so stem matching works on lowercase single-spaced
    /// text.
    /// </summary>
    private static string Normalize(string? text) =>
        Regex.Replace((text ?? "").Replace("\\r\\n", " ").Replace("\"", "").ToLowerInvariant(), @"\s+", " ").Trim();
}

/// <summary>Вариант Рамы АНПА: КПП и привод в колонках Рам карточки каталога.</summary>
public sealed record FrameValues(
    int Id, string? Name, TransmissionType? Kpp, DriveType? Drive,
    string? Transmission, string? Gearbox, string? Layout)
{
    /// <summary>
    /// Rebuilt on each read from the record's own values.
    /// </summary>
    public string DisplayName => FrameVariants.DisplayName(Name, Kpp, Drive);
}
