/*
 * Exercises the FGIS-related parts of the program end to end. Each test seeds its own laboratory
 * and rows through Seed and Docs, then drives services, CRUD services and forms, and checks the
 * rows, results and Russian messages they produce. Form logic is reached by member name through
 * Ui.Member. Ui.Run runs a task with an optional callback for the dialog it opens and gives back
 * the messages shown, which the tests compare with expected lists. Async calls end in
 * GetAwaiter().GetResult(), so each test stays synchronous, and the Program collection keeps these
 * tests from running in parallel with the others in it.
 */
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Fgis;
using JalriTo.Fgis.Mapping;
using JalriTo.Gosts;
using JalriTo.Laboratory;
using Velsabex.Controls;
using Velsabex.Forms;
using Velsabex.Forms.Fgis;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

[Collection("Program")]
public class FgisJobsTests
{
    [Fact]
    public void J51_FgisClaims_OnePerProtocolType_StopWithoutNormDocs_AndKnowTheirProtocols()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.CommittedClaim(lab);
        // Both UsePi and UsePte are on, which the next assertion expects to turn the one claim
        // into two rows, one per protocol type.
        Seed.Id(new FgisLaboratorySettingModel { LaboratoryId = lab.Id, UsePi = true, UsePte = true, FgisPhone = "+74950000000" });
        var claims = new DocClaimsService();
        var rows = claims.GetFgisDocClaimsAsync([claim.Id]).GetAwaiter().GetResult();
        Assert.Equal([FgisProtocolType.ПИ, FgisProtocolType.ПротоколТехническойЭкспертизы], rows.Select(r => r.ProtocolType).OrderBy(t => t));
        // Each row carries the laboratory's LicenseNo as its registration number and has no
        // protocol yet.
        Assert.All(rows, r => Assert.Equal((Seed.Get<LaboratoryModel>(lab.Id).LicenseNo, false), (r.LaboratoryRegNumber, r.HasProtocol)));

        using var main = new MainForm();
        // OnLoad is called by name, so the main form's load logic runs without the form being
        // shown.
        Ui.Member(main, "OnLoad", main, EventArgs.Empty);
        using var form = new FgisDraftProtocolsListForm();
        var result = new ProcessItemModel();
        var todo = new KeyValuePair<FgisDocClaimModel, ToDoActionEnum>(rows[0], ToDoActionEnum.ВыгрузитьВоФгис);
        ((Task)Ui.Member(form, "ToDoAction", todo, typeof(ParametersValuesService), new ProcessFormParametersModel<FgisDocClaimModel>(), result, CancellationToken.None)!).GetAwaiter().GetResult();
        Assert.Equal(ProcessItemResult.Error, result.Result);
        Assert.StartsWith("Отсутствуют нормативные документы к объекту", result.ErrorMessage);

