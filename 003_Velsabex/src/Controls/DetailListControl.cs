using System.Data;
using JalriTo;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

namespace Velsabex.Controls;

/// <summary>
/// List of child records on a master card, linked through a foreign key property. Rows are saved
/// by their own cards, so the master's save only hands the master id on; until the master has an
/// id the list stays read-only.
/// </summary>
public class DetailListControl<T> : BaseListControl<T>, IRecordFormAddService where T : BaseModel
{
    private readonly string _foreignKey;
    private bool _editable;
    private readonly bool _optionsEditable;

    public string? LogicalName { get; set; }

    /// <summary>
    /// Never raised: rows are saved by their own cards, so a change here leaves the master unchanged.
    /// </summary>
    public event EventHandler? ListChanged { add { } remove { } }

    public DetailListControl(string foreignKey, BaseListFormOptions<T>? options = null)
        : base(options ?? new BaseListFormOptions<T> { CrudService = UiExts.GetCrudService<T>() })
    {
        _foreignKey = foreignKey;
        Options.HiddenColumns.Add(foreignKey);
        _editable = _optionsEditable = Options.Editable;
        // Title may be set after construction, so the caption is taken on load.
        Load += (_, _) => Lbl.Text = Options.Title;
        SetMaster(null);
    }

    /// <summary>
    /// Points the list at a master record: new rows get its id, and a missing id disables editing.
    /// </summary>
    private void SetMaster(int? masterId)
    {
        SetConditions($"{_foreignKey} = @masterId", new { masterId = masterId ?? 0 });
        if (masterId is > 0) Options.RecordDefaultValues[_foreignKey] = masterId.Value;
        else Options.RecordDefaultValues.Remove(_foreignKey);
        ApplyEditable();
    }

    private void ApplyEditable()
    {
        var editable = _editable && Options.RecordDefaultValues.ContainsKey(_foreignKey);
        Options.Editable = editable;
        SetControlsEditable(editable);
    }

    public Task SaveAsync(int masterId, IDbTransaction? transaction = null)
    {
        SetMaster(masterId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new master has no rows yet; a copy does not copy them either.
    /// </summary>
    public Task FillAsync(int? initialRecord = null, IDbTransaction? transaction = null) => Task.CompletedTask;

    public async Task LoadAsync(int masterId, IDbTransaction? transaction = null)
    {
        SetMaster(masterId);
        await LoadDataAsync(null, transaction);
    }

    public void SetFillParametersAction(Func<ParameterFillListControlFillPayload?> action) { }

    public void SetEditable(bool editable)
    {
        _editable = _optionsEditable && editable;
        ApplyEditable();
    }
}
