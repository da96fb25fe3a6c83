/*
 * Tests of the document jobs drive the program's services and forms end to end. The static Docs
 * helpers build staff, checklists, conditions documents, claims and claim templates on top of
 * Seed, and each test in DocumentJobsTests then commits, rolls back, reports or imports them and
 * asserts the messages and stored rows. The helpers have to be called in a fixed order, as
 * CommittedClaim shows: a checklist's commit needs a committed conditions document for the same
 * address and day, and a claim's commit needs a committed checklist. Forms are driven through
 * Ui.Member, which reaches members by their name, and through Ui.Run, whose returned collection
 * every test asserts to be empty.
 */
using JalriTo;
using JalriTo.Blanks;
using JalriTo.Documents;
using JalriTo.Gosts;
using JalriTo.Laboratory;
using JalriTo.Mobile;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Velsabex.Services;
using Velsabex.Services.Blanks;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using Xunit;
using DriveType = JalriTo.Documents.DriveType;

namespace Velsabex.Tests;

/// <summary>Documents made through the program's services.</summary>
public static class Docs
{
    /// <summary>
    /// Adds a staff member of the laboratory and a plan row of the given type starting on `from`,
    /// with a new position named after the type, and returns the staff id. Checklist uses it for
    /// BossId and ExpertId so that both are in the staff plan on the checklist's date; the first
    /// test shows that a commit naming someone without a plan row is refused.
    /// </summary>
    public static int Staff((int Id, int AddressId, int LaneId, int CustomerId) lab, StaffPlanType type, DateTime from)
    {
        // Seed.Next is appended to both names, so staff made by separate calls carry different
        // names.
        var n = Seed.Next();
        var staff = Seed.Id(new StaffModel { LaboratoryId = lab.Id, NameFull = "Сотрудник " + n, NameShort = "С. " + n });
        // The plan row's Start is the checklist's own date, which is what lets a checklist dated
        // that day name this member.
        Seed.Id(new StaffPlanModel { StaffId = staff, StaffType = type, PositionId = Seed.Id(new StaffPositionModel { Name = type.ToString() }), Start = from, Sort = 1 });
        return staff;
    }

    /// <summary>A checklist of an M1 frame that has all a commit asks for, but the conditions document.</summary>
    public static DocChecklistModel Checklist((int Id, int AddressId, int LaneId, int CustomerId) lab, DateTime dated)
    {
        // The brand is not taken from the frame but looked up through the frame's model, so brand,
        // model, frame and engine all describe the same vehicle.
        var frame = Seed.Frame();
        // The VIN is written in lowercase with blanks around it; the first test asserts the saved
        // VIN starts with "XTA210990Y", so the save uppercases it and drops the leading blank,
        // while callers still Trim() it before comparing.
        var checklist = new DocChecklistModel
        {
            Dated = dated, LaboratoryLaneId = lab.LaneId, Vin = " xta210990y" + Seed.Next() + " ",
            BrandId = Seed.Get<VehicleModelModel>(frame.ModelId).BrandId, ModelId = frame.ModelId, FrameId = frame.Id, EngineId = frame.EngineId,
            EngineType = EngineType.Бензин, DriveType = DriveType.Передний, TransmissionType = TransmissionType.Механика,
            ParkingBrake = ParkingBrake.Механический, SeatsScheme = "2/3",
            BossId = Staff(lab, StaffPlanType.Руководитель, dated), ExpertId = Staff(lab, StaffPlanType.Эксперт, dated),
        };
        // The model is read back after the insert, so callers see the values as the save left them
        // (normalised VIN, assigned Id) and not the object built here.
        return Seed.Get<DocChecklistModel>(Seed.Id(checklist));
    }

    /// <summary>A committed conditions document for the laboratory's address on the day.</summary>
    public static int Conditions((int Id, int AddressId, int LaneId, int CustomerId) lab, DateTime dated)
    {
        // Only the address and date are set; the first test asserts that GetAptAsync for that date
        // and address finds exactly this committed document.
        var id = Seed.Id(new DocConditionModel { LaboratoryAddressId = lab.AddressId, Dated = dated });
        new DocConditionsCrudService().CommitAsync(id).GetAwaiter().GetResult();
        return id;
    }

    /// <summary>
    /// No is Seed.Next() % 100000, so it stays below 100000: 123456 gives 23456, which fits the
    /// five-digit "00000" folder name of the download test. MaxWeight 1800 over EquipedWeight 1400
    /// passes the capacity check, and the claim test gets "Грузоподъёмность недостаточна" only
    /// after lowering MaxWeight to 1500. With no checklist, CheckListId and Vin stay null. Each
    /// call adds its own broker.
    /// </summary>
    public static DocClaimModel Claim((int Id, int AddressId, int LaneId, int CustomerId) lab, DocChecklistModel? checklist)
    {
        var claim = new DocClaimModel
        {
            LaboratoryId = lab.Id, No = Seed.Next() % 100000, Dated = DateTime.Today, ClaimType = ClaimType.ЗаявкаФизическогоЛица, Client = "Иванов И.И.",
            CheckListId = checklist?.Id, Vin = checklist?.Vin, BrokerId = Seed.Id(new BrokerModel { Name = "Брокер", Start = DateTime.Today }),
            MaxWeight = 1800, EquipedWeight = 1400,
        };
        return Seed.Get<DocClaimModel>(Seed.Id(claim));
    }

