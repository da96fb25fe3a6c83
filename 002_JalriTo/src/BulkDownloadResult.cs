namespace JalriTo;

/// <summary>
/// Результат массового скачивания/обработки заявки.
/// </summary>
public enum BulkDownloadResult
{
    /// <summary>
    /// Values are explicit and ordered by weight: 0 is success and a higher number is a worse
    /// outcome.
    /// </summary>
    Успешно = 0,
    Предупреждение = 1,
    Ошибка = 2
}
