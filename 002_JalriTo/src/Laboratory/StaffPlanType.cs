using JalriTo.Attributes;

namespace JalriTo.Laboratory;

/// <summary>
/// The Tag strings follow the sign_* form. Прочие is pinned at 99.
/// </summary>
public enum StaffPlanType
{
    // Members of one value stand together, in the order that makes Mono's ToString give the
    // Russian name, the one with the Tag.
    Bos = 0,
    Rukovoditel = 0,
    Boss = 0,
    [Tag("sign_boss")]
    Руководитель = 0,
    Ekspert = 1,
    Член_Комиссии = 1,
    Expert = 1,
    Ins = 1,
    [Tag("sign_expert")]
    Эксперт = 1,
    Stazher = 2,
    Начинающий = 2,
    Trainee = 2,
    Trn = 2,
    [Tag("sign_trainee")]
    Стажер = 2,
    Заявитель = 3,
    [Tag("sign_agent")]
    Представитель = 3,
    Predstavitel = 3,
    [Tag("sign_other")]
    Прочие = 99
}
