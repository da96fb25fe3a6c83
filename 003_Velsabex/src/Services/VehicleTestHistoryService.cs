/*
 * Keeps a history of checklist answers per vehicle body (FrameId) in dbo.vehicle_test_history and
 * reads it back to prefill answers for a vehicle with the same frame. Posting a checklist calls
 * SaveFromChecklistAsync inside the posting transaction. It first inserts the checklist's table
 * answers with SaveFromChecklistSql, then inserts one measurement row per model property through
 * SaveMeasurementsAsync. Both steps only insert, and only when no row already exists that the
 * reader would pick for the same key. GetValuesForVehicleAsync takes the best matching row per
 * parameter, filters it and passes numbers through JitterValue. The option flags and parking brake
 * value form part of the key on both sides through the shared OptionsCte, and
 * RemoveChecklistTraceAsync deletes what one checklist wrote.
 */
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Mobile;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using Dapper;

namespace Velsabex.Services;

/// <summary>
/// Every member except GetValuesForVehicleAsync is static and takes its connection from the
/// caller's transaction, so the posting code alone decides commit or rollback.
/// </summary>
public class VehicleTestHistoryService : BaseCrudService<VehicleTestHistoryModel>,
    Interfaces.IBaseCrudService<VehicleTestHistoryModel>
{
    public const string OptionsCte = @"opt AS (
    SELECT b.ParameterId,
           Kind = CASE b.Field
                      WHEN 'OptFrontFog'        THEN 0
                      WHEN 'OptRearFog'         THEN 1
                      WHEN 'OptDrl'             THEN 2
                      WHEN 'OptHeadlightWasher' THEN 3
                      WHEN 'OptWindDeflectors'  THEN 4
                      WHEN 'OptRunningBoards'   THEN 5
                      WHEN 'OptSunStrip'        THEN 6
                      WHEN 'ParkingBrake'       THEN 7
                  END,
           State = CASE b.Field
                      WHEN 'OptFrontFog'        THEN CASE WHEN @OptFrontFog        = 1 THEN 1 ELSE 2 END
                      WHEN 'OptRearFog'         THEN CASE WHEN @OptRearFog         = 1 THEN 1 ELSE 2 END
                      WHEN 'OptDrl'             THEN CASE WHEN @OptDrl             = 1 THEN 1 ELSE 2 END
                      WHEN 'OptHeadlightWasher' THEN CASE WHEN @OptHeadlightWasher = 1 THEN 1 ELSE 2 END
                      WHEN 'OptWindDeflectors'  THEN CASE WHEN @OptWindDeflectors  = 1 THEN 1 ELSE 2 END
                      WHEN 'OptRunningBoards'   THEN CASE WHEN @OptRunningBoards   = 1 THEN 1 ELSE 2 END
                      WHEN 'OptSunStrip'        THEN CASE WHEN @OptSunStrip        = 1 THEN 1 ELSE 2 END
                      WHEN 'ParkingBrake'       THEN CASE @ParkingBrake WHEN 0 THEN 1 WHEN 1 THEN 2 END
                  END
      FROM (SELECT p.Id AS ParameterId, Binding = COALESCE(NULLIF(p.HistoryOptionPath, N''), p.ShowValueWhenSet)
              FROM dbo.parameters p) a
           CROSS APPLY (SELECT a.ParameterId, Field = SUBSTRING(a.Binding, CHARINDEX('|', a.Binding) + 1, 40)) b
     WHERE ISNULL(a.Binding, N'') <> N''
)";

    public static readonly string SaveFromChecklistSql = $@"
