/*
 * Staff plan form that binds ClaimTypes to a checked combo of claim types through its EditValue,
 * replacing any control the caller mapped for that field before the base layout runs. Each
 * constructor creates its own StaffPlanService.
 */
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Refs;

public class StaffPlanRecordForm : BaseRecordForm<StaffPlanModel>
{
    readonly ClaimTypesCheckedComboBoxEdit _claimTypes = new ClaimTypesCheckedComboBoxEdit();

    public StaffPlanRecordForm(BaseRecordFormOptions parameters = null) : base(new StaffPlanService(), parameters)
    {
    }

    public StaffPlanRecordForm(int id, BaseRecordFormOptions parameters = null) : base(new StaffPlanService(), id, parameters)
    {
    }

    public StaffPlanRecordForm(StaffPlanModel record, BaseRecordFormOptions parameters = null) : base(new StaffPlanService(), record, parameters)
    {
    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // Remove comes before Add so that a caller-supplied ClaimTypes control is replaced instead
        // of making Add throw.
        Options.CustomControls.Remove(nameof(StaffPlanModel.ClaimTypes));
        Options.CustomControls.Add(nameof(StaffPlanModel.ClaimTypes), new BaseRecordFormControl { PropertyName = nameof(_claimTypes.EditValue), Control = _claimTypes });

        base.SetDataLayout();
    }
}
