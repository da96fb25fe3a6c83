namespace Velsabex.Utils;

/// <summary>
/// StringSplitOptions as the program's files use it: TrimEntries came with .NET 5, and neither
/// .NET Framework, Mono nor a served polyfill has it. GlobalUsings.cs lets the name
/// StringSplitOptions stand for this enum, and the Split overloads below take it.
/// </summary>
[Flags]
public enum SplitOptions
{
    None = 0,
    RemoveEmptyEntries = 1,
    TrimEntries = 2
}

public static class SplitExts
{
    public static string[] Split(this string text, char separator, SplitOptions options) => Split(text, [separator], options);

    public static string[] Split(this string text, string separator, SplitOptions options) => Split(text, [separator], options);

    public static string[] Split(this string text, char[]? separators, SplitOptions options) => Apply(text.Split(separators), options);

    public static string[] Split(this string text, string[] separators, SplitOptions options) => Apply(text.Split(separators, System.StringSplitOptions.None), options);

    private static string[] Apply(IEnumerable<string> parts, SplitOptions options)
    {
        if (options.HasFlag(SplitOptions.TrimEntries)) parts = parts.Select(p => p.Trim());
        if (options.HasFlag(SplitOptions.RemoveEmptyEntries)) parts = parts.Where(p => p.Length > 0);
        return parts.ToArray();
    }
}
