/*
 * Search lookup over Excel column mapping records for claim export, backed by a generic CRUD
 * service, with the add button hidden and the open button shown.
 */
#nullable enable
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;

namespace Velsabex.LookUps;

/// <summary>
/// Форма выбора Сопоставления колонок Excel для выгрузки
/// </summary>
public class ClaimExcelMappingsLookupEdit : BaseSearchLookUpEdit<ClaimExcelMappingModel>
{
    private static readonly BaseSearchLookUpEditOptions<ClaimExcelMappingModel> Opts = new()
    {
        CrudService = new BaseCrudService<ClaimExcelMappingModel>(),

        ShowAddBtn = false,
        ShowOpenBtn = true
    };

    public ClaimExcelMappingsLookupEdit() : base(Opts)
    {

    }
}
