using System.ComponentModel.DataAnnotations;
using Velsabex.Services.Interfaces;
using JalriTo;

namespace Velsabex.Services;

public class SysOptionsCrudService : BaseCrudService<SysOptionModel>, ISysOptionsCrudService {
    // У таблицы ровно одна строка с константным Id = 1. Стандартный Delete по
    // `where Id = @Id` удалил бы эту единственную строку.
    public override Task<bool> DeleteAsync(int id, System.Data.IDbTransaction? transaction = null)
        => throw new NotSupportedException();

    /// <summary>
    /// Единственная строка настроек (Id = 1).
    /// </summary>
    public Task<SysOptionModel?> GetCurrentAsync() => GetAsync(1);

    /// <summary>
    /// Id is forced to 1 so an update always targets the single settings row, whatever the caller
    /// passed.
    /// </summary>
    public override Task<bool> UpdateAsync(SysOptionModel payload, System.Data.IDbTransaction? transaction = null) {
        Check(payload);
        payload.Id = 1;

        return base.UpdateAsync(payload, transaction);
    }

    /// <summary>
    /// Insert also pins Id to 1, so only the single settings row is ever created.
    /// </summary>
    public override Task<int> InsertAsync(SysOptionModel payload, System.Data.IDbTransaction? transaction = null) {
        Check(payload);
        payload.Id = 1;

        return base.InsertAsync(payload, transaction);
    }

    /// <summary>
    /// Equal "from" and "to" pause values pass; only "to" below "from" is rejected.
    /// </summary>
    private static void Check(SysOptionModel payload) {
        if (payload.FgisPauseToSec < payload.FgisPauseFromSec) {
            throw new ValidationException("Пауза между протоколами во ФГИС: «до» меньше, чем «от»");
        }
    }
}
