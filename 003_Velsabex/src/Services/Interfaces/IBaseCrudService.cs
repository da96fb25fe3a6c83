/*
 * Generic asynchronous CRUD contract for BaseModel records; each method accepts an optional
 * IDbTransaction so several calls can run inside one transaction. GetListAsync takes filter
 * conditions with their parameter object, an ordering, optional paging, and useView, which
 * defaults to true.
 */
using System.Data;
using JalriTo;

namespace Velsabex.Services.Interfaces
{
    public interface IBaseCrudService<T> where T : BaseModel
    {
        /// <param name="page">Номер страницы для пагинации (опционально).</param>
        /// <param name="rows">Количество строк на странице (опционально).</param>
        Task<List<T>> GetListAsync(
            string? conditions = null,
            object? parameters = null,
            IDbTransaction? transaction = null,
            string? orderBy = null,
            bool useView = true,
            int? page = null,
            int? rows = null);

        Task<T> GetAsync(int id, IDbTransaction? transaction = null);

        Task<int> InsertAsync(T payload, IDbTransaction? transaction = null);

        Task<bool> UpdateAsync(T payload, IDbTransaction? transaction = null);

        Task<bool> DeleteAsync(int id, IDbTransaction? transaction = null);
        Task<T> GetCopyAsync(int id, IDbTransaction? transaction = null);
    }
}
