/*
 * Declares a public class with no state and no behavior beyond an empty parameterless constructor.
 */
namespace COMRefs;

public class Noop
{
    public Noop() { }
}
