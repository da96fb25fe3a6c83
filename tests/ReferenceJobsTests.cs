/*
 * Checks the reference-data jobs end to end through the program's own services and forms, on the
 * database the Program fixture prepared. Seed creates the records each fact needs, giving them
 * unique names from a shared counter. It caches one laboratory and one imported certificate for
 * the whole run, so facts that reuse them see the same rows. Each fact inserts what it needs, then
 * asserts on what the services read back, the validation messages they throw, or what a form shows
 * once Ui.Run has pumped it.
 */
using System.ComponentModel.DataAnnotations;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Fgis;
using JalriTo.Gosts;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Sign;
using JalriTo.Vehicle;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;
using DriveType = JalriTo.Documents.DriveType;

namespace Velsabex.Tests;

/// <summary>A laboratory with an address and a lane, made once through the program's services.</summary>
public static class Seed
{
    /// <summary>
    /// Cached by Laboratory so facts that need any laboratory share one. A fact that needs a
    /// second, distinct laboratory calls NewLaboratory instead.
    /// </summary>
    private static (int Id, int AddressId, int LaneId, int CustomerId)? _lab;
    /// <summary>
    /// Starts from the current time in milliseconds, so numbers from separate runs on one database
    /// are unlikely to collide. The modulo keeps the value in int range for the cast.
    /// </summary>
    private static int _n = (int)(DateTime.Now.Ticks / 10_000 % 1_000_000_000);

    /// <summary>A number no other caller of this run gets.</summary>
    public static int Next() => Interlocked.Increment(ref _n);

    /// <summary>
    /// With ??= on the nullable tuple, the first call creates the laboratory and later calls return
    /// the same ids.
    /// </summary>
    public static (int Id, int AddressId, int LaneId, int CustomerId) Laboratory() => _lab ??= NewLaboratory();

    /// <summary>
    /// Builds the chain customer, laboratory, address, lane, each insert using the id of the one
    /// before, and returns all four ids.
    /// </summary>
    public static (int Id, int AddressId, int LaneId, int CustomerId) NewLaboratory()
    {
        var n = Next();
        var customer = Id(new CustomerModel { Name = "ООО Лаб " + n, BossBasis = "Устава" });
        var lab = Id(new LaboratoryModel { Name = "Лаборатория " + n, CustomerId = customer, LicenseNo = "RA.RU." + n });
        var address = Id(new LaboratoryAddressModel { LaboratoryId = lab, Name = "Адрес " + n, Address1 = "Москва" });
        return (lab, address, Id(new LaboratoryLaneModel { LaboratoryAddressId = address, Name = "Линия " + n }), customer);
    }

    /// <summary>Inserts the record through the service the program uses for its model.</summary>
    public static int Id<T>(T record) where T : BaseModel =>
        record.Id = UiExts.GetCrudService<T>().InsertAsync(record).GetAwaiter().GetResult();

    /// <summary>
    /// Reads back through the same service the program uses, so names joined by the view are filled
    /// in.
    /// </summary>
    public static T Get<T>(int id) where T : BaseModel => UiExts.GetCrudService<T>().GetAsync(id).GetAwaiter().GetResult()!;

    /// <summary>An active checklist parameter with a tag of its own.</summary>
    public static ParameterModel Parameter(ParameterType type)
    {
        // The tag t_<n> is unique per call, and Sort takes n modulo 1000 to keep it small.
        var n = Next();
        return Get<ParameterModel>(Id(new ParameterModel { Name = "Параметр " + n, Tag = "t_" + n, Start = DateTime.Today.AddYears(-1), IsActive = true, Source = SourceType.Checklist, Type = type, Fraction = 1, Sort = n % 1000 }));
    }

    /// <summary>A self-signed certificate of Иванов Иван Иванович (ООО Лаб), its key usable to 01.01.2030.</summary>
    public const string CertificateBase64 = "MIIB5TCCAYugAwIBAgIUGC0AkRVFxbHhhMmN/V9KYOzOAZYwCgYIKoZIzj0EAwIwUzEVMBMGA1UEBAwM0JjQstCw0L3QvtCyMSIwIAYDVQQqDBnQmNCy0LDQvSDQmNCy0LDQvdC+0LLQuNGHMRYwFAYDVQQDDA3QntCe0J4g0JvQsNCxMB4XDTI2MTIxMzE2MTAwMFoXDTM2MTIxMDE2MTAwMFowUzEVMBMGA1UEBAwM0JjQstCw0L3QvtCyMSIwIAYDVQQqDBnQmNCy0LDQvSDQmNCy0LDQvdC+0LLQuNGHMRYwFAYDVQQDDA3QntCe0J4g0JvQsNCxMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEXbZtPpBmvdRQjT9ljtM8usYpxywwAbwbppM89C7QK8Ke4iao+2xTHOlhFKngXS4VBOTciCAZHP1MGReCmZKFc6M9MDswGgYDVR0QBBMwEYEPMjAzMDAxMDEwMDAwMDBaMB0GA1UdDgQWBBRMQxHyRcE9luX/eOzFFwxfKtfkdDAKBggqhkjOPQQDAgNIADBFAiBbV2piU5h94k4eRuorfEZIyWNLIYPDPc/c8EhndPRFGwIhAJhxBXrp8MdeRf2G/vIzHYgPHvh6WtYH07F07aGsIM9/";

    /// <summary>
    /// Caches the first import, so later calls get that record and its Added flag instead of
    /// importing again.
    /// </summary>
    private static (SignCertificateModel, bool)? _certificate;

