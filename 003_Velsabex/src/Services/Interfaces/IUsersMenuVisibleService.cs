/*
 * Menu visibility CRUD contract with an extra parameterless asynchronous PreFillAsync.
 */
using JalriTo;

namespace Velsabex.Services.Interfaces;

public interface IUsersMenuVisibleService : IBaseCrudService<UsersMenuVisibleModel>
{
    Task PreFillAsync();
}
