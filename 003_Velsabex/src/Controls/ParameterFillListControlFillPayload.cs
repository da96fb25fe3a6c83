using JalriTo.Parameters;

namespace Velsabex.Controls;

/// <summary>
/// Опциональный контекст при вызове <c>FillParametersData</c>: дата для фоновых запросов и предзагруженный параметр.
/// </summary>
public class ParameterFillListControlFillPayload {
    /// <summary>
    /// When null, no date is passed along to the background queries.
    /// </summary>
    public DateTime? Dated { get; set; }
    public ParameterView? ParameterView { get; set; }
}
