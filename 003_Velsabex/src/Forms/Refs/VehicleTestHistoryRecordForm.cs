/*
 * Edits a vehicle test history record through a CRUD service supplied by the caller, and replaces
 * the ParameterId editor with a parameters tree lookup. SetDataLayout copies the form's Editable
 * option onto the lookup and registers it under ParameterId, bound through its EditValue, before
 * the base layout runs.
 */
using JalriTo.Vehicle;
using Velsabex.Controls;
using Velsabex.LookUps;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Parameters;

namespace Velsabex.Forms.Refs;

public class VehicleTestHistoryRecordForm : BaseRecordForm<VehicleTestHistoryModel>
{
    private readonly ParametersTreeLookUpEdit _parameter =
        new ParametersTreeLookUpEdit(ParameterPickerOptions.Create(UiExts.GetCrudService<ParameterModel>()));
    public VehicleTestHistoryRecordForm(IBaseCrudService<VehicleTestHistoryModel> crud, BaseRecordFormOptions parameters = null) :
        base(crud, parameters)
    {
    }

    public VehicleTestHistoryRecordForm(IBaseCrudService<VehicleTestHistoryModel> crud, int id, BaseRecordFormOptions parameters = null) : 
        base(crud, id, parameters)
    {
    }

    public VehicleTestHistoryRecordForm(IBaseCrudService<VehicleTestHistoryModel> crud, VehicleTestHistoryModel record, BaseRecordFormOptions parameters = null) : 
        base(crud, record, parameters)
    {
    }

    
    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();
        Options.CustomControls ??= [];

        // The lookup is built in a field initializer, before Options is set, so the flag is copied
        // here. Later changes to Options.Editable are not copied.
        _parameter.Options.Editable = Options.Editable;
        
        // The entry is removed first, so any ParameterId control given in the options is replaced
        // by this lookup.
        Options.CustomControls.Remove(nameof(VehicleTestHistoryModel.ParameterId));
        Options.CustomControls.Add(nameof(VehicleTestHistoryModel.ParameterId), new BaseRecordFormControl
        {
            PropertyName = nameof(_parameter.EditValue),
            Control      = _parameter,
        });
        
        base.SetDataLayout();
    }
}
