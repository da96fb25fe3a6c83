using System.ComponentModel.DataAnnotations;

namespace JalriTo.Sign;

/// <summary>
/// Уровень подписи.
/// Простая — CAdES-BES;
/// Усиленная — CAdES-X Long Type 1 (CAdES-BES + ссылки (точки распространения) + константы + данные вериф. ссылок (OCSP/CRL) + штамп времени).
/// </summary>
public enum SignLevel
{
    /// <summary>
    /// Values are explicit: Простая = 0 and Усиленная = 1.
    /// </summary>
    [Display(Name = "Простая (CAdES-BES)")]
    Простая = 0,
    [Display(Name = "Усиленная со штампом времени (CAdES-X Long Type 1)")]
    Усиленная = 1,

    [Display(Name = "Простая (CAdES-BES)")]
    Simple = Простая,
    [Display(Name = "Усиленная со штампом времени (CAdES-X Long Type 1)")]
    Strong = Усиленная,
    [Display(Name = "Усиленная со штампом времени (CAdES-X Long Type 1)")]
    УсиленнаяПодпись = Усиленная
}
