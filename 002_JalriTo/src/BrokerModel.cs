using JalriTo.Sign;

namespace JalriTo;

/// <summary>
/// A customs broker, the claimant's representative; Emails and Certificates are detail lists kept
/// in their own tables.
/// </summary>
[Display(Name = "Брокеры")]
[Table("brokers")]
public class BrokerModel : BaseModel
{
    [Display(Name = "Наименование")]
    [Required]
    [StringLength(300)]
    public string? Name { get; set; }

    [Display(Name = "Организация")]
    [StringLength(500)]
    public string? CustomerName { get; set; }

    [Display(Name = "ФИО полностью")]
    [StringLength(300)]
    public string? PersonNameFull { get; set; }

    [Display(Name = "Дата начала")]
    [Required]
    public DateTime Start { get; set; }

    [Browsable(false)]
    [NotMapped]
    public List<BrokerEmailModel>? Emails { get; set; }

    [Browsable(false)]
    [NotMapped]
    public List<SignCertificateBrokerModel>? Certificates { get; set; }
}
