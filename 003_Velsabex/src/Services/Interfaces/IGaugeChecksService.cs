/*
 * Declares the CRUD service contract for gauge check records, with no added members.
 */
using JalriTo.Laboratory;

namespace Velsabex.Services.Interfaces;

public interface IGaugeChecksService : IBaseCrudService<GaugesCheckModel>
{
}
