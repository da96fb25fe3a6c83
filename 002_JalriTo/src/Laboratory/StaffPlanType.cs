using JalriTo.Attributes;

namespace JalriTo.Laboratory;

/// <summary>
/// The Tag strings follow the sign_* form. Прочие is pinned at 99.
/// </summary>
public enum StaffPlanType
{
    [Tag("sign_boss")]
    Руководитель,
    [Tag("sign_expert")]
    Эксперт,
    [Tag("sign_trainee")]
    Стажер,
    [Tag("sign_agent")]
    Представитель,
    [Tag("sign_other")]
    Прочие = 99,

    // Order chosen so that Mono's ToString gives the Russian name where it can
    Ekspert = Эксперт,
    Начинающий = Стажер,
    Expert = Эксперт,
    Rukovoditel = Руководитель,
    Stazher = Стажер,
    Trn = Стажер,
    Predstavitel = Представитель,
    Trainee = Стажер,
    Bos = Руководитель,
    Член_Комиссии = Эксперт,
    Boss = Руководитель,
    Ins = Эксперт,
    Заявитель = Представитель
}
