/*
 * Guards the user-rights CRUD service so that rights records for administrators cannot be inserted
 * or updated through it. Such payloads throw before the base write runs.
 */
using Velsabex.Services.Interfaces;
using JalriTo;

namespace Velsabex.Services;

public class UserRightsService : BaseCrudService<UserRightModel> {

    public override Task<int> InsertAsync(UserRightModel payload, System.Data.IDbTransaction? transaction = null) {

        // A null payload is not checked here and goes on to the base insert unchanged.
        if (payload != null && payload.UserType == UserType.ADMINISTRATOR) {
            throw new Exception("Управлять правами администратора запрещено");
        }

        //записываем данные
        return base.InsertAsync(payload, transaction);
    }

    public override Task<bool> UpdateAsync(UserRightModel payload, System.Data.IDbTransaction? transaction = null) {

        if (payload != null && payload.UserType == UserType.ADMINISTRATOR) {
            throw new Exception("Управлять правами администратора запрещено");
        }

        //записываем данные
        return base.UpdateAsync(payload, transaction);
    }
}
