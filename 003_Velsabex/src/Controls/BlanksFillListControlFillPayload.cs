/*
 * Declares a class with no members, fields or behaviour.
 */
namespace Velsabex.Controls
{
	public class BlanksFillListControlFillPayload
	{
	}
}
