/*
 * Blocks direct changes to main-blank disposal records. Insert and the pre-update and pre-delete
 * checks all throw the same message about going through documents, while reads are inherited
 * unchanged.
 */
using Velsabex.Services.Interfaces;
using JalriTo.Blanks;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class GlBlankDisposedService : BaseCrudService<GlBlankDisposedModel>, IBaseCrudService<GlBlankDisposedModel>
{
    /// <summary>
    /// Always throws, whatever the payload, so this service never creates a disposal row.
    /// </summary>
    public override Task<int> InsertAsync(GlBlankDisposedModel payload, IDbTransaction? transaction = null)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeUpdate(GlBlankDisposedModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }

    protected override void CheckBeforeDelete(GlBlankDisposedModel payload)
    {
        throw new Exception("Операции с бланками производятся через документы");
    }
}
