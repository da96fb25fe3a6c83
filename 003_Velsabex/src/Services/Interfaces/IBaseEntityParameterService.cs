using JalriTo.Parameters;

namespace Velsabex.Services.Interfaces;

/// <summary>
/// CRUD of the parameter rows of an entity (their Value is stored as JSON).
/// </summary>
public interface IBaseEntityParameterService<T> : IBaseCrudService<T> where T : BaseEntityParameterModel
{
}
