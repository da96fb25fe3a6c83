/*
 * Tests each rule helper by calling it directly with small hand-built models and values, then
 * checking exact results, messages or ranges. Helpers that draw random numbers get a seeded
 * Random, and helpers that depend on time get a fixed moment, so runs repeat. The time stamp test
 * uses System.Formats.Asn1 in both directions. It decodes the DER request from
 * TspClient.BuildRequest field by field, and it feeds ParseResponse a refusal and a granted
 * response that Stamp encodes. No test keeps state that another reads.
 */
using System.Formats.Asn1;
using System.Numerics;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Gosts;
using JalriTo.Laboratory;
using JalriTo.Mobile;
using JalriTo.Parameters;
using JalriTo.Sign;
using JalriTo.Vehicle;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;
using DriveType = JalriTo.Documents.DriveType;

namespace Velsabex.Tests;

/// <summary>The program's rule classes that need no database.</summary>
public class RulesTests
{
    /// <summary>
    /// Margins used below: 1800−1400 leaves 400 kg, 1600−1400 leaves 200 kg, and 2000−1400 leaves
    /// 600 kg. With five seats, 400 passes, 200 is too little and 600 already reads as category N1.
    /// With two seats the same 600 passes.
    /// </summary>
    [Fact]
    public void ClaimMassCheck_ErrorsAndWarnings()
    {
        DocClaimModel Claim(int? max, int? equiped) => new() { MaxWeight = max, EquipedWeight = equiped };
        // Surrounding spaces and a lowercase letter are still accepted as M1.
        Assert.True(ClaimMassCheck.IsM1(" м1 "));
        // A parsable seat scheme wins over SeatsCount: "2/3" sums to 5 although the count is 9. An
        // unparsable scheme falls back to the count.
        Assert.Equal(5, ClaimMassCheck.Seats(new DocChecklistModel { SeatsScheme = "2/3", SeatsCount = 9 }));
        Assert.Equal(9, ClaimMassCheck.Seats(new DocChecklistModel { SeatsScheme = "x", SeatsCount = 9 }));
        // A missing maximum mass, a zero equipped mass and unknown seats each add one error, three
        // in all.
        Assert.Equal(3, ClaimMassCheck.Errors(Claim(null, 0), null).Count);
        Assert.Empty(ClaimMassCheck.Errors(Claim(1800, 1400), 5));
        Assert.StartsWith("Грузоподъёмность недостаточна", Assert.Single(ClaimMassCheck.Errors(Claim(1600, 1400), 5)));
        Assert.StartsWith("Расчётная категория N1", Assert.Single(ClaimMassCheck.Errors(Claim(2000, 1400), 5)));
        Assert.Empty(ClaimMassCheck.Errors(Claim(2000, 1400), 2));
        // Both warnings fire together: the maximum of 3500 reaches the 3500 threshold, and a
        // two-seat M1 with a 1500 kg margin is far over the quoted 136 kg.
        Assert.Equal(["РММ 3500 кг — не меньше 3500 кг", "Двухместное ТС М1: запас массы 1500 кг, по формуле возможна категория N1 (порог 136 кг). Проверьте категорию и документы."],
            ClaimMassCheck.Warnings(Claim(3500, 2000), 2, "M1"));
        // A maximum of 3000 stays under the threshold, and an N1 category gets no seat warning.
        Assert.Empty(ClaimMassCheck.Warnings(Claim(3000, 2000), 2, "N1"));
    }

    [Fact]
    public void ChecklistLoads_RequiredAndPlan()
    {
        // The result is 3 in every case except the N1 one with a 1000 kg margin and 20 as the
        // fourth argument, which gives 23. The category there is written with a Cyrillic letter. A
        // zero fourth argument, or no margin (2000 against 2000), keeps it at 3.
        Assert.Equal(3, ChecklistLoads.Required("M1", 3000, 2000, 20, 80));
        Assert.Equal(23, ChecklistLoads.Required("Н1", 3000, 2000, 20, 80));
        Assert.Equal(3, ChecklistLoads.Required("N1", 3000, 2000, 0, 80));
        Assert.Equal(3, ChecklistLoads.Required("N1", 2000, 2000, 20, 80));
        // Three existing pairs and a target of 2: only the third pair is removed, and nothing is
        // added, although 13 is in the list and absent.
        var (remove, add) = ChecklistLoads.Plan([(1, 10), (2, 11), (3, 12)], [10, 13], 2);
        Assert.Equal([3], remove);
        Assert.Empty(add);
        (remove, add) = ChecklistLoads.Plan([(1, 10)], [10, 13, 14, 15], 3);
        Assert.Empty(remove);
        Assert.Equal([13, 14], add);
    }

