/*
 * Looks up banks, parties (organizations) and FMS units by free-text query through the Dadata
 * client library, and turns an address into one standardized comma-separated string. Every public
 * method first reads the system options record with id 1, throws if its DadataKey is blank, then
 * builds a fresh client from that key and maps the response into the app's own models. The class
 * keeps no state between calls, so each call costs one options read plus one remote request.
 */
using JalriTo;
using Velsabex.Utils;

using JalriTo;
using Dadata;
using Dadata.Model;

using NameCaseLib;

namespace Velsabex.Services;

public static class DaDataService
{
    /// <summary>
    /// Loads the options row with the fixed id 1; a null result is handled by the callers'
    /// null-conditional key check the same way as a blank key.
    /// </summary>
    private static async Task<SysOptionModel?> GetSysOptionsAsync()
    {
        var service = new SysOptionsCrudService();

        return await service.GetAsync(1);
    }

    public static async Task<List<BankModel>> GetBanksAsync(string query)
    {
        SysOptionModel? options = await GetSysOptionsAsync();

        // The null-conditional check covers both a missing options row and a blank key, so options
        // is non-null past this point; the same guard repeats in each public method.
        if (string.IsNullOrWhiteSpace(options?.DadataKey))
        {
            throw new Exception("В системных настройках не указан API-ключ DaData");
        }

        var api = new SuggestClientAsync(options.DadataKey);

        SuggestResponse<Bank> response = await api.FindBank(query);

        // One BankModel is made per suggestion, in the order returned; an empty suggestion list
        // yields an empty list.
        return response.suggestions.Select(s => new BankModel
        {
            Account = s.data.correspondent_account,
            Bik = s.data.bic,
            Name = s.data.name.payment,
            Address = s.data.address.value
        }).ToList();
    }

    public static async Task<List<CustomerModel>> GetCustomersAsync(string query)
    {
        SysOptionModel? options = await GetSysOptionsAsync();

        if (string.IsNullOrWhiteSpace(options?.DadataKey))
        {
            throw new Exception("В системных настройках не указан API-ключ DaData");
        }

        var api = new SuggestClientAsync(options.DadataKey);

        SuggestResponse<Party> response = await api.FindParty(query);

        // Name, address and management fields use null-conditional access, so a party without
        // those sections leaves the matching properties null.
        return response.suggestions.Select(s =>
        {
            var c = new CustomerModel
            {
                Name = s.data.name?.short_with_opf,
                FullName = s.data.name?.full_with_opf,
                Inn = s.data.inn,
                Kpp = s.data.kpp,
                Ogrn = s.data.ogrn,
                Okpo = s.data.okpo,
                Address = s.data.address?.value,
                Boss = s.data.management?.name,
                BossPosition = s.data.management?.post?.InitCap(),
            };

            // Multiple values are flattened into one string, e.g. emails a and b become "a, b";
            // with no list the property keeps its default.
            if (s.data?.emails is not null)
            {
                c.Email = string.Join(", ", s.data.emails.Select(se => se.value));
            }

            if (s.data?.phones is not null)
            {
                c.Phone = string.Join(", ", s.data.phones.Select(sp => sp.value));
            }

            if (!string.IsNullOrWhiteSpace(c.Boss))
            {
                // The Rod forms are set only for non-blank values, so they stay unset for a party
                // without management data.
                c.BossRod = c.Boss.PersonNameDeclensionRod();
            }

            if (!string.IsNullOrWhiteSpace(c.BossPosition))
            {
                // The result is lowered after declension because InitCap above capitalized the
                // position for the nominative field.
                c.BossPositionRod = c.BossPosition.PersonNameDeclensionRod().ToLower();
            }

            // These run unconditionally, so GetShortPersonName is given null whenever Boss or
            // BossRod was never set.
            c.BossShort = c.Boss.GetShortPersonName();
            c.BossShortRod = c.BossRod.GetShortPersonName();

            return c;

        }).ToList();
    }

    public static async Task<List<CodeNameModel>> GetFmsUnitsAsync(string fmsUnit)
    {
        SysOptionModel? options = await GetSysOptionsAsync();

        if (string.IsNullOrWhiteSpace(options?.DadataKey))
        {
            throw new Exception("В системных настройках не указан API-ключ DaData");
        }

        var api = new OutwardClientAsync(options.DadataKey);

        // Name takes the suggestion's display value and Code the unit code, which is null when the
        // suggestion has no data.
        SuggestResponse<FmsUnit> response = await api.Suggest<FmsUnit>(fmsUnit);

        return response.suggestions.Select(s => new CodeNameModel
        {
            Name = s.value,
            Code = s.data?.code
        }).ToList();
    }

    public static async Task<string> CleanAddressAsync(string address)
    {
        SysOptionModel? options = await GetSysOptionsAsync();

        if (string.IsNullOrWhiteSpace(options?.DadataKey))
        {
            throw new Exception("В системных настройках не указан API-ключ DaData");
        }

        // Unlike the suggest clients, the clean client also takes DadataToken from the same
        // options record.
        var api = new CleanClientAsync(options.DadataKey, options.DadataToken);

        Address result = await api.Clean<Address>(address);

        var items = new List<string>();

        // Non-Russian addresses are returned as the single result string; Russian ones are rebuilt
        // part by part from postal code down to flat.
        if (result.country_iso_code != "RU")
        {
            items.Add(result.result);
        }
        else
        {
            items.Add(result.postal_code);
            items.Add("Российская Федерация");

            // For "респ" the full type goes before the name, for "обл" and "край" after it, e.g.
            // region "Московская" with region_type_full "область" gives "Московская область"; any
            // other type uses region_with_type as given.
            if (result.region_type.Equals("респ", StringComparison.InvariantCultureIgnoreCase))
            {
                items.Add(result.region_type_full + " " + result.region);
            }
            else if (result.region_type.Equals("обл", StringComparison.InvariantCultureIgnoreCase))
            {
                items.Add(result.region + " " + result.region_type_full);
            }
            else if (result.region_type.Equals("край", StringComparison.InvariantCultureIgnoreCase))
            {
                items.Add(result.region + " " + result.region_type_full);
            }
            else
            {
                items.Add(result.region_with_type);
            }

            // Each part is "type name"; when both are missing the entry is a single space, which
            // the whitespace filter at the end drops.
            items.Add(result.area_type_full + " " + result.area);
            items.Add(result.city_type_full + " " + result.city);
            items.Add(result.settlement_type_full + " " + result.settlement);
            items.Add(result.street_type_full + " " + result.street);
            items.Add(result.house_type_full + " " + result.house);
            items.Add(result.block_type_full + " " + result.block);
            items.Add(result.flat_type_full + " " + result.flat);
        }

        // Blank parts are skipped, so an address with no settlement or flat produces no empty
        // segments between commas.
        return string.Join(", ", items.Where(w => !string.IsNullOrWhiteSpace(w)));
    }
}
