/*
 * Adds posting and unposting to the generic CRUD service for document models: a document counts as
 * posted while its HeaderId points to a GlHeader row. CommitAsync and RollbackAsync each run one
 * transaction spanning the document read, the subclass hooks and the header change, and queue an
 * audit entry only after committing. Posted documents cannot be updated or deleted, and copies
 * start unposted.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Velsabex.Services.Interfaces;
using JalriTo;
using JalriTo.Interfaces;
using Dapper;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Velsabex.Services;

public class BaseDocCrudService<T> : BaseCrudService<T>, IBaseDocCrudService<T> where T : BaseDocModel
{
    /// <summary>
    /// Empty here; RollbackAsync looks up a violated foreign key's constraint name in it to replace
    /// the database error with a readable message.
    /// </summary>
    protected readonly Dictionary<string, string> ConstraintMessages = new();

    /// <summary>
    /// Returns the header id of the posted document; on an already posted document no new header is
    /// created, but CheckBeforeCommit and AfterCommit still run.
    /// </summary>
    public async Task<int> CommitAsync(int id)
    {
        #region Контроль прав пользователя

        if (!HasDoc())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        await db.OpenAsync();
        // The connection is opened before the transaction begins, and passing this transaction to
        // GetAsync and the header service makes them reuse its connection.
        await using var transaction = await db.BeginTransactionAsync();
        try
        {
            var doc = await GetAsync(id, transaction) ?? throw new ArgumentException($"Документ #{id} не найден");
            await CheckBeforeCommit(doc, transaction);

            if (!doc.HeaderId.HasValue)
            {
                // привязать проводку
                doc.HeaderId = await new GlHeadersCrudService().InsertAsync(new GlHeaderModel
                {
                    SourceName = TableName,
                    SourceId = id
                }, transaction);
                // The header id is written with a plain UPDATE, which skips UpdateAsync's role
                // check, version bump and audit entry.
                await db.ExecuteAsync($"UPDATE {TableName} SET {nameof(BaseDocModel.HeaderId)} = @HeaderId WHERE Id = @id", new
                {
                    id,
                    doc.HeaderId
                }, transaction);
            }

            await AfterCommit(doc, transaction);

            // The audit entry is queued only after the commit, so a failed posting leaves no
            // Commit entry.
            await transaction.CommitAsync();

            _ = Task.Run(async () =>
            {
                try
                {
                    var log = new LogModel
                    {
                        Operation = LogOperationType.Commit,
                        Source = TableName,
                        SourceId = id,
                        Data = null,
                    };
                    await new LogsCrudService().InsertAsync(log);
                }
                catch (Exception e)
                {
                    Program.Log.Error(e);
                }
            });

            return doc.HeaderId.Value;
        }
        catch (Exception e)
        {
            // Any failure, including one from the hooks, undoes the header insert and link before
            // the exception is rethrown.
            await transaction.RollbackAsync();
            Program.Log.Error(e);
            throw;
        }
    }

    /// <summary>
    /// When the document is not posted, no header is touched, yet AfterRollback still runs and the
    /// result is true.
    /// </summary>
    public async Task<bool> RollbackAsync(int id)
    {
        #region Контроль прав пользователя

        if (!HasDoc())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        await db.OpenAsync();
        await using var transaction = await db.BeginTransactionAsync();
        try
        {
            var doc = await GetAsync(id, transaction) ?? throw new ArgumentException($"Документ #{id} не найден");

            if (doc.HeaderId.HasValue)
            {
                await BeforeRollback(doc, transaction);

                // открепить проводку
                await db.ExecuteAsync($"UPDATE {TableName} SET {nameof(BaseDocModel.HeaderId)} = null WHERE Id = @id", new { id }, transaction);
                // The link is cleared before the header is deleted, and the delete goes through
                // the header service, so its delete-right and policy checks apply within this
                // transaction.
                await new GlHeadersCrudService().DeleteAsync(doc.HeaderId.Value, transaction);
            }

            await AfterRollback(doc, transaction);

            await transaction.CommitAsync();

            // лог
            _ = Task.Run(async () =>
            {
                try
                {
                    var log = new LogModel
                    {
                        Operation = LogOperationType.Rollback,
                        Source = TableName,
                        SourceId = id,
                        Data = null,
                    };
                    await new LogsCrudService().InsertAsync(log);
                }
                catch (Exception e)
                {
                    Program.Log.Error(e);
                }
            });

            return true;
        }
        catch (SqlException ex)
        {
            await transaction.RollbackAsync();
            Program.Log.Error(ex);

            // After the transaction is undone, a foreign key error whose constraint has an entry
            // in ConstraintMessages becomes a plain Exception with that message; any other error
            // is rethrown unchanged.
            var constraint = TryGetConstraintName(ex);
            if (constraint != null && ConstraintMessages.TryGetValue(constraint, out var message))
            {
                throw new Exception(message);
            }

            throw;
        }
        catch (Exception e)
        {
            await transaction.RollbackAsync();
            Program.Log.Error(e);
            throw;
        }
    }

    /// <summary>
    /// A copy starts unposted, whatever the state of the source document.
    /// </summary>
    protected override void ClearAfterCopy(T payload)
    {
        base.ClearAfterCopy(payload);
        payload.HeaderId = null;
    }

    protected override void CheckBeforeDelete(T payload)
    {
        base.CheckBeforeDelete(payload);
        // payload is the stored row read by DeleteAsync, so a posted document must be unposted
        // before it can be deleted.
        if (payload.HeaderId.HasValue)
            throw new ArgumentException($"Документ проведен. Откатите документ перед удалением!");
    }

    protected override void CheckBeforeUpdate(T payload)
    {
        base.CheckBeforeUpdate(payload);
        // UpdateAsync likewise passes the stored row, so the check uses the HeaderId in the
        // database, not the edited one.
        if (payload.HeaderId.HasValue)
            throw new ArgumentException($"Документ проведен. Откатите документ перед изменением!");
    }

    // Вызывается перед проведением документа
    protected virtual Task CheckBeforeCommit(T payload, IDbTransaction transaction)
    {
        return Task.CompletedTask;
    }

    // Вызывается после проведения документа
    protected virtual Task AfterCommit(T payload, IDbTransaction transaction)
    {
        return Task.CompletedTask;
    }

    // Вызывается после отмены проведения документа
    protected virtual Task AfterRollback(T payload, IDbTransaction transaction)
    {
        return Task.CompletedTask;
    }

    // Вызывается перед отменой проведения документа
    protected virtual Task BeforeRollback(T payload, IDbTransaction transaction)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the constraint name from the first foreign key error whose message matches one of
    /// the two patterns, or null.
    /// </summary>
    private static string TryGetConstraintName(SqlException ex)
    {
        foreach (SqlError err in ex.Errors)
        {
            // 547 — Foreign Key constraint violation
            if (err.Number == 547)
            {
                var msg = err.Message;

                // Example: a message containing REFERENCE "FK_A" yields FK_A.
                var matchRus = Regex.Match(msg, "REFERENCE\\s+\"(?<name>[^\"]+)\"");
                if (matchRus.Success)
                    return matchRus.Groups["name"].Value;

                // Otherwise, constraint 'FK_A' in any letter case yields FK_A, with a leading
                // space inside the quotes skipped.
                var m = Regex.Match(msg, "constraint '\\s*(?<name>[^']+)'", RegexOptions.IgnoreCase);
                if (m.Success)
                    return m.Groups["name"].Value;
            }
        }

        return null;
    }
}
