using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Velsabex.Forms.Documents;
using JalriTo;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Attributes;

namespace Velsabex.Services;

/// <summary>
/// Сервис получения строк, указывающих на модель и свойства её вложенных моделей,
/// с их отображаемыми названиями.
/// Результат работы кешируется в поле _cache.
/// </summary>
public static class ClassPropertyDisplayNameService
{
	public const string PagesCountTemplateValue = "#PAGES_COUNT#";
	public const string AllTemplateValue = "#ALL_TEMPLATES#";

	public static Dictionary<string, string> SpecialTemplateValues = new()
	{
		{ PagesCountTemplateValue, "Кол-во страниц в документе" }
	};

	/// <summary>
	/// Not synchronized: concurrent first calls to Get may each run Init, and the last assignment
	/// wins.
	/// </summary>
	static List<ClassPropertyDisplayName>? _cache;

	/// <summary>
	/// Инициализация кеша тэгов, указывающих на модель и её свойства вложенных моделей
	/// </summary>
	public static void Init()
	{
		var resultList = new List<ClassPropertyDisplayName>();

		var specialTemplates = GetSpecialTemplateValues();

		resultList.AddRange(specialTemplates);

		// Only loaded assemblies named Velsabex are scanned, so models in an assembly not yet
		// loaded at Init are missing from the cache.
		var modelsTyoeList = AppDomain.CurrentDomain.GetAssemblies().Where(w => w.FullName!.StartsWith("Velsabex"))
			.SelectMany(assembly =>
			{
				try
				{
					// With a partial load failure, the successfully loaded types are still used
					// instead of dropping the whole assembly.
					return assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					// Возвращаем только успешно загруженные типы
					return e.Types.Where(type => type != null);
				}
			})
			.Where(type => type is
			{
				// Only concrete Doc* models derived from BaseModel are roots; parameter models are
				// excluded.
				IsClass: true, IsAbstract: false
			} && type.IsSubclassOf(typeof(BaseModel)) &&
			               !type.IsSubclassOf(typeof(BaseEntityParameterModel)) && type.Name.StartsWith("Doc"));

		foreach (var type in modelsTyoeList)
		{
			var customAttribute = type!.GetCustomAttribute<DisplayAttribute>();
			var className = customAttribute?.Name ?? type.Name;

			ProcessProperties(type, className, type.Name, resultList);
		}

		foreach (var (type, fileTypes) in AttachedFilesCatalog.AttachedFilePathModels.Where(w => w.Key.Name.StartsWith("Doc")))
			AddAttachedFiles(resultList, type.Name,
				type.GetCustomAttribute<DisplayAttribute>()?.Name ?? type.Name, fileTypes);

		_cache = resultList;
	}

	private static List<ClassPropertyDisplayName> GetSpecialTemplateValues()
	{
		var result = new List<ClassPropertyDisplayName>();

		// Специальные значения для каждого типа файлов дела
		foreach (var fileType in DocClaimListForm.CaseFileTypes)
			foreach (var item in SpecialTemplateValues)
			{
				// Tags take the form "{FileType}|#PAGES_COUNT#", one per case file type and
				// special value.
				var prop = new ClassPropertyDisplayName
				{
					DisplayName = $"{fileType.GetDisplayName()} -> {item.Value}",
					ClassProperty = $"{fileType:G}|{item.Key}"
				};
				result.Add(prop);
			}

		// Общее количество страниц по всем шаблонам
		result.Add(new()
		{
			DisplayName = $"Все шаблоны -> {SpecialTemplateValues[PagesCountTemplateValue]}",
			ClassProperty = $"{AllTemplateValue}|{PagesCountTemplateValue}"
		});

		return result;
	}

	/// <summary>
	/// Получение кеша
	/// </summary>
	public static List<ClassPropertyDisplayName> Get()
	{
		// Built lazily on first access and never rebuilt; call Init to refresh.
		if (_cache is not null)
			return _cache;

		Init();

		return _cache!;
	}

