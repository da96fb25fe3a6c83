namespace JalriTo.Parameters;

/// <summary>
/// Теги характеристик (Parameters.Tag), используемые кодом для анализа значений и заполнения карточек.
/// </summary>
public static class ParameterTags
{
    /// <summary>
    /// Цвет кузова.
    /// </summary>
    public const string BodyColor = "v_body_color";

    /// <summary>
    /// Схема расположения пассажирских мест: передние/задние ряды кресел.
    /// </summary>
    public const string SeatsScheme = "v_seats_front_rear";
}
