/*
 * User role rights CRUD contract plus a parameterless asynchronous PreFillAsync.
 */
using JalriTo;

namespace Velsabex.Services.Interfaces;

public interface IUserRoleRightsService : IBaseCrudService<UserRoleRightModel>
{
    Task PreFillAsync();
}
