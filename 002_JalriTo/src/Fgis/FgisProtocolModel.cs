using JalriTo.Documents;

namespace JalriTo.Fgis;

/// <summary>
/// A protocol created in the FGIS registry for a claim; FgisId is the registry's protocol id.
/// </summary>
[Display(Name = "Протоколы ФГИС")]
[Table("fgis_protocols")]
public class FgisProtocolModel : BaseModel
{
    [Display(Name = "Заявка")]
    [Required]
    [Source(typeof(DocClaimModel), nameof(DocClaimModel.Id), nameof(DocClaimModel.Name))]
    public int DocClaimId { get; set; }

    [Display(Name = "ФГИС #")]
    public int FgisId { get; set; }

    [Display(Name = "Вид протокола")]
    [EnumDataType(typeof(FgisProtocolType))]
    public FgisProtocolType Type { get; set; }
}
