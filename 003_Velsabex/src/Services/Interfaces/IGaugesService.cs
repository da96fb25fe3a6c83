/*
 * Declares the CRUD service contract for gauge records, with no added members.
 */
using JalriTo.Laboratory;

namespace Velsabex.Services.Interfaces;

public interface IGaugesService : IBaseCrudService<GaugeModel>
{
}
