using System.ComponentModel.DataAnnotations;
using System.Reflection;
using JalriTo;
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Laboratory;
using JalriTo.Parameters;
using JalriTo.Sign;
using Velsabex.Utils;

namespace Velsabex.Services;

/// <summary>
/// Отметки подписей сотрудников и брокера для параметров-фрагментов.
/// Подписанта находят по пути параметра (поле заявки или чек-листа), а сертификат — по его владельцу.
/// </summary>
public static class SignatureMarks
{
    /// <summary>Подписант по пути параметра «документ|поле|AttachedFiles|тип»: поле — int с источником «сотрудник» или «брокер».</summary>
    public static Signer? OwnerOf(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;

        var segments = path.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Exactly four non-empty segments are required and the third must be AttachedFiles; the
        // fourth is not checked here.
        if (segments.Length != 4 || segments[2] != nameof(FillModel.AttachedFiles)) return null;

        if (!Documents.TryGetValue(segments[0], out var document)) return null;

        var property = document.GetProperty(segments[1]);
        // Nullable int fields are accepted too, since the underlying type is compared.
        if (property == null || (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType) != typeof(int)) return null;

        var source = property.GetCustomAttribute<SourceAttribute>()?.Type;
        var kind = source == typeof(StaffModel) ? OwnerKind.Сотрудник
                 : source == typeof(BrokerModel) ? OwnerKind.Брокер
                 : (OwnerKind?)null;
        if (kind == null) return null;

        // Trailing '#' and spaces are trimmed from the display name; if nothing is left, the field
        // name serves as the role text.
        var role = property.GetCustomAttribute<DisplayAttribute>()?.Name?.TrimEnd('#', ' ');
        return new Signer(segments[0], segments[1], kind.Value, string.IsNullOrWhiteSpace(role) ? segments[1] : role);
    }

    /// <summary>Id подписанта из заявки или чек-листа; null — не указан.</summary>
    public static int? SignerId(Signer signer, DocClaimModel? claim, DocChecklistModel? checklist)
    {
        // Any document name other than the claim reads from the checklist, which may be null; then
        // the id is null and the caller reports the signer as missing.
        var loaded = signer.Document == nameof(DocClaimModel) ? (object?)claim : checklist;
        var id = loaded?.GetType().GetProperty(signer.Property)?.GetValue(loaded);
        // Zero and negative ids count as not set, the same as null or a non-int value.
        return id is int value && value > 0 ? value : null;
    }

    /// <summary>Роль подписанта — по таблице <see cref="RoleSigners"/>. null — поля нет в таблице.</summary>
    public static StaffPlanType? RoleOf(Signer signer)
        => signer == null ? null : RoleSigners.Where(r => r.Document == signer.Document && r.Property == signer.Property).Select(r => (StaffPlanType?)r.Role).FirstOrDefault();

    /// <summary>Подписант по роли — поле документа из таблицы <see cref="RoleSigners"/>.</summary>
    public static Signer? SignerFor(StaffPlanType role)
        => RoleSigners.Where(r => r.Role == role).Select(r => OwnerOf($"{r.Document}|{r.Property}|{nameof(FillModel.AttachedFiles)}|{FileType.Подпись:G}")).FirstOrDefault();

    /// <summary>Запас дней — тот же, что у диалога выбора сертификата в подписанте.</summary>
    public static async Task<int> ReserveDaysAsync()
        => (await new SignOptionsService().GetCurrentAsync())?.SignCertificateReserveDays ?? new SignOptionsModel().SignCertificateReserveDays;

    /// <summary>Пригодный сертификат владельца и, если его нет, причина негодности.</summary>
    public static async Task<(SignCertificateModel? Certificate, string? Problem)> CertificateForAsync(OwnerKind kind, int ownerId, DateTime at, int reserveDays)
    {
        var certificates = await CertificatesAsync(kind, ownerId);
        var chosen = Choose(certificates, at, reserveDays, out var problem);
        return (chosen, problem);
    }

    /// <summary>
    /// Самый новый пригодный для подписания сертификат; если пригодных нет — причина негодности самого нового.
    /// </summary>
    public static SignCertificateModel? Choose(IEnumerable<SignCertificateModel> certificates, DateTime at, int reserveDays, out string? problem)
    {
        var ordered = certificates.OrderByDescending(c => c.ValidFrom).ToList();
        // The newest certificate that passes the check wins, so an older valid one is used when a
        // newer one is not yet valid or expired; ties on ValidFrom keep source order.
        var chosen = ordered.FirstOrDefault(c => SignCertificates.ProblemForSigning(c, at, reserveDays) == null);
        problem = chosen != null ? null
            : ordered.Count == 0 ? "сертификата ЭП нет"
            : SignCertificates.ProblemForSigning(ordered[0], at, reserveDays);     // пригодных нет — скажем, какой отказал
        return chosen;
    }

