namespace JalriTo.Vehicle;

/// <summary>
/// Логика сопоставления VIN одной и той же машины.
/// </summary>
public static class VinMatch
{
	/// <summary>Наименьшее число одинаковых символов на конце при нечётком сравнении.</summary>
	public const int MinTail = 6;

	/// <summary>Распространённые разделители, встречающиеся при вводе VIN вручную.</summary>
	public const string SeparatorsPrintable = "-./\\_,;:()[]{}+#*'\"№";

	/// <summary>Пробельные символы, удаляемые из VIN при сравнении.</summary>
	public static readonly char[] SeparatorsSpace = ['\t', '\n', '\v', '\f', '\r', ' ', '\u00A0'];

	/// <summary>
	/// Сравнивается идентификатор без пробелов/разделителей, переведённый в верхний регистр,
	/// так что «WDB 463 543 0523 456» и «WDB463543 0523456» получают одинаковый смысл.
	/// 
	/// Функция возвращает <c>null</c>, если строка <c>null</c>!
	/// </summary>
	public static string? Key(string? vin)
	{
		// A null input gives null rather than an empty key, so callers can tell a missing VIN from
		// a blank one.
		if (vin == null) return null;
		// Separators are dropped before uppercasing. The invariant culture keeps the key the same
		// on every machine locale.
		return new string(vin.Where(c =>
				!SeparatorsPrintable.Contains(c) && !SeparatorsSpace.Contains(c))
			.ToArray()).ToUpperInvariant();
	}

	/// <summary>
	/// Идентификаторы совпадают без учёта регистра, либо более короткий из них
	/// (не короче <see cref="MinTail"/> символов) является окончанием более длинного.
	/// </summary>
	public static bool SameCar(string a, string b)
	{
		// Inputs are compared exactly as given, so separators must already be removed with Key for
		// typed variants to match.
		if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;
		// A shorter value must be a suffix of at least MinTail characters. For "WDB4635430523456",
		// "0523456" (7) matches but "23456" (5) does not. Two equal-length values that differ
		// never match.
		return (b.Length >= MinTail && a.Length > b.Length &&
				a.EndsWith(b, StringComparison.OrdinalIgnoreCase))
			|| (a.Length >= MinTail && b.Length > a.Length &&
				b.EndsWith(a, StringComparison.OrdinalIgnoreCase));
	}
}
