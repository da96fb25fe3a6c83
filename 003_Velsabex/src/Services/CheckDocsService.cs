using System.Data;
using Velsabex.Services.Interfaces;
using JalriTo;

namespace Velsabex.Services;

/// <summary>
/// CRUD сервис для сценариев проверки
/// </summary>
public class CheckDocsService : BaseCrudService<CheckDocModel>
{
    public override Task<int> InsertAsync(CheckDocModel payload, IDbTransaction? transaction = null)
    {
        // Both insert and update go through validation, so an active scenario with a broken
        // expression cannot be saved either way.
        CheckExpression(payload);
        return base.InsertAsync(payload, transaction);
    }

    public override Task<bool> UpdateAsync(CheckDocModel payload, IDbTransaction? transaction = null)
    {
        CheckExpression(payload);
        return base.UpdateAsync(payload, transaction);
    }

    /// <summary>
    /// Проверяет и компилирует выражение проверки (для активных сценариев), затем выполняет его
    /// пробный прогон на документе без данных.
    /// </summary>
    public static void CheckExpression(CheckDocModel payload)
    {
        // Inactive or null scenarios are saved without compiling, so they may hold any expression.
        if (payload?.IsActive != true)
            return;

        if (string.IsNullOrWhiteSpace(payload.Expression))
            throw new Exception("Не указано выражение проверки");

        var bytes = RoslynCodeService.CheckAndCompileCode(payload.Expression, $"{payload.Name} #{payload.Id}");

        // Пробный прогон на документе без данных: выражение, падающее на нём, не сохраняется
        var probe = DocChecks.Evaluate(payload, System.Reflection.Assembly.Load(bytes), new RoslynEvalModel { Parameters = [] });
        // A failure is detected by the message prefix that DocChecks.Evaluate returns. If that
        // text changes, failing expressions would pass this check.
        if (probe?.StartsWith("проверка не выполнилась") == true)
            throw new Exception("Выражение падает на документе без данных — проверяйте на null (payload.Checklist, payload.Claim, GetParameterByTag): " + probe);
    }
}
