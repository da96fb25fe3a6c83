/*
 * A search lookup over laboratories read through the shared CRUD service. The customer, full name,
 * phone and email columns are hidden, and adding from the picker is off.
 */
using JalriTo.Laboratory;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора лаборатории
/// </summary>
public class LaboratoriesLookupEdit : BaseSearchLookUpEdit<LaboratoryModel>
{
    public LaboratoriesLookupEdit() : base(new BaseSearchLookUpEditOptions<LaboratoryModel>
    {
        CrudService = UiExts.GetCrudService<LaboratoryModel>(),
        Hidden = [nameof(LaboratoryModel.CustomerId), nameof(LaboratoryModel.FullName), nameof(LaboratoryModel.Phone), nameof(LaboratoryModel.Email)],
        ShowAddBtn = false,
    })
    {
    }
}
