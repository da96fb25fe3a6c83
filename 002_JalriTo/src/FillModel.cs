namespace JalriTo;

/// <summary>
/// Names the attachment part of a parameter path "Model|Prop|AttachedFiles|FileType".
/// </summary>
public static class FillModel
{
    public const string AttachedFiles = AttachedFilesCatalog.Segment;
}

/// <summary>
/// The same name, as the path builder for the template values list spells it.
/// </summary>
public static class StandardModel
{
    public const string AttachedFiles = AttachedFilesCatalog.Segment;
}
