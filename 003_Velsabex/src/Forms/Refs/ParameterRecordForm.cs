/*
 * Edits a parameter definition that has one detail list of selectable values, linked by
 * ParameterId. SetDataLayout swaps in memo editors for Expression and DefaultValue and property
 * look-up editors for five path-style fields, then pins the layout height. After load,
 * EnableControls switches field availability from the Source and Type combo boxes, first from
 * their current values and then on every change. Saving also refreshes MultilineParameters inside
 * the same transaction, so the list that ParameterComboValueRecordForm reads is refreshed together
 * with the saved parameter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Velsabex.Controls;
using System.Data;
using Velsabex.LookUps;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Parameters;

namespace Velsabex.Forms.Refs;

public class ParameterRecordForm : BaseMasterDetailRecordForm<ParameterModel>
{
    public ParameterRecordForm(BaseRecordFormOptions parameters = null)
        : base(new ParametersService(), parameters)
    {
    }

    public ParameterRecordForm(int id, BaseRecordFormOptions parameters = null)
        : base(new ParametersService(), id, parameters)
    {
    }

    public ParameterRecordForm(
        ParameterModel record,
        BaseRecordFormOptions parameters = null)
        : base(new ParametersService(), record, parameters)
    {
    }
    
    protected override Task BeforeFormOnLoadAsync()
    {
        // Registered before the base load runs, so the detail list exists when the base builds the
        // form.
        RegisterDetail<ParameterComboValueModel>("Значения на выбор", nameof(ParameterComboValueModel.ParameterId));

        return base.BeforeFormOnLoadAsync();
    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // Dictionary.Add throws if the caller's options already map any of these seven fields.
        Options.CustomControls.Add(nameof(ParameterModel.Expression),
            new BaseRecordFormControl { Control = new BaseMemoEdit(5) });
        Options.CustomControls.Add(nameof(ParameterModel.DefaultValue),
            new BaseRecordFormControl { Control = new BaseMemoEdit(3) });
        // All five fields use the same editor type, but each gets its own instance, bound through
        // EditValue.
        foreach (var prop in new[]
                     { nameof(ParameterModel.Path), nameof(ParameterModel.SecondPath), nameof(ParameterModel.ShowValueWhenSet), nameof(ParameterModel.ShowFallbackWhenSet), nameof(ParameterModel.HistoryOptionPath) })
            Options.CustomControls.Add(prop,
                new BaseRecordFormControl { Control = new ClassPropertyDisplayNameLookupEdit(), PropertyName = nameof(Velsabex.LookUps.ClassPropertyDisplayNameLookupEdit.EditValue) });

        base.SetDataLayout();

        // The minimum and maximum heights are both set after the base layout, which fixes the
        // height and keeps whatever maximum width the base set.
        DataLayout.MinimumSize = new Size(300, ParameterLayoutHeight);
        DataLayout.MaximumSize = new Size(DataLayout.MaximumSize.Width, ParameterLayoutHeight);
    }

    /// <summary>
    /// The height is one of 436, 507 or 589, as picked by UiExts.ZoomToHeight.
    /// </summary>
    static int ParameterLayoutHeight => UiExts.ZoomToHeight(436, 507, 589);

    protected override async Task SaveRecordAsync(IDbTransaction transaction)
    {
        // The base save runs first, so the refresh, which is given the same transaction, runs
        // after the parameter has been saved.
        await base.SaveRecordAsync(transaction);
        await MultilineParameters.RefreshAsync(transaction);
    }

    protected override Task AfterFormOnLoad()
    {
        // The enabling logic for Source runs only if the layout produced an ImageComboBoxEdit for
        // that field.
        if (DataLayout.GetControlByFieldName(nameof(ParameterModel.Source)) is ImageComboBoxEdit sourceCmbBx)
        {
            // The initial state comes from the loaded value. A null value leaves the controls as
            // the layout created them.
            if (sourceCmbBx.EditValue != null)
            {
                var source = (SourceType)sourceCmbBx.EditValue;

                EnableControls(source, null);
            }

            // EditValueChanging fires before the new value is committed, so the handler reads
            // NewValue rather than EditValue.
            sourceCmbBx.EditValueChanging += (sender, args) =>
            {
                if (args is not ChangingEventArgs newArgs)
                    return;

                // Clearing the combo box keeps the current enabling unchanged.
                if (newArgs.NewValue == null)
                    return;

                var source = (SourceType)newArgs.NewValue;

                EnableControls(source, null);
            };
        }

        if (DataLayout.GetControlByFieldName(nameof(ParameterModel.Type)) is ImageComboBoxEdit typeCmbBx)
        {
            if (typeCmbBx.EditValue != null)
            {
                var type = (ParameterType)typeCmbBx.EditValue;

                // Passing only the type leaves the source-dependent fields as they are, but the
                // range, Delta and Step fields are still reset inside EnableControls.
                EnableControls(null, type);
            }

            typeCmbBx.EditValueChanging += (sender, args) =>
            {
                if (args is not ChangingEventArgs newArgs)
                    return;

                if (newArgs.NewValue == null)
                    return;

                var type = (ParameterType)newArgs.NewValue;

                EnableControls(null, type);
            };
        }

        return base.AfterFormOnLoad();
    }

    /// <summary>
    /// Applies availability for whichever argument is non-null, so a call can update the source
    /// group, the type group, or both. RangeFrom, RangeTo, Delta and Step are disabled on every
    /// call and turned back on only by the Decimal type.
    /// </summary>
    protected void EnableControls(SourceType? sourceType = null, ParameterType? parameterType = null)
    {
        // Delta and Step are checked for null before use. The other controls looked up here are
        // used directly, so each of them must exist in the layout.
        var expressionControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.Expression));
        var pathControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.Path));
        var typeFormatControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.OutputFormat));
        var delimeterTypeControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.DelimeterType));
        var fractionControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.Fraction));
        var parameterViewControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.ParameterView));
        var valueFromControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.RangeFrom));
        var valueToControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.RangeTo));
        var deltaControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.Delta));
        var stepControl = DataLayout.GetControlByFieldName(nameof(ParameterModel.Step));

        if (sourceType != null)
        {
            switch (sourceType)
            {
                case SourceType.Date:
                case SourceType.ProtocolData:
                case SourceType.LastStaffData:
                case SourceType.CurrencyExchangeRate:
                case SourceType.LastTemperature:
                case SourceType.LastPressure:
                case SourceType.LastHumidity:
                case SourceType.LastSubprotocolAdditionalData:
                case SourceType.SubprotocolAdditionalStaffData:
                    // Sources in this group use neither a path nor an expression, and only
                    // ParameterView stays editable.
                    pathControl.Enabled = false;
                    expressionControl.Enabled = false;
                    parameterViewControl.Enabled = true;
                    break;
                // ProtocolAdditionalData is the only source that enables Expression.
                case SourceType.ProtocolAdditionalData:
                    pathControl.Enabled = false;
                    expressionControl.Enabled = true;
                    parameterViewControl.Enabled = false;
                    break;
                // InnerParameter turns off all three of path, expression and view.
                case SourceType.InnerParameter:
                    pathControl.Enabled = false;
                    expressionControl.Enabled = false;
                    parameterViewControl.Enabled = false;
                    break;
                case SourceType.ProtocolObjectData:
                case SourceType.LastShippingOrder:
                case SourceType.State:
                    // Only these three sources enable Path.
                    pathControl.Enabled =
                        true;
                    expressionControl.Enabled = false;
                    parameterViewControl.Enabled = false;
                    break;
                default:
                    // Any SourceType value not listed above throws, so each new enum member needs
                    // a case here.
                    throw new ArgumentOutOfRangeException(nameof(sourceType), sourceType, null);
            }

            // NoHistory is editable only for ProtocolAdditionalData.
            if (DataLayout.GetControlByFieldName(nameof(ParameterModel.NoHistory)) is { } nh) nh.Enabled = sourceType == SourceType.ProtocolAdditionalData;

            // DefaultValue is editable only for InnerParameter and ProtocolAdditionalData.
            // HasValue is already true here because of the outer null check.
            if (DataLayout.GetControlByFieldName(nameof(ParameterModel.DefaultValue)) is { } defCtrl)
                defCtrl.Enabled = sourceType.HasValue && (sourceType == SourceType.InnerParameter || sourceType == SourceType.ProtocolAdditionalData);
        }

        // This reset runs even on a source-only call, such as a Source change.
        valueFromControl.Enabled = false;
        valueToControl.Enabled = false;
        if (deltaControl != null)
            deltaControl.Enabled = false;
        if (stepControl != null)
            stepControl.Enabled = false;

        if (parameterType != null)
        {
            switch (parameterType)
            {
                case ParameterType.Unchnaged:
                    fractionControl.Enabled = false;
                    typeFormatControl.Enabled = false;
                    delimeterTypeControl.Enabled = false;
                    break;
                // Decimal is the only type that enables the range, Delta and Step fields, along
                // with fraction and format.
                case ParameterType.Decimal:
                    fractionControl.Enabled = true;
                    typeFormatControl.Enabled = true;
                    delimeterTypeControl.Enabled = false;
                    valueFromControl.Enabled = true;
                    valueToControl.Enabled = true;
                    if (deltaControl != null)
                        deltaControl.Enabled = true;
                    if (stepControl != null)
                        stepControl.Enabled = true;
                    break;
                case ParameterType.Integer:
                    fractionControl.Enabled = false;
                    typeFormatControl.Enabled = false;
                    delimeterTypeControl.Enabled = false;
                    break;
                // Both text types enable only DelimeterType.
                case ParameterType.Text:
                case ParameterType.MultilineText:
                    fractionControl.Enabled = false;
                    typeFormatControl.Enabled = false;
                    delimeterTypeControl.Enabled = true;
                    break;
                // Date enables only the output format.
                case ParameterType.Date:
                    fractionControl.Enabled = false;
                    typeFormatControl.Enabled = true;
                    delimeterTypeControl.Enabled = false;
                    break;
                case ParameterType.Boolean:
                    fractionControl.Enabled = false;
                    typeFormatControl.Enabled = false;
                    delimeterTypeControl.Enabled = false;
                    valueFromControl.Enabled = false;
                    valueToControl.Enabled = false;
                    break;
                default:
                    // Any unlisted ParameterType throws.
                    throw new ArgumentOutOfRangeException();
            }

            // Multiline is editable only for Unchnaged and Text, not for MultilineText.
            if (DataLayout.GetControlByFieldName(nameof(ParameterModel.Multiline)) is { } ml)
                ml.Enabled = parameterType.HasValue &&
                    (parameterType == ParameterType.Unchnaged || parameterType == ParameterType.Text);
        }
    }
}
