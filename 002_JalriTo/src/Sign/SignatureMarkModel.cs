/*
 * Carries one signature mark: optional Png bytes, problem text, role, owner id and certificate.
 */
using JalriTo.Laboratory;

namespace JalriTo.Sign;

public class SignatureMarkModel
{
	public byte[]? Png { get; set; }

	public string? Problem { get; set; }

	public StaffPlanType? Role { get; set; }

	public int? OwnerId { get; set; }

	public SignCertificateModel? Certificate { get; set; }
}
