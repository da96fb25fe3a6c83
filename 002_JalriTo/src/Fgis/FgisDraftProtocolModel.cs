namespace JalriTo.Fgis;

/// <summary>
/// A claim as the FGIS drafts list shows it (Id is the claim's Id); read-only, from
/// fgis_draft_protocols_vw over doc_claims.
/// </summary>
[Display(Name = "Черновики протоколов ФГИС")]
[Table("doc_claims")]
[UseView("fgis_draft_protocols_vw")]
public class FgisDraftProtocolModel : BaseModel
{
    [Display(Name = "Дата заявки")]
    [DisplayFormat(DataFormatString = "dd.MM.yyyy")]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public DateTime ClaimDated { get; set; }
}
