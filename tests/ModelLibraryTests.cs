/*
 * Exercises the model library's pure helpers in memory, with no database or UI: response wrappers,
 * seat-row schemes, a JSON converter for id-or-text references, VIN keys, frame-variant
 * classification, pick-list names, indicator filtering, parameter lookup, attached-file paths,
 * measure norms, menu attributes, tire sizes and property-change notifications. Each fact builds
 * small inputs, calls one helper and asserts on the value it returns. The facts share no state, so
 * they can run in any order and alongside the database-backed collections.
 */
using System.ComponentModel;
using System.Text.Json;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Documents;
using DriveType = JalriTo.Documents.DriveType;
using JalriTo.Gosts;
using JalriTo.Mobile;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Xunit;

namespace Velsabex.Tests;

/// <summary>The public logic of the model libraries (001, 002), through their own code.</summary>
public class ModelLibraryTests
{
    [Fact]
    public void ApiResponse_OkAndFail()
    {
        // Ok wraps a payload with Success set and error code 0. Fail keeps the code, the message
        // and the per-field messages, and leaves Data null.
        var ok = ApiResponse.Ok(5);
        Assert.True(ok.Success);
        Assert.Equal(0, ok.ErrorCode);
        Assert.Equal(5, ok.Data);

        var fail = ApiResponse.Fail(404, "нет", new() { ["Vin"] = "пусто" });
        Assert.False(fail.Success);
        Assert.Equal(404, fail.ErrorCode);
        Assert.Equal("нет", fail.Message);
        Assert.Equal("пусто", fail.ErrorMessages!["Vin"]);
        Assert.Null(fail.Data);
    }

    [Fact]
    public void SeatsRows_ParseRejectsBadSchemes()
    {
        // Parse trims the text, splits it on '/' and pads the result to five rows with nulls, so "
        // 2 / 3 " gives 2, 3 and three nulls. An empty row, a zero or negative count, six rows, a
        // 51-character string or blank text each give null.
        Assert.Equal(new int?[] { 2, 3, null, null, null }, SeatsRows.Parse(" 2 / 3 "));
        Assert.Null(SeatsRows.Parse("2//0"));
        Assert.Null(SeatsRows.Parse("1/1/1/1/1/1"));
        Assert.Null(SeatsRows.Parse("2/-1"));
        Assert.Null(SeatsRows.Parse(new string('1', 51)));
        Assert.Null(SeatsRows.Parse("  "));
        // Total adds up the rows of a scheme: 2 + 3 = 5.
        Assert.Equal(5, SeatsRows.Total("2/3"));
    }

    [Fact]
    public void SeatsRows_MatchesAndChoosesScheme()
    {
        // Counted adds up the row counts set in the DTO (Param1 2 + Param3 3 = 5) and gives null
        // when none is set.
        var counted = new SeatsDto { Param1 = 2, Param3 = 3 };
        Assert.Equal(5, SeatsRows.Counted(counted));
        Assert.Null(SeatsRows.Counted(new SeatsDto()));
        // Matches compares totals: "5" equals 2 + 3, while "2/2" gives 4 and does not match. A
        // negative count in the DTO makes the answer null (unknown) rather than false.
        Assert.True(SeatsRows.Matches("5", counted));
        Assert.False(SeatsRows.Matches("2/2", counted));
        Assert.Null(SeatsRows.Matches("2/2", new SeatsDto { Param1 = -1 }));

        // Scheme joins the set rows with '/' and skips the unset Param2, so 2 and 3 give "2/3".
        Assert.Equal("2/3", SeatsRows.Scheme(counted));
        // With the flag true the given text wins. With it false the DTO's scheme is preferred, but
        // the text is used again when the DTO holds a negative count.
        Assert.Equal("9", SeatsRows.ChooseScheme(true, "9", counted));
        Assert.Equal("2/3", SeatsRows.ChooseScheme(false, "9", counted));
        Assert.Equal("9", SeatsRows.ChooseScheme(false, "9", new SeatsDto { Param2 = -4 }));
    }

