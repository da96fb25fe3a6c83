/*
 * Stores one XML layout per SQL Server login and model type in sys_user_list_views. The layout is
 * saved as the bytes produced by CompressAsync and read back through DecompressAsync, then decoded
 * as UTF-8. Rows are keyed by suser_sname() and a source name computed once from T, so each login
 * keeps its own copy per type. SetAsync replaces a layout by deleting and then inserting, and
 * GetAsync returns null when there is no row or the stored blob is empty.
 */
using System.Text;

using Dapper;
using System.Data;
using System.Data.SqlClient;

using JalriTo;
using Velsabex.Utils;

namespace Velsabex.Services;


public class SysUserLayoutsService<T> where T : BaseModel {
    private readonly string _sourceName;

    public SysUserLayoutsService() {
        _sourceName = typeof(T).GetTableViewName();
    }

    public async Task<string?> GetAsync() {

        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);

        var dataBytes = await db.QueryFirstOrDefaultAsync<byte[]?>("""
            SELECT ZipXml
                FROM sys_user_list_views
                WHERE CreatedBy = suser_sname() 
                AND SourceName = @sourceName
            """, param: new { sourceName = _sourceName });

        if (dataBytes == null || dataBytes.Length == 0) return null;

        var xmlBytes = await dataBytes.DecompressAsync();
        return Encoding.UTF8.GetString(xmlBytes);
    }

    public async Task SetAsync(string? xml) {
        await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);

        await db.ExecuteAsync("""
            DELETE FROM sys_user_list_views
                WHERE CreatedBy = suser_sname() 
                AND SourceName = @sourceName
            """, param: new { sourceName = _sourceName });

        // A null or whitespace layout only clears the row, so the next GetAsync returns null.
        if (!string.IsNullOrWhiteSpace(xml)) {

            var xmlBytes = await Encoding
                .UTF8
                .GetBytes(xml ?? string.Empty)
                .CompressAsync();

            await db.ExecuteAsync("""
                INSERT INTO sys_user_list_views
                (SourceName, CreatedBy, ZipXml) 
                VALUES (@sourceName, suser_sname(), @zip)
                """, param: new { sourceName = _sourceName, zip = xmlBytes});
        }
    }
}
