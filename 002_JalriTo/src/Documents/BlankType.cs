namespace JalriTo.Documents;

/// <summary>
/// Основные = 0 and Дополнительные = 1.
/// </summary>
public enum BlankType
{
    Основные,
    Дополнительные,

    Blanks = Основные
}
