/*
 * Single asynchronous ExecuteAsync that yields parameter results or null; useDocClaim defaults to
 * true.
 */
using JalriTo.Parameters;

namespace Velsabex.Services.Interfaces;

public interface IParametersValuesService
{
    Task<ParametersResultModel?> ExecuteAsync(bool useDocClaim = true);
}
