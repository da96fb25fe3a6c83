namespace JalriTo.Mobile;

/// <summary>
/// Состояния заявки (мобильного КЛ) и её документов.
/// </summary>
public static class MobileChecklistStatus
{
    /// <summary>
    /// These literals are the serialized state values. Renaming a constant is harmless, but
    /// changing its string changes what is sent and compared.
    /// </summary>
    public const string Draft = "draft";
    public const string DocumentsPending = "documents_pending";
    public const string DocumentsGenerating = "documents_generating";
    public const string DocumentsReady = "documents_ready";
    public const string DocumentsFailed = "documents_failed";
}
