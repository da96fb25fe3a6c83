using JalriTo.Parameters;
using Velsabex.Controls;

namespace Velsabex.ParametersControls;

/// <summary>
/// Control для ввода условно постоянных характеристик чек-листа
/// </summary>
public class DocChecklistConditionsControl : ParametersListControl<DocChecklistConditionModel>
{
    /// <param name="options">Опции компонента параметров расчета</param>
    public DocChecklistConditionsControl(BaseRecordFormParametersOptions options) : base(options)
    {
    }
}
