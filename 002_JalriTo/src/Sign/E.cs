/*
 * Holds string constants whose values are their own names, for code that needs a property name as
 * text without pointing at a particular sign model. Unlike nameof on a model property, these
 * values do not follow a rename of that property, so a renamed property and its constant must be
 * changed together.
 */
namespace JalriTo.Sign;

/// <summary>
/// Property names the sign models raise in their change notifications.
/// </summary>
public static class E
{
    /// <summary>
    /// Inside E, nameof(Address) names this very constant, so the value is "Address". Entries are
    /// in ordinal order: CheckResult comes before CheckedAt because 'R' sorts before 'e'.
    /// </summary>
    public const string Address = nameof(Address);
    public const string Attempts = nameof(Attempts);
    public const string BrokerId = nameof(BrokerId);
    public const string CertificateId = nameof(CertificateId);
    public const string CheckResult = nameof(CheckResult);
    public const string CheckedAt = nameof(CheckedAt);
    public const string DocumentType = nameof(DocumentType);
    public const string Error = nameof(Error);
    public const string Expired = nameof(Expired);
    public const string IsActive = nameof(IsActive);
    public const string JobFileId = nameof(JobFileId);
    public const string JobId = nameof(JobId);
    public const string LaboratoryId = nameof(LaboratoryId);
    public const string LaboratoryName = nameof(LaboratoryName);
    public const string Name = nameof(Name);
    public const string NextAttemptAt = nameof(NextAttemptAt);
    public const string NotBefore = nameof(NotBefore);
    public const string PauseFromSec = nameof(PauseFromSec);
    public const string PauseToSec = nameof(PauseToSec);
    public const string Role = nameof(Role);
    public const string Seq = nameof(Seq);
    public const string SignCertificateReserveDays = nameof(SignCertificateReserveDays);
    public const string SignCertificateWarnDays = nameof(SignCertificateWarnDays);
    public const string SignLevel = nameof(SignLevel);
    public const string Signature = nameof(Signature);
    public const string SignedAt = nameof(SignedAt);
    public const string Sort = nameof(Sort);
    public const string StaffId = nameof(StaffId);
    public const string Start = nameof(Start);
    public const string Status = nameof(Status);
    public const string StepId = nameof(StepId);
    public const string Thumbprint = nameof(Thumbprint);
    public const string TimestampAt = nameof(TimestampAt);
}
