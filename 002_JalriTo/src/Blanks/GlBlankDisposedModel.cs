using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;

namespace JalriTo.Blanks;

/// <summary>
/// Shares the Бланки section with GlBlankModel, GlBlankAddModel and GlBlankAddDisposedModel; each
/// uses its own table.
/// </summary>
[Display(Name = "Выбытие бланков (основные)")]
[Table("gl_blanks_disposed")] //Так называется таблица-представитель этой модели в базе данных
[UseView()]
[MenuPath("RefMenu|Бланки", 2)] //Пункт меню, который откроет форму списка: RefMenu - справочное меню, Бланки - имя раздела меню в меню RefMenu, 2 - индекс пункта меню (меньший идет выше)
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
/// <summary>
/// Бланк (основной) выбыл
/// </summary>
public class GlBlankDisposedModel : BaseGlBlankDisposedModel
{
}
