/*
 * Checks parameter records before the inherited CRUD insert and update save them, and answers
 * read-only lookups about parameters by querying SQL Server through Dapper. Insert and update run
 * the same chain of checks, and each check throws on the first rule it finds broken. Update
 * differs in one step: a saved checklist combo parameter has its default value checked against the
 * combo values read back from the database. Several checks are public static so they can be called
 * without an instance. Each lookup opens its own connection from Program.LocalSettings and returns
 * a collection keyed by parameter id.
 */
using JalriTo;
using JalriTo.Parameters;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using Dapper;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Reflection;

namespace Velsabex.Services;

public class ParametersService : BaseCrudService<ParameterModel>, IParametersService
{
    public override Task<int> InsertAsync(ParameterModel payload, IDbTransaction? transaction = null)
    {
        // A null payload makes the pattern fail, so this check passes it on to the checks below.
        // Otherwise an image or predefined source must carry a non-blank Path.
        if (payload?.Source is SourceType.Image or SourceType.Predefined && string.IsNullOrWhiteSpace(payload.Path))
        {
            throw new ArgumentException("Для предопределенного параметра или изображения должен быть заполнен путь к данным");
        }
        // The checks run in this order, and the first one that throws ends the insert before
        // anything is written. CheckTag also trims payload.Tag in place, so the trimmed tag is the
        // one that gets saved.
        CheckFacsimile(payload);
        CheckCalcParameter(payload);
        CheckTag(payload);
        CheckOutputFormat(payload);
        CheckJitter(payload);
        CheckOutputCondition(payload);
        CheckHistoryOption(payload);
        CheckDefaultValue(payload);
        CheckClaimVehiclePath(payload);
        return base.InsertAsync(payload, transaction);
    }

    public override async Task<bool> UpdateAsync(ParameterModel payload, IDbTransaction? transaction = null)
    {
        if (payload?.Source is SourceType.Image or SourceType.Predefined && string.IsNullOrWhiteSpace(payload.Path))
        {
            throw new ArgumentException("Для предопределенного параметра или изображения должен быть заполнен путь к данным");
        }
        CheckFacsimile(payload);
        CheckCalcParameter(payload);
        CheckTag(payload);
        CheckOutputFormat(payload);
        CheckJitter(payload);
        CheckOutputCondition(payload);
        CheckHistoryOption(payload);
        // The saved combo values are awaited here, after the checks above have passed and before
        // the claim-vehicle path check runs.
        CheckDefaultValue(payload, await GetSavedComboValuesAsync(payload, transaction));
        CheckClaimVehiclePath(payload);
        return await base.UpdateAsync(payload, transaction);
    }

