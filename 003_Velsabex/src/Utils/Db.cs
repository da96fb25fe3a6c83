namespace Velsabex.Utils;

/// <summary>
/// Names of the columns every table has.
/// </summary>
public static class Db
{
    public const string Id = nameof(Id);
}
