/*
 * Builds the node list for a parameter tree picker. GOST and clause nodes come from the base,
 * indicator nodes sit under their clauses, and there is one node per indicator value whose
 * parameter is among the given records. Keys carry a one-letter kind prefix (c, i, v, s, p), so
 * ids from different tables never collide and ParentKey can point across kinds. Parameters reached
 * by no indicator value go into groups by Source.
 */
using System.Data.SqlClient;
using Dapper;
using JalriTo.Parameters;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.LookUps;

/// <summary>
/// Выбор параметра в дереве: параметры значений показателей — под ГОСТ → подпункт → показатель,
/// остальные — в группах по источнику. A parameter used by several indicators appears under each.
/// </summary>
public class ParametersTreeLookUpEdit : BaseTreeLookUpEdit<ParameterModel>
{
    private const string IndicatorsSql = """
        SELECT 'i' + CAST(i.Id AS varchar(12)) AS [Key], 'c' + CAST(i.GostClauseId AS varchar(12)) AS ParentKey,
               i.[Name], i.IsActive, i.Sort
          FROM dbo.gosts_indicators_vw i
        """;

    /// <summary>
    /// Value nodes are keyed by the value row's own Id, not the parameter's. One parameter under
    /// two indicators therefore gives two nodes with distinct keys, and Value carries the
    /// ParameterId.
    /// </summary>
    private const string ValuesSql = """
        SELECT 'v' + CAST(v.Id AS varchar(12)) AS [Key], 'i' + CAST(v.TestIndicatorId AS varchar(12)) AS ParentKey,
               v.ParameterId AS [Value], v.Sort
          FROM dbo.gosts_indicator_values v
        """;

    public ParametersTreeLookUpEdit(BaseSearchLookUpEditOptions<ParameterModel> options) : base(options, "Тег")
    {
    }

    protected override async Task<List<PickerTreeNode>> GetNodesAsync(SqlConnection db, List<ParameterModel> records)
    {
        var nodes = await LoadGostsAndClausesAsync(db);
        var parameters = records.ToDictionary(p => p.Id);
        foreach (var indicator in await db.QueryAsync<PickerTreeNode>(IndicatorsSql))
        {
            indicator.Kind = PickerNodeKind.Indicator;
            nodes.Add(indicator);
        }

        var linked = new HashSet<int>();
        foreach (var value in await db.QueryAsync<PickerTreeNode>(ValuesSql))
        {
            // Values of parameters outside the list (filtered out by the options) are left out.
            if (!parameters.TryGetValue(value.Value ?? 0, out var p)) continue;
            linked.Add(p.Id);
            nodes.Add(ParameterNode(value.Key, value.ParentKey, p, value.Sort));
        }

        foreach (var group in records.Where(p => !linked.Contains(p.Id)).GroupBy(p => p.Source))
        {
            // The group key is 's' plus the numeric Source, for example Source 3 gives "s3". Sort
            // = int.MaxValue puts groups after everything else in an ascending sort.
            var groupKey = "s" + (int)group.Key;
            nodes.Add(new PickerTreeNode
            {
                Key = groupKey,
                Kind = PickerNodeKind.Group,
                Name = group.Key.GetDisplayName() ?? group.Key.ToString(),
                Sort = int.MaxValue,
            });
            // These parameters have no value row, so their key is 'p' plus Id. Through the linked
            // set, a parameter is either under indicators or in a group, never both.
            nodes.AddRange(group.Select(p => ParameterNode("p" + p.Id, groupKey, p, p.Sort)));
        }
        return nodes;
    }

    private static PickerTreeNode ParameterNode(string key, string parentKey, ParameterModel p, int sort) => new()
    {
        Key = key,
        ParentKey = parentKey,
        Kind = PickerNodeKind.Parameter,
        Name = p.Name,
        Code = p.Tag,
        Value = p.Id,
        DisplayText = p.DisplayName,
        IsActive = p.IsActive,
        Sort = sort,
    };
}
