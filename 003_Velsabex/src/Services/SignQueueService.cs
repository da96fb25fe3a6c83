/*
 * Builds a claim's documents, either the whole case or one separately signed document, and
 * converts them to PDF. It checks each signer and certificate against the laboratory's signing
 * sequence, then records a sign job with its files and steps in one database transaction for a
 * signing agent to pick up. EnqueueAsync checks the preconditions and builds the Word reports,
 * then passes a conversion callback to EnqueueBuiltAsync, which does the rest. The parameter
 * snapshot is taken before building, after building and again inside the transaction, so a
 * concurrent change rejects the job. The static helpers answer what a claim already has: latest
 * files of a type, signed separate documents, orphan signatures, active jobs and a snapshot of
 * parameter values.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Sign;
using Velsabex.Forms.Documents;
using Velsabex.Reports;
using Velsabex.Utils;
using Dapper;

namespace Velsabex.Services;

/// <summary>Постановка файлов в очередь подписи: агент подписи прочтёт задание и выполнит его.</summary>
public class SignQueueService
{
    /// <summary>
    /// Shown both when an unfinished job is found before building and when inserting the job hits a
    /// duplicate-key error, so the user sees the same text either way.
    /// </summary>
    private const string ActiveJobMessage =
        "У заявки уже есть задание в очереди подписи (дело или отдельный документ) — они подписываются по одному; "
        + "дождитесь его или снимите в «Очереди подписи»";

    private const string HasSignedCaseSql = """
        (EXISTS (SELECT NULL FROM files f
                           WHERE f.[Type] = @caseType
                             AND EXISTS (SELECT NULL FROM files_sources fs
                                         WHERE fs.Source = 'doc_claims' AND fs.SourceId = c.Id AND fs.FileId = f.Id))
                   OR EXISTS (SELECT NULL FROM sign_jobs j
                              JOIN files rf ON rf.Id = j.ResultFileId AND rf.[Type] IN @documentResultTypes
                              WHERE j.DocClaimId = c.Id AND j.DocumentType IS NOT NULL
                                AND j.Status IN (@signed, @enhancing)
                                AND EXISTS (SELECT NULL FROM files_sources fs
                                            WHERE fs.Source = 'doc_claims' AND fs.SourceId = c.Id AND fs.FileId = j.ResultFileId)))
        """;

    /// <summary>Документы, которые подписываются отдельно от дела.</summary>
    public static readonly ISet<SignDocumentType> SeparatelySigned =
        new HashSet<SignDocumentType> { SignDocumentType.ПрошитыйФайл, SignDocumentType.СуммарныйПротокол };

    /// <summary>Тип файла результата подписи: без документа — подписанное дело, иначе — файл отдельно подписанного документа.</summary>
    public static FileType ResultFileType(SignDocumentType? document) =>
        document switch
        {
            null => FileType.ИтоговоеСостояниеЗаявки,
            SignDocumentType.ПрошитыйФайл => FileType.ПрошитОбщийФайл,
            SignDocumentType.СуммарныйПротокол => FileType.СуммарныйПротокол,
            _ => throw new NotSupportedException($"«{document.Value.GetDisplayName()}» отдельно от дела не подписывается"),
        };

    /// <summary>Тип файла подписи отдельно подписанного документа.</summary>
    public static FileType ResultSignatureFileType(SignDocumentType document) =>
        document switch
        {
            SignDocumentType.ПрошитыйФайл => FileType.ПодписьПрошитогоФайла,
            SignDocumentType.СуммарныйПротокол => FileType.ПодписьСуммарногоПротокола,
            _ => throw new NotSupportedException($"«{document.GetDisplayName()}» отдельно от дела не подписывается"),
        };

    /// <summary>
    /// Computed from SeparatelySigned during static initialization, so it must stay declared after
    /// that set or it would read null. With the two members of the set it holds two file type
    /// codes, which Dapper expands into the IN lists.
    /// </summary>
    private static readonly int[] DocumentResultTypes =
        SeparatelySigned.Select(d => (int)ResultFileType(d)).ToArray();

    /// <summary>
    /// Signature file type codes of the separately signed documents, built the same way and used in
    /// the IN list of StationSignedDocumentAsync.
    /// </summary>
    private static readonly int[] SignatureTypes =
        SeparatelySigned.Select(d => (int)ResultSignatureFileType(d)).ToArray();

    /// <summary>Самый поздний файл заявки данного типа.</summary>
    public static async Task<int?> ClaimFileIdAsync(int claimId, FileType type, IDbTransaction? trn = null)
    {
        // The latest file is chosen by highest Id, not by a date column. The file must be linked
        // to the claim through files_sources with source 'doc_claims'.
        const string sql = """
            SELECT TOP 1 f.Id FROM files f
            WHERE f.[Type] = @type
              AND EXISTS (SELECT NULL FROM files_sources fs
                          WHERE fs.Source = 'doc_claims' AND fs.SourceId = @claimId AND fs.FileId = f.Id)
            ORDER BY f.Id DESC
            """;

        // With a transaction the query runs on that transaction's connection, so it sees rows
        // inserted earlier in the same transaction. Otherwise a new connection is opened. Either
        // way the result is null when no file matches.
        if (trn?.Connection != null) return await trn.Connection.ExecuteScalarAsync<int?>(sql, new { claimId, type = (int)type }, trn);

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        return await db.ExecuteScalarAsync<int?>(sql, new { claimId, type = (int)type });
    }

    /// <summary>Самый поздний файл подписанного дела.</summary>
    public static Task<int?> SignedCaseFileIdAsync(int claimId) =>
        ClaimFileIdAsync(claimId, FileType.ИтоговоеСостояниеЗаявки);

    /// <summary>Последнее подписанное задание отдельного документа, чей результат — этот PDF, и его подпись, если она есть.</summary>
    public static async Task<(int JobId, int? SignatureFileId)> StationSignedDocumentAsync(int claimId, int pdfFileId)
    {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // The tuple is mapped by column position. The second column is the job's signature file
        // only when that file exists with a signature type, otherwise NULL. When no job matches,
        // Dapper returns the default tuple (0, null), so a JobId of 0 means none.
        return await db.QueryFirstOrDefaultAsync<(int JobId, int? SignatureFileId)>(
            """
            SELECT TOP 1 j.Id,
                     CASE WHEN EXISTS (SELECT NULL FROM files sf
                                       WHERE sf.Id = j.ResultSignatureFileId AND sf.[Type] IN @signatureTypes)
                          THEN j.ResultSignatureFileId END
              FROM sign_jobs j
              WHERE j.DocClaimId = @claimId AND j.DocumentType IS NOT NULL AND j.ResultFileId = @pdfFileId
                AND j.Status IN (@signed, @enhancing)
              ORDER BY j.Id DESC
            """,
            new { claimId, pdfFileId, signatureTypes = SignatureTypes, signed = (int)SignJobStatus.Подписана, enhancing = (int)SignJobStatus.УсиливаетсяПодпись });
    }

    /// <summary>Самый поздний файл подписи заявки данного типа, не принадлежащий подписанному заданию отдельного документа.</summary>
    public static async Task<int?> OrphanSignatureFileIdAsync(int claimId, FileType signatureType)
    {
        // Returns signature files of the claim that no signed or enhancing separate-document job
        // of the same claim points to as its ResultSignatureFileId. Such a file has no job tying
        // it to a PDF.
        const string sql = """
            SELECT TOP 1 f.Id FROM files f
              WHERE f.[Type] = @signatureType
                AND EXISTS (SELECT NULL FROM files_sources fs
                            WHERE fs.Source = 'doc_claims' AND fs.SourceId = @claimId AND fs.FileId = f.Id)
                AND NOT EXISTS (SELECT NULL FROM sign_jobs j
                                JOIN files rf ON rf.Id = j.ResultFileId AND rf.[Type] IN @documentResultTypes
                                WHERE j.ResultSignatureFileId = f.Id AND j.Status IN (@signed, @enhancing)
                                  AND EXISTS (SELECT NULL FROM files_sources fs
                                              WHERE fs.Source = 'doc_claims' AND fs.SourceId = @claimId
                                                AND fs.FileId = j.ResultFileId))
              ORDER BY f.Id DESC
            """;

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        return await db.ExecuteScalarAsync<int?>(sql, new
        {
            claimId,
            signatureType = (int)signatureType,
            documentResultTypes = DocumentResultTypes,
            signed = (int)SignJobStatus.Подписана,
            enhancing = (int)SignJobStatus.УсиливаетсяПодпись,
        });
    }

    /// <summary>Собрать дело (или отдельный документ), проверить очерёдность и поставить в очередь подписи.
    /// Возвращает задание и сообщение о постановке.</summary>
    public async Task<(int JobId, string Pages)> EnqueueAsync(int claimId, SignJobKind kind, int? previousFileId,
        Action<ProcessItemResult>? stage = null, CancellationToken cancel = default, SignDocumentType? document = null)
    {
        // A null document means the whole case; otherwise only members of SeparatelySigned pass.
        if (document is { } d && !SeparatelySigned.Contains(d))
            throw new NotSupportedException($"«{d.GetDisplayName()}» отдельно от дела не подписывается");

        // Falls back to a default options model when no current options are stored.
        var settings = await new SignOptionsService().GetCurrentAsync() ?? new SignOptionsModel();

        // At the enhanced level, at least one active timestamp service must exist before any
        // building starts.
        if (settings.SignLevel == SignLevel.УсиленнаяПодпись
            && (await new SignTspService().ActiveAsync()).Count == 0)
            throw new ValidationException("Уровень подписи «Усиленная», а действующих служб штампов времени нет — "
                                          + "«Справочники → Электронная подпись → Службы штампов времени»");

        // An early check without locks. If another job appears between this check and the insert,
        // the duplicate-key branch in EnqueueBuiltAsync reports the same message.
        if (await HasActiveJobAsync(claimId))
            throw new ValidationException(ActiveJobMessage);

        // A missing claim raises a plain Exception rather than a validation error.
        var claim = await new DocClaimsService().GetAsync(claimId) ??
                    throw new Exception($"Заявка #{claimId} не найдена");
        // The claim must be posted (HeaderId set). Its checklist must also exist and have a
        // HeaderId.
        if (claim.HeaderId == null)
            throw new ValidationException("Заявка не проведена — на подпись ставится проведённая");
        if (claim.CheckListId is not { } checklistId
            || await new DocChecklistsCrudService().GetAsync(checklistId) is not { HeaderId: not null })
            throw new ValidationException("Чек-лист заявки не проведён — на подпись ставится заявка с проведённым чек-листом");

        // Takes the sequence active today for the claim's laboratory; the same date appears in the
        // error text.
        var sequence = await new SignSequenceService().ActiveAsync(claim.LaboratoryId, DateTime.Today);
        if (sequence.Count == 0)
            throw new ValidationException($"У лаборатории нет очерёдности подписания на {DateTime.Today:dd.MM.yyyy} — "
                                          + "«Справочники → Электронная подпись → Очерёдность подписания»");

        if (document.HasValue)
        {
            // For a single document the sequence is narrowed to that document's steps. If it
            // becomes empty, the laboratory has no steps for it.
            sequence = SignJobPlanner.SequenceFor(sequence, document.Value);
            if (sequence.Count == 0)
                throw new ValidationException($"В очерёдности подписания лаборатории на {DateTime.Today:dd.MM.yyyy} нет "
                                              + $"шагов «{document.Value.GetDisplayName()}» — "
                                              + "«Справочники → Электронная подпись → Очерёдность подписания»");
        }

        // The optional stage callback reports progress; it is invoked again before conversion and
        // before file creation.
        stage?.Invoke(ProcessItemResult.ГотовлюФайл);

        // Runs at most twice. It leaves through a return inside the try, a throw, or a second
        // snapshot mismatch.
        for (var attempt = 1; ; attempt++)
        {
            // Taken outside any transaction, so without the HOLDLOCK hint; it is compared after
            // parameters are computed.
            var results = await ResultsSnapshotAsync(claimId);
            var service = new ParametersValuesService(claimId) { UseSignatureMarks = true };
            var values = await Task.Run(() => service.ExecuteAsync(true));

            // Any message of error type aborts, with all error texts joined by CRLF.
            var errors = values.Messages.Where(m => m.MessageType == ParameterResultMessageType.Ошибка).Select(m => m.Message).ToList();
            if (errors.Count > 0) throw new Exception(string.Join("\r\n", errors));

            // Если результаты заявки поменялись, пока считались параметры, — одна повторная попытка.
            var current = await ResultsSnapshotAsync(claimId);
            if (current != results)
            {
                if (attempt == 2)
                    throw new ValidationException("Результаты заявки перезаполнили, пока шла сборка, — поставьте заново");
                continue;
            }

            // The checklist loaded by the parameter service is the one whose Id, version and
            // header are stored in the job.
            var checklist = service.Checklist;
            var separate = new List<ReportResultModel>();
            ReportResultModel? caseDoc = null;
            try
            {
                if (document.HasValue)
                {
                    // Casts the document type straight to FileType to pick the report template, so
                    // the numeric value of each separately signed document must equal its
                    // template's FileType.
                    var template = (FileType)document.Value;
                    separate.AddRange(await Task.Run(() => new DocClaimReport(template).ExecuteAsync(claim, values)));
                    // Exactly one built document is accepted; zero or several are rejected.
                    if (separate.Count != 1)
                        throw new ValidationException($"«{document.Value.GetDisplayName()}» не собрался: "
                                                      + $"документов {separate.Count} вместо одного — проверьте шаблон лаборатории");

                    // The callback converts that one Word file to PDF in the work folder. It
                    // returns its bytes and page count, and that page count is also the job total.
                    return await EnqueueBuiltAsync(claim, kind, previousFileId, stage, cancel, settings, values,
                        checklist, sequence, separate, async work =>
                        {
                            var pdf = Path.Combine(work, "document.pdf");
                            var pages = await WordPdf.ConvertAsync(separate[0].Filename, pdf);
                            var pdfs = new List<(ReportResultModel, byte[], int)>(1)
                            {
                                (separate[0], await File.ReadAllBytesAsync(pdf), pages),
                            };
                            return (pdfs, pages);
                        }, current, document);
                }

                // Separate documents are built in ascending type order. Each report may produce
                // none, so the list can stay empty.
                foreach (var type in DocClaimListForm.SeparateDocumentTypes.OrderBy(t => t))
                    separate.AddRange(await Task.Run(() => new DocClaimReport(type) { SkipIfNoFile = true }.ExecuteAsync(claim, values)));

                // Single throws unless the case report produces exactly one result.
                caseDoc = (await Task.Run(() => new DocClaimReport { KeepPageTokens = true }.ExecuteAsync(claim, values))).Single();
                // Gives the lambda a non-nullable reference, since caseDoc is a nullable variable
                // also read by the finally block.
                var caseParts = caseDoc;
                // The planner sees case parts first and separate documents after them. This is the
                // same order in which ConvertCaseAsync adds PDFs, so Sort numbers follow it.
                var reports = caseDoc.Parts.Select(p => p.Report).Concat(separate).ToList();

                return await EnqueueBuiltAsync(claim, kind, previousFileId, stage, cancel, settings, values,
                    checklist, sequence, reports, work => ConvertCaseAsync(work, caseParts, separate), current, null);
            }
            finally
            {
                // Deletes every Word output, whether the job was queued or building failed. It
                // runs only after EnqueueBuiltAsync has finished, because that call is awaited
                // inside the try.
                var temporary = separate.Select(s => s.Filename);
                if (caseDoc != null)
                    temporary = temporary.Concat(caseDoc.Parts.Select(p => p.Report.Filename)).Append(caseDoc.Filename);
                foreach (var path in temporary)
                    TryDelete(path);
            }
        }
    }

    /// <summary>Дело одним PDF с расстановкой номеров страниц, разрезанное по частям, и отдельные документы.</summary>
    private static async Task<(List<(ReportResultModel, byte[], int)>, int)> ConvertCaseAsync(
        string work, ReportResultModel caseDoc, List<ReportResultModel> separate)
    {
        // Converts the whole case as one document so page numbering runs across all parts. The
        // conversion callback gets the page count of each section, groups them per part and
        // returns the values to put in place of the page tokens. Then the PDF is split per part.
        // For parts with 2 and 1 sections, three sections are expected in total.
        var pdfs = new List<(ReportResultModel, byte[], int)>();
        var casePdf = Path.Combine(work, "case.pdf");
        var sectionsPerPart = caseDoc.Parts.Select(p => p.Sections).ToList();
        var converted = await WordPdf.ConvertCaseAsync(caseDoc.Filename, casePdf, sectionsPerPart.Sum(), sectionPages =>
        {
            var byPart = SignJobPlanner.PagesByPart(sectionsPerPart, sectionPages);
            return SignJobPlanner.PageTokenValues(caseDoc.PageTokens,
                caseDoc.Parts.Select((p, i) => (p.Report.FileType, byPart[i])).ToList());
        }, "@@pages");

        // Part page counts are recomputed from the final section pages and drive both the split
        // and each part's page count.
        var pagesByPart = SignJobPlanner.PagesByPart(sectionsPerPart, converted);
        var parts = WordPdf.SplitPdf(casePdf, pagesByPart);
        for (var i = 0; i < caseDoc.Parts.Count; i++)
            pdfs.Add((caseDoc.Parts[i].Report, parts[i], pagesByPart[i]));

        // Separate documents are converted one by one, each into its own indexed PDF in the work
        // folder.
        for (var i = 0; i < separate.Count; i++)
        {
            var pdf = Path.Combine(work, $"separate{i}.pdf");
            var pages = await WordPdf.ConvertAsync(separate[i].Filename, pdf);
            pdfs.Add((separate[i], await File.ReadAllBytesAsync(pdf), pages));
        }

        // The total counts case parts only; pages of separate documents are left out of it.
        return (pdfs, pagesByPart.Sum());
    }

    /// <summary>Общий хвост постановки в очередь — и для дела, и для отдельного документа: подписанты и сертификаты, PDF,
    /// задание, его файлы и шаги подписи в одной транзакции.</summary>
    private async Task<(int JobId, string Pages)> EnqueueBuiltAsync(
        DocClaimModel claim, SignJobKind kind, int? previousFileId, Action<ProcessItemResult>? stage, CancellationToken cancel,
        SignOptionsModel options, ParametersResultModel values, DocChecklistModel checklist, List<SignSequenceModel> sequence,
        IReadOnlyList<ReportResultModel> reports,
        Func<string, Task<(List<(ReportResultModel Report, byte[] Pdf, int Pages)> Pdfs, int Pages)>> convert,
        string? results, SignDocumentType? document)
    {
        var photosService = new FilesCrudService();
        // Photos belong only to the whole case: image files of the checklist-photo types attached
        // to the checklist, ordered by Id. For a single document the list stays empty.
        var photos = document != null ? new List<FileModel>() :
            (await photosService.GetListWithBodyAsync(
                "EXISTS (SELECT NULL FROM files_sources fs WHERE fs.Source = 'doc_checklists' "
                + "AND fs.SourceId = @checklistId AND fs.FileId = x.Id) AND x.[Type] IN @types AND x.MimeType LIKE 'image/%'",
                new { checklistId = checklist.Id, types = AttachedFilesCatalog.ChecklistPhotos.Select(t => (int)t).ToArray() }))
            .OrderBy(f => f.Id).ToList();

        // Each report enters the planner with its file type, title without extension and the roles
        // of the signature marks placed in it.
        var claimDocuments = reports.Select(r => new SignJobPlanner.Document(
            r.FileType, Path.GetFileNameWithoutExtension(r.Title), r.PlacedSignatureMarks.Select(m => m.Role).ToList())).ToList();
        var plan = SignJobPlanner.Build(sequence, claimDocuments, photos.Count > 0);
        // Plan errors and signer errors are gathered together so the user sees all of them at
        // once; duplicates are dropped when thrown.
        var errors = new List<string>(plan.Errors);
        var reserveDays = options.SignCertificateReserveDays;
        var now = DateTime.Now;

        var signatureMarks = values.SignatureMarks?.Values.ToList() ?? new List<SignatureMarkModel>();

        var owners = new Dictionary<StaffPlanType, (SignatureMarks.OwnerKind, int, SignCertificateModel)>();
        // Each distinct role is resolved once, to a signer, an owner id from the claim or
        // checklist, and a certificate. A failure adds an error and moves to the next role.
        foreach (var role in plan.Steps.Select(s => s.Role).Distinct())
        {
            var signer = SignatureMarks.SignerFor(role);
            if (signer == null)
            {
                errors.Add($"Роль «{role:G}» не подписывает");
                continue;
            }
            if (SignatureMarks.SignerId(signer, claim, checklist) is not { } ownerId)
            {
                errors.Add($"В {(signer.Document == nameof(DocClaimModel) ? "заявке" : "чек-листе")} не указан "
                           + $"{signer.Role.ToLowerInvariant()} — подписывает по очерёдности");
                continue;
            }

            // Подпись заранее — своим же сертификатом, на УЦ не идёт.
            var own = signatureMarks.FirstOrDefault(m => m.Role == role && m.OwnerId == ownerId && m.Certificate != null)?.Certificate;
            // A certificate already recorded on a matching signature mark for this role and owner
            // is reused without a lookup.
            if (own != null)
            {
                owners[role] = (signer.Kind, ownerId, own);
                continue;
            }
            // Otherwise looks up the owner's certificate valid now, taking the reserve days into
            // account. When none is found, the returned reason is reported with the owner's name.
            var (certificate, skip) = await SignatureMarks.CertificateForAsync(signer.Kind, ownerId, now, reserveDays);
            if (certificate == null)
                errors.Add($"{role:G} {await SignatureMarks.NameAsync(signer.Kind, ownerId)}: {skip}");
            else
                owners[role] = (signer.Kind, ownerId, certificate);
        }
        if (errors.Count > 0) throw new ValidationException(string.Join("\r\n", errors.Distinct()));

        // Cancellation is checked only before conversion and before database work. Once the
        // transaction is open it is no longer checked.
        cancel.ThrowIfCancellationRequested();
        stage?.Invoke(ProcessItemResult.ЗапускNetOffice);

        // A unique folder under the temp path. It is deleted as soon as conversion ends, even on
        // failure, because the PDF bytes are already in memory by then.
        var work = Path.Combine(Path.GetTempPath(), "Velsabex", "sign", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(work);
        List<(ReportResultModel Report, byte[] Pdf, int Pages)> pdfs; int totalPages;
        try
        {
            (pdfs, totalPages) = await convert(work);
        }
        finally
        {
            TryDelete(work);
        }
        cancel.ThrowIfCancellationRequested();
        stage?.Invoke(ProcessItemResult.СоздатьФайл);

        var filesService = new FilesCrudService();
        var files = new List<FileModel>();
        // The job, its PDFs, job files and steps are all written in one transaction and committed
        // only at the end.
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        await db.OpenAsync();
        await using var trn = db.BeginTransaction();
        try
        {
            var job = new SignJobModel
            {
                DocClaimId = claim.Id,
                LaboratoryId = claim.LaboratoryId,
                Kind = kind,
                Status = SignJobStatus.ВОчереди,
                SignLevel = options.SignLevel,
                ClaimVersion = claim.OptimisticLockField,
                ChecklistId = checklist.Id,
                ChecklistVersion = checklist.OptimisticLockField,
                ClaimHeaderId = claim.HeaderId,
                ChecklistHeaderId = checklist.HeaderId,
                PagesCount = totalPages,
                PreviousFileId = previousFileId,
                DocumentType = document,
            };
            // Inserted first so its Id is available to the child rows.
            job.Id = await new SignJobsService().InsertAsync(job, trn);

            // Checked again inside the transaction with HOLDLOCK, so the values read stay locked
            // until commit.
            var current = await ResultsSnapshotAsync(claim.Id, trn);
            if (current != results)
                throw new ValidationException("Результаты заявки перезаполнили, пока шла сборка, — поставьте заново");
            // For a first task any existing result file rejects the job. For a re-sign, the latest
            // file must still be the one the user confirmed: previousFileId 40 with latest now 41
            // is rejected.
            var signedCase = await SignQueueService.ClaimFileIdAsync(claim.Id, ResultFileType(document), trn);
            if (kind == SignJobKind.ПервоначальнаяЗадача && signedCase != null)
                throw new ValidationException(
                    document == null
                        ? "Пока дело собиралось, у заявки появилось подписанное дело — чтобы переподписать, нажмите «Подписать» ещё раз"
                        : $"Пока документ собирался, у заявки появился файл «{ResultFileType(document).GetDisplayName()}» — "
                          + "чтобы переподписать, выберите его в «Подписать» ещё раз");
            if (kind == SignJobKind.Переподпись && signedCase != previousFileId)
                throw new ValidationException(
                    document == null
                        ? "Подписанное дело заявки сменилось после вопроса «Переподписать?» — поставьте заново"
                        : $"Файл «{ResultFileType(document).GetDisplayName()}» заявки сменился после вопроса «Переподписать?» — поставьте заново");

            var jobFiles = new BaseCrudService<SignJobFileModel>();
            // Sort numbers run across PDFs and then photos: three PDFs get 1 to 3, and two photos
            // get 4 and 5.
            var sort = 0;
            foreach (var (report, bytes, pages) in pdfs)
            {
                var title = Path.GetFileNameWithoutExtension(report.Title);
                var pdf = new FileModel
                {
                    Type = FileType.PDF,
                    Filename = title + ".pdf",
                    MimeType = "application/pdf",
                    Data = bytes,
                };
                // Added to the list before inserting, so the catch block can delete stored copies
                // of files that got an Id and a Created value.
                files.Add(pdf);
                pdf.Id = await filesService.InsertAsync(pdf, trn);

                await jobFiles.InsertAsync(new SignJobFileModel
                {
                    JobId = job.Id,
                    Sort = ++sort,
                    Kind = SignJobFileKind.ЧастьДела,
                    FileType = report.FileType,
                    Title = title,
                    FileId = pdf.Id,
                    Sha256 = Sha256(bytes),
                    PagesCount = pages,
                }, trn);
            }
            // Photos point to their existing file rows with a hash of their data, and no page
            // count is set.
            foreach (var photo in photos)
                await jobFiles.InsertAsync(new SignJobFileModel
                {
                    JobId = job.Id,
                    Sort = ++sort,
                    Kind = SignJobFileKind.Фото,
                    FileType = photo.Type,
                    Title = photo.Filename,
                    FileId = photo.Id,
                    Sha256 = Sha256(photo.Data),
                }, trn);

            var steps = new BaseCrudService<SignJobStepModel>();
            foreach (var step in plan.Steps)
            {
                // Every step role has an entry here, because a role without one added an error and
                // caused the throw above.
                var (ownerKind, ownerId, certificate) = owners[step.Role];
                await steps.InsertAsync(new SignJobStepModel
                {
                    JobId = job.Id,
                    Seq = step.Seq,
                    DocumentType = step.DocumentType,
                    Role = step.Role,
                    StaffId = ownerKind == SignatureMarks.OwnerKind.Сотрудник ? ownerId : null,
                    BrokerId = ownerKind == SignatureMarks.OwnerKind.Брокер ? ownerId : null,
                    CertificateId = certificate.Id,
                    Thumbprint = certificate.Thumbprint,
                    PauseFromSec = step.PauseFromSec,
                    PauseToSec = step.PauseToSec,
                    Status = SignStepStatus.Ожидание,
                }, trn);
            }

            // Only for the stitched file, it checks inside the transaction whether a signed case
            // also exists, which adds a note to the message.
            var hasSignedCase = document == SignDocumentType.ПрошитыйФайл && await SignQueueService.ClaimFileIdAsync(
                claim.Id, FileType.ИтоговоеСостояниеЗаявки, trn) is not null;

            trn.Commit();
            // The message differs for a case and a single document. Skipped plan items and the
            // signed-case note go on new lines.
            var pagesMessage = document == null
                ? $"В очереди: документов {pdfs.Count} (листов в деле {totalPages}), фото {photos.Count}, " +
                  $"шагов подписи {plan.Steps.Count}"
                : $"В очереди: «{document.Value.GetDisplayName()}», листов {totalPages}, шагов подписи {plan.Steps.Count}";
            if (plan.Skipped.Count > 0)
                pagesMessage += "\r\nПропущено: " + string.Join("; ", plan.Skipped);
            if (hasSignedCase)
                pagesMessage += "\r\nУ заявки есть подписанное дело — во ФГИС уйдёт протокол из него";
            return (job.Id, pagesMessage);
        }
        catch (Exception ex)
        {
            // A rollback failure is only logged, so it does not hide the original exception.
            try { trn.Rollback(); }
            catch (Exception e) { Program.Log.Error(e); }
            foreach (var file in files.Where(f => f.Id > 0 && f.Created != null))
                TryDelete(FilesCrudService.GetStorageFilePath(file));

            // SQL Server errors 2601 and 2627 are duplicate-key violations; they are reported as
            // an already active job.
            if (ex is SqlException { Number: 2601 or 2627 })
                throw new ValidationException(ActiveJobMessage);
            throw;
        }
    }

    /// <summary>
    /// Uppercase hexadecimal SHA-256, 64 characters long.
    /// </summary>
    private static string Sha256(byte[] data) => Convert.ToHexString(SHA256.HashData(data));

    /// <summary>Номер и дата заявки, у которой уже есть подписанное дело или подписанный отдельно документ.</summary>
    public static async Task<string?> SignedClaimAsync(int? claimId, int? checklistId, IDbTransaction? trn)
    {
        // Searches by claim when claimId is given, otherwise by the checklist's claim. Inside a
        // transaction, an update lock on that claim or checklist row is taken first, so concurrent
        // callers wait until the commit.
        var lockSql = claimId.HasValue ? "SELECT 1 FROM doc_claims WITH (UPDLOCK, ROWLOCK) WHERE Id = @claimId" :
            "SELECT 1 FROM doc_checklists WITH (UPDLOCK, ROWLOCK) WHERE Id = @checklistId";
        // Returns number and date as "No от dd.mm.yyyy" (style 104), or null when no signed result
        // exists.
        var sql = $"""
            SELECT TOP 1 CONCAT(c.[No], N' от ', CONVERT(VARCHAR(10), c.Dated, 104))
                     FROM doc_claims c
                     WHERE {(claimId.HasValue ? "c.Id = @claimId" : "c.CheckListId = @checklistId")} AND {HasSignedCaseSql}
            """;

        var args = new { claimId, checklistId, caseType = (int)FileType.ИтоговоеСостояниеЗаявки,
            documentResultTypes = DocumentResultTypes,
            signed = (int)SignJobStatus.Подписана,
            enhancing = (int)SignJobStatus.УсиливаетсяПодпись };
        if (trn?.Connection != null)
        {
            await trn.Connection.ExecuteAsync(lockSql, args, trn);
            return await trn.Connection.ExecuteScalarAsync<string?>(sql, args, trn);
        }
        // Without a transaction no lock is taken and only the query runs.
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        return await db.ExecuteScalarAsync<string?>(sql, args);
    }

    /// <summary>Есть ли у заявки протокол проверки ФГИС.</summary>
    public static async Task<bool> HasFgisTestProtocolAsync(int claimId)
    {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // True when the claim has at least one protocol of the check type.
        return await db.ExecuteScalarAsync<bool>(
            "SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM fgis_protocols WHERE DocClaimId = @claimId AND [Type] = @type) THEN 1 ELSE 0 END AS BIT)",
            new { claimId, type = (int)FgisProtocolType.Проверка });
    }

    /// <summary>Есть ли у заявки незавершённое задание подписи.</summary>
    public static async Task<bool> HasActiveJobAsync(int claimId)
    {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // A job counts as unfinished while its status code is one of the three listed.
        return await db.ExecuteScalarAsync<bool>(
            "SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM sign_jobs WHERE DocClaimId = @claimId AND Status IN (0, 1, 5)) THEN 1 ELSE 0 END AS BIT)",
            new { claimId });
    }

    /// <summary>
    /// Transaction overload: UPDLOCK with HOLDLOCK keeps the matching range locked until the
    /// transaction ends. The transaction must have a connection.
    /// </summary>
    public static Task<bool> HasActiveJobAsync(int claimId, IDbTransaction trn) =>
        trn.Connection!.ExecuteScalarAsync<bool>(
            "SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM sign_jobs WITH (UPDLOCK, HOLDLOCK) WHERE DocClaimId = @claimId AND Status IN (0, 1, 5)) THEN 1 ELSE 0 END AS BIT)",
            new { claimId }, trn);

    /// <summary>Снимок параметров заявки: меняется при любом изменении их значений.</summary>
    public static async Task<string> ResultsSnapshotAsync(int claimId, IDbTransaction? trn = null)
    {
        // Rows are ordered by ParameterId, then Id, so equal values always give the same string;
        // CONCAT turns NULL values into empty text.
        const string sql = """
            SELECT CONCAT(ParameterId, N'=', [Value]) FROM doc_claims_parameters WITH (HOLDLOCK)
                             WHERE MasterId = @claimId ORDER BY ParameterId, Id
            """;
        IEnumerable<string> rows;
        if (trn?.Connection != null)
            rows = await trn.Connection.QueryAsync<string>(sql, new { claimId }, trn);
        else
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            // Without a transaction the lock hint is stripped from the query text.
            rows = await db.QueryAsync<string>(sql.Replace(" WITH (HOLDLOCK)", ""), new { claimId });
        }
        return string.Join("\u001F", rows);
    }

    /// <summary>
    /// Deletes a folder recursively or a single file. Errors are logged and never thrown, so
    /// cleanup cannot replace the result or the original exception.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else if (File.Exists(path)) File.Delete(path);
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
        }
    }
}
