using System.Diagnostics;

namespace Velsabex;

/// <summary>
/// A start of a document or an address with the desktop's opener. Mono 6.8 finds xdg-open for a
/// shell start but never runs it (its runtime keeps the first attempt's failure), so under Mono
/// xdg-open is started directly; elsewhere the shell start is as it was.
/// </summary>
public static class ShellStart
{
    public static ProcessStartInfo Of(string target) => Type.GetType("Mono.Runtime") == null
        ? new ProcessStartInfo(target) { UseShellExecute = true }
        : new ProcessStartInfo("xdg-open", $"\"{target}\"") { UseShellExecute = false };
}
