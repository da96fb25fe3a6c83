using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Категории ТС
/// </summary>
public class VehicleCategoryParametersControl : ParametersListControl<VehicleCategoryParameterModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleCategoryParametersControl(BaseRecordFormParametersOptions options) : base(options)
    {

    }
}
