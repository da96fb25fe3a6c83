using JalriTo;

namespace Velsabex.Services.Interfaces;

/// <summary>
/// System option records.
/// </summary>
public interface ISysOptionsCrudService : IBaseCrudService<SysOptionModel>
{
    /// <summary>
    /// Gets current system options.
    /// </summary>
    Task<SysOptionModel> GetCurrentAsync();
}
