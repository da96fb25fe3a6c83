/*
 * Wraps the base CRUD reads and writes for parameter entities so that Value is handled in two
 * forms. After a read, each returned item's Value is replaced with the result of DeserializeValue.
 * Before an insert or update, when Value is set, a new T is created, filled from the payload
 * through CopyClass, and given Value as the JSON text of ConvertValue. That copy is what reaches
 * the base service, so the caller's payload object never receives the serialized string.
 */
using System.Data;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Parameters;
using Newtonsoft.Json;

namespace Velsabex.Services;

/// <summary>
/// Базовый сервис для параметризированных сущностей.
/// Десериализует/сериализует <see cref="BaseEntityParameterModel.Value"/> при чтении/записи.
/// </summary>
public class BaseEntityParameterService<T> : BaseCrudService<T>, IBaseEntityParameterService<T>
    where T : BaseEntityParameterModel
{
    public override async Task<T?> GetAsync(int id, IDbTransaction? transaction = null)
    {
        var item = await base.GetAsync(id, transaction);

        // A null result, meaning no row matched id, is returned as is without deserialization.
        if (item != null)
            item.Value = item.DeserializeValue();
        return item;
    }

    public override async Task<List<T>> GetListAsync(string? conditions = null, object? parameters = null, IDbTransaction? transaction = null, string? orderBy = null, bool useView = true,
        int? page = null,
        int? rows = null)
    {
        var list = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);

        foreach (var item in list)
            item.Value = item.DeserializeValue();
        return list;
    }

    public override Task<int> InsertAsync(T payload, IDbTransaction? transaction = null)
    {
        // When payload or its Value is null, the original object goes to the base insert
        // unchanged.
        var payloadCopy = payload;

        if (payload != null && payload.Value != null)
        {
            // T has no new() constraint, so a type without a public parameterless constructor
            // fails here at runtime.
            payloadCopy = Activator.CreateInstance<T>();
            payload.CopyClass(payloadCopy);
            payloadCopy.Value = JsonConvert.SerializeObject(payload.ConvertValue());
        }

        return base.InsertAsync(payloadCopy, transaction);
    }

    public override Task<bool> UpdateAsync(T payload, IDbTransaction? transaction = null)
    {
        // Same flow as InsertAsync: only a non-null Value triggers the copy and serialization.
        var payloadCopy = payload;

        if (payload != null && payload.Value != null)
        {
            payloadCopy = Activator.CreateInstance<T>();
            payload.CopyClass(payloadCopy);
            payloadCopy.Value = JsonConvert.SerializeObject(payload.ConvertValue());
        }

        return base.UpdateAsync(payloadCopy, transaction);
    }
}
