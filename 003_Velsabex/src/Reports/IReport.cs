/*
 * Contract for a report that runs asynchronously on a payload and parameters, returning result
 * models.
 */
using JalriTo.Parameters;

namespace Velsabex.Reports;

public interface IReport<T>
{
    Task<List<ReportResultModel>> ExecuteAsync(T payload, ParametersResultModel parameters);
}
