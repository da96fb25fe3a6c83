using System.Data;
using System.Data.SqlClient;
using JalriTo;
using JalriTo.Documents;
using Dapper;
using static Velsabex.Program;

namespace Velsabex.Services;

/// <summary>
/// Расчёт требуемого количества грузов для чек-листа и синхронизация
/// doc_checklists_loads с требуемым количеством.
/// Для категории N1 к базовому количеству добавляется количество грузов, покрывающее разницу
/// между заданным процентом от максимальной массы и массой в снаряжённом состоянии
/// (параметры — первая запись sys_options).
/// </summary>
public static class ChecklistLoads
{
	/// <summary>
	/// Базовое количество грузов для любого чек-листа.
	/// </summary>
	public const int DriverLoads = 3;

	/// <summary>
	/// Требуемое количество грузов: базовое количество, а для категории N1 с известными массами
	/// дополнительно — округлённое вверх количество грузов на недостающую массу.
	/// </summary>
	public static int Required(
		string? categoryCode, int? maxWeight, int? equipedWeight, int loadWeightKg, int loadPercentN1)
	{
		var needed = DriverLoads;

		// If either mass is missing or zero, or the load weight is unset (0 from missing
		// sys_options), only the base count is returned, which also avoids dividing by zero.
		if (IsN1(categoryCode) && maxWeight is > 0 && equipedWeight is > 0 && loadWeightKg > 0)
		{
			// Example: max 3000, percent 80, equipped 2000, load 20 kg gives surplus 400, so 20
			// extra loads and 23 in all. The division is floating point, so an integer percent
			// still keeps fractions.
			var surplus = maxWeight.Value * loadPercentN1 / 100.0 - equipedWeight.Value;

			if (surplus > 0)
				needed += (int)Math.Ceiling(surplus / loadWeightKg);
		}

		return needed;
	}

	/// <summary>N1 написанная русской буквой «Н» тоже N1.</summary>
	public static bool IsN1(string? categoryCode) =>
		categoryCode?.Trim().ToUpperInvariant().Replace('Н', 'N') == "N1";

	/// <summary>
	/// План синхронизации состава: лишние строки (с наибольшим Id) уходят, недостающее добирается из доступных грузов.
	/// </summary>
	public static (List<int> removeRowIds, List<int> addGaugeIds) Plan(
		IReadOnlyCollection<(int rowId, int gaugeId)> existing, IEnumerable<int> available, int required)
	{
		// Rows are removed newest-first (largest Id), so the earliest assigned loads are kept.
		var removeRowIds = existing.OrderByDescending(e => e.rowId)
			.Take(Math.Max(0, existing.Count - required))
			.Select(e => e.rowId)
			.ToList();

		var present = existing.Select(e => e.gaugeId).ToHashSet();

		// Gauges already on the checklist are skipped, so the same gauge is never added twice. If
		// too few are available, fewer than required are added and the returned count shows the
		// shortfall.
		var addGaugeIds = available.Where(g => !present.Contains(g))
			.Take(Math.Max(0, required - existing.Count))
			.ToList();

		return (removeRowIds, addGaugeIds);
	}

