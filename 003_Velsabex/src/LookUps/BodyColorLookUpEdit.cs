/*
 * Combo value lookup bound to the parameter tagged v_body_color; all behaviour comes from the base
 * editor.
 */
#nullable enable
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора цветов.
/// </summary>
public class BodyColorLookUpEdit : BaseComboValueLookUpEdit
{
    public BodyColorLookUpEdit() : base( "v_body_color")
    {

    }
}
