/*
 * Shared base for blank disposal records: the user supplies the blank and header references, the
 * date and the reason, while laboratory, number, name and income date are read-only and marked
 * Computed, so they are loaded rather than saved. Every setter compares with the stored field
 * first and calls OnPropertyChanged only when the value really differs, so repeated assignment of
 * the same value raises nothing. GlBlankDisposedModel and GlBlankAddDisposedModel inherit it
 * without adding members and differ only in their class attributes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Interfaces;
using JalriTo.Laboratory;

namespace JalriTo.Blanks;

public class BaseGlBlankDisposedModel : BaseModel
{
    private int laboratoryId;
    /// <summary>
    /// Hidden in both table and form, and computed, so the laboratory comes with the loaded record
    /// instead of being chosen here, unlike in BaseGlBlankModel.
    /// </summary>
    [Display(Name = "Лаборатория #")]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //Поле вычисляемое - не требует сохранения данных в таблицу
    [ColumnInvisible()]
    [PropertyInvisible()]
    public int LaboratoryId { get => laboratoryId; set { if (laboratoryId != value) { laboratoryId = value; OnPropertyChanged(Props.LaboratoryId); } } }

    private string laboratoryName;
    /// <summary>
    /// Shown in the table but not in the form; the static string.Equals used in the setter accepts
    /// null on either side.
    /// </summary>
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //Генерируется в exec call как computed column
    public string LaboratoryName { get => laboratoryName; set { if (!string.Equals(laboratoryName, value)) { laboratoryName = value; OnPropertyChanged(Props.LaboratoryName); } } }

    private BlankDisposedReason reason;
    /// <summary>
    /// EnumDataType lets the editor build the choice list from BlankDisposedReason values, and
    /// Required makes a reason mandatory.
    /// </summary>
    [Display(Name = "Причина")]
    [Required()]
    [EnumDataType(typeof(BlankDisposedReason))] //Для составления списка в редакторе данных
    public BlankDisposedReason Reason { get => reason; set { if (reason != value) { reason = value; OnPropertyChanged(Props.Reason); } } }

    private string? reasonText;
    /// <summary>
    /// Optional free text with at most 500 characters; the nullable type means an empty explanation
    /// can stay null.
    /// </summary>
    [Display(Name = "Расшифровка причины")]
    [StringLength(500)]
    public string? ReasonText { get => reasonText; set { if (reasonText != value) { reasonText = value; OnPropertyChanged(Props.ReasonText); } } }

    private int glBlankId;
    /// <summary>
    /// Reference to the disposed blank; it is required and, unlike the laboratory fields, is
    /// written by the user.
    /// </summary>
    [Display(Name = "Бланк #")]
    [Required()]
    public int GlBlankId { get => glBlankId; set { if (this.glBlankId != value) { this.glBlankId = value; OnPropertyChanged(Props.GlBlankId); } } }

    private DateTime dated;
    /// <summary>
    /// Date of disposal, entered by the user; the income date below is a separate computed value.
    /// </summary>
    [Display(Name = "Дата выбытия")]
    [Required()]
    public DateTime Dated { get => dated; set { if (this.dated != value) { this.dated = value; OnPropertyChanged(Props.Dated); } } }

    private long no;
    /// <summary>
    /// Here the number is computed and read-only, whereas BaseGlBlankModel requires the user to
    /// enter it within 1 to Int64.MaxValue.
    /// </summary>
    [Display(Name = "Номер")]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //Вычисляемое поле - не сохраняется, загружается сервером
    [PropertyInvisible()]
    public long No { get => no; set { if (this.no != value) { this.no = value; OnPropertyChanged(Props.No); } } }

    private int glHeaderId;
    /// <summary>
    /// Required link to the document header that the disposal belongs to.
    /// </summary>
    [Display(Name = "Заголовок документа #")]
    [Required()]
    public int GlHeaderId { get => glHeaderId; set { if (this.glHeaderId != value) { this.glHeaderId = value; OnPropertyChanged(Props.GlHeaderId); } } }

    private string name;
    /// <summary>
    /// Computed display name, hidden in the form and never saved.
    /// </summary>
    [Display(Name = "Наименование")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //Вычисляемое поле - не сохраняется, загружается сервером
    public string Name { get => name; set { if (!string.Equals(name, value)) { name = value; OnPropertyChanged(Props.Name); } } }

    private DateTime incomeDated;
    /// <summary>
    /// Computed and read-only, so it can be compared with Dated but is never edited.
    /// </summary>
    [Display(Name = "Дата поступления")]
    [ReadOnly(true)]
    [PropertyInvisible()]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)] //Вычисляемое поле - не сохраняется, загружается сервером
    public DateTime IncomeDated { get => incomeDated; set { if (incomeDated != value) { incomeDated = value; OnPropertyChanged(Props.IncomeDated); } } }
}