WITH {OptionsCte},
-- Оба раздела карточки: «условно постоянные» и «изменяемые».
all_rows AS (
    SELECT ParameterId, Value, NotApplicable, Section = 1 FROM dbo.doc_checklists_conditions WHERE MasterId = @ChecklistId
    UNION ALL
    SELECT ParameterId, Value, NotApplicable, 2 FROM dbo.doc_checklists_parameters WHERE MasterId = @ChecklistId
),
-- ОДИН ПОКАЗАТЕЛЬ — ОДНА СТРОКА. Сегодня разделы не пересекаются (проверено по всей
-- базе: пар с повтором нет), но если показатель однажды попадёт в оба, вставка
-- положила бы две строки на один ключ и упала на уникальном индексе, отменив
-- проведение документа. Разнимать эту пару в бою некогда — берём первую по разделу.
numbered_rows AS (
    SELECT *, N = ROW_NUMBER() OVER (PARTITION BY ParameterId ORDER BY Section) FROM all_rows
),
raw_rows AS (
    SELECT s.ParameterId, s.NotApplicable, p.[Type], p.Fraction,
           Text = LTRIM(RTRIM(s.Value)),
           OptionKind  = o.Kind,
           OptionState = CASE WHEN o.Kind IS NULL THEN 0 ELSE o.State END
      FROM numbered_rows s
           -- NoHistory — своё у каждого ТС (комплектность, повреждения): другой машине
           -- того же кузова оно не подходит, в историю не пишем
           JOIN dbo.parameters p ON p.Id = s.ParameterId AND p.Source = 6 AND p.NoHistory = 0
           LEFT JOIN opt o ON o.ParameterId = s.ParameterId
     WHERE s.N = 1
       -- привязан к отметке, а в чек-листе она не задана (тип стояночного тормоза пуст) — ключа нет,
       -- писать некуда: OptionState NOT NULL отменил бы проведение
       AND (o.Kind IS NULL OR o.State IS NOT NULL)
       AND (s.NotApplicable = 1 OR ISNULL(LTRIM(RTRIM(s.Value)), '') <> '')
),
-- Кавычки снимаем ДО разбора, одним правилом для всех типов. Раньше число
-- разбиралось из сырого json, и текст в числовом показателе уходил в откат
-- вместе с кавычками: кавычки становились частью значения.
clean_rows AS (
    SELECT ParameterId, NotApplicable, OptionKind, OptionState, [Type], Fraction,
           Text = CASE
               -- Обычный путь: значение карточки хранится json-ом по типу — у строки
               -- и выбора в кавычках, у числа без них.
               WHEN ISJSON(N'[' + Text + N']') = 1 THEN JSON_VALUE(N'[' + Text + N']', '$[0]')
               -- Запасной путь на случай, если json испорчен: JSON_VALUE на таком тексте
               -- падает ошибкой 13609, а метод работает ВНУТРИ транзакции проведения,
               -- и его исключение отменило бы сохранение документа. Кавычки по краям
               -- в этом случае — мусор разбора, а не часть ответа: настоящее значение
               -- с кавычками пришло бы экранированным и прошло бы верхней веткой.
               WHEN LEN(Text) >= 2 AND LEFT(Text, 1) = NCHAR(34) AND RIGHT(Text, 1) = NCHAR(34)
                    THEN SUBSTRING(Text, 2, LEN(Text) - 2)
               ELSE Text
           END
      FROM raw_rows
),
ready_rows AS (
    SELECT ParameterId, NotApplicable, OptionKind, OptionState,
           -- У числа json несёт машинный вид — «2.0», — а архив пишет «2» и «23,7»:
           -- целые без разделителя, дробные с запятой и добитые до точности показателя
           -- (23 738 значений из 24 365 при точности 1). Поэтому число собирается заново
           -- по точности и в русской культуре, а не подставляется как есть.
           --
           -- ЧИСЛО, КОТОРОЕ НЕ ЧИСЛО, НЕ ПИШЕТСЯ ВОВСЕ. TRY_CONVERT вернёт NULL, строка
           -- не пройдёт отбор ниже и будет отброшена — как пустая. Отката на текст здесь
           -- быть не должно: именно текстом в числовых показателях историчка и травилась,
           -- редактор чек-листа на таком значении роняет сохранение всего документа
           -- (Exts.ConvertValue делает Convert.ToDecimal). Лучше не знать, чем знать ложь.
           -- TRIM с набором символов, а не LTRIM/RTRIM: те режут ТОЛЬКО пробел, и ответ
           -- из одной табуляции прошёл бы как значение. Внутренние переводы строк не
           -- страдают — у показателя 1572 значение многострочное, и оно так и остаётся.
           -- Форма TRIM(... FROM ...) есть в SQL Server 2022; проверено, что она работает
           -- и на проде при уровне совместимости 150, который стоит на обоих серверах.
           Value = TRIM(CHAR(9) + CHAR(10) + CHAR(13) + N' ' FROM (CASE
               WHEN NotApplicable = 1 THEN NULL
               WHEN [Type] = {(uint)ParameterType.Number} THEN
                    FORMAT(TRY_CONVERT(DECIMAL(18, 6), Text),
                           N'0' + CASE WHEN Fraction > 0
                                       THEN N'.' + REPLICATE(N'0', Fraction) ELSE N'' END,
                           'ru-RU')
               ELSE Text
           END))
      FROM clean_rows
)
-- ТОЛЬКО ВСТАВКА, ВЕТКИ ОБНОВЛЕНИЯ НЕТ НАМЕРЕННО: см. правило в описании метода.
-- Существующее значение не трогается ни при каких условиях.
--
-- ПРОВЕРКА «СТРОКА УЖЕ ЕСТЬ» ПОВТОРЯЕТ ОТБОР ЧТЕНИЯ, и это не педантизм. Двигатель
-- мы пишем пустым, но искать по «пусто» нельзя: чтение (GetValuesForVehicleAsync)
-- берёт строку по правилу «двигатель пуст ИЛИ совпал», а в архиве есть 104 строки
-- ГБО с заполненным двигателем, и двойника с пустым нет ни у одной. Ищи мы только
-- пустые — этих строк мы бы не увидели, сочли пробелом и положили рядом общего
-- двойника с газовым ответом. Он отвечал бы за все двигатели кузова, а знание
-- «это про газовый» пропало бы. Правило одно: не пишем туда, откуда чтение уже
-- что-то возьмёт.
--
-- UPDLOCK с HOLDLOCK обязательны, а не украшение. Система многопользовательская:
-- два инспектора могут провести чек-листы на один кузов одновременно. По ключу лежит
-- уникальный индекс UQ_vehicle_test_history, и без диапазонной блокировки оба запроса
-- увидели бы «строки нет», оба пошли бы вставлять, и второй упал бы на уникальности —
-- то есть проведение документа отменилось бы из-за вспомогательной исторички.
INSERT INTO dbo.vehicle_test_history
       (ParameterId, FrameId, EngineId, OptionKind, OptionState, Value, NotApplicable,
        ChecklistId, CreatedBy, Created)
