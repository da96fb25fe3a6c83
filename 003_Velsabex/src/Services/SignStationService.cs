/*
 * Runs one signing station against a job queue kept in SQL Server. StationLock holds a session
 * application lock so that a second station cannot take it, and NextJobAsync picks the next due
 * job. RunAsync reloads the job, checks that the claim and the file hashes still match what was
 * queued, and signs each unfinished step's files. For the enhanced level, EnhanceAsync adds
 * timestamps, and FinishAsync then saves the result through SaveAsync. Permanent problems go to
 * FailAsync, other errors reschedule the job with growing pauses, and cancellation, station stops
 * and SQL errors propagate to the caller.
 */
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Dapper;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Sign;
using Velsabex.Utils;

namespace Velsabex.Services;

/// <summary>
/// Работа станции подписи с очередью: берёт задание, подписывает его шаги по очереди, при усиленной
/// подписи добавляет штамп времени и кладёт итог (архив дела или документ с подписью) в файлы заявки.
/// Сбой документа отмечается в задании; сбой базы уходит в цикл станции.
/// </summary>
public class SignStationService
{
    /// <summary>Сколько раз задание повторяется после сбоя, прежде чем встать с ошибкой.</summary>
    private const int MaxAttempts = 5;

    private static readonly SignJobStatus[] Active = [SignJobStatus.ВОчереди, SignJobStatus.Подписывается, SignJobStatus.Дозаверяется];

    /// <summary>
    /// Used only to pick a random pause between consecutive steps through SignStation.Pause.
    /// </summary>
    private readonly Random _random = new();
    /// <summary>
    /// Shared by RunAsync for reading job file bodies and by SaveAsync for writing result files.
    /// </summary>
    private readonly FilesCrudService _files = new();

    /// <summary>Предупреждения, уже разосланные за этот запуск станции (по дням).</summary>
    private readonly HashSet<string> _warned = [];

    /// <summary>Ошибка, при которой станции дальше работать нельзя.</summary>
    public class StationStopException(string message, Exception? inner = null) : Exception(message, inner);

    /// <summary>Задание подписать нельзя, повтор не поможет.</summary>
    private class JobFailedException(string message, Exception? inner = null) : Exception(message, inner);

    /// <summary>
    /// Блокировка станции — сессионная блокировка приложения SQL Server на отдельном соединении без
    /// пула: пока соединение живо, вторая станция её не получит; обрыв соединения её снимает.
    /// </summary>
    public sealed class StationLock
    {
        /// <summary>
        /// The acquire and release calls must use the same resource name and the Session owner, or
        /// the release does not match the lock.
        /// </summary>
        private const string Resource = "Velsabex.SignStation";
        private readonly SqlConnection _db;

        /// <summary>
        /// Private so that an instance exists only after the lock was actually granted; the
        /// instance owns the connection from then on.
        /// </summary>
        private StationLock(SqlConnection db) => _db = db;

        /// <summary>Взять блокировку, не дожидаясь; null — её держит другая станция.</summary>
        public static async Task<StationLock?> TryAcquireAsync()
        {
            // Pooling is off so that disposing the connection really ends the database session,
            // which is what drops a session lock if the explicit release fails.
            var db = new SqlConnection(new SqlConnectionStringBuilder(Program.LocalSettings.ConnectionString) { Pooling = false }.ConnectionString);
            try
            {
                await db.OpenAsync();
                // With LockTimeout 0, sp_getapplock returns at once: zero or positive means
                // granted, negative means another session holds the lock.
                var result = await db.ExecuteProcedureWithRetValAsync<int>("sp_getapplock",
                    new { Resource, LockMode = "Exclusive", LockOwner = "Session", LockTimeout = 0 });
                // On success the open connection is handed to the StationLock and must stay open
                // for as long as the lock is needed.
                if (result >= 0)
                    return new StationLock(db);
            }
            catch
            {
                // A failed open or procedure call must not leak the connection, so it is closed
                // before the exception is rethrown.
                db.Dispose();
                throw;
            }

            // Not granted: the connection is closed, and null tells the caller another station is
            // running.
            db.Dispose();
            return null;
        }