    /// <summary>The certificate as its first import through the program gave it.</summary>
    public static (SignCertificateModel Certificate, bool Added) Certificate() => _certificate ??=
        new SignCertificatesService().ImportAsync(SignCertificates.Load(System.Text.Encoding.ASCII.GetBytes(CertificateBase64))).GetAwaiter().GetResult();

    /// <summary>A brand, model, category and frame.</summary>
    public static VehicleFrameModel Frame(string category = "M1")
    {
        // Brand, model and engine get unique names. The category reuses the given code, so each
        // call adds another category row with that code.
        var n = Next();
        var brand = Id(new VehicleBrandModel { Name = "Марка " + n });
        var model = Id(new VehicleModelModel { BrandId = brand, Name = "Модель " + n });
        var cat = Id(new VehicleCategoryModel { Code = category, Name = category });
        var engine = Id(new VehicleEngineModel { BrandId = brand, Name = "Двигатель " + n });
        var frame = new VehicleFrameModel { Name = "Кузов " + n, ModelId = model, CategoryId = cat, EngineId = engine };
        // Re-read after the insert so view-joined names, such as the BrandName that J19 relies on,
        // are present.
        Id(frame);
        return Get<VehicleFrameModel>(frame.Id);
    }
}

/// <summary>
/// Joins the Program collection, so the fixture's schema and signed-in administrator are in place
/// before any fact runs.
/// </summary>
[Collection("Program")]
public class ReferenceJobsTests
{
    [Fact]
    public void J04_Customers_AreKeptWithTheirBankDetails()
    {
        var customers = UiExts.GetCrudService<CustomerModel>();
        var id = Seed.Id(new CustomerModel { Name = "ООО Ромашка", Inn = "7707083893", BossBasis = "Устава", BankBik = "044525225" });
        var customer = Seed.Get<CustomerModel>(id);
        customer.BankName = "Сбербанк";
        Assert.True(customers.UpdateAsync(customer).GetAwaiter().GetResult());
        Assert.Equal("Сбербанк", Seed.Get<CustomerModel>(id).BankName);
        // GetListAsync takes a SQL condition over the alias x and an anonymous object for its
        // parameters.
        Assert.Contains(customers.GetListAsync("x.Inn = @inn", new { inn = "7707083893" }).GetAwaiter().GetResult(), c => c.Id == id);
    }

    [Fact]
    public void J07_LaboratoryPolicy_HidesAndRefusesOtherLaboratories()
    {
        var mine = Seed.Laboratory();
        var other = Seed.NewLaboratory();
        var user = Program.CurrentUser!;
        // Copies the administrator but limits the user to one laboratory. Finally restores the
        // full user.
        var restricted = new UserModel { Id = user.Id, Login = user.Login, Roles = user.Roles, Laboratories = [mine.Id] };
        Program.CurrentUser = restricted;
        try
        {
            var addresses = UiExts.GetCrudService<LaboratoryAddressModel>();
            // Reads are filtered: the other laboratory's address is missing from the list, and Get
            // returns null for it.
            var seen = addresses.GetListAsync().GetAwaiter().GetResult();
            Assert.Contains(seen, a => a.Id == mine.AddressId);
            Assert.DoesNotContain(seen, a => a.Id == other.AddressId);
            Assert.Null(addresses.GetAsync(other.AddressId).GetAwaiter().GetResult());
            // Moving one's own address to the other laboratory, or inserting an address there, is
            // refused with UnauthorizedAccessException.
            var moved = Seed.Get<LaboratoryAddressModel>(mine.AddressId);
            moved.LaboratoryId = other.Id;
            Assert.Throws<UnauthorizedAccessException>(() => addresses.UpdateAsync(moved).GetAwaiter().GetResult());
            Assert.Throws<UnauthorizedAccessException>(() => Seed.Id(new LaboratoryAddressModel { LaboratoryId = other.Id, Name = "Чужой", Address1 = "Тверь" }));
        }
        finally
        {
            Program.CurrentUser = user;
        }
    }

    [Fact]
    public void J05_Inspections_AreBoundToALaboratory()
    {
        var lab = Seed.Laboratory();
        var id = Seed.Id(new InspectionModel { LaboratoryId = lab.Id, Vin = "XTA210990Y2765432" });
        // The inspection read back carries the joined laboratory name, which Seed always starts
        // with "Лаборатория".
        Assert.StartsWith("Лаборатория", Seed.Get<InspectionModel>(id).LaboratoryName);
    }

    [Fact]
    public void J08_StaffAndPositions_WithShortNames()
    {
        var lab = Seed.Laboratory();
        var name = "Петров Пётр Петрович";
        var position = Seed.Id(new StaffPositionModel { Name = "Эксперт", NameRod = "Эксперта" });
        // GetShortPersonName puts the initials before the surname by default, and after it when
        // passed true.
        var staff = Seed.Id(new StaffModel { LaboratoryId = lab.Id, NameFull = name, NameShort = name.GetShortPersonName() });
        Assert.Equal("П.П. Петров", Seed.Get<StaffModel>(staff).NameShort);
        Assert.Equal("Петров П.П.", name.GetShortPersonName(true));
        Assert.Equal("Эксперта", Seed.Get<StaffPositionModel>(position).NameRod);
    }