    [Fact]
    public void FrameVariantCheck_BlocksOnCodesAndOffersFittingVariants()
    {
        // Both frames carry only a name and a transmission, so the transmission alone separates
        // them.
        var manual = new FrameValues(1, "Седан", TransmissionType.Механика, null, null, null, null);
        var automatic = new FrameValues(2, "Седан", TransmissionType.Автомат, null, null, null, null);
        // A checklist matching the chosen frame gives no verdict at all, not an empty one.
        Assert.Null(FrameVariantCheck.Evaluate(TransmissionType.Механика, DriveType.Передний, manual, [manual, automatic]));
        // A transmission conflict with the chosen frame blocks, and the only frame that fits the
        // checklist, #2, is offered.
        var verdict = FrameVariantCheck.Evaluate(TransmissionType.Автомат, null, manual, [manual, automatic])!;
        Assert.True(verdict.Block);
        Assert.Equal([2], verdict.Fits.Select(f => f.Id));
        Assert.StartsWith("Кузов «Седан, МКПП» в справочнике: тип КПП «МКПП», а в чек-листе «АКПП». Выберите подходящий вариант кузова: «Седан, АКПП» (#2).", FrameVariantCheck.Message(verdict));
        // This frame has no transmission value, only text for it, so the verdict warns without
        // blocking.
        var text = FrameVariantCheck.Evaluate(TransmissionType.Автомат, null, new FrameValues(3, "Купе", null, null, null, "механическая", null), [])!;
        Assert.False(text.Block);
        Assert.Contains("В документы пойдут значения этого кузова", FrameVariantCheck.Message(text));
        // No chosen frame means nothing to check.
        Assert.Null(FrameVariantCheck.Evaluate(TransmissionType.Автомат, null, null, []));
    }

    [Fact]
    public void ProtocolResultsCheck_FindsEmptyResultsOfProtocolRows()
    {
        // Row 1 applies to all documents and has one empty slot. Row 2 belongs only to the primary
        // records protocol, and its empty slot is not reported. Row 3's "-" counts as filled.
        var empty = new IndicatorsTableSlot { Label = "лев." };
        var table = new IndicatorsTableModel
        {
            Rows =
            [
                new() { IndicatorId = 1, Documents = IndicatorDocuments.Все, Slots = [empty, new() { Label = "пр.", Value = "5" }] },
                new() { IndicatorId = 2, Documents = IndicatorDocuments.ПротоколПервичныхЗаписей, Slots = [new() { Label = "x" }] },
                new() { IndicatorId = 3, Documents = IndicatorDocuments.ПротоколИспытаний, Slots = [new() { Label = "y", Value = "-" }] },
            ]
        };
        var found = Assert.Single(ProtocolResultsCheck.Find(table));
        Assert.Equal((1, empty), (found.Row.IndicatorId, Assert.Single(found.EmptySlots)));
        // The optional predicate limits which slots are checked; excluding "лев." leaves no empty
        // slot in row 1.
        Assert.Empty(ProtocolResultsCheck.Find(table, s => s.Label != "лев."));
        Assert.Empty(ProtocolResultsCheck.Find(null));
    }

    [Fact]
    public void FgisPause_SecondsAndLeft()
    {
        // With bounds 5 and 2 the result is exactly 5. With a lower bound of −3 the result stays
        // between 0 and 4.
        Assert.Equal(5, FgisPause.Seconds(5, 2, new Random(1)));
        Assert.InRange(FgisPause.Seconds(-3, 4, new Random(1)), 0, 4);
        var now = new DateTime(2026, 1, 1, 12, 0, 0);
        // No previous call means no wait.
        Assert.Equal(TimeSpan.Zero, FgisPause.Left(null, 30, now));
        // The last call was 10 s ago and the gap is 30 s, so 20 s remain. A call one minute ago
        // leaves zero, never a negative span.
        Assert.Equal(TimeSpan.FromSeconds(20), FgisPause.Left(now.AddSeconds(-10), 30, now));
        Assert.Equal(TimeSpan.Zero, FgisPause.Left(now.AddMinutes(-1), 30, now));
    }

