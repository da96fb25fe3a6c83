using System.Data;
using System.Data.SqlClient;
using Dapper;
using JalriTo.Blanks;
using Velsabex.Utils;
using Z.Dapper.Plus;

namespace Velsabex.Services.Interfaces;

/// <summary>
/// CRUD of the blank numbers of a blank document.
/// </summary>
public interface IBaseDocBlankItemService<T> : IBaseCrudService<T> where T : BaseDocBlankItemModel
{
}

/// <summary>
/// Writing all the blank numbers of one document at once.
/// </summary>
public static class BaseDocBlankItemServiceExts
{
    /// <summary>
    /// Makes the rows under conditions equal to items: rows with an Id are updated, the others
    /// inserted, and when deleteMissing is set, the stored rows that are not among items are deleted.
    /// </summary>
    /// <param name="conditions">The rows of the scope, e.g. " MasterId = @MasterId".</param>
    /// <param name="order">Order of writing as a property name and Asc/Desc, e.g. "ValueAsc".</param>
    /// <param name="parameters">Values for conditions; by default the first item.</param>
    /// <param name="batchSize">Rows per bulk write.</param>
    public static Task BulkMergeAsync<T>(this IBaseDocBlankItemService<T> crud, IEnumerable<T> items, string conditions,
        IDbTransaction? transaction, string? order, bool deleteMissing, object? parameters, int batchSize)
        where T : BaseDocBlankItemModel
        => WriteAsync(crud, items, conditions, transaction, order, deleteMissing, parameters, batchSize, false);

    /// <summary>
    /// As BulkMergeAsync, but a row without an Id takes the Id of the stored row with the same Value,
    /// so a number entered again is updated, not added twice.
    /// </summary>
    public static Task BulkUpsertAsync<T>(this IBaseDocBlankItemService<T> crud, IEnumerable<T> items, string conditions,
        IDbTransaction? transaction, string? order, bool deleteMissing, object? parameters, int batchSize)
        where T : BaseDocBlankItemModel
        => WriteAsync(crud, items, conditions, transaction, order, deleteMissing, parameters, batchSize, true);

    private static async Task WriteAsync<T>(IBaseDocBlankItemService<T> crud, IEnumerable<T> items, string conditions,
        IDbTransaction? transaction, string? order, bool deleteMissing, object? parameters, int batchSize, bool byValue)
        where T : BaseDocBlankItemModel
    {
        var rows = Ordered(items.ToList(), order);
        parameters ??= rows.FirstOrDefault();
        // Without rows and values for the scope there is nothing to compare with.
        var stored = parameters == null ? [] : await crud.GetListAsync(conditions, parameters, transaction);

        if (byValue)
        {
            var byNumber = stored.GroupBy(s => s.Value).ToDictionary(g => g.Key, g => g.First().Id);
            foreach (var row in rows.Where(r => r.Id <= 0))
                row.Id = byNumber.TryGetValue(row.Value, out var id) ? id : 0;
        }

        var db = transaction?.Connection ?? new SqlConnection(Program.LocalSettings.ConnectionString);
        try
        {
            if (deleteMissing)
            {
                var keep = rows.Select(r => r.Id).ToHashSet();
                var deleted = stored.Where(s => !keep.Contains(s.Id)).Select(s => new { s.Id }).ToList();
                if (deleted.Count > 0)
                    await db.ExecuteAsync($"delete from {typeof(T).GetTableName()} where Id = @Id", deleted, transaction);
            }

            var size = batchSize > 0 ? batchSize : rows.Count;
            for (var i = 0; i < rows.Count; i += size)
            {
                var batch = rows.Skip(i).Take(size).ToList();
                await db.UseBulkOptions(o => o.Transaction = transaction).BulkActionAsync(x => x.BulkMerge(batch));
            }
        }
        finally
        {
            if (transaction?.Connection == null)
                db.Dispose();
        }
    }

    /// <summary>
    /// "ValueAsc" orders by Value ascending, "ValueDesc" descending; no order keeps the list as it is.
    /// </summary>
    private static List<T> Ordered<T>(List<T> rows, string? order)
    {
        var text = order?.Trim();
        if (string.IsNullOrEmpty(text))
            return rows;

        var desc = text.EndsWith("desc", StringComparison.OrdinalIgnoreCase);
        var name = desc ? text[..^4] : text.EndsWith("asc", StringComparison.OrdinalIgnoreCase) ? text[..^3] : text;
        var property = typeof(T).GetProperty(name.Trim())
                       ?? throw new ArgumentException($"У {typeof(T).Name} нет свойства {name.Trim()} для порядка записи");
        return (desc ? rows.OrderByDescending(r => property.GetValue(r)) : rows.OrderBy(r => property.GetValue(r))).ToList();
    }
}