    [Fact]
    public void J09_StaffPlan_RefusesALaneOfAnotherLaboratory()
    {
        var lab = Seed.Laboratory();
        var other = Seed.NewLaboratory();
        var staff = Seed.Id(new StaffModel { LaboratoryId = lab.Id, NameFull = "Сидоров С.С.", NameShort = "С.С. Сидоров" });
        var position = Seed.Id(new StaffPositionModel { Name = "Руководитель" });
        // ClaimTypes holds claim-type codes as text. "1" reads back as the legal-entity claim, and
        // the plan is found for that claim type but not for the private-person one.
        var plan = new StaffPlanModel { StaffId = staff, PositionId = position, StaffType = StaffPlanType.Руководитель, LaboratoryLaneId = lab.LaneId, Start = DateTime.Today.AddDays(-1), ClaimTypes = "1", Sort = 1 };
        Seed.Id(plan);
        Assert.Equal("Заявка от юридического лица", Seed.Get<StaffPlanModel>(plan.Id).ClaimTypesName);
        var names = new StaffPlanService().GetStaffPlanNamesAsync(lab.LaneId, DateTime.Today, ClaimType.ЗаявкаЮридическогоЛица).GetAwaiter().GetResult();
        Assert.Contains(names, n => n.StaffId == staff && n.Position == "Руководитель");
        Assert.Empty(new StaffPlanService().GetStaffPlanNamesAsync(lab.LaneId, DateTime.Today, ClaimType.ЗаявкаФизическогоЛица).GetAwaiter().GetResult().Where(n => n.StaffId == staff));
        // A lane of another laboratory is refused with a plain Exception carrying this message.
        var error = Assert.Throws<Exception>(() => Seed.Id(new StaffPlanModel { StaffId = staff, PositionId = position, LaboratoryLaneId = other.LaneId, Start = DateTime.Today, Sort = 2 }));
        Assert.Equal("Сотрудник и линия из разных лабораторий", error.Message);
    }

    [Fact]
    public void J11_J12_J13_Gauges_ChecksAndApplicability()
    {
        var lab = Seed.Laboratory();
        var gauge = Seed.Id(new GaugeModel { Tag = "  g_ruler ", GaugeName = "Линейка", GaugeCategory = GaugeCategory.СредствоИзмерения, HasChecks = true, IsActive = true, Sort = 1 });
        // The tag is stored trimmed.
        Assert.Equal("g_ruler", Seed.Get<GaugeModel>(gauge).Tag);
        Seed.Id(new GaugeLaneModel { GaugeId = gauge, LaboratoryLaneId = lab.LaneId });
        // A check is accepted for a measuring instrument. Below, one for auxiliary equipment is
        // refused with "Оборудование не требует поверки".
        var check = Seed.Id(new GaugesCheckModel { GaugeId = gauge, Document = "Свидетельство 1", Start = DateTime.Today, Expired = DateTime.Today.AddYears(1) });
        Assert.Equal(gauge, Seed.Get<GaugesCheckModel>(check).GaugeId);
        var helper = Seed.Id(new GaugeModel { Tag = "g_cone", GaugeName = "Конус", GaugeCategory = GaugeCategory.ВспомогательноеОборудование, Sort = 2 });
        Assert.Equal("Оборудование не требует поверки", Assert.Throws<Exception>(() => Seed.Id(new GaugesCheckModel { GaugeId = helper, Document = "x", Start = DateTime.Today, Expired = DateTime.Today })).Message);

        // EngineTypes is a comma list of codes that reads back as names. A space after a comma is
        // allowed.
        var applicable = Seed.Id(new GaugeApplicableModel { GaugeId = gauge, EngineTypes = "0, 4", DateBegin = DateTime.Today });
        Assert.Equal("Бензин, Электро", Seed.Get<GaugeApplicableModel>(applicable).EngineTypesName);
        var service = new GaugeApplicableService();
        // SetStartDateAsync changes DateBegin and leaves OptimisticLockField at 1 after this one
        // change.
        Assert.True(service.SetStartDateAsync(applicable, new DateTime(2024, 1, 1)).GetAwaiter().GetResult());
        var moved = Seed.Get<GaugeApplicableModel>(applicable);
        Assert.Equal(new DateTime(2024, 1, 1), moved.DateBegin);
        Assert.Equal(1, moved.OptimisticLockField);
    }

    [Fact]
    public void J14_J10_IndicatorsWithApplicabilityAndScope()
    {
        var lab = Seed.Laboratory();
        // Builds the chain standard, clause, indicator, indicator value (linked to a parameter),
        // plus diesel-only applicability from yesterday.
        var gost = Seed.Id(new GostModel { Code = "ГОСТ 33997-2016", Sort = 1, Start = DateTime.Today, IsActive = true });
        var clause = Seed.Id(new GostClauseModel { GostId = gost, Code = "4.3", Sort = 1 });
        var conclusion = Seed.Id(new TestConclusionModel { Text = "Соответствует", Sort = 1 });
        var indicator = Seed.Id(new TestIndicatorModel { GostClauseId = clause, ConclusionId = conclusion, Characteristic = "Тормозной путь", Sort = 1, Start = DateTime.Today, IsActive = true });
        var parameter = Seed.Parameter(ParameterType.Number);
        Seed.Id(new TestIndicatorValueModel { TestIndicatorId = indicator, ParameterId = parameter.Id, Sort = 1 });
        var applicable = Seed.Id(new TestIndicatorApplicableModel { IndicatorId = indicator, EngineTypes = "2", DateBegin = DateTime.Today.AddDays(-1) });
        Assert.Equal("Дизель", Seed.Get<TestIndicatorApplicableModel>(applicable).EngineTypesName);
        // The parameter is applicable to diesel today but not to petrol, which shows that
        // applicability is taken from its indicator.
        var ids = new ParametersService().GetApplicableParameterIdsAsync([parameter.Id], JalriTo.Mobile.EngineType.Дизель, DateTime.Today).GetAwaiter().GetResult();
        Assert.Contains(parameter.Id, ids);
        Assert.Empty(new ParametersService().GetApplicableParameterIdsAsync([parameter.Id], JalriTo.Mobile.EngineType.Бензин, DateTime.Today).GetAwaiter().GetResult());
        // The map is keyed by parameter id and joins the standard code, the clause code and the
        // characteristic with " · ".
        Assert.Equal("ГОСТ 33997-2016 · 4.3 · Тормозной путь", new ParametersService().GetIndicatorPathsAsync().GetAwaiter().GetResult()[parameter.Id]);

        // The laboratory scope links the laboratory to the indicator.
        var scope = Seed.Id(new LaboratoryScopeModel { LaboratoryId = lab.Id, IndicatorId = indicator, DateBegin = DateTime.Today });
        Assert.Equal(indicator, Seed.Get<LaboratoryScopeModel>(scope).IndicatorId);
    }

