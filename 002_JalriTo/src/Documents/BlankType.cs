namespace JalriTo.Documents;

/// <summary>
/// Основные = 0 and Дополнительные = 1.
/// </summary>
public enum BlankType
{
    // Blanks first, so that Mono's ToString gives Основные.
    Blanks = 0,
    Основные = 0,
    Дополнительные = 1
}
