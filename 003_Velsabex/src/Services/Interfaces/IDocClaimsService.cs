/*
 * Claim document service adding transactional status and date setters, per-claim warning texts,
 * and FGIS claim models for a list of ids.
 */
using JalriTo;
using JalriTo.Documents;

namespace Velsabex.Services.Interfaces;

public interface IDocClaimsService : IBaseDocCrudService<DocClaimModel>
{
    Task<bool> SetStatusAsync(int claimId, StatusModel status,System.Data.IDbTransaction? transaction = null);
    Task<bool> SetDatedAsync(int claimId, DateTime dated, System.Data.IDbTransaction? transaction = null);
    Task<List<string>> GetWarningsAsync(int claimId);
    Task<List<FgisDocClaimModel>> GetFgisDocClaimsAsync(List<int> claimsIds);

}
