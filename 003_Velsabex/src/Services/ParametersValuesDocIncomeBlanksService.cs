/*
 * Produces a ParametersResultModel for the DocBlankIncomeModel record that the base class loads.
 * CondValue parameters are seeded with their defaults and joined by values computed from a path
 * dictionary holding the record. Tagging, deduplication, Roslyn code execution with the record
 * passed as DocBlankIncome, a second deduplication, output formatting and an optional image step
 * then run in sequence. Any loaded parameter that is still unmatched becomes an Information
 * message. Exceptions are logged and converted into an Error message instead of propagating.
 */
using System.Data;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Parameters;

namespace Velsabex.Services;

public class ParametersValuesDocIncomeBlanksService(int id) :
    AParametersValuesService<DocBlankIncomeModel>(id), IParametersValuesService
{
    /// <summary>
    /// Assigned in ExecuteAsync; every stage after loading works against this complete list.
    /// </summary>
    private List<ParameterModel>? _allParameters;

    /// <summary>
    /// Reused across calls on the instance, so it is reset at the start and snapshotted into the
    /// result at the end.
    /// </summary>
    private readonly List<ParameterResultMessageModel> _messages = [];

    public async Task<ParametersResultModel> ExecuteAsync(bool useDocClaim = true)
    {
        var result = new ParametersResultModel {Messages = []};
        _messages.Clear();
        try
        {
            // Record is not populated until this completes, and both Dated and the dictionary
            // below read it.
            await SetRecordAsync();
            // The parameter set depends on the record's Dated value and on the DocBlankIncome
            // usage type.
            _allParameters = await Record.Dated.GetParametersAsync(UsageType.DocBlankIncome);

            // Gives the CondValue parameters an initial value taken from DefaultValue; parameters
            // from other sources are filled by the steps below.
            result.Parameters = _allParameters.Where(w => w.Source == SourceType.CondValue)
                .Select(s => new ParameterValueModel
                {
                    ParameterId = s.Id,
                    ParameterName = s.Name,
                    ParameterType = s.Type,
                    ParameterFraction = s.Fraction,
                    ParameterComboValues = s.ComboValues,
                    Value = s.DefaultValue,
                    Sort = s.Sort,
                    SourceType = s.Source,
                    Tag = s.Tag,
                    OutputFormat = s.OutputFormat,
                    RangeFrom = s.RangeFrom,
                    RangeTo = s.RangeTo
                }).ToList();

            // Registers the record under the key "DocBlankIncomeModel", the name under which the
            // dictionary-based steps look it up.
            var pathDictionary = new Dictionary<string, object?> {{nameof(DocBlankIncomeModel), Record}};
            // параметры (значения) из формул в СУБД + вычисляемые в пустые
            var customValues =
                await pathDictionary.GetParametersValuesAsync(_allParameters);
            result.Parameters.AddRange(customValues);

            // установка тегов
            result.Parameters.SetParametersTags(_allParameters);
            // дедупликация параметров (например, параметр Имя и Имя ответчика)
            result.Parameters.ProceedDuplicates(_messages);
            // параметры (значения) из roslyn кода + вычисляемые в проставленные на этапе (наследование) 
            await result.Parameters.ExecuteRoslynCodeAsync(_allParameters, _messages,
                new ParametersExts.ExecuteRoslynCodePayload {DocBlankIncome = Record});
            // дедупликация параметров (например, параметр Имя и Имя ответчика)
            result.Parameters.ProceedDuplicates(_messages);
            // проставляем значения
            result.Parameters.SetParametersOutput(_allParameters, pathDictionary, _messages);
            // Callers can turn off only the image step; the remaining pipeline runs regardless.
            if (useDocClaim)
            {
                // параметры (значения) докладной документа
                await result.Parameters.SetImagesAsync(_messages);
            }

            // Compares by Id only. If 12 parameters load and 9 Ids appear in the result, 3 are
            // listed as empty and each gets its own Information message.
            result.EmptyParameters = _allParameters.Where(w =>
                result.Parameters.All(a => a.ParameterId != w.Id)).ToList();
            _messages.AddRange(result.EmptyParameters.Select(s =>
                new ParameterResultMessageModel
                {
                    MessageType = ParameterResultMessageType.Information,
                    Message = $"Параметр {s.Name} #{s.Id} не используется при заполнении данных"
                }));
            // Дедупликация абсолютных параметров (например, SUBST_AGN_WORK и SUBST_AGN_WORK_G))
            result.Parameters.ProceedDuplicatesAbs(_messages);
        }
        catch (Exception e)
        {
            Program.Log.Error(e);
            // The pipeline stops at the failing step, while the partially built Parameters stay in
            // the result.
            result.Messages.Add(new ParameterResultMessageModel {Message = e.Message, MessageType = ParameterResultMessageType.Error});
        }

        // Buffered messages follow any Error message that was added above.
        result.Messages.AddRange(_messages.ToList());
        return result;
    }
}