    /// <summary>A claim template of the laboratory with a Word file of the text.</summary>
    public static void Template((int Id, int AddressId, int LaneId, int CustomerId) lab, string text)
    {
        // The template is active and starts yesterday; the report test finds its file when filling
        // a claim dated today.
        var template = Seed.Id(new TemplateModel { LaboratoryId = lab.Id, Name = "Заявка", Start = DateTime.Today.AddDays(-1), IsActive = true });
        // Writes the text into a new Word document and keeps it as OpenXml (.docx) bytes;
        // placeholders such as {{v_vin}} stay literal text for the report to replace.
        using var server = new DevExpress.XtraRichEdit.RichEditDocumentServer();
        using var docx = new MemoryStream();
        server.Document.AppendText(text);
        server.SaveDocument(docx, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
        // The file row holds the bytes itself and gets type ШаблонЗаявка; a report asked for
        // another type, such as ШаблонСБКТС, finds no file.
        var file = Seed.Id(new FileModel { Type = FileType.ШаблонЗаявка, Filename = "Заявка.docx", MimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", Data = docx.ToArray() });
        // The file belongs to the template only through this link row, with Source "templates" and
        // the template id.
        Seed.Id(new FileSourceModel { Source = "templates", SourceId = template, FileId = file });
    }

    /// <summary>A committed claim with its committed checklist.</summary>
    public static DocClaimModel CommittedClaim((int Id, int AddressId, int LaneId, int CustomerId) lab)
    {
        // The order matters: the checklist's commit needs the conditions document of the same day,
        // and the claim's commit needs the checklist to be committed first.
        var checklist = Docs.Checklist(lab, DateTime.Today);
        Docs.Conditions(lab, DateTime.Today);
        new DocChecklistsCrudService().CommitAsync(checklist.Id).GetAwaiter().GetResult();
        var claim = Docs.Claim(lab, checklist);
        new DocClaimsService().CommitAsync(claim.Id).GetAwaiter().GetResult();
        // Re-read so the caller gets the state that the commit left.
        return Seed.Get<DocClaimModel>(claim.Id);
    }
}

/// <summary>
/// Tests in the same xUnit collection do not run in parallel, so these tests do not overlap with
/// the other "Program" tests.
/// </summary>
[Collection("Program")]
public class DocumentJobsTests
{
    [Fact]
    public void J33_J35_Checklist_IsCommittedOnlyWithConditionsAndPlannedStaff_AndFeedsTheHistory()
    {
        // A new laboratory, so conditions documents and staff plans of other tests can't satisfy
        // this commit.
        var lab = Seed.NewLaboratory();
        // Dated three days back, so everything here has to match on that date, not on today.
        var dated = DateTime.Today.AddDays(-3);
        var checklist = Docs.Checklist(lab, dated);
        Assert.StartsWith("XTA210990Y", checklist.Vin);
        var service = new DocChecklistsCrudService();
        // The checklist has everything except a committed conditions document for its address and
        // date, so the commit is refused with this message.
        Assert.StartsWith("Не существует документа изменения данных окружения", Assert.ThrowsAny<Exception>(() => service.CommitAsync(checklist.Id).GetAwaiter().GetResult()).Message);

        var conditions = Docs.Conditions(lab, dated);
        Assert.Equal(conditions, new DocConditionsCrudService().GetAptAsync(dated, lab.AddressId).GetAwaiter().GetResult().Id);
        // A staff member of the laboratory with no plan row; the commit then names them as not
        // being in the staff plan.
        var stranger = Seed.Id(new StaffModel { LaboratoryId = lab.Id, NameFull = "Чужой", NameShort = "Чужой" });
        checklist.TraineeId = stranger;
        UiExts.GetCrudService<DocChecklistModel>().UpdateAsync(checklist).GetAwaiter().GetResult();
        Assert.Contains("не значится в штатном расписании", Assert.ThrowsAny<Exception>(() => service.CommitAsync(checklist.Id).GetAwaiter().GetResult()).Message);

        // Read back before editing, so the update below starts from the stored row and not from
        // the object sent by the previous update.
        checklist = Seed.Get<DocChecklistModel>(checklist.Id);
        checklist.TraineeId = null;
        service.UpdateAsync(checklist).GetAwaiter().GetResult();
        var parameter = Seed.Parameter(ParameterType.Number);
        // A numeric measurement of 23.7 on the checklist; after the commit the vehicle history
        // gives it back by parameter id as "23,7", with a comma as the decimal separator.
        UiExts.GetEntityService<DocChecklistParameterModel>().InsertAsync(new DocChecklistParameterModel { MasterId = checklist.Id, ParameterId = parameter.Id, ParameterType = ParameterType.Number, Value = 23.7m }).GetAwaiter().GetResult();
        // The commit returns a positive number on success.
        Assert.True(service.CommitAsync(checklist.Id).GetAwaiter().GetResult() > 0);
        var history = new VehicleTestHistoryService();
        Assert.Equal("23,7", history.GetValuesForVehicleAsync(checklist.FrameId!.Value, null, null!).GetAwaiter().GetResult()[parameter.Id].Value);
        // A committed checklist can't be updated; the service throws ArgumentException.
        Assert.Throws<ArgumentException>(() => service.UpdateAsync(Seed.Get<DocChecklistModel>(checklist.Id)).GetAwaiter().GetResult());

        // A claim now names the checklist, yet the rollback below still succeeds and takes the
        // value back out of the history. Deleting the checklist is refused for as long as the
        // claim names it.
        Docs.Claim(lab, checklist);
        Assert.True(service.RollbackAsync(checklist.Id).GetAwaiter().GetResult());
        Assert.False(history.GetValuesForVehicleAsync(checklist.FrameId!.Value, null, null!).GetAwaiter().GetResult().ContainsKey(parameter.Id));
        Assert.StartsWith("Чек-лист указан в заявке", Assert.Throws<ArgumentException>(() => service.DeleteAsync(checklist.Id).GetAwaiter().GetResult()).Message);
    }

    [Fact]
    public void J34_Checklist_WarnsOfMeasurementsOutOfNormBeforeTheCommit()
    {
        // Seed.Laboratory rather than NewLaboratory, as only the static checks on the model itself
        // are used here.
        var lab = Seed.Laboratory();
        var checklist = Docs.Checklist(lab, DateTime.Today);
        // Lower plate height 250 against a norm of at least 300 gives one warning. The upper
        // height is marked not applicable and adds none, so the list holds exactly one line.
        checklist.FrontPlateLower = 250;
        checklist.FrontPlateUpper = 1300;
        checklist.FrontPlateUpperNotApplicable = true;
        Assert.Equal(["Высота от ОП передний гос.знак (низ): 250 — норма не менее 300 мм"], DocChecklistsCrudService.GetWarnings(checklist));
        // With warnings, the commit question lists them after "Замеры вне нормы:" and ends by
        // asking whether to commit anyway.
        var question = DocChecklistsCrudService.CommitQuestionAsync(checklist).GetAwaiter().GetResult();
        Assert.StartsWith("Замеры вне нормы:", question);
        Assert.EndsWith("Провести чек-лист?", question);
        // 300 is exactly the norm ("не менее 300"); with no warning left the question is null, so
        // the commit goes ahead without asking.
        checklist.FrontPlateLower = 300;
        Assert.Null(DocChecklistsCrudService.CommitQuestionAsync(checklist).GetAwaiter().GetResult());
    }

    [Fact]
    public void J27_J31_Claim_IsCommittedAfterItsChecks_AndKeepsItsDateOnceCommitted()
    {
        var lab = Seed.NewLaboratory();
        var claims = new DocClaimsService();
        // A claim with no checklist is refused first of all.
        var bare = Docs.Claim(lab, null);
        Assert.StartsWith("Укажите Чек-лист", Assert.ThrowsAny<Exception>(() => claims.CommitAsync(bare.Id).GetAwaiter().GetResult()).Message);

        // The checklist belongs to another new laboratory, so the claim's commit is refused with
        // "от другой лаборатории".
        var other = Docs.Checklist(Seed.NewLaboratory(), DateTime.Today);
        var foreign = Docs.Claim(lab, other);
        Assert.EndsWith("от другой лаборатории", Assert.ThrowsAny<Exception>(() => claims.CommitAsync(foreign.Id).GetAwaiter().GetResult()).Message);

        var checklist = Docs.Checklist(lab, DateTime.Today);
        var claim = Docs.Claim(lab, checklist);
        // MaxWeight 1500 with EquipedWeight 1400 is refused for capacity. The changed VIN no
        // longer matches the checklist, but that only shows up as a warning: after MaxWeight goes
        // back to 1800 the commit succeeds with the VIN still different.
        claim.MaxWeight = 1500;
        claim.Vin = "XTA21099000000001";
        claims.UpdateAsync(claim).GetAwaiter().GetResult();
        Assert.Contains("Грузоподъёмность недостаточна", Assert.ThrowsAny<Exception>(() => claims.CommitAsync(claim.Id).GetAwaiter().GetResult()).Message);
        Assert.Contains(claims.GetWarningsAsync(claim.Id).GetAwaiter().GetResult(), w => w.StartsWith("VIN заявки «XTA21099000000001» не совпадает"));

        claim = Seed.Get<DocClaimModel>(claim.Id);
        claim.MaxWeight = 1800;
        claims.UpdateAsync(claim).GetAwaiter().GetResult();
        // Before the commit the date can be moved, here to yesterday, and a status can be set.
        Assert.True(claims.SetDatedAsync(claim.Id, DateTime.Today.AddDays(-1)).GetAwaiter().GetResult());
        var status = Seed.Id(new StatusModel { Name = "Готово", Type = StatusType.Информационный });
        Assert.True(claims.SetStatusAsync(claim.Id, Seed.Get<StatusModel>(status)).GetAwaiter().GetResult());
        Assert.True(claims.CommitAsync(claim.Id).GetAwaiter().GetResult() > 0);
        claim = Seed.Get<DocClaimModel>(claim.Id);
        // The commit keeps the date and status set before it; after it, SetDatedAsync is refused
        // with this message until a rollback.
        Assert.Equal((DateTime.Today.AddDays(-1), (int?)status), (claim.Dated, claim.StatusId));
        Assert.Equal("Нельзя менять дату в проведенном документе", Assert.ThrowsAny<Exception>(() => claims.SetDatedAsync(claim.Id, DateTime.Today).GetAwaiter().GetResult()).Message);
        Assert.True(claims.RollbackAsync(claim.Id).GetAwaiter().GetResult());
    }

    [Fact]
    public void J28_ClaimParameters_AreComputedFromTheChecklistAndTheLane()
    {
        var lab = Seed.NewLaboratory();
        var checklist = Docs.Checklist(lab, DateTime.Today);
        // A scale on the claim's lane that has checks but no check record, so the parameters
        // report that it has no valid check today.
        var gauge = Seed.Id(new GaugeModel { Tag = "g_scale", GaugeName = "Весы", GaugeCategory = GaugeCategory.СредствоИзмерения, HasChecks = true, IsActive = true, Sort = 1 });
        Seed.Id(new GaugeLaneModel { GaugeId = gauge, LaboratoryLaneId = lab.LaneId });
        var claim = Docs.Claim(lab, checklist);
        // No conditions document is committed here, yet the result holds no error-type message:
        // both that gap and the missing check come as messages of another type.
        var result = new ParametersValuesService(claim.Id).ExecuteAsync().GetAwaiter().GetResult();
        Assert.DoesNotContain(result.Messages, m => m.MessageType == ParameterResultMessageType.Ошибка);
        Assert.Equal(checklist.Vin, result.Parameters.Single(p => p.Tag == "v_vin").Value);
        Assert.Contains(result.Messages, m => m.Message.StartsWith("Нет проведённого документа изменения данных окружения"));
        Assert.Contains(result.Messages, m => m.Message == $"У оборудования «Весы» нет действующей поверки на {DateTime.Today:dd.MM.yyyy}");
        Assert.Equal("Весы", result.GaugesTable.Groups.Single().Rows.Single().Name);

        // «Перезаполнить» twice: a test result of a formula without jitter is stored anew each time.
        var since = DateTime.Today.AddDays(-1);
        // A formula parameter whose code returns "42". It reaches the laboratory through standard,
        // clause, test indicator and indicator value, and through the laboratory's scope. Every
        // link starts yesterday, so all are in force today.
        var formula = Seed.Id(new ParameterModel { Name = "Формула", Tag = "f_" + Seed.Next(), Start = since, IsActive = true, Source = SourceType.RoslynCode, Type = ParameterType.Varchar, Expression = "return \"42\";" });
        var gost = Seed.Id(new GostModel { Code = "ГОСТ " + Seed.Next(), Sort = 1, Start = since, IsActive = true });
        var indicator = Seed.Id(new TestIndicatorModel { GostClauseId = Seed.Id(new GostClauseModel { GostId = gost, Code = "1", Sort = 1 }), Characteristic = "Масса", Sort = 1, Start = since, IsActive = true });
        Seed.Id(new TestIndicatorValueModel { TestIndicatorId = indicator, ParameterId = formula, Sort = 1 });
        Seed.Id(new LaboratoryScopeModel { LaboratoryId = lab.Id, IndicatorId = indicator, DateBegin = since });
        // The claim list form's private FillResultsToDoAction is called by name with the
        // Перезаполнить action, as the form's own refill would call it.
        using var list = new Velsabex.Forms.Documents.DocClaimListForm();
        // Run twice: the refill result must be stored anew each time without a second row, as the
        // Single below requires one row for the formula.
        for (var i = 0; i < 2; i++)
        {
            var refill = new ProcessItemModel();
            ((Task)Ui.Member(list, "FillResultsToDoAction", new KeyValuePair<DocClaimModel, ToDoActionEnum>(claim, ToDoActionEnum.Перезаполнить), typeof(ParametersValuesService), new ProcessFormParametersModel<DocClaimModel>(), refill)!).GetAwaiter().GetResult();
            Assert.True(refill.Result != ProcessItemResult.Ошибка, refill.ErrorMessage);
        }
        Assert.Equal("42", UiExts.GetEntityService<DocClaimParameterModel>().GetListAsync(" MasterId=@Id ", claim).GetAwaiter().GetResult().Single(p => p.ParameterId == formula).Value?.ToString());
    }

    [Fact]
    public void J36_ClaimTasks_OfAClaim()
    {
        var lab = Seed.Laboratory();
        var claim = Docs.Claim(lab, null);
        // The task's ClaimName is read back equal to the claim's Name, so it comes from the linked
        // claim and not from this insert.
        var id = Seed.Id(new ClaimTaskModel { LaboratoryId = lab.Id, ClaimId = claim.Id, Kind = ClaimTaskKind.НеполныйКомплект, Text = "Нет ПТС" });
        var task = Seed.Get<ClaimTaskModel>(id);
        Assert.Equal(claim.Name, task.ClaimName);
        task.TaskStatus = ClaimTaskStatus.Выполнена;
        Assert.True(UiExts.GetCrudService<ClaimTaskModel>().UpdateAsync(task).GetAwaiter().GetResult());
    }

    [Fact]
    public void J06_J37_J38_Blanks_AreReceivedAndDisposedThroughDocuments()
    {
        var lab = Seed.NewLaboratory();
        // An incoming blanks document with no items is refused.
        var income = Seed.Id(new DocBlankIncomeModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Dated = DateTime.Today.AddDays(-1) });
        var incomes = new DocBlanksIncomeService();
        Assert.EndsWith("не содержит бланков", Assert.ThrowsAny<Exception>(() => incomes.CommitAsync(income).GetAwaiter().GetResult()).Message);
        var items = UiExts.GetDocBlanksItemService<DocBlankIncomeItemModel>();
        // Numbers 1001 and 1002 are added as the document's items in one merge; its commit then
        // creates laboratory blanks with exactly these numbers.
        items.BulkMergeAsync([new DocBlankIncomeItemModel { MasterId = income, Value = 1001 }, new DocBlankIncomeItemModel { MasterId = income, Value = 1002 }],
            " x.MasterId = @MasterId ", null, "Value", true, null, 0).GetAwaiter().GetResult();
        incomes.CommitAsync(income).GetAwaiter().GetResult();
        var blanks = UiExts.GetCrudService<GlBlankModel>().GetListAsync("x.LaboratoryId = @Id", new { lab.Id }).GetAwaiter().GetResult();
        Assert.Equal([1001L, 1002L], blanks.Select(b => b.No).OrderBy(n => n));
        // Blank rows can't be inserted directly: any insert is refused with this message.
        Assert.Equal("Операции с бланками производятся через документы", Assert.ThrowsAny<Exception>(() => Seed.Id(new GlBlankModel { LaboratoryId = lab.Id, No = 1 })).Message);

        // A second incoming document with 1002 is refused, as that number is already received for
        // the same blank type.
        var again = Seed.Id(new DocBlankIncomeModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Dated = DateTime.Today });
        Seed.Id(new DocBlankIncomeItemModel { MasterId = again, Value = 1002 });
        Assert.Contains("Основные бланки `1002` уже оприходованы", Assert.ThrowsAny<Exception>(() => incomes.CommitAsync(again).GetAwaiter().GetResult()).Message);

        // A write-off of 1001 and of 7, which was never received. The refusal lists the numbers
        // not received, one per line after a CRLF, here just 7.
        var disposal = Seed.Id(new DocBlankDisposeModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Dated = DateTime.Today, Reason = BlankDisposedReason.Испорчен, ReasonText = "Порван" });
        Seed.Id(new DocBlankDisposeItemModel { MasterId = disposal, Value = 1001 });
        Seed.Id(new DocBlankDisposeItemModel { MasterId = disposal, Value = 7 });
        var disposals = new DocBlanksDisposeService();
        Assert.Contains("непринятые бланки:\r\n7", Assert.ThrowsAny<Exception>(() => disposals.CommitAsync(disposal).GetAwaiter().GetResult()).Message);
        // The item with 7 is deleted so that the same write-off can be committed with 1001 alone.
        UiExts.GetCrudService<DocBlankDisposeItemModel>().GetListAsync("x.MasterId = @disposal AND x.Value = 7", new { disposal }).GetAwaiter().GetResult()
            .ForEach(i => UiExts.GetCrudService<DocBlankDisposeItemModel>().DeleteAsync(i.Id).GetAwaiter().GetResult());
        disposals.CommitAsync(disposal).GetAwaiter().GetResult();
        // The single written-off row keeps the reason and text of the document.
        var disposed = UiExts.GetCrudService<GlBlankDisposedModel>().GetListAsync("x.LaboratoryId = @Id", new { lab.Id }).GetAwaiter().GetResult().Single();
        Assert.Equal((1001L, BlankDisposedReason.Испорчен, "Порван"), (disposed.No, disposed.Reason, disposed.ReasonText));
        // A number listed twice in a write-off is written off once.
        var twice = Seed.Id(new DocBlankDisposeModel { LaboratoryId = lab.Id, BlankType = BlankType.Основные, Dated = DateTime.Today, Reason = BlankDisposedReason.Аннулирован });
        // 1002 twice in one write-off: the commit succeeds and Single asserts one written-off row
        // for it.
        Seed.Id(new DocBlankDisposeItemModel { MasterId = twice, Value = 1002 });
        Seed.Id(new DocBlankDisposeItemModel { MasterId = twice, Value = 1002 });
        disposals.CommitAsync(twice).GetAwaiter().GetResult();
        Assert.Single(UiExts.GetCrudService<GlBlankDisposedModel>().GetListAsync("x.LaboratoryId = @Id AND x.[No] = 1002", new { lab.Id }).GetAwaiter().GetResult());
        // Once any blank of an incoming document is written off, that document can't be rolled
        // back.
        Assert.Equal("Нельзя откатить документ. Существуют списанные бланки.", Assert.ThrowsAny<Exception>(() => incomes.RollbackAsync(income).GetAwaiter().GetResult()).Message);
    }

