using JalriTo.Blanks;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора свободного дополнительного бланка
/// </summary>
public class GlBlanksAddFreeLookupEdit : FreeBlanksLookupEdit<GlBlankAddModel>
{
    public GlBlanksAddFreeLookupEdit() : base("gl_blanks_add_disposed", "c.BlankAddNoId = x.Id OR c.BlankAdd2NoId = x.Id")
    {
    }
}
