/*
 * Maintains application users, pairing record writes with database procedures that manage the
 * login itself. Creation calls dbo.user_add, and a non-blank password on update calls
 * dbo.user_change_password, each before the base write. Deletion and copying are refused, and
 * locking goes through LockUnlockAsync and dbo.user_disable. Insert, update and lock refuse users
 * of the Administrator type. Each of these methods reuses the connection of a passed transaction
 * and otherwise opens and later disposes its own.
 */
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using JalriTo;
using Velsabex.Utils;

namespace Velsabex.Services;

public class UsersCrudService : BaseCrudService<UserModel>
{
    public override async Task<int> InsertAsync(UserModel payload, System.Data.IDbTransaction? transaction = null)
    {
        // Checked first, so an Administrator user never reaches the procedure or the table.
        if (payload.Type == UserType.Administrator)
        {
            throw new ValidationException("Операции над пользователями с ролью Администратор запрещены");
        }

        // A password is required only on creation; on update an empty one means the password is
        // left as is.
        if (String.IsNullOrWhiteSpace(payload.Password))
        {
            throw new ValidationException("Пароль - обязательное поле");
        }

        // When a transaction with a connection is passed, that connection is used so the procedure
        // runs inside the caller's transaction together with the base insert.
        var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }
        try
        {
            // The procedure's return value is checked on insert, as on password change.
            var ret = await db.ExecuteProcedureWithRetValAsync<int>("dbo.user_add",
                new { login = payload.Login!, password = payload.Password! },
                transaction);
            // Any value other than 1 stops creation before the base insert, so no user record is
            // written for a login the procedure did not create.
            if (ret != 1)
            {
                throw new Exception("Не удалось создать пользователя - обратитесь к администратору");
            }

            return await base.InsertAsync(payload, transaction);
        }
        finally
        {
            // Only a connection opened here is disposed; the connection of a passed transaction
            // stays open for its owner.
            if (transaction?.Connection == null)
            {
                await db.DisposeAsync();
            }
        }
    }

    public override async Task<bool> UpdateAsync(UserModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload.Type == UserType.Administrator)
        {
            throw new ValidationException("Операции над пользователями с ролью Администратор запрещены");
        }

        var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }
        try
        {
            // The password procedure runs only for a non-blank password and before the record
            // update; if it returns anything other than 1, the exception skips the update.
            if (!String.IsNullOrWhiteSpace(payload.Password))
            {
                var ret = await db.ExecuteProcedureWithRetValAsync<int>("dbo.user_change_password",
                    new { id = payload!.Id, newPassword = payload.Password },
                    transaction);
                if (ret != 1)
                {
                    throw new Exception("Не удалось сменить пароль - обратитесь к администратору");
                }
            }
            return await base.UpdateAsync(payload, transaction);
        }
        finally
        {
            if (transaction?.Connection == null)
            {
                await db.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Удалить пользователя нельзя - только ставим статус "заблокирован"
    /// </summary>
    /// <param name="id"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public override Task<bool> DeleteAsync(int id, System.Data.IDbTransaction? transaction = null)
    {
        // Throws on every call; users are locked instead through LockUnlockAsync.
        throw new NotSupportedException("Используйте функцию блокировки пользователя");
    }

    /// <summary>
    /// Заблокировать / разблокировать пользователя
    /// </summary>
    /// <param name="id"></param>
    /// <param name="locked"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="ValidationException"></exception>
    public async Task<bool> LockUnlockAsync(int id, bool locked, System.Data.IDbTransaction? transaction = null)
    {
        var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
        if (transaction?.Connection != null)
        {
            db = (SqlConnection)transaction.Connection;
        }
        try
        {
            // The user is read within the same transaction; a missing id raises ArgumentException
            // and an Administrator user ValidationException, both before the procedure is called.
            var entity = await this.GetAsync(id, transaction);
            if (entity == null)
            {
                throw new ArgumentException($"Пользователь с # {id} отсутствует в БД");
            }

            if (entity.Type == UserType.Administrator)
            {
                throw new ValidationException("Операции над пользователями с ролью Администратор");
            }

            // locked is passed as 1 to lock and 0 to unlock; the result is true only when the
            // procedure returns 1, and any other value is reported as false rather than thrown.
            int ret = await db.ExecuteProcedureWithRetValAsync<int>("dbo.user_disable", new { userId = entity!.Id, value = locked ? 1 : 0}, transaction);
            return ret == 1;
        }
        finally
        {
            if (transaction?.Connection == null)
            {
                await db.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Копия пользователя не делается
    /// </summary>
    /// <param name="id"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public override Task<UserModel?> GetCopyAsync(int id, System.Data.IDbTransaction? transaction = null)
    {
        // Copying a user is refused on every call.
        throw new NotSupportedException();
    }

}