	/// <summary>
	/// Рекурсивно обработать свойства модели
	/// </summary>
	/// <param name="type">Модель</param>
	/// <param name="parentDisplayName">Тэг родительской модели</param>
	/// <param name="parentPath">Полное название переменной</param>
	/// <param name="result">Список, куда добавляются значения кеша</param>
	private static void ProcessProperties(
		Type type,
		string? parentDisplayName,
		string? parentPath,
		List<ClassPropertyDisplayName> result)
	{
		// Service fields are excluded from the tags and are never recursed into.
		var skipProperties = new HashSet<string>
		{
			"Id", "Created", "CreatedBy", "OptimisticLockField", "GlIcon", "HeaderId",
			"CreatedIndex", "Code1C"
		};

		var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(w => !skipProperties.Contains(w.Name))
			.ToList();

		foreach (var propertyInfo in props)
		{
			var displayName = NotApplicableDisplayName(propertyInfo, props) ??
			                  propertyInfo.GetCustomAttribute<DisplayAttribute>()?.Name ?? propertyInfo.Name;

			// The path is pipe-separated from the root type name, for example
			// "DocClaimModel|Prop|SubProp".
			var path = $"{parentPath}|{propertyInfo.Name}";
			var fullDisplayName = $"{parentDisplayName} -> {displayName}";

			result.Add(new()
			{
				ClassProperty = path,
				DisplayName = fullDisplayName
			});

			if (propertyInfo.GetCustomAttribute<SourceAttribute>() is { } sourceAttribute)
			{
				// Recursion follows only properties marked with SourceAttribute. A cycle among
				// Source types would recurse without end, since there is no visited set. The '#'
				// is trimmed from the display prefix, while the full path stays unchanged.
				ProcessProperties(sourceAttribute.Type, fullDisplayName.Trim().Trim('#'), path, result);

				// Присоединенные файлы вложенной модели
				if (AttachedFilesCatalog.AttachedFilePathModels.TryGetValue(sourceAttribute.Type, out var fileTypes))
					AddAttachedFiles(result, path, fullDisplayName.Trim().Trim('#').Trim(), fileTypes);
			}
		}
	}

	/// <summary>Для свойства вида "<Имя>NotApplicable" при наличии свойства "<Имя>" возвращает
	/// "<название свойства Имя>: <название свойства NotApplicable или «не применяется»>"; иначе null.</summary>
	private static string? NotApplicableDisplayName(PropertyInfo property, IReadOnlyCollection<PropertyInfo> siblings)
	{
		const string suffix = "NotApplicable";
		// A property named exactly "NotApplicable" has no measure part and keeps its normal name.
		if (property.Name.Length <= suffix.Length || !property.Name.EndsWith(suffix, StringComparison.Ordinal))
			return null;

		var measureName = property.Name[..^suffix.Length];
		var measure = siblings.FirstOrDefault(s => s.Name == measureName);
		if (measure == null)
			return null;

		var measureDisplayName = measure.GetCustomAttribute<DisplayAttribute>()?.Name ?? measure.Name;
		var notApplicable = property.GetCustomAttribute<DisplayAttribute>()?.Name ?? "не применяется";
		return $"{measureDisplayName}: {notApplicable}";
	}

	/// <summary>Добавляет в кэш тэги вида {префикс}|AttachedFiles|{FileType}: { display } -> Присоединенные файлы -> { тип файла } для всех типов файлов модели</summary>
	private static void AddAttachedFiles(List<ClassPropertyDisplayName> result, string? path, string display,
		IEnumerable<FileType> fileTypes)
	{
		foreach (var fileType in fileTypes)
			result.Add(new()
			{
				ClassProperty = $"{path}|{nameof(StandardModel.AttachedFiles)}|{fileType:G}",
				DisplayName = $"{display} -> Присоединенные файлы -> {fileType.GetDisplayName()}"
			});
	}
}
