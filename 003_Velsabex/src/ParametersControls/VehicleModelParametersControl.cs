using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Модель ТВ
/// </summary>
public class VehicleModelParametersControl : ParametersListControl<VehicleModelParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleModelParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {

    }
}
