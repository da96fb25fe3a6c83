/*
 * Check value states pinned 0 to 2, where НеВажно (0) is what an unset field holds.
 */
using System.ComponentModel.DataAnnotations;

namespace JalriTo.Vehicle;

/// <summary>Состояние проверяемого значения.</summary>
public enum TestValueOptionState
{
    [Display(Name = "Не важно")]
    НеВажно = 0,
    [Display(Name = "Да")]
    Да = 1,
    [Display(Name = "Нет")]
    Нет = 2
}
