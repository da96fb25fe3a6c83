namespace JalriTo;

/// <summary>
/// Тип правила привязки колонки при массовом создании заявок из Excel.
/// </summary>
public enum ClaimExcelMappingType
{
    /// <summary>
    /// Обычная колонка таблицы Clm_Claims.
    /// </summary>
    Таблица = 0,

    /// <summary>
    /// Поле заявителя (КУТС).
    /// </summary>
    КУТС = 1,

    /// <summary>
    /// Таблица: заголовки в первой строке.
    /// </summary>
    [Display(Name = "Таблица")]
    Horizontal = Таблица,

    /// <summary>
    /// Карточка КУТС: значения по ячейкам.
    /// </summary>
    Vertical = КУТС
}
