using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Vehicle;
using Dapper;
using Newtonsoft.Json;

namespace Velsabex.Services;

/// <summary>
/// Сверка вида КПП и привода кузова из справочника с чек-листом и подбор подходящих вариантов кузова
/// той же модели.
/// </summary>
public static class FrameVariantCheck
{
	/// <param name="Fits">Другие варианты кузова модели, которым привод и КПП из чек-листа не противоречат —
	/// в них можно перейти, не меняя ничего в чек-листе.</param>
	/// <param name="Block">Кузов расходится с чек-листом по коду вида КПП или привода.</param>
	public sealed record Verdict(
		FrameValues Current,
		IReadOnlyList<FrameValues> Fits,
		string Mismatch,
		bool Block);

	/// <summary>
	/// Расходится ли кузов с чек-листом и есть ли в справочнике вариант кузова, с которым расхождения нет.
	/// Без конфликта — null.
	/// </summary>
	public static Verdict? Evaluate(
		TransmissionType? kpp,
		DriveType? drive,
		FrameValues? current,
		IEnumerable<FrameValues>? variants)
	{
		// A frame id that the query did not return arrives here as null, and no verdict is
		// produced.
		if (current is null)
		{
			return null;
		}
		// Only a conflict between the checklist and the frame's coded gearbox type or drive sets
		// Block. A conflict found only in the text parameters still yields a verdict, but a
		// non-blocking one.
		bool kppDrive = FrameVariants.MismatchesVariant(kpp, drive, current);

		if (!kppDrive && !FrameVariants.TextConflicts(kpp, drive, current))
		{
			return null;
		}
		// The variant list includes the current frame itself, so it is excluded by Id. Fits are
		// sorted by display name, ignoring case.
		var fits = (variants ?? [ ])
			.Where(v => v.Id != current.Id
			            && !FrameVariants.MismatchesVariant(kpp, drive, v)
			            && !FrameVariants.TextConflicts(kpp, drive, v))
			.OrderBy(v => v.DisplayName, StringComparer.CurrentCultureIgnoreCase)
			.ToList();

		var reasons = new List<string>();
		// When the frame has a gearbox code, only that code is compared. The transmission and
		// gearbox text is consulted only when the code is absent.
		if (current.Kpp is { } currentKpp && kpp is not null && currentKpp != kpp)
		{
			reasons.Add($"тип КПП «{FrameVariants.KppText(currentKpp)}», а в чек-листе «{FrameVariants.KppText(kpp)}»");
		}
		else if (current.Kpp is null && FrameVariants.GearboxConflicts(kpp, current.Transmission, current.Gearbox))
		{
			reasons.Add($"трансмиссия «{Text(current.Transmission)}», коробка передач «{Text(current.Gearbox)}», " +
			            $"а в чек-листе тип КПП «{FrameVariants.KppText(kpp)}»");
		}

		if (current.Drive is { } drv && drive is not null && drv != drive)
		{
			reasons.Add($"привод «{FrameVariants.DriveText(current.Drive)}», а в чек-листе «{FrameVariants.DriveText(drive)}»");
		}
		else if (current.Drive is null && FrameVariants.DriveConflicts(drive, current.Layout))
		{
			reasons.Add($"схема компоновки «{Text(current.Layout)}», а в чек-листе привод «{FrameVariants.DriveText(drive)}»");
		}

		// Mismatch can be empty if the conflict was detected but none of the branches above
		// produced a reason.
		return new Verdict(current, fits, string.Join("; ", reasons), kppDrive);
	}

	/// <summary>
	/// Текст всплывающего окна
	/// </summary>
	public static string Message(Verdict verdict)
	{
		string lead = $"Кузов «{verdict.Current.DisplayName}» в справочнике: {verdict.Mismatch}.";
		string tail = verdict.Fits.Count > 0
			? " Выберите подходящий вариант кузова: " +
			  string.Join(", ", verdict.Fits.Select(f => $"«{f.DisplayName}» (#{f.Id})")) + "."
			: " Подходящего варианта кузова в справочнике нет. Если машина действительно такая, заведите " +
			  "вариант: «Каталог ТС» → «Кузова» → «Создать вариант кузова», — или исправьте чек-лист.";

		// For a non-blocking verdict, the message also says that this frame's values will go into
		// the documents.
		return verdict.Block ? lead + tail : lead + " В документы пойдут значения этого кузова." + tail;
	}

