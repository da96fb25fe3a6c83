/*
 * Defines the blank income document and its line type. DocBlankIncomeItemModel inherits everything
 * from BaseDocBlankItemModel and only binds it to doc_blanks_income_items, while
 * DocBlankIncomeModel is the header in doc_blanks_income. The header holds blank type, laboratory
 * and date, with no reason fields. Every setter skips equal values and otherwise stores the value
 * and calls OnChanged. The count, index date, laboratory name and document name come from the
 * database as computed, read-only values.
 */
using JalriTo.Attributes;
using JalriTo.Blanks;
using JalriTo.Interfaces;
using JalriTo.Laboratory;

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Documents;

/// <summary>
/// Строка документа, таблица номеров бланков прихода.
/// </summary>
[Display(Name = "Поступление бланков (номера)")]
[Table("doc_blanks_income_items")]
public class DocBlankIncomeItemModel : BaseDocBlankItemModel { }

/// <summary>
/// Документ прихода бланков. Cnt и CreatedIndex вычисляются базой данных.
/// </summary>
[Display(Name = "Поступление бланков")]
[Table("doc_blanks_income")]
[MenuPath("DocMenu|Бланки", 999, Caption = "Поступление")]
[UseView]
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
public class DocBlankIncomeModel : BaseDocModel, ICreatedIndexModel, ICommentsModel
{
    /// <summary>
    /// Validation accepts only defined BlankType members, so an out-of-range cast fails.
    /// </summary>
    private BlankType blankType;
    [Display(Name = "Вид бланков")]
    [Required]
    [EnumDataType(typeof(BlankType))]
    public BlankType BlankType { get => blankType; set { if (blankType == value) { return; } blankType = value; OnChanged(nameof(BlankType)); } }

    /// <summary>
    /// Required laboratory key; as an int it is 0 until assigned.
    /// </summary>
    private int laboratoryId;
    [Display(Name = "Лаборатория #")]
    [Required]
    [Source(typeof(LaboratoryModel), "Id", "Name")]
    [ColumnInvisible]
    [DefaultValueName(nameof(LaboratoryId))]
    public int LaboratoryId { get => laboratoryId; set { if (laboratoryId == value) { return; } laboratoryId = value; OnChanged(nameof(LaboratoryId)); } }

    private string laboratoryName;
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
    public string LaboratoryName { get => laboratoryName; set { if (String.Equals(laboratoryName, value, StringComparison.Ordinal)) { return; } laboratoryName = value; OnChanged(nameof(LaboratoryName)); } }

    /// <summary>
    /// Compared by ticks, so changing only DateTime.Kind raises no notification.
    /// </summary>
    private DateTime dated;
    [Display(Name = "Дата")]
    [Required]
    [DefaultValueName("Now")]
    public DateTime Dated { get => dated; set { if (System.DateTime.Equals(dated, value)) { return; } dated = value; OnChanged(nameof(Dated)); } }

    /// <summary>
    /// Database-computed count; 0 until a saved document is read back.
    /// </summary>
    private int cnt = 0;
    [Display(Name = "Кол-во бланков"), PropertyInvisible, ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int Cnt { get => cnt; set { if (cnt == value) { return; } cnt = value; OnChanged(nameof(Cnt)); } }

    /// <summary>
    /// Shown in dd.MM.yyyy form, so any time of day is dropped from display.
    /// </summary>
    private DateTime? createdIndex = null;
    [Display(Name = "Дата (индекс)")]
    [Browsable(false)]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [DisplayFormat(DataFormatString = "dd.MM.yyyy")]
    public new DateTime? CreatedIndex { get => createdIndex; set { if (createdIndex == value) { return; } createdIndex = value; OnChanged(nameof(CreatedIndex)); } }

    /// <summary>
    /// Uses new to hide any inherited Name; filled by the database.
    /// </summary>
    private string name;
    [Display(Name = "Наименование")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [ColumnInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public new string Name { get => name; set { if (String.Equals(name, value, StringComparison.Ordinal)) { return; } name = value; OnChanged(nameof(Name)); } }

    /// <summary>
    /// Optional note up to 500 characters by validation.
    /// </summary>
    private string comments;
    [Display(Name = "Комментарий")]
    [StringLength(500)]
    public string Comments { get => comments; set { if (String.Equals(comments, value, StringComparison.Ordinal)) { return; } comments = value; OnChanged(nameof(Comments)); } }
}
