/*
 * Maps vehicle_categories_conditions onto BaseEntityParameterModel and adds one required
 * ClaimType, whose setter notifies only when the value changes.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("vehicle_categories_conditions")]
    [Display(Name = "Категории ТС (условно постоянные характеристики)")]
    [UseView]
    public class VehicleCategoryConditionModel : BaseEntityParameterModel
    {
        /// <summary>
        /// Тип заявки
        /// </summary>
        [Display(Name = "Тип заявки")]
        [Required]
        [EnumDataType(typeof(ClaimType))]
        public ClaimType ClaimType { get => claimType; set { if (claimType == value) return; claimType = value; RaisePropertyChanged(nameof(ClaimType)); } }
        /// <summary>
        /// Required cannot fail on an enum, while EnumDataType rejects ClaimType values that are
        /// not defined members.
        /// </summary>
        private ClaimType claimType;
    }
}
