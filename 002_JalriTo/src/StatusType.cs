namespace JalriTo;

/// <summary>
/// Список доступных статусов заявки
/// </summary>
public enum StatusType
{
    /// <summary>
    /// Информационный = 0. The only other value is 9, so the numbers in between are unused.
    /// </summary>
    Информационный,

    ФГИС = 9
}
