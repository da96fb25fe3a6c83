/*
 * Blocks direct changes to main blanks. Insert and the checks before update and delete all throw,
 * while the inherited read operations stay available.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Blanks;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class GlBlankService : BaseCrudService<GlBlankModel>, IBaseCrudService<GlBlankModel>
{
    /// <summary>
    /// Always throws, so main blanks are not created through this service.
    /// </summary>
    public override Task<int> InsertAsync(GlBlankModel payload, IDbTransaction? transaction = null)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeUpdate(GlBlankModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeDelete(GlBlankModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }
}
