/*
 * A tree picker of test indicators. GOST and clause nodes come from the base, and each record from
 * the CRUD service becomes a leaf keyed 'i' plus Id under the clause 'c' plus GostClauseId. The
 * norm document text is the node's code, and DisplayName is the editor's display member.
 */
using System.Data.SqlClient;
using JalriTo.Gosts;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.LookUps;

/// <summary>
/// Выбор показателя испытаний в дереве ГОСТ → подпункт → показатель.
/// </summary>
public class TestIndicatorsTreeLookUpEdit : BaseTreeLookUpEdit<TestIndicatorModel>
{
    public TestIndicatorsTreeLookUpEdit() : base(new BaseSearchLookUpEditOptions<TestIndicatorModel>
    {
        CrudService = UiExts.GetCrudService<TestIndicatorModel>(),
        DisplayMember = nameof(TestIndicatorModel.DisplayName),
    }, "Нормативный документ")
    {
    }

    protected override async Task<List<PickerTreeNode>> GetNodesAsync(SqlConnection db, List<TestIndicatorModel> records)
    {
        var nodes = await LoadGostsAndClausesAsync(db);
        // Inactive indicators are not filtered out here; IsActive is passed on in the node as it
        // is.
        nodes.AddRange(records.Select(i => new PickerTreeNode
        {
            Key = "i" + i.Id,
            ParentKey = "c" + i.GostClauseId,
            Kind = PickerNodeKind.Indicator,
            Name = i.Name,
            Code = i.NormDocText,
            Value = i.Id,
            DisplayText = i.DisplayName,
            IsActive = i.IsActive,
            Sort = i.Sort,
        }));
        return nodes;
    }
}
