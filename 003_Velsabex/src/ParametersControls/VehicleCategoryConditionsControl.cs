using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using System.Security.Policy;
using System.Windows.Forms;

using Velsabex.Controls;
using JalriTo.Parameters;

namespace Velsabex.ParametersControls;


/// <summary>
/// Control для ввода параметров для Категории ТС по условиям
/// </summary>
public class VehicleCategoryConditionsControl : ParametersListControl<VehicleCategoryConditionModel>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="options">Опции компонента параметров расчета</param>
    public VehicleCategoryConditionsControl(BaseRecordFormParametersOptions options) : base(options)
    {
        // The ClaimType column is shown in addition to the base fields.
        VisibleFields.Add(nameof(VehicleCategoryConditionModel.ClaimType));
    }
}
