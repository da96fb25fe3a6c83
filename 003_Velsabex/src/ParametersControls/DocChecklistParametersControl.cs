using JalriTo.Parameters;
using Velsabex.Controls;

namespace Velsabex.ParametersControls;

/// <summary>
/// Control для ввода изменяемых характеристик чек-листа
/// </summary>
public class DocChecklistParametersControl : ParametersListControl<DocChecklistParameterModel>
{
    /// <param name="options">Опции компонента параметров расчета</param>
    public DocChecklistParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {
    }
}
