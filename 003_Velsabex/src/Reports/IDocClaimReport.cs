using JalriTo.Documents;

namespace Velsabex.Reports;

/// <summary>
/// A report built for one claim from its parameter results.
/// </summary>
public interface IDocClaimReport : IReport<DocClaimModel>
{
}