    /// <summary>
    /// Подписи по тегу (<see cref="ParameterValueModel.Tag"/>) для параметров-фрагментов заявки и чек-листа.
    /// Если подписи нет, в отметке — причина.
    /// </summary>
    public static async Task<Dictionary<string, SignatureMarkModel>> BuildAsync(IEnumerable<ParameterValueModel> parameters, DocClaimModel claim, DocChecklistModel? checklist)   // checklist may be null
    {
        var days = await ReserveDaysAsync();
        // One moment is taken for the whole run, so every tag is judged against the same time even
        // if the lookups are slow.
        var at = DateTime.Now;                                        // срок сертификата — на сегодня, как у ручной подписи
        var result = new Dictionary<string, SignatureMarkModel>();
        var cache = new Dictionary<(OwnerKind, int), (SignCertificateModel? Certificate, byte[]? Png, string? Problem)>();

        foreach (var p in parameters.Where(p => p.SourceType == SourceType.Фрагмент && !string.IsNullOrWhiteSpace(p.Tag)))
        {
            // The first parameter with a tag decides its mark, including a failure mark; later
            // parameters with that tag are skipped even if they would resolve.
            if (result.ContainsKey(p.Tag!)) continue;                 // тег не уникален: берём первую отметку

            var signer = OwnerOf(p.ParameterPath);
            if (signer == null)
            {
                result[p.Tag!] = new SignatureMarkModel { Problem = $"путь параметра «{p.ParameterPath}» не ведёт к подписанту заявки или чек-листа" };
                continue;
            }

            var id = SignerId(signer, claim, checklist);
            if (id == null)
            {
                // The role text is lowercased to fit inside the sentence.
                result[p.Tag!] = new SignatureMarkModel { Problem = $"в {(signer.Document == nameof(DocClaimModel) ? "заявке" : "чек-листе")} не указан {signer.Role.ToLowerInvariant()}" };
                continue;
            }

            // Certificates are looked up once per owner kind and id, so several tags naming the
            // same person share one query, one PNG and one failure text; staff and broker ids
            // never collide because the kind is part of the key.
            if (!cache.TryGetValue((signer.Kind, id.Value), out var mark))
            {
                var (certificate, problem) = await CertificateForAsync(signer.Kind, id.Value, at, days);
                // On failure the owner's name is fetched only once per owner, thanks to the cache,
                // and the failure text is what every matching tag shows.
                mark = certificate != null
                    ? (certificate, SignatureMark.Png(certificate), null)
                    : (null, null, $"{signer.Role} {await NameAsync(signer.Kind, id.Value)}: {problem}");
                cache[(signer.Kind, id.Value)] = mark;
            }

            // The role comes from the RoleSigners table and stays null when the field is not
            // listed there, even though a stamp may still be built.
            result[p.Tag!] = new SignatureMarkModel { Png = mark.Png, Problem = mark.Problem, Certificate = mark.Certificate, Role = RoleOf(signer), OwnerId = id };
        }
        return result;
    }

    /// <summary>
    /// The owner id goes in as a query parameter; only the link table differs between staff and
    /// brokers.
    /// </summary>
    private static Task<List<SignCertificateModel>> CertificatesAsync(OwnerKind kind, int ownerId)
        => new SignCertificatesService().GetListAsync(
            kind == OwnerKind.Сотрудник
                ? "EXISTS (SELECT 1 FROM sign_certificates_staff l WHERE l.CertificateId = x.Id AND l.StaffId = @ownerId)"
                : "EXISTS (SELECT 1 FROM sign_certificates_brokers l WHERE l.CertificateId = x.Id AND l.BrokerId = @ownerId)",
            new { ownerId });

    /// <summary>Имя владельца — свежее из БД; если его нет — «#id».</summary>
    public static async Task<string> NameAsync(OwnerKind kind, int id)
    {
        string? name;
        if (kind == OwnerKind.Сотрудник)
        {
            name = (await UiExts.GetCrudService<StaffModel>().GetAsync(id))?.NameFull;
        }
        else
        {
            var broker = await UiExts.GetCrudService<BrokerModel>().GetAsync(id);
            // A broker's personal full name is preferred, and the broker's name is used when it is
            // null.
            name = broker == null ? null : broker.PersonNameFull ?? broker.Name;
        }
        return name ?? $"#{id}";
    }

    /// <summary>Документ — по короткому имени из пути.</summary>
    private static readonly Dictionary<string, Type> Documents = new()
    {
        [nameof(DocClaimModel)] = typeof(DocClaimModel),
        [nameof(DocChecklistModel)] = typeof(DocChecklistModel),
    };

    /// <summary>Поле документа, в котором записан подписант каждой роли — (роль, имя документа, имя поля).</summary>
    private static readonly (StaffPlanType Role, string Document, string Property)[] RoleSigners =
    [
        (StaffPlanType.Руководитель,  nameof(DocChecklistModel), nameof(DocChecklistModel.BossId)),
        (StaffPlanType.Член_Комиссии, nameof(DocChecklistModel), nameof(DocChecklistModel.ExpertId)),
        (StaffPlanType.Начинающий,    nameof(DocChecklistModel), nameof(DocChecklistModel.TraineeId)),
        (StaffPlanType.Заявитель,     nameof(DocClaimModel),     nameof(DocClaimModel.BrokerId)),
    ];

    /// <summary>
    /// Подписант: документ и поле из пути параметра, вид владельца и роль (название поля).
    /// </summary>
    public sealed record Signer(string Document, string Property, OwnerKind Kind, string Role);

    public enum OwnerKind { Сотрудник, Брокер }
}
