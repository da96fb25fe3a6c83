using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalriTo.Mobile;

/// <summary>
/// Контрольный лист мобильного приложения. Справочные поля — id из
/// справочника; поля RefIdOrText принимают id (JSON-число) либо свой текст (строка).
/// </summary>
public class CreateChecklistRequest
{
    // ---- Справочные поля.
    public int? Line { get; set; }
    public int? Broker { get; set; }
    public int? Brand { get; set; }
    public string? Vin { get; set; }
    public int? EngineType { get; set; }
    public int? WheelFormula { get; set; }
    public int? CylinderArrangement { get; set; }
    public int? EnginePlacement { get; set; }
    public int? EngineTurbo { get; set; }
    public int? ParkingBrake { get; set; }
    public int? Transmission { get; set; }
    public int? BrakeSystem { get; set; }
    /// <summary>Число глушителей.</summary>
    public int? MufflersCount { get; set; }
    public int? HeadlightsType { get; set; }
    /// <summary>
    /// Null and an empty list are distinct when deserialized.
    /// </summary>
    public List<int>? Options { get; set; }

    /// <summary>
    /// Шины: параметры 1–2 и радиус.
    /// </summary>
    public TireDto? FrontTires { get; set; }
    public TireDto? RearTires { get; set; }
    /// <summary>
    /// Число мест по параметрам.
    /// </summary>
    public SeatsDto? SeatsCount { get; set; }
    /// <summary>
    /// Схема мест: id из справочника либо текст схемы.
    /// </summary>
    public RefIdOrText? SeatsScheme { get; set; }

    // ---- Двигатель.
    public string? EngineModel { get; set; }
    /// <summary>
    /// This is a non-nullable bool, so an omitted flag reads as false and cannot be told apart from
    /// an explicit false.
    /// </summary>
    public bool EngineModelNotApplicable { get; set; }
    public string? EngineNumber { get; set; }
    public bool EngineNumberNotApplicable { get; set; }

    // ---- Кузов и показания.
    public RefIdOrText? BodyColor { get; set; }
    /// <summary>Пробег.</summary>
    public int? Mileage { get; set; }
    public decimal? TirePressureFront { get; set; }
    public decimal? TirePressureRear { get; set; }
    public bool EnginePhotoTaken { get; set; }
    public bool ExtraParams { get; set; }

    // ---- Параметры освещения: нижняя и верхняя кромки и прочие измерения.
    public MeasureDto? FrontPlateLower { get; set; }
    public MeasureDto? FrontPlateUpper { get; set; }
    public MeasureDto? RearPlateLower { get; set; }
    public MeasureDto? RearPlateUpper { get; set; }
    public MeasureDto? LowBeamLower { get; set; }
    public MeasureDto? LowBeamUpper { get; set; }
    public MeasureDto? FogFrontLower { get; set; }
    public MeasureDto? FogFrontUpper { get; set; }
    /// <summary>
    /// This is a count carried in a measurement, so Value may hold a whole number here.
    /// </summary>
    public MeasureDto? RearFogCount { get; set; }
    public MeasureDto? FrontFogLower { get; set; }
    public MeasureDto? FrontFogUpper { get; set; }
    public MeasureDto? StopSignalWidthDistance { get; set; }
    public MeasureDto? StopLower { get; set; }
    public MeasureDto? StopUpper { get; set; }
    public MeasureDto? ExtraStop { get; set; }
    public MeasureDto? RearFogLower { get; set; }
    public MeasureDto? RearFogUpper { get; set; }
}

/// <summary>
/// Шины: параметры 1–2 числами, радиус строкой.
/// </summary>
public class TireDto
{
    public int? Param1 { get; set; }
    public int? Param2 { get; set; }
    public string? Radius { get; set; }
}

/// <summary>
/// Число мест параметрами Param1–Param5.
/// </summary>
public class SeatsDto
{
    public int? Param1 { get; set; }
    public int? Param2 { get; set; }
    public int? Param3 { get; set; }
    public int? Param4 { get; set; }
    public int? Param5 { get; set; }
}

/// <summary>
/// Измерение протокола освещения — значение и/или признак «не применимо».
/// </summary>
public class MeasureDto
{
    /// <summary>
    /// Nothing ties the two fields together: a value can arrive with NotApplicable set, or neither
    /// may be given.
    /// </summary>
    public decimal? Value { get; set; }
    public bool NotApplicable { get; set; }
}
