/*
 * Keeps the inherited CRUD operations except update, which always throws NotSupportedException.
 */
using System.Data;
using JalriTo;

namespace Velsabex.Services;

public class GlHeadersCrudService : BaseCrudService<GlHeaderModel>
{
    public override Task<bool> UpdateAsync(GlHeaderModel? payload, IDbTransaction? transaction = null)
    {
        throw new NotSupportedException();
    }
}
