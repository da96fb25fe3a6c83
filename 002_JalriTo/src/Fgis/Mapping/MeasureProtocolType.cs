namespace JalriTo.Fgis.Mapping;

/// <summary>
/// Все = 0 stands for both protocol kinds, and ПИ and ПТЭ select one.
/// </summary>
public enum MeasureProtocolType
{
    Все,
    ПИ,
    ПТЭ
}
