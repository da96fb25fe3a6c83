using JalriTo.Documents;
using JalriTo.Fgis;
using JalriTo.Laboratory;
using FgisLibV2.Models.Bi;
using System.Text.RegularExpressions;

namespace Velsabex.Services
{
    /// <summary>
    /// Заполнение черновиков протоколов — чистые функции (БД/сети нет, низкий риск).
    /// </summary>
    public static class FgisDraftProtocolData
    {
        /// <summary>Ключ нумератора, чьё значение попадает в номер протокола ФГИС.</summary>
        public const string NumberTag = "{{No}}";

        /// <summary>
        /// Код ОКСМ «Россия» из справочника ФГИС. Для российского заказчика в БИ считается
        /// почтовым, и ФГИС требует код страны всегда.
        /// </summary>
        public const string RussiaOksmId = "643";

        /// <summary>Номер протокола ФГИС без маски — всегда пятизначный (<c>00061</c>).</summary>
        public static string ProtocolNumber(int no, FgisProtocolType type, string? mask)
        {
            // Zero-padded to five digits, so 61 becomes "00061"; a longer number is kept whole,
            // and a negative one is padded around its minus sign.
            var n = Convert.ToString(no).PadLeft(5, '0');
            // A non-blank mask takes priority over the protocol type; it is trimmed and every
            // "{{No}}" is replaced, and a mask without the tag is returned unchanged without the
            // number.
            if (!string.IsNullOrWhiteSpace(mask))
                return mask.Trim().Replace(NumberTag, n);

            // Without a mask, only OneClick protocols get the "ПТЭ " prefix, e.g. "ПТЭ 00061"; all
            // other types are the bare five digits.
            return type == FgisProtocolType.OneClick
                ? $"ПТЭ {n}"
                : n;
        }

        /// <summary>
        /// Описание из эталона: торговая марка — кавычки «ёлочками», категория — латиницей.
        /// </summary>
        public static string ProductDescription(string? brand, string? model, string? category, string? vin)
            => $"Транспортное средство торговой марки «{brand?.Trim()}», коммерческого наименования " +
               $"«{model?.Trim()}», категории {LatinCategory(category)}, VIN номер {vin?.Trim()}";

        /// <summary>Категория ТС латиницей — ФГИС принимает только латинские M и O.</summary>
        public static string? LatinCategory(string? category)
        {
            // Only Cyrillic М and О are swapped for Latin, after upper-casing, so "м" becomes
            // Latin "M"; other letters pass through and null stays null.
            return category?.Trim().ToUpperInvariant().Replace('М', 'M').Replace('О', 'O');
        }

        /// <summary>
        /// Адрес заказчика для БИ.
        /// <para>
        /// Адрес клиента передаётся целиком одной строкой как свободный текст (<c>IdAddrType: 2</c>)
        /// с кодом страны «Россия» и помечается уникальным. Пустой адрес не передаётся.
        /// </para>
        /// </summary>
        public static AddressBiModel? ConsumerAddress(string? clientAddress)
        {
            // Null, empty or whitespace-only addresses give null rather than an address with an
            // empty text.
            if (string.IsNullOrWhiteSpace(clientAddress))
                return null;

            // The whole trimmed text goes as one free-form address with the fixed Russia country
            // code, whatever country the text names.
            return new AddressBiModel
            {
                IdAddrType = AddressBiType.Freely,
                IdCodeOksm = new SidNameBiModel { Id = RussiaOksmId, Name = "Россия" },
                IsUniqueAddress = true,
                FullAddress = clientAddress.Trim()
            };
        }

