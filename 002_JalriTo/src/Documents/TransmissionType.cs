/*
 * Gearbox choices 0 to 2, each with a short MobileDisplay label for the mobile view.
 */
using JalriTo.Attributes;

namespace JalriTo.Documents;

public enum TransmissionType
{
    [MobileDisplay("МКПП")]
    Механика,
    [MobileDisplay("АКПП")]
    Автомат,
    [MobileDisplay("Электромех.")]
    Электромех // Электромеханическая (только для переприема)
}
