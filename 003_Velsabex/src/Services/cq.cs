namespace Velsabex.Services;

/// <summary>
/// Query parameter object with one value, bound as @source.
/// </summary>
// ReSharper disable once InconsistentNaming
public class cq<T>(T source)
{
    // ReSharper disable once InconsistentNaming
    public T source { get; } = source;
}
