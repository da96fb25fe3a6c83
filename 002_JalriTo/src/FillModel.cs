namespace JalriTo;

/// <summary>
/// Names the attachment part of a parameter path "Model|Prop|AttachedFiles|FileType".
/// </summary>
public static class FillModel
{
    public const string AttachedFiles = AttachedFilesCatalog.Segment;
}
