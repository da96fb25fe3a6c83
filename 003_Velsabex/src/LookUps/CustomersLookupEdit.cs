/*
 * Search lookup over customer organisations that hides address, bank, management and contact
 * columns to keep the dropdown narrow.
 */
#nullable enable
using System.Collections.Generic;

using Velsabex.Controls;
using Velsabex.Utils;
using JalriTo;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора организации
/// </summary>
public class CustomersLookupEdit : BaseSearchLookUpEdit<CustomerModel>
{
    protected static readonly BaseSearchLookUpEditOptions<CustomerModel> Opts = new()
    {
        CrudService = UiExts.GetCrudService<CustomerModel>(),
        Hidden = new HashSet<string> { "Address", "BankAccount", "BankBik", "BankCA", "BankName", "Boss", "BossBasis",
            "BossPosition", "BossPositionRod", "BossRod", "BossShort","BossShortRod", "Email", "Fax", "FullName", "Phone",
            "Kpp" , "Okpo"
        }
    };

    /// <summary>
    /// Caller options, when given, are combined with the defaults through MergeHiddenCrudLeadOrder;
    /// a null argument is passed to that extension method as is.
    /// </summary>
    public CustomersLookupEdit(BaseSearchLookUpEditOptions<CustomerModel>? options = null) : base(options.MergeHiddenCrudLeadOrder(Opts))
    {

    }
}
