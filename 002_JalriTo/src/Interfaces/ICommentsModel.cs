/*
 * Contract for models that expose a readable and writable Comments string.
 */
namespace JalriTo.Interfaces;

public interface ICommentsModel
{
    string Comments { get; set; }
}
