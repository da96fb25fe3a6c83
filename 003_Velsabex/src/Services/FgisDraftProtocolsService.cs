/*
 * Exposes draft protocols through the base CRUD service as read-only data, because insert, update
 * and delete all throw.
 */
using JalriTo.Fgis;
using System.Data;

namespace Velsabex.Services
{
    public class FgisDraftProtocolsService : BaseCrudService<FgisDraftProtocolModel>
    {
        /// <summary>
        /// Each write throws NotSupportedException, so only inherited read members work.
        /// </summary>
        public override Task<int> InsertAsync(FgisDraftProtocolModel payload, IDbTransaction? transaction = null) => throw new NotSupportedException();
        public override Task<bool> UpdateAsync(FgisDraftProtocolModel payload, IDbTransaction? transaction = null) => throw new NotSupportedException();
        public override Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null) => throw new NotSupportedException();
    }
}
