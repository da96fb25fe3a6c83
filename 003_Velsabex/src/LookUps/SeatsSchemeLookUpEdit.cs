using JalriTo.Parameters;

namespace Velsabex.LookUps;

/// <summary>
/// Редактор выбора схемы посадочных мест (значения параметра v_seats_front_rear).
/// </summary>
public class SeatsSchemeLookUpEdit : BaseComboValueLookUpEdit
{
    public SeatsSchemeLookUpEdit() : base(ParameterTags.SeatsScheme)
    {
    }
}