        /// <summary>Соединение с блокировкой живо.</summary>
        public async Task<bool> IsHeldAsync()
        {
            try
            {
                // A dropped connection can still report State Open until a command fails, so a
                // round trip with SELECT 1 is what actually confirms it.
                return _db.State == ConnectionState.Open && await _db.ExecuteScalarAsync<int>("SELECT 1") == 1;
            }
            catch (Exception e)
            {
                Program.Log.Warn(e, "Станция подписи: соединение блокировки прервалось");
                return false;
            }
        }

        /// <summary>Снимает блокировку и закрывает её соединение.</summary>
        public async Task DisposeAsync()
        {
            try
            {
                // The release is attempted only on an open connection. Any failure is only logged,
                // because the Dispose below ends the session anyway.
                if (_db.State == ConnectionState.Open)
                    await _db.ExecuteProcedureWithRetValAsync<int>("sp_releaseapplock", new { Resource, LockOwner = "Session" });
            }
            catch (Exception e)
            {
                // Закрытие соединения без пула всё равно снимает блокировку.
                Program.Log.Warn(e, "Станция подписи: блокировка не снята явно");
            }
            // Runs whether or not the release succeeded, so the connection is always closed.
            _db.Dispose();
        }
    }

    /// <summary>Сообщение всем, кто получает уведомления; false — отправить не удалось.</summary>
    public static async Task<bool> AlertStationAsync(string message, int? docClaimId)
    {
        // Every error is logged and turned into false, so callers such as FailAsync carry on even
        // when the alert cannot be written.
        try
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            // Without a claim id the alert gets a null Source and SourceId 0. With one, it points
            // at the claim table row.
            await db.ExecuteAsync("""
                INSERT INTO alerts (Header, Message, [Type], Source, SourceId, Dated)
                VALUES (@header, @message, @type, @source, @sourceId, GETDATE())
                """, new
            {
                header = "Станция подписи",
                message,
                type = (int)AlertType.ЭлектроннаяПодпись,
                source = docClaimId is null ? null : typeof(DocClaimModel).GetTableName(),
                sourceId = docClaimId ?? 0,
            });
            return true;
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            return false;
        }
    }

    /// <summary>
    /// Предупреждает о сертификатах и ключах, срок которых кончается, а подпись по ним не закончена:
    /// в журнал станции и уведомлением — каждое не чаще раза в день.
    /// </summary>
    public async Task WarnExpiringCertificatesAsync(Action<string> log)
    {
        // Loads the warning window first so ExpiryWarnings works with the current setting.
        await SignOptionsService.LoadWarnDaysAsync();
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // Selects the certificates of steps in active jobs that are not yet signed. For a job in
        // the enhancing status every step counts, even signed ones.
        var rows = await db.QueryAsync<SignStation.PendingCertificate>("""
            SELECT j.Id AS JobId, j.DocClaimId, j.DocClaimName, j.DocumentType, s.Seq, s.Role,
                   c.OwnerName, c.SerialNumber, c.ValidTo, c.KeyValidTo
            FROM sign_jobs_vw j
            JOIN sign_job_steps s ON s.JobId = j.Id
            JOIN sign_certificates c ON c.Id = s.CertificateId
            WHERE j.Status IN @active AND (s.Status <> @signed OR j.Status = @enhancing)
            """, new { active = Active.Select(a => (int)a).ToArray(), signed = (int)SignStepStatus.Подписан, enhancing = (int)SignJobStatus.Дозаверяется });

        foreach (var (claimId, text) in SignStation.ExpiryWarnings(rows, DateTime.Now, SignOptionsService.WarnDays))
        {
            // The key joins today's date with the warning text. HashSet.Add returns false for a
            // repeat, so the same text is logged and alerted once per day, and a new day gives a
            // new key.
            if (!_warned.Add($"{DateTime.Today:yyyyMMdd}|{text}"))
                continue;
            log(text);
            // The alert result is ignored; a failed alert does not stop the remaining warnings.
            await AlertStationAsync(text, claimId);
        }
    }

    /// <summary>Следующее задание: сначала начатые, потом по порядку постановки; null — ждать нечего.</summary>
    public async Task<SignJobModel?> NextJobAsync()
    {
        // Jobs whose NextAttemptAt lies in the future are waiting out a retry pause and are
        // skipped. The CASE sorts started jobs (0) before queued ones (1) and then by Id, so with
        // queued job 7 and signing job 9, job 9 comes first.
        var jobs = await new SignJobsService().GetListAsync(
            "x.Status IN @active AND (x.NextAttemptAt IS NULL OR x.NextAttemptAt <= GETDATE())",
            new { active = Active.Select(a => (int)a).ToArray() }, null,
            $"CASE WHEN x.Status = {(int)SignJobStatus.ВОчереди} THEN 1 ELSE 0 END, x.Id", true, 1, 1);
        // An empty list gives null.
        return jobs.FirstOrDefault();
    }

    /// <summary>
    /// Выполняет задание. Задание, которое подписать нельзя, встаёт с ошибкой; после временного сбоя
    /// повторяется позже. Неверный PIN останавливает станцию, чтобы не заблокировать носитель.
    /// </summary>
    public async Task RunAsync(SignJobModel job, Action<string> log, CancellationToken cancel, Action<string> state)
    {
        // The passed model may be stale, so the job is reloaded by Id. This line is outside the
        // try, so a missing job goes straight to the caller rather than into the retry logic.
        job = await new SignJobsService().GetAsync(job.Id) ?? throw new Exception($"Задание #{job.Id} не найдено");
        // A job whose current status is outside Active is left alone.
        if (!Active.Contains(job.Status))
            return;

        try
        {
            if (job.Status == SignJobStatus.ВОчереди)
            {
                // The WHERE on the queued status makes the move to signing happen only once and
                // sets StartedAt only on that move. The in-memory status is updated regardless.
                await ExecAsync("UPDATE sign_jobs SET Status = @signing, StartedAt = GETDATE(), OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 WHERE Id = @id AND Status = @queued",
                    new { id = job.Id, signing = (int)SignJobStatus.Подписывается, queued = (int)SignJobStatus.ВОчереди });
                job.Status = SignJobStatus.Подписывается;
            }

            // Captured before any work, because an enhancing job skips the claim checks and the
            // signing loop and goes straight to stamping.
            var enhancing = job.Status == SignJobStatus.Дозаверяется;
            var claim = await UiExts.GetCrudService<DocClaimModel>().GetAsync(job.DocClaimId)
                        ?? throw new JobFailedException("Заявка не найдена");
            // Дозаверение только добавляет штамп к уже подписанному, поэтому правка заявки ему не мешает.
            if (!enhancing)
                await CheckUnchangedAsync(job, claim);

            // The data dictionary is keyed by the job file's own Id, not by FileId, and signatures
            // refer to it by JobFileId.
            var files = await new BaseCrudService<SignJobFileModel>().GetListAsync("x.JobId = @Id", job, null, "x.Sort");
            var data = new Dictionary<int, FileModel>();
            foreach (var file in files)
            {
                var body = await _files.GetWithBodyAsync(file.FileId) ?? throw new JobFailedException($"Файла «{file.Title}» задания нет");
                // The check runs only when a hash was stored. Convert.ToHexString produces upper
                // case, hence the case-insensitive comparison. A mismatch fails the job without
                // retry.
                if (file.Sha256 != null && !string.Equals(file.Sha256, Convert.ToHexString(SHA256.HashData(body.Data!)), StringComparison.OrdinalIgnoreCase))
                    throw new JobFailedException($"Файл «{file.Title}» изменился после постановки в очередь");
                data[file.Id] = body;
            }

            // Ordered by Seq because the loop treats steps[i + 1] as the next step when it sets
            // that step's pause.
            var steps = (await new BaseCrudService<SignJobStepModel>().GetListAsync("x.JobId = @Id", job, null, "x.Seq")).OrderBy(s => s.Seq).ToList();
            var signatures = new BaseCrudService<SignJobSignatureModel>();
            // Signatures stored by earlier runs, so a resumed job skips files that were already
            // signed.
            var signed = await signatures.GetListAsync("x.JobId = @Id", job);

            // The !enhancing condition makes an enhancing job skip signing entirely.
            for (var i = 0; i < steps.Count && !enhancing; i++)
            {
                var step = steps[i];
                if (step.Status == SignStepStatus.Подписан)
                    continue;

                // NotBefore was set when the previous step finished. The delay honours cancel and
                // throws OperationCanceledException, which bypasses the retry catch.
                if (step.NotBefore is { } notBefore && notBefore > DateTime.Now)
                {
                    state($"Задание #{job.Id}: пауза до {notBefore:HH:mm:ss} перед шагом {step.Seq} ({step.Role:G})");
                    await Task.Delay(notBefore - DateTime.Now, cancel);
                }

                state($"Задание #{job.Id}: шаг {step.Seq} ({step.Role:G})");
                var certificate = await new SignCertificatesService().GetAsync(step.CertificateId);
                // Any problem reported for the certificate fails the job without retry.
                if (SignCertificates.ProblemForSigning(certificate, DateTime.Now, 0) is { } problem)
                    throw new JobFailedException($"Шаг {step.Seq} ({step.Role:G}): {problem}");
                // Uses the thumbprint stored on the step; otherwise it is looked up by the
                // certificate's serial number on the STA signing thread.
                var thumbprint = string.IsNullOrWhiteSpace(step.Thumbprint)
                    ? await StaThread.RunAsync(() => SignExt.ThumbprintBySerial(certificate.SerialNumber), "Velsabex.Sign")
                    : step.Thumbprint;

                foreach (var file in SignStation.StepFiles(step, files))
                {
                    // Skips a file this step has already signed, for example before a restart.
                    if (signed.Any(s => s.StepId == step.Id && s.JobFileId == file.Id))
                        continue;
                    // Остановка ждёт конца начатой подписи, а новую не начинает.
                    cancel.ThrowIfCancellationRequested();
                    var content = data[file.Id].Data!;
                    (byte[] Signature, DateTime SigningTime) result;
                    try
                    {
                        result = await StaThread.RunAsync(() => SignExt.SignDetachedBes(thumbprint!, content), "Velsabex.Sign");
                    }
                    catch (SignExt.SignKeyException e) when (e.InnerException is COMException)
                    {
                        await FailAsync(job, $"Шаг {step.Seq} ({step.Role:G}): {e.Message}", log);
                        throw new StationStopException(e.Message, e);
                    }
                    catch (SignExt.SignKeyException e)
                    {
                        throw new JobFailedException($"Шаг {step.Seq} ({step.Role:G}): {e.Message}", e);
                    }

                    var signature = new SignJobSignatureModel
                    {
                        JobId = job.Id, StepId = step.Id, JobFileId = file.Id, Signature = result.Signature,
                        SignedAt = result.SigningTime, Thumbprint = thumbprint,
                    };
                    // Stored right after each file, so work that stops later does not sign this
                    // file again.
                    signature.Id = await signatures.InsertAsync(signature);
                    signed.Add(signature);
                }

                // The pause before the next step is drawn from that step's own range and counted
                // from now. The last step has no next step and gets no pause.
                var next = i + 1 < steps.Count ? steps[i + 1] : null;
                var nextNotBefore = next == null ? (DateTime?)null : DateTime.Now + SignStation.Pause(next.PauseFromSec, next.PauseToSec, _random);
                // Marks the step signed and, in the same batch, stores the next step's start time.
                // Without a next step the second UPDATE is given Id 0.
                await ExecAsync("""
                    UPDATE sign_job_steps SET Status = @signedStep, SignedAt = GETDATE(), Error = NULL, NextAttemptAt = NULL,
                           OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 WHERE Id = @id;
                    UPDATE sign_job_steps SET NotBefore = @nextNotBefore WHERE Id = @nextId;
                    """, new { id = step.Id, signedStep = (int)SignStepStatus.Подписан, nextNotBefore, nextId = next?.Id ?? 0 });
                // Keeps the in-memory list in step with the database for the rest of this run.
                step.Status = SignStepStatus.Подписан;
                if (next != null)
                    next.NotBefore = nextNotBefore;
                log($"Задание #{job.Id}: шаг {step.Seq} ({step.Role:G}, {certificate.OwnerName}) подписан");
            }

            // Runs both after fresh signing and for an enhancing job; only signatures without a
            // timestamp are touched.
            if (job.SignLevel == SignLevel.Усиленная)
                await EnhanceAsync(job, signed, data, files, steps, state);

            // The last point where a stop request is honoured before the results are written.
            cancel.ThrowIfCancellationRequested();
            // Checked again after signing to catch edits made to the claim while the steps were
            // being signed.
            if (!enhancing)
                await CheckUnchangedAsync(job, claim);
            await FinishAsync(job, claim, files, data, steps, signed);
            log(SignStation.Subject(job, "подписано", "подписан") + $" (задание #{job.Id})");
        }
        catch (JobFailedException e)
        {
            // A permanent problem: the job is failed with no retry.
            await FailAsync(job, e.Message, log);
        }
        catch (Exception e) when (e is not OperationCanceledException and not StationStopException and not SqlException)
        {
            Program.Log.Error(e);
            // For example, a job with Attempts 4 gets attempts 5, which reaches MaxAttempts and
            // fails with "(попыток 5)".
            var attempts = job.Attempts + 1;
            if (attempts >= MaxAttempts)
            {
                await FailAsync(job, $"{e.Message} (попыток {attempts})", log);
                return;
            }

            // Пауза растёт с каждой попыткой: 2, 4, 8, 16 минут.
            var nextAttempt = DateTime.Now.AddMinutes(Math.Pow(2, attempts));
            // The status is kept, so NextJobAsync picks the job up again once NextAttemptAt has
            // passed.
            await ExecAsync("""
                UPDATE sign_jobs SET Attempts = @attempts, NextAttemptAt = @nextAttempt, Error = @error,
                       OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1 WHERE Id = @id
                """, new { id = job.Id, attempts, nextAttempt, error = e.Message });
            log($"Задание #{job.Id}: {e.Message} — повтор в {nextAttempt:HH:mm}");
        }
    }

    /// <summary>Заявка и чек-лист те же, что при постановке: иначе подписывается не то, что собрано.</summary>
    private static async Task CheckUnchangedAsync(SignJobModel job, DocClaimModel claim)
    {
        // Compares the claim's current OptimisticLockField and HeaderId with the values stored in
        // the job. A deleted claim or any difference fails the job.
        var current = await UiExts.GetCrudService<DocClaimModel>().GetAsync(claim.Id);
        if (current == null || current.OptimisticLockField != job.ClaimVersion || current.HeaderId != job.ClaimHeaderId)
            throw new JobFailedException("Заявку изменили или распровели после постановки в очередь — поставьте на подпись заново");

        // The same comparison for the checklist stored in the job.
        var checklist = await UiExts.GetCrudService<DocChecklistModel>().GetAsync(job.ChecklistId);
        if (checklist == null || checklist.OptimisticLockField != job.ChecklistVersion || checklist.HeaderId != job.ChecklistHeaderId)
            throw new JobFailedException("Чек-лист заявки изменили или распровели после постановки в очередь — поставьте на подпись заново");
    }

    /// <summary>Дополняет подписи без штампа до CAdES-X Long Type 1 — через первую ответившую службу штампов.</summary>
    private static async Task EnhanceAsync(SignJobModel job, List<SignJobSignatureModel> signatures, Dictionary<int, FileModel> data,
        List<SignJobFileModel> files, List<SignJobStepModel> steps, Action<string> state)
    {
        // The services are tried in the order ActiveAsync returns them, for each signature.
        var services = await new SignTspService().ActiveAsync();
        // A plain Exception rather than JobFailedException, so the job is retried later instead of
        // failed outright.
        if (services.Count == 0)
            throw new Exception("Действующих служб штампов времени нет — «Справочники → Электронная подпись → Службы штампов времени»");

        // Signatures that already have a timestamp are skipped, so an interrupted enhancement
        // resumes with the rest.
        foreach (var signature in signatures.Where(s => s.TimestampAt == null))
        {
            // Counts across all signatures of the job, for example "2 из 5" even when the first
            // one was stamped earlier.
            state($"Задание #{job.Id}: штамп времени, подпись {signatures.IndexOf(signature) + 1} из {signatures.Count}");
            var content = data[signature.JobFileId].Data!;
            var errors = new List<string>();
            foreach (var tsp in services)
            {
                try
                {
                    // Builds the enhanced signature and then verifies it to read the first
                    // timestamp time found.
                    var (enhanced, stamp) = await StaThread.RunAsync(() =>
                    {
                        var bytes = SignExt.EnhanceXLongType1(content, signature.Signature!, tsp.Address!);
                        var time = SignExt.VerifyDetached(content, bytes, true).Select(v => v.TimestampTime).FirstOrDefault(t => t != null);
                        return (bytes, time);
                    }, "Velsabex.Sign");
                    signature.Signature = enhanced;
                    // If verification yields no timestamp time, the local current time is recorded
                    // instead.
                    signature.TimestampAt = stamp is { } t ? SignExt.TimestampToLocal(t, DateTime.Now) : DateTime.Now;
                    await ExecAsync("UPDATE sign_job_signatures SET Signature = @Signature, TimestampAt = @TimestampAt WHERE Id = @Id", signature);
                    await ExecAsync("UPDATE sign_job_steps SET TimestampAt = @TimestampAt WHERE Id = @StepId", signature);
                    // On success, errors from earlier services are cleared and no further services
                    // are tried.
                    errors.Clear();
                    break;
                }
                catch (Exception e)
                {
                    errors.Add($"{tsp.Name}: {e.Message}");
                }
            }

            // Errors remain only if every service failed. The plain Exception puts the job into
            // retry.
            if (errors.Count > 0)
            {
                var file = files.First(f => f.Id == signature.JobFileId);
                var step = steps.First(s => s.Id == signature.StepId);
                throw new Exception($"Штамп времени к подписи «{file.Title}» (шаг {step.Seq}) не получен: {string.Join("; ", errors)}");
            }
        }
    }

    /// <summary>
    /// Итог в файлы заявки: без документа — архив подписанного дела, с документом — его PDF и совместная
    /// подпись. Переподпись и дозаверение заменяют прежние файлы (та же запись, без копии).
    /// </summary>
    private async Task FinishAsync(SignJobModel job, DocClaimModel claim, List<SignJobFileModel> files,
        Dictionary<int, FileModel> data, List<SignJobStepModel> steps, List<SignJobSignatureModel> signatures)
    {
        // The claim number is padded to five digits, for example 42 becomes "00042", followed by
        // the date.
        var no = $"{Convert.ToString(claim.No).PadLeft(5, '0')} от {claim.Dated:dd.MM.yyyy}";
        // An enhancing job overwrites its own result, a re-sign job overwrites the previous file,
        // and any other job creates a new file.
        var replace = job.Status == SignJobStatus.Дозаверяется ? job.ResultFileId : job.Kind == SignJobKind.Переподписать ? job.PreviousFileId : null;
        int resultId;
        int? signatureId = null;

        // Without a document type the result is a zip archive of the whole signed case.
        if (job.DocumentType is not { } document)
        {
            // Each certificate is loaded once, even when several steps use it.
            var certificateIds = steps.Select(s => s.CertificateId).Distinct().ToList();
            var certificates = (await new SignCertificatesService().GetListAsync("x.Id IN @certificateIds", new { certificateIds }))
                .ToDictionary(c => c.Id);
            var archive = SignStation.BuildArchive(job, claim, no, files, data, steps, signatures, certificates);
            resultId = await SaveAsync(claim, replace, SignQueueService.ResultFileType(null), no + ".zip", "application/zip", archive);
        }
        else
        {
            // Single requires exactly one document file. Otherwise it throws, and the job goes to
            // the retry path.
            var file = files.Single(f => f.Kind == SignJobFileKind.Документ);
            var (pdfName, signName) = SignStation.DocumentResultNames(file.Title ?? "");
            // Only this file's signatures are merged, in step order, into one detached signature.
            var merged = CmsSignatures.MergeDetached(signatures.Where(s => s.JobFileId == file.Id)
                .OrderBy(s => steps.First(st => st.Id == s.StepId).Seq).Select(s => s.Signature!).ToList());
            // Enhancing reuses the job's own signature file. A re-sign uses the signature paired
            // with the replaced PDF, or else an unpaired signature file of the same type. A new
            // result gets a new file.
            var previousSignature = job.Status == SignJobStatus.Дозаверяется ? job.ResultSignatureFileId
                : replace is { } pdfId ? (await SignQueueService.StationSignedDocumentAsync(claim.Id, pdfId)).SignatureFileId
                  ?? await SignQueueService.OrphanSignatureFileIdAsync(claim.Id, SignQueueService.ResultSignatureFileType(document))
                : null;
            resultId = await SaveAsync(claim, replace, SignQueueService.ResultFileType(document), pdfName, "application/pdf", data[file.Id].Data!);
            signatureId = await SaveAsync(claim, previousSignature, SignQueueService.ResultSignatureFileType(document), signName,
                FilesCrudService.SignedDocumentSignatureMime, merged);
        }

        // Because a result file can be overwritten in place, other signed jobs of the same claim
        // that point at that file are marked replaced.
        await ExecAsync("""
            UPDATE sign_jobs SET Status = @signedJob, ResultFileId = @resultId, ResultSignatureFileId = @signatureId,
                   FinishedAt = GETDATE(), Error = NULL, NextAttemptAt = NULL,
                   OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1
            WHERE Id = @id;
            UPDATE sign_jobs SET Status = @replaced, OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1
            WHERE Id <> @id AND DocClaimId = @claimId AND ResultFileId = @resultId AND Status = @signedJob;
            """, new
        {
            id = job.Id, claimId = claim.Id, resultId, signatureId,
            signedJob = (int)SignJobStatus.Подписано, replaced = (int)SignJobStatus.Заменено,
        });
    }

    /// <summary>Новый файл заявки или новое содержимое прежнего; возвращает его Id.</summary>
    private async Task<int> SaveAsync(DocClaimModel claim, int? replace, FileType type, string filename, string mime, byte[] body)
    {
        // Overwrites only if the record still exists; otherwise a new file is created below.
        if (replace is { } id && await _files.GetAsync(id) is { } record)
        {
            var path = FilesCrudService.GetStorageFilePath(record)!;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            /// <summary>
            /// The body goes to a temporary file first. If the UPDATE fails, the stored file is
            /// left untouched and the temporary file is deleted in finally.
            /// </summary>
            var temp = $"{path}.{Guid.NewGuid():N}.tmp";
            File.WriteAllBytes(temp, body);
            try
            {
                await ExecAsync("UPDATE files SET Filename = @filename, MimeType = @mime, [Type] = @type WHERE Id = @id",
                    new { id, filename, mime, type = (int)type });
                File.Copy(temp, path, true);
            }
            finally
            {
                if (File.Exists(temp))
                    File.Delete(temp);
            }
            return id;
        }

        // The new file is linked to the claim through a file source row, and its Id is read from
        // file.Id after the insert.
        var file = new FileModel { Type = type, Filename = filename, MimeType = mime, Data = body };
        await _files.InsertAsync(file);
        await new BaseCrudService<FileSourceModel>().InsertAsync(new FileSourceModel
        {
            Source = typeof(DocClaimModel).GetTableName(), SourceId = claim.Id, FileId = file.Id,
        });
        return file.Id;
    }

    /// <summary>
    /// Задание встаёт с ошибкой; у неудавшегося дозаверения остаётся прежняя простая подпись.
    /// </summary>
    private static async Task FailAsync(SignJobModel job, string error, Action<string> log)
    {
        // SQL Server evaluates every SET expression against the row's values before the update, so
        // both CASEs see the old status. An enhancing job that already has a result falls back to
        // signed at the simple level, and any other job gets the error status.
        await ExecAsync("""
            UPDATE sign_jobs
            SET Status = CASE WHEN Status = @enhancing AND ResultFileId IS NOT NULL THEN @signed ELSE @failed END,
                SignLevel = CASE WHEN Status = @enhancing AND ResultFileId IS NOT NULL THEN @simple ELSE SignLevel END,
                Error = @error, FinishedAt = GETDATE(), NextAttemptAt = NULL,
                OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1
            WHERE Id = @id
            """, new
        {
            id = job.Id, error, enhancing = (int)SignJobStatus.Дозаверяется, signed = (int)SignJobStatus.Подписано,
            failed = (int)SignJobStatus.Ошибка, simple = (int)SignLevel.Простая,
        });
        // The same text goes to the log and to the alert.
        var text = SignStation.Subject(job, "не подписано", "не подписан") + $" (задание #{job.Id}): {error}";
        log(text);
        await AlertStationAsync(text, job.DocClaimId);
    }

    /// <summary>
    /// Each call uses its own connection, so separate calls do not share a transaction, and a batch
    /// of statements runs within a single call.
    /// </summary>
    private static async Task ExecAsync(string sql, object parameters)
    {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        await db.ExecuteAsync(sql, parameters);
    }
}
