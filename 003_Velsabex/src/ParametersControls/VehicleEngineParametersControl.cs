using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Двигатель ТВ
/// </summary>
public class VehicleEngineParametersControl : ParametersListControl<VehicleEngineParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleEngineParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {

    }
}
