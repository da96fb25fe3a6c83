/*
 * UI zoom levels with display names: none, 125% and 150%.
 */
using System.ComponentModel.DataAnnotations;

namespace Velsabex
{
    public enum UiZoom
    {
        [Display(Name = "Отсутствует")]
        Normal,
        [Display(Name = "125%")]
        Z125,
        [Display(Name = "150%")]
        Z150
    }
}