    [Fact]
    public void DocumentVehicle_ComesFromTheChecklistAndWarnsOfAnotherVin()
    {
        // The checklist's ids take precedence where set. Its ModelId of 0 is filled from the frame
        // (12), not from the claim (2), and the engine and category come from the frame too.
        var claim = new DocClaimModel { BrandId = 1, ModelId = 2, FrameId = 3, EngineId = 4, CategoryId = 5, Vin = "XTA210990Y2765432" };
        var checklist = new DocChecklistModel { BrandId = 11, ModelId = 0, FrameId = 13, Vin = "xta210990y2765432" };
        var frame = new VehicleFrameModel { ModelId = 12, EngineId = 14, CategoryId = 15 };
        var vehicle = DocumentVehicle.Of(claim, checklist, frame);
        Assert.Equal((11, 12, 13, 14, 15), (vehicle.BrandId, vehicle.ModelId, vehicle.FrameId, vehicle.EngineId, vehicle.CategoryId));
        // With an empty checklist and no frame, the claim's own brand is kept.
        Assert.Equal(1, DocumentVehicle.Of(claim, new DocChecklistModel(), null).BrandId);
        // The VINs differ only in letter case, which is no mismatch. Changing the last character
        // is a mismatch, and a blank claim VIN gives no warning.
        Assert.Null(DocumentVehicle.VinMismatchWarning(claim, checklist));
        checklist.Vin = "XTA210990Y2765433";
        Assert.StartsWith("VIN заявки «XTA210990Y2765432» не совпадает с VIN чек-листа «XTA210990Y2765433»", DocumentVehicle.VinMismatchWarning(claim, checklist));
        Assert.Null(DocumentVehicle.VinMismatchWarning(new DocClaimModel { Vin = " " }, checklist));
    }