SELECT g.ParameterId, @FrameId, NULL, g.OptionKind, g.OptionState, g.Value,
       g.NotApplicable, @ChecklistId, SUSER_SNAME(), GETDATE()
  FROM ready_rows g
       -- Строка, у которой значение свернулось в пустоту, историчке не нужна: она
       -- не улучшит подстановку, пробел под собой закроет навсегда (запись работает
       -- только на дозапись), а с NotApplicable = 0 ещё и не пройдёт CHECK.
 WHERE (g.NotApplicable = 1 OR ISNULL(g.Value, N'') <> N'')
   AND NOT EXISTS (SELECT 1 FROM dbo.vehicle_test_history h WITH (UPDLOCK, HOLDLOCK)
                    WHERE h.ParameterId = g.ParameterId
                      AND h.FrameId     = @FrameId
                      AND (h.EngineId IS NULL OR h.EngineId = @EngineId)
                      AND ISNULL(h.OptionKind, {byte.MaxValue}) = ISNULL(g.OptionKind, {byte.MaxValue})
                      AND h.OptionState = g.OptionState);";

    /// <summary>
    /// An element's position is the OptionKind that MeasurementObservation writes, so this order
    /// must match Kind 0..6 in OptionsCte, or measurement rows would be stored under a key the
    /// reader never matches. ParkingBrake is not listed, so a measurement bound to it gets index -1
    /// and is skipped.
    /// </summary>
    private static readonly string[] OptionColumns =
        { nameof(DocChecklistModel.OptFrontFog), nameof(DocChecklistModel.OptRearFog), nameof(DocChecklistModel.OptDrl),
          nameof(DocChecklistModel.OptHeadlightWasher), nameof(DocChecklistModel.OptWindDeflectors),
          nameof(DocChecklistModel.OptRunningBoards), nameof(DocChecklistModel.OptSunStrip) };

    /// <summary>
    /// Carries the same option inputs a checklist carries, so a read uses the option key its
    /// posting wrote. A default instance has every flag false and ParkingBrake null.
    /// </summary>
    public class OptionsPayload
    {
        public ParkingBrake? ParkingBrake { get; set; }
        public bool OptFrontFog { get; set; }
        public bool OptRearFog { get; set; }
        public bool OptDrl { get; set; }
        public bool OptHeadlightWasher { get; set; }
        public bool OptWindDeflectors { get; set; }
        public bool OptRunningBoards { get; set; }
        public bool OptSunStrip { get; set; }

        /// <summary>
        /// Lets a caller holding a checklist read with exactly the option state that checklist
        /// would write.
        /// </summary>
        public static OptionsPayload Of(DocChecklistModel c) => new()
        {
            ParkingBrake = c.ParkingBrake,
            OptFrontFog = c.OptFrontFog,
            OptRearFog = c.OptRearFog,
            OptDrl = c.OptDrl,
            OptHeadlightWasher = c.OptHeadlightWasher,
            OptWindDeflectors = c.OptWindDeflectors,
            OptRunningBoards = c.OptRunningBoards,
            OptSunStrip = c.OptSunStrip
        };
    }

    /// <summary>
    /// Returns ParameterId → Substitution. For each parameter it takes the best row for the frame,
    /// ordered by Specificity, then newest Created, then highest Id. With forPrint, only the range
    /// check applies; otherwise IsAcceptable also requires a parseable number and a Combo value
    /// found in the catalog.
    /// </summary>
    public async Task<Dictionary<int, Substitution>> GetValuesForVehicleAsync(
        int frameId, int? engineId, OptionsPayload options, bool forPrint = false)
    {
        // An unset frame yields an empty result with no database call.
        if (frameId <= 0)
            return new Dictionary<int, Substitution>();

        // A null payload reads as every flag false and ParkingBrake null.
        options ??= new OptionsPayload();

        // Rows for unbound parameters must have a NULL OptionKind, and bound ones must match the
        // current Kind and State exactly. Engine-specific rows for @EngineId and engine-free rows
        // both qualify, and the ranking picks between them.
        var sql = $@"
WITH {OptionsCte},
matching_rows AS (
    SELECT h.ParameterId, h.Value, h.NotApplicable,
           N = ROW_NUMBER() OVER (PARTITION BY h.ParameterId
                                  ORDER BY h.Specificity DESC, h.Created DESC, h.Id DESC)
      FROM dbo.vehicle_test_history h
           LEFT JOIN opt o ON o.ParameterId = h.ParameterId
     WHERE h.FrameId = @FrameId
       AND (h.EngineId IS NULL OR h.EngineId = @EngineId)
       AND ((o.Kind IS NULL     AND h.OptionKind IS NULL)
         OR (o.Kind IS NOT NULL AND h.OptionKind = o.Kind AND h.OptionState = o.State))
)
SELECT h.ParameterId, h.Value, h.NotApplicable,
       ParameterType = p.[Type], ParameterFraction = p.Fraction, p.Delta, p.Step, p.RangeFrom, p.RangeTo,
       -- Есть ли значение в наборе. Считаем здесь, а не в C#: иначе пришлось бы тянуть
       -- наборы всех показателей ради проверки нескольких строк.
       --
       -- Сравнение ДВОИЧНОЕ, а не по коллации базы. Редактор сопоставляет значение
       -- со списком посимвольно (ComboValues.WithSavedValue, StringComparison.Ordinal),
       -- и «Белый» для него не «белый». Сравнивай мы здесь по Cyrillic_General_CI_AS,
       -- такое значение прошло бы проверку, а в списке не нашлось бы — ячейка осталась
       -- бы пустой без всякого объяснения. Два разных правила на одно решение хуже,
       -- чем одно строгое.
       InCatalog = CASE WHEN p.[Type] <> {(int)ParameterType.Combo} THEN 1
                         WHEN EXISTS (SELECT 1 FROM dbo.parameters_combo_values c
                                       WHERE c.ParameterId = p.Id
                                         AND c.Name COLLATE Latin1_General_BIN2
                                           = h.Value COLLATE Latin1_General_BIN2
                                         AND c.IsArchive = 0) THEN 1
                         ELSE 0 END
  FROM matching_rows h
       JOIN dbo.parameters p ON p.Id = h.ParameterId
 WHERE h.N = 1
   -- своё у каждого ТС: в историю не пишется, но строки могли остаться с тех пор,
   -- как признака не было, — другой машине их не подставляем
   AND p.NoHistory = 0;";

        // Opens its own connection, independent of any posting transaction.
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
        // The property names must match the @ names in OptionsCte. The cast sends the enum's
        // number, or NULL.
        var rows = await db.QueryAsync<Row>(sql, new
        {
            FrameId = frameId,
            EngineId = engineId,
            options.OptFrontFog,
            options.OptRearFog,
            options.OptDrl,
            options.OptHeadlightWasher,
            options.OptWindDeflectors,
            options.OptRunningBoards,
            options.OptSunStrip,
            ParkingBrake = (int?)options.ParkingBrake
        });

        // Not-applicable rows are always kept, with a null Value; other rows need text and must
        // pass the check. Example: a Number with RangeTo 10 and "12,5" is dropped in both modes.
        // Text "abc" in a Number is kept for print, since OutOfRange ignores unparseable text, but
        // dropped otherwise. N = 1 leaves one row per parameter, so ToDictionary meets no
        // duplicate key.
        return rows
            .Where(row => row.NotApplicable
                          || (!string.IsNullOrWhiteSpace(row.Value)
                              && (forPrint
                                  ? !OutOfRange(row.ParameterType, row.Value, row.RangeFrom, row.RangeTo)
                                  : IsAcceptable(row.ParameterType, row.Value, row.InCatalog, row.RangeFrom, row.RangeTo))))
            .ToDictionary(row => row.ParameterId,
                row => row.NotApplicable
                    ? new Substitution(null, true)
                    : new Substitution(Jitter(row), false));
    }

    /// <summary>Годится ли значение для подстановки.</summary>
    public static bool IsAcceptable(ParameterType type, string value, bool inCatalog,
        decimal? rangeFrom = null, decimal? rangeTo = null) => type switch
    {
        ParameterType.Number => decimal.TryParse(value.Replace(',', '.'), NumberStyles.Any,
                                    CultureInfo.InvariantCulture, out _)
                                && !OutOfRange(type, value, rangeFrom, rangeTo),
        ParameterType.Combo => inCatalog,
        // Пробелы и пустота отброшены раньше.
        _ => true
    };

    /// <summary>Значение ВНЕ нормируемой границы показателя: число с диапазоном.</summary>
    public static bool OutOfRange(ParameterType type, string value, decimal? rangeFrom, decimal? rangeTo)
    {
        // A non-number, null or unparseable value is treated as not out of range. The comma
        // becomes a dot and is parsed with the invariant culture, so "23,7" gives 23.7.
        if (type != ParameterType.Number
            || !decimal.TryParse(value?.Replace(',', '.'), NumberStyles.Any,
                CultureInfo.InvariantCulture, out var number))
            return false;

        // Both bounds are inclusive, and a missing bound is not checked. Example: RangeFrom 10
        // with "9,9" gives true, and with "10" gives false.
        return (rangeFrom.HasValue && number < rangeFrom.Value)
               || (rangeTo.HasValue && number > rangeTo.Value);
    }

    /// <summary>
    /// Feeds the row's parameter settings to JitterValue.
    /// </summary>
    private static string Jitter(Row row) => JitterValue(
        row.Value, row.ParameterType, row.ParameterFraction, row.Delta, row.Step, row.RangeFrom, row.RangeTo);

    /// <summary>
    /// Returns the value unchanged unless it is a Number, delta and step are set, the text parses,
    /// TryJitter succeeds and the rounded result stays within range. Otherwise the output is the
    /// result written with exactly `fraction` decimals and a comma.
    /// </summary>
    public static string JitterValue(string value, ParameterType type, int fraction,
        decimal? delta, decimal? step, decimal? rangeFrom, decimal? rangeTo)
    {
        if (type != ParameterType.Number)
            return value;

        if (delta is not { } dParameter || step is not { } sParameter)
            return value;

        if (!decimal.TryParse(value.Replace(',', '.'), NumberStyles.Any,
                CultureInfo.InvariantCulture, out var parametrizedValue))
            return value;

        if (!Utils.ParametersExts.TryJitter(parametrizedValue, dParameter, sParameter, out var jitter, rangeFrom, rangeTo))
            return value;

        // Math.Round on decimal rounds half to even by default, so 23.65 with fraction 1 becomes
        // 23.6.
        var rounded = Math.Round(jitter, fraction);
        // Rounding can push a value over a bound. Example: a jitter of 4.56 with RangeTo 4.57 and
        // fraction 1 rounds to 4.6, so the original value is returned instead.
        if ((rangeFrom.HasValue && rounded < rangeFrom.Value)
            || (rangeTo.HasValue && rounded > rangeTo.Value))
            return value;

        // Gives the same shape as Format and the stored answers: "23,7" rather than "23.7".
        return rounded.ToString($"F{fraction}", CultureInfo.InvariantCulture).Replace('.', ',');
    }

    // Только вставка, существующее значение не трогается ни при каких условиях:
    // вспомогательная историчка не должна уметь испортить документ, проводимый в этой транзакции.
    public static async Task<int> SaveFromChecklistAsync(DocChecklistModel checklist, IDbTransaction transaction)
    {
        // A null checklist or a FrameId that is null or ≤ 0 writes nothing and returns 0.
        if (checklist?.FrameId is not > 0)
            return 0;

        // Uses the caller's connection so every insert joins the posting transaction; a failure
        // here rolls back the document too.
        var db = (SqlConnection)transaction.Connection!;
        // The result is the number of rows inserted.
        var count = await db.ExecuteAsync(SaveFromChecklistSql, new
        {
            ChecklistId = checklist.Id,
            FrameId = checklist.FrameId.Value,
            checklist.EngineId,
            checklist.OptFrontFog,
            checklist.OptRearFog,
            checklist.OptDrl,
            checklist.OptHeadlightWasher,
            checklist.OptWindDeflectors,
            checklist.OptRunningBoards,
            checklist.OptSunStrip,
            ParkingBrake = (int?)checklist.ParkingBrake
        }, transaction);

        // Runs after the table answers, in the same transaction. Any key the first step filled is
        // then seen by the measurement NOT EXISTS check and not written again.
        count += await SaveMeasurementsAsync(checklist, db, transaction);

        return count;
    }

    /// <summary>
    /// Loads the candidate parameters, keeps those IsChecklistMeasurement accepts, and sends one
    /// insert per non-null observation. The return value is the sum of rows inserted.
    /// </summary>
    private static async Task<int> SaveMeasurementsAsync(DocChecklistModel checklist, SqlConnection db,
        IDbTransaction transaction)
    {
        // The transaction must be passed here too: SqlClient rejects a command without it on a
        // connection that has a pending local transaction.
        var parameters = (await db.QueryAsync<ParameterModel>(MeasurementParametersSql, transaction: transaction))
            .Where(Utils.ParametersExts.IsChecklistMeasurement);

        var count = 0;
        foreach (var parameter in parameters)
        {
            var observation = MeasurementObservation(checklist, parameter);
            if (observation is null)
                continue;

            // EngineId is used only in the NOT EXISTS check; the row itself is stored with
            // EngineId NULL, as in SaveFromChecklistSql.
            count += await db.ExecuteAsync(SaveMeasurementSql, new
            {
                ParameterId = parameter.Id,
                FrameId = checklist.FrameId.Value,
                EngineId = checklist.EngineId,
                observation.OptionKind,
                observation.OptionState,
                observation.Value,
                observation.NotApplicable,
                ChecklistId = checklist.Id
            }, transaction);
        }

        return count;
    }

    /// <summary>
    /// One measurement to store. When NotApplicable is true, Value is null; OptionKind is null for
    /// parameters bound to no option.
    /// </summary>
    public record Observation(string? Value, bool NotApplicable, byte? OptionKind, byte OptionState);

    /// <summary>
    /// Returns null, and so writes nothing, when an option-bound parameter's flag is not set or its
    /// field is not in OptionColumns. Returns a not-applicable observation when the fallback flag
    /// is true. Otherwise it returns the formatted value from Path, optionally joined with the one
    /// from SecondPath. Example with fraction 1: 23.74 and 23.61 give "23,7\r\n23,6", while 23.74
    /// and 23.71 give "23,7".
    /// </summary>
    public static Observation? MeasurementObservation(DocChecklistModel checklist, ParameterModel parameter)
    {
        // Unbound parameters keep kind null and state 0, the key SaveFromChecklistSql uses for
        // unbound rows.
        byte? kind = null;
        byte state = 0;

        if (!string.IsNullOrWhiteSpace(parameter.ShowValueWhenSet))
        {
            var field = Field(parameter.ShowValueWhenSet);
            var index = Array.IndexOf(OptionColumns, field);
            // A missing property, a null value or any non-true value all count as not set.
            if (index < 0 || Read(checklist, field) is not true)
                return null;

            // State 1 is what OptionsCte computes for a set flag, so the reader will match this
            // row.
            kind = (byte)index;
            state = 1;
        }

        // The fallback wins over any value that is present.
        if (!string.IsNullOrWhiteSpace(parameter.ShowFallbackWhenSet)
            && Read(checklist, Field(parameter.ShowFallbackWhenSet)) is true)
            return new Observation(null, true, kind, state);

        var value = Format(Read(checklist, Field(parameter.Path)), parameter.Fraction);
        var secondValue = string.IsNullOrWhiteSpace(parameter.SecondPath)
                              ? null
                              : Format(Read(checklist, Field(parameter.SecondPath)), parameter.Fraction);
        // Writes one value when only one side exists or both are equal, and both on separate lines
        // otherwise.
        var cell = value is null
                       ? secondValue
                       : secondValue is null || secondValue == value
                       ? value
                       : value + "\r\n" + secondValue;

        return cell is null ? null : new Observation(cell, false, kind, state);
    }

    /// <summary>DocChecklistModel|FrontWheelRadius → FrontWheelRadius. Путь в
    /// БД — через '|', последний сегмент — имя свойства модели.</summary>
    private static string? Field(string? path) => path?.Split('|').LastOrDefault()?.Trim();

    /// <summary>Свойство модели по имени, без знания типа.</summary>
    private static object? Read(DocChecklistModel checklist, string? field) =>
        field is null ? null : typeof(DocChecklistModel).GetProperty(field)?.GetValue(checklist);

    /// <summary>Значение в виде ответа: число — с точностью показателя и запятой,
    /// прочее — текст без пробелов по краям.</summary>
    private static string? Format(object? value, int fraction) => value switch
    {
        decimal number => Math.Round(number, fraction)
            .ToString($"F{fraction}", CultureInfo.InvariantCulture).Replace('.', ','),
        null => null,
        _ => string.IsNullOrWhiteSpace(value.ToString()) ? null : value.ToString()!.Trim()
    };

    /// <summary>
    /// Deletes the rows this checklist inserted for the given frame. A frame that is null or ≤ 0
    /// deletes nothing and returns 0.
    /// </summary>
    public static async Task<int> RemoveChecklistTraceAsync(int checklistId, int? frameId,
        IDbTransaction transaction)
    {
        if (frameId is not > 0)
            return 0;

        // Runs on the caller's connection and transaction, like the save path.
        return await ((SqlConnection)transaction.Connection!).ExecuteAsync(RemoveChecklistTraceSql,
            new { ChecklistId = checklistId, FrameId = frameId }, transaction);
    }

    /// <summary>
    /// Only rows stamped with this ChecklistId go; rows other checklists wrote for the same keys
    /// stay.
    /// </summary>
    public const string RemoveChecklistTraceSql = @"DELETE FROM dbo.vehicle_test_history
               WHERE FrameId = @frameId AND ChecklistId = @checklistId";

    /// <summary>
    /// The same non-empty test raw_rows applies, written against the alias s.
    /// </summary>
    public const string NonEmptyRowFilter = @"s.NotApplicable = 1 OR ISNULL(LTRIM(RTRIM(s.Value)), '') <> ''";

    /// <summary>
    /// The same test as the final WHERE of SaveFromChecklistSql, written against the alias g.
    /// </summary>
    public const string MeaningfulValueFilter = @"g.NotApplicable = 1 OR ISNULL(g.Value, N'') <> N''";

    /// <summary>
    /// The same text as the Value expression in ready_rows, with the type written as a literal. It
    /// expects NotApplicable, [Type], Text and Fraction in scope.
    /// </summary>
    public const string ValueExpression = @"TRIM(CHAR(9) + CHAR(10) + CHAR(13) + N' ' FROM (CASE
               WHEN NotApplicable = 1 THEN NULL
               WHEN [Type] = 1 THEN
                    FORMAT(TRY_CONVERT(DECIMAL(18, 6), Text),
                           N'0' + CASE WHEN Fraction > 0
                                       THEN N'.' + REPLICATE(N'0', Fraction) ELSE N'' END,
                           'ru-RU')
               ELSE Text
           END))";

    /// <summary>
    /// Selects active parameters with Source = 99 whose Path starts with 'DocChecklistModel|' and
    /// that have at least one row in gosts_indicator_values. The columns are the ones
    /// MeasurementObservation reads.
    /// </summary>
    public const string MeasurementParametersSql = @"