	/// <summary>
	/// Сверка чек-листа с кузовом из справочника и его вариантами той же модели, категории и двигателя.
	/// Без кузова или без вида КПП и привода в чек-листе — null.
	/// </summary>
	public static async Task<Verdict?> EvaluateAsync(DocChecklistModel? checklist, IDbTransaction? transaction = null)
	{
		// Both a null checklist and a FrameId that is null or not positive return null.
		if (checklist?.FrameId is not > 0)
		{
			return null;
		}
		// With neither gearbox type nor drive in the checklist there is nothing to compare.
		if (checklist.TransmissionType is null && checklist.DriveType is null)
		{
			return null;
		}
		const string Sql = @"
SELECT f.Id, f.[Name], f.TransmissionType AS Kpp, f.DriveType AS Drive,
       (SELECT v.[Value] FROM dbo.vehicle_frames_parameters v JOIN dbo.parameters p ON p.Id = v.ParameterId
         WHERE v.MasterId = f.Id AND p.Tag = N'v_transmission') AS Transmission,
       (SELECT v.[Value] FROM dbo.vehicle_frames_parameters v JOIN dbo.parameters p ON p.Id = v.ParameterId
         WHERE v.MasterId = f.Id AND p.Tag = N'v_gearbox') AS Gearbox,
       (SELECT v.[Value] FROM dbo.vehicle_frames_parameters v JOIN dbo.parameters p ON p.Id = v.ParameterId
         WHERE v.MasterId = f.Id AND p.Tag = N'v_layout') AS Layout
  FROM dbo.vehicle_frames f
  JOIN dbo.vehicle_frames cur ON cur.Id = @frameId
 WHERE f.ModelId = cur.ModelId AND LTRIM(RTRIM(f.[Name])) = LTRIM(RTRIM(cur.[Name]))
   -- вариант — та же категория и двигатель (так его заводит «Создать вариант кузова»); старые двойники с
   -- другой категорией или двигателем в подсказку не попадают — выбор их сменил бы категорию машины
   AND f.CategoryId = cur.CategoryId AND ISNULL(f.EngineId, -1) = ISNULL(cur.EngineId, -1)";

		// The caller's transaction connection is reused when present, so uncommitted frame changes
		// are visible. Otherwise a separate connection is opened.
		IEnumerable<Row> rows = transaction is not null && transaction.Connection is not null
			? await transaction.Connection.QueryAsync<Row>(Sql, new { checklist.FrameId }, transaction)
			: await QueryWithOwnConnectionAsync(Sql, checklist.FrameId);

		// Codes not defined in the enums become null, so the comparison falls back to the text
		// parameters, as if no code were set.
		var variants = rows.Select(r => new FrameValues(
			r.Id, r.Name,
			r.Kpp is { } k && Enum.IsDefined(typeof(TransmissionType), k) ? (TransmissionType)k : null,
			r.Drive is { } d && Enum.IsDefined(typeof(DriveType), d) ? (DriveType)d : null,
			r.Transmission, r.Gearbox, r.Layout)).ToList();

		var current = variants.FirstOrDefault(v => v.Id == checklist.FrameId);
		return Evaluate(checklist.TransmissionType, checklist.DriveType, current, variants);
	}

	private static async Task<IEnumerable<Row>> QueryWithOwnConnectionAsync(string sql, int? frameId)
	{
		using var connection = new SqlConnection(Program.LocalSettings.ConnectionString);
		return await connection.QueryAsync<Row>(sql, new { frameId });
	}

	/// <summary>
	/// Текстовое значение параметра кузова для сообщения: строка из JSON в одну строку, пустое — «-»
	/// </summary>
	private static string Text(string? value)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			return "-";
		}

		// Parameter values are normally JSON strings. Text that is not valid JSON is used as is,
		// with only the surrounding quotes stripped.
		string text;
		try
		{
			text = JsonConvert.DeserializeObject<string>(value) ?? "";
		}
		catch (JsonException)
		{
			text = value.Trim('"');
		}
		// Line breaks are collapsed to single spaces. For example, "5-ступ.\r\n механика" becomes
		// "5-ступ. механика". A value that is empty after this yields "-".
		text = string.Join(" ", text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
		return text.Length > 0 ? text : "-";
	}

	private sealed class Row
	{
		public int Id { get; set; }
		public string? Name { get; set; }
		public int? Kpp { get; set; }
		public int? Drive { get; set; }
		public string? Transmission { get; set; }
		public string? Gearbox { get; set; }
		public string? Layout { get; set; }
	}
}
