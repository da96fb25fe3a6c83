/*
 * Loads and holds one record of type T chosen by the constructor's id; SetRecordAsync must be
 * awaited before Record is read, and it throws when no row matches.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;

namespace Velsabex.Services;

public abstract class AParametersValuesService<T> where T : BaseModel
{
    public T Record;
    public readonly int Id;

    protected IBaseCrudService<T> PayloadService;

    protected AParametersValuesService(int id)
    {
        Id = id;
        PayloadService = UiExts.GetCrudService<T>();
    }

    public async Task SetRecordAsync()
    {
        Record = await PayloadService.GetAsync(Id);
        if (Record == null)
            throw new Exception($"{typeof(T).Name} #{Id} не найден");
    }
}
