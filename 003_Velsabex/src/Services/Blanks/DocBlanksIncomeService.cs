/*
 * Posts a blank-receipt document. After checking that the document has items, AfterCommit rejects
 * it if any of its numbers already exists as a received blank of the laboratory. Otherwise it
 * inserts one blank row per distinct number into the main or additional table chosen by BlankType.
 * The constructor registers a readable message for a foreign-key constraint that links disposed
 * blanks to received blanks.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Blanks;
using JalriTo.Documents;
using Dapper;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class DocBlanksIncomeService : BaseDocCrudService<DocBlankIncomeModel>
{
    public DocBlanksIncomeService()
    {
        // Registers a message under the gl_blanks_disposed_blanks_fk constraint name saying the
        // document cannot be rolled back while disposed blanks exist.
        ConstraintMessages.Add("gl_blanks_disposed_blanks_fk", "Нельзя откатить документ. Существуют списанные бланки.");
    }

    protected override async Task AfterCommit(DocBlankIncomeModel payload, IDbTransaction transaction)
    {
        // Counts this document's item rows within the same transaction. Zero items stops posting
        // before anything is inserted.
        if (await transaction.Connection.ExecuteScalarAsync<int>(new StringBuilder()
            .AppendLine($"select count(*) from {typeof(DocBlankIncomeItemModel).GetTableName()} ")
            .AppendLine($"where {nameof(DocBlankIncomeItemModel.MasterId)} = @{nameof(DocBlankIncomeModel.Id)}")
            .ToString(), payload, transaction) == 0)
        {
            throw new Exception($"Документ `{payload.Name}` не содержит бланков");
        }

        // Blanks selects the main blank table, and every other BlankType value selects the
        // additional-blank table.
        var blanksTable = payload.BlankType == BlankType.Blanks
            ? typeof(GlBlankModel).GetTableName()
            : typeof(GlBlankAddModel).GetTableName();

        // A number already received in the same laboratory blocks the whole document, so nothing
        // is partly received. The same number in another laboratory does not conflict.
        var blanks = (await transaction.Connection.QueryAsync<long>(new StringBuilder()
            .AppendLine($"SELECT a.[Value]")
            .AppendLine($"FROM {typeof(DocBlankIncomeItemModel).GetTableName()} a")
            .AppendLine($"     INNER JOIN {typeof(DocBlankIncomeModel).GetTableName()} m ON m.Id = a.MasterId")
            .AppendLine($"WHERE     m.Id = @{nameof(DocBlankIncomeModel.Id)}")
            .AppendLine($"      AND EXISTS")
            .AppendLine($"             (SELECT *")
            .AppendLine($"              FROM {blanksTable} b")
            .AppendLine($"              WHERE b.[No] = a.[Value] AND b.LaboratoryId = m.LaboratoryId)")
            .ToString(), payload, transaction)).ToList();
        if (blanks.Count != 0)
        {
            throw new Exception($"{payload.BlankType:G} бланки `{string.Join(',', blanks)}` уже оприходованы ");
        }

        // DISTINCT merges repeated numbers, so items 5, 5, 6 insert two rows. The laboratory, date
        // and header come from the document, Created and CreatedBy come from the server clock and
        // login, and rows go in in ascending number order.
        await transaction.Connection.ExecuteAsync($@"INSERT INTO {blanksTable} (Created,
                                           CreatedBy,
                                           OptimisticLockField,
                                           LaboratoryId,
                                           Dated,
                                           [No],
                                           GlHeaderId)
                       SELECT DISTINCT getdate (),
                                       SUSER_SNAME (),
                                       NULL,
                                       a.LaboratoryId,
                                       a.Dated,
                                       b.[Value],
                                       a.HeaderId
                       FROM doc_blanks_income a
                            INNER JOIN doc_blanks_income_items b ON b.MasterId = a.Id
                       WHERE a.Id = @Id
                       ORDER BY b.[Value]", payload, transaction);
    }
}
