/*
 * Generic data access for a model T through Dapper and Dommel, guarded by two layers: the current
 * user's role rights, checked first by HasRead, HasWrite, HasDelete or HasDoc, and an optional
 * row-level policy named by a PolicyAttribute, built by reflection and cached per type. Each
 * method either opens its own SqlConnection or reuses the connection of a passed transaction, and
 * disposes only the one it created. Reads use the view and writes use the table. Insert, update
 * and delete then queue an audit entry on a background task, and subclasses add rules through
 * CheckBeforeUpdate, CheckBeforeDelete and ClearAfterCopy.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Velsabex.Policies;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Interfaces;
using Dapper;
using Dommel;
using DevExpress.Xpo.DB.Exceptions;
using Newtonsoft.Json;
using Z.Dapper.Plus;

namespace Velsabex.Services;

public class BaseCrudService<T> : IBaseCrudService<T> where T : BaseModel
{
    /// <summary>
    /// Both names come from T through extension methods, once per service instance; reads go to the
    /// view, while writes and audit entries use the table.
    /// </summary>
    protected string TableName = typeof(T).GetTableName();
    protected string TableViewName = typeof(T).GetTableViewName();
    /// <summary>
    /// conditions and orderBy are inserted into the SQL text as given, after "where" and "order
    /// by", so values belong in parameters; the source is aliased x so that conditions can refer to
    /// its columns.
    /// </summary>
    public virtual async Task<List<T>> GetListAsync(string? conditions = null, object parameters = null,
        IDbTransaction transaction = null, string orderBy = null, bool useView = true, int? page = null,
        int? rows = null)
    {
        #region Контроль прав пользователя

        // The role check runs before any connection is created, so a denied caller causes no
        // database work.
        if (!HasRead())
        {
            // The message names the type by its DisplayAttribute name and falls back to the full
            // type name when that is missing or blank.
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        // Taking the transaction's connection keeps the query inside that transaction; the finally
        // block disposes the connection only when it was not taken from a transaction.
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // либо вызов по существующей транзакции
            if (transaction?.Connection != null)
                db = (SqlConnection)transaction.Connection;

            var whereClause = string.IsNullOrWhiteSpace(conditions) ? string.Empty : "where " + conditions;
            var orderByClause = string.IsNullOrWhiteSpace(orderBy) ? string.Empty : "order by " + orderBy;

            var paginationClause = string.Empty;
            // page and rows must be given together or not at all.
            if ((!page.HasValue && rows.HasValue) || (page.HasValue && !rows.HasValue))
                throw new Exception("Необходимо задать оба параметра page и rows");

            if (page.HasValue)
            {
                if (page < 1)
                    throw new Exception("page >= 1");
                // Example: page 3 with rows 20 gives offset 40, so rows 41 to 60 are fetched.
                var offset = (page - 1) * rows;

                // SQL Server accepts OFFSET/FETCH only after ORDER BY, so Id ascending is used
                // when the caller gave no order.
                if (string.IsNullOrWhiteSpace(orderByClause))
                    orderByClause = "order by Id asc";

                paginationClause = $"OFFSET {offset} ROWS FETCH NEXT {rows} ROWS ONLY";
            }

            var sql = $"select * from {(useView ? TableViewName : TableName)} x {whereClause} {orderByClause} {paginationClause}";
            var data = (await db.QueryAsync<T>(sql, parameters, transaction)).ToList();

            // The policy gets the list before it is returned; without a policy the list is
            // returned as read.
            await PolicyClearAsync(data, transaction);

            return data;
        }
        finally
        {
            if (transaction?.Connection == null)
                await db.DisposeAsync();
        }
    }

    /// <summary>
    /// Reads one row by Id from the view, or null when none matches, and the caller receives
    /// whatever the policy returns for it.
    /// </summary>
    public virtual async Task<T?> GetAsync(int id, IDbTransaction transaction = null)
    {
        #region Контроль прав пользователя

        if (!HasRead())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // либо вызов по существующей транзакции
            if (transaction?.Connection != null)
                db = (SqlConnection)transaction.Connection;

            var record = await db.QueryFirstOrDefaultAsync<T>("select * from " + TableViewName + " where Id = @id", new { id }, transaction);

            return await PolicyClearAsync(record, transaction);
        }
        finally
        {
            if (transaction?.Connection == null)
                await db.DisposeAsync();
        }
    }

    /// <summary>
    /// The policy must accept the new payload before anything is written; Dommel's insert returns
    /// the generated key, which is converted to int and returned.
    /// </summary>
    public virtual async Task<int> InsertAsync(T payload, IDbTransaction transaction = null)
    {
        #region Контроль прав пользователя

        if (!HasWrite())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // либо вызов по существующей транзакции
        if (transaction?.Connection != null)
            db = (SqlConnection)transaction.Connection;

        await PolicyHasAccessAsync(payload, transaction);

        var res = await db.InsertAsync(payload, transaction);
        var insId = Convert.ToInt32(res);

        // The audit entry is written in the background without the caller's transaction, and the
        // method does not wait for it; failures there are only logged.
        _ = Task.Run(async () =>
        {
            try
            {
                var log = new LogModel
                {
                    Operation = LogOperationType.Insert,
                    Source = TableName,
                    SourceId = insId,
                    Data = null,
                };
                await new LogsCrudService().InsertAsync(log);
            }
            catch (Exception e)
            {
                Program.Log.Error(e);
            }
        });

        if (transaction?.Connection == null)
            await db.DisposeAsync();

        return insId;
    }

    /// <summary>
    /// The policy is asked twice, first about the stored row and then about the changed payload, so
    /// both the current and the new state must pass it.
    /// </summary>
    public virtual async Task<bool> UpdateAsync(T payload, IDbTransaction transaction = null)
    {
        #region Контроль прав пользователя

        if (!HasWrite())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // либо вызов по существующей транзакции
        if (transaction?.Connection != null)
            db = (SqlConnection)transaction.Connection;

        // перечитать версию объекта перед обновлением
        var old = await db.GetAsync<T>(payload.Id, transaction);
        await PolicyHasAccessAsync(old, transaction);

        // A missing row, or a stored version that differs from the payload's, raises
        // LockingException before any write.
        if (old == null || old.OptimisticLockField != payload.OptimisticLockField)
            throw new LockingException();

        // CheckBeforeUpdate sees the stored row, not the payload, so subclass rules judge the
        // state in the database.
        CheckBeforeUpdate(old);

        var previousVersion = payload.OptimisticLockField;
        // The payload carries the next version into the update: 4 becomes 5, and a null version
        // becomes 1.
        payload.OptimisticLockField = previousVersion.GetValueOrDefault() + 1;

        bool result;
        try
        {
            await PolicyHasAccessAsync(payload, transaction);
            result = await db.UpdateAsync(payload, transaction);
        }
        catch
        {
            // On failure the payload gets its old version back, so it still matches the stored row
            // and can be retried.
            payload.OptimisticLockField = previousVersion;
            throw;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                // The audit entry keeps the row as it was before the update, serialized to JSON.
                var log = new LogModel
                {
                    Operation = LogOperationType.Update,
                    Source = TableName,
                    SourceId = payload.Id,
                    Data = JsonConvert.SerializeObject(old)
                };
                await new LogsCrudService().InsertAsync(log);
            }
            catch (Exception e)
            {
                Program.Log.Error(e);
            }
        });

        if (transaction?.Connection == null)
            await db.DisposeAsync();

        return result;
    }

    /// <summary>
    /// Deletion reads the row from the table first: a missing row raises LockingException, the
    /// policy must accept the row, and CheckBeforeDelete may refuse it; the result is true when at
    /// least one row was deleted.
    /// </summary>
    public virtual async Task<bool> DeleteAsync(int id, IDbTransaction transaction = null)
    {
        #region Контроль прав пользователя

        if (!HasDelete())
        {
            var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
            velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
            throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по ролям)");
        }

        #endregion

        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // либо вызов по существующей транзакции
        if (transaction?.Connection != null)
            db = (SqlConnection)transaction.Connection;

        var old = await db.GetAsync<T>(id, transaction);
        if (old == null)
            throw new LockingException();

        await PolicyHasAccessAsync(old, transaction);

        CheckBeforeDelete(old);

        var r = await db.ExecuteAsync("delete from " + TableName + " where Id = @id", new { id }, transaction);
        var result = r > 0;

        _ = Task.Run(async () =>
        {
            try
            {
                var log = new LogModel
                {
                    Operation = LogOperationType.Delete,
                    Source = TableName,
                    SourceId = id,
                    Data = JsonConvert.SerializeObject(old)
                };
                await new LogsCrudService().InsertAsync(log);
            }
            catch (Exception e)
            {
                Program.Log.Error(e);
            }
        });

        if (transaction?.Connection == null)
            await db.DisposeAsync();

        return result;
    }

    /// <summary>
    /// Builds an unsaved copy of a stored row: the read goes through GetAsync, so read rights and
    /// the policy apply, and key, version and creation fields are reset so that inserting the copy
    /// adds a new row.
    /// </summary>
    public virtual async Task<T> GetCopyAsync(int id, IDbTransaction transaction = null)
    {
        var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            // либо вызов по существующей транзакции
            if (transaction?.Connection != null)
                db = (SqlConnection)transaction.Connection;

            var exists = await GetAsync(id, transaction);
            await PolicyHasAccessAsync(exists, transaction);

            exists.OptimisticLockField = null;
            exists.Id = 0;
            exists.Created = null;
            exists.CreatedBy = null;

            // сбросить код 1С для новой записи
            var c1cFld = exists.GetType().GetProperties().FirstOrDefault(f =>
                f.Name.Equals("Code1C", StringComparison.InvariantCultureIgnoreCase));

            if (c1cFld != null)
                exists.SetValue(c1cFld.Name, null);

            // The subclass hook runs after the base fields are reset and before Comments and
            // CreatedIndex are cleared.
            ClearAfterCopy(exists);

            // сбросить комментарии пользователя
            if (typeof(ICommentsModel).IsAssignableFrom(typeof(T)))
                exists.SetValue("Comments", null);

            if (typeof(ICreatedIndexModel).IsAssignableFrom(typeof(T)))
                exists.SetValue("CreatedIndex", null);

            return exists;
        }
        finally
        {
            if (transaction?.Connection == null)
                await db.DisposeAsync();
        }
    }


    /// <summary>
    /// Hook called by UpdateAsync with the stored row after the version check; throwing refuses the
    /// update.
    /// </summary>
    protected virtual void CheckBeforeUpdate(T payload)
    {
    }

    /// <summary>
    /// Hook called by DeleteAsync with the stored row after the policy check; throwing refuses the
    /// deletion.
    /// </summary>
    protected virtual void CheckBeforeDelete(T payload)
    {
    }

    /// <summary>
    /// Hook called by GetCopyAsync to reset further fields on the copy.
    /// </summary>
    protected virtual void ClearAfterCopy(T payload)
    {
    }

    /// <summary>
    /// Returns null when T has no PolicyAttribute, which callers treat as no row-level restriction;
    /// otherwise the instance comes from PoliciesCache by T or is built once and stored there.
    /// </summary>
    protected virtual BasePolicy<T> GetPolicy()
    {
        var policyName = typeof(T).GetCustomAttribute<PolicyAttribute>()?.Name;
        if (string.IsNullOrWhiteSpace(policyName))
            return null;
        var instance = PoliciesCache.Get(typeof(T));
        if (instance == null)
        {
            // The policy type is sought in the first loaded assembly whose name starts with
            // Velsabex and is not the models assembly, by namespace and name prefix.
            var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(f =>
                f.FullName.StartsWith("Velsabex") && !f.FullName.Contains("JalriTo"));
            // The first type in Velsabex.Policies whose name starts with the attribute's name is
            // taken, so a name that prefixes several types picks whichever comes first.
            var tItem = asm?.GetTypes().FirstOrDefault(t => t.Namespace == "Velsabex.Policies" && t.Name.StartsWith(policyName));
            if (tItem == null)
                throw new Exception("Не найден тип политики " + policyName);

            // The found type is closed over T, so it must be a generic type definition with one
            // type parameter.
            instance = Activator.CreateInstance(tItem.MakeGenericType(typeof(T)));
            if (instance == null)
                throw new Exception("Не удалось инициализировать политику " + policyName);
            PoliciesCache.Set(typeof(T), instance);
        }

        var policy = instance as BasePolicy<T>;
        if (policy == null)
            throw new Exception("Политика " + policyName + " = null");
        return policy;
    }

    protected async Task PolicyClearAsync(List<T> data, IDbTransaction transaction)
    {
        var policy = GetPolicy();
        if (policy == null)
            return;
        
        await policy.ClearAsync(data, transaction);
    }

    /// <summary>
    /// The caller gets the policy's result, which may differ from the row passed in; without a
    /// policy the row is returned unchanged.
    /// </summary>
    protected async Task<T?> PolicyClearAsync(T? payload, IDbTransaction transaction)
    {
        var policy = GetPolicy();
        if (policy == null)
            return payload;
        
        return await policy.ClearAsync(payload, transaction);
    }

    /// <summary>
    /// The refusal message names laboratory restrictions instead of role restrictions, which shows
    /// which layer refused.
    /// </summary>
    protected async Task PolicyHasAccessAsync(T payload, IDbTransaction transaction = null)
    {
        var policy = GetPolicy();
        if (policy == null)
            return;

        var has = await policy.HasAccessAsync(payload, transaction);
        if (has) return;

        var velsabexAttr = typeof(T).GetCustomAttribute<DisplayAttribute>()?.Name;
        velsabexAttr = string.IsNullOrWhiteSpace(velsabexAttr) ? typeof(T).FullName : velsabexAttr;
        throw new UnauthorizedAccessException($"Нарушение прав доступа к '{velsabexAttr}' (ограничения по лабораториям)");
    }

    /// <summary>
    /// Получить права доступа к объекту по роли пользователя
    /// </summary>
    protected UserRoleRightModel? GetRoleRight()
    {
        // пользователь только с одной ролью и с ролью кадры
        if (Program.CurrentUser.Roles.Count == 1 && Program.CurrentUser.Roles.HasRight(UserType.HR))
            return new UserRoleRightModel
            {
                UserType = UserType.HR,
                ObjectType = typeof(T).FullName,
                ObjectTypeName = typeof(T).FullName,
                HasRead = true, HasWrite = false, HasDelete = false, HasDoc = false
            };

        // Otherwise the entry for T in the user's rights is returned; a type without an entry
        // yields null.
        if (Program.CurrentUser.Rights.ContainsKey(typeof(T)))
            return Program.CurrentUser.Rights[typeof(T)];

        return null;
    }

    /// <summary>
    /// Имеет право видеть
    /// </summary>
    protected bool HasRead()
    {
        // HasRead, HasWrite, HasDelete and HasDoc differ only in the flag they read, so an HR-only
        // user can read but not write, delete or run documents.
        var right = GetRoleRight();

        // разрешение не найдено - полный доступ
        if (right == null)
            return true;

        return right.HasRead;
    }

    /// <summary>
    /// Имеет право редактировать
    /// </summary>
    protected bool HasWrite()
    {
        var right = GetRoleRight();

        // разрешение не найдено - полный доступ
        if (right == null)
            return true;

        return right.HasWrite;
    }

    /// <summary>
    /// Имеет право удалять
    /// </summary>
    protected bool HasDelete()
    {
        var right = GetRoleRight();

        // разрешение не найдено - полный доступ
        if (right == null)
            return true;

        return right.HasDelete;
    }

    /// <summary>
    /// Имеет право выполнять документы
    /// </summary>
    protected bool HasDoc()
    {
        // HasDoc gates CommitAsync and RollbackAsync in the document service.
        var right = GetRoleRight();

        // разрешение не найдено - полный доступ
        if (right == null)
            return true;

        return right.HasDoc;
    }
}
