/*
 * Pure helpers for the signing station that work on already loaded models and never open a
 * database. Pending certificate rows become one grouped expiry warning per job and certificate.
 * Other helpers pick the files a step must sign, build subject text and result file names, and
 * choose a random retry pause. BuildArchive turns job files, steps, signatures and certificates
 * into archive items and signature records and hands them to SignedCaseArchive.Build. BuildArchive
 * needs data to hold every file Id and each signature to point to a listed step and job file;
 * otherwise a dictionary lookup throws.
 */
using JalriTo;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Sign;
using Velsabex.Forms.Documents;
using Velsabex.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsabex.Services;

/// <summary>Правила станции подписания, которые можно проверить без базы и сертификатов.</summary>
public static class SignStation
{
    #region серверная часть

    /// <summary>Сертификат подписанта по незаконченному шагу подписи.</summary>
    public sealed class PendingCertificate
    {
        public int JobId { get; set; }
        public int DocClaimId { get; set; }
        public string DocClaimName { get; set; }
        public SignDocumentType? DocumentType { get; set; }
        public int Seq { get; set; }
        public StaffPlanType Role { get; set; }
        public string OwnerName { get; set; }
        public string SerialNumber { get; set; }
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// Optional key expiry; when it is earlier than ValidTo, the warning names the private key
        /// and its date instead of the certificate.
        /// </summary>
        public DateTime? KeyValidTo { get; set; }
    }

    /// <summary>Предупреждения об истекающих сертификатах и закрытых ключах, по которым подпись не закончена.</summary>
    /// <param name="now">Момент, от которого считается срок.</param>
    /// <param name="warnDays">Сколько дней до конца срока считается «скоро».</param>
    public static List<(int DocClaimId, string Text)> ExpiryWarnings(IEnumerable<PendingCertificate> rows, DateTime now, int warnDays)
    {
        // Keeps rows whose SignCertificates.Term result is Истекает, then groups them by job and
        // serial so a certificate used on several steps yields one warning; OrderBy is stable, so
        // groups of one job keep first-seen order.
        return rows
            .Where(r => SignCertificates.Term(r.ValidTo, r.KeyValidTo, now, warnDays) == CertificateTerm.Истекает)
            .GroupBy(r => (r.JobId, r.SerialNumber))
            .OrderBy(g => g.Key.JobId)
            .Select(g =>
            {
                // The first row of the group supplies claim, document, owner and dates; the
                // remaining rows only contribute step numbers.
                var a = g.First();
                // True only when a key date exists and is strictly earlier: ValidTo 31.12 with
                // KeyValidTo 15.12 reports the key until 15.12, while equal dates report the
                // certificate.
                var key = a.KeyValidTo is { } k && k < a.ValidTo;
                var until = key ? a.KeyValidTo!.Value : a.ValidTo;
                // Steps are sorted by Seq and formatted "Seq (Role)"; Distinct drops repeats, so
                // rows with Seq 2, 1, 2 of one role give "1 (role), 2 (role)".
                var steps = string.Join(", ", g.OrderBy(r => r.Seq).Select(r => $"{r.Seq} ({r.Role:G})").Distinct());
                // A null DocumentType selects the case wording, the same choice that Subject
                // makes.
                var subject = a.DocumentType is { } dt
                    ? $"Документ «{dt.GetDisplayName()}» заявки «{a.DocClaimName}»"
                    : $"Дело «{a.DocClaimName}»";
                return (a.DocClaimId, Text: $"{subject} (задание #{a.JobId}): {(key ? "закрытый ключ" : "сертификат")} " +
                    $"{a.OwnerName} ({a.SerialNumber}) действует по {until:dd.MM.yyyy}, а подпись по нему не закончена — " +
                    $"шаг {steps}");
            })
            .ToList();
    }
    #endregion

    #region файлы шага и очередь

    /// <summary>Файлы дела, по которым должна сойтись подпись этого шага.</summary>
    public static List<SignJobFileModel> StepFiles(SignJobStepModel step, IEnumerable<SignJobFileModel> files)
    {
        // Photo steps take every photo file regardless of FileType.
        if (step.DocumentType == SignDocumentType.Фото)
            return files.Where(f => f.Kind == SignJobFileKind.Фото).ToList();

        // Other steps take only document files whose FileType maps through
        // SignJobPlanner.SignTypeOf to the step's type; the list is empty when nothing matches.
        return files.Where(f => f.Kind == SignJobFileKind.Документ && SignJobPlanner.SignTypeOf(f.FileType) == step.DocumentType).ToList();
    }

    /// <summary>Тема задания: для документа заявки или для дела, с окончанием нужного рода.</summary>
    public static string Subject(SignJobModel job, string neuter, string masculine)
    {
        // The caller passes both endings because "Документ" is masculine and "Дело" is neuter.
        return job.DocumentType is { } dt
            ? $"Документ «{dt.GetDisplayName()}» заявки «{job.DocClaimName}» {masculine}"
            : $"Дело «{job.DocClaimName}» {neuter}";
    }

