/*
 * Gearbox kinds pinned 0 to 5, where Неизвестно (0) is what an unset field holds.
 */
namespace JalriTo.Vehicle;

/// <summary>Тип коробки передач.</summary>
public enum GearboxKind
{
    Неизвестно = 0,
    Механика = 1,
    Автомат = 2,
    Вариатор = 3,
    Робот = 4,
    Электро = 5
}
