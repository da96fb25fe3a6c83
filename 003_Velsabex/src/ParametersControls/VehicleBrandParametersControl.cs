using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Марки ТВ
/// </summary>
public class VehicleBrandParametersControl : ParametersListControl<VehicleBrandParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleBrandParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {

    }
}
