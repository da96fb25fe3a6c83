/*
 * Maps the vehicle_brands_parameters table onto BaseEntityParameterModel without adding members,
 * so every field comes from the base class.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("vehicle_brands_parameters")]
    [Display(Name = "Марки (параметры)")]
    [UseView]
    public class VehicleBrandParameterModel : BaseEntityParameterModel
    {
    }
}
