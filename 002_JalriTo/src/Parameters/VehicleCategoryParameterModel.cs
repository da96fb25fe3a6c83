/*
 * Maps the vehicle_categories_parameters table onto BaseEntityParameterModel without adding
 * members, so every field comes from the base class.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("vehicle_categories_parameters")]
    [Display(Name = "Категории ТС (параметры)")]
    [UseView]
    public class VehicleCategoryParameterModel : BaseEntityParameterModel
    {
    }
}
