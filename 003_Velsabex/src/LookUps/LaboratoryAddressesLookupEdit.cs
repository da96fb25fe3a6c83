/*
 * A search lookup over laboratory addresses read through the shared CRUD service. The laboratory
 * id column is hidden, and there is no add button.
 */
using JalriTo.Laboratory;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора адреса лаборатории
/// </summary>
public class LaboratoryAddressesLookupEdit : BaseSearchLookUpEdit<LaboratoryAddressModel>
{
    public LaboratoryAddressesLookupEdit() : base(new BaseSearchLookUpEditOptions<LaboratoryAddressModel>
    {
        CrudService = UiExts.GetCrudService<LaboratoryAddressModel>(),
        Hidden = [nameof(LaboratoryAddressModel.LaboratoryId)],
        ShowAddBtn = false,
    })
    {
    }
}
