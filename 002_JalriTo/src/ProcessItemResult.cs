namespace JalriTo;

/// <summary>
/// Статус обработки элемента в очереди.
/// </summary>
public enum ProcessItemResult
{
    /// <summary>
    /// Values 0..2 have the same meaning as BulkDownloadResult. Values 3..9 are intermediate
    /// stages, and Отмена is set apart at 99.
    /// </summary>
    Успешно = 0,
    Предупреждение = 1,
    Ошибка = 2,
    Конвертация = 3,
    Подписание = 4,
    Формирование = 5,
    Обработка = 6,
    Выгрузка = 7,
    Отправка = 8,
    Ожидание = 9,
    Отмена = 99,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    Отменен = Отмена,
    [Display(Name = "Пропущено")]
    Skip = 10,
    Ok = Успешно,
    Success = Успешно,
    Skipped = Skip,
    Warning = Предупреждение,
    Wait = Ожидание,
    Error = Ошибка,
    FullApprove = Отправка,
    ГотовлюФайл = Формирование,
    Done = Успешно,
    ApproveDocumentSet = Выгрузка,
    ЗапускNetOffice = Конвертация,
    Processing = Обработка,
    Process = Обработка,
    СоздатьФайл = Подписание,
    [Display(Name = "Успешно")]
    Успех = Успешно,
    Interruption = Отмена
}
