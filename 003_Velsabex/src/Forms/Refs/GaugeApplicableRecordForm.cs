/*
 * Record form for GaugeApplicableModel that always builds its own GaugeApplicableService and,
 * before the base layout is made, registers an EngineTypesCheckedComboBoxEdit as the custom
 * control for the EngineTypes field.
 */
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.Services;
using JalriTo.Laboratory;
using DevExpress.XtraLayout;
using System.Collections.Generic;

namespace Velsabex.Forms.Refs;

public class GaugeApplicableRecordForm : BaseRecordForm<GaugeApplicableModel>
{
    public GaugeApplicableRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new GaugeApplicableService(), parameters)
    {
    }

    public GaugeApplicableRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new GaugeApplicableService(), id, parameters)
    {
    }

    public GaugeApplicableRecordForm(GaugeApplicableModel record, BaseRecordFormOptions? parameters = null)
        : base(new GaugeApplicableService(), record, parameters)
    {
    }

    /// <summary>
    /// One editor instance per form, reused whenever SetDataLayout runs.
    /// </summary>
    private readonly EngineTypesCheckedComboBoxEdit _engineTypes = new();

    protected override void SetDataLayout()
    {
        // Options and CustomControls are created when the caller supplied none.
        Options ??= new BaseRecordFormOptions();
        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();
        // Dictionary.Add throws on a duplicate key, so any existing EngineTypes entry is removed
        // first; this also lets SetDataLayout run more than once.
        Options.CustomControls.Remove("EngineTypes");
        Options.CustomControls.Add("EngineTypes", new BaseRecordFormControl()
        {
            PropertyName = "EditValue",
            Control = _engineTypes,
        });

        // The base layout runs after the registration so it finds the custom control.
        base.SetDataLayout();
    }
}
