/*
 * Maps the vehicle_engines_parameters table onto BaseEntityParameterModel without adding members,
 * so every field comes from the base class.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("vehicle_engines_parameters")]
    [Display(Name = "Двигатели (параметры)")]
    [UseView]
    public class VehicleEngineParameterModel : BaseEntityParameterModel
    {
    }
}
