/*
 * Search lookup over broker records through a generic CRUD service; one static options object is
 * shared by every instance of the editor.
 */
#nullable enable
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора брокера
/// </summary>
public class BrokersLookupEdit : BaseSearchLookUpEdit<BrokerModel>
{
    static readonly BaseSearchLookUpEditOptions<BrokerModel> Opts = new()
    {
        CrudService = new BaseCrudService<BrokerModel>()
    };

    public BrokersLookupEdit() : base(Opts)
    {

    }
}
