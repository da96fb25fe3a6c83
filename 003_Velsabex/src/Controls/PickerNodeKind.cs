/*
 * Enumerates the node kinds a picker can show: Gost, Clause, Indicator, Parameter and Group.
 */
namespace Velsabex.Controls;

public enum PickerNodeKind
{
    Gost,
    Clause,
    Indicator,
    Parameter,
    Group
}
