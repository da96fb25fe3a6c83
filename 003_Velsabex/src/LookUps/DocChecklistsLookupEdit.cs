/*
 * Search lookup over checklists that shows only VIN, date, brand, lane and id, newest first by
 * descending Id, with VIN as the lead property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора контрольного листа
/// </summary>
public class DocChecklistsLookupEdit : BaseSearchLookUpEdit<DocChecklistModel>
{
    /// <summary>
    /// This one list sets both column order and visibility. It must stay declared before Opts,
    /// since static initializers run in textual order and HiddenColumns reads it.
    /// </summary>
    public static readonly IReadOnlyList<string> Columns = ["Vin", "Dated", "BrandName", "LaboratoryLaneName", "Id"];

    protected static readonly BaseSearchLookUpEditOptions<DocChecklistModel> Opts = new()
    {
        CrudService = new DocChecklistsCrudService(),
        Hidden = HiddenColumns(),
        ColumnOrder = [.. Columns],
        LeadPropertyName = nameof(DocChecklistModel.Vin),
        Sort = new()
        {
            { nameof(DocChecklistModel.Id), DevExpress.Data.ColumnSortOrder.Descending }
        }
    };

    public DocChecklistsLookupEdit(BaseSearchLookUpEditOptions<DocChecklistModel> options = null) : base(options.MergeHiddenCrudLeadOrder(Opts))
    {

    }

    public static HashSet<string> HiddenColumns()
    {
        // Every public property not in Columns is hidden, so a property added to DocChecklistModel
        // stays hidden until its name is added to Columns.
        return typeof(DocChecklistModel).GetProperties().Select(p => p.Name).Except(Columns).ToHashSet();
    }
}
