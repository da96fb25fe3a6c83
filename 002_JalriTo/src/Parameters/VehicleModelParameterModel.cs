/*
 * Maps the vehicle_models_parameters table onto BaseEntityParameterModel without adding any
 * members, so all of its data comes from that base.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Display(Name = "Модели (параметры)")]
    [Table("vehicle_models_parameters")]
    [UseView]
    public class VehicleModelParameterModel : BaseEntityParameterModel
    {

    }
}