        Seed.Id(new FgisProtocolModel { DocClaimId = claim.Id, FgisId = 77, Type = FgisProtocolType.ПИ });
        Assert.Equal([true, false], claims.GetFgisDocClaimsAsync([claim.Id]).GetAwaiter().GetResult().OrderBy(r => r.ProtocolType).Select(r => r.HasProtocol));
    }

    [Fact]
    public void J52_FgisToken_IsAskedForAKnownLaboratoryOnly()
    {
        var lab = Seed.NewLaboratory();
        var licence = Seed.Get<LaboratoryModel>(lab.Id).LicenseNo;
        using var main = new MainForm();
        var args = new FgisLibV2.FgisGetTokenArgs(licence);
        var asked = new List<string>();
        // The callback records the token dialog's caption, types the token and presses Apply; the
        // empty list means no message was shown.
        Assert.Empty(Ui.Run(() => (Task)Ui.Member(main, "GetFgisTokenFunc", args)!, dialog: token =>
        {
            asked.Add(token.Text);
            ((TextEdit)Ui.Member(token, "TokenEdt")!).Text = "секрет";
            ((SimpleButton)Ui.Member(token, "ApplyBtn")!).PerformClick();
        }));
        // Exactly one dialog opened, and its caption ends with the laboratory's licence.
        Assert.EndsWith(licence, Assert.Single(asked));
        Assert.Equal(("секрет", false), (args.Token, args.Skip));

        var unknown = new FgisLibV2.FgisGetTokenArgs("RA.RU.нет");
        // For a licence that matches no laboratory, no dialog opens: the error is shown and the
        // args are marked to be skipped.
        Assert.Equal(["Ошибка получения токена: Не найдена лаборатория 'RA.RU.нет' в справочнике лабораторий"],
            Ui.Run(() => (Task)Ui.Member(main, "GetFgisTokenFunc", unknown)!));
        Assert.True(unknown.Skip);
    }

    [Fact]
    public void J51_FgisEmployeeRoles_FromTheMenu_RefuseAStaffMemberOfAnotherLaboratory()
    {
        var lab = Seed.NewLaboratory();
        var staff = Docs.Staff(lab, StaffPlanType.Эксперт, DateTime.Today);
        var other = Docs.Staff(Seed.NewLaboratory(), StaffPlanType.Эксперт, DateTime.Today);
        var employee = Seed.Id(new FgisEmployeeModel { LaboratoryId = lab.Id, FgisId = 5, Name = "Петров П.П." });
        // Single throws if no type, or more than one, carries this menu path and caption.
        var menu = typeof(FgisEmployeeRoleModel).Assembly.GetTypes().Single(t => t.GetCustomAttribute<MenuPathAttribute>() is { Path: "RefMenu|ФГИС", Caption: "Роли сотрудников" });
        using var form = menu.GetListForm();
        var roles = ((BaseListFormOptions<FgisEmployeeRoleModel>)Ui.Member(form, "Options")!).CrudService;
        FgisEmployeeRoleModel Role(int staffId) => new() { FgisEmployeeId = employee, StaffId = staffId, StaffType = StaffPlanType.Эксперт, FgisId = 7, Name = "Инженер" };
        // A role linking this laboratory's FGIS employee to a staff member of another laboratory
        // is refused with this message.
        Assert.Equal("Сотрудники из разных лабораторий", Assert.ThrowsAny<Exception>(() => roles.InsertAsync(Role(other)).GetAwaiter().GetResult()).Message);
        // InsertAsync returns the new id; the row read back carries both the employee's and the
        // staff member's names.
        var role = roles.GetAsync(roles.InsertAsync(Role(staff)).GetAwaiter().GetResult()).GetAwaiter().GetResult()!;
        Assert.Equal(("Петров П.П.", Seed.Get<StaffModel>(staff).NameShort), (role.FgisEmployeeName, role.StaffName));
    }

    [Fact]
    public void J62_FgisEquipment_IsMappedToTheLaboratorysGaugesByInventoryNumber()
    {
        var lab = Seed.NewLaboratory();
        var other = Seed.NewLaboratory();
        var gauge = Seed.Id(new GaugeModel { Tag = "g_" + Seed.Next(), GaugeName = "Рулетка", InvNo = "№ 42", GaugeCategory = GaugeCategory.СредствоИзмерения, IsActive = true, Sort = 1 });
        Seed.Id(new GaugeLaneModel { GaugeId = gauge, LaboratoryLaneId = lab.LaneId });
        // The gauge is tied to this laboratory's lane, so equipment of the other laboratory cannot
        // point at it.
        Assert.Equal("Оборудование из разных лабораторий", Assert.ThrowsAny<Exception>(() => Seed.Id(new FgisEquipmentModel { LaboratoryId = other.Id, GaugeId = gauge })).Message);
        var equipment = Seed.Id(new FgisEquipmentModel { LaboratoryId = lab.Id, InventoryNumber = "42" });
        var foreign = Seed.Id(new FgisEquipmentModel { LaboratoryId = other.Id, InventoryNumber = "42" });
        // Mapping by inventory number matches "42" to the gauge's "№ 42", but only for equipment
        // of the laboratory whose lane holds the gauge; the other laboratory's row stays unmapped.
        Assert.True(new FgisEquipmentsService().SetMappingAsync(FgisEquipmentMappingType.ИнвНомер).GetAwaiter().GetResult() >= 1);
        Assert.Equal(gauge, Seed.Get<FgisEquipmentModel>(equipment).GaugeId);
        Assert.Null(Seed.Get<FgisEquipmentModel>(foreign).GaugeId);
    }

    [Fact]
    public void J63_MeasureMapping_OnePerIndicatorAndPeriod()
    {
        var lab = Seed.NewLaboratory();
        var gost = Seed.Id(new GostModel { Code = "ГОСТ 33670", Sort = 1, Start = DateTime.Today });
        var clause = Seed.Id(new GostClauseModel { GostId = gost, Code = "5", Sort = 1 });
        var indicator = Seed.Id(new TestIndicatorModel { GostClauseId = clause, Characteristic = "Шум", Sort = 1, Start = DateTime.Today });
        MappingMeasureModel Mapping(DateTime start) => new()
        {
            LaboratoryAddressId = lab.AddressId, IndicatorId = indicator, ProtocolType = MeasureProtocolType.ПИ, StartDate = start,
            HasCustomNormDoc = true, CustomNormDoc = "Методика", HasCustomMethodik = true, CustomMethodik = "Метод", HasCustomMeasure = true, CustomMeasure = "Шум",
        };
        var service = new MappingMeasuresService();
        // A mapping with no indicator is refused before any uniqueness check.
        Assert.Equal("Не указан `ФГИС Показатель`", Assert.ThrowsAny<Exception>(() => service.InsertAsync(new MappingMeasureModel { HasCustomNormDoc = true, CustomNormDoc = "М", HasCustomMethodik = true, CustomMethodik = "М" }).GetAwaiter().GetResult()).Message);
        var first = service.InsertAsync(Mapping(DateTime.Today.AddYears(-1))).GetAwaiter().GetResult();
        // A second mapping for the same address, indicator and protocol type is refused even
        // though its start date differs; the existing one's start is moved with SetStartDateAsync
        // instead.
        Assert.StartsWith("Для этого показателя протокола на этот адрес уже есть запись", Assert.ThrowsAny<Exception>(() => service.InsertAsync(Mapping(DateTime.Today)).GetAwaiter().GetResult()).Message);
        Assert.True(service.SetStartDateAsync(first, DateTime.Today.AddMonths(-1)).GetAwaiter().GetResult());
        Assert.Equal(DateTime.Today.AddMonths(-1), Seed.Get<MappingMeasureModel>(first).StartDate);
    }

    [Fact]
    public void J60_J61_Brokers_AndDocumentChecks()
    {
        var broker = Seed.Id(new BrokerModel { Name = "Таможенный брокер", Start = DateTime.Today });
        Seed.Id(new BrokerEmailModel { BrokerId = broker, Email = "broker@example.ru" });
        // Deleting the broker also removes its e-mail rows.
        Assert.True(UiExts.GetCrudService<BrokerModel>().DeleteAsync(broker).GetAwaiter().GetResult());
        Assert.Empty(UiExts.GetCrudService<BrokerEmailModel>().GetListAsync("x.BrokerId = @broker", new { broker }).GetAwaiter().GetResult());

        var checks = UiExts.GetCrudService<CheckDocModel>();
        var check = new CheckDocModel { Name = "VIN", DocType = CheckDocType.ЧекЛист, Severity = CheckDocSeverity.Error, Start = DateTime.Today, Sort = 1, IsActive = true };
        check.Expression = "return payload.Checklist.Vin == null ? \"нет VIN\" : null;";
        // The expression is tried on a document with no data at insert, so dereferencing a null
        // Checklist is refused, while the null-conditional version passes.
        Assert.StartsWith("Выражение падает на документе без данных", Assert.ThrowsAny<Exception>(() => checks.InsertAsync(check).GetAwaiter().GetResult()).Message);
        check.Expression = "return payload.Checklist?.Vin == null ? \"нет VIN\" : null;";
        Assert.True(checks.InsertAsync(check).GetAwaiter().GetResult() > 0);
    }
}
