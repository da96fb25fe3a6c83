/*
 * Contract for a record-form section that fills, loads and saves its data against a master record
 * id, optionally in a transaction, switches editability and raises ListChanged.
 */
using System.Data;
using Velsabex.Controls;
using JalriTo;
using Dapper;

namespace Velsabex.Services.Interfaces;

public interface IRecordFormAddService
{
    string? LogicalName { get; set; }

    Task SaveAsync(int masterId, IDbTransaction? transaction = null);

    Task FillAsync(int? initialRecord = null, IDbTransaction? transaction = null);

    Task LoadAsync(int masterId, IDbTransaction? transaction = null);

    void SetFillParametersAction(Func<ParameterFillListControlFillPayload?> action);
    
    // Метод для установки режима редактируемости в контролах
    void SetEditable(bool editable);
    
    event EventHandler? ListChanged;
}
