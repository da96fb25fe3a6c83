/*
 * Search lookup over the non-archived combo values of the parameter whose Tag equals the given
 * tag, ordered by Sort, with only Name shown and stored. The stored value is the plain name, so a
 * value missing from those rows would not display. MergeUnknownValue inserts such text as an extra
 * row at the top after each data load and each value change.
 */
#nullable enable
using System.Collections.Generic;

using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Parameters;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора значения ячейки комбобокса. Проигнорировать отображение архивных значений.
/// </summary>
public class BaseComboValueLookUpEdit : BaseSearchLookUpEdit<ParameterComboValueModel>
{
    /// <summary>
    /// Re-entry guard: assigning EditValue inside MergeUnknownValue raises EditValueChanged again,
    /// which would call the method recursively without this flag.
    /// </summary>
    private bool _merging;

    protected BaseComboValueLookUpEdit(string parameterTag) : base(new BaseSearchLookUpEditOptions<ParameterComboValueModel>()
    {
        CrudService = UiExts.GetCrudService<ParameterComboValueModel>(),
        ValueMember = nameof(ParameterComboValueModel.Name),
        DisplayMember = nameof(ParameterComboValueModel.Name),
        QueryConditions = """
             x.IsArchive = 0
             AND x.ParameterId = (SELECT p.Id FROM parameters p WHERE p.Tag = @parameterTag)
            """,
        QueryParameters = new() { { "parameterTag", parameterTag } },
        Hidden = new HashSet<string>()
        {
            nameof(ParameterComboValueModel.Id),
            nameof(ParameterComboValueModel.ParameterId),
            nameof(ParameterComboValueModel.ParameterName),
            nameof(ParameterComboValueModel.Sort),
            nameof(ParameterComboValueModel.IsArchive),
            nameof(ParameterComboValueModel.Created),
            nameof(ParameterComboValueModel.CreatedBy),
        },
        Sort = new()
        {
            { nameof(ParameterComboValueModel.Sort), DevExpress.Data.ColumnSortOrder.Ascending }
        },
        ShowAddBtn = false,
        ShowOpenBtn = false
    })
    {
        this.EditValueChanged += (_, _) => MergeUnknownValue();
    }

    protected override async System.Threading.Tasks.Task GetDataAsync()
    {
        await base.GetDataAsync();
        // Runs after loading because the value may have been set before the list existed, when the
        // merge could not yet find a source.
        MergeUnknownValue();
    }

    private void MergeUnknownValue()
    {
        if (_merging) return;
        if (this.EditValue is not string text || string.IsNullOrWhiteSpace(text)) return;
        if (BindingSource.DataSource is not System.ComponentModel.BindingList<ParameterComboValueModel> source) return;
        // Comparison is ordinal and case-sensitive: with a row "Red", the value "red" still counts
        // as unknown and gets its own row.
        if (System.Linq.Enumerable.Any(source, v => string.Equals(v.Name, text, System.StringComparison.Ordinal))) return;

        _merging = true;
        try
        {
            this.BeginUpdate();
            // Sort -1 marks the row as added here, and index 0 puts it above all loaded values.
            source.Insert(0, new ParameterComboValueModel { Name = text, Sort = -1 });
            this.EndUpdate();
            this.EditValue = text;
        }
        finally
        {
            _merging = false;
        }
    }
}
