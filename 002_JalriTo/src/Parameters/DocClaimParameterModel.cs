/*
 * Parameter rows for applicants' documents, mapped to doc_claims_parameters. They add a read-only
 * ParameterTag that, by its display name, is the parameter's designation in the layout, and like
 * the inherited descriptive fields it is marked as computed by the database.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Документы заявителей (дополнительные параметры)")]
[Table("doc_claims_parameters")]
[UseView]
public class DocClaimParameterModel : BaseEntityParameterModel
{
    private string? _ParameterTag;

    [Display(Name = "Обозначение в макете"), System.ComponentModel.ReadOnly(true), PropertyInvisible(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string? ParameterTag
    {
        get => _ParameterTag;
        set
        {
            if (!string.Equals(_ParameterTag, value))
                this.Set(ref _ParameterTag, value, Properties.ParameterTag);
        }
    }
}