    [Fact]
    public void J29_ClaimDocuments_AreFilledFromTheLaboratorysTemplate()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.Claim(lab, Docs.Checklist(lab, DateTime.Today));
        // Placeholders in double braces are replaced by parameter values by tag: {{v_brand}} by
        // the checklist's brand name and {{v_vin}} by the claim's VIN.
        Docs.Template(lab, "Заявка на {{v_brand}}, VIN {{v_vin}}");
        var values = new ParametersValuesService(claim.Id).ExecuteAsync().GetAwaiter().GetResult();
        // One filled file for the one template file; its Filename is a path that the document
        // server can load.
        var report = Assert.Single(new Velsabex.Reports.DocClaimReport(FileType.ШаблонЗаявка).ExecuteAsync(claim, values).GetAwaiter().GetResult());
        using var filled = new DevExpress.XtraRichEdit.RichEditDocumentServer();
        filled.LoadDocument(report.Filename);
        var brand = Seed.Get<VehicleBrandModel>(Seed.Get<DocChecklistModel>(claim.CheckListId!.Value).BrandId).Name;
        Assert.Equal($"Заявка на {brand}, VIN {claim.Vin}", filled.Document.Text.Trim());
        // No template file of type ШаблонСБКТС exists for this laboratory, so the report is
        // refused with this message.
        Assert.Equal("Ни одного файла шаблона не найдено", Assert.ThrowsAny<Exception>(() => new Velsabex.Reports.DocClaimReport(FileType.ШаблонСБКТС).ExecuteAsync(claim, values).GetAwaiter().GetResult()).Message);

