/*
 * Finds the user-defined document checks that apply to a document type, severity, laboratory and
 * date, runs each one through RoslynCodeService against a RoslynEvalModel, and collects the
 * resulting messages. ForChecklistAsync and ForClaimAsync build the model from the document, a
 * related document and the tagged parameter values, then call RunAsync. RunAsync fetches the
 * checks, loads assemblies for all of them, and then evaluates them one by one. Each database
 * method runs on the connection of a given transaction, or else opens its own connection from
 * Program.LocalSettings. ThrowIfAny turns a non-empty message list into a ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Interfaces;
using JalriTo.Parameters;
using Dapper;

namespace Velsabex.Services;

/// <summary>
/// Пользовательские проверки документов (добираются по типу документа, уровню критичности и лаборатории).
/// </summary>
public static class DocChecks
{
    /// <summary>Проверки, действующие сейчас для типа, уровня и лаборатории.</summary>
    public static async Task<List<CheckDocModel>> GetActiveAsync(CheckDocType type, CheckDocSeverity severity, int laboratoryId,
        DateTime dated, IDbTransaction? transaction = null)
    {
        // A NULL LaboratoryId makes a check apply to every laboratory, and a NULL Expired is read
        // as 99991231, so the check has no end date. Casting @dated to date compares calendar days
        // only. Sort, then Id, fixes the order in which checks run and in which their messages
        // appear.
        var sql = @"SELECT * FROM dbo.check_docs_vw
                             WHERE IsActive = 1 AND DocType = @type AND Severity = @severity
                               AND (LaboratoryId IS NULL OR LaboratoryId = @laboratoryId)
                               AND CAST(@dated AS date) BETWEEN [Start] AND ISNULL(Expired, '99991231')
                             ORDER BY Sort, Id";
        // The enums are sent as their integer values.
        var param = new { type = (int)type, severity = (int)severity, laboratoryId, dated };
        // With a transaction, the query runs on that transaction's connection and sees its
        // uncommitted rows. Otherwise a new connection is opened and disposed when the method
        // returns.
        if (transaction?.Connection is { } connection)
            return (await connection.QueryAsync<CheckDocModel>(sql, param, transaction)).ToList();

        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        return (await db.QueryAsync<CheckDocModel>(sql, param)).ToList();
    }

    /// <summary>Значения параметров с тегом из паспорта, его условий, документа условий и направления.</summary>
    public static async Task<List<ParameterValueModel>> GetValuesAsync(int? checklistId, int? conditionsId, int? claimId,
        IDbTransaction? transaction = null)
    {
        // Four UNION ALL branches return rows with SourceType 6 from checklist parameters and
        // checklist conditions, 5 from conditions-document parameters, and 9 from claim
        // parameters. The last two branches force NotApplicable to 0. Parameters with a blank or
        // whitespace-only tag are dropped. A NULL id matches nothing in its branch, because
        // MasterId = NULL is never true.
        const string sql = @"
SELECT 6 AS SourceType, s.NotApplicable, s.ParameterId, s.[Value], s.MasterId, p.Tag, p.[Name] AS ParameterName,
               p.[Type] AS ParameterType, p.Fraction AS ParameterFraction, p.Sort, p.OutputFormat, p.RangeFrom, p.RangeTo
  FROM dbo.doc_checklists_parameters s JOIN dbo.parameters p ON p.Id = s.ParameterId
 WHERE s.MasterId = @checklistId AND NULLIF(LTRIM(RTRIM(p.Tag)), N'') IS NOT NULL
UNION ALL
SELECT 6, s.NotApplicable, s.ParameterId, s.[Value], s.MasterId, p.Tag, p.[Name] AS ParameterName,
               p.[Type] AS ParameterType, p.Fraction AS ParameterFraction, p.Sort, p.OutputFormat, p.RangeFrom, p.RangeTo
  FROM dbo.doc_checklists_conditions s JOIN dbo.parameters p ON p.Id = s.ParameterId
 WHERE s.MasterId = @checklistId AND NULLIF(LTRIM(RTRIM(p.Tag)), N'') IS NOT NULL
UNION ALL
SELECT 5, CAST(0 AS BIT), s.ParameterId, s.[Value], s.MasterId, p.Tag, p.[Name] AS ParameterName,
               p.[Type] AS ParameterType, p.Fraction AS ParameterFraction, p.Sort, p.OutputFormat, p.RangeFrom, p.RangeTo
  FROM dbo.doc_conditions_parameters s JOIN dbo.parameters p ON p.Id = s.ParameterId
 WHERE s.MasterId = @conditionsId AND NULLIF(LTRIM(RTRIM(p.Tag)), N'') IS NOT NULL
UNION ALL
SELECT 9, CAST(0 AS BIT), s.ParameterId, s.[Value], s.MasterId, p.Tag, p.[Name] AS ParameterName,
               p.[Type] AS ParameterType, p.Fraction AS ParameterFraction, p.Sort, p.OutputFormat, p.RangeFrom, p.RangeTo
  FROM dbo.doc_claims_parameters s JOIN dbo.parameters p ON p.Id = s.ParameterId
 WHERE s.MasterId = @claimId AND NULLIF(LTRIM(RTRIM(p.Tag)), N'') IS NOT NULL";
        IEnumerable<ParameterValueModel> rows;
        if (transaction?.Connection is { } connection)
            rows = await connection.QueryAsync<ParameterValueModel>(sql, new { checklistId, conditionsId, claimId }, transaction);
        else
        {
            await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
            rows = await db.QueryAsync<ParameterValueModel>(sql, new { checklistId, conditionsId, claimId });
        }
        // Each row's Value is replaced in place by the result of Exts.DeserializeValue for that
        // row, and the same objects are returned.
        return rows.Select(r => { r.Value = Exts.DeserializeValue(r); return r; }).ToList();
    }

    /// <summary>Выполняет одну проверку; непустой результат или исключение из кода — замечание.</summary>
    public static string? Evaluate(CheckDocModel check, System.Reflection.Assembly assembly, RoslynEvalModel eval)
    {
        try
        {
            // The code's result is converted to a string and trimmed. Null, empty or
            // whitespace-only output means the check passed.
            var message = Convert.ToString(RoslynCodeService.ExecuteCode(assembly, eval))?.Trim();
            return string.IsNullOrEmpty(message) ? null : message;
        }
        catch (DocCheckException ex)
        {
            // Check code can report an issue by throwing DocCheckException, and its message
            // becomes the issue text.
            return ex.Message;
        }
        catch (Exception ex)
        {
            // Any other failure is logged and reported as an issue instead of stopping the
            // remaining checks. The inner exception's message is preferred when one exists.
            Program.Log.Error(ex);
            return $"проверка не выполнилась: {(ex.InnerException ?? ex).Message}";
        }
    }

    /// <summary>Выполняет все проверки указанного типа и критичности; сборки загружаются заранее для всех.</summary>
    public static async Task<List<string>> RunAsync(CheckDocType type, CheckDocSeverity severity, int laboratoryId,
        DateTime dated, RoslynEvalModel eval, IDbTransaction? transaction = null)
    {
        var checks = await GetActiveAsync(type, severity, laboratoryId, dated, transaction);
        // Returning early skips assembly loading when no check applies.
        if (checks.Count == 0) return [];

        // Assemblies for all checks are loaded before the loop, and GetAssembly inside the loop
        // relies on this.
        await RoslynCodeService.LoadAssembliesAsync(checks);
        var issues = new List<string>();
        foreach (var check in checks)
        {
            var message = Evaluate(check, RoslynCodeService.GetAssembly(check), eval);
            // Each issue is prefixed with its check's name, e.g. "Mass: out of range".
            if (message != null) issues.Add($"{check.Name}: {message}");
        }
        return issues;
    }

    /// <summary>Лаборатория линии — через адрес лаборатории.</summary>
    public static async Task<int> ChecklistLaboratoryIdAsync(int laboratoryLaneId, IDbTransaction? transaction = null)
    {
        // If the lane or its address is not found, ExecuteScalarAsync<int> yields 0, so only
        // checks with a NULL LaboratoryId would match.
        const string sql = @"SELECT la.LaboratoryId FROM dbo.laboratory_lanes ll
                               JOIN dbo.laboratories_address la ON la.Id = ll.LaboratoryAddressId
                              WHERE ll.Id = @laboratoryLaneId";
        if (transaction?.Connection is { } connection)
            return await connection.ExecuteScalarAsync<int>(sql, new { laboratoryLaneId }, transaction);

        await using var db = new System.Data.SqlClient.SqlConnection(Program.LocalSettings.ConnectionString);
        return await db.ExecuteScalarAsync<int>(sql, new { laboratoryLaneId });
    }

    /// <summary>Проверки паспорта.</summary>
    public static async Task<List<string>> ForChecklistAsync(DocChecklistModel checklist, DocConditionModel? conditions,
        CheckDocSeverity severity, IDbTransaction? transaction = null)
    {
        // A checklist's laboratory is found through its lane, while a claim carries LaboratoryId
        // directly.
        var laboratoryId = await ChecklistLaboratoryIdAsync(checklist.LaboratoryLaneId, transaction);
        var eval = new RoslynEvalModel
        {
            Checklist = checklist,
            Conditions = conditions,
            Parameters = await GetValuesAsync(checklist.Id, conditions?.Id, null, transaction)
        };
        // The checklist's Dated value decides which checks are in effect.
        return await RunAsync(CheckDocType.Checklist, severity, laboratoryId, checklist.Dated, eval, transaction);
    }

    /// <summary>Проверки направления.</summary>
    public static async Task<List<string>> ForClaimAsync(DocClaimModel claim, DocChecklistModel? checklist,
        CheckDocSeverity severity, IDbTransaction? transaction = null)
    {
        // Claim checks get no conditions-document values, and they get checklist values only when
        // a checklist is passed.
        var eval = new RoslynEvalModel
        {
            Claim = claim,
            Checklist = checklist,
            Parameters = await GetValuesAsync(checklist?.Id, null, claim.Id, transaction)
        };
        return await RunAsync(CheckDocType.Claim, severity, claim.LaboratoryId, claim.Dated, eval, transaction);
    }

    /// <summary>Бросает исключение, если есть замечания.</summary>
    public static void ThrowIfAny(List<string> blocking)
    {
        // The issues follow a header line, one per line separated by CRLF. An empty list does
        // nothing.
        if (blocking.Count > 0)
            throw new ValidationException("Документ не прошёл проверки:\r\n" + string.Join("\r\n", blocking));
    }
}
