using JalriTo;
using JalriTo.Laboratory;

namespace Velsabex.Services;

public static class StaffPositionResolver {
    /// <summary>
    /// Должность сотрудника в плане для чек-листа.
    /// В плане принадлежность сотруднику задается двумя независимыми полями:
    ///   • StaffId           — сотрудник, кто физически работает;
    ///   • LaboratoryLaneId  — линия (для ИТ) или категория ТС (для эксперта),
    ///                         на которую действует запись в плане.
    /// Это не обязательно одна и та же строка plan-day: один и тот же сотрудник
    /// (например, эксперт без конкретной линии за день) может закрывать
    /// несколько линий и категорий. Поэтому сначала берётся запись с той же линией
    /// или без линии, а при её отсутствии — запись с другой линией.
    /// </summary>
    public static Selection? Find(
        IEnumerable<StaffPlanNames> plan,
        int? staffId,
        StaffPlanType staffType,
        int checklistLaneId)
    {
        // Without a staff member there is nothing to look up, so no plan row is chosen.
        if (staffId == null) {
            return null;
        }

        // Materialised once because both passes below filter the same rows.
        List<StaffPlanNames> matching = [.. plan
            .Where(p => p.StaffId == staffId && p.StaffType == staffType)];

        // Rows on the checklist's own lane sort before rows with no lane; ties fall to Sort, then
        // short name, then lane id, so the pick is stable.
        StaffPlanNames? sameLine = matching
            .Where(p => p.LaboratoryLaneId == null || p.LaboratoryLaneId == checklistLaneId)
            .OrderBy(p => p.LaboratoryLaneId == checklistLaneId ? 0 : 1)
            .ThenBy(p => p.Sort)
            .ThenBy(p => p.NameShort, StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => p.LaboratoryLaneId)
            .FirstOrDefault();

        if (sameLine != null) {
            return new Selection(sameLine, FromOtherLine: false);
        }

        // Reached only when no same-lane or lane-less row exists; FromOtherLine tells the caller
        // the row came from another lane.
        StaffPlanNames? otherLine = matching
            .Where(p => p.LaboratoryLaneId != null && p.LaboratoryLaneId != checklistLaneId)
            .OrderBy(p => p.Sort)
            .ThenBy(p => p.NameShort, StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => p.LaboratoryLaneId)
            .FirstOrDefault();

        return otherLine == null ? null : new Selection(otherLine, FromOtherLine: true);
    }

    /// <summary>
    /// FromOtherLine is true only when the row is taken from another lane.
    /// </summary>
    public sealed record Selection(StaffPlanNames Row, bool FromOtherLine);
}