    /// <summary>Имена файла документа и его отсоединённой подписи.</summary>
    public static (string document, string sign) DocumentResultNames(string title)
    {
        // A blank title falls back to "Документ"; " Акт " becomes "Акт.pdf" with signature
        // "Акт.pdf.sig".
        var document = (string.IsNullOrWhiteSpace(title) ? "Документ" : title.Trim()) + ".pdf";
        return (document, document + ".sig");
    }

    /// <summary>Случайная пауза перед следующей попыткой в заданном окне, в секундах.</summary>
    public static TimeSpan Pause(int fromSec, int toSec, Random random)
    {
        // Bounds may come in either order and negatives clamp to zero: (10, 5) gives 5..10, and
        // (-3, -1) gives 0.
        var low = Math.Max(0, Math.Min(fromSec, toSec));
        var high = Math.Max(low, Math.Max(fromSec, toSec));
        // Random.Next excludes its upper bound, so the +1 makes the larger bound reachable.
        return TimeSpan.FromSeconds(random.Next(low, high + 1));
    }
    #endregion

    #region рабочая папка и итог

    /// <summary>
    /// Итоговый архив дела: файлы задания, разложенные по папкам, и подписи к ним в порядке шагов.
    /// </summary>
    public static byte[] BuildArchive(SignJobModel job, DocClaimModel claim, string no,
        IReadOnlyList<SignJobFileModel> files, IReadOnlyDictionary<int, FileModel> data,
        IReadOnlyList<SignJobStepModel> steps, IReadOnlyList<SignJobSignatureModel> signatures,
        IReadOnlyDictionary<int, SignCertificateModel> certificates)
    {
        // Fallback time for entries without a better date is the earliest signature, or the
        // current local time when there are none.
        var signedAt = signatures.Count > 0 ? signatures.Min(s => s.SignedAt) : DateTime.Now;

        // One set of already used names per folder, passed with each candidate name to
        // SignedCaseArchive.UniqueName.
        var uniq = new Dictionary<string, HashSet<string>>();
        var items = new List<SignedCaseArchive.Item>();
        // Maps job file Id to its index in items so signatures can refer to archive entries.
        var itemByFile = new Dictionary<int, int>();
        foreach (var file in files)
        {
            var fd = data[file.Id];
            string folder;
            string name;
            DateTime time;
            if (file.Kind == SignJobFileKind.Фото)
            {
                folder = "Фото";
                // Photos use the title if present, else the stored filename; their time is EXIF
                // capture time, then file creation time, then signedAt.
                name = file.Title ?? fd.Filename;
                time = SignedCaseArchive.ExifTaken(fd.Data) ?? fd.Created ?? signedAt;
            }
            else
            {
                // Documents go to "Дело" when their FileType is in DocClaimListForm.CaseFileTypes,
                // otherwise to "Вне дела".
                folder = DocClaimListForm.CaseFileTypes.Contains(file.FileType) ? "Дело" : "Вне дела";
                name = file.Title + ".pdf";
                // Document time is the earliest signature on that file, or signedAt if it has
                // none.
                time = signatures.Where(s => s.JobFileId == file.Id).Select(s => (DateTime?)s.SignedAt).Min() ?? signedAt;
            }

            if (!uniq.TryGetValue(folder, out var set)) uniq[folder] = set = [];
            // Recorded before Add, so the index equals the new item's position.
            itemByFile[file.Id] = items.Count;
            items.Add(new SignedCaseArchive.Item(folder, SignedCaseArchive.UniqueName(name, set), fd.Data, time,
                file.Kind.ToString("G"), file.FileType.ToString("G"), file.PagesCount));
        }

        // ToDictionary throws if two steps share an Id.
        var stepById = steps.ToDictionary(s => s.Id);
        // Signatures are ordered by step Seq, then by the order of their file in the archive.
        var sigs = signatures
            .OrderBy(s => stepById[s.StepId].Seq).ThenBy(s => itemByFile[s.JobFileId])
            .Select(s =>
            {
                var step = stepById[s.StepId];
                // A missing certificate leaves cert null, so owner name and serial go out as null
                // instead of failing.
                certificates.TryGetValue(step.CertificateId, out var cert);
                return new SignedCaseArchive.Signature(itemByFile[s.JobFileId],
                    step.Seq, step.Role.ToString("G"), cert?.OwnerName, s.Thumbprint, cert?.SerialNumber, s.SignedAt, s.Signature,
                    s.TimestampAt is null ? "CAdES-BES" : "CAdES-X Long Type 1", s.TimestampAt);
            })
            .ToList();

        // The header carries the current local time, not signedAt.
        return SignedCaseArchive.Build(no,
            new SignedCaseArchive.Header(claim.Id, job.DocClaimName, job.LaboratoryName, job.Id,
                job.SignLevel.GetDisplayName(), DateTime.Now),
            items, sigs);
    }
    #endregion
}
