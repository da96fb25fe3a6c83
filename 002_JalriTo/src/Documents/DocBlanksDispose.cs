/*
 * Defines the blank disposal document and its line type. DocBlankDisposeItemModel adds nothing to
 * BaseDocBlankItemModel and only maps it to doc_blanks_dispose_items, while DocBlankDisposeModel
 * is the header stored in doc_blanks_dispose. The header records blank type, laboratory, date, and
 * a reason taken from BlankDisposedReason, with optional free-text detail. Setters store a value
 * and call OnChanged only when it differs. Cnt, CreatedIndex, LaboratoryName and Name are
 * database-computed, so code reads them after a load instead of setting them.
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
/// Строка документа, таблица номеров бланков выбытия.
/// </summary>
[Display(Name = "Выбытие бланков (номера)")]
[Table("doc_blanks_dispose_items")]
public class DocBlankDisposeItemModel : BaseDocBlankItemModel { }

/// <summary>
/// Документ выбытия бланков с указанием причины.
/// Cnt и CreatedIndex вычисляются базой данных.
/// </summary>
[Display(Name = "Выбытие бланков")]
[Table("doc_blanks_dispose")]
[MenuPath("DocMenu|Бланки", 999, Caption = "Выбытие")]
[UseView]
[Policy(nameof(LaboratoryId), "LaboratoryPolicy")]
public class DocBlankDisposeModel : BaseDocModel, ICreatedIndexModel, ICommentsModel
{
    /// <summary>
    /// EnumDataType makes validation fail when a number that is not a defined BlankType member is
    /// cast in.
    /// </summary>
    private BlankType blankType;
    [Display(Name = "Вид бланков")]
    [Required]
    [EnumDataType(typeof(BlankType))]
    public BlankType BlankType { get => blankType; set { if (blankType == value) { return; } blankType = value; OnChanged(nameof(BlankType)); } }

    /// <summary>
    /// DefaultValueName takes nameof here, so renaming the property keeps the string in step.
    /// </summary>
    private int laboratoryId;
    [Display(Name = "Лаборатория #")]
    [Required]
    [Source(typeof(LaboratoryModel), "Id", "Name")]
    [ColumnInvisible]
    [DefaultValueName(nameof(LaboratoryId))]
    public int LaboratoryId { get => laboratoryId; set { if (laboratoryId == value) { return; } laboratoryId = value; OnChanged(nameof(LaboratoryId)); } }

    /// <summary>
    /// Read-only, database-computed mirror of the selected laboratory's Name via LaboratoryId.
    /// </summary>
    private string laboratoryName;
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource(nameof(LaboratoryId), nameof(LaboratoryModel.Name))]
    public string LaboratoryName { get => laboratoryName; set { if (String.Equals(laboratoryName, value, StringComparison.Ordinal)) { return; } laboratoryName = value; OnChanged(nameof(LaboratoryName)); } }

    /// <summary>
    /// DateTime.Equals compares ticks only, so the same ticks with a different Kind count as
    /// unchanged and raise no notification.
    /// </summary>
    private DateTime dated;
    [Display(Name = "Дата")]
    [Required]
    [DefaultValueName("Now")]
    public DateTime Dated { get => dated; set { if (System.DateTime.Equals(dated, value)) { return; } dated = value; OnChanged(nameof(Dated)); } }

    /// <summary>
    /// Validated like BlankType: only defined BlankDisposedReason members pass EnumDataType.
    /// </summary>
    private BlankDisposedReason reason;
    [Display(Name = "Причина")]
    [Required]
    [EnumDataType(typeof(BlankDisposedReason))]
    public BlankDisposedReason Reason { get => reason; set { if (reason == value) { return; } reason = value; OnChanged(nameof(Reason)); } }

    /// <summary>
    /// Optional detail for Reason, capped by validation at 500 characters; null passes.
    /// </summary>
    private string reasonText;
    [Display(Name = "Расшифровка причины")]
    [StringLength(500)]
    public string ReasonText { get => reasonText; set { if (String.Equals(reasonText, value, StringComparison.Ordinal)) { return; } reasonText = value; OnChanged(nameof(ReasonText)); } }

    /// <summary>
    /// Starts at 0 on a new object and gets its real value only when the database-computed column
    /// is read back.
    /// </summary>
    private int cnt = 0;
    [Display(Name = "Кол-во бланков"), PropertyInvisible, ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public int Cnt { get => cnt; set { if (cnt == value) { return; } cnt = value; OnChanged(nameof(Cnt)); } }

    /// <summary>
    /// Browsable(false) hides it from property grids, and the dd.MM.yyyy format shows only the date
    /// part, so a value at 14:30 on 5 March displays as 05.03.
    /// </summary>
    private DateTime? createdIndex = null;
    [Display(Name = "Дата (индекс)")]
    [Browsable(false)]
    [ReadOnly(true)]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [DisplayFormat(DataFormatString = "dd.MM.yyyy")]
    public new DateTime? CreatedIndex { get => createdIndex; set { if (createdIndex == value) { return; } createdIndex = value; OnChanged(nameof(CreatedIndex)); } }

    /// <summary>
    /// Hides any inherited Name with new and is computed by the database, so it stays null until
    /// loaded.
    /// </summary>
    private string name;
    [Display(Name = "Наименование")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [ColumnInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public new string Name { get => name; set { if (String.Equals(name, value, StringComparison.Ordinal)) { return; } name = value; OnChanged(nameof(Name)); } }

    /// <summary>
    /// Free-text note, limited by validation to 500 characters.
    /// </summary>
    private string comments;
    [Display(Name = "Комментарий")]
    [StringLength(500)]
    public string Comments { get => comments; set { if (String.Equals(comments, value, StringComparison.Ordinal)) { return; } comments = value; OnChanged(nameof(Comments)); } }
}
