/*
 * Defines the four gauge-check states, each with an id matching the StateId values the report
 * query computes, a display name and a highlight color.
 */
namespace Velsabex.Reports.QueryReports.GaugeChecksQueryReport;

public static class GaugeCheckStates
{
    public const int InForce = 0;
    public const int Expiring = 1;
    public const int Overdue = 2;
    public const int NoCheck = 3;

    public record State(int Id, string Name, Color Color);

    public static readonly IReadOnlyList<State> All =
    [
        new(InForce, "В силе", Color.FromArgb(198, 239, 206)),
        new(Expiring, "Истекает", Color.FromArgb(255, 235, 156)),
        new(Overdue, "Просрочена", Color.FromArgb(255, 199, 206)),
        new(NoCheck, "Нет поверки", Color.FromArgb(217, 217, 217))
    ];

    /// <summary>
    /// An unknown id falls back to the first entry, so Get(7) returns the in-force state.
    /// </summary>
    public static State Get(int id) => All.FirstOrDefault(s => s.Id == id) ?? All[0];
}
