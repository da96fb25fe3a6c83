/*
 * CRUD service for staff plan entries, which link a staff member to a position, an optional
 * laboratory lane, a validity period and optional claim types. Insert and update first check that
 * the staff member exists and that a given lane belongs to the same laboratory. Reads fill
 * ClaimTypesName from the comma-separated codes, using a lookup built once from ClaimType in the
 * constructor. Three raw queries list entries valid on a date for the laboratory of a lane,
 * differing in lane filtering, ordering and claim type filtering.
 */
using Velsabex.Services.Interfaces;

using JalriTo.Laboratory;
using JalriTo.Parameters;

using JalriTo;
using Velsabex.Utils;

using Dapper;

using System.Data;
using System.Data.SqlClient;

namespace Velsabex.Services;

public class StaffPlanService : BaseCrudService<StaffPlanModel>, IStaffPlanService
{
    public StaffPlanService()
    {
        // Id and Code are the enum's integer value and Name its display name; Distinct collapses
        // enum names that share a value.
        _claimTypes = Enum.GetValues(typeof(ClaimType)).Cast<ClaimType>().Distinct().Select(e => new CodeNameModel
        {
            Id = Convert.ToInt32(e),
            Code = Convert.ToInt32(e).ToString(),
            Name = e.GetDisplayName()
        }).ToList();
    }

    private string GetClaimTypeNames(string claimTypes)
    {
        if (string.IsNullOrWhiteSpace(claimTypes))
            return string.Empty;

        // Empty pieces and spaces are dropped, so "1, 3,," yields "1" and "3"; a non-numeric piece
        // makes Convert.ToInt32 throw.
        string[] ct = claimTypes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Names follow _claimTypes order, which is Enum.GetValues order, not the order in the
        // string; unknown codes are skipped and names are joined with a bare comma.
        return string.Join(',', _claimTypes.Where(w => ct.Any(a => Convert.ToInt32(a) == w.Id)).Select(s => s.Name));
    }

    private async Task CheckAsync(StaffPlanModel payload)
    {
        // The staff member must exist in every case; the lane is checked only when one is set.
        StaffModel staff = await UiExts.GetCrudService<StaffModel>().GetAsync(payload.StaffId);
        if (staff == null)
            throw new Exception($"Не существует сотрудника #{payload.StaffId}");

        if (payload.LaboratoryLaneId == null)
            return;

        LaboratoryLaneModel lane = await UiExts.GetCrudService<LaboratoryLaneModel>().GetAsync(payload.LaboratoryLaneId.Value);
        if (lane == null)
            throw new Exception($"Не существует линии лаборатории #{payload.LaboratoryLaneId.Value}");

        LaboratoryAddressModel addr = await UiExts.GetCrudService<LaboratoryAddressModel>().GetAsync(lane.LaboratoryAddressId);

        // The staff member's laboratory must match the laboratory of the lane's address, reached
        // through LaboratoryAddressId.
        if (staff.LaboratoryId != addr.LaboratoryId)
            throw new Exception($"Сотрудник и линия из разных лабораторий");
    }

    public override async Task<int> InsertAsync(StaffPlanModel payload, IDbTransaction? transaction = null)
    {
        // Validation runs first, so an invalid payload throws before anything is written.
        await CheckAsync(payload);
        return await base.InsertAsync(payload, transaction);
    }

    public override async Task<bool> UpdateAsync(StaffPlanModel payload, IDbTransaction? transaction = null)
    {
        await CheckAsync(payload);
        return await base.UpdateAsync(payload, transaction);
    }

    public override async Task<StaffPlanModel?> GetAsync(int id, IDbTransaction? transaction = null)
    {
        var model = await base.GetAsync(id, transaction);

        // Blank codes leave ClaimTypesName as loaded, whereas GetListAsync sets it to an empty
        // string.
        if (model?.ClaimTypes != null && !string.IsNullOrWhiteSpace(model.ClaimTypes))
            model.ClaimTypesName = GetClaimTypeNames(model.ClaimTypes);

        return model;
    }

