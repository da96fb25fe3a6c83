/*
 * Exception that can carry an optional default value alongside its message.
 */
namespace JalriTo;

public class ParametersWarningException : Exception
{
    public string? DefaultValue { get; }

    public ParametersWarningException()
    {
    }

    public ParametersWarningException(string message) : base(message)
    {
    }

    /// <summary>
    /// A call with only a message binds to the one-argument constructor, which leaves DefaultValue
    /// null.
    /// </summary>
    public ParametersWarningException(string message, string? defaultValue = null) : base(message)
    {
        DefaultValue = defaultValue;
    }
}
