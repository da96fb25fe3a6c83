// Stand-in for the Dadata client's models (not served here): the fields DaDataService reads.
namespace Dadata.Model;

public class SuggestResponse<T>
{
    public List<Suggestion<T>> suggestions = [];
}

public class Suggestion<T>
{
    public string value;
    public T data;
}

public class Bank
{
    public string bic, correspondent_account;
    public BankName name;
    public Suggestion<Address> address;
}

public class BankName
{
    public string payment;
}

public class Party
{
    public string inn, kpp, ogrn, okpo;
    public PartyName name;
    public Suggestion<Address> address;
    public PartyManagement management;
    public List<Suggestion<Email>> emails;
    public List<Suggestion<Phone>> phones;
}

public class PartyName
{
    public string short_with_opf, full_with_opf;
}

public class PartyManagement
{
    public string name, post;
}

/// <summary>
/// Email and Phone carry no fields in this stub, unlike the client's models, which hold the parts
/// of the address or number.
/// </summary>
public class Email;

public class Phone;

public class FmsUnit
{
    public string code;
}

public class Address
{
    public string result, country_iso_code, postal_code, region_type, region_type_full, region, region_with_type,
        area_type_full, area, city_type_full, city, settlement_type_full, settlement, street_type_full, street,
        house_type_full, house, block_type_full, block, flat_type_full, flat;
}