	/// <summary>
	/// Синхронизация состава с потребностью. Если заявка не передана, берётся заявка чек-листа;
	/// без транзакции открывается собственное подключение.
	/// Возвращает (требуется, стало в ведомости).
	/// </summary>
	public static async Task<(int required, int count)> SyncAsync(int checklistId, DocClaimModel? claim,
		IDbTransaction? transaction)
	{
		var own = transaction?.Connection == null;
		// Own connection only without a transaction; a borrowed connection is never disposed here.
		var db = own ? new SqlConnection(LocalSettings.ConnectionString) : (SqlConnection)transaction!.Connection!;

		try
		{
			// A claim linked to a header is preferred, then the newest by date and Id.
			claim ??= await db.QueryFirstOrDefaultAsync<DocClaimModel>("""
				SELECT TOP 1 Id, CategoryId, MaxWeight, EquipedWeight
				  FROM doc_claims
				  WHERE CheckListId = @checklistId
				  ORDER BY CASE WHEN HeaderId > 0 THEN 0 ELSE 1 END, Dated DESC, Id DESC
				""", new { checklistId }, transaction);

			// The frame's category wins when a frame is set; otherwise the claim's category is
			// used. If no checklist row exists, the default tuple gives LaneId 0 and a null
			// category.
			var checklist = await db.QueryFirstOrDefaultAsync<(int LaneId, string? CategoryCode)>("""
				SELECT c.LaboratoryLaneId,
				       CASE WHEN c.FrameId > 0 THEN fc.Code ELSE cc.Code END AS CategoryCode
				  FROM doc_checklists c
				  LEFT JOIN vehicle_frames f ON f.Id = c.FrameId
				  LEFT JOIN vehicle_categories fc ON fc.Id = f.CategoryId
				  LEFT JOIN vehicle_categories cc ON cc.Id = @claimCategoryId
				  WHERE c.Id = @checklistId
				""", new { checklistId, claimCategoryId = claim?.CategoryId }, transaction);

			var options = await db.QueryFirstOrDefaultAsync<SysOptionModel>(
				"SELECT TOP 1 LoadWeightKg, LoadPercentN1 FROM sys_options ORDER BY Id", null, transaction);

			var required = Required(checklist.CategoryCode, claim?.MaxWeight, claim?.EquipedWeight,
				options?.LoadWeightKg ?? 0, options?.LoadPercentN1 ?? 0);

			var existing = (await db.QueryAsync<(int rowId, int gaugeId)>(
				"SELECT Id, GaugeId FROM doc_checklists_loads WHERE ChecklistId = @checklistId",
				new { checklistId }, transaction)).ToList();

			// доступные грузы запрашиваются только при недостаче до требуемого
			var available = existing.Count < required
				? await AvailableAsync(db, checklist.LaneId, transaction)
				: [];

			var (removeRowIds, addGaugeIds) = Plan(existing, available, required);

			if (removeRowIds.Count > 0)
				await db.ExecuteAsync("DELETE FROM doc_checklists_loads WHERE Id IN @removeRowIds",
					new { removeRowIds }, transaction);

			foreach (var gaugeId in addGaugeIds)
				await db.ExecuteAsync("INSERT INTO doc_checklists_loads (ChecklistId, GaugeId) VALUES (@checklistId, @gaugeId)",
					new { checklistId, gaugeId }, transaction);

			// The count is computed, not re-read: existing minus removed plus added.
			return (required, existing.Count - removeRowIds.Count + addGaugeIds.Count);
		}
		finally
		{
			if (own)
				await db.DisposeAsync();
		}
	}

	/// <summary>
	/// Активные грузы (gauges.IsLoad), привязанные к линиям того же адреса, что и линия чек-листа;
	/// сначала — привязанные к самой линии.
	/// </summary>
	public static async Task<List<int>> AvailableAsync(SqlConnection db, int laneId, IDbTransaction? transaction) =>
		[.. await db.QueryAsync<int>("""
			SELECT g.Id
			  FROM gauges g
			  JOIN gauges_lanes gl ON gl.GaugeId = g.Id
			  JOIN laboratory_lanes ll ON ll.Id = gl.LaboratoryLaneId
			  WHERE g.IsLoad = 1 AND g.IsActive = 1
			    AND ll.LaboratoryAddressId =
			        (SELECT LaboratoryAddressId FROM laboratory_lanes WHERE Id = @laneId)
			  GROUP BY g.Id
			  ORDER BY MIN(CASE WHEN gl.LaboratoryLaneId = @laneId THEN 0 ELSE 1 END), g.Id
			""", new { laneId }, transaction)];
}
