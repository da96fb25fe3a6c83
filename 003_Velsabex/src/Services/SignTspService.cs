/*
 * Keeps the TSP service reference list. It returns active entries ordered by Sort, then Id, and
 * checks one service. The check result text and time are written back to its sign_tsp row.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;

using JalriTo.Sign;

using Dapper;

using System.Data.SqlClient;

namespace Velsabex.Services;

/// <summary>Справочник TSP-сервисов.</summary>
public class SignTspService : BaseCrudService<SignTspModel>
{
    /// <summary>Сколько ждать ответ сервиса при проверке.</summary>
    static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Активные по порядку предпочтения.</summary>
    public async Task<List<SignTspModel>> ActiveAsync() =>
        (await GetListAsync("x.IsActive = 1")).OrderBy(t => t.Sort).ThenBy(t => t.Id).ToList();

    /// <summary>Проверяет сервис и сохраняет результат проверки в справочник.</summary>
    public async Task<TspClient.Check> CheckAsync(SignTspModel tsp)
    {
        // The network check finishes before any connection is opened, so a slow service does not
        // hold a database connection.
        var check = await TspClient.CheckAsync(tsp.Address, CheckTimeout);

        await using SqlConnection db = new(Program.LocalSettings.ConnectionString);
        // Stores the text prefixed with the outcome and bumps OptimisticLockField, treating NULL
        // as 0.
        await db.ExecuteAsync(
            @"UPDATE sign_tsp SET CheckedAt = GETDATE(), CheckResult = @text,
                     OptimisticLockField = ISNULL(OptimisticLockField, 0) + 1
              WHERE Id = @id", new { text = (check.Ok ? "Работает: " : "Не работает: ") + check.Text, id = tsp.Id });
        return check;
    }
}