    public override async Task<List<StaffPlanModel>> GetListAsync(string? conditions = null, object? parameters = null, IDbTransaction? transaction = null,
        string? orderBy = null, bool useView = true, int? page = null, int? rows = null)
    {
        var collection = await base.GetListAsync(conditions, parameters, transaction, orderBy, useView, page, rows);

        if ((collection != null) && collection.Count > 0)
            foreach (var m in collection)
            {
                // Every row is filled, including rows with blank codes, which get an empty name.
                m.ClaimTypesName = GetClaimTypeNames(m.ClaimTypes);
            }

        return collection;
    }

    const string StaffPlanSelectSql = """
            SELECT sp.StaffType,
                   pos.[Name] AS Position,
                   pos.NameRod AS PositionRod,
                   sp.StaffId,
                   s.NameFull,
                   s.NameShort,
                   s.NameRod,
                   s.NameShortRod,
                   sp.PositionId,
                   sp.LaboratoryLaneId,
                   sp.Start,
                   sp.Expired,
                   sp.Sort
            FROM staff_plan sp
                 INNER JOIN staff_positions pos ON pos.Id = sp.PositionId
                 INNER JOIN staff s ON s.Id = sp.StaffId
                 INNER JOIN laboratory_lanes ll ON ll.Id = @laboratoryLaneId
                 INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
            WHERE s.LaboratoryId = la.LaboratoryId
                  AND (sp.LaboratoryLaneId IS NULL OR sp.LaboratoryLaneId = @laboratoryLaneId)
                  AND @dated BETWEEN sp.Start
                         AND ISNULL(sp.Expired, CONVERT(DATE, '9999-12-31', 120))
            """;

    public async Task<List<StaffPlanNames>> GetStaffPlanNamesForLaboratoryAsync(int laboratoryLaneId, DateTime dated)
    {
        await using SqlConnection connection = new(Program.LocalSettings.ConnectionString);
        // Uses the query below, which also returns entries bound to other lanes of the same
        // laboratory; an unknown lane Id matches no row in the inner join, giving an empty list.
        var result = await connection.QueryAsync<StaffPlanNames>(StaffPlanLaboratorySelectSql, new
        {
            laboratoryLaneId,
            dated
        });
        return result.ToList();
    }

    /// <summary>
    /// Differs from the lane-filtered query by not filtering on lane; ORDER BY ranks this lane 0,
    /// laboratory-wide 1 and other lanes 2, then Sort, NameFull and lane Id.
    /// </summary>
    const string StaffPlanLaboratorySelectSql = """
            SELECT sp.StaffType,
                   pos.[Name] AS Position,
                   pos.NameRod AS PositionRod,
                   sp.StaffId,
                   s.NameFull,
                   s.NameShort,
                   s.NameRod,
                   s.NameShortRod,
                   sp.PositionId,
                   sp.LaboratoryLaneId,
                   sp.Start,
                   sp.Expired,
                   sp.Sort
            FROM staff_plan sp
                 INNER JOIN staff_positions pos ON pos.Id = sp.PositionId
                 INNER JOIN staff s ON s.Id = sp.StaffId
                 INNER JOIN laboratory_lanes ll ON ll.Id = @laboratoryLaneId
                 INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
            WHERE s.LaboratoryId = la.LaboratoryId
                  AND @dated BETWEEN sp.Start
                         AND ISNULL(sp.Expired, CONVERT(DATE, '9999-12-31', 120))
            ORDER BY CASE WHEN sp.LaboratoryLaneId = @laboratoryLaneId THEN 0
                          WHEN sp.LaboratoryLaneId IS NULL THEN 1 ELSE 2 END,
                     sp.Sort, s.NameFull, sp.LaboratoryLaneId
            """;

