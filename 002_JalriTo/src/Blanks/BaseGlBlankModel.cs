/*
 * Shared base for blank tape records: the user picks a laboratory, enters the income date, the
 * number and the header reference, while the laboratory name and the record name are computed and
 * read-only. Each setter raises OnPropertyChanged only when the new value differs from the field.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Laboratory;

namespace JalriTo.Blanks;

public class BaseGlBlankModel : BaseModel
{
    private int laboratoryId;
    /// <summary>
    /// Source with default members fills a list from LaboratoryModel using Id as value and Name as
    /// text; DefaultValueName points at this same property.
    /// </summary>
    [Display(Name = "Лаборатория #")]
    [Required()]
    [Source(typeof(LaboratoryModel))] //для составления списка
    [ColumnInvisible()] //по умолчанию не виден в таблице
    [DefaultValueName(nameof(LaboratoryId))]
    public int LaboratoryId
    {
        get => laboratoryId;
        set { if (laboratoryId != value) { laboratoryId = value; OnPropertyChanged(Props.LaboratoryId); } }
    }

    private string? laboratoryName;
    /// <summary>
    /// RefSource ties this text to LaboratoryId and LaboratoryModel.Name, so records can be ordered
    /// by the laboratory name.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //генерируется в exec call как computed column
    [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
    public string? LaboratoryName { get => laboratoryName; set { if (!string.Equals(laboratoryName, value)) { laboratoryName = value; OnPropertyChanged(Props.LaboratoryName); } } }


    private DateTime dated;
    [Display(Name = "Дата поступления")]
    [Required()]

    public DateTime Dated
    {
        get => dated;
        set { if (dated != value) { dated = value; OnPropertyChanged(Props.Dated); } }
    }


    private long no;
    /// <summary>
    /// Range rejects 0 and negative numbers, so a number of 1 passes while 0 fails validation.
    /// </summary>
    [Display(Name = "Номер")]
    [Required()]
    [Range(1, Int64.MaxValue)]
    public long No
    {
        get => no;
        set { if (no != value) { no = value; OnPropertyChanged(Props.No); } }
    }

    private int glHeaderId;
    [Display(Name = "Заголовок документа #")]
    [Required()]
    public int GlHeaderId
    {
        get => glHeaderId;
        set { if (glHeaderId != value) { glHeaderId = value; OnPropertyChanged(Props.GlHeaderId); } }
    }

    private string name;
    /// <summary>
    /// Computed name, not saved and hidden in the form; the setter's string.Equals handles null.
    /// </summary>
    [Display(Name = "Наименование")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //генерируется в exec call как computed column
    public string Name
    {
        get => name;
        set { if (!string.Equals(name, value)) { name = value; OnPropertyChanged(Props.Name); } }
    }
}
