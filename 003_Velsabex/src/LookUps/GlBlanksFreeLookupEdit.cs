using JalriTo.Blanks;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.LookUps;

/// <summary>
/// Blanks that may still be used: neither disposed nor given to a claim, plus the editor's own
/// value so a saved claim still shows its blank.
/// </summary>
public abstract class FreeBlanksLookupEdit<T> : BaseSearchLookUpEdit<T> where T : BaseGlBlankModel
{
    private int? _requested;

    protected FreeBlanksLookupEdit(string disposedTable, string usedCondition) : base(new BaseSearchLookUpEditOptions<T>
    {
        CrudService = UiExts.GetCrudService<T>(),
        QueryConditions = $"""
            (x.Id = @current
             OR (NOT EXISTS (SELECT NULL FROM {disposedTable} d WHERE d.GlBlankId = x.Id)
                 AND NOT EXISTS (SELECT NULL FROM doc_claims c WHERE {usedCondition})))
            """,
        QueryParameters = new() { { "current", 0 } },
        Hidden = [nameof(BaseGlBlankModel.LaboratoryId), nameof(BaseGlBlankModel.GlHeaderId), nameof(BaseGlBlankModel.Name)],
        Sort = new() { { nameof(BaseGlBlankModel.No), DevExpress.Data.ColumnSortOrder.Ascending } },
        ShowAddBtn = false,
        LoadDataOnPopup = true,
    })
    {
        // A value set after the list was read (the card's record loads later) is read in as well.
        EditValueChanged += async (_, _) =>
        {
            if (EditValue is not int id || id == _requested) return;
            if (BindingSource.List.Cast<T>().Any(b => b.Id == id)) return;
            _requested = id;
            await LoadDataAsync();
        };
    }

    protected override Task GetDataAsync()
    {
        Options.QueryParameters["current"] = EditValue as int? ?? 0;
        return base.GetDataAsync();
    }
}

/// <summary>
/// Редактор выбора свободного основного бланка
/// </summary>
public class GlBlanksFreeLookupEdit : FreeBlanksLookupEdit<GlBlankModel>
{
    public GlBlanksFreeLookupEdit() : base("gl_blanks_disposed", "c.BlankNoId = x.Id")
    {
    }
}