        /// <summary>
        /// Оборудование по связке протоколов с прибором ФГИС.
        /// <para>
        /// Строго <b>один к одному</b>: на один прибор несколько записей ФГИС быть не может, и
        /// выбирать «нужную» из них выгрузка не имеет права. Нет записи или их несколько —
        /// <b>не выгружать ничего</b>.
        /// </para>
        /// </summary>
        public static List<IdNameBiModel> Equipments(
            IReadOnlyCollection<GaugeModel> gauges,
            IReadOnlyCollection<FgisEquipmentModel> records)
        {
            var errors = new List<string>();
            var equipments = new List<IdNameBiModel>();
            foreach (var gauge in gauges)
            {
                // Records without a positive FgisId are ignored, so a gauge linked only to such
                // records counts as having none.
                var found = records.Where(r => r.GaugeId == gauge.Id && r.FgisId > 0).ToList();
                // Builds the gauge label from inventory number, quoted name and id, dropping blank
                // inventory numbers; the quotes are always present, even for a missing name.
                var prefix = string.Join(" ", new[]
                {
                    gauge.InvNo?.Trim(), "«" + gauge.GaugeName?.Trim() + "»", $"(#{gauge.Id})"
                }.Where(s => !string.IsNullOrWhiteSpace(s)));
                // Zero or several matches are collected rather than thrown at once, so a single
                // error lists every problem gauge.
                switch (found.Count)
                {
                    case 0:
                        errors.Add("нет записи ФГИС — " + prefix);
                        break;
                    case > 1:
                        errors.Add($"записей ФГИС {found.Count}: {string.Join(", ", found.Select(r => $"{r.InventoryNumber} (ФГИС #{r.FgisId})"))} — {prefix}");
                        break;
                    default:
                        // FgisId is non-null here because the filter kept only records with a
                        // positive value.
                        equipments.Add(new IdNameBiModel { Id = found[0].FgisId!.Value, Name = found[0].Name });
                        break;
                }
            }
            // Any error discards the whole list: equipment is returned all or nothing. An empty
            // gauge list returns an empty list without error.
            if (errors.Count > 0)
                throw new Exception("Оборудование протокола и «ФГИС Оборудование» — не один к одному:\r\n" + string.Join("\r\n", errors));

            return equipments;
        }

        /// <summary>
        /// E-mail заказчика протокола.
        /// </summary>
        public static List<string> ConsumerEmails(string? email)
        {
            return string.IsNullOrWhiteSpace(email)
                ? []
                : Regex.Split(email, @"[\s,;]+")
                    .Where(s => s.Contains('@'))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
        }

        /// <summary>
        /// Подписанты протокола из сотрудников чек-листа. Стадия — от подписанта.
        /// </summary>
        public static List<Signer> Signers(DocChecklistModel? checklist)
        {
            var signers = new List<Signer>();
            // With no checklist the result is empty, which ApprovedUsers then rejects as having no
            // signers.
            if (checklist == null)
                return signers;
            // Order is fixed as boss, expert, trainee; each is added only when its id is set, so
            // one staff id may appear under several types.
            if (checklist.BossId is int bossId)
                signers.Add(new Signer(bossId, StaffPlanType.Boss, checklist.BossName));
            if (checklist.ExpertId is int expertId)
                signers.Add(new Signer(expertId, StaffPlanType.Expert, checklist.ExpertName));
            if (checklist.TraineeId is int traineeId)
                signers.Add(new Signer(traineeId, StaffPlanType.Trainee, checklist.TraineeName));
            return signers;
        }

        /// <summary>
        /// Все подписанты чек-листа с ролями, функции сгруппированы по обезличенному пользователю
        /// («Инженер»/«Зав. Лабораторией» во ФГИС).
        /// <para>
        /// Берутся только подписанты выгружаемых типов подписи. Если у кого-то из них нет роли
        /// ФГИС — выгрузка останавливается со списком всех таких подписантов.
        /// </para>
        /// </summary>
        public static List<ApprovedUserBiModel> ApprovedUsers(
            IReadOnlyList<Signer> signers, IReadOnlyCollection<StaffPlanType> uploadedTypes,
            IReadOnlyList<JalriTo.FgisEmployeeRoleFunctionModel> roles)
        {
            // Only signers whose type is uploaded take part; if none remain, the upload stops and
            // the message lists the configured types in enum order.
            var used = signers.Where(s => uploadedTypes.Contains(s.Type)).ToList();
            if (used.Count == 0)
                throw new Exception($"В чек-листе нет подписантов, которых выгружают во ФГИС: функции ФГИС заведены для {(uploadedTypes.Count == 0 ? "ни одного типа подписи" : string.Join(", ", uploadedTypes.Order().Select(t => $"«{t:G}»")))} («Справочники → ФГИС → Типы подписи и ФГИС функции»)");

            var errors = new List<string>();
            var users = new List<ApprovedUserBiModel>();
            foreach (var signer in used)
            {
                // A role must match both the staff id and the signature type, so a role set up for
                // another type does not count.
                var functions = roles.Where(r => r.StaffId == signer.StaffId && r.StaffType == signer.Type).ToList();
                if (functions.Count == 0)
                {
                    var who = string.IsNullOrWhiteSpace(signer.Name) ? $"#{signer.StaffId}" : signer.Name.Trim();
                    errors.Add($"{signer.Type:G} «{who}»: нет роли ФГИС с типом подписи «{signer.Type:G}» " +
                               "(«Справочники → ФГИС → Роли сотрудников»), либо у роли, сотрудника ФГИС или функции нет кода ФГИС");
                    // Continues so every unconfigured signer is reported together instead of
                    // stopping at the first.
                    continue;
                }
                // Functions are grouped by FGIS employee and position, so one signer with several
                // roles gives one user per distinct employee and position, with function ids
                // deduplicated.
                users.AddRange(functions.GroupBy(r => (r.EmployeeFgisId, r.EmployeeFgisName, r.PositionFgisId, r.PositionFgisName))
                    .Select(g => new ApprovedUserBiModel
                    {
                        Id = g.Key.EmployeeFgisId,
                        Name = g.Key.EmployeeFgisName,
                        Position = new IdNameBiModel { Id = g.Key.PositionFgisId, Name = g.Key.PositionFgisName },
                        Roles = g.Select(r => new IdNameBiModel { Id = r.FunctionFgisId, Name = r.FunctionFgisName })
                            .DistinctBy(r => r.Id).ToList()
                    }));
            }
            // Any missing role throws after the loop, so a partial user list is never returned.
            if (errors.Count > 0)
                throw new Exception("Подписанты протокола не настроены для ФГИС:\r\n" + string.Join("\r\n", errors));

            return users;
        }

        /// <summary>Подписант протокола: сотрудник и стадия, за которую он отвечал по чек-листу.</summary>
        public sealed record Signer(int StaffId, StaffPlanType Type, string? Name);
    }
}
