/*
 * Adds readable claim type names to FGIS consumer type records. It turns their comma-separated
 * numeric codes into names taken from the ClaimType enum, after single reads and after list reads.
 */
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Fgis;
using JalriTo.Parameters;
using System.Data;

namespace Velsabex.Services;

public class FgisConsumerTypesService : BaseCrudService<FgisConsumerTypeModel>, IBaseCrudService<FgisConsumerTypeModel>
{
    private readonly List<CodeNameModel> _claimTypes;

    public FgisConsumerTypesService()
    {
        // Id and Code both hold the enum's integer value. Distinct drops repeated values, so each
        // value appears once.
        _claimTypes = Enum.GetValues(typeof(ClaimType))
            .Cast<ClaimType>().Distinct()
            .Select(e =>
            {
                return new CodeNameModel()
                {
                    Id = Convert.ToInt32(e),
                    Code = Convert.ToInt32(e).ToString(),
                    Name = e.GetDisplayName()
                };
            })
            .ToList();
    }

    /// <summary>Имена типов заявителя по списку их кодов через запятую.</summary>
    private string GetClaimTypeNames(string claimTypes)
    {
        if (string.IsNullOrWhiteSpace(claimTypes))
        {
            return string.Empty;
        }

        // Entries are trimmed and blanks are dropped, so "1, ,3" gives the codes 1 and 3. A code
        // that is not a number makes Convert.ToInt32 throw.
        var codes = claimTypes.Split(',',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Unknown codes are skipped, and repeated codes give one name. Names follow the order of
        // the enum list rather than the order of the input, and they are joined with a bare comma.
        var res = _claimTypes
            .Where(w => codes.Any(a => Convert.ToInt32(a) == w.Id))
            .Select(s => s.Name);

        return string.Join(',', res);
    }

    public override async Task<FgisConsumerTypeModel> GetAsync(int id, IDbTransaction transaction = null)
    {
        var res = await base.GetAsync(id, transaction);
        if (res != null)
        {
            res.ClaimTypesName = GetClaimTypeNames(res.ClaimTypes);
        }

        return res;
    }

    public override async Task<List<FgisConsumerTypeModel>> GetListAsync(string conditions = null, object parameters = null, IDbTransaction transaction = null, string orderBy = null, bool useView = true, int? page = null, int? rows = null)
    {
        var res = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);
        // A null list is returned as is, and null rows are skipped.
        foreach (var e in res?.Where(row => row != null) ?? [])
        {
            e.ClaimTypesName = GetClaimTypeNames(e.ClaimTypes);
        }

        return res;
    }
}
