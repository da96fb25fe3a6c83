/*
 * Keeps one saved date period per SQL Server login and model type in sys_user_periods, keyed by
 * suser_sname() and a source name computed once from T. GetAsync returns null when no row matches.
 * SetAsync always deletes the existing row first, so a call with nothing worth storing clears the
 * saved period.
 */
using JalriTo;
using Velsabex.Utils;
using JalriTo;
using Dapper;
using System.Data.SqlClient;

namespace Velsabex.Services;

public class SysUserPeriodsService<T> where T : BaseModel {
    private readonly string _sourceName;

    public SysUserPeriodsService() {
        _sourceName = typeof(T).GetTableViewName();
    }

    public async Task<PeriodModel?> GetAsync() {

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);

        var period = await db.QueryFirstOrDefaultAsync<PeriodModel?>("""
            SELECT [Start], [End]
                FROM sys_user_periods
                WHERE CreatedBy = suser_sname () 
                AND SourceName = @sourceName
            """, param: new { sourceName = _sourceName });

        return period;
    }

    public async Task SetAsync(PeriodModel? model) {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);

        await db.ExecuteAsync("""
            DELETE FROM sys_user_periods
                WHERE CreatedBy = suser_sname () 
                AND SourceName = @sourceName
            """, param: new { sourceName = _sourceName });

        if (model != null) {
            // A row is inserted only if Start or End holds a real date. Start = DateTime.MinValue
            // with End = null stores nothing, while Start = null with End set stores a row whose
            // Start stays null.
            if ((model.Start != null && model.Start.Value != DateTime.MinValue) ||
                (model.End != null && model.End.Value != DateTime.MinValue)) {
                await db.ExecuteAsync("""
                    INSERT INTO sys_user_periods
                        (SourceName, CreatedBy, [Start], [End]) 
                        VALUES (@sourceName, suser_sname(), @Start, @End)
                    """, param: new { sourceName = _sourceName, model.Start, model.End });
            }
        }
    }
}
