using JalriTo.Parameters;

namespace Velsabex.Services.Interfaces;

/// <summary>
/// Хост для ParametersValuesRulesService.ExecuteAsync.
/// Предоставляет метаданные и источник параметров без привязки к конкретному контролу.
/// </summary>
public interface IParametersValuesHost
{
    /// <summary>
    /// Список сущностей параметров (BaseEntityParameterModel).
    /// </summary>
    IReadOnlyList<BaseEntityParameterModel> ParameterRows { get; }

    /// <summary>
    /// Обновляет ParameterRows из источника данных (опционально).
    /// </summary>
    void RefreshRows();

    /// <summary>
    /// Сортирует параметры так, чтобы незаполненные шли вначале.
    /// </summary>
    void SortUnfilledFirst(IReadOnlyDictionary<int, int> indicatorOrder);

    /// <summary>
    /// Маппинг ParameterId -> отображаемое имя параметра (после заполнения берём Parameters[index].DisplayText).
    /// </summary>
    IReadOnlyDictionary<int, string> ParameterDisplayNames { get; set; }  
    /// <summary>
    /// Маппинг ParameterId -> полный контекст (ГОСТ > пункт > показатель > параметр) для всплывающей подсказки. При наведении показывается «Разрешить редактирование».
    /// </summary>
    IReadOnlyDictionary<int, string> ParameterContextPaths { get; set; }
    /// <summary>
    /// Controls whether unfilled parameter rows are highlighted.
    /// </summary>
    bool HighlightUnfilledRows { get; set; }
    /// <summary>
    /// Действие по кнопке «Заполнить» (опционально).
    /// </summary>
    Func<Task> FillButtonAction { get; set; }   
    /// <summary>
    /// Получает список моделей для фильтрации при редактировании одного параметра (bool, MeasureValues), вызов ParametersListControl.FillAsync.
    /// </summary>
    Func<List<ParameterModel>, Task<List<ParameterModel>?>> FillParametersFilter { get; set; }
}
