/*
 * Tests for the signing queue: which enqueue requests are refused, that jobs can only be
 * cancelled, and how the signing station holds its lock, picks up jobs and warns of expiring keys.
 * QueuedJob writes a queued job and its single step straight through Seed, without EnqueueAsync,
 * so each test starts from a known active job. The "Program" collection runs these tests one at a
 * time against the same database and Program state. A test that leaves a job queued would be
 * picked up by later tests, so the station test cancels its job before it ends.
 */
using JalriTo;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Sign;
using Velsabex.Services;
using Velsabex.Utils;
using Xunit;

namespace Velsabex.Tests;

[Collection("Program")]
public class SigningJobsTests
{
    /// <summary>
    /// Builds a queued "sign" job with one step, for the claim's head role and the given
    /// certificate, and returns the job id. The claim must have a checklist, since
    /// CheckListId!.Value throws on null.
    /// </summary>
    private static int QueuedJob(DocClaimModel claim, int certificate)
    {
        var job = Seed.Id(new SignJobModel { DocClaimId = claim.Id, LaboratoryId = claim.LaboratoryId, ChecklistId = claim.CheckListId!.Value, Status = SignJobStatus.ВОчереди, Kind = SignJobKind.Подписать });
        Seed.Id(new SignJobStepModel { JobId = job, Seq = 1, DocumentType = SignDocumentType.Заявка, Role = StaffPlanType.Руководитель, CertificateId = certificate });
        return job;
    }

    [Fact]
    public void J32_Enqueue_AsksForACommittedClaimAndASigningSequence()
    {
        var lab = Seed.NewLaboratory();
        var queue = new SignQueueService();
        // Blocks on the task so the service's exception reaches Assert.ThrowsAny as itself rather
        // than wrapped. Any exception type is accepted and only its message is returned for
        // comparison.
        string Refused(int claimId, SignDocumentType? document = null) =>
            Assert.ThrowsAny<Exception>(() => queue.EnqueueAsync(claimId, SignJobKind.Подписать, null, document: document).GetAwaiter().GetResult()).Message;

        var draft = Docs.Claim(lab, Docs.Checklist(lab, DateTime.Today));
        // A draft claim from Docs.Claim is refused before any other check runs; a committed claim
        // is needed to get past this rule.
        Assert.Equal("Заявка не проведена — на подпись ставится проведённая", Refused(draft.Id));
        var claim = Docs.CommittedClaim(lab);
        // A committed claim still fails while the laboratory has no signing sequence. Asking for
        // the claim document on its own is refused, even with no sequence present.
        Assert.StartsWith("У лаборатории нет очерёдности подписания", Refused(claim.Id));
        Assert.StartsWith("«Заявка» отдельно от дела не подписывается", Refused(claim.Id, SignDocumentType.Заявка));

        // A one-step sequence, for the claim document and the head role, lets the checks go
        // further. A document type outside that sequence, such as the test protocol, is then
        // refused.
        Seed.Id(new SignSequenceModel { LaboratoryId = lab.Id, Seq = 1, DocumentType = SignDocumentType.Заявка, Role = StaffPlanType.Руководитель, Start = DateTime.Today });
        Assert.StartsWith("В очерёдности подписания лаборатории", Refused(claim.Id, SignDocumentType.ПротоколИспытаний));
        // With a queued job already present, a second enqueue is refused as a duplicate, and
        // HasActiveJobAsync reports the claim as having an active job.
        QueuedJob(claim, Seed.Certificate().Certificate.Id);
        Assert.StartsWith("У заявки уже есть задание в очереди подписи", Refused(claim.Id));
        Assert.True(SignQueueService.HasActiveJobAsync(claim.Id).GetAwaiter().GetResult());
    }

    [Fact]
    public void J39_SigningQueue_JobsAreCancelledButNotEdited()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.CommittedClaim(lab);
        var job = QueuedJob(claim, Seed.Certificate().Certificate.Id);
        var jobs = new SignJobsService();
        // Jobs can't be edited or deleted; both calls raise ValidationException, which leaves
        // cancellation as the only way to change a job.
        Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => jobs.UpdateAsync(Seed.Get<SignJobModel>(job)).GetAwaiter().GetResult());
        Assert.Throws<System.ComponentModel.DataAnnotations.ValidationException>(() => jobs.DeleteAsync(job).GetAwaiter().GetResult());
        Assert.True(jobs.CancelAsync(job).GetAwaiter().GetResult());
        var cancelled = Seed.Get<SignJobModel>(job);
        // Cancelling sets the cancelled status and writes an error text with the current login.
        // The current login here is the admin the tests run as.
        Assert.Equal((SignJobStatus.Отменено, "Отменено: admin"), (cancelled.Status, cancelled.Error));
        // A second cancel returns false, and the claim then counts as having no active job.
        Assert.False(jobs.CancelAsync(job).GetAwaiter().GetResult());
        Assert.False(SignQueueService.HasActiveJobAsync(claim.Id).GetAwaiter().GetResult());
    }

    [Fact]
    public void J40_SigningStation_HoldsItsLock_TakesTheNextJob_AndWarnsOfAnExpiringKey()
    {
        var lab = Seed.NewLaboratory();
        var claim = Docs.CommittedClaim(lab);
        var job = QueuedJob(claim, Seed.Certificate().Certificate.Id);
        // The test takes the station lock first; the `!` relies on no other holder existing when
        // the test starts.
        var held = SignStationService.StationLock.TryAcquireAsync().GetAwaiter().GetResult()!;
        try
        {
            // While the lock is held, a second acquire returns null instead of waiting or
            // throwing.
            Assert.Null(SignStationService.StationLock.TryAcquireAsync().GetAwaiter().GetResult());
            Assert.True(held.IsHeldAsync().GetAwaiter().GetResult());
            var station = new SignStationService();
            // NextJobAsync must return the job seeded above, so no other queued job may come
            // before it in the shared database.
            Assert.Equal(job, station.NextJobAsync().GetAwaiter().GetResult()!.Id);

            var options = new SignOptionsService().GetCurrentAsync().GetAwaiter().GetResult()!;
            // The warning window is set to the number of days from today up to the key's expiry
            // date shown in the log line, plus one. That puts the expiry just inside the window.
            options.SignCertificateWarnDays = (int)(new DateTime(2030, 1, 1) - DateTime.Today).TotalDays + 1;
            new SignOptionsService().UpdateAsync(options).GetAwaiter().GetResult();
            var log = new List<string>();
            station.WarnExpiringCertificatesAsync(log.Add).GetAwaiter().GetResult();
            Assert.Contains(log, l => l.StartsWith($"Дело «{claim.Name}» (задание #{job}): закрытый ключ Иванов Иван Иванович") && l.Contains("действует по 01.01.2030"));
            // The warning also raises an unread alert whose source is the claim.
            Assert.Contains(new AlertService().GetUnReadListAsync().GetAwaiter().GetResult(), a => a.Header == "Станция подписи" && a.SourceId == claim.Id);
        }
        finally
        {
            // The lock is released and the job cancelled even when an assertion fails, so later
            // tests find a free lock and an empty queue.
            held.DisposeAsync().GetAwaiter().GetResult();
            new SignJobsService().CancelAsync(job).GetAwaiter().GetResult();
        }
        // Once disposed, the lock can be taken again; it is released at once.
        var again = SignStationService.StationLock.TryAcquireAsync().GetAwaiter().GetResult();
        Assert.NotNull(again);
        again!.DisposeAsync().GetAwaiter().GetResult();
    }
}
