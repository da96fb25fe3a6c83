using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Назтание ТС
/// </summary>
public class VehicleFrameParametersControl : ParametersListControl<VehicleFrameParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleFrameParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {

    }
}
