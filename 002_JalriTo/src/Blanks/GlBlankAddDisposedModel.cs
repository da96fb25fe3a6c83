/*
 * Model for additional blank disposals with no own members; its attributes set table
 * gl_blanks_add_disposed, a view, menu item 4 and the laboratory policy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Blanks;

[Display(Name = "Выбытие бланков (дополнительные)")]
[Table("gl_blanks_add_disposed")]
[UseView()]
[MenuPath("RefMenu|Бланки", 4)]
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
/// <summary>
/// Бланк (дополнительный) выбыл
/// </summary>
public class GlBlankAddDisposedModel : BaseGlBlankDisposedModel
{
}