    [Fact]
    public void J16_Parameters_AreCheckedOnSave()
    {
        var service = new ParametersService();
        // Builds a valid checklist number parameter with a unique tag, then lets set break one
        // rule.
        ParameterModel New(Action<ParameterModel> set)
        {
            var p = new ParameterModel { Name = "Параметр", Tag = "p_" + Seed.Next(), Start = DateTime.Today, IsActive = true, Source = SourceType.Checklist, Type = ParameterType.Number, Fraction = 1 };
            set(p);
            return p;
        }
        // Returns the message of whatever exception the insert throws. ThrowsAny also accepts
        // derived types such as ValidationException.
        string Refused(Action<ParameterModel> set) => Assert.ThrowsAny<Exception>(() => service.InsertAsync(New(set)).GetAwaiter().GetResult()).Message;

        // Each call below breaks one save rule and checks the start or part of the message it
        // gets.
        Assert.StartsWith("Для предопределенного параметра", Refused(p => p.Source = SourceType.Predefined));
        Assert.Equal("Обозначение в макете не должно содержать символов { }", Refused(p => p.Tag = "{vin}"));
        Assert.Contains("занято программой", Refused(p => p.Tag = NormDocClauses.ReservedTags[0]));
        // Delta and step are refused on a string parameter.
        Assert.StartsWith("Дребезг", Refused(p => { p.Type = ParameterType.String; p.Delta = 1; p.Step = 1; }));
        // A step of 2 over a delta of 1 is refused.
        Assert.Equal("Шаг дребезга не должен превышать дельту", Refused(p => { p.Delta = 1; p.Step = 2; }));
        // With Fraction 1, a step of 0.05 has more decimals than the parameter keeps.
        Assert.StartsWith("Дробная часть дельты/шага", Refused(p => { p.Delta = 1; p.Step = 0.05m; }));
        Assert.StartsWith("Формат вывода", Refused(p => p.OutputFormat = OutputFormat.ДатаDDMMYYYY));
        Assert.StartsWith("«Замена» заполнена", Refused(p => p.FallbackText = "Не применяется"));
        Assert.Contains("условие читает только отметку", Refused(p => { p.ShowValueWhenSet = "DocChecklistModel|Vin"; p.FallbackText = "-"; }));
        Assert.StartsWith("«Опция исторички» — только", Refused(p => { p.Source = SourceType.Brand; p.HistoryOptionPath = "DocChecklistModel|OptDrl"; }));
        Assert.Contains("машина из заявки", Refused(p => { p.Source = SourceType.Predefined; p.Path = "DocClaimModel|Vin"; }));
        // RangeTo 10 puts a default of 12 out of range.
        Assert.StartsWith("Значение по умолчанию «12»", Refused(p => { p.RangeTo = 10; p.DefaultValue = "12"; }));

        // A pick-list default must be one of the parameter's values.
        var combo = Seed.Parameter(ParameterType.Combo);
        Seed.Id(new ParameterComboValueModel { ParameterId = combo.Id, Name = "Белый", Sort = 1 });
        combo = Seed.Get<ParameterModel>(combo.Id);
        // The default must match a pick-list value exactly. "белый" differs from "Белый" only in
        // case and is still refused. The exact spelling saves and is returned by
        // GetDefaultValuesAsync.
        combo.DefaultValue = "белый";
        Assert.Contains("нет в наборе значений", Assert.ThrowsAny<Exception>(() => service.UpdateAsync(combo).GetAwaiter().GetResult()).Message);
        combo.DefaultValue = "Белый";
        Assert.True(service.UpdateAsync(combo).GetAwaiter().GetResult());
        Assert.Equal("Белый", service.GetDefaultValuesAsync([combo.Id]).GetAwaiter().GetResult()[combo.Id].DefaultValue);
    }

    [Fact]
    public void J17_VehicleFrames_VariantsMustNotOverlap_AndKeepTheirParameters()
    {
        var frame = Seed.Frame();
        // With a gearbox set on the first frame, a twin with the same name, model, category and
        // engine is refused while it has neither gearbox nor drive, and saves once its gearbox
        // differs.
        frame.TransmissionType = TransmissionType.Механика;
        Assert.True(UiExts.GetCrudService<VehicleFrameModel>().UpdateAsync(frame).GetAwaiter().GetResult());
        var twin = new VehicleFrameModel { Name = frame.Name, ModelId = frame.ModelId, CategoryId = frame.CategoryId, EngineId = frame.EngineId };
        Assert.Contains("укажите тип КПП или привод", Assert.Throws<ValidationException>(() => Seed.Id(twin)).Message);
        twin.TransmissionType = TransmissionType.Автомат;
        Assert.True(Seed.Id(twin) > 0);

        var parameter = Seed.Parameter(ParameterType.Number);
        // Frame parameters go through the entity service. The value comes back untyped, so it is
        // converted to decimal before comparing.
        var parameters = UiExts.GetEntityService<VehicleFrameParameterModel>();
        var id = parameters.InsertAsync(new VehicleFrameParameterModel { MasterId = frame.Id, ParameterId = parameter.Id, ParameterType = ParameterType.Number, Value = 1.5m }).GetAwaiter().GetResult();
        Assert.Equal(1.5m, Convert.ToDecimal(parameters.GetAsync(id).GetAwaiter().GetResult()!.Value));
    }

