namespace JalriTo;

/// <summary>
/// Таблица записей для копий
/// </summary>
public class IdSourceModel
{
    /// <summary>
    /// Идентификатор записи
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Наименование таблицы
    /// </summary>
    public string? Source { get; set; }

}
