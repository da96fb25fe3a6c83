/*
 * Builds output values for documents from a catalogue of parameter definitions.
 * GetParametersValuesAsync reads each value by walking a "|"-separated path through a shared
 * dictionary of entities, loading and caching referenced records by reflection, then appends
 * values already computed elsewhere. ExecuteRoslynCodeAsync adds computed parameters in Sort
 * order, each able to read the list built so far, and SetImagesAsync resolves image parameters to
 * file records. Tagging, duplicate handling and random numeric jitter reshape the list, and
 * SetParametersOutput formats values by type and applies not-applicable text and output
 * conditions. Problems that allow processing to go on are collected as messages rather than
 * thrown.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Reflection;
using Velsabex.Services;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Parameters;
// ReSharper disable InconsistentNaming

namespace Velsabex.Utils;

/// <summary>
/// Stateless helpers; all shared state arrives through the lists and dictionaries passed in, and
/// several methods mutate those arguments in place.
/// </summary>
public static class ParametersExts
{
    /// <summary>
    /// Вывод по умолчанию для показателя, помеченного «Не применяется» и не имеющего своей замены.
    /// </summary>
    public const string NotApplicableText = "Не применяется";

    /// <summary>
    /// Склеивает первые <paramref name="i"/> сегментов пути — например ("Claim", "Organization") → "Claim|Organization".
    /// </summary>
    public static string? SourceName(string[]? s, int i)
    {
        // A negative count yields null, while zero yields an empty string because Take(0) returns
        // no segments.
        if (s is null || i < 0)
            return null;

        // For ("Claim", "Organization", "Name") and i = 2 this gives "Claim|Organization", the key
        // under which GetParametersValuesAsync stores the record reached after two segments.
        return string.Join("|", s.Take(i));
    }

    /// <summary>
    /// A null check renders as an empty string; an unknown Format value throws rather than guessing
    /// a layout.
    /// </summary>
    public static string GaugeCheckToString(GaugesCheckModel? check)
    {
        if (check == null)
            return string.Empty;

        // NewRow puts the document reference and its dates on separate lines with CRLF; every
        // other delimiter uses a single space.
        var delimiter = check.Delimeter == DelimeterType.NewRow ? "\r\n" : " ";
        // A default DateTime in Expired means there is no end date, so the "до" part is left out.
        var hasExpired = check.Expired != default;
        switch (check.Format)
        {
            case GaugesCheckDateFormat.DoubleDate:
                // With both dates the text reads "{Document} от dd.MM.yyyy до dd.MM.yyyy"; without
                // an end date only the start date follows.
                return hasExpired ? $"{check.Document}{delimiter}от {check.Start:dd.MM.yyyy} до {check.Expired:dd.MM.yyyy}" : $"{check.Document}{delimiter}от {check.Start:dd.MM.yyyy}";
            case GaugesCheckDateFormat.SingleDate:
                // The single-date form shows only the end date; with no end date it falls back to
                // the bare document text, or an empty string when Document is null.
                return hasExpired ? $"{check.Document}{delimiter}до {check.Expired:dd.MM.yyyy}" : check.Document ?? "";
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns the Russian month name in the genitive form used after a day number, so day 5 in
    /// month 3 reads "5 марта".
    /// </summary>
    public static string MonthToRuString(DateTime d)
    {
        return d.Month switch
        {
            1 => "января",
            2 => "февраля",
            3 => "марта",
            4 => "апреля",
            5 => "мая",
            6 => "июня",
            7 => "июля",
            8 => "августа",
            9 => "сентября",
            10 => "октября",
            11 => "ноября",
            12 => "декабря",
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Null parameter or null Value gives an empty string; a value that cannot be read as a date
    /// throws, naming the parameter and its raw value.
    /// </summary>
    public static string FormatDateTime(ParameterValueModel parameter)
    {
        if (parameter?.Value is null)
            return "";

        // DateTime values pass straight through; anything else is parsed as text, first under
        // ru-RU and then under the invariant culture.
        if (!TryConvertToDateTime(parameter.Value, out var date))
            throw new Exception($"Параметр {parameter.ParameterName} #{parameter.ParameterId} заявлен как дата, " +
                                $"но значение «{parameter.Value}» не удалось преобразовать к дате");

        // Stays null for Raw and NormalizeSign, and DateTime.ToString(null) then uses the current
        // culture's general format.
        string? format = null;
        switch (parameter.OutputFormat)
        {
            case OutputFormat.Full:
                format = "dd.MM.yyyy";
                break;
            case OutputFormat.NormalizeRuLong:
                // Here the date text is fully built first and then handed to ToString as the
                // format; it contains only digits, spaces, a dot and Cyrillic letters, none of
                // which are DateTime specifiers, so they come through as written.
                format = $"{date:dd} {MonthToRuString(date)} {date:yyyy} г.";
                break;
            case OutputFormat.NormalizeRuLongFirstZero:
                // Same as the long form but the leading zero of the day is trimmed, so day "05"
                // becomes "5"; days 10 to 31 are unchanged.
                format = $"{date.ToString("dd").TrimStart('0')} {MonthToRuString(date)} {date:yyyy} г.";
                break;
            case OutputFormat.NormalizeRu:
                format = $"{date:dd} {MonthToRuString(date)} {date:yyyy}";
                break;
            case OutputFormat.DateOutChecklist:
                format = "dd.MM.yy";
                break;
            // NormalizeSign is a number format; for a date it falls through to the general format
            // together with Raw.
            case OutputFormat.Raw:
            case OutputFormat.NormalizeSign:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return date.ToString(format);
    }

    /// <summary>
    /// Null parameter or null Value gives an empty string; a value that cannot be read as a number
    /// throws with the parameter name and raw value.
    /// </summary>
    public static string FormatNumber(ParameterValueModel parameter)
    {
        if (parameter?.Value is null)
            return "";

        if (!TryConvertToDecimal(parameter.Value, out var value))
            throw new Exception($"Параметр {parameter.ParameterName} #{parameter.ParameterId} заявлен как число, " +
                                $"но значение «{parameter.Value}» не удалось преобразовать к числу");
        string result;
        // A non-zero fraction keeps the decimal as it is, using the current culture's decimal
        // separator; zero fraction converts to int, which rounds to nearest with ties to even, so
        // 2.5 becomes "2" and 3.5 becomes "4".
        if (parameter.ParameterFraction != 0)
            result = $"{value}"; //-V3044
        else
            result = $"{Convert.ToInt32(value)}"; //-V3044

        switch (parameter.OutputFormat)
        {
            case OutputFormat.NormalizeSign:
                // Only strictly positive values get a "+"; zero stays "0" and negatives already
                // carry their "-".
                return value > 0 ? $"+{result}" : result;
            // Date-oriented formats have no meaning for numbers, so they all return the plain
            // text.
            case OutputFormat.Raw or OutputFormat.Full or OutputFormat.NormalizeRuLong or OutputFormat.DateOutChecklist
                or OutputFormat.NormalizeRu or OutputFormat.NormalizeRuLongFirstZero:
                return result;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Держит ли показатель собственное значение (числом или текстом), а не помечен «Не применяется».
    /// </summary>
    public static bool HoldsOwnValue(ParameterValueModel? value)
    {
        if (value is null || value.NotApplicable)
            return false;

        // Text, date and other non-number types count as holding a value whenever they are not
        // marked not-applicable, even if the value is null; numbers must also parse.
        return value.ParameterType != ParameterType.Number || TryConvertToDecimal(value.Value, out _);
    }

    /// <summary>
    /// Numeric boxes are widened directly; everything else is turned into text and parsed, and null
    /// or blank text fails with result 0.
    /// </summary>
    private static bool TryConvertToDecimal(object? value, out decimal result)
    {
        switch (value)
        {
            case decimal d:
                result = d;
                return true;
            case int i:
                result = i;
                return true;
            case long l:
                result = l;
                return true;
            case short s:
                result = s;
                return true;
            // Converting double or float to decimal can change the last digits, because the binary
            // value is carried over rather than its printed text.
            case double db:
                result = (decimal)db;
                return true;
            case float f:
                result = (decimal)f;
                return true;
            default:
            {
                var text = Convert.ToString(value)?.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    result = 0m;
                    return false;
                }

                // число из текста с запятой (26,3)
                text = text.Replace(',', '.');
                // NumberStyles.Any under the invariant culture also accepts surrounding spaces, a
                // leading sign and exponent notation, so "26,3" becomes "26.3" and parses to 26.3.
                return decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
            }
        }
    }

    /// <summary>
    /// Конвертирует знаечние в дату время, учитывает формат russian
    /// </summary>
    private static bool TryConvertToDateTime(object? value, out DateTime result)
    {
        // DateTime values are returned as they are; other values go through text parsing, and null
        // or blank text fails with a default result.
        switch (value)
        {
            case DateTime dt:
                result = dt;
                return true;
            default:
            {
                var text = Convert.ToString(value)?.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    result = default;
                    return false;
                }

                // ru-RU is tried first, so a day-first text such as dd.MM.yyyy is read as day then
                // month; only when that fails is the invariant culture tried.
                return DateTime.TryParse(text, CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out result) ||
                       DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            }
        }
    }

    /// <summary>
    /// Accepts bool, and int or long where any non-zero counts as true; text is trimmed and
    /// compared in lower case against Russian and English words and "1"/"0".
    /// </summary>
    private static bool TryConvertToBool(object? value, out bool result)
    {
        switch (value)
        {
            case bool b:
                result = b;
                return true;
            case int i:
                result = i != 0;
                return true;
            case long l:
                result = l != 0;
                return true;
            default:
                // Convert.ToString on null yields an empty string, which matches no case, so null
                // ends in failure with result false.
                switch (Convert.ToString(value)?.Trim().ToLowerInvariant())
                {
                    case "true" or "истина" or "да" or "1":
                        result = true;
                        return true;
                    case "ложь" or "false" or "нет" or "0":
                        result = false;
                        return true;
                    default:
                        result = false;
                        return false;
                }
        }
    }

    /// <summary>
    /// Splits a multi-item value on semicolons and puts each item on its own line.
    /// </summary>
    public static string ParameterWordWrap(ParameterValueModel parameter)
    {
        if (parameter?.Value is null)
            return "";

        var value = Convert.ToString(parameter.Value);
        if (string.IsNullOrWhiteSpace(value))
            return "";

        // Entries are trimmed but empty ones are kept, so "a; b;;c" becomes four lines with a
        // blank third line.
        var lines = value.Split(';', StringSplitOptions.TrimEntries);
        var result = string.Join("\r\n", lines);
        return result;
    }

    /// <summary>
    /// Для показателей-изображений находит файл: по пути к вложениям — среди файлов документа,
    /// иначе — по id записи о файле в значении
    /// </summary>
    public static async Task SetImagesAsync(this List<ParameterValueModel> resultParameters, List<ParameterResultMessageModel>? messages = null)
    {
        // One service instance is reused for every lookup in this call.
        var filesService = new FilesCrudService();
        // Only image parameters are handled here; their Value may be replaced by a file Id and
        // Filename is always set when a file is found.
        foreach (var parameter in resultParameters.Where(w => w.SourceType is SourceType.ImageAll or SourceType.ImageProtocol))
        {
            if (AttachedFilesCatalog.TryParsePath(parameter.ParameterPath, out var entity, out var fileType))
            {
                // имя таблицы документа нужно для поиска его файлов
                var tableName = entity.GetCustomAttribute<TableAttribute>()?.Name;
                // Without a table name on the entity type or a positive owner document Id there is
                // nothing to search by, so the parameter is left as it is.
                if (string.IsNullOrWhiteSpace(tableName) || parameter.MasterId <= 0)
                    continue;

                // Selects files linked to this document through files_sources by table name and
                // document Id and of the requested file type, ordered by ascending Id so that
                // "first" means the lowest Id.
                var files = await filesService.GetListAsync($"""
                        EXISTS (SELECT NULL FROM files_sources fs
                                WHERE fs.Source = @Source AND fs.FileId = x.Id AND fs.SourceId = @SourceId)
                        AND x.[Type] = @Type 
                        """,
                    new { Source = tableName, SourceId = parameter.MasterId, Type = (int)fileType }, orderBy: " x.Id asc ");

                var warnings = new List<string>();
                // Random.Shared is passed in so that facsimile choice varies between runs;
                // warnings are collected first and only forwarded when a message list was given.
                var file = ChooseAttachedFile(files, fileType, Random.Shared, warnings);
                foreach (var warning in warnings)
                    messages?.Add(new ParameterResultMessageModel { MessageType = ParameterResultMessageType.Warning, Message = $"«{parameter.ParameterName}»: {warning}" });
                if (file is null)
                    continue;

                // The Value becomes the chosen file's Id, the same form the non-attached branch
                // below expects to find.
                parameter.Value = file.Id;
                parameter.Filename = file.Filename;
            }
            else
            {
                // значение — id записи о файле
                if (parameter.Value is null)
                    continue;

                int id;
                // Only a boxed int is accepted; a long, text or any other type throws with a hint
                // to check the data path.
                switch (parameter.Value)
                {
                    case int valueId:
                        id = valueId;
                        break;
                    default:
                        throw new Exception("Значение параметра изображения " +
                                            $"{parameter.ParameterName} #{parameter.ParameterId} " +
                                            "должно быть числом - проверьте путь к данным");
                }

                // A missing file record is fatal for this parameter and throws instead of
                // producing a warning.
                var file = await filesService.GetAsync(id);
                if (file is null)
                    throw new Exception("Не найдена запись о файле для " +
                                        $"{parameter.ParameterName} #{parameter.ParameterId} - проверьте путь к данным");

                parameter.Filename = file.Filename;
            }
        }
    }

    /// <summary>
    /// Для факсимиле выбирает случайное изображение png/jpeg, для прочих видов файлов — первый файл.
    /// </summary>
    public static FileModel? ChooseAttachedFile(IReadOnlyList<FileModel> files, FileType fileType, Random random, List<string> warnings)
    {
        // File types outside the facsimile set take the first file, which with the ascending-Id
        // query above is the oldest link; several matches add one warning naming the file used.
        if (!JalriTo.AttachedFilesCatalog.Facsimiles.Contains(fileType))
        {
            if (files.Count > 1)
                warnings.Add($"найдено {files.Count} файлов вида «{fileType.GetDisplayName()}» — взят первый ({files[0].Filename})");
            return files.FirstOrDefault();
        }

        // Only PNG and JPEG by MIME type are eligible; every other file of the facsimile type
        // produces its own "skipped" warning.
        var images = files.Where(f => f.MimeType is "image/png" or "image/jpeg").ToList();
        foreach (var skipped in files.Except(images))
            warnings.Add($"файл «{skipped.Filename}» вида «{fileType.GetDisplayName()}» — не png/jpeg, пропущен");

        // Next(count) returns an index from 0 to count - 1, so each eligible image is equally
        // likely; no eligible image gives null and the parameter keeps its value.
        return images.Count == 0 ? null : images[random.Next(images.Count)];
    }
    
    /// <summary>
    /// Copies each entry's Tag from the catalogue by ParameterId and gives every entry a sequential
    /// Id starting at 1; entries whose tag is null or blank are removed afterwards.
    /// </summary>
    public static void SetParametersTags(this List<ParameterValueModel> parameters, List<ParameterModel> allParameters)
    {
        int id = 1;
        List<ParameterValueModel> forRemove = [];
        foreach (ParameterValueModel p in parameters)
        {
            var finded = allParameters.FirstOrDefault(f => f.Id == p.ParameterId);
            p.Tag = finded?.Tag;
            // Ids are assigned before removal, so the survivors keep gaps, for example 1, 3, 4
            // when the second entry had no tag.
            p.Id = id++;
            //Если тэг не указан - удаляем параметр
            if (string.IsNullOrWhiteSpace(p.Tag))
                forRemove.Add(p);
        }

        // Removal happens after the loop because changing a List while enumerating it with foreach
        // throws.
        foreach (var p in forRemove)
            parameters.Remove(p);
    }

    /// <summary>
    /// Обработка параметров cо одинаковыми тегами
    /// </summary>
    public static void ProceedDuplicates(
        this List<ParameterValueModel> parameters,
        List<ParameterResultMessageModel> messages)
    {
        // ToList fixes the set of repeated tags before any entries are removed from the list
        // during the loop.
        foreach (var duplicate in parameters
                     .GroupBy(t => t.Tag)
                     .Where(g => g.Count() > 1)
                     .Select(g => g.Key)
                     .ToList())
        {
            // Entries are told apart by Id further down, so this depends on distinct Ids such as
            // those SetParametersTags assigns.
            var parameterDuplicates = parameters.Where(w => w.Tag == duplicate).ToList();
            var docParameterDuplicates = parameterDuplicates.Where(w => w.SourceType == SourceType.Condition).ToList();

            // More than one Condition-sourced entry with the same tag is reported as an error, but
            // the first of them is still kept.
            if (docParameterDuplicates.Count > 1)
            {
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Error,
                    Message = $"В документах заявителя параметр {duplicate} встречается более 1 раза"
                });
            }

            var docParameter = docParameterDuplicates.FirstOrDefault();
            var checkListParameterDuplicates = parameterDuplicates.Where(w => w.SourceType == SourceType.CheckList).ToList();

            if (checkListParameterDuplicates.Count > 1)
            {
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Error,
                    Message = $"В чеклисте параметр {duplicate} встречается более 1 раза"
                });
            }
            var checkListParameter = checkListParameterDuplicates.FirstOrDefault();
            var anotherParameters = parameterDuplicates.Where(w => w.SourceType != SourceType.CheckList && w.SourceType != SourceType.Condition).ToList();
            ParameterValueModel? needParameter = null;
            // Preference order is Condition source, then CheckList, then the first of the rest;
            // only the first choice is made without a warning.
            if (docParameter != null)
            {
                needParameter = docParameter;
            }

            if (needParameter == null && checkListParameter != null)
            {
                needParameter = checkListParameter;
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Warning,
                    Message = $"Параметр {duplicate} встречается более 1 раза. Взяли из чек-листа"
                });
            }

            // Because the group has at least two entries that fall into one of the three lists, a
            // kept entry is always found by this point.
            if (needParameter == null)
            {
                needParameter = anotherParameters.FirstOrDefault();
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Warning,
                    Message = $"Параметр {duplicate} встречается более 1 раза. Взяли первый попавшийся"
                });
            }

            if (needParameter != null)
            {
                // Every other entry of the group is removed by Id; for a tag shared by a Condition
                // entry and a CheckList entry, only the Condition entry remains.
                var forRemove = parameterDuplicates.Where(w => w.Id != needParameter.Id).ToList();
                foreach (var tr in forRemove)
                {
                    parameters.RemoveAll(r => r.Id == tr.Id);
                }
            }
        }
    }

    /// <summary>
    /// Только сообщает о повторяющихся тегах, ничего не удаляя
    /// </summary>
    public static void ProceedDuplicatesAbs(
        this List<ParameterValueModel> parameters,
        List<ParameterResultMessageModel> messages)
    {
        // Adds one error per repeated tag, whatever the number of repeats, and leaves the list
        // unchanged.
        foreach (var duplicate in parameters
                     .GroupBy(t => t.Tag)
                     .Where(g => g.Count() > 1)
                     .Select(g => g.Key)
                     .ToList())
        {
            messages.Add(new()
            {
                MessageType = ParameterResultMessageType.Error,
                Message = $"Тэг '{duplicate}' встречается более 1 раза"
            });
        }
    }

    /// <summary>
    /// Случайный допуск измеренного числового значения.
    /// </summary>
    public static void ApplyNumericJitter(List<ParameterValueModel> parameters, List<ParameterModel> allParameters)
    {
        // Each eligible numeric value is replaced in place by a random nearby value; entries that
        // fail any check keep their value.
        foreach (var p in parameters)
        {
            // Values taken from the checklist or from conditions are never shifted.
            if (p.SourceType is SourceType.CheckList or SourceType.Condition)
                continue;

            var parameter = allParameters.FirstOrDefault(a => a.Id == p.ParameterId);
            // The catalogue entry must be a Number with positive Delta and Step; the property
            // pattern also rules out a missing entry and null Delta or Step.
            if (parameter is not { Type: ParameterType.Number, Delta: > 0, Step: > 0 })
                continue;

            if (!TryConvertToDecimal(p.Value, out var baseValue))
                continue;

            // For base 10, Delta 0.5 and Step 0.2 there are at most 2 steps either way, so the
            // candidates are 9.6, 9.8, 10.0, 10.2 and 10.4.
            if (!TryJitter(baseValue, parameter.Delta!.Value, parameter.Step!.Value, out var jittered, parameter.RangeFrom, parameter.RangeTo))
                continue;

            // Rounding to the parameter's fraction uses ties-to-even and can push a value just
            // past a range edge, hence the second range check below.
            var rounded = Math.Round(jittered, parameter.Fraction);
            if (rounded < parameter.RangeFrom || rounded > parameter.RangeTo)
                continue;

            p.Value = rounded;
            // A changed value is marked with the computed-source type, which also keeps a later
            // run from treating it as checklist or condition data.
            p.SourceType = SourceType.RoslynCode;
        }
    }

    /// <summary>
    /// Случайное отклонение в диапазоне [-delta; +delta] с шагом step.
    /// При отклонении не должно выйти за диапазон [rangeFrom; rangeTo].
    /// </summary>
    public static bool TryJitter(decimal baseValue, decimal delta, decimal step, out decimal result, decimal? rangeFrom = null, decimal? rangeTo = null)
    {
        // On every failure path result stays equal to the base value.
        result = baseValue;
        if (delta <= 0 || step <= 0)
            return false;

        // Only whole steps fit into delta, so delta 0.5 and step 0.2 give 2, and a step larger
        // than delta gives 0 and a refusal.
        var maxSteps = (int)Math.Floor(delta / step);
        if (maxSteps <= 0)
            return false;

        // при выходе значения за диапазон отклонение к нему неприменимо
        if (baseValue < rangeFrom || baseValue > rangeTo)
            return false;

        var minK = -maxSteps;
        var maxK = maxSteps;

        // The lower bound is raised to the first whole step still at or above rangeFrom; a null
        // bound leaves the symmetric limit in place.
        if (rangeFrom != null)
        {
            var k = (rangeFrom.Value - baseValue) / step;
            if (k > minK)
                minK = (int)Math.Ceiling(k);
        }

        // With base 10, step 0.2 and rangeTo 10.1, k is 0.5, which floors to 0, so the value may
        // only stay or go down.
        if (rangeTo != null)
        {
            var k = (rangeTo.Value - baseValue) / step;
            if (k < maxK)
                maxK = (int)Math.Floor(k);
        }

        // Happens when the range leaves no whole-step position around the base value.
        if (minK > maxK)
            return false;

        // The upper bound of Next is exclusive, so maxK + 1 makes maxK itself a possible step
        // count; zero steps, meaning no change, is also possible.
        var jitteredSteps = Random.Shared.Next(minK, maxK + 1);
        var jittered = baseValue + jitteredSteps * step;

        // ненулевое значение при отклонении не становится нулём и не меняет знак
        if (baseValue != 0 && (jittered == 0 || Math.Sign(jittered) != Math.Sign(baseValue)))
            return false;

        // A rejected draw is not retried; for base 0.1 and step 0.1, drawing -1 gives 0 and the
        // whole call returns false.
        result = jittered;
        return true;
    }
    
    /// <summary>
    /// Runs three passes in a fixed order: type formatting, not-applicable replacement, then output
    /// conditions, which may also append catalogue entries missing from the list.
    /// </summary>
    public static void SetParametersOutput(this List<ParameterValueModel> parameters, List<ParameterModel> allParameters,
        Dictionary<string, object?> pathDictionary, List<ParameterResultMessageModel>? messages = null,
        IReadOnlyDictionary<int, VehicleTestHistoryService.Substitution>? history = null,
        ICollection<ParameterModel>? emptyByCondition = null)
    {
        // Formatting runs first, so the replacement texts written by the next two passes are never
        // parsed as numbers or dates, and condition checks see already formatted values.
        SetParametersFormat(parameters, allParameters);
        ApplyNotApplicable(parameters, allParameters);
        ApplyOutputCondition(parameters, allParameters, pathDictionary, messages, history, emptyByCondition);
    }

    /// <summary>
    /// Прогон вывода по чек-листу: возвращает показатели, значение которых выводится по условию,
    /// но не заполнено
    /// </summary>
    public static List<ParameterModel> EmptyByOutputCondition(this List<ParameterValueModel> values, List<ParameterModel> measurements,
        DocChecklistModel checklist, IReadOnlyDictionary<int, VehicleTestHistoryService.Substitution>? history)
    {
        // Runs the output pass over a dictionary holding only the checklist, with no message list,
        // so warnings are dropped and only the empty-by-condition parameters are returned; the
        // values list is still modified.
        List<ParameterModel> emptyByCondition = [];
        // The key must be "DocChecklistModel" because condition paths and IsChecklistMeasurement
        // refer to the checklist under that entity name.
        SetParametersOutput(values, measurements, new Dictionary<string, object?> { ["DocChecklistModel"] = checklist },
            history: history, emptyByCondition: emptyByCondition);
        return emptyByCondition;
    }

    /// <summary>
    /// Показатель, читаемый прямо из свойства чек-листа
    /// </summary>
    public static bool IsChecklistMeasurement(ParameterModel? parameter) =>
        parameter is { Source: SourceType.Document } &&
        parameter.Path?.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) is { Length: 2 } path &&
        path[0] == "DocChecklistModel";

    /// <summary>
    /// Подставляет значение, записанное для показателя в истории подмен
    /// </summary>
    private static bool TryFromHistory(ParameterValueModel resultParameter, ParameterModel parameter,
        IReadOnlyDictionary<int, VehicleTestHistoryService.Substitution>? history)
    {
        // Applies only to Document-sourced parameters read directly from a checklist property, and
        // only when history holds an entry under the catalogue parameter's Id.
        if (history is null || !IsChecklistMeasurement(parameter) || !history.TryGetValue(parameter.Id, out var substitution))
            return false;

        // A not-applicable substitution writes the parameter's own fallback text, or the default
        // text when that is blank, in place of the recorded value.
        resultParameter.Value = substitution.NotApplicable
            ? string.IsNullOrWhiteSpace(parameter.FallbackText) ? NotApplicableText : parameter.FallbackText
            : substitution.Value;
        return true;
    }

    /// <summary>
    /// Any entry flagged not applicable gets its fallback text, whatever value it held; with no
    /// catalogue entry or a blank fallback the default text is used.
    /// </summary>
    private static void ApplyNotApplicable(List<ParameterValueModel> parameters, List<ParameterModel> allParameters)
    {
        foreach (var resultParameter in parameters)
        {
            if (!resultParameter.NotApplicable)
                continue;

            var parameter = allParameters.FirstOrDefault(f => f.Id == resultParameter.ParameterId);
            resultParameter.Value = string.IsNullOrWhiteSpace(parameter?.FallbackText)
                ? NotApplicableText
                : parameter.FallbackText;
        }
    }

    /// <summary>
    /// Применяет условия вывода: при сработавшем условии выводит замену, иначе приклеивает вторую строку
    /// и подставляет значение из истории подмен
    /// </summary>
    private static void ApplyOutputCondition(List<ParameterValueModel> parameters, List<ParameterModel> allParameters,
        Dictionary<string, object?> pathDictionary, List<ParameterResultMessageModel>? messages,
        IReadOnlyDictionary<int, VehicleTestHistoryService.Substitution>? history,
        ICollection<ParameterModel>? emptyByCondition)
    {
        // Each entry is checked against its catalogue definition; at the end, catalogue parameters
        // with conditions but no entry are considered as well.
        foreach (var resultParameter in parameters)
        {
            var parameter = allParameters.FirstOrDefault(f => f.Id == resultParameter.ParameterId);
            if (parameter is null)
                continue;

            var hasValueWhenSet = !string.IsNullOrWhiteSpace(parameter.ShowValueWhenSet);
            var hasFallbackWhenSet = !string.IsNullOrWhiteSpace(parameter.ShowFallbackWhenSet);
            var hasSecondPath = !string.IsNullOrWhiteSpace(parameter.SecondPath);
            // Parameters with none of the three settings are left as formatting produced them.
            if (!hasValueWhenSet && !hasFallbackWhenSet && !hasSecondPath)
                continue;

            // An unreadable condition path is warned about inside ReadCondition and simply counts
            // as not set.
            var (isMarked, conditionChecked) = ReadCondition(parameter, pathDictionary, messages, resultParameter);

            if (isMarked)
            {
                if (string.IsNullOrWhiteSpace(parameter.FallbackText))
                    Warn(messages, parameter, resultParameter,
                        "условие сработало, но «Замена» не заполнена — вместо значения уйдёт пустая строка");

                var current = Convert.ToString(resultParameter.Value)?.Trim();
                // The mismatch warning skips manual values, not-applicable entries, blank values
                // and values that already equal the fallback, compared trimmed and ignoring case.
                if (parameter.Source != SourceType.Manual && !resultParameter.NotApplicable && !string.IsNullOrWhiteSpace(current) &&
                    !string.Equals(current, parameter.FallbackText?.Trim(), StringComparison.OrdinalIgnoreCase))
                    Warn(messages, parameter, resultParameter,
                        "значение заполнено, но по условию выводится замена — проверьте отметки в чек-листе");

                // Blank fallback text still replaces the value, with an empty string when it is
                // null, as warned just above.
                resultParameter.Value = parameter.FallbackText ?? "";
            }
            else
            {
                // The second line is added before the emptiness check, so a value present only on
                // the second path counts as filled.
                if (hasSecondPath)
                    AppendSecondLine(resultParameter, parameter, pathDictionary, messages);

                // значения нет — берём записанное в истории подмен
                if (string.IsNullOrWhiteSpace(Convert.ToString(resultParameter.Value)))
                    if (TryFromHistory(resultParameter, parameter, history))
                        continue;

                // Only reported when at least one condition path could be read; the parameter is
                // also collected for EmptyByOutputCondition.
                if (conditionChecked && string.IsNullOrWhiteSpace(Convert.ToString(resultParameter.Value)))
                {
                    Warn(messages, parameter, resultParameter,
                        "значение выводится по условию, но не заполнено");
                    emptyByCondition?.Add(parameter);
                }
            }
        }

        AddFallbackForMissing(parameters, allParameters, pathDictionary, messages);
    }

    /// <summary>
    /// Добавляет замены для показателей с условием вывода, которых нет в результате
    /// </summary>
    private static void AddFallbackForMissing(List<ParameterValueModel> parameters, List<ParameterModel> allParameters,
        Dictionary<string, object?> pathDictionary, List<ParameterResultMessageModel>? messages)
    {
        // New entries take Ids above the current maximum, or start at 1 for an empty list, so they
        // do not collide with existing ones.
        var maxId = parameters.Count == 0 ? 1 : parameters.Max(p => p.Id) + 1;
        foreach (var parameter in allParameters)
        {
            // Parameters that only have a second path are not added here; they need an existing
            // entry to append to.
            if (string.IsNullOrWhiteSpace(parameter.ShowValueWhenSet) && string.IsNullOrWhiteSpace(parameter.ShowFallbackWhenSet))
                continue;

            // Any entry for the parameter, even one with an empty value, means it is handled by
            // the main loop instead.
            if (parameters.Any(p => p.ParameterId == parameter.Id))
                continue;

            // Null is passed for the entry, so warnings carry no document number.
            var (isMarked, conditionChecked) = ReadCondition(parameter, pathDictionary, messages, null);
            if (!conditionChecked)
                continue;

            if (!isMarked)
            {
                Warn(messages, parameter, null, "значение выводится по условию, но параметр не заполнен");
                continue;
            }

            if (string.IsNullOrWhiteSpace(parameter.FallbackText))
            {
                Warn(messages, parameter, null, "условие сработало, но «Замена» не заполнена — показатель останется пустым");
                continue;
            }

            // Entries added here appear after the formatting pass, so the fallback text goes out
            // exactly as written; the Tag is copied so the entry can be matched like the others.
            parameters.Add(new ParameterValueModel
            {
                Id = maxId++,
                ParameterId = parameter.Id,
                ParameterName = parameter.Name,
                ParameterType = parameter.Type,
                ParameterFraction = parameter.Fraction,
                ParameterComboValues = parameter.ComboValues,
                Value = parameter.FallbackText,
                Sort = parameter.Sort,
                SourceType = parameter.Source,
                Tag = parameter.Tag,
                OutputFormat = parameter.OutputFormat,
                RangeFrom = parameter.RangeFrom,
                RangeTo = parameter.RangeTo
            });
        }
    }

    /// <summary>
    /// Читает условия вывода параметра. Ошибочный путь даёт предупреждение, и условие не применяется.
    /// Возвращает, нужно ли выводить замену и было ли проверено хоть одно условие
    /// </summary>
    private static (bool isMarked, bool conditionChecked) ReadCondition(ParameterModel parameter, Dictionary<string, object?>? pathDictionary,
        List<ParameterResultMessageModel>? messages, ParameterValueModel? resultParameter)
    {
        // Both flags start false, so a parameter whose paths all fail to read behaves as if it had
        // no condition.
        var isMarked = false;
        var conditionChecked = false;

        if (!string.IsNullOrWhiteSpace(parameter.ShowValueWhenSet))
        {
            if (TryReadPath(pathDictionary, parameter.ShowValueWhenSet, out var value, out var problem))
            {
                // "Show value when set" means the fallback is chosen for anything other than true:
                // false, null or a non-bool value all mark it.
                isMarked = value is not true;
                conditionChecked = true;
            }
            else
            {
                Warn(messages, parameter, resultParameter, $"«Выводить значение, когда отмечено» — {problem}; условие не применено");
            }
        }

        if (!string.IsNullOrWhiteSpace(parameter.ShowFallbackWhenSet))
        {
            if (TryReadPath(pathDictionary, parameter.ShowFallbackWhenSet, out var value, out var problem))
            {
                // The two conditions are combined with OR; a configured fallback path marks the
                // parameter only when its value is exactly true.
                isMarked |= value is bool flag && flag;
                conditionChecked = true;
            }
            else
            {
                Warn(messages, parameter, resultParameter, $"«Выводить замену, когда отмечено» — {problem}; условие не применено");
            }
        }

        return (isMarked, conditionChecked);
    }

    /// <summary>
    /// Значение по пути «Вторая строка» приклеивается к значению параметра с новой строки, если отличается от него
    /// </summary>
    private static void AppendSecondLine(ParameterValueModel resultParameter, ParameterModel parameter,
        Dictionary<string, object?>? pathDictionary, List<ParameterResultMessageModel>? messages)
    {
        // The path is known to be non-blank here because the caller only calls this when
        // SecondPath is set.
        if (!TryReadPath(pathDictionary, parameter.SecondPath!, out var raw, out var problem))
        {
            Warn(messages, parameter, resultParameter, $"«Вторая строка» — {problem}");
            return;
        }

        // A null second value leaves the first value untouched.
        if (raw is null)
            return;

        // A temporary entry copies the first value's type settings so the second value is
        // formatted exactly the same way, including an exception when it cannot be parsed.
        var second = new ParameterValueModel
        {
            ParameterId = resultParameter.ParameterId,
            ParameterName = resultParameter.ParameterName,
            ParameterType = resultParameter.ParameterType,
            ParameterFraction = resultParameter.ParameterFraction,
            ParameterComboValues = resultParameter.ParameterComboValues,
            OutputFormat = resultParameter.OutputFormat,
            SourceType = resultParameter.SourceType,
            Value = raw
        };
        // An image source type makes FormatValue leave the raw value as it is.
        FormatValue(second, parameter);

        var secondText = Convert.ToString(second.Value) ?? "";
        if (secondText.Length == 0)
            return;

        var firstText = Convert.ToString(resultParameter.Value) ?? "";
        if (firstText.Length == 0)
        {
            resultParameter.Value = secondText;
            return;
        }

        // An identical second line is dropped; otherwise the two are joined with the platform
        // newline, for example "A" and "B" become "A" then "B" on the next line.
        if (!string.Equals(firstText, secondText, StringComparison.Ordinal))
            resultParameter.Value = firstText + Environment.NewLine + secondText;
    }

    /// <summary>
    /// Читает значение по пути вида «Модель|Свойство», без переходов по ссылкам
    /// </summary>
    private static bool TryReadPath(Dictionary<string, object?>? pathDictionary, string path, out object? value, out string? problem)
    {
        value = null;
        // Empty segments and surrounding spaces are ignored, so " Model | Prop " is valid, while a
        // three-segment path is refused.
        var parts = path.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length != 2)
        {
            problem = $"путь «{path}» должен быть вида «Модель|Свойство», без переходов по ссылкам";
            return false;
        }

        if (pathDictionary is null || !pathDictionary.TryGetValue(parts[0], out var e))
        {
            problem = $"неизвестная сущность «{parts[0]}»";
            return false;
        }

        if (e is null)
        {
            problem = $"документ «{parts[0]}» не заполнен";
            return false;
        }

        // The lookup is by exact, case-sensitive name of a public instance property on the runtime
        // type, as the problem text warns.
        var prop = e.GetType().GetProperty(parts[1]);
        if (prop is null)
        {
            problem = $"у «{parts[0]}» нет свойства «{parts[1]}» (регистр важен)";
            return false;
        }

        // A property that exists but holds null still counts as a successful read with a null
        // value.
        value = prop.GetValue(e);
        problem = null;
        return true;
    }

    private static void Warn(List<ParameterResultMessageModel>? messages, ParameterModel parameter, ParameterValueModel? resultParameter, string text)
    {
        // The document number is added only for entries with a positive owner Id; a missing
        // message list makes the whole call do nothing.
        var origin = resultParameter is { MasterId: > 0 } ? $" (документ #{resultParameter.MasterId})" : "";
        messages?.Add(new ParameterResultMessageModel
        {
            MessageType = ParameterResultMessageType.Warning,
            Message = $"Параметр {parameter.Name} #{parameter.Id}{origin}: {text}"
        });
    }

    /// <summary>
    /// Форматирует значения параметров согласно их типам
    /// </summary>
    private static void SetParametersFormat(List<ParameterValueModel> parameters, List<ParameterModel> allParameters)
    {
        // Entries without a catalogue definition keep their raw values.
        foreach (var resultParameter in parameters)
        {
            var parameter = allParameters
                .FirstOrDefault(f => f.Id == resultParameter.ParameterId);

            if (parameter is not null)
                FormatValue(resultParameter, parameter);
        }
    }

    /// <summary>
    /// Форматирует значение по типу параметра. Изображения не трогаем
    /// </summary>
    private static void FormatValue(ParameterValueModel resultParameter, ParameterModel parameter)
    {
        // Image values hold file Ids and must not be reformatted as numbers or text.
        if (resultParameter.SourceType is SourceType.ImageAll or SourceType.ImageProtocol)
            return;

        switch (parameter.Type)
        {
            case ParameterType.Number:
                resultParameter.Value = FormatNumber(resultParameter);
                break;
            // ListOfString and Table are split into lines only for the NewRow delimiter; otherwise
            // they fall through to the pass-through case below.
            case ParameterType.ListOfString or ParameterType.Table when parameter.DelimeterType == DelimeterType.NewRow:
                resultParameter.Value = ParameterWordWrap(resultParameter);
                break;
            case ParameterType.DateTime:
                resultParameter.Value = FormatDateTime(resultParameter);
                break;
            case ParameterType.Boolean:
            {
                if (resultParameter.Value is null)
                {
                    resultParameter.Value = string.Empty;
                    break;
                }

                if (!TryConvertToBool(resultParameter.Value, out var boolValue))
                    throw new Exception($"Параметр {resultParameter.ParameterName} #{resultParameter.ParameterId} заявлен как булево, " +
                                        $"но значение «{resultParameter.Value}» не удалось преобразовать");

                // Booleans are shown as the Russian words for true and false; a null value becomes
                // an empty string above.
                resultParameter.Value = boolValue ? "истина" : "ложь";
                break;
            }
            // Plain text types keep their values unchanged; any type not listed throws.
            case ParameterType.Varchar or ParameterType.Combo or ParameterType.ListOfString or ParameterType.Table:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Возвращает список параметров
    /// </summary>
    public static async Task<List<ParameterModel>?> GetParametersAsync(this DateTime dated, UsageType usage)
    {
        // Loads active parameters for one usage type whose validity window contains the given
        // date.
        var service = new ParametersService();

        // A null Expired is replaced by the far-future date so open-ended parameters always match;
        // the "D" format writes the usage enum as its number into the SQL text.
        return await service.GetListAsync(
            $""" 
             {nameof(ParameterModel.IsActive)} = 1 and @{nameof(dated)} between Start and isnull(Expired, CONVERT(DATE, '9999-12-31', 120)) 
             AND {nameof(ParameterModel.Usage)} = {usage:D} 
             """
            , new { dated }, null, null, true);
    }

    /// <summary>
    /// Moves one step along a reference: the named property must exist and carry a SourceAttribute,
    /// otherwise it throws naming the parameter.
    /// </summary>
    private static async Task<object?> GetReferencedAsync(object source, string part, ParameterModel parameter, Dictionary<string, object?> cacheDict)
    {
        var p = source.GetType().GetProperty(part);
        if (p is null)
            throw new Exception($"Не удалось найти свойство {part} у параметра {parameter.Name} #{parameter.Id}");

        // The attribute's Type says which reference entity the stored Id points to.
        var srcType = p.GetCustomAttribute<SourceAttribute>()?.Type;
        if (srcType is null)
            throw new Exception($"Свойство {part} в пути параметра {parameter.Name} #{parameter.Id} — не ссылка на справочник");

        var sourceId = p.GetValue(source);
        // A null Id ends the walk with null instead of an error.
        return sourceId is null ? null : await LoadReferencedAsync(srcType, sourceId, cacheDict);
    }

    private static async Task<object?> LoadReferencedAsync(Type sourceType, object id, Dictionary<string, object?> cacheDict)
    {
        // The key joins the entity type name and Id, so the same record is loaded only once per
        // call of GetParametersValuesAsync.
        var cacheKey = $"{sourceType.Name}|{id}";
        if (cacheDict.TryGetValue(cacheKey, out var cached))
            return cached;

        var svcType = sourceType.GetCrudServiceType();
        if (svcType is null)
            throw new Exception("Для типа " + sourceType.Name + " не найден crud");

        // The service type needs a parameterless constructor because Activator.CreateInstance is
        // called without arguments.
        var svc = Activator.CreateInstance(svcType);
        if (svc is null)
            throw new Exception("Не удалось инициализировать crud для типа " + sourceType.Name);

        var getMethod = svcType.GetMethod("GetAsync");
        if (getMethod is null)
            throw new Exception("Не найдет метод GetAsync у типа " + svcType.Name);

        // GetAsync is called with the Id and a null second argument; the result must be a Task so
        // it can be awaited without knowing its generic type.
        Task? getResult = (Task?)getMethod.Invoke(svc, [id, null]);
        if (getResult is null)
            throw new Exception("Не удалось инициализировать метод GetAsync у типа " + svcType.Name);

        await getResult;
        // The loaded record is read from the task's Result member, since its static type is
        // unknown at this point.
        var value = getResult.GetValue("Result");
        // Null results are cached too, so a missing record is not queried again.
        cacheDict[cacheKey] = value;
        return value;
    }

    /// <summary>
    /// Собирает значения параметров по путям к данным и добавляет значения, уже посчитанные в документах
    /// </summary>
    public static async Task<List<ParameterValueModel>> GetParametersValuesAsync(this Dictionary<string, object?> pathDictionary,
        IEnumerable<ParameterModel> allParameters, IEnumerable<ParameterValueModel>? docParametersValues = null,
        IEnumerable<ParameterValueModel>? refParametersValues = null)
    {
        // The returned list holds new entry objects, while pathDictionary is extended in place
        // with loaded reference records and those keys remain visible to the caller.
        List<ParameterValueModel> result = [];
        // One cache per call, shared by all parameters, so records they share are loaded once.
        var cacheDict = new Dictionary<string, object?>();
        //Обработка параметров из документов и изображений приложений
        foreach (var parameter in allParameters.Where(w => w.Source is SourceType.ImageAll or SourceType.ImageProtocol or SourceType.Document))
        {
            // Image and Document parameters without a path are a configuration error and stop the
            // whole call.
            if (string.IsNullOrWhiteSpace(parameter.Path))
                throw new Exception($"У параметра {parameter.Name} #{parameter.Id} не задан параметр 'Путь к данным'");

            //Пропускаем константы
            if (parameter.Path.Contains('#'))
                continue;

            // Segments are trimmed and empty ones dropped, so the first segment names an entity
            // key in pathDictionary.
            var path = parameter.Path.Split("|", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Основной документ, для определения ID приложения
            var firstEntity = path[0];
            // IndexOf returns -1 when the path has no "AttachedFiles" segment, which sends the
            // parameter to the plain property branch below.
            int? attachedIdx = Array.IndexOf(path, "AttachedFiles");

            // An "AttachedFiles" segment after the first marks a path to attached files; its value
            // is filled in later by SetImagesAsync from the path and owner Id.
            if (attachedIdx >= 1)
            {
                pathDictionary.TryGetValue(firstEntity, out object? entity);
                if (entity is not null)
                {
                    int i = 1;
                    // Follows reference properties between the first segment and "AttachedFiles"
                    // to reach the document that owns the files; a null reference stops the walk
                    // early.
                    while (entity is not null && i < attachedIdx)
                    {
                        entity = await GetReferencedAsync(entity, path[i], parameter, cacheDict);
                        i++;
                    }
                    // Owner Id and name come from the entity reached; when the walk hit null, Id 0
                    // makes SetImagesAsync skip the parameter.
                    result.Add(new ParameterValueModel
                    {
                        MasterId = entity is null ? 0 : Convert.ToInt32(entity.GetValue("Id")),
                        MasterName = entity is null ? null : Convert.ToString(entity.GetValue("Name")),
                        ParameterId = parameter.Id,
                        ParameterName = parameter.Name,
                        ParameterType = parameter.Type,
                        ParameterFraction = parameter.Fraction,
                        ParameterComboValues = parameter.ComboValues,
                        Value = null,
                        Sort = parameter.Sort,
                        SourceType = parameter.Source,
                        OutputFormat = parameter.OutputFormat,
                        RangeFrom = parameter.RangeFrom,
                        RangeTo = parameter.RangeTo,
                        ParameterPath = parameter.Path
                    });
                }
            }
            else
            {
                // A non-attached path must start with an entity present in the dictionary,
                // otherwise the call throws.
                if (!pathDictionary.ContainsKey(firstEntity))
                    throw new Exception($"Не удалось определить сущность для {firstEntity} параметра {parameter.Name} #{parameter.Id}");

                object? entity = pathDictionary[firstEntity];
                var masterId = entity.GetValue("Id");
                var masterName = entity.GetValue("Name");

                // Walks segments by prefix keys: for "Claim|Organization|Name", step 1 reads
                // Organization from "Claim" and stores the record under "Claim|Organization", and
                // step 2 reads Name from that record.
                int i = 1;
                while (i < path.Length)
                {
                    // The key is the first i segments, so each non-final segment must be a
                    // reference property whose record was stored under this key by the previous
                    // step.
                    string? pathPartName = SourceName(path, i);
                    // The indexer throws when the key is absent, which is why every intermediate
                    // segment must be a reference.
                    entity = pathDictionary[pathPartName!];
                    object? partValue = null;
                    if (entity is not null)
                    {
                        var part = path[i];
                        if (!entity.GetType().IsPropertyExists(part))
                            throw new Exception($"Не удалось найти свойство {part} у параметра {parameter.Name} #{parameter.Id}");

                        partValue = entity.GetValue(part);
                        // ссылка на справочник: запись кладём в словарь путей для следующих сегментов
                        Type? refSourceType = entity.GetType().GetProperty(part)?.GetCustomAttribute<SourceAttribute>()?.Type;
                        string refKey = pathPartName + "|" + part;
                        // A null reference stores null under its key, so later steps see a missing
                        // record and the final value comes out null instead of failing.
                        if (refSourceType is not null && partValue is null)
                        {
                            pathDictionary.TryAdd(refKey, null);
                        }
                        else if (refSourceType is not null && partValue is not null && !pathDictionary.ContainsKey(refKey))
                        {
                            // The check for an existing key lets parameters that share a path
                            // prefix reuse a record already added by an earlier parameter.
                            pathDictionary.Add(refKey, await LoadReferencedAsync(refSourceType, partValue, cacheDict));
                        }
                    }

                    // Only the last segment produces an entry; owner Id and name always come from
                    // the first entity, whatever references were followed.
                    if (i == path.Length - 1)
                        result.Add(new ParameterValueModel
                        {
                            MasterId = Convert.ToInt32(masterId),
                            MasterName = Convert.ToString(masterName),
                            ParameterId = parameter.Id,
                            ParameterName = parameter.Name,
                            ParameterType = parameter.Type,
                            ParameterFraction = parameter.Fraction,
                            ParameterComboValues = parameter.ComboValues,
                            Value = partValue,
                            Sort = parameter.Sort,
                            SourceType = parameter.Source,
                            OutputFormat = parameter.OutputFormat,
                            RangeFrom = parameter.RangeFrom,
                            RangeTo = parameter.RangeTo,
                            ParameterPath = parameter.Path
                        });
                    // Reset so a skipped null step cannot leave the previous segment's value
                    // behind.
                    partValue = null;
                    i++;
                }
            }
        }

        //Обработка параметров, пришедших из документа уже посчитанными
        if (docParametersValues is not null)
        {
            foreach (var par in docParametersValues)
            {
                // Values computed in documents are copied into new entries with their
                // not-applicable flag; Tag and Id stay at their defaults until later steps set
                // them.
                result.Add(new ParameterValueModel
                {
                    MasterId = par.MasterId,
                    MasterName = par.MasterName,
                    ParameterId = par.ParameterId,
                    ParameterName = par.ParameterName,
                    ParameterType = par.ParameterType,
                    ParameterFraction = par.ParameterFraction,
                    ParameterComboValues = par.ParameterComboValues,
                    Value = par.Value,
                    NotApplicable = par.NotApplicable,
                    Sort = par.Sort,
                    SourceType = par.SourceType,
                    OutputFormat = par.OutputFormat,
                    RangeFrom = par.RangeFrom,
                    RangeTo = par.RangeTo,
                    ParameterPath = par.ParameterPath
                });
            }
        }

        //Обработка параметров, уже рассчитанных для других документов
        if (refParametersValues is not null)
        {
            //Чтобы не было дублей, пропускаем показатели, уже прочитанные из документов
            var parameterIds = allParameters.Where(p => p.Source == SourceType.Document)
                .Select(p => p.Id).ToHashSet();

            // Entries whose parameter is Document-sourced in the catalogue are skipped, since that
            // parameter was already read from the documents above.
            foreach (var par in refParametersValues)
            {
                if (!parameterIds.Contains(par.ParameterId))
                {
                    result.Add(new ParameterValueModel
                    {
                        MasterId = par.MasterId,
                        MasterName = par.MasterName,
                        ParameterId = par.ParameterId,
                        ParameterName = par.ParameterName,
                        ParameterType = par.ParameterType,
                        ParameterFraction = par.ParameterFraction,
                        ParameterComboValues = par.ParameterComboValues,
                        Value = par.Value,
                        NotApplicable = par.NotApplicable,
                        Sort = par.Sort,
                        SourceType = par.SourceType,
                        OutputFormat = par.OutputFormat,
                        RangeFrom = par.RangeFrom,
                        RangeTo = par.RangeTo,
                        ParameterPath = par.ParameterPath
                    });
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Документы, передаваемые в вычисление параметров
    /// </summary>
    public class ExecuteRoslynCodePayload
    {
        /// <summary>
        /// Each document is optional; missing ones reach the computed expressions as null.
        /// </summary>
        public DocChecklistModel? DocChecklist { get; set; }
        public DocClaimModel? DocClaim { get; set; }
        public DocConditionModel? DocCondition { get; set; }
        public DocBlankIncomeModel? DocBlankIncome { get; set; }
        public DocBlankDisposeModel? DocBlankDispose { get; set; }
    }

    /// <summary>
    /// Вычисление «вычисляемых» параметров (Расчётный)
    /// </summary>
    public static async Task ExecuteRoslynCodeAsync(this List<ParameterValueModel> parametersValues,
        IEnumerable<ParameterModel> allParameters, List<ParameterResultMessageModel> messages, ExecuteRoslynCodePayload? payload)
    {
        // Sorting by Sort lets an expression read values computed by parameters earlier in the
        // order, since every result is appended to the same list the next expression sees.
        List<ParameterModel> calcParameters = allParameters
            .Where(w => w.Source == SourceType.RoslynCode)
            .OrderBy(o => o.Sort)
            .ToList();

        // Assemblies for all computed parameters are prepared once before any is run.
        await RoslynCodeService.LoadAssembliesAsync(calcParameters);

        foreach (var parameter in calcParameters)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(parameter.Expression))
                {
                    messages.Add(new()
                    {
                        MessageType = ParameterResultMessageType.Notice,
                        Message = $"Вычисляемый параметр {parameter.Name} #{parameter.Id} не имеет выражения"
                    });
                    // A parameter without an expression still gets an entry with a null value,
                    // plus a notice.
                    parametersValues.Add(new()
                    {
                        ParameterId = parameter.Id,
                        ParameterName = parameter.Name,
                        ParameterType = parameter.Type,
                        ParameterFraction = parameter.Fraction,
                        ParameterComboValues = parameter.ComboValues,
                        Value = null,
                        Sort = parameter.Sort,
                        SourceType = SourceType.RoslynCode,
                        Tag = parameter.Tag,
                        OutputFormat = parameter.OutputFormat,
                        RangeFrom = parameter.RangeFrom,
                        RangeTo = parameter.RangeTo,
                        Id = -parameter.Id
                    });
                    continue;
                }

                // Parameters is the live list being extended in this loop, not a snapshot.
                var document = new RoslynEvalModel
                {
                    BlankIncome = payload?.DocBlankIncome,
                    Checklist = payload?.DocChecklist,
                    Claim = payload?.DocClaim,
                    Conditions = payload?.DocCondition,
                    Parameters = parametersValues,
                };

                var result = RoslynCodeService.ExecuteCode(RoslynCodeService.GetAssembly(parameter), document);

                // Entries get the negative catalogue Id as their own Id, keeping them apart from
                // positive sequential Ids.
                parametersValues.Add(new()
                {
                    ParameterId = parameter.Id,
                    ParameterName = parameter.Name,
                    ParameterType = parameter.Type,
                    ParameterFraction = parameter.Fraction,
                    ParameterComboValues = parameter.ComboValues,
                    Value = result,
                    Sort = parameter.Sort,
                    SourceType = SourceType.RoslynCode,
                    Tag = parameter.Tag,
                    OutputFormat = parameter.OutputFormat,
                    RangeFrom = parameter.RangeFrom,
                    RangeTo = parameter.RangeTo,
                    Id = -parameter.Id
                });
            }
            catch (ParametersEmptyException ex)
            {
                // An empty-input exception adds only a warning and no entry, so the parameter is
                // missing from the results.
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Warning,
                    Message = $"{parameter.Name}: {ex.Message}"
                });
            }
            catch (ParametersWarningException warningEx)
            {
                Program.Log.Error(warningEx);
                // A warning exception still produces an entry with the exception's default value,
                // after logging.
                parametersValues.Add(new()
                {
                    ParameterId = parameter.Id,
                    ParameterName = parameter.Name,
                    ParameterType = parameter.Type,
                    ParameterFraction = parameter.Fraction,
                    ParameterComboValues = parameter.ComboValues,
                    Value = warningEx.DefaultValue,
                    Sort = parameter.Sort,
                    SourceType = SourceType.RoslynCode,
                    Tag = parameter.Tag,
                    OutputFormat = parameter.OutputFormat,
                    RangeFrom = parameter.RangeFrom,
                    RangeTo = parameter.RangeTo,
                    Id = -parameter.Id
                });
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Warning,
                    Message = $"Предупреждение при вычислении параметра {parameter.Name} #{parameter.Id}: {warningEx.Message}"
                });
            }
            catch (Exception ex)
            {
                Program.Log.Error(ex);
                // Any other failure is logged and reported with its stack trace, no entry is
                // added, and the loop goes on with the next parameter.
                messages.Add(new()
                {
                    MessageType = ParameterResultMessageType.Error,
                    Message = $"Ошибка при вычислении параметра {parameter.Name} #{parameter.Id}: {ex.Message}\r\n{ex.StackTrace}"
                });
            }
        }
    }
}