    [Fact]
    public void VehicleCategoryCode_AddsGOnlyWhereAllowed()
    {
        // With both flags false the code comes back untouched, spaces included.
        Assert.Equal(" M1 ", VehicleCategoryCode.ForDocuments(" M1 ", false, false));
        // A Cyrillic "М2" comes back as Latin "M2G". A code that already ends in G is kept, M1
        // with the second flag set is refused with a validation error, and so is a null code.
        Assert.Equal("M2G", VehicleCategoryCode.ForDocuments("М2", true, true));
        Assert.Equal("N1G", VehicleCategoryCode.ForDocuments("N1G", false, true));
        Assert.Contains("не может быть G", Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => VehicleCategoryCode.ForDocuments("M1", false, true)).Message);
        Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => VehicleCategoryCode.ForDocuments(null, true, true));
    }

    [Fact]
    public void EngineTypesFilter_MatchesRulesAndNamesThem()
    {
        // A blank rule matches any engine, even an unknown one. A rule listing only code 0 does
        // not match an unknown engine.
        Assert.True(EngineTypesFilter.Matches(" ", null));
        Assert.False(EngineTypesFilter.Matches("0", null));
        // Spaces and a non-numeric token in the list are tolerated; code 2 is the diesel, as Names
        // shows.
        Assert.True(EngineTypesFilter.Matches("1, x,2", EngineType.Дизель));
        Assert.True(EngineTypesFilter.IsApplicable([], EngineType.ГБО));
        Assert.False(EngineTypesFilter.IsApplicable(["0", "1"], EngineType.ГБО));
        // Parameter 1 reaches indicator 10 (rule "0", petrol) and parameter 2 reaches indicator 20
        // (rule "5"). Parameter 3 has no indicators, so petrol keeps 1 and 3.
        var byParameter = new[] { (1, 10), (2, 20) }.ToLookup(p => p.Item1, p => p.Item2);
        var byIndicator = new[] { (10, "0"), (20, "5") }.ToLookup(r => r.Item1, r => (string?)r.Item2);
        Assert.Equal([1, 3], EngineTypesFilter.ApplicableParameters([1, 2, 3], byParameter, byIndicator, EngineType.Бензин).OrderBy(i => i));
        // Unknown codes, numeric or not, are shown with a leading "#".
        Assert.Equal("Бензин, Дизель, #9, #x", EngineTypesFilter.Names("0,2, 9,x"));
    }

    [Fact]
    public void ParameterDefaults_FitTheTypeAndTheList()
    {
        // The list holds an archived item (id 2) and an item whose name is the "not applicable"
        // text.
        const string colours = """[{"Id":1,"Name":"Белый","IsArchive":false},{"Id":2,"Name":"Серый","IsArchive":true},{"Id":3,"Name":"Не применяется","IsArchive":false}]""";
        // For a combo the default must be a live list name after trimming: blank and archived
        // names give null.
        Assert.Null(ParameterDefaults.Resolve(ParameterType.Combo, " ", colours));
        Assert.Equal("Белый", ParameterDefaults.Resolve(ParameterType.Combo, " Белый ", colours)!.Value);
        Assert.Null(ParameterDefaults.Resolve(ParameterType.Combo, "Серый", colours));
        Assert.Equal(("Не применяется", false), (ParameterDefaults.Resolve(ParameterType.Combo, "Не применяется", colours)!.Value, false));
        // For a number the "not applicable" text sets the flag instead of a value.
        Assert.True(ParameterDefaults.Resolve(ParameterType.Number, "Не применяется", null)!.NotApplicable);
        // "1.5" lies inside the range 1–2 and comes back with a decimal comma. 2.5 is outside, and
        // words are not numbers or dates, so each of those gives null.
        Assert.Equal("1,5", ParameterDefaults.Resolve(ParameterType.Number, "1.5", null, 1, 2)!.Value);
        Assert.Null(ParameterDefaults.Resolve(ParameterType.Number, "2.5", null, 1, 2));
        Assert.Null(ParameterDefaults.Resolve(ParameterType.Number, "много", null));
        Assert.Null(ParameterDefaults.Resolve(ParameterType.Date, "вчера", null));
        // A default of 10 with a delta of 0.5 must land between 9.5 and 10.5. The comma is swapped
        // before invariant parsing.
        var jittered = ParameterDefaults.ForFill(new ParameterModel { Type = ParameterType.Number, DefaultValue = "10", Fraction = 1, Delta = 0.5m, Step = 0.1m }, null)!.Value;
        Assert.InRange(decimal.Parse(jittered!.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture), 9.5m, 10.5m);
    }

    [Fact]
    public void Texts_MultilineNormDocClausesAndComboValues()
    {
        // In single-line mode the line break and the spaces around it collapse to one space. In
        // multiline mode lines are trimmed, the empty line is dropped, and the rest are joined
        // with CRLF.
        Assert.Equal("а б", MultilineText.Normalize("а \r\n  б", false));
        Assert.Equal("а\r\nб", MultilineText.Normalize(" а \n\n б ", true));
        // Each line feed becomes its own " ↵ " marker, so a blank line shows two.
        Assert.Equal("а ↵  ↵ б", MultilineText.ForCell("а\n\nб"));
        // Clauses are grouped by document, and names that differ only in inner spaces join one
        // group. Two "п." clauses share one prefix, other kinds stay separate, and a blank
        // document name is dropped.
        Assert.Equal("п. 4.2, 5.3 ГОСТ 1, прил. Б ГОСТ 2, Раздел 7 ГОСТ 2",
            NormDocClauses.Build([("ГОСТ 1", "п. 4.2"), ("ГОСТ  1", "п. 5.3"), ("ГОСТ 2", "прил. Б"), ("ГОСТ 2", "Раздел 7"), (" ", "п. 1")]));
        var values = new[] { new IdComboValueModel { Id = 1, Name = "Белый" } };
        // A saved name already present adds nothing. One that differs only in case is put in front
        // of the list, and an unknown id adds nothing.
        Assert.Single(values.WithSavedValue("Белый"));
        Assert.Equal(["белый", "Белый"], values.WithSavedValue("белый").Select(v => v.Name));
        Assert.Single(values.WithSavedValue(5));
    }

    [Fact]
    public void SignCertificates_TermAndFitnessForSigning()
    {
        var at = new DateTime(2026, 3, 1);
        // The certificate has 30 days left and its key 5, relative to at.
        var certificate = new SignCertificateModel { IsActive = true, ValidFrom = at.AddYears(-1), ValidTo = at.AddDays(30), KeyValidTo = at.AddDays(5) };
        // With the default reserve there is no problem. A 10-day reserve is longer than the key's
        // 5 days, so the key is reported.
        Assert.Null(SignCertificates.ProblemForSigning(certificate, at));
        Assert.StartsWith("закрытый ключ действует по 06.03.2026", SignCertificates.ProblemForSigning(certificate, at, 10));
        certificate.KeyValidTo = null;
        // Without a key date the certificate's own 30 days fall short of a 40-day reserve.
        Assert.StartsWith("сертификат действует по 31.03.2026 — меньше запаса 40", SignCertificates.ProblemForSigning(certificate, at, 40));
        // Checking two years earlier falls before ValidFrom, one year earlier.
        Assert.StartsWith("сертификат действует только с", SignCertificates.ProblemForSigning(certificate, at.AddYears(-2)));
        certificate.IsActive = false;
        // An inactive certificate is reported as revoked, ahead of any date check.
        Assert.Equal("сертификат погашен («Действует» снят)", SignCertificates.ProblemForSigning(certificate, at));
        Assert.Equal("сертификата нет", SignCertificates.ProblemForSigning(null!, at));

        Assert.Equal(CertificateTerm.Действует, SignCertificates.Term(null, null, at, 30));
        // The key date of +20 days is inside the 30-day window even though the certificate runs
        // 60, so the result is Истекает.
        Assert.Equal(CertificateTerm.Истекает, SignCertificates.Term(at.AddDays(60), at.AddDays(20), at, 30));
        Assert.Equal(CertificateTerm.Истёк, SignCertificates.Term(at.AddDays(-1), null, at, 30));

        SignCertificateModel Valid(int id, DateTime from) => new() { Id = id, IsActive = true, ValidFrom = from, ValidTo = at.AddYears(1) };
        // Certificate 2 starts a day after at, so the one already valid is chosen. With only
        // certificate 2 the result is null, and the problem names its start day.
        Assert.Equal(1, SignatureMarks.Choose([Valid(1, at.AddDays(-2)), Valid(2, at.AddDays(1))], at, 0, out var problem)!.Id);
        Assert.Null(problem);
        Assert.Null(SignatureMarks.Choose([Valid(2, at.AddDays(1))], at, 0, out problem));
        Assert.StartsWith("сертификат действует только с 02.03.2026", problem);
        Assert.Null(SignatureMarks.Choose([], at, 0, out problem));
        Assert.Equal("сертификата ЭП нет", problem);
    }

    [Fact]
    public void SignJobPlanner_PlansTheStepsOfTheDocumentsInTheCase()
    {
        SignSequenceModel Step(int seq, SignDocumentType type, StaffPlanType role) => new() { Seq = seq, DocumentType = type, Role = role, PauseFromSec = 1, PauseToSec = 2 };
        // Seq values are given out of order, and step 4 signs a document type that is not in the
        // case.
        var sequence = new[] { Step(2, SignDocumentType.Заявка, StaffPlanType.Эксперт), Step(1, SignDocumentType.Заявка, StaffPlanType.Руководитель), Step(3, SignDocumentType.Фото, StaffPlanType.Эксперт), Step(4, SignDocumentType.Решение, StaffPlanType.Руководитель) };
        var claim = new SignJobPlanner.Document((FileType)SignDocumentType.Заявка, "Заявка", [StaffPlanType.Руководитель, StaffPlanType.Эксперт]);
        // Steps come back sorted by Seq. The photo step stays because photos exist, and step 4 is
        // skipped with a note rather than an error.
        var plan = SignJobPlanner.Build(sequence, [claim], hasPhotos: true);
        Assert.Equal([1, 2, 3], plan.Steps.Select(s => s.Seq));
        Assert.Empty(plan.Errors);
        Assert.Equal(["шаг 4 «Решение — Руководитель»: документа нет в деле"], plan.Skipped);

        // The second mark role is null, so the role marks do not line up with the expert step.
        var unmarked = claim with { MarkRoles = [StaffPlanType.Руководитель, null] };
        // The same document type appears twice in the case, which is the first error. The null
        // mark and the expert with no signature place give the other two.
        var errors = SignJobPlanner.Build(sequence, [unmarked, unmarked], hasPhotos: false).Errors;
        Assert.Contains("В деле 2 документа вида «Заявка» — опись и подписи не разобрать", errors);
        Assert.Contains(errors, e => e.StartsWith("«Заявка»: по очерёдности подписывает Эксперт, а места его подписи"));
        Assert.Contains(errors, e => e.StartsWith("«Заявка»: отметка ЭП стоит по параметру, который не ведёт"));
        Assert.Equal(["По очерёдности подписывать в деле нечего"], SignJobPlanner.Build([], [], false).Errors);

        // Part sizes consume pages in order: 2 pages give 3+4=7 and 1 page gives 5. A part list
        // that does not cover all three pages throws.
        Assert.Equal([7, 5], SignJobPlanner.PagesByPart([2, 1], [3, 4, 5]));
        Assert.Throws<Exception>(() => SignJobPlanner.PagesByPart([2], [3, 4, 5]));
        // The token's Sign entry has no page, and of the two claim pages only the first, 7, is
        // used.
        Assert.Equal("7", SignJobPlanner.PageTokenValues(new Dictionary<string, List<FileType>> { ["p"] = [FileType.Sign, (FileType)SignDocumentType.Заявка] },
            [((FileType)SignDocumentType.Заявка, 7), ((FileType)SignDocumentType.Заявка, 9)])["p"]);
    }

    [Fact]
    public void SignStation_WarningsNamesFilesAndPauses()
    {
        var now = new DateTime(2026, 3, 1);
        // DocClaimId is 100 plus the job id, which is the first value of each expected warning.
        SignStation.PendingCertificate Pending(int job, int seq, DateTime validTo, DateTime? keyTo) => new()
        {
            JobId = job, DocClaimId = 100 + job, DocClaimName = "Заявка № " + job, Seq = seq, Role = StaffPlanType.Эксперт,
            OwnerName = "Иванов", SerialNumber = "01", ValidTo = validTo, KeyValidTo = keyTo,
        };
        // Job 1's two steps both have 10 days left, under the 30-day window, and they merge into
        // one warning with steps in Seq order. Job 2's certificate runs 90 days, but its key ends
        // in 5, so the key is named. Job 3 gets no warning.
        var warnings = SignStation.ExpiryWarnings([Pending(1, 2, now.AddDays(10), null), Pending(1, 1, now.AddDays(10), null), Pending(2, 1, now.AddDays(90), now.AddDays(5)), Pending(3, 1, now.AddDays(90), null)], now, 30);
        Assert.Equal([(101, "Дело «Заявка № 1» (задание #1): сертификат Иванов (01) действует по 11.03.2026, а подпись по нему не закончена — шаг 1 (Эксперт), 2 (Эксперт)"),
            (102, "Дело «Заявка № 2» (задание #2): закрытый ключ Иванов (01) действует по 06.03.2026, а подпись по нему не закончена — шаг 1 (Эксперт)")], warnings);

        // The name is trimmed before ".pdf" and ".sig" are added. An empty name falls back to
        // "Документ".
        Assert.Equal(("Акт.pdf", "Акт.pdf.sig"), SignStation.DocumentResultNames(" Акт "));
        Assert.Equal(("Документ.pdf", "Документ.pdf.sig"), SignStation.DocumentResultNames(""));
        SignJobFileModel File(int id, SignJobFileKind kind, SignDocumentType type) => new() { Id = id, Kind = kind, FileType = (FileType)type };
        var files = new[] { File(1, SignJobFileKind.Документ, SignDocumentType.Заявка), File(2, SignJobFileKind.Документ, SignDocumentType.Решение), File(3, SignJobFileKind.Фото, SignDocumentType.Заявка) };
        // A document step takes only document-kind files of its type, so photo file 3, though of
        // the same type, is left out. A photo step takes the photo files.
        Assert.Equal([1], SignStation.StepFiles(new SignJobStepModel { DocumentType = SignDocumentType.Заявка }, files).Select(f => f.Id));
        Assert.Equal([3], SignStation.StepFiles(new SignJobStepModel { DocumentType = SignDocumentType.Фото }, files).Select(f => f.Id));
        Assert.Equal("Документ «Решение» заявки «№ 5» подписан", SignStation.Subject(new SignJobModel { DocumentType = SignDocumentType.Решение, DocClaimName = "№ 5" }, "подписано", "подписан"));
        // Bounds given high-first still yield a pause between 5 and 10 s. Negative bounds give
        // zero.
        Assert.InRange(SignStation.Pause(10, 5, new Random(2)).TotalSeconds, 5, 10);
        Assert.Equal(TimeSpan.Zero, SignStation.Pause(-5, -1, new Random(2)));
    }

    [Fact]
    public void TspClient_RequestAndAnswerOfATimeStampService()
    {
        // 32 bytes fit the 256-bit hash named by the OID checked below.
        var hash = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        byte[] nonce = [0x43, 1, 2, 3, 4, 5, 6, 7];
        // The request is read in TimeStampReq order: version, message imprint, nonce and certReq.
        var request = new AsnReader(TspClient.BuildRequest(hash, nonce), AsnEncodingRules.DER).ReadSequence();
        Assert.Equal(1, (int)request.ReadInteger());
        var imprint = request.ReadSequence();
        Assert.Equal("1.2.643.7.1.1.2.2", imprint.ReadSequence().ReadObjectIdentifier());
        Assert.Equal(hash, imprint.ReadOctetString());
        // The nonce must be encoded as an unsigned big-endian integer built from the given bytes.
        Assert.Equal(new BigInteger(nonce, isUnsigned: true, isBigEndian: true), request.ReadInteger());
        Assert.True(request.ReadBoolean());

        // The response holds only a PKIStatusInfo, with status 2 (rejection) and a PKIFreeText of
        // one UTF8String.
        var refused = new AsnWriter(AsnEncodingRules.DER);
        using (refused.PushSequence())
        using (refused.PushSequence())
        {
            refused.WriteInteger(2);
            using (refused.PushSequence())
                refused.WriteCharacterString(UniversalTagNumber.UTF8String, "нет услуги");
        }
        // A refused response yields no generation time.
        Assert.Equal((2, "нет услуги", (DateTime?)null), (TspClient.ParseResponse(refused.Encode()).Status, TspClient.ParseResponse(refused.Encode()).StatusText, TspClient.ParseResponse(refused.Encode()).GenTimeUtc));

        var answer = TspClient.ParseResponse(Stamp(hash, nonce, new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc)));
        // DateTime equality compares ticks and ignores Kind, so a UTC result equals an unspecified
        // expected value. The TSA name is taken from the embedded certificate.
        Assert.Equal((0, new DateTime(2026, 3, 1, 9, 0, 0), "ООО Лаб"), (answer.Status, answer.GenTimeUtc, answer.Tsa));
        Assert.Null(TspClient.Mismatch(answer, hash, nonce));
        // A one-byte nonce or a one-byte hash fails the comparison, and each case has its own
        // message.
        Assert.Equal("штамп выдан не на этот запрос: nonce в штампе другой или его нет", TspClient.Mismatch(answer, hash, [1]));
        Assert.Equal("штамп выдан не на этот запрос: хэш в штампе другой", TspClient.Mismatch(answer, [1], nonce));
    }

    /// <summary>A granted time stamp response on the hash and nonce, with the test certificate.</summary>
    private static byte[] Stamp(byte[] hash, byte[] nonce, DateTime at)
    {
        // TSTInfo fields in order: version 1, policy OID, message imprint, serial 42, generation
        // time and nonce.
        var info = new AsnWriter(AsnEncodingRules.DER);
        using (info.PushSequence())
        {
            info.WriteInteger(1);
            info.WriteObjectIdentifier("1.2.3.4");
            using (info.PushSequence())
            {
                using (info.PushSequence())
                    info.WriteObjectIdentifier("1.2.643.7.1.1.2.2");
                info.WriteOctetString(hash);
            }
            info.WriteInteger(42);
            // at is passed in as UTC, so the offset is zero and the written time equals at.
            info.WriteGeneralizedTime(new DateTimeOffset(at));
            info.WriteInteger(new BigInteger(nonce, isUnsigned: true, isBigEndian: true));
        }
        // Constructed context tag [0], used both for explicit wrappers and for the certificates
        // set.
        var context0 = new Asn1Tag(TagClass.ContextSpecific, 0, true);
        var writer = new AsnWriter(AsnEncodingRules.DER);
        // TimeStampResp: a status sequence with 0 (granted), then ContentInfo of type signedData.
        using (writer.PushSequence())
        {
            using (writer.PushSequence())
                writer.WriteInteger(0);
            using (writer.PushSequence())
            {
                writer.WriteObjectIdentifier("1.2.840.113549.1.7.2");
                using (writer.PushSequence(context0))
                using (writer.PushSequence())
                {
                    // SignedData version 3 with an empty digest algorithm set. The encapsulated
                    // content is TSTInfo, carried as an octet string under [0].
                    writer.WriteInteger(3);
                    using (writer.PushSetOf()) { }
                    using (writer.PushSequence())
                    {
                        writer.WriteObjectIdentifier("1.2.840.113549.1.9.16.1.4");
                        using (writer.PushSequence(context0))
                            writer.WriteOctetString(info.Encode());
                    }
                    // The certificate DER is written as-is into the [0] certificates set.
                    // signerInfos stays empty.
                    using (writer.PushSetOf(context0))
                        writer.WriteEncodedValue(Convert.FromBase64String(Seed.CertificateBase64));
                    using (writer.PushSetOf()) { }
                }
            }
        }
        return writer.Encode();
    }

    [Fact]
    public void Exts_InnOgrnAndTransliteration()
    {
        // Ten- and twelve-digit INNs pass only with correct check digits. Changing the last digit
        // fails, and an eight-digit value fails.
        Assert.True("7707083893".ValidateInn());
        Assert.False("7707083894".ValidateInn());
        Assert.True("500100732259".ValidateInn());
        Assert.False("500100732258".ValidateInn());
        Assert.False("77070838".ValidateInn());
        // The thirteen-digit OGRN and the fifteen-digit form are both checked by their control
        // digit, and a letter among the digits fails.
        Assert.True("1027700132195".ValidateOgrn());
        Assert.False("1027700132196".ValidateOgrn());
        Assert.True("304500116000157".ValidateOgrn());
        Assert.False("10277001321x5".ValidateOgrn());
        Assert.Equal("XTA21099", "ХТА21099".Transliterate());
        Assert.Equal("X0A1", "ХОАI".Transliterate(isVin: true));
        // With throwException false, input that keeps Cyrillic letters comes back trimmed and
        // otherwise untouched.
        Assert.Equal("Жук", " Жук ".Transliterate(throwException: false));
        // The message shows the partial result: у and к became Latin, and Ж stayed.
        Assert.Equal("В строке 'Жyk' есть русские символы", Assert.Throws<Exception>(() => "Жук".Transliterate()).Message);
    }

    [Fact]
    public void EnumValues_ShowTheirRussianNamesUnderMono()
    {
        // Some members have Latin names with Russian display names (Station, HR, Skip), and the
        // others are already Russian.
        Enum[] values = [UserType.Менеджер, UserType.Station, UserType.HR, ClaimExcelMappingType.Таблица, JalriTo.Fgis.Mapping.MeasureProtocolType.Все,
            ProcessItemResult.Skip, ProcessItemResult.Успешно, SourceType.Константа, ParameterType.Строка, LogOperationType.Проведение];
        Assert.Equal(["Менеджер", "Станция подписи", "Кадры", "Таблица", "Все", "Пропущено", "Успешно", "Константа", "Строка", "Проведение"],
            values.Select(v => v.GetDisplayName()));
    }
}
