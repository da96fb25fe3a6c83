/*
 * Blocks direct changes to additional blanks. Insert throws, and so do the checks run before
 * update and delete, so this service can still read additional blanks but not write them.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Blanks;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class GlBlankAddService : BaseCrudService<GlBlankAddModel>, IBaseCrudService<GlBlankAddModel>
{
    /// <summary>
    /// Always throws, so additional blanks are not created through this service.
    /// </summary>
    public override Task<int> InsertAsync(GlBlankAddModel payload, IDbTransaction? transaction = null)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeUpdate(GlBlankAddModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeDelete(GlBlankAddModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }
}
