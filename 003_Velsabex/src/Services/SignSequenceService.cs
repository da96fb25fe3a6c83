/*
 * Keeps each laboratory's signing order: rows pair a step number with a document type, a signer
 * role, a pause range and a validity period. Every insert and update first passes CheckAsync. It
 * applies the field rules from Problems and rejects a second row with the same laboratory and step
 * number in an overlapping period. ActiveAsync returns the rows in force on a date, and
 * FillFromTemplateAsync seeds Template through the same checked InsertAsync inside one
 * transaction.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using JalriTo.Sign;
using JalriTo.Laboratory;

namespace Velsabex.Services;

/// <summary>Очерёдность подписания заявки по результатам в лаборатории.</summary>
public class SignSequenceService : BaseCrudService<SignSequenceModel>
{
  /// <summary>
  /// Типовый набор очерёдности лаборатории;
  /// далее лаборатория настраивает по-своему.
  /// Начальные паузы в подписании: 1–3 минуты.
  /// </summary>
  public static readonly IReadOnlyList<(SignDocumentType, StaffPlanType)> Template =
  [
    (SignDocumentType.Review, StaffPlanType.Predstavitel),
    (SignDocumentType.ReviewAppendix, StaffPlanType.Predstavitel),
    (SignDocumentType.Explication, StaffPlanType.Rukovoditel),
    (SignDocumentType.Explication, StaffPlanType.Ekspert),
    (SignDocumentType.Explication, StaffPlanType.Predstavitel),
    (SignDocumentType.ReviewRegulatory, StaffPlanType.Predstavitel),
    (SignDocumentType.ReviewRegulatory, StaffPlanType.Ekspert),
    (SignDocumentType.Minutes, StaffPlanType.Stazher),
    (SignDocumentType.Minutes, StaffPlanType.Ekspert),
    (SignDocumentType.Minutes, StaffPlanType.Rukovoditel),
    (SignDocumentType.ResultForm, StaffPlanType.Rukovoditel),
    (SignDocumentType.ResultForm, StaffPlanType.Ekspert),
    (SignDocumentType.ReviewRegulatory, StaffPlanType.Ekspert),
    (SignDocumentType.ReviewRegulatory, StaffPlanType.Predstavitel),
    (SignDocumentType.SignedQuestion, StaffPlanType.Rukovoditel),
  ];

  /// <summary>Роли и только они — шаги цепочки подписания.</summary>
  public static readonly ISet<StaffPlanType> SigningRoles = new HashSet<StaffPlanType>
  { StaffPlanType.Rukovoditel, StaffPlanType.Ekspert, StaffPlanType.Stazher, StaffPlanType.Predstavitel };

  /// <summary>Периоды действия правил в днях: конец — включительно, открытый — «бесконечность».</summary>
  public static bool Overlaps(DateTime aStart, DateTime? aEnd, DateTime bStart, DateTime? bEnd)
  {
    // Only dates are compared, and a missing end counts as DateTime.MaxValue. Example: 01.03–10.03
    // and 10.03–open overlap because ends are inclusive, while 01.03–09.03 and 10.03–open don't.
    return aStart.Date <= (bEnd ?? DateTime.MaxValue).Date
      && bStart.Date <= (aEnd ?? DateTime.MaxValue).Date;
  }

  /// <summary>Проблемы записи сверх DataAnnotations (перерыв от/до).</summary>
  public static List<string> Problems(SignSequenceModel row)
  {
    var result = new List<string>();
    if (!Enum.IsDefined(row.DocumentType)) result.Add("не указан документ");
    if (!SigningRoles.Contains(row.Role))
      result.Add("подписант — руководитель, эксперт, стажёр или представитель");
    // Equal bounds pass and give a fixed pause.
    if (row.PauseToSec < row.PauseFromSec) result.Add("перерыв: «до» меньше, чем «от»");
    // An end on the start day itself is allowed.
    if (row.Expired is not null && row.Expired.Value.Date < row.Start.Date) result.Add("дата окончания раньше даты начала");
    return result;
  }

  /// <summary>Действующая очерёдность лаборатории на дату, по шагам.</summary>
  public async Task<List<SignSequenceModel>> ActiveAsync(int laboratoryId, DateTime date)
  {
    // The date is cut to its day, so rows starting or ending that day count. The query has no
    // ordering, so the rows are sorted by Seq here.
    var rows = await GetListAsync(
      "x.LaboratoryId = @laboratoryId AND x.[Start] <= @date AND (x.Expired IS NULL OR x.Expired >= @date)",
      new { laboratoryId, date = date.Date });
    return rows.OrderBy(s => s.Seq).ToList();
  }

  /// <summary>Нет шага в лаборатории, чьи периоды действия пересекаются.</summary>
  public override async Task<int> InsertAsync(SignSequenceModel payload, IDbTransaction? transaction = null)
  {
    await CheckAsync(payload, transaction);
    return await base.InsertAsync(payload, transaction);
  }

  public override async Task<bool> UpdateAsync(SignSequenceModel payload, IDbTransaction? transaction = null)
  {
    await CheckAsync(payload, transaction);
    return await base.UpdateAsync(payload, transaction);
  }

  /// <summary>Проверки записи: поля и пересечение периодов шага; запрос — в транзакции вызывающего, если она есть.</summary>
  private static async Task CheckAsync(SignSequenceModel payload, IDbTransaction? transaction)
  {
    var problems = Problems(payload);
    if (problems.Count > 0)
      throw new ValidationException("Очерёдность подписания: " + string.Join("; ", problems));
    // With a caller transaction, the query runs on its connection and inside it, so it sees rows
    // written earlier in that transaction. Otherwise a private connection is made.
    var db = transaction?.Connection as SqlConnection
      ?? new SqlConnection(Program.LocalSettings!.ConnectionString);
    try
    {
      // Id <> @Id stops an updated row from clashing with its stored self. Only rows with the same
      // step number are compared, so different steps may share periods.
      var lap = await db.QueryAsync<SignSequenceModel>(
        @"SELECT Id, Start, Expired FROM sign_sequence
                  WHERE LaboratoryId = @LaboratoryId AND Seq = @Seq AND Id <> @Id", payload, transaction);
      var clash = lap.FirstOrDefault(o => Overlaps(payload.Start, payload.Expired, o.Start, o.Expired));
      if (clash != null)
        throw new ValidationException(
          $"Шаг {payload.Seq} в этой лаборатории уже есть (запись #{clash.Id}) " +
          "в пересекающийся период: поменяйте номер шага или даты");
    }
    finally
    {
      // A connection borrowed from the caller's transaction is left for the caller.
      if (transaction?.Connection == null)
        await db.DisposeAsync();
    }
  }

  /// <summary>Заполнить по типовому набору.</summary>
  public async Task<int> FillFromTemplateAsync(int laboratoryId, DateTime start)
  {
    await using var db = new SqlConnection(Program.LocalSettings!.ConnectionString);
    await db.OpenAsync();
    // A row with no end date counts as never ending, so it blocks filling. So does a row ending on
    // or after the start.
    var existing = await db.ExecuteScalarAsync<int>(
      "SELECT COUNT(*) FROM sign_sequence WHERE LaboratoryId = @laboratoryId AND ISNULL(Expired, '99991231') >= @start",
      new { laboratoryId, start = start.Date });
    if (existing > 0)
      throw new ValidationException(
        $"У лаборатории уже есть очерёдность подписания, действующая с {start:dd.MM.yyyy} " +
        $"(строк: {existing}) — закройте её датой окончания или правьте строки");
    // The transaction needs the connection opened above. Each InsertAsync receives it, so every
    // overlap check and insert runs on this connection.
    var transaction = await db.BeginTransactionAsync();
    try
    {
      // Steps are numbered from 1 in template order, so the 15 template entries make the method
      // return 15.
      var seq = 0;
      foreach (var (documentType, role) in Template)
      {
        await InsertAsync(new SignSequenceModel
        {
          LaboratoryId = laboratoryId,
          Seq = ++seq,
          DocumentType = documentType,
          Role = role,
          PauseFromSec = 60,
          PauseToSec = 180,
          Start = start.Date,
        }, transaction);
      }
      await transaction.CommitAsync();
      return seq;
    }
    finally
    {
      // Disposing an uncommitted transaction rolls it back, so a failed check on any template row
      // leaves none of the set.
      await transaction.DisposeAsync();
    }
  }
}