    [Fact]
    public void J18_J19_TestHistory_IsOfferedForTheFrameAndCopiedToAVariant()
    {
        var frame = Seed.Frame();
        frame.TransmissionType = TransmissionType.Механика;
        UiExts.GetCrudService<VehicleFrameModel>().UpdateAsync(frame).GetAwaiter().GetResult();
        var parameter = Seed.Parameter(ParameterType.Number);
        Seed.Id(new VehicleTestHistoryModel { ParameterId = parameter.Id, FrameId = frame.Id, Value = "23,7", OptionState = TestValueOptionState.НеВажно });
        var history = new VehicleTestHistoryService();
        // The frame's history value is offered by parameter id.
        Assert.Equal("23,7", history.GetValuesForVehicleAsync(frame.Id, null, null!).GetAwaiter().GetResult()[parameter.Id].Value);

        var frames = new VehicleFramesService();
        // GetCopyAsync leaves ModelId at 0, so model, category and a different gearbox are set
        // before the variant is inserted.
        var variant = frames.GetCopyAsync(frame.Id).GetAwaiter().GetResult();
        Assert.Equal(0, variant.ModelId);
        variant.ModelId = frame.ModelId;
        variant.CategoryId = frame.CategoryId;
        variant.TransmissionType = TransmissionType.Автомат;
        Seed.Id(variant);
        // Returns the number of rows copied: one the first time, none the second, because rows
        // already present are skipped.
        Assert.Equal(1, frames.CopyHistoryAsync(frame.Id, variant.Id).GetAwaiter().GetResult());
        Assert.Equal(0, frames.CopyHistoryAsync(frame.Id, variant.Id).GetAwaiter().GetResult());
        Assert.Equal("23,7", history.GetValuesForVehicleAsync(variant.Id, null, null!).GetAwaiter().GetResult()[parameter.Id].Value);
    }

    [Fact]
    public void J20_FgisAddressesAndConsumerTypes()
    {
        var lab = Seed.Laboratory();
        var other = Seed.NewLaboratory();
        // An FGIS address must use an address of the same laboratory; the other laboratory's
        // address is refused with this message.
        Assert.True(Seed.Id(new FgisAddressModel { LaboratoryId = lab.Id, LaboratoryAddressId = lab.AddressId, Name = "Адрес ФГИС" }) > 0);
        Assert.Equal("Адрес не принадлежит указанной лаборатории", Assert.Throws<Exception>(() => Seed.Id(new FgisAddressModel { LaboratoryId = lab.Id, LaboratoryAddressId = other.AddressId })).Message);
        var type = Seed.Id(new FgisConsumerTypeModel { Name = "Физлицо", ClaimTypes = "1,0" });
        // The codes "1,0" read back as names in the order given, joined by a bare comma.
        Assert.Equal("Заявка от физического лица,Заявка от юридического лица", Seed.Get<FgisConsumerTypeModel>(type).ClaimTypesName);
    }

