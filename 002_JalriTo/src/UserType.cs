/*
 * User roles take 0 to 4. Among the aliases, Station adds 5 and HR adds 6, and ТолькоЧтение is 8
 * and Администратор is 9, leaving 7 unassigned.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

public enum UserType
{
    Менеджер,
    Эксперт,
    Метролог,
    Руководитель,
    ФГИС,
    ТолькоЧтение = 8,
    Администратор = 9,

    /// <summary>
    /// Administrator, ADMINISTRATOR and SuperAdmin are all 9.
    /// </summary>
    Administrator = Администратор,
    ADMINISTRATOR = Администратор,
    SuperAdmin = Администратор,
    Chief = Руководитель,
    LaboratoryHead = Руководитель,
    Gis = ФГИС,
    [Display(Name = "Менеджер")]
    CaptureHeaders = Менеджер,
    CkechListsHeaders = Эксперт,
    ConditionsHeaders = Метролог,
    [Display(Name = "Станция подписи")]
    Station = 5,
    SignStationHeaders = Station,
    [Display(Name = "Кадры")]
    HR = 6
}
