/*
 * Holds the application build version as a compile-time string constant.
 */
namespace Velsabex;

internal static class BuildVersion
{
    public const string Version = "1.261203.1233";
}
