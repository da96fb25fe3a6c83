using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

/// <summary>
/// One measured value for the registry draft. The Missing* and Lost* flags mark rows whose mapping
/// or stored data was not found; ids and names are nullable for the same reason. Value is the only
/// text field declared non-nullable.
/// </summary>
public class FgisDraftMeasureValueModel
{
    public int Id { get; set; }

    /// <summary>
    /// Id характеристики для вывода дефектакта
    /// </summary>
    public int? MeasuredPropertyId { get; set; }

    /// <summary>
    /// Название характеристики для вывода дефектакта
    /// </summary>
    public string? MeasuredPropertyName { get; set; }

    /// <summary>
    /// Id метки для вывода дефектакта
    /// </summary>
    public int? MarkId { get; set; }

    /// <summary>
    /// Название метки для вывода дефектакта
    /// </summary>
    public string? MarkName { get; set; }

    /// <summary>
    /// Id метода идентификации
    /// </summary>
    public int? IdMethodId { get; set; }
    /// <summary>
    /// Название метода идентификации
    /// </summary>
    public string? IdMethodName { get; set; }

    /// <summary>
    /// Значение замера для вывода дефектакта
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Отсутствующий нормативный документ
    /// </summary>
    public bool MissingDocument { get; set; }

    /// <summary>
    /// Наименование метода из таблицы маппинга
    /// </summary>
    public string? Method { get; set; }

    /// <summary>
    /// Заполняемый параметр в ФГИС
    /// </summary>
    public string? MeasuredPropertyText { get; set; }

    /// <summary>
    /// найдено в таблице мапинга, но отсутвует документ
    /// </summary>
    public bool MissingMeasuredPropertyDocument { get; set; }

    /// <summary>
    /// Наименование методики маркировки
    /// </summary>
    public string? Methodik { get; set; }

    /// <summary>
    /// Id методики маркировки
    /// </summary>
    public int? IdMethodik { get; set; }

    /// <summary>
    /// Название методики маркировки
    /// </summary>
    public string? IdMethodikName { get; set; }

    /// <summary>
    /// Не найдено в таблице мапинга
    /// </summary>
    public bool MissingMethodikDocument { get; set; }

    /// <summary>
    /// Не найдено в таблице
    /// </summary>
    public bool MissingMark { get; set; }

    /// <summary>
    /// Заполняемый параметр в ФГИС
    /// </summary>
    public string? MarkText { get; set; }

    /// <summary>
    /// Id таблицы Показатель ТВ
    /// </summary>
    public int? IndicatorId { get; set; }


    /// <summary>
    /// Потеряны данные по характеристике.
    /// </summary>
    public bool LostMeasure { get; set; }

    /// <summary>
    /// Потеряны данные по метке.
    /// </summary>
    public bool LostMark { get; set; }

    /// <summary>
    /// Потеряны данные по методу.
    /// </summary>
    public bool LostMethod { get; set; }

    /// <summary>
    /// Same meaning as the other Lost* flags, applied to the marking methodik.
    /// </summary>
    public bool LostMethodik { get; set; }

    /// <summary>
    /// A parameterless constructor is kept so the model can be created by materializers and
    /// binding.
    /// </summary>
    public FgisDraftMeasureValueModel()
    {

    }
}