    /// <summary>
    /// Поля машины заявки (<see cref="JalriTo.DocClaimModel"/>): путь к ним из заявки не допускается, машину документа берут по чек-листу.
    /// </summary>
    public static readonly ISet<string> ClaimVehicleFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        nameof(DocClaimModel.BrandId), nameof(DocClaimModel.BrandName),
        nameof(DocClaimModel.ModelId), nameof(DocClaimModel.ModelName),
        nameof(DocClaimModel.FrameId), nameof(DocClaimModel.FrameName),
        nameof(DocClaimModel.EngineId), nameof(DocClaimModel.EngineName),
        nameof(DocClaimModel.CategoryId), nameof(DocClaimModel.CategoryCode),
        nameof(DocClaimModel.Vin), nameof(DocClaimModel.VehicleDescription),
        nameof(DocClaimModel.Color), nameof(DocClaimModel.DriveType),
        nameof(DocClaimModel.SeatsQty), nameof(DocClaimModel.BackSeatsCnt),
        nameof(DocClaimModel.GlonassId), nameof(DocClaimModel.GlonassModel)
    };

    /// <summary>
    /// Runs only for active parameters. It looks at both Path and SecondPath. Each path is split on
    /// '|' with segments trimmed and empty ones dropped. "DocClaimModel | Vin" gives
    /// ["DocClaimModel","Vin"] and throws. "DocClaimModel|CheckListId|Vin" passes, because only the
    /// second segment, CheckListId, is looked up in ClaimVehicleFields.
    /// </summary>
    public static void CheckClaimVehiclePath(ParameterModel? payload)
    {
        if (payload is null || !payload.IsActive)
        {
            return;
        }
        var paths = new[]
        {
            (Path: payload.Path, Label: "Путь к данным",
                Hint: "«DocChecklistModel|…» или через чек-лист заявки «DocClaimModel|CheckListId|…»"),
            (Path: payload.SecondPath, Label: "Вторая строка: путь к данным",
                Hint: "«DocChecklistModel|…»")
        };
        foreach (var entry in paths)
        {
            // The list pattern needs at least two segments, so a one-segment path never matches.
            // The model name and the field are both compared without regard to case.
            if (entry.Path?.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) is [var model, var field, ..] &&
                string.Equals(model, nameof(DocClaimModel), StringComparison.OrdinalIgnoreCase) &&
                ClaimVehicleFields.Contains(field))
            {
                throw new Exception($"«{entry.Label}»: «{entry.Path!.Trim()}» — машина из заявки, а машина документа — по чек-листу. " +
                                    $"Укажите путь от чек-листа: {entry.Hint}");
            }
        }
    }

    /// <summary>
    /// Gives CheckDefaultValue its set of combo values. For anything other than an already saved
    /// active-or-not checklist combo with a default, it returns the payload's own ComboValues.
    /// Otherwise it reads the stored ComboValues for that Id. When no row or a null column comes
    /// back, the result is null and CheckDefaultValue falls back to payload.ComboValues.
    /// </summary>
    private static async Task<string?> GetSavedComboValuesAsync(ParameterModel? payload, IDbTransaction? transaction)
    {
        if (payload?.Source is not SourceType.Checklist || payload.Type is not ParameterType.Combo || payload.Id <= 0 || string.IsNullOrWhiteSpace(payload.DefaultValue))
        {
            return payload?.ComboValues;
        }
        // When a transaction has a connection, the query runs on that connection inside that
        // transaction, so it reads what the transaction sees.
        if (transaction?.Connection is not null)
        {
            return await transaction.Connection.QuerySingleOrDefaultAsync<string>("SELECT ComboValues FROM dbo.parameters_vw WHERE Id = @Id", new { payload.Id }, transaction);
        }
        // Without a transaction, a separate connection is used. Dapper opens it for the query, and
        // the connection is disposed when the method returns.
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        return await db.QuerySingleOrDefaultAsync<string>("SELECT ComboValues FROM dbo.parameters_vw WHERE Id = @Id", new { payload.Id });
    }

    /// <summary>
    /// Значение по умолчанию должно подходить к параметру: комбо — из набора значений, число — из разрешённого диапазона.
    /// Проверка идёт через <see cref="ParameterDefaults.Resolve"/>.
    /// </summary>
    public static void CheckDefaultValue(ParameterModel? payload, string? comboValues = null)
    {
        // Only active checklist parameters are checked. A blank default, or a combo parameter with
        // no values to compare against, is accepted without calling Resolve.
        if (payload is null || payload.Source is not SourceType.Checklist || !payload.IsActive)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(payload.DefaultValue))
        {
            return;
        }
        comboValues ??= payload.ComboValues;
        if (payload.Type == ParameterType.Combo && string.IsNullOrWhiteSpace(comboValues))
        {
            return;
        }
        // A null result from Resolve counts as a rejection. The error text is chosen by Type.
        if (ParameterDefaults.Resolve(payload.Type, payload.DefaultValue, comboValues, payload.RangeFrom, payload.RangeTo) is null)
        {
            // Range bounds are formatted with "0.###": 12.5 shows as "12.5", 3 as "3", 1.23456 as
            // "1.235". A missing bound shows as "…".
            throw new Exception(payload.Type switch
            {
                ParameterType.Combo => $"Значения по умолчанию «{payload.DefaultValue.Trim()}» нет в наборе значений (регистр важен)",
                ParameterType.Number =>
                    $"Значение по умолчанию «{payload.DefaultValue.Trim()}» — не число или вне диапазона " +
                    $"{payload.RangeFrom?.ToString("0.###") ?? "…"} – {payload.RangeTo?.ToString("0.###") ?? "…"}",
                _ => $"Значение по умолчанию «{payload.DefaultValue.Trim()}» не подходит к виду параметра " +
                     $"«{payload.Type.GetDisplayName()}»"
            });
        }
    }

    /// <summary>
    /// Путь к данным факсимиле должен указывать на присоединённый файл вида «Факсимиле».
    /// </summary>
    public static void CheckFacsimile(ParameterModel? payload)
    {
        // Only parameters with source Facsimile are checked, whether active or not. The path must
        // parse through AttachedFilesCatalog.TryParsePath, and the file type it yields must be in
        // AttachedFilesCatalog.Facsimiles.
        if (payload is null || payload.Source is not SourceType.Facsimile)
        {
            return;
        }
        if (!AttachedFilesCatalog.TryParsePath(payload.Path, out _, out var fileType) ||
            !AttachedFilesCatalog.Facsimiles.Contains(fileType))
        {
            throw new ArgumentException($"Для параметра «{SourceType.Facsimile:G}» путь к данным — присоединённый файл вида «Факсимиле», " +
                                        $"например «{nameof(DocClaimModel)}|{nameof(DocClaimModel.BrokerId)}|{AttachedFilesCatalog.Segment}|{FileType.BrokerFacsimile:G}»");
        }
    }

    /// <summary>
    /// При заданном условии вывода обязательна и замена; пути условий должны указывать на отметку (да/нет).
    /// </summary>
    void CheckOutputCondition(ParameterModel payload)
    {
        // Any of these three fields counts as a set output condition. Only the two flag fields,
        // though, make FallbackText required.
        var hasValue = !string.IsNullOrWhiteSpace(payload.ShowValueWhenSet);
        var hasFallback = !string.IsNullOrWhiteSpace(payload.ShowFallbackWhenSet);
        var hasSecondPath = !string.IsNullOrWhiteSpace(payload.SecondPath);
        // With no condition at all, a FallbackText on its own is rejected, because nothing could
        // ever trigger it.
        if (!hasValue && !hasFallback && !hasSecondPath)
        {
            if (!string.IsNullOrWhiteSpace(payload.FallbackText))
            {
                throw new Exception("«Замена» заполнена, но условия вывода нет — она никогда не будет выведена. Заполните " +
                                    "«Выводить значение, когда отмечено» либо «Выводить замену, когда отмечено»");
            }
            return;
        }
        // Flag paths must resolve to a bool or bool? property. SecondPath only has to resolve to
        // an existing property of any type.
        if (hasValue) CheckFlagPath(payload.ShowValueWhenSet, "Выводить значение, когда отмечено");
        if (hasFallback) CheckFlagPath(payload.ShowFallbackWhenSet, "Выводить замену, когда отмечено");
        if (hasSecondPath) CheckPath(payload.SecondPath, "Вторая строка: путь к данным");
        // A SecondPath alone does not require FallbackText. Only a value or fallback flag
        // condition does.
        if ((hasValue || hasFallback) && string.IsNullOrWhiteSpace(payload.FallbackText))
        {
            throw new Exception("Задано условие вывода — заполните «Замена» (обычно «Не применяется»)");
        }
    }

    /// <summary>
    /// Опция исторички: путь только вида «Модель|Поле», модель — чек-лист, поле — из <see cref="HistoryOptionFields"/>, и только у характеристики чек-листа.
    /// </summary>
    public static void CheckHistoryOption(ParameterModel? payload)
    {
        // IsNullOrWhiteSpace also covers a null payload, so a null payload returns here. Past this
        // point the payload is known to be non-null. This check runs whether or not the parameter
        // is active.
        if (string.IsNullOrWhiteSpace(payload?.HistoryOptionPath))
        {
            return;
        }
        // The list pattern compares "DocChecklistModel" exactly and case-sensitively, and it
        // requires exactly two segments. HistoryOptionFields.Contains is also case-sensitive.
        // "DocChecklistModel | OptDrl" passes, while "docchecklistmodel|OptDrl" fails.
        if (payload.HistoryOptionPath.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) is not [nameof(DocChecklistModel), var field] ||
            !HistoryOptionFields.Contains(field))
        {
            throw new Exception($"«Опция исторички»: «{payload.HistoryOptionPath.Trim()}» — историчка хранит раздельно только по полям " +
                                $"чек-листа: {string.Join(", ", HistoryOptionFields.Select(f => nameof(DocChecklistModel) + '|' + f))}");
        }
        // The source is checked only after the path is valid, so a bad path is reported first.
        if (payload.Source is not SourceType.Checklist)
        {
            throw new Exception("«Опция исторички» — только у характеристики чек-листа (источник «Документ чек-лист»): в историю кузова пишутся только они");
        }
    }

    /// <summary>
    /// Поля чек-листа, допустимые для опции исторички.
    /// </summary>
    public static readonly IReadOnlyList<string> HistoryOptionFields =
    [
        nameof(DocChecklistModel.OptFrontFog),
        nameof(DocChecklistModel.OptRearFog),
        nameof(DocChecklistModel.OptDrl),
        nameof(DocChecklistModel.OptHeadlightWasher),
        nameof(DocChecklistModel.OptWindDeflectors),
        nameof(DocChecklistModel.OptRunningBoards),
        nameof(DocChecklistModel.OptSunStrip),
        nameof(DocChecklistModel.ParkingBrake)
    ];

    /// <summary>
    /// Resolves "Model|Property" to a PropertyInfo. A null path gives a null Length, which is not
    /// 2, so it throws here. Three or more segments are rejected the same way. The model is found
    /// by simple class name among the concrete BaseModel subclasses in BaseModel's assembly, and
    /// the first match wins. GetProperty matches the property name case-sensitively.
    /// </summary>
    private static PropertyInfo CheckPath(string? path, string field)
    {
        var parts = path?.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts?.Length != 2)
        {
            throw new Exception($"«{field}»: путь должен быть вида «Модель|Свойство». Переход по ссылке здесь не работает — у документа лежит только идентификатор связанной записи, а не она сама");
        }
        // The assembly's types are scanned again on every call, with nothing cached.
        var type = typeof(BaseModel).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == parts[0] && t.IsSubclassOf(typeof(BaseModel)));
        if (type is null)
        {
            throw new Exception($"«{field}»: не найдена сущность «{parts[0]}»");
        }
        var property = type.GetProperty(parts[1]);
        if (property is null)
        {
            throw new Exception($"«{field}»: у «{parts[0]}» нет свойства «{parts[1]}» (регистр важен)");
        }
        return property;
    }

    /// <summary>
    /// Условие вывода читает только отметку (да/нет); путь всегда вида «Модель|Свойство».
    /// </summary>
    static void CheckFlagPath(string? path, string field)
    {
        var property = CheckPath(path, field);
        // Unwrapping Nullable lets a bool? property count as a flag just like a plain bool.
        var underlying = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        if (underlying != typeof(bool))
        {
            throw new Exception($"«{field}»: условие читает только отметку (да/нет), а «{property.Name}» — {underlying.Name}");
        }
    }

    /// <summary>
    /// Runs only for active Calc parameters. A non-blank expression is passed to
    /// RoslynCodeService.CheckAndCompileCode with an empty add argument. Its return value is
    /// discarded, so only an exception from that call stops the save.
    /// </summary>
    void CheckCalcParameter(ParameterModel payload)
    {
        if (payload.Source is not SourceType.Calc || !payload.IsActive)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(payload.Expression))
        {
            throw new Exception("Не указано выражение для вычисления");
        }
        RoslynCodeService.CheckAndCompileCode(payload: payload.Expression, add: "");
    }

    void CheckTag(ParameterModel payload)
    {
        if (string.IsNullOrWhiteSpace(payload.Tag))
        {
            return;
        }
        // The trimmed value is written back onto the payload before the other tests run. Every
        // later test, and the saved record, use this trimmed tag.
        payload.Tag = payload.Tag.Trim();
        if (payload.Tag.Contains('{', StringComparison.InvariantCultureIgnoreCase) || payload.Tag.Contains('}', StringComparison.InvariantCultureIgnoreCase))
        {
            throw new Exception("Обозначение в макете не должно содержать символов { }");
        }
        // Reserved tags are matched without regard to case, so any casing of a reserved tag is
        // refused.
        if (NormDocClauses.ReservedTags.Contains(payload.Tag, StringComparer.OrdinalIgnoreCase))
        {
            throw new Exception($"Обозначение «{payload.Tag}» занято программой (перечень пунктов НД)");
        }
        if (payload.Tag.IsMarkSlot())
        {
            throw new Exception($"Обозначение «{payload.Tag}»: окончание «_mark» занято местами " +
                                $"отметок ЭП в макетах");
        }
    }

    /// <summary>
    /// Applies to every parameter whether active or not. Delta and Step must both be set or both be
    /// empty, and the pair is allowed only on Number parameters. Both must be positive, Step must
    /// not exceed Delta, and neither may have more decimal places than Fraction. With Fraction 1,
    /// Delta 0.5 and Step 0.25, DecimalPlaces(0.25) is 2, which is more than 1, so it throws.
    /// </summary>
    void CheckJitter(ParameterModel payload)
    {
        var hasDelta = payload.Delta.HasValue;
        var hasStep = payload.Step.HasValue;
        if (!hasDelta && !hasStep)
        {
            return;
        }
        if (payload.Type != ParameterType.Number)
        {
            throw new Exception("Дребезг (дельта/шаг) применим только к числовым параметрам (тип «Число»)");
        }
        if (hasDelta != hasStep)
        {
            throw new Exception("Для дребезга нужно задать и дельту, и шаг (либо оба оставить пустыми)");
        }
        // The null-forgiving operators hold here because hasDelta equals hasStep and at least one
        // of them is true.
        var delta = payload.Delta!.Value;
        var step = payload.Step!.Value;
        if (delta <= 0 || step <= 0)
        {
            throw new Exception("Дельта и шаг дребезга должны быть больше нуля");
        }
        if (step > delta)
        {
            throw new Exception("Шаг дребезга не должен превышать дельту");
        }
        if (DecimalPlaces(delta) > payload.Fraction || DecimalPlaces(step) > payload.Fraction)
        {
            throw new Exception(payload.Fraction == 0
                ? "У целочисленного параметра (0 знаков после запятой) дельта и шаг должны быть целыми"
                : $"Дробная часть дельты/шага не должна превышать точность параметра ({payload.Fraction} зн. после запятой)");
        }
    }

    /// <summary>
    /// Counts significant fractional digits by multiplying by 10 until the value is whole. 0.25
    /// becomes 2.5 and then 25, giving 2. Trailing zeros do not count, because decimal equality
    /// ignores scale: 1.50m gives 1. The cap of 28 is decimal's maximum scale.
    /// </summary>
    static int DecimalPlaces(decimal value)
    {
        value = Math.Abs(value);
        var places = 0;
        while (value != Math.Truncate(value) && places < 28)
        {
            value *= 10;
            places++;
        }
        return places;
    }

    void CheckOutputFormat(ParameterModel payload)
    {
        // Only Number and Date parameters are checked, so a format on any other type passes
        // untouched.
        if (payload?.Type is not (ParameterType.Number or ParameterType.Date))
        {
            return;
        }
        if (payload.OutputFormat == OutputFormat.Normal)
        {
            return;
        }
        // The enum member name decides the category through its "Дата" or "Число" prefix. The
        // DisplayAttribute name, or the member name when that is blank, is used only in the error
        // text.
        var name = payload.OutputFormat.ToString("G");
        var display = payload.OutputFormat.GetAttribute<DisplayAttribute>()?.Name;
        display = string.IsNullOrWhiteSpace(display) ? name : display;
        if (name.StartsWith("Дата", StringComparison.InvariantCultureIgnoreCase) && payload.Type != ParameterType.Date)
        {
            throw new Exception("Формат вывода " + display + " применим только к дате");
        }
        if (name.StartsWith("Число", StringComparison.InvariantCultureIgnoreCase) && payload.Type != ParameterType.Number)
        {
            throw new Exception("Формат вывода " + display + " применим только к числу");
        }
    }

    /// <summary>
    /// Путь характеристики по отметкам НД для показа: ГОСТ · пункт · отметка.
    /// </summary>
    public async Task<Dictionary<int, string>> GetIndicatorPathsAsync()
    {
        // For each parameter, keeps the single first row when ordered by GOST sort, clause sort
        // and indicator sort, with ids breaking ties. The LEFT JOINs let a row with no clause or
        // GOST survive, carrying null codes that BuildPath then drops.
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        var paths = await db.QueryAsync<IndicatorPathRow>(
            """
            WITH ranked AS (
                SELECT v.ParameterId, g.Code AS GostCode, cl.Code AS ClauseCode, i.[Name] AS IndicatorName,
                       rn = ROW_NUMBER() OVER (PARTITION BY v.ParameterId
                                ORDER BY g.Sort, cl.Sort, cl.Id, i.Sort, i.Id, v.Sort, v.Id)
                  FROM dbo.gosts_indicator_values v
                       JOIN dbo.gosts_indicators_vw i ON i.Id = v.TestIndicatorId
                       LEFT JOIN dbo.gost_clauses cl ON cl.Id = i.GostClauseId
                       LEFT JOIN dbo.gosts g ON g.Id = cl.GostId
            )
            SELECT ParameterId, GostCode, ClauseCode, IndicatorName FROM ranked WHERE rn = 1;
            """, commandTimeout: 120);
        // Since rn = 1 leaves one row per ParameterId, ToDictionary sees each key once.
        return paths.ToDictionary(r => r.ParameterId, BuildPath);
    }

    static string BuildPath(IndicatorPathRow r)
    {
        // Blank parts are dropped before joining. GostCode "G1", a null ClauseCode and
        // IndicatorName "Brake  force" give "G1 · Brake force".
        var parts = new[] { r.GostCode, r.ClauseCode, CollapseSpaces(r.IndicatorName) }.Where(s => !string.IsNullOrWhiteSpace(s));
        return string.Join(" · ", parts);
    }

    static string? CollapseSpaces(string? text)
    {
        // Splitting on a null separator array splits on any whitespace. Removing empty entries
        // collapses runs and trims the ends, so a whitespace-only name becomes "" and BuildPath
        // filters it out.
        return string.IsNullOrEmpty(text) ? text : string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Заголовки параметров (<see cref="ParameterModel.DisplayName"/>), только непустые.
    /// </summary>
    public async Task<Dictionary<int, string>> GetDisplayNamesAsync()
    {
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        var names = await db.QueryAsync<DisplayNameRow>("SELECT Id, DisplayName FROM dbo.parameters_vw;", commandTimeout: 120);
        // IsNullOrEmpty keeps names that are only whitespace. Only null and empty names are left
        // out.
        return names.Where(r => !string.IsNullOrEmpty(r.DisplayName)).ToDictionary(r => r.Id, r => r.DisplayName!);
    }

    /// <summary>
    /// Порядок параметра по таблице <c>gosts_indicator_values</c>: гост, пункт, отметка, строка.
    /// </summary>
    public async Task<Dictionary<int, int>> GetIndicatorOrderAsync()
    {
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        // Unlike the path query, this one numbers every value row in one global sequence, ordered
        // by cl.GostId instead of GOST sort. It then takes each parameter's smallest number. A
        // parameter at rows 5 and 12 gets OrderKey 5. Rows with no clause have null keys, which
        // SQL Server sorts first.
        const string sql = """
            WITH ordered AS (
                SELECT v.ParameterId,
                       rn = ROW_NUMBER() OVER (ORDER BY cl.GostId, cl.Sort, cl.Id, i.Sort, i.Id, v.Sort, v.Id)
                  FROM dbo.gosts_indicator_values v
                       JOIN dbo.gosts_indicators i ON i.Id = v.TestIndicatorId
                       LEFT JOIN dbo.gost_clauses cl ON cl.Id = i.GostClauseId
            )
            SELECT ParameterId, OrderKey = MIN(rn) FROM ordered GROUP BY ParameterId;
            """;
        var rows = await db.QueryAsync<IndicatorOrderRow>(sql,commandTimeout: 120);
        return rows.ToDictionary(r=>r.ParameterId,r=>r.OrderKey);
    }

    /// <summary>
    /// Параметры, применимые к данному типу двигателя на указанную дату.
    /// </summary>
    public async Task<HashSet<int>> GetApplicableParameterIdsAsync(IReadOnlyCollection<int> parameterIds, JalriTo.Mobile.EngineType engineType, DateTime dated)
    {
        // An empty input returns an empty set without opening a connection or sending an empty IN
        // list.
        if (parameterIds.Count == 0)
        {
            return [];
        }
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        // Dapper expands @parameterIds into one SQL parameter per element. DISTINCT leaves one row
        // per parameter-indicator pair.
        var slots = await db.QueryAsync<(int ParameterId, int IndicatorId)>(
            """
            SELECT DISTINCT ParameterId, TestIndicatorId
                FROM dbo.gosts_indicator_values
               WHERE ParameterId IN @parameterIds
            """, new { parameterIds });
        // BETWEEN includes both ends. A null DateEnd is read as the last possible date, so an
        // open-ended row stays in force.
        var applicable = await db.QueryAsync<(int IndicatorId, string EngineTypes)>(
            """
            SELECT a.IndicatorId, a.EngineTypes
                FROM dbo.gosts_indicators_applicable a
               WHERE @dated BETWEEN a.DateBegin AND ISNULL(a.DateEnd, '99991231')
            """, new { dated });
        // Both queries are grouped into lookups: parameter to its indicators, and indicator to its
        // engine-type strings. The final decision is made by
        // EngineTypesFilter.ApplicableParameters.
        return EngineTypesFilter.ApplicableParameters(parameterIds, slots.ToLookup(s => s.ParameterId, s => s.IndicatorId), applicable.ToLookup(r => r.IndicatorId, r => r.EngineTypes), engineType);
    }

    /// <summary>
    /// Параметры с непустым значением по умолчанию, по идентификатору.
    /// </summary>
    public async Task<Dictionary<int, ParameterModel>> GetDefaultValuesAsync(IReadOnlyCollection<int> parameterIds)
    {
        if (parameterIds.Count == 0)
        {
            return new Dictionary<int, ParameterModel>();
        }
        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        // Defaults that are blank after trimming are filtered out in SQL. Only the listed columns
        // are filled, and the other ParameterModel properties keep their defaults.
        var parameters = await db.QueryAsync<ParameterModel>(
            """
            SELECT Id, [Type], Fraction, DefaultValue, Delta, Step, RangeFrom, RangeTo
                FROM dbo.parameters
               WHERE Id IN @parameterIds AND ISNULL(LTRIM(RTRIM(DefaultValue)), N'') <> N''
            """, new { parameterIds });
        // The result is keyed by Id, so a parameter left out by the filter has no entry.
        return parameters.ToDictionary(r => r.Id);
    }

    /// <summary>
    /// Строка запроса названий (<see cref="ParametersService.GetDisplayNamesAsync"/>).
    /// </summary>
    private sealed class DisplayNameRow
    {
        public int Id { get; set; }
        public string? DisplayName { get; set; }
    }

    /// <summary>
    /// Строка запроса порядка (<see cref="ParametersService.GetIndicatorOrderAsync"/>).
    /// </summary>
    private sealed class IndicatorOrderRow
    {
        public int ParameterId { get; set; }
        /// <summary>
        /// This is the MIN of a 1-based ROW_NUMBER, so lower values come earlier in the
        /// GOST/clause/indicator order.
        /// </summary>
        public int OrderKey { get; set; }
    }

    /// <summary>
    /// Строка запроса путей (<see cref="ParametersService.GetIndicatorPathsAsync"/>).
    /// </summary>
    private sealed class IndicatorPathRow
    {
        public int ParameterId { get; set; }
        /// <summary>
        /// These are nullable because the LEFT JOINs can yield rows with no clause or GOST.
        /// </summary>
        public string? GostCode { get; set; }
        public string? ClauseCode { get; set; }
        public string? IndicatorName { get; set; }
    }
}
