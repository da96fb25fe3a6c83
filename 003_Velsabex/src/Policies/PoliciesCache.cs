using System.Collections.Concurrent;

namespace Velsabex.Policies;

/// <summary>
/// One policy instance per model type, made on first use.
/// </summary>
public static class PoliciesCache
{
    private static readonly ConcurrentDictionary<Type, object> Cache = new();

    public static object? Get(Type type) => Cache.TryGetValue(type, out var policy) ? policy : null;

    public static void Set(Type type, object policy) => Cache[type] = policy;
}
