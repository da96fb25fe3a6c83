namespace JalriTo.Parameters;

/// <summary>
/// Протоколы = 0 and Бланки = 1.
/// </summary>
public enum UsageType
{
    /// <summary>
    /// Тип, при котором данные будут использованы в протоколах/задание на испытания.
    /// </summary>
    Протоколы,
    Бланки,

    DocBlankIncome = Бланки
}
