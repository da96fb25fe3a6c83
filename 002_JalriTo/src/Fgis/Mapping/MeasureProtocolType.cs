namespace JalriTo.Fgis.Mapping;

/// <summary>
/// Все = 0 stands for both protocol kinds, and ПИ and ПТЭ select one.
/// </summary>
public enum MeasureProtocolType
{
    Все,
    ПИ,
    ПТЭ,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    [Display(Name = "Все")]
    УниверсальИндикатор = Все,
    Both = Все,
    TestProtocol = ПТЭ,
    Test = ПТЭ,
    ProtocolOfMeasurement = ПИ
}
