/*
 * Base model for an item row linked to a master record by MasterId, with a required Value limited
 * to 1 and above.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JalriTo.Attributes;

namespace JalriTo.Blanks;

public class BaseDocBlankItemModel : BaseModel
{
    private int masterId;
    [ColumnInvisible()]
    [PropertyInvisible()]
    public int MasterId { get => masterId; set { if (masterId != value) { masterId = value; OnPropertyChanged(Props.MasterId); } } }

    /// <summary>
    /// The field is named value, so the setter writes this.value to tell it from the setter's
    /// parameter.
    /// </summary>
    private long value;
    [Display(Name = "Значение")]
    [Required()]
    [Range(1, Int64.MaxValue)]
    public long Value { get => value; set { if (this.value != value) { this.value = value; OnPropertyChanged(Props.Value); } } }
}
