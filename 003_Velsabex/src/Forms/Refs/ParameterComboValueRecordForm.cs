/*
 * Edits one selectable value of a parameter, using a memo editor for Name whose Enter-key
 * behaviour depends on whether the record's ParameterId is in MultilineParameters. On load the
 * form remembers the loaded name, refreshes that list, applies the setting, and applies it again
 * whenever the ParameterId editor changes. On validation the name is passed through
 * MultilineText.Normalize only for new records or when the name was edited, so an untouched
 * existing name is saved as it was.
 */
using System;
using System.Threading.Tasks;
using Velsabex.Controls;
using Velsabex.LookUps;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Parameters;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Refs;

public class ParameterComboValueRecordForm : BaseRecordForm<ParameterComboValueModel>
{
    MemoEdit _nameEdit;
    /// <summary>
    /// Name as it was when the form loaded. ValidateRecord compares against it with ordinal
    /// comparison.
    /// </summary>
    string _loadedName;

    public ParameterComboValueRecordForm(BaseRecordFormOptions parameters = null) : base(UiExts.GetCrudService<ParameterComboValueModel>(), parameters)
    {
    }

    public ParameterComboValueRecordForm(int id, BaseRecordFormOptions parameters = null) : base(
        UiExts.GetCrudService<ParameterComboValueModel>(),
        id,
        parameters)
    {
    }

    public ParameterComboValueRecordForm(
        ParameterComboValueModel record,
        BaseRecordFormOptions parameters = null) : base(
        UiExts.GetCrudService<ParameterComboValueModel>(),
        record,
        parameters)
    {
    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();

        Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

        // The memo starts with AcceptsReturn false. ApplyMultiline switches it after load, once
        // the parameter is known.
        _nameEdit = new BaseMemoEdit(4) { Properties = { WordWrap = true, AcceptsReturn = false } };
        // Assigning through the indexer, unlike Add, overwrites any Name control the caller
        // supplied instead of throwing.
        Options.CustomControls[nameof(ParameterComboValueModel.Name)] = new BaseRecordFormControl { Control = _nameEdit };

        base.SetDataLayout();
    }

    protected override async Task AfterFormOnLoad()
    {
        _loadedName = Record?.Name;

        // The refresh must finish before ApplyMultiline, which reads the list through IsMultiline.
        await MultilineParameters.RefreshAsync();
        ApplyMultiline();

        if (DataLayout.GetControlByFieldName(nameof(ParameterComboValueModel.ParameterId)) is BaseEdit parameterEdit)
            parameterEdit.EditValueChanged += (_, _) =>
            {
                ApplyMultiline();
            };

        await base.AfterFormOnLoad();
    }

    /// <summary>
    /// False when no record is loaded, so the memo then rejects Enter.
    /// </summary>
    bool IsMultiline => Record != null && MultilineParameters.Contains(Record.ParameterId);

    void ApplyMultiline()
    {
        if (_nameEdit != null)
            _nameEdit.Properties.AcceptsReturn = IsMultiline;
    }

    protected override void ValidateRecord()
    {
        // Example: an existing record with Id 12 whose Name still equals _loadedName is skipped,
        // while a new record with Id 0 is always normalised.
        if (Record != null && (Record.Id <= 0 || !string.Equals(Record.Name, _loadedName, StringComparison.Ordinal)))
            Record.Name = MultilineText.Normalize(Record.Name, IsMultiline);

        base.ValidateRecord();
    }
}
