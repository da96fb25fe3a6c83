using JalriTo.Parameters;
using Velsabex.Controls;

namespace Velsabex.ParametersControls;

/// <summary>
/// Control для ввода параметров брокера
/// </summary>
public class BrokerParametersControl : ParametersListControl<BrokerParameterModel>
{
    /// <param name="options">Опции компонента параметров расчета</param>
    public BrokerParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {
    }
}
