/*
 * Exception type that only passes its message to the base Exception.
 */
namespace JalriTo;

public class DocCheckException : Exception
{
    public DocCheckException(string message) : base(message)
    {
    }
}
