/*
 * Model for main blanks with no own members; menu order 1 puts it first in the "Бланки" section,
 * above items 2, 3 and 4.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Blanks;

[Display(Name = "Бланки (основные)")]
[Table("gl_blanks")]
[UseView()]
[MenuPath("RefMenu|Бланки", 1)]
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
/// <summary>
/// Лента с бланками (основная)
/// </summary>
public class GlBlankModel : BaseGlBlankModel
{
}
