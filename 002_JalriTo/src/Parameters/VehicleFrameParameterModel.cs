/*
 * Maps the vehicle_frames_parameters table onto BaseEntityParameterModel without adding members,
 * so every field comes from the base class.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters
{
    [Table("vehicle_frames_parameters")]
    [Display(Name = "Кузова (параметры)")]
    [UseView]
    public class VehicleFrameParameterModel : BaseEntityParameterModel
    {
    }
}
