/*
 * Model for additional blanks with no own members; its attributes bind it to table gl_blanks_add,
 * a view, menu item 3 and the laboratory policy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Blanks;

[Display(Name = "Бланки (дополнительные)")]
[Table("gl_blanks_add")]
[UseView()]
[MenuPath("RefMenu|Бланки", 3)]
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
/// <summary>
/// Лента с бланками (дополнительная)
/// </summary>
public class GlBlankAddModel : BaseGlBlankModel
{
}
