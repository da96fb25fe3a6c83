/*
 * Document model recording a change of environment conditions at a laboratory address. The user
 * chooses the address and the date, while the address name and the date index are computed and
 * read-only. Access to records is filtered by LaboratoryAddressId rather than by laboratory, as in
 * the blank models.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Interfaces;
using JalriTo.Laboratory;

namespace JalriTo.Documents;

/// <summary>
/// With only a path given, the optional constructor applies, so Order is 999, BeginGroup false and
/// the form type List, placing the item after smaller orders.
/// </summary>
[Display(Name = "Изменение данных окружения")]
[Table("doc_conditions")]
[MenuPath("DocMenu")]
[UseView()]
[Policy(nameof(LaboratoryAddressId), "LaboratoryAddressPolicy")]
public class DocConditionModel : BaseDocModel, ICreatedIndexModel
{
    private int laboratoryAddressId;
    /// <summary>
    /// Chosen from LaboratoryAddressModel with Id as value and Name as displayed text, and hidden
    /// in the table.
    /// </summary>
    [Display(Name = "Адрес лаборатории #")]
    [Required()]
    [Source(typeof(LaboratoryAddressModel))]
    [ColumnInvisible()]
    [DefaultValueName(nameof(LaboratoryAddressId))]
    public int LaboratoryAddressId { get => laboratoryAddressId; set { if (laboratoryAddressId != value) { laboratoryAddressId = value; OnPropertyChanged(Props.LaboratoryAddressId); } } }

    private string laboratoryAddressName;
    /// <summary>
    /// Computed text resolved through LaboratoryAddressId and LaboratoryAddressModel.Name; the
    /// setter's != compares string contents, not references.
    /// </summary>
    [Display(Name = "Адрес лаборатории")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //генерируется в exec call
    [RefSource(nameof(LaboratoryAddressId), nameof(LaboratoryAddressModel.Name))]
    public string LaboratoryAddressName { get => laboratoryAddressName; set { if (laboratoryAddressName != value) {laboratoryAddressName = value; OnPropertyChanged(Props.LaboratoryAddressName); } } }

    private DateTime dated;
    /// <summary>
    /// Unlike the other defaults, which name a property, "Now" is given as the default name here.
    /// </summary>
    [Display(Name = "Дата")]
    [Required()]
    [DefaultValueName("Now")]
    public DateTime Dated { get => dated; set { if (dated != value) { dated = value; OnPropertyChanged(Props.Dated); } } }

    private DateTime? createdIndex;
    /// <summary>
    /// Nullable, computed and hidden from property browsing; when shown it is formatted as
    /// two-digit day, two-digit month and four-digit year separated by dots.
    /// </summary>
    [Display(Name = "Дата (индекс)")]
    [Browsable(false)]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //генерируется в exec call
    [DisplayFormat(DataFormatString = "dd.MM.yyyy")]
    public DateTime? CreatedIndex { get => createdIndex; set { if (createdIndex != value) { createdIndex = value; OnPropertyChanged(Props.CreatedIndex); } } }
}