    public async Task<List<StaffPlanNames>> GetStaffPlanNamesAsync(int laboratoryLaneId, DateTime dated)
    {
        await using SqlConnection connection = new(Program.LocalSettings.ConnectionString);
        // Same filter as StaffPlanSelectSql, ordered by Sort, then NameFull.
        const string query = """
            SELECT sp.StaffType,
                   pos.[Name] AS Position,
                   pos.NameRod AS PositionRod,
                   sp.StaffId,
                   s.NameFull,
                   s.NameShort,
                   s.NameRod,
                   s.NameShortRod,
                   sp.PositionId,
                   sp.LaboratoryLaneId,
                   sp.Start,
                   sp.Expired,
                   sp.Sort
            FROM staff_plan sp
                 INNER JOIN staff_positions pos ON pos.Id = sp.PositionId
                 INNER JOIN staff s ON s.Id = sp.StaffId
                 INNER JOIN laboratory_lanes ll ON ll.Id = @laboratoryLaneId
                 INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
            WHERE s.LaboratoryId = la.LaboratoryId
                  AND (sp.LaboratoryLaneId IS NULL OR sp.LaboratoryLaneId = @laboratoryLaneId)
                  AND @dated BETWEEN sp.Start
                         AND ISNULL(sp.Expired, CONVERT(DATE, '9999-12-31', 120)) ORDER BY sp.Sort, s.NameFull
            """;
        var result = await connection.QueryAsync<StaffPlanNames>(query, new { laboratoryLaneId, dated });
        return result.ToList();
    }

    public async Task<List<StaffPlanNames>> GetStaffPlanNamesAsync(int laboratoryLaneId, DateTime dated, ClaimType claimType)
    {
        await using SqlConnection connection = new(Program.LocalSettings.ConnectionString);

        // Adds a claim type filter: blank ClaimTypes matches every type; otherwise "1,3" is
        // wrapped into the JSON array "[1,3]", read with OPENJSON and compared as INT, so claim
        // type 3 matches.
        const string query = """
            SELECT sp.StaffType,
                   pos.[Name] AS Position,
                   pos.NameRod AS PositionRod,
                   sp.StaffId,
                   s.NameFull,
                   s.NameShort,
                   s.NameRod,
                   s.NameShortRod,
                   sp.PositionId,
                   sp.LaboratoryLaneId,
                   sp.Start,
                   sp.Expired,
                   sp.Sort
            FROM staff_plan sp
                 INNER JOIN staff_positions pos ON pos.Id = sp.PositionId
                 INNER JOIN staff s ON s.Id = sp.StaffId
                 INNER JOIN laboratory_lanes ll ON ll.Id = @laboratoryLaneId
                 INNER JOIN laboratories_address la ON la.Id = ll.LaboratoryAddressId
            WHERE s.LaboratoryId = la.LaboratoryId
                  AND (sp.LaboratoryLaneId IS NULL OR sp.LaboratoryLaneId = @laboratoryLaneId)
                  AND @dated BETWEEN sp.Start
                         AND ISNULL(sp.Expired, CONVERT(DATE, '9999-12-31', 120))
                  AND (ISNULL(TRIM(sp.ClaimTypes), '') = '' OR EXISTS (
                        SELECT NULL FROM OPENJSON(CONCAT('[', sp.ClaimTypes, ']'))
                        WHERE CAST([value] AS INT) = @claimType))
                ORDER BY sp.Sort, s.NameFull
            """;
        // Dapper passes the enum as its underlying integer, which the INT comparison expects.
        var result = await connection.QueryAsync<StaffPlanNames>(query, new
        {
            laboratoryLaneId,
            dated,
            claimType
        });
        return result.ToList();
    }

    /// <summary>
    /// Built in the constructor and read by GetClaimTypeNames to turn codes into display names.
    /// </summary>
    private readonly List<CodeNameModel> _claimTypes;
}