    [Fact]
    public void J21_Templates_ForAnAddressOfTheirLaboratory()
    {
        var lab = Seed.Laboratory();
        var other = Seed.NewLaboratory();
        var m1 = Seed.Id(new VehicleCategoryModel { Code = "M1" });
        var n1 = Seed.Id(new VehicleCategoryModel { Code = "N1" });
        // Categories is a list of category ids. The non-numeric "x" is skipped, and the names read
        // back as "M1, N1".
        var id = Seed.Id(new TemplateModel { LaboratoryId = lab.Id, LaboratoryAddressId = lab.AddressId, Name = "Протокол", Categories = $"{m1}, x,{n1}", Start = DateTime.Today, IsActive = true });
        Assert.Equal("M1, N1", Seed.Get<TemplateModel>(id).CategoriesName);
        Assert.Equal("Адрес не принадлежит лаборатории", Assert.Throws<Exception>(() => Seed.Id(new TemplateModel { LaboratoryId = lab.Id, LaboratoryAddressId = other.AddressId, Name = "x", Start = DateTime.Today })).Message);
        // A blank template is kept per laboratory, without an address.
        Assert.True(Seed.Id(new TemplateBlankModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Name = "Бланк", Start = DateTime.Today }) > 0);
    }

    [Fact]
    public void J22_J23_Certificates_AreImportedOnceAndHaveOneKindOfOwner()
    {
        var (certificate, added) = Seed.Certificate();
        // The cached first import reports Added; importing the same certificate again does not.
        Assert.True(added);
        var x509 = SignCertificates.Load(System.Text.Encoding.ASCII.GetBytes(Seed.CertificateBase64));
        var service = new SignCertificatesService();
        Assert.Equal("Иванов Иван Иванович", certificate.OwnerName);
        // The key's end is compared as a UTC date.
        Assert.Equal(new DateTime(2030, 1, 1), certificate.KeyValidTo!.Value.ToUniversalTime().Date);
        Assert.False(service.ImportAsync(x509).GetAwaiter().GetResult().Added);
        // Deleting the imported certificate and inserting one by hand are both refused with
        // ValidationException.
        Assert.Throws<ValidationException>(() => service.DeleteAsync(certificate.Id).GetAwaiter().GetResult());
        Assert.Throws<ValidationException>(() => Seed.Id(new SignCertificateModel { OwnerName = "Вручную" }));

        var lab = Seed.Laboratory();
        var staff = Seed.Id(new StaffModel { LaboratoryId = lab.Id, NameFull = "Иванов Иван Иванович", NameShort = "И.И. Иванов" });
        Seed.Id(new SignCertificateStaffModel { StaffId = staff, CertificateId = certificate.Id });
        // Through the staff link the owner name is read from the certificate.
        Assert.Equal("Иванов Иван Иванович", UiExts.GetCrudService<SignCertificateStaffModel>().GetListAsync("x.StaffId = @staff", new { staff }).GetAwaiter().GetResult().Single().OwnerName);
        var broker = Seed.Id(new BrokerModel { Name = "Брокер", Start = DateTime.Today });
        // Once a certificate is tied to staff, it cannot also be tied to a broker.
        Assert.Contains("Это сертификат сотрудника", Assert.Throws<ValidationException>(() => Seed.Id(new SignCertificateBrokerModel { BrokerId = broker, CertificateId = certificate.Id })).Message);
    }

    [Fact]
    public void J24_SignSequence_IsFilledFromTheTemplateWithoutOverlaps()
    {
        // A new laboratory is used because filling is refused when existing steps already cover
        // the date.
        var lab = Seed.NewLaboratory();
        var service = new SignSequenceService();
        // Returns the number of steps inserted, one per template entry. Filling again from the
        // next day overlaps and is refused.
        Assert.Equal(SignSequenceService.Template.Count, service.FillFromTemplateAsync(lab.Id, DateTime.Today).GetAwaiter().GetResult());
        Assert.Throws<ValidationException>(() => service.FillFromTemplateAsync(lab.Id, DateTime.Today.AddDays(1)).GetAwaiter().GetResult());
        // The steps active at a time of today are numbered 1 up to the template count.
        var active = service.ActiveAsync(lab.Id, DateTime.Today.AddHours(15)).GetAwaiter().GetResult();
        Assert.Equal(Enumerable.Range(1, SignSequenceService.Template.Count), active.Select(s => s.Seq));
        // Step 3 already exists from the template, so the clash is refused even in a later period.
        var clash = new SignSequenceModel { LaboratoryId = lab.Id, Seq = 3, DocumentType = SignDocumentType.Заявка, Role = StaffPlanType.Эксперт, Start = DateTime.Today.AddMonths(1) };
        Assert.Contains("Шаг 3 в этой лаборатории уже есть", Assert.Throws<ValidationException>(() => Seed.Id(clash)).Message);
        // With the Прочие role and a pause of 5 to 1, both validation messages come back joined in
        // one.
        clash.Role = StaffPlanType.Прочие;
        clash.PauseFromSec = 5;
        clash.PauseToSec = 1;
        Assert.Equal("Очерёдность подписания: подписант — руководитель, эксперт, стажёр или представитель; перерыв: «до» меньше, чем «от»",
            Assert.Throws<ValidationException>(() => Seed.Id(clash)).Message);
    }

    [Fact]
    public void J25_J49_SettingsAreTheOneSystemRow()
    {
        var sign = new SignOptionsService();
        var options = sign.GetCurrentAsync().GetAwaiter().GetResult()!;
        options.SignCertificateWarnDays = 21;
        // An Id of 7 does not stop the update, and the static WarnDays picks up the new value. A
        // second row cannot be inserted.
        options.Id = 7;
        Assert.True(sign.UpdateAsync(options).GetAwaiter().GetResult());
        Assert.Equal(21, SignOptionsService.WarnDays);
        Assert.Throws<ValidationException>(() => sign.InsertAsync(new SignOptionsModel()).GetAwaiter().GetResult());

        var system = new SysOptionsCrudService();
        var row = system.GetCurrentAsync().GetAwaiter().GetResult()!;
        // The system row has Id 1. A pause whose "to" is below its "from" is refused, a valid
        // range saves, and delete is not supported.
        Assert.Equal(1, row.Id);
        row.FgisPauseFromSec = 30;
        row.FgisPauseToSec = 10;
        Assert.Throws<ValidationException>(() => system.UpdateAsync(row).GetAwaiter().GetResult());
        row.FgisPauseToSec = 40;
        Assert.True(system.UpdateAsync(row).GetAwaiter().GetResult());
        Assert.Equal(40, system.GetCurrentAsync().GetAwaiter().GetResult()!.FgisPauseToSec);
        Assert.Throws<NotSupportedException>(() => system.DeleteAsync(1).GetAwaiter().GetResult());
    }

    [Fact]
    public void J26_TimeStampServices_KeepTheirCheckResult()
    {
        var listener = new System.Net.HttpListener();
        // The port is taken from the counter, so runs differ. A background task answers the single
        // request with HTTP 503.
        var port = 18000 + Seed.Next() % 1000;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        try
        {
            _ = Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.StatusCode = 503;
                context.Response.Close();
            });
            var id = Seed.Id(new SignTspModel { Name = "Местная", Address = $"http://127.0.0.1:{port}/", Sort = 1, IsActive = true });
            var service = new SignTspService();
            // CheckAsync stores its result text on the record, so the re-read row shows the
            // status. A failed check still leaves the service in the active list.
            var check = service.CheckAsync(Seed.Get<SignTspModel>(id)).GetAwaiter().GetResult();
            Assert.False(check.Ok);
            Assert.StartsWith("Не работает: служба ответила HTTP 503", Seed.Get<SignTspModel>(id).CheckResult);
            Assert.Contains(service.ActiveAsync().GetAwaiter().GetResult(), t => t.Id == id);
        }
        finally
        {
            listener.Stop();
        }
    }

    [Fact]
    public void J15_IndicatorsTree_ShowsTheStandardsInOrderAndMovesAnIndicator()
    {
        // A unique GOST code keeps this fact's tree nodes apart from those of other facts.
        var gost = Seed.Id(new GostModel { Code = "ГОСТ Р " + Seed.Next(), Sort = 1, Start = DateTime.Today, IsActive = true });
        var clause = Seed.Id(new GostClauseModel { GostId = gost, Code = "4.1", Sort = 1 });
        var first = Seed.Id(new TestIndicatorModel { GostClauseId = clause, Characteristic = "Свет", Sort = 1, Start = DateTime.Today });
        var second = Seed.Id(new TestIndicatorModel { GostClauseId = clause, Characteristic = "Шум", Sort = 2, Start = DateTime.Today });
        var parameter = Seed.Parameter(ParameterType.Number);
        Seed.Id(new TestIndicatorValueModel { TestIndicatorId = first, ParameterId = parameter.Id, Sort = 1 });
        using var tree = new Velsabex.Forms.Refs.TestIndicatorsTreeForm();
        var list = (DevExpress.XtraTreeList.TreeList)Ui.Member(tree, "_tree")!;
        // Node keys are a letter and an id: g for a standard, c for a clause, i for an indicator.
        // Only this fact's nodes are kept.
        List<Velsabex.Forms.Refs.TestIndicatorsTreeForm.TreeNode> Nodes() => (list.DataSource as List<Velsabex.Forms.Refs.TestIndicatorsTreeForm.TreeNode> ?? []).Where(n => n.Key == "g" + gost || n.Key.StartsWith("c" + clause) || n.Key == "i" + first || n.Key == "i" + second).ToList();
        Assert.Empty(Ui.Run(() => { tree.Show(); return Task.CompletedTask; }, () => Nodes().Count == 4));
        Assert.Equal(["g" + gost, "c" + clause, "i" + first, "i" + second], Nodes().Select(n => n.Key));
        // The first indicator's node shows its parameter tag in double braces.
        Assert.Equal("{{" + parameter.Tag + "}}", Nodes()[2].Value);

        // Moving the focused first indicator down by one swaps the Sort values of the two
        // indicators.
        list.FocusedNode = list.FindNodeByFieldValue("Key", "i" + first);
        Assert.Empty(Ui.Run(() => (Task)Ui.Member(tree, "MoveFocusedAsync", 1)!));
        Assert.Equal((2, 1), (Seed.Get<TestIndicatorModel>(first).Sort, Seed.Get<TestIndicatorModel>(second).Sort));
    }

    [Fact]
    public void J19_VehicleCatalog_CreatesAFrameVariantWithItsHistory()
    {
        var frame = Seed.Frame();
        Seed.Id(new VehicleTestHistoryModel { ParameterId = Seed.Parameter(ParameterType.Number).Id, FrameId = frame.Id, Value = "7", OptionState = TestValueOptionState.НеВажно });
        // Calls the private static form method by reflection. With neither gearbox nor drive on
        // the frame it reports one message and creates nothing.
        Task<int?> Create() => (Task<int?>)typeof(Velsabex.Forms.VehicleCatalogForm).GetMethod("CreateFrameVariantAsync", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.Invoke(null, [frame])!;
        Assert.StartsWith("Вариант кузова: Сначала укажите у кузова", Assert.Single(Ui.Run(Create)));

        frame.TransmissionType = TransmissionType.Механика;
        UiExts.GetCrudService<VehicleFrameModel>().UpdateAsync(frame).GetAwaiter().GetResult();
        Task<int?>? created = null;
        using var main = new Velsabex.Forms.MainForm();
        Program.MainForm = main;
        try
        {
            // The dialog handler edits the opened record form and saves it. A timer closes the
            // form once the record has an id and no unsaved changes, so the returned task
            // completes.
            Assert.Empty(Ui.Run(() => created = Create(), dialog: form =>
            {
                var record = (Velsabex.Controls.ABaseRecordForm<VehicleFrameModel>)form;
                record.Record!.TransmissionType = TransmissionType.Автомат;
                Ui.Member(form, "SaveBtnOnItemClick", null!, null!);
                var closer = new System.Windows.Forms.Timer { Interval = 20 };
                closer.Tick += (_, _) =>
                {
                    if (record.Record.Id <= 0 || (bool)Ui.Member(form, "HasRecordChanged")!) return;
                    closer.Dispose();
                    form.Close();
                };
                closer.Start();
            }));
        }
        finally
        {
            Program.MainForm = null;
        }
        // The variant keeps the model, has the changed gearbox, and received the frame's history
        // value.
        var variant = Seed.Get<VehicleFrameModel>(created!.Result!.Value);
        Assert.Equal((frame.ModelId, TransmissionType.Автомат), (variant.ModelId, variant.TransmissionType));
        Assert.Equal("7", new VehicleTestHistoryService().GetValuesForVehicleAsync(variant.Id, null, null!).GetAwaiter().GetResult().Values.Single().Value);

        // In «Каталог ТС» a brand with no models empties the frames of the model focused before, and new frames lose its ModelId.
        var bare = Seed.Id(new VehicleBrandModel { Name = "Марка " + Seed.Next() });
        using var catalog = new Velsabex.Forms.VehicleCatalogForm();
        DevExpress.XtraGrid.Views.Grid.GridView View(string list) => (DevExpress.XtraGrid.Views.Grid.GridView)Ui.Member(Ui.Member(catalog, list)!, "GridVw")!;
        // Focuses a brand row by one field's value and pumps until the given condition holds.
        void FocusBrand(string field, object value, Func<bool> done) => Assert.Empty(Ui.Run(() => { View("_brandsList").FocusedRowHandle = View("_brandsList").LocateByValue(field, value); return Task.CompletedTask; }, done));
        Assert.Empty(Ui.Run(() => { catalog.Show(); return Task.CompletedTask; }, () => View("_brandsList").LocateByValue("Id", bare) >= 0));
        // Focusing the frame's brand first loads its two frames, the original and the variant, so
        // there are frames for the bare brand to clear.
        FocusBrand("Name", frame.BrandName, () => View("_framesList").RowCount == 2);
        FocusBrand("Id", bare, () => View("_modelsList").RowCount == 0 && View("_framesList").GridControl!.Controls["loadingPanel"]?.Visible != true);
        // After the bare brand no frames show, and new frames get no ModelId default.
        Assert.Equal((0, false), (View("_framesList").RowCount, ((Velsabex.Controls.BaseListControl<VehicleFrameModel>)Ui.Member(catalog, "_framesList")!).Options.RecordDefaultValues.ContainsKey("ModelId")));
    }

    [Fact]
    public void J13_GaugeApplicability_StartDateOfTheRowsTickedOneByOne()
    {
        var gauge = Seed.Id(new GaugeModel { Tag = "g_" + Seed.Next(), GaugeName = "Рулетка", GaugeCategory = GaugeCategory.СредствоИзмерения, IsActive = true, Sort = 1 });
        // Three applicability rows for one gauge; only the first and third will be ticked.
        var ids = new[] { 1, 2, 3 }.Select(_ => Seed.Id(new GaugeApplicableModel { GaugeId = gauge, EngineTypes = "0", DateBegin = DateTime.Today })).ToArray();
        using var list = (Velsabex.Forms.Refs.GaugeApplicableListForm)typeof(GaugeApplicableModel).GetListForm();
        var view = (DevExpress.XtraGrid.Views.Grid.GridView)Ui.Member(list, "GridVw")!;
        Assert.Empty(Ui.Run(() => { list.Show(); return Task.CompletedTask; }, () => view.LocateByValue("Id", ids[2]) >= 0));
        // A click on the tick of the row, as the mouse gives it to the grid.
        var grid = view.GridControl!.Controls.OfType<System.Windows.Forms.DataGridView>().Single();
        // Each click is sent to the grid's own mouse handlers at the centre of the tick cell in
        // column 0.
        foreach (var id in new[] { ids[0], ids[2] })
        {
            var cell = grid.GetCellDisplayRectangle(0, view.LocateByValue("Id", id), false);
            var click = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
            foreach (var step in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                Ui.Member(grid, step, click);
        }
        var date = new DateTime(2024, 3, 1);
        // The button opens a box. The handler sets the date and accepts it, and the run waits
        // until the loading panel hides.
        Assert.Empty(Ui.Run(() => { Ui.Member(list, "SetStartDatesBtnOnItemClick", null!, null!); return Task.CompletedTask; }, () => view.GridControl.Controls["loadingPanel"]?.Visible == false, box =>
        {
            box.Controls.OfType<DevExpress.XtraEditors.DateEdit>().Single().EditValue = date;
            ((System.Windows.Forms.Button)box.AcceptButton).PerformClick();
        }));
        // Only the ticked rows take the new date; the middle row keeps today.
        Assert.Equal([date, DateTime.Today, date], ids.Select(id => Seed.Get<GaugeApplicableModel>(id).DateBegin));
    }

    [Fact]
    public void J58_AChiefWithTheMenusFilled_KeepsTheMenuItemsGivenToItsRole()
    {
        // Pre-fills the visible-menu rows that give each role its menu items.
        new UsersMenuVisibleService().PreFillAsync().GetAwaiter().GetResult();
        var login = "chief" + Seed.Next();
        new UsersCrudService().InsertAsync(new UserModel { Login = login, Name = "Руководитель", Type = UserType.Руководитель, Password = "Ch1ef-pass" }).GetAwaiter().GetResult();
        var admin = Program.CurrentUser;
        // Signs in as the new chief through UserJobsTests' helper. Finally restores the
        // administrator and stops the scheduler.
        Program.CurrentUser = UserJobsTests.SignIn(login, "Ch1ef-pass");
        using var main = new Velsabex.Forms.MainForm();
        try
        {
            Assert.Empty(Ui.Run(() => { main.Show(); return Task.CompletedTask; }));
            // Captions come from the bar manager's items: the chief sees statuses but not system
            // settings.
            var captions = ((DevExpress.XtraBars.BarManager)Ui.Member(main, "BarMng")!).Items.Cast<DevExpress.XtraBars.BarItem>().Select(i => i.Caption).ToList();
            Assert.Contains("Статусы", captions);
            Assert.DoesNotContain("Системные настройки", captions);
        }
        finally
        {
            Program.CurrentUser = admin;
            main.Scheduler?.Shutdown().GetAwaiter().GetResult();
        }
    }
}
