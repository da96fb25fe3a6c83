/*
 * Blocks direct changes to additional-blank disposal records. Insert and the update and delete
 * checks all throw a message saying that blank operations go through documents. Reading through
 * the inherited base methods is left unchanged.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Blanks;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class GlBlankAddDisposedService : BaseCrudService<GlBlankAddDisposedModel>, IBaseCrudService<GlBlankAddDisposedModel>
{
    /// <summary>
    /// Always throws, whatever the payload or transaction, so this service never creates a row.
    /// </summary>
    public override Task<int> InsertAsync(GlBlankAddDisposedModel payload, IDbTransaction? transaction = null)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeUpdate(GlBlankAddDisposedModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeDelete(GlBlankAddDisposedModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }
}
