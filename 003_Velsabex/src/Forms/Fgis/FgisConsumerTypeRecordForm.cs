/*
 * Edits a consumer type record through FgisConsumerTypesService and uses a claim-types checked
 * combo box as the editor for ClaimTypes. SetDataLayout registers that control in the options'
 * custom controls before the base layout runs, so the base layout picks it up.
 */
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.Services;
using JalriTo.Fgis;

namespace Velsabex.Forms.Fgis;

public class FgisConsumerTypeRecordForm : BaseRecordForm<FgisConsumerTypeModel>
{
    private readonly ClaimTypesCheckedComboBoxEdit _claimTypes = new();
    
    public FgisConsumerTypeRecordForm(BaseRecordFormOptions parameters = null) :
        base(new FgisConsumerTypesService(), parameters)
    { }
    public FgisConsumerTypeRecordForm(int id, BaseRecordFormOptions parameters = null) :
        base(new FgisConsumerTypesService(), id, parameters)
    { }

    public FgisConsumerTypeRecordForm(FgisConsumerTypeModel record, BaseRecordFormOptions parameters = null) :
        base(new FgisConsumerTypesService(), record, parameters)
    { }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();
        Options.CustomControls ??= [];
        
        // The entry is removed before it is added, so a ClaimTypes control already passed in by
        // the caller is replaced instead of clashing with the same key.
        Options.CustomControls.Remove(nameof(FgisConsumerTypeModel.ClaimTypes));
        Options.CustomControls.Add(
            nameof(FgisConsumerTypeModel.ClaimTypes), new BaseRecordFormControl
            {
                Control = _claimTypes
            });
        
        base.SetDataLayout();
    }
}
