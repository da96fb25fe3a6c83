/*
 * Plain carrier for client details from a claims import: name, passport fields, SNILS, INN, OGRN,
 * contacts and address. All are optional strings with no validation.
 */
namespace JalriTo;

public class ClaimsImportClientModel
{

    public string? Name { get; set; }
    public string? Passport { get; set; }
    public string? PassportNo { get; set; }
    public string? PassportIssued { get; set; }
    public string? PassportIssuedBy { get; set; }
    public string? Snils { get; set; }
    public string? Inn { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Ogrn { get; set; }
    public string? Address { get; set; }
}