    [Fact]
    public void RefIdOrText_ReadsAndWritesIdOrText()
    {
        // Registered through options, the converter reads a JSON number into Id and a JSON string
        // into Text.
        var options = new JsonSerializerOptions { Converters = { new RefIdOrTextConverter() } };
        Assert.Equal(7, JsonSerializer.Deserialize<RefIdOrText?>("7", options)!.Id);
        Assert.Equal("Лада", JsonSerializer.Deserialize<RefIdOrText?>("\"Лада\"", options)!.Text);
        // Whitespace-only text reads as null. A token that is neither a number nor a string, such
        // as true, is refused with JsonException.
        Assert.Null(JsonSerializer.Deserialize<RefIdOrText?>("\" \"", options));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<RefIdOrText?>("true", options));

        // When both Id and Text are set, only the Id is written. An instance with neither is
        // written as JSON null.
        Assert.Equal("3", JsonSerializer.Serialize<RefIdOrText?>(new RefIdOrText { Id = 3, Text = "x" }, options));
        Assert.Equal("null", JsonSerializer.Serialize<RefIdOrText?>(new RefIdOrText(), options));
        // By the conversion operators, an empty string becomes null and an int becomes a reference
        // whose ToString is that number.
        Assert.Null((RefIdOrText?)"");
        Assert.Equal("12", ((RefIdOrText)12).ToString());
    }

    [Fact]
    public void VinMatch_KeyAndSameCar()
    {
        // Key upper-cases the VIN and drops spaces, hyphens, dots and the no-break space, leaving
        // the bare 17 characters. Null input gives null.
        Assert.Equal("XTA210990Y2765432", VinMatch.Key(" xta-2109.90 y2765432\u00A0"));
        Assert.Null(VinMatch.Key(null));
        // An eight-character tail matches regardless of case. The five-character tail "65432" is
        // also a suffix but does not match, so length decides. A full VIN that differs in its last
        // character does not match.
        Assert.True(VinMatch.SameCar("XTA210990Y2765432", "y2765432"));
        Assert.False(VinMatch.SameCar("XTA210990Y2765432", "65432"));
        Assert.False(VinMatch.SameCar("XTA210990Y2765432", "XTA210990Y2765433"));
    }

    [Fact]
    public void FrameVariants_ClassifyAndConflicts()
    {
        // "Механическая автоматизированная" contains the word for manual yet classifies as Робот,
        // so the more specific phrase takes precedence. Text meaning "absent" gives Неизвестно.
        Assert.Equal(GearboxKind.Робот, FrameVariants.ClassifyGearbox("Механическая автоматизированная"));
        Assert.Equal(GearboxKind.Механика, FrameVariants.ClassifyGearbox("механическая, 5-ступ."));
        Assert.Equal(GearboxKind.Неизвестно, FrameVariants.ClassifyGearbox("отсутствует"));
        Assert.Equal(DriveType.Полный, FrameVariants.ClassifyDrive("полный привод 4WD"));

        // A manual type conflicts with automatic text. A hydromechanical text next to a manual one
        // does not conflict with Автомат, and a dash or null text gives no conflict.
        Assert.True(FrameVariants.GearboxConflicts(TransmissionType.Механика, "автоматическая"));
        Assert.False(FrameVariants.GearboxConflicts(TransmissionType.Автомат, "механическая", "гидромеханическая"));
        Assert.False(FrameVariants.GearboxConflicts(TransmissionType.Механика, "-", null));

        // The frame is automatic with rear-drive text. A manual request therefore mismatches the
        // variant, and a front-drive request conflicts with the text. Fits passes when the
        // gearboxes are equal and the frame has no drive.
        var frame = new FrameValues(1, "Седан", TransmissionType.Автомат, null, null, null, "заднеприводная");
        Assert.True(FrameVariants.MismatchesVariant(TransmissionType.Механика, null, frame));
        Assert.True(FrameVariants.TextConflicts(null, DriveType.Передний, frame));
        Assert.True(FrameVariants.Fits(TransmissionType.Автомат, DriveType.Передний, TransmissionType.Автомат, null));
        // DisplayName joins the body name and the gearbox's short form with a comma.
        Assert.Equal("Седан, АКПП", frame.DisplayName);
    }

    [Fact]
    public void ComboValueMatch_FindsCanonicalName()
    {
        // The index ignores case and surrounding spaces and treats ё as е, keeping the first
        // spelling it saw, so "  ЧЕРНЫЙ " maps to "Чёрный". Text missing from the index comes back
        // trimmed, and blank text gives null.
        var index = ComboValueMatch.BuildIndex(["Чёрный", "Белый", "черный"]);
        Assert.Equal("Чёрный", ComboValueMatch.Canonical(index, "  ЧЕРНЫЙ "));
        Assert.Equal("Синий", ComboValueMatch.Canonical(index, " Синий "));
        Assert.Null(ComboValueMatch.Canonical(index, " "));
    }

    [Fact]
    public void IndicatorsTable_ForDocumentKeepsRowsOfThatDocument()
    {
        var table = new IndicatorsTableModel
        {
            Rows =
            [
                new() { IndicatorId = 1, Documents = IndicatorDocuments.Все },
                new() { IndicatorId = 2, Documents = IndicatorDocuments.ПротоколИспытаний },
                new() { IndicatorId = 3, Documents = IndicatorDocuments.ПротоколПервичныхЗаписей },
            ]
        };
        // false keeps the test-protocol rows and true keeps the primary-records rows, each
        // together with the rows marked Все.
        Assert.Equal(new[] { 1, 2 }, table.ForDocument(false).Rows.Select(r => r.IndicatorId));
        Assert.Equal(new[] { 1, 3 }, table.ForDocument(true).Rows.Select(r => r.IndicatorId));
    }

    [Fact]
    public void RoslynEvalModel_GetParameterByTag()
    {
        // A null entry and a repeated tag show that the lookup skips nulls and returns the first
        // match. The V_VIN call below shows that the tag comparison is case-sensitive.
        var model = new RoslynEvalModel
        {
            Parameters = [null!, new() { Tag = "v_vin", Value = "A" }, new() { Tag = "v_vin", Value = "B" }]
        };
        Assert.Equal("A", model.GetParameterByTag("v_vin")!.Value);
        Assert.Null(model.GetParameterByTag("V_VIN"));
        // A model with no parameters gives null rather than throwing.
        Assert.Null(new RoslynEvalModel().GetParameterByTag("v_vin"));
    }

    [Fact]
    public void AttachedFilesCatalog_TryParsePath()
    {
        // A path is owner type, property and file type separated by '|'. Surrounding spaces and
        // the empty segment of "||" are ignored.
        Assert.True(AttachedFilesCatalog.TryParsePath(" DocChecklistModel || AttachedFiles | ФотоVinНомер ", out var owner, out var type));
        Assert.Equal(typeof(DocChecklistModel), owner);
        Assert.Equal(FileType.ФотоVinНомер, type);

        // An unknown file type fails and sets owner to null. A path without a file type fails, and
        // so does FileModel as the owner.
        Assert.False(AttachedFilesCatalog.TryParsePath("DocChecklistModel|AttachedFiles|9999", out owner, out _));
        Assert.Null(owner);
        Assert.False(AttachedFilesCatalog.TryParsePath("DocChecklistModel|AttachedFiles", out _, out _));
        Assert.False(AttachedFilesCatalog.TryParsePath("FileModel|AttachedFiles|Прочее", out _, out _));
    }

    [Fact]
    public void MeasureNorm_BoundsAndDescription()
    {
        // Min and Max are inclusive: 40 and 50 pass, 50.01 fails.
        var norm = new MeasureNormAttribute { Min = 40, Max = 50 };
        Assert.True(norm.IsWithin(40m) && norm.IsWithin(50m));
        Assert.False(norm.IsWithin(50.01m));
        // Without a Unit, "мм" is used. Numbers are rounded to two decimals and written with a
        // comma (45.678 gives 45,68). A blank unit is left out, and no bounds at all gives an
        // empty string.
        Assert.Equal("от 40 до 50 мм", norm.Describe());
        Assert.Equal("не менее 45,68 мм", new MeasureNormAttribute { Min = 45.678 }.Describe());
        Assert.Equal("не более 3", new MeasureNormAttribute { Max = 3, Unit = " " }.Describe());
        Assert.Equal("", new MeasureNormAttribute().Describe());
    }

    [Fact]
    public void MenuPath_CallFormsGiveTheSameMeaning()
    {
        // Reads the attribute straight off each model type, so the asserts check the values its
        // different constructor forms produce.
        MenuPathAttribute Of<T>() => (MenuPathAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(MenuPathAttribute))!;

        Assert.Equal(2, Of<GostClauseModel>().Order);
        Assert.Equal("Адреса", Of<JalriTo.Fgis.FgisAddressModel>().Caption);
        Assert.Equal(MenuFormType.List, Of<VehicleModelModel>().FormType);
        // UserTypes stays null when no roles are listed; otherwise it is the set of the listed
        // roles.
        Assert.Null(Of<GostClauseModel>().UserTypes);
        Assert.Equal(new HashSet<UserType> { UserType.Руководитель, UserType.Администратор }, Of<StatusModel>().UserTypes);
        Assert.Equal(new HashSet<UserType> { UserType.Администратор }, Of<SysOptionModel>().UserTypes);
    }

    [Fact]
    public void DocChecklist_TireSizes()
    {
        // Sizes are written as width/height followed by the trimmed radius. A bare " 16 " gets "R"
        // in front (205/55R16), while "ZR17" is kept as written (225/45ZR17). A missing height
        // gives an empty string.
        var checklist = new DocChecklistModel { FrontTireWidth = 205, FrontTireHeight = 55, FrontTireRadius = " 16 ", RearTireWidth = 225, RearTireHeight = 45, RearTireRadius = "ZR17" };
        Assert.Equal("205/55R16", checklist.FrontTires);
        Assert.Equal("225/45ZR17", checklist.RearTireSize());
        checklist.FrontTireHeight = null;
        Assert.Equal("", checklist.FrontTireSize());
    }

    [Fact]
    public void Models_RaisePropertyChangedWithThePropertyName()
    {
        // Models notify by hand under several names, and the weaver adds notifications to plain
        // properties; a binding needs the changed property's own name either way.
        List<string?> Changes(INotifyPropertyChanged model, Action change)
        {
            // Records each PropertyName raised while change runs, in the order raised.
            var names = new List<string?>();
            model.PropertyChanged += (_, e) => names.Add(e.PropertyName);
            change();
            return names;
        }

        var file = new FileModel();
        Assert.Contains("Filename", Changes(file, () => file.Filename = "a.pdf"));
        var condition = new DocConditionModel();
        Assert.Contains("LaboratoryAddressId", Changes(condition, () => condition.LaboratoryAddressId = 4));
        var brand = new VehicleBrandModel();
        Assert.Contains("Name", Changes(brand, () => brand.Name = "Лада"));
        // Setting the same value again raises nothing.
        Assert.Empty(Changes(brand, () => brand.Name = "Лада"));
        var parameter = new ParameterModel();
        Assert.Contains("Name", Changes(parameter, () => parameter.Name = "VIN"));
        var checklist = new DocChecklistModel();
        // Setting a tire field also notifies the derived FrontTires property.
        Assert.Contains("FrontTires", Changes(checklist, () => checklist.FrontTireWidth = 205));
        var status = new StatusModel();
        Assert.Contains("Name", Changes(status, () => status.Name = "Новая"));
        var item = new ProcessItemModel();
        // The exact list: ErrorMessage is raised once and no other name is raised with it.
        Assert.Equal(["ErrorMessage"], Changes(item, () => item.ErrorMessage = "Нет связи"));
    }
}
