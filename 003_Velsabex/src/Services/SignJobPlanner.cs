using JalriTo;
using JalriTo.Laboratory;
using JalriTo.Sign;
using Velsabex.Utils;

namespace Velsabex.Services;

/// Разбор очерёдности подписей по составу дела. Чистая логика без БД и DevExpress.
public static class SignJobPlanner
{
	/// Документ дела глазами сборки: какой это вид документа (<see langword="null"/> —
	/// фото и прочее, что в очерёдности не участвует) и какие параметры в нём
	/// отмечены для подписей.
	public sealed record Document(FileType FileType, string Title,
		IReadOnlyCollection<StaffPlanType?> MarkRoles);

	/// Вид документа очерёдности подписей. <see cref="FileType.Sign"/> — штамп
	/// входит в каждый документ и в очерёдность не ставится.
	public static SignDocumentType? SignTypeOf(FileType fileType) =>
		fileType != FileType.Sign && Enum.IsDefined(typeof(SignDocumentType), (int)fileType)
			? (SignDocumentType)fileType
			: null;

	/// Итог разбора: <see cref="Steps"/> — что подписывать, в каком порядке;
	/// <see cref="Errors"/> — что не так, подписывать нельзя;
	/// <see cref="Skipped"/> — шаги, документов для которых в деле нет.
	public sealed record Plan(List<Step> Steps, List<string> Errors, List<string> Skipped);

	public sealed record Step(int Seq, SignDocumentType DocumentType, StaffPlanType Role, int PauseFromSec, int PauseToSec);

	public static Plan Build(IReadOnlyList<SignSequenceModel> sequence, IReadOnlyList<Document> documents, bool hasPhotos)
	{
		var errors = new List<string>();
		var skipped = new List<string>();

		// A document that is not in the signing order but carries signature marks is an error and
		// is kept out of byType.
		foreach (var orphan in documents.Where(d => SignTypeOf(d.FileType) is null && d.MarkRoles.Count > 0))
			errors.Add($"«{orphan.Title}»: документ не подписывается, а отметка ЭП в нём стоит");

		var byType = documents.Where(d => SignTypeOf(d.FileType) is not null)
			.GroupBy(d => SignTypeOf(d.FileType)!.Value).ToDictionary(g => g.Key, g => g.ToList());
		// Duplicates are reported here. The mark check below then looks only at the first document
		// of each type.
		foreach (var (type, list) in byType.Where(kv => kv.Value.Count > 1))
			errors.Add($"В деле {list.Count} документа вида «{type.GetDisplayName()}» — опись и подписи не разобрать");

		var steps = new List<Step>();
		foreach (var item in sequence.OrderBy(s => s.Seq))
		{
			// Photo presence comes from the hasPhotos flag, not from the case documents.
			var present = item.DocumentType == SignDocumentType.Photo ? hasPhotos : byType.ContainsKey(item.DocumentType);
			if (!present)
				skipped.Add($"шаг {item.Seq} «{item.DocumentType.GetDisplayName()} — {item.Role:G}»: " +
					(item.DocumentType == SignDocumentType.Photo ? "фото нет" : "документа нет в деле"));
			else
				steps.Add(new Step(item.Seq, item.DocumentType, item.Role, item.PauseFromSec, item.PauseToSec));
		}
		// Only steps whose document is present are checked for repeated numbers, so a clash on a
		// skipped step is not reported.
		foreach (var seq in steps.GroupBy(s => s.Seq).Where(g => g.Count() > 1).Select(g => g.Key))
			errors.Add($"В очерёдности два действующих шага с номером {seq} — проверьте даты строк");

		if (steps.Count == 0)
			errors.Add("По очерёдности подписывать в деле нечего");

		// Отметка ЭП и очерёдность должны сходиться, иначе подпись поставят не там,
		// где её ждут.
		foreach (var (type, list) in byType)
		{
			// With duplicate types this compares marks of the first document only.
			var document = list[0];
			var stepRoles = steps.Where(s => s.DocumentType == type).Select(s => s.Role).ToHashSet();
			var markRoles = document.MarkRoles.Where(r => r is not null).Select(r => r!.Value).ToHashSet();
			// An unresolved mark is reported once per document and takes no part in the role
			// comparison.
			if (document.MarkRoles.Any(r => r is null))
				errors.Add($"«{document.Title}»: отметка ЭП стоит по параметру, который не ведёт к руководителю, эксперту, стажёру или брокеру заявки");
			foreach (var role in stepRoles.Where(r => !markRoles.Contains(r)))
				errors.Add($"«{document.Title}»: по очерёдности подписывает {role:G}, а места его подписи (заглушки " +
					"факсимиле) в макете нет");
			foreach (var role in markRoles.Where(r => !stepRoles.Contains(r)))
				errors.Add($"«{document.Title}»: стоит отметка ЭП ({role:G}), а шага подписи в очерёдности нет");
		}

		return new Plan(steps, errors, skipped);
	}

	/// Шаги очерёдности для одного вида документа, в порядке шагов.
	public static List<SignSequenceModel> SequenceFor(IEnumerable<SignSequenceModel> sequence, SignDocumentType document) =>
		sequence.Where(s => s.DocumentType == document).OrderBy(s => s.Seq).ToList();

	/// Сколько страниц дела заняла каждая часть файла: разделы в деле идут по
	/// порядку, часть занимает заданное число разделов.
	public static int[] PagesByPart(IReadOnlyList<int> sectionsPerPart, IReadOnlyList<int> pagesPerSection)
	{
		// The sections must be fully shared out among the parts. Otherwise the page split would
		// shift, so the mismatch throws.
		if (sectionsPerPart.Sum() != pagesPerSection.Count)
			throw new Exception($"Разделов в деле {pagesPerSection.Count}, а документы дела заняли {sectionsPerPart.Sum()}");

		var pages = new int[sectionsPerPart.Count];
		var section = 0;
		// Example: sectionsPerPart [2,1] with pagesPerSection [3,4,5] gives [7,5].
		for (var part = 0; part < sectionsPerPart.Count; part++)
		{
			pages[part] = pagesPerSection.Skip(section).Take(sectionsPerPart[part]).Sum();
			section += sectionsPerPart[part];
		}
		return pages;
	}

	/// Значения токенов: для каждого токена — сумма страниц первых частей дела
	/// тех видов файлов, что за ним стоят; вида без части — ноль.
	public static Dictionary<string, string> PageTokenValues(
		IReadOnlyDictionary<string, List<FileType>> tokens, IReadOnlyList<(FileType Type, int Page)> parts) =>
		tokens.ToDictionary(kv => kv.Key,
			kv => kv.Value.Sum(type => parts.Where(p => p.Type == type).Select(p => p.Page).FirstOrDefault()).ToString());
}
