/*
 * Stores per-user default values, assigning each inserted or updated row to the current user
 * whatever UserId the caller set.
 */
using JalriTo;
using Velsabex.Services.Interfaces;

namespace Velsabex.Services;

public class UsersDefaultValuesService : BaseCrudService<UsersDefaultValueModel>, IBaseCrudService<UsersDefaultValueModel>
{
    #region Переопределяем манипуляции записью

    /// <summary>
    /// The UserId overwrite needs Program.CurrentUser to be set, otherwise the null-forgiving
    /// access throws NullReferenceException; a null payload goes to the base unchanged.
    /// </summary>
    public override Task<int> InsertAsync(UsersDefaultValueModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null)
        {
            payload.UserId = Program.CurrentUser!.Id;
        }
        return base.InsertAsync(payload, transaction);
    }

    public override Task<bool> UpdateAsync(UsersDefaultValueModel payload, System.Data.IDbTransaction? transaction = null)
    {
        if (payload != null)
        {
            payload.UserId = Program.CurrentUser!.Id;
        }
        return base.UpdateAsync(payload, transaction);
    }

    #endregion
}
