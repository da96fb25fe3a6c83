namespace JalriTo;

/// <summary>
/// A certificate of the user's personal store as the signing helpers list it.
/// </summary>
public class CertificateModel
{
    [Display(Name = "Владелец")]
    public string? Name { get; set; }

    [Display(Name = "Серийный номер")]
    public string? SerialNumber { get; set; }

    [Display(Name = "Субъект")]
    public string? SubjectName { get; set; }

    [Display(Name = "Издатель")]
    public string? IssuerName { get; set; }

    [Display(Name = "Действует с")]
    public DateTime ValidFromDate { get; set; }

    [Display(Name = "Действует по")]
    public DateTime ValidToDate { get; set; }
}
