/*
 * Lets staff enhance or cancel signing-queue jobs. Both actions check write rights and
 * PolicyHasAccessAsync, then run one guarded UPDATE that re-checks the job's status, so each
 * returns true only when exactly one row changed. Manual edit, delete and copy through the base
 * service are refused.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using JalriTo;
using JalriTo.Sign;
using Velsabex.Utils;

namespace Velsabex.Services;

/// <summary>Задания очереди подписи (просмотр и отмена; создаётся заявителем).</summary>
public class SignJobsService : BaseCrudService<SignJobModel>
{
  /// <summary>
  /// Дозаверить подпись: подписанное простой подписью задание, чей файл — последний
  /// такого типа в заявке, снова ставится в очередь на усиленную подпись с меткой
  /// из действующей службы штампов времени.
  /// </summary>
  public async Task<bool> EnhanceAsync(int id)
  {
    if (!HasWrite()) throw new UnauthorizedAccessException("Нарушение прав доступа к 'Очередь подписи' (ограничения по ролям)");
    // The time-stamp services are checked before the job is loaded, so with none active the call
    // fails whatever the job's state.
    var tsa = await new SignTspService().ActiveAsync();
    if (tsa.Count == 0)
      throw new ValidationException("Действующих служб штампов времени нет — «Справочники → Электронная подпись → Службы штампов времени»");
    var job = await GetAsync(id) ?? throw new Exception($"Задание #{id} не найдено");
    await PolicyHasAccessAsync(job);
    // The job's document type picks the result file type. The claim's current file of that type
    // must still be the job's ResultFileId. Example: a job with ResultFileId 40, on a claim now
    // holding file 42 of that type, is rejected.
    var fileType = SignQueueService.ResultFileType(job.DocumentType);
    var currentFileId = await SignQueueService.ClaimFileIdAsync(job.DocClaimId, fileType);
    // A null DocumentType means the whole case. It changes only the wording of the message, not
    // the condition.
    if (job.ResultFileId is null || currentFileId != job.ResultFileId)
      throw new ValidationException(job.DocumentType is null
          ? currentFileId is null
            ? "Подписанного дела больше нет в файлах заявки — дозаверять нечего"
            : "Дело заявки подписано позже другим заданием — дозаверять нужно его"
          : currentFileId is null
            ? $"Файла «{fileType.GetDisplayName()}» больше нет в файлах заявки — дозаверять нечего"
            : $"Файл «{fileType.GetDisplayName()}» заявки подписан позже другим заданием или заменён — дозаверять нужно его");
    // Steps are checked in Seq order, so the error names the first step whose certificate can't
    // sign at the local current time.
    var steps = await new BaseCrudService<SignJobStepModel>().GetListAsync("x.JobId = @id", new { id }, null, "x.Seq");
    foreach (var step in steps)
    {
      var cert = await new SignCertificatesService().GetAsync(step.CertificateId);
      if (SignCertificates.ProblemForSigning(cert, DateTime.Now) is string problem)
        throw new ValidationException($"Шаг {step.Seq} ({step.Role:G}): {problem} — дозаверить нельзя");
    }
    await using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
    try
    {
      // The WHERE clause repeats the status, level and latest-file checks, so a change made after
      // the checks above leaves zero rows and returns false. On success the job goes to Enhancing
      // at the Strong level, with its retries and error cleared and its lock counter bumped.
      return await db.ExecuteAsync(
        @"UPDATE j
                  SET Status = @enhancing, SignLevel = @strong, Attempts = 0, NextAttemptAt = NULL, Error = NULL,
                      OptimisticLockField = ISNULL(j.OptimisticLockField, 0) + 1
                  FROM sign_jobs j
                  WHERE j.Id = @id AND j.Status = @signed AND j.SignLevel = @simple
                    AND j.ResultFileId = (SELECT TOP 1 f.Id FROM files f
                                          WHERE f.[Type] = @caseType
                                            AND EXISTS (SELECT NULL FROM files_sources fs
                                                        WHERE fs.Source = 'doc_claims' AND fs.SourceId = j.DocClaimId
                                                          AND fs.FileId = f.Id)
                                          ORDER BY f.Id DESC)",
        new { id, signed = SignJobStatus.Signed, simple = SignLevel.Simple, caseType = fileType, enhancing = SignJobStatus.Enhancing, strong = SignLevel.Strong }) == 1;
    }
    catch (SqlException ex) when (ex.Number is 2601 or 2627)
    { // у заявки есть другое активное задание — уникальный индекс одного активного «подписания» на документ
      // 2601 and 2627 are SQL Server's duplicate-key errors for a unique index and a unique
      // constraint. Only these become this message; other SQL errors propagate.
      throw new ValidationException("У заявки уже есть активное задание подписи — дозаверить можно после него");
    }
  }

  /// <summary>
  /// Отменить задание в очереди, в подписи или в дозаверении;
  /// отменённое дозаверение возвращает задание в «Подписано».
  /// </summary>
  public async Task<bool> CancelAsync(int id)
  {
    if (!HasWrite()) throw new UnauthorizedAccessException("Нарушение прав доступа к 'Очередь подписи' (ограничения по ролям)");
    var job = await GetAsync(id) ?? throw new Exception($"Задание #{id} не найдено");
    await PolicyHasAccessAsync(job);
    var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
    try
    {
      // отменённое дозаверение возвращает задание в «Подписано»: фаза только расширяет подпись
      return await db.ExecuteAsync(
        @"UPDATE sign_jobs
              SET Status = CASE WHEN Status = @enhancing AND ResultFileId IS NOT NULL THEN @signed ELSE @cancelled END,
                  SignLevel = CASE WHEN Status = @enhancing AND ResultFileId IS NOT NULL THEN @simple ELSE SignLevel END,
                  Attempts = 0, NextAttemptAt = NULL, FinishedAt = GETDATE(),
                  Error = CASE WHEN Status = @enhancing AND ResultFileId IS NOT NULL
                               THEN N'Дозаверение отменено: ' ELSE N'Отменено: ' END + SUSER_SNAME(),
                  OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1
              WHERE Id = @id AND Status IN (@queued, @signing, @enhancing)",
        new { id, queued = SignJobStatus.Queued, signing = SignJobStatus.Signing, enhancing = SignJobStatus.Enhancing, signed = SignJobStatus.Signed, simple = SignLevel.Simple, cancelled = SignJobStatus.Cancelled }) == 1;
    }
    finally
    {
      await db.DisposeAsync();
    }
  }

  /// <summary>
  /// Jobs change only through the guarded updates above.
  /// </summary>
  public override Task<bool> UpdateAsync(SignJobModel payload, IDbTransaction? transaction = null)
  {
    throw new ValidationException("Задание очереди подписи не правится вручную");
  }

  public override Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null)
  {
    throw new ValidationException("Задание очереди подписи не удаляется");
  }

  public override Task<SignJobModel?> GetCopyAsync(int id, IDbTransaction? transaction = null)
  {
    throw new ValidationException("Задание ставится кнопкой «Подписать» в документах заявителя");
  }
}
