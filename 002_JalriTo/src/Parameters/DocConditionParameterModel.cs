/*
 * Maps environment-change parameter rows to doc_conditions_parameters and adds nothing to the
 * inherited fields.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Изменения данных окружения (параметры)")]
[Table("doc_conditions_parameters")]
[UseView]
public class DocConditionParameterModel : BaseEntityParameterModel
{
}
