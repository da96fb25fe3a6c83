/*
 * Declares the CRUD service contract for parameter records, with no added members.
 */
using JalriTo.Parameters;

namespace Velsabex.Services.Interfaces;

public interface IParametersService : IBaseCrudService<ParameterModel>
{
}
