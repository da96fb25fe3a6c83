/*
 * Extends CRUD for BaseDocModel documents with commit and rollback by document id.
 */
using JalriTo;

namespace Velsabex.Services.Interfaces;

public interface IBaseDocCrudService<T> : IBaseCrudService<T> where T : BaseDocModel
{
    Task<int> CommitAsync(int id);
    Task<bool> RollbackAsync(int id);
}