        // Cells marked for deletion (photos left without a file) go, two side by side as well as one.
        using var photos = new DevExpress.XtraRichEdit.RichEditDocumentServer();
        // One row of four cells. Columns 0 and 1 are given the #DELETE# marker, so two marked
        // cells stand side by side; photo and signature text go into columns 2 and 3.
        var table = photos.Document.Tables.Create(photos.Document.Range.Start, 1, 4, DevExpress.XtraRichEdit.API.Native.AutoFitBehaviorType.FixedColumnWidth);
        foreach (var (column, text) in new[] { (3, "подпись"), (2, "фото"), (1, "#DELETE#"), (0, "#DELETE#") })
            photos.Document.InsertText(table[0, column].Range.Start, text);
        // After deletion only the unmarked cells are left, in their original order.
        ReportsExts.DeleteMarkedCells(photos.Document);
        Assert.Equal(["фото", "подпись"], photos.Document.Tables[0].Rows[0].Cells.Select(c => photos.Document.GetText(c.Range).Trim()));

        // A long indicators table (over 25 rows, laid out by markup) is put in as a table with every row.
        using var protocol = new DevExpress.XtraRichEdit.RichEditDocumentServer();
        // 26 rows, one more than 25, go in at the ##indicators_table## marker; the last row must
        // be found inside the single table.
        protocol.Document.AppendText("##indicators_table##");
        var rows = Enumerable.Range(1, 26).Select(i => new IndicatorsTableRow { ClauseId = i, NormDoc = "ГОСТ", Characteristic = "Показатель " + i, Conclusion = "соответствует", ConclusionId = 1, Slots = [new() { Value = i.ToString() }] }).ToList();
        ReportsExts.InsertIndicatorsTable(protocol.Document, new IndicatorsTableModel { Rows = rows });
        Assert.Contains("Показатель 26", protocol.Document.GetText(Assert.Single(protocol.Document.Tables).Range));
    }

    [Fact]
    public void J53_AttachedFiles_AreKeptOnDiskAndReplacedByTheirKind()
    {
        var files = new FilesCrudService();
        // A file with no bytes is refused.
        Assert.Equal("Нулевые файлы нельзя подгружать", Assert.ThrowsAny<Exception>(() => files.InsertAsync(new FileModel { Type = FileType.Прочее, Filename = "x.txt", MimeType = "text/plain", Data = [] }).GetAwaiter().GetResult()).Message);
        var id = files.InsertAsync(new FileModel { Type = FileType.Прочее, Filename = "акт.txt", MimeType = "text/plain", Data = [1, 2, 3] }).GetAwaiter().GetResult();
        // The path is taken before the replace and the delete, so the final check tests this same
        // file on disk.
        var stored = FilesCrudService.GetStorageFilePath(files.GetAsync(id).GetAwaiter().GetResult()!)!;
        Assert.Equal([1, 2, 3], File.ReadAllBytes(stored));
        // A text/plain file can't become a test protocol; only a PDF can.
        Assert.Equal("Протокол испытания/экспертизы должен храниться как Pdf", Assert.ThrowsAny<Exception>(() => files.ChangeFileTypeAsync(id, FileType.TestProtocol).GetAwaiter().GetResult()).Message);

        var pdf = Path.Combine(Path.GetTempPath(), "протокол " + Seed.Next() + ".pdf");
        File.WriteAllBytes(pdf, [4, 5]);
        // After the replace from a .pdf path, the MIME type is application/pdf and the body is the
        // new bytes, so the type change that was refused before now succeeds.
        var replaced = files.ReplaceAsync(id, pdf).GetAwaiter().GetResult();
        Assert.Equal("application/pdf", replaced.MimeType);
        Assert.Equal([4, 5], files.GetWithBodyAsync(id).GetAwaiter().GetResult().Data);
        Assert.True(files.ChangeFileTypeAsync(id, FileType.TestProtocol).GetAwaiter().GetResult());
        Assert.True(files.DeleteAsync(id).GetAwaiter().GetResult());
        // Deleting the record also removes its file from disk.
        Assert.False(File.Exists(stored));
    }

    [Fact]
    public void J30_Download_PutsTheDocumentsAndAttachmentsOfAClaimInItsFolder()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.Claim(lab, Docs.Checklist(lab, DateTime.Today));
        Docs.Template(lab, "VIN {{v_vin}}");
        var files = new FilesCrudService();
        // Each attachment is a stored file linked to its owner by a source name and the owner's
        // id: the claim, its checklist and its broker.
        void Attach(string source, int owner, FileType type, string name) =>
            Seed.Id(new FileSourceModel { Source = source, SourceId = owner, FileId = files.InsertAsync(new FileModel { Type = type, Filename = name, MimeType = "application/octet-stream", Data = [1] }).GetAwaiter().GetResult() });
        Attach("doc_claims", claim.Id, FileType.Прочее, "паспорт.pdf");
        Attach("doc_checklists", claim.CheckListId!.Value, FileType.FileJpg, "IMG_01.jpg");
        Attach("brokers", claim.BrokerId!.Value, FileType.Прочее, "доверенность.pdf");

        var folder = Path.Combine(Path.GetTempPath(), "download" + Seed.Next());
        var result = new ProcessItemModel();
        var parameters = new ProcessFormParametersModel<DocClaimModel> { Directory = folder, Reports = [new Velsabex.Reports.DocClaimReport(FileType.ШаблонЗаявка)], DownloadAttachmentFiles = true };
        Velsabex.Forms.Documents.DocClaimListForm.ToDoAction(new(claim, ToDoActionEnum.Сформировать), typeof(ParametersValuesService), parameters, result).GetAwaiter().GetResult();
        Assert.Equal(ProcessItemResult.Предупреждение, result.Result);
        // The claim folder is the number padded to five digits plus " от " and the date, so claim
        // No 42 gives "00042 от " followed by the date as dd.MM.yyyy.
        var claimFolder = Path.Combine(folder, $"{claim.No:00000} от {claim.Dated:dd.MM.yyyy}");
        var vin = claim.Vin!.Trim();
        // Only files in subfolders are compared. The broker's file goes under "<VIN>/Брокер/", the
        // checklist's photo is renamed "Фотография 1.jpg" under "<VIN>/", and the claim's own file
        // goes under "<client> <VIN>/". The filled template stays in the claim folder itself, as
        // the one .docx there.
        Assert.Equal(new[] { "Брокер/доверенность.pdf", "Фотография 1.jpg" }.Select(f => Path.Combine(vin, f)).Append($"{claim.Client} {vin}/паспорт.pdf"),
            Directory.GetFiles(claimFolder, "*", SearchOption.AllDirectories).Select(f => f.Substring(claimFolder.Length + 1)).Where(f => f.Contains('/')).OrderBy(f => f));
        Assert.Single(Directory.GetFiles(claimFolder, "*.docx"));
    }

    [Fact]
    public void ProcessWindow_ShowsEveryLineOfARowsMessage()
    {
        // A line longer than the column wraps, and the row grows to all its lines.
        var message = string.Concat(Enumerable.Repeat("Оборудование протокола и «ФГИС Оборудование» — не один к одному ", 4)) + "\nнет записи ФГИС — «Шумомер»";
        // Two rows, each for the upload action; the handler below sets each row's message instead
        // of doing any work.
        using var form = new Velsabex.Forms.Utils.ProcessForm<string>(new() { ["Заявка 1"] = ToDoActionEnum.ВыгрузитьВоФгис, ["Заявка 2"] = ToDoActionEnum.ВыгрузитьВоФгис },
            typeof(ParametersValuesService), readOnly: false);
        form.ToDoAction += (item, _, _, row) =>
        {
            row.ErrorMessage = item.Key == "Заявка 1" ? message : "Готово";
            return Task.CompletedTask;
        };
        var view = (DevExpress.XtraGrid.Views.Grid.GridView)Ui.Member(form, "_view")!;
        // Waits until the form is no longer running and the second row's message has arrived, so
        // both messages are in the grid before heights are compared.
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.CompletedTask; }, () => !(bool)Ui.Member(form, "_running")! && view.GetRowCellValue(1, "ErrorMessage") is "Готово"));
        var grid = view.GridControl!.Controls.OfType<System.Windows.Forms.DataGridView>().Single();
        // The first row's message has at least four wrapped lines plus one after the line break,
        // so its row is at least four times the height of the one-line row.
        Assert.True(grid.Rows[0].Height >= 4 * grid.Rows[1].Height, $"{grid.Rows[0].Height} / {grid.Rows[1].Height}");
        // The user opens the cell to select and copy the message: its editor keeps the lines.
        grid.CurrentCell = grid.Rows[0].Cells.Cast<System.Windows.Forms.DataGridViewCell>().Single(c => c.OwningColumn.HeaderText == "Сообщение");
        grid.BeginEdit(false);
        // Editing the cell opens a memo editor, whose text is the whole message, line break
        // included.
        Assert.Empty(Ui.Run(() => Task.CompletedTask, () => grid.Controls.OfType<DevExpress.XtraEditors.MemoEdit>().Any()));
        Assert.Equal(message, grid.Controls.OfType<DevExpress.XtraEditors.MemoEdit>().Single().Text);
    }

    [Fact]
    public void J54_WordViewer_ShowsADocument()
    {
        using var server = new DevExpress.XtraRichEdit.RichEditDocumentServer();
        using var docx = new MemoryStream();
        server.Document.AppendText("Протокол испытаний");
        server.SaveDocument(docx, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
        // The viewer gets the .docx bytes and the title that the form shows as its caption.
        using var viewer = new Velsabex.Forms.Utils.Viewers.WordViewForm(docx.ToArray(), "Протокол");
        var editor = (System.Windows.Forms.Control)Ui.Member(viewer, "richEditControl1")!;
        Assert.Empty(Ui.Run(() => { viewer.Show(); return Task.CompletedTask; }, () => editor.Text.Contains("Протокол испытаний")));
        Assert.Equal("Протокол", viewer.Text);
    }

    [Fact]
    public void J50_ClaimsImport_CreatesTheMarkedRowsAsClaims_AndKeepsTheFileAndItsMarkup()
    {
        var lab = Seed.NewLaboratory();
        var n = Seed.Next();
        var brand = Seed.Id(new VehicleBrandModel { Name = "LADA " + n });
        var model = Seed.Id(new VehicleModelModel { BrandId = brand, Name = "VESTA " + n });
        var broker = Seed.Id(new BrokerModel { Name = "Брокер " + n, Start = DateTime.Today });
        Seed.Id(new LaboratoryBrokerModel { LaboratoryId = lab.Id, BrokerId = broker });
        var checklist = Docs.Checklist(lab, DateTime.Today);
        // Writes an .xlsx with a header row and the given rows, five cells each. The header's
        // second cell carries n, so the markup saved under it is this test's own one when the
        // second file is opened.
        string Book(string name, params string[][] rows)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            using var book = new DevExpress.Spreadsheet.Workbook();
            rows = [["№ п/п", "Заявитель " + n, "Марка", "Модель", "VIN"], .. rows];
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < 5; c++)
                    book.Worksheets[0].Cells[r, c].SetValue(rows[r][c]);
            book.SaveDocument(path, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
            return path;
        }
        // The first row's VIN matches no checklist; the second is the checklist's trimmed VIN, so
        // only the second claim gets a checklist.
        var xlsx = Book($"заявки {n}.xlsx", ["1", "петров пётр петрович", "LADA " + n, "VESTA " + n, "XTA21000000000001"], ["2", "сидоров сидор сидорович", "LADA " + n, "VESTA " + n, checklist.Vin!.Trim()]);

        using var form = new Velsabex.Forms.Utils.ClaimsImportForm(xlsx);
        var sheet = (DevExpress.XtraSpreadsheet.SpreadsheetControl)Ui.Member(form, "SpreadsheetCtrl")!;
        var lookup = (Velsabex.LookUps.ClaimExcelMappingsLookupEdit)Ui.Member(form, "_claimExcelMappingsLookupEdit")!;
        List<DevExpress.Utils.Menu.DXMenuItem> menu = [];
        // Each popup menu is kept for the test to click and then emptied, so that nothing is shown
        // on screen.
        sheet.PopupMenuShowing += (_, e) => { menu = e.Menu.Items.ToList(); e.Menu.Items.Clear(); };
        // Answers the form's dialogs: the laboratory choice gets this laboratory and any other box
        // gets the markup name; the first button confirms it.
        void Answer(System.Windows.Forms.Form box)
        {
            box.Controls.OfType<DevExpress.XtraEditors.BaseEdit>().Single().EditValue = box.Text == "Выбор лаборатории" ? lab.Id : "Разметка " + n;
            box.Controls.OfType<System.Windows.Forms.Button>().First().PerformClick();
        }
        var tabs = (DevExpress.XtraTab.XtraTabControl)Ui.Member(form, "TabsCtrl")!;
        // Loaded: the sheet's header and data rows are found and the markups of its type are listed.
        Assert.Empty(Ui.Run(() => { form.Show(); return Task.CompletedTask; }, () => (int)Ui.Member(form, "_dataEndsRowIndex")! == 2 && lookup.IsDataLoaded, Answer));
        // Shown for the first time, the Excel tab creates the markup lookup, which loads its list again: in the form's loop, as on a click.
        var reloaded = false;
        lookup.DataLoaded += (_, _) => reloaded = true;
        // Waits for the markup lookup's reload, which is triggered by showing the Excel tab for
        // the first time.
        Assert.Empty(Ui.Run(() => { tabs.SelectedTabPage = (DevExpress.XtraTab.XtraTabPage)Ui.Member(form, "ExcelTab")!; return Task.CompletedTask; }, () => reloaded));
        string[] fields = ["№ п/п", "Заявитель, паспорт, кем выдан", "Марка", "Модель", "Кузов, VIN"];
        for (var c = 0; c < fields.Length; c++)
        {
            // A right click on row 1 of column c opens the sheet menu; its last item is a submenu
            // of fields, and the field for that column is clicked. Column 0 is thus bound to № п/п
            // and column 4 to the VIN.
            Ui.Member(sheet, "OnCellMouseDown", sheet, new System.Windows.Forms.DataGridViewCellMouseEventArgs(c, 1, 5, 5, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, 5, 5, 0)));
            ((DevExpress.Utils.Menu.DXSubMenuItem)menu.Last()).Items.Single(i => i.Caption == fields[c]).OnClick();
        }
        var data = (System.ComponentModel.BindingList<ClaimExcelModel>)Ui.Member(form, "_data")!;
        // On the data tab both rows are read, and the second is matched to the checklist through
        // its VIN.
        Assert.Empty(Ui.Run(() => { tabs.SelectedTabPage = (DevExpress.XtraTab.XtraTabPage)Ui.Member(form, "DataTab")!; return Task.CompletedTask; }, () => data.Count == 2 && data[1].DocChecklistId != null));
        ((DevExpress.XtraEditors.SimpleButton)Ui.Member(form, "SetAllBtn")!).PerformClick();
        ((DevExpress.XtraEditors.BaseEdit)Ui.Member(form, "_brokersLookupEdit")!).EditValue = broker;
        // The import asks for the laboratory and the markup name, which Answer gives, and closes
        // with DialogResult OK.
        Assert.Empty(Ui.Run(() => { ((DevExpress.XtraBars.BarItem)Ui.Member(form, "ImportToolbarBtn")!).PerformClick(); return Task.CompletedTask; }, () => form.DialogResult == System.Windows.Forms.DialogResult.OK, Answer));

        var claims = new DocClaimsService().GetListAsync("x.LaboratoryId = @Id", new { lab.Id }).GetAwaiter().GetResult().OrderBy(c => c.No).ToList();
        // Numbers come from the № column, and the lowercase names are written with capitals,
        // "пётр" keeping its ё. Only the second claim has a checklist.
        Assert.Equal([(1, "Петров Пётр Петрович", "XTA21000000000001", (int?)null), (2, "Сидоров Сидор Сидорович", checklist.Vin!.Trim(), (int?)checklist.Id)], claims.Select(c => (c.No, c.Client, c.Vin, c.CheckListId)));
        Assert.All(claims, c => Assert.Equal(((int?)brand, (int?)model, (int?)broker), (c.BrandId, c.ModelId, c.BrokerId)));
        // The imported file is kept byte for byte as an ExcelFormat file.
        var file = new FilesCrudService().GetWithBodyAsync(form.FileId).GetAwaiter().GetResult();
        Assert.Equal(FileType.ExcelFormat, file.Type);
        Assert.Equal(File.ReadAllBytes(xlsx), file.Data);
        var mapping = new BaseCrudService<ClaimExcelMappingModel>().GetListAsync("x.Name = @name", new { name = "Разметка " + n }).GetAwaiter().GetResult().Single();
        var items = new BaseCrudService<ClaimExcelMappingItemModel>().GetListAsync("x.ClaimExcelMappingId = @Id", mapping).GetAwaiter().GetResult();
        // The markup is saved under the name that Answer gave, with one item per column from 0 to
        // 4.
        Assert.Equal(["0|Npp", "1|Client", "2|Brand", "3|Model", "4|Vin"], items.Select(i => $"{i.ColumnIndex}|{i.PropertyName}").OrderBy(i => i));

        // A file with the same header opens with this markup and is read at once: a row whose client cell is empty still gets its brand, model and VIN found.
        using var again = new Velsabex.Forms.Utils.ClaimsImportForm(Book($"заявки {n} 2.xlsx", ["1", "", "LADA " + n, "VESTA " + n, "XTA21000000000002"]));
        var read = (System.ComponentModel.BindingList<ClaimExcelModel>)Ui.Member(again, "_data")!;
        // The file with the same header is read as soon as the form is shown. A row with an empty
        // client cell still gets its brand, model and VIN found.
        Assert.Empty(Ui.Run(() => { again.Show(); return Task.CompletedTask; }, () => read.Count == 1 && read[0].ModelIdFound != null, Answer));
        Assert.Equal(((int?)brand, (int?)model, "XTA21000000000002"), (read[0].BrandIdFound, read[0].ModelIdFound, read[0].VinFound));
    }
}
