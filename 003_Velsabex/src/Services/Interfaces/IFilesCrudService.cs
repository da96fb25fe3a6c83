/*
 * File CRUD contract adding single and filtered-list reads that include file bodies, plus changing
 * a file's FileType by id.
 */
using System.Data;
using JalriTo;

namespace Velsabex.Services.Interfaces;

public interface IFilesCrudService : IBaseCrudService<FileModel>
{
    Task<FileModel> GetWithBodyAsync(int id, IDbTransaction? transaction = null);
    Task<List<FileModel>> GetListWithBodyAsync(
        string? conditions = null,
        object? parameters = null,
        IDbTransaction? transaction = null);
    Task<bool> ChangeFileTypeAsync(int id, FileType type);
}
