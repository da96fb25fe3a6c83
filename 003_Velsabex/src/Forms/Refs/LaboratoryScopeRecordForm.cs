/*
 * Record form for a laboratory scope entry that replaces the default IndicatorId editor with a
 * tree look-up of test indicators. SetDataLayout makes sure the options and the custom-control map
 * exist, copies the form's editability to the tree editor, and then lets the base layout build the
 * fields.
 */
using Velsabex.Controls;
using Velsabex.LookUps;
using Velsabex.Services.Interfaces;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Refs;

public class LaboratoryScopeRecordForm : BaseRecordForm<LaboratoryScopeModel>
{
    /// <summary>
    /// One editor instance per form, created at construction. SetDataLayout binds it through its
    /// EditValue property.
    /// </summary>
    readonly TestIndicatorsTreeLookUpEdit _indicator = new TestIndicatorsTreeLookUpEdit();

    public LaboratoryScopeRecordForm(IBaseCrudService<LaboratoryScopeModel> crud, BaseRecordFormOptions parameters = null) : base(crud, parameters)
    {
    }

    public LaboratoryScopeRecordForm(IBaseCrudService<LaboratoryScopeModel> crud, int id, BaseRecordFormOptions parameters = null) : base(crud, id, parameters)
    {
    }

    public LaboratoryScopeRecordForm(IBaseCrudService<LaboratoryScopeModel> crud, LaboratoryScopeModel record, BaseRecordFormOptions parameters = null) : base(crud, record, parameters)
    {
    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // Editable is copied here, before the base layout runs, so the tree editor follows the
        // form's editable setting.
        _indicator.Options.Editable = Options.Editable;

        // Calling Remove before Add keeps Dictionary.Add from throwing when the caller's options
        // already map IndicatorId. The caller's entry is replaced, not merged.
        Options.CustomControls.Remove(nameof(LaboratoryScopeModel.IndicatorId));
        Options.CustomControls.Add(nameof(LaboratoryScopeModel.IndicatorId), new BaseRecordFormControl { PropertyName = nameof(_indicator.EditValue), Control = _indicator });

        base.SetDataLayout();
    }
}
