using Velsabex.Forms.Documents;
using JalriTo.Documents;
using JalriTo.Mobile;

namespace Velsabex.Services;

/// <summary>
/// Проверка массы в заявке: разрешённая максимальная масса (РММ) должна превышать массу
/// в снаряжённом состоянии не меньше чем на 68 кг на каждое место для сидения, кроме
/// водительского места.
/// </summary>
public static class ClaimMassCheck
{
	/// <summary>Запас массы на каждое место для сидения, кроме водительского, кг.</summary>
	public const int KgPerPassenger = 68;

	/// <summary>РММ, начиная с которой выдаётся замечание, кг.</summary>
	public const int HeavyMaxWeight = 3500;

	public static bool IsM1(string? categoryCode) =>
		categoryCode?.Trim().ToUpperInvariant().Replace('М', 'M') == "M1";

	/// <summary>
	/// Количество мест ТС из схемы мест чек-листа (SeatsScheme) либо — если схемы нет — из SeatsCount.
	/// </summary>
	public static int? Seats(DocChecklistModel? checklist)
	{
		if (checklist == null)
			return null;

		var total = SeatsRows.Total(checklist.SeatsScheme);
		// A scheme total is used only if it is positive and fits in int; otherwise the fallback is
		// SeatsCount, which may itself be null.
		return total is > 0 and <= int.MaxValue ? (int)total.Value : checklist.SeatsCount;
	}

	/// <summary>Ошибки проверки массы — пустой список, если формула соблюдена.</summary>
	public static List<string> Errors(DocClaimModel claim, int? seats)
	{
		var errors = new List<string>();

		if (claim.MaxWeight is null or <= 0)
			errors.Add("В заявке не указана технически допустимая максимальная масса (РММ)");

		if (claim.EquipedWeight is null or <= 0)
			errors.Add("В заявке не указана масса в снаряжённом состоянии");

		if (seats is null or <= 0)
			errors.Add("Количество мест неизвестно: в чек-листе нет схемы мест");

		// The formula runs only when all three inputs are known and positive; otherwise just the
		// missing-data errors are returned.
		if (errors.Count > 0)
			return errors;

		var rmm = claim.MaxWeight!.Value;
		var mcc = claim.EquipedWeight!.Value;
		// The driver's seat is excluded: 5 seats gives 68 × 4 = 272 kg.
		var needed = KgPerPassenger * (seats!.Value - 1);

		if (needed > rmm - mcc)
			errors.Add(
					$"Грузоподъёмность недостаточна: РММ должна быть не менее массы в снаряжённом состоянии " +
					$"плюс {KgPerPassenger} кг на каждое место, кроме водительского ({seats}" +
					$" мест), — не менее {mcc + needed} кг, в заявке {rmm} кг");

		// Example: 5 seats (needed 272), rmm 2600 and mcc 2000 gives 600 − 272 = 328 ≥ 272, so
		// this counts as N1. Two-seat vehicles go to Warnings instead.
		if (seats.Value > 2 && LooksLikeN1(rmm, mcc, needed))
			errors.Add($"Расчётная категория N1, по кузову чек-листа — М1: РММ − масса в снаряжённом состоянии − {needed} кг = {rmm - mcc - needed} кг, не меньше {needed} кг");

		return errors;
	}

	/// <summary>Замечания (не блокируют подписание): РММ не меньше порога и двухместное ТС М1, подходящее под формулу N1.</summary>
	public static List<string> Warnings(DocClaimModel claim, int? seats, string? categoryCode)
	{
		var warnings = new List<string>();

		if (claim.MaxWeight is >= HeavyMaxWeight)
			warnings.Add($"РММ {claim.MaxWeight} кг — не меньше {HeavyMaxWeight} кг");

		if (seats == 2 && IsM1(categoryCode))
		{
			if (claim.MaxWeight is > 0 && claim.EquipedWeight is > 0)
			{
				// For two seats the norm is 68 kg, so the N1 threshold on surplus is 136 kg.
				var needed = KgPerPassenger * (seats.Value - 1);
				var surplus = claim.MaxWeight.Value - claim.EquipedWeight.Value;
				if (LooksLikeN1(claim.MaxWeight.Value, claim.EquipedWeight.Value, needed))
					warnings.Add(
						$"Двухместное ТС М1: запас массы {surplus} кг, по формуле возможна категория N1 " +
						$"(порог {2 * needed} кг). Проверьте категорию и документы.");
			}
		}

		return warnings;
	}

	/// <summary>РММ − масса в снаряжённом состоянии − норма на места не меньше нормы на места.</summary>
	private static bool LooksLikeN1(int rmm, int mcc, int passengers) =>
		rmm - mcc - passengers >= passengers;
}
