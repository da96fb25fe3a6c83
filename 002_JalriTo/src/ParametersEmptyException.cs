/*
 * Exception that carries nothing beyond the message it passes to the base Exception.
 */
namespace JalriTo;

public class ParametersEmptyException : Exception
{
    public ParametersEmptyException(string message) : base(message)
    {
    }
}
