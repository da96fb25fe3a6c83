/*
 * Posts a blank-disposal document. AfterCommit checks the document's item numbers against the
 * received blanks of the same laboratory, then writes one disposed record per blank. The checks
 * run in a fixed order: the document must have items, every number must exist as a received blank,
 * no such blank may have been received after the disposal date, and none may already be disposed.
 * The first check that fails throws and lists the offending numbers. BlankType picks the main or
 * additional tables for every lookup and for the insert, and every query runs on the passed
 * transaction.
 */
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Blanks;
using JalriTo.Documents;
using Dapper;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Velsabex.Services.Blanks;

public class DocBlanksDisposeService : BaseDocCrudService<DocBlankDisposeModel>
{
    protected override async Task AfterCommit(DocBlankDisposeModel payload, IDbTransaction transaction)
    {
        // The item count binds @Id from payload.Id. A document with no items stops here, before
        // any table is chosen or any other query runs.
        if (await transaction.Connection.ExecuteScalarAsync<int>(new StringBuilder()
            .AppendLine($"select count(*) from {typeof(DocBlankDisposeItemModel).GetTableName()} ")
            .AppendLine($"where {nameof(DocBlankDisposeItemModel.MasterId)} = @{nameof(DocBlankDisposeModel.Id)}")
            .ToString(), payload, transaction) == 0)
        {
            throw new Exception($"Документ `{payload.Name}` не содержит бланков");
        }

        // Only BlankType.Blanks selects the main blank and disposed tables. Every other value
        // selects the additional-blank tables.
        var blanksTable = payload.BlankType == BlankType.Blanks
            ? typeof(GlBlankModel).GetTableName()
            : typeof(GlBlankAddModel).GetTableName();

        var blanksDisposedTable = payload.BlankType == BlankType.Blanks
            ? typeof(GlBlankDisposedModel).GetTableName()
            : typeof(GlBlankAddDisposedModel).GetTableName();

        // Finds the numbers listed in the document that have no received blank in the document's
        // laboratory. DISTINCT reports a repeated number once, for example items 100, 101, 101
        // with only 100 received give just 101.
        var notExistsBlanksIds = (await transaction.Connection.QueryAsync<long>(@$"SELECT distinct d.[Value]
                    FROM doc_blanks_dispose_items d
                         INNER JOIN doc_blanks_dispose a ON a.Id = d.MasterId
                    WHERE     a.Id = @Id
                          AND NOT EXISTS
                                 (SELECT NULL
                                  FROM {blanksTable} g
                                  WHERE g.[No] = d.[Value] AND g.LaboratoryId = a.LaboratoryId)",
                                             payload, transaction)).ToList();

        if (notExistsBlanksIds.Count > 0)
        {
            throw new Exception($"В документе `{payload.Name}` содержаться непринятые бланки:\r\n" + string.Join(',', notExistsBlanksIds));
        }

        // Numbers that reach this check exist as received blanks. A blank whose receipt Dated is
        // later than the document's Dated is rejected, while equal dates pass.
        var blanksWithGreaterDate = (await transaction.Connection.QueryAsync<long>(@$"SELECT distinct d.[Value]
                    FROM doc_blanks_dispose_items d
                         INNER JOIN doc_blanks_dispose a ON a.Id = d.MasterId
                    WHERE     a.Id = @Id
                          AND EXISTS
                                 (SELECT NULL
                                  FROM {blanksTable} g
                                  WHERE g.[No] = d.[Value] AND g.LaboratoryId = a.LaboratoryId
                                  and g.Dated > a.Dated)",
                                                    payload, transaction)).ToList();
        if (blanksWithGreaterDate.Count > 0)
        {
            throw new Exception($"В документе `{payload.Name}` существуют бланки с датой поступления большей даты выбытия:\r\n" + string.Join(',', blanksWithGreaterDate));
        }

        // The already-disposed check reads the view named after the disposed table with a _vw
        // suffix, matched by number and laboratory. Unlike the previous two queries, this list is
        // not DISTINCT, so a number listed twice can appear twice.
        var blanks = (await transaction.Connection.QueryAsync<long>(new StringBuilder()
            .AppendLine($"SELECT a.[Value]")
            .AppendLine($"FROM {typeof(DocBlankDisposeItemModel).GetTableName()} a")
            .AppendLine($"     INNER JOIN {typeof(DocBlankDisposeModel).GetTableName()} m ON m.Id = a.MasterId")
            .AppendLine($"WHERE     m.Id = @{nameof(DocBlankDisposeModel.Id)}")
            .AppendLine($"      AND EXISTS")
            .AppendLine($"             (SELECT *")
            .AppendLine($"              FROM {blanksDisposedTable}_vw b")
            .AppendLine($"              WHERE b.[No] = a.[Value] AND b.LaboratoryId = m.LaboratoryId)")
            .ToString(), payload, transaction)).ToList();
        if (blanks.Count != 0)
        {
            // The G format prints the enum member name of BlankType before the list of numbers.
            throw new Exception($"{payload.BlankType:G} бланки `{string.Join(',', blanks)}` уже списаны");
        }

        // One disposed row per matching blank, linked by blank Id; a number listed twice in the
        // document still yields one row here because this select is distinct.
        await transaction.Connection.ExecuteAsync($@"INSERT INTO {blanksDisposedTable} (Created,
                                                    CreatedBy,
                                                    OptimisticLockField,
                                                    Dated,
                                                    {nameof(GlBlankDisposedModel.GlBlankId)},
                                                    Reason,
                                                    ReasonText,
                                                    GlHeaderId)
                       SELECT DISTINCT getdate (),
                              suser_sname (),
                              NULL,
                              a.Dated,
                              g.Id,
                              a.Reason,
                              a.ReasonText,
                              a.HeaderId
                       FROM doc_blanks_dispose a
                            INNER JOIN doc_blanks_dispose_items b ON b.MasterId = a.Id
                            INNER JOIN {blanksTable} g
                               ON g.[No] = b.[Value] AND g.LaboratoryId = a.LaboratoryId
                        WHERE a.Id = @Id", payload, transaction);
    }

}
