/*
 * Maps a table name to the type whose TableAttribute carries that name. On first use it scans,
 * once, the first loaded assembly whose full name starts with "JalriTo", and caches the pairs.
 * Lookups ignore case. A blank name or an unknown table gives null.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace Velsabex.Utils;

public static class TableTypeResolver
{
    /// <summary>
    /// When two types share a table name, TryAdd keeps the first one found during the scan.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Type> Cache = new(StringComparer.InvariantCultureIgnoreCase);

    private static bool _initialized;

    private static readonly object InitLock = new();

    public static Type TableNameToType(string tableName)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return null;
        }
        EnsureInitialized();
        Cache.TryGetValue(tableName, out var type);
        return type;
    }

    private static void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }

        // This is double-checked locking: the second test inside the lock stops a waiting thread
        // from rescanning after the first thread finished.
        lock (InitLock)
        {
            if (_initialized)
            {
                return;
            }

            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(f => f.FullName.StartsWith("JalriTo"));
            // The resolver is marked initialized even when no matching assembly is loaded. A
            // matching assembly loaded later is then never scanned, and every lookup returns null.
            if (assembly == null)
            {
                _initialized = true;
                return;
            }

            foreach (var type in assembly.GetTypes())
            {
                var tableAttribute = type.GetCustomAttribute<TableAttribute>();
                if (tableAttribute?.Name != null)
                {
                    Cache.TryAdd(tableAttribute.Name, type);
                }
            }

            _initialized = true;
        }
    }
}
