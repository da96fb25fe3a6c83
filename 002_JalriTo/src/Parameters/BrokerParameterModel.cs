/*
 * Maps broker parameter rows to the brokers_parameters table and adds nothing to the inherited
 * parameter fields.
 */
using JalriTo.Attributes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Parameters;

[Display(Name = "Брокеры (параметры)")]
[Table("brokers_parameters")]
[UseView]
public class BrokerParameterModel : BaseEntityParameterModel
{
}