SELECT p.Id, p.Source, p.[Type], p.Fraction, p.Path, p.SecondPath, p.ShowValueWhenSet, p.ShowFallbackWhenSet
  FROM dbo.parameters p
 WHERE p.Source = 99 AND p.IsActive = 1 AND p.Path LIKE 'DocChecklistModel|%'
   AND EXISTS (SELECT 1 FROM dbo.gosts_indicator_values iv WHERE iv.ParameterId = p.Id)";

    /// <summary>
    /// A single-row form of the final insert in SaveFromChecklistSql, with the same key check and
    /// the same locks. 255 stands in for a NULL OptionKind as byte.MaxValue does there, and the
    /// statement inserts 1 row or 0.
    /// </summary>
    public const string SaveMeasurementSql = @"
INSERT INTO dbo.vehicle_test_history
       (ParameterId, FrameId, EngineId, OptionKind, OptionState, Value, NotApplicable,
        ChecklistId, CreatedBy, Created)
SELECT @ParameterId, @FrameId, NULL, @OptionKind, @OptionState, @Value, @NotApplicable,
       @ChecklistId, SUSER_SNAME(), GETDATE()
 WHERE NOT EXISTS (SELECT 1 FROM dbo.vehicle_test_history h WITH (UPDLOCK, HOLDLOCK)
                    WHERE h.ParameterId = @ParameterId
                      AND h.FrameId     = @FrameId
                      AND (h.EngineId IS NULL OR h.EngineId = @EngineId)
                      AND ISNULL(h.OptionKind, 255) = ISNULL(@OptionKind, 255)
                      AND h.OptionState = @OptionState);";

    /// <summary>
    /// Dapper fills this by column name, so the aliases ParameterType and ParameterFraction in the
    /// read query must keep these names; InCatalog arrives as 0 or 1.
    /// </summary>
    private sealed class Row
    {
        public int ParameterId { get; set; }
        public string? Value { get; set; }
        public ParameterType ParameterType { get; set; }
        public int ParameterFraction { get; set; }
        public decimal? Delta { get; set; }
        public decimal? Step { get; set; }
        public decimal? RangeFrom { get; set; }
        public decimal? RangeTo { get; set; }
        public bool InCatalog { get; set; }
        public bool NotApplicable { get; set; }
    }

    /// <summary>
    /// One prefilled answer; Value is null whenever NotApplicable is true.
    /// </summary>
    public record Substitution(string? Value, bool NotApplicable);
}
