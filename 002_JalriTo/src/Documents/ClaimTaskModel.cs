/*
 * Holds one task that is attached to a claim and handed to an assignee, as a change-notifying
 * entity mapped to the claim_tasks table. Each property keeps a private backing field, and its
 * setter calls OnChanged with the property's name only when the new value differs, so assigning
 * the same value twice raises nothing. The plain id properties are the values a user sets.
 * LaboratoryName, ClaimName, AssigneeName, CreatedIndex and Name are marked database-computed and
 * read-only, so the database fills them and inserts or updates do not write them.
 */
using JalriTo.Attributes;
using JalriTo.Interfaces;
using JalriTo.Laboratory;

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Documents;

/// <summary>
/// Задача по заявке, поручаемая исполнителю.
/// </summary>
[Display(Name = "Задачи по заявкам")]
[Table("claim_tasks")]
[MenuPath("DocMenu", 999)]
[UseView]
[Policy("LaboratoryId", "LaboratoryPolicy")]
public class ClaimTaskModel : BaseModel, ICreatedIndexModel
{
    /// <summary>
    /// Backing field for an int, so it holds 0 until set; on a fresh object, setting 0 hits the
    /// equality guard and raises no change.
    /// </summary>
    private int laboratoryId;
    [Display(Name = "Лаборатория #")]
    [Required]
    [Source(typeof(LaboratoryModel), "Id", "Name")]
    [ColumnInvisible]
    [DefaultValueName("LaboratoryId")]
    public int LaboratoryId { get => laboratoryId; set { if (laboratoryId == value) { return; } laboratoryId = value; OnChanged(nameof(LaboratoryId)); } }

    /// <summary>
    /// RefSource links this text to LaboratoryId and the laboratory's Name, so it mirrors the
    /// chosen laboratory; changing it in memory is not saved back.
    /// </summary>
    private string laboratoryName;
    [Display(Name = "Лаборатория")]
    [ReadOnly(true)][PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    [RefSource("LaboratoryId", "Name")]
    public string LaboratoryName { get => laboratoryName; set { if (String.Equals(laboratoryName, value, StringComparison.Ordinal)) { return; } laboratoryName = value; OnChanged(nameof(LaboratoryName)); } }

    /// <summary>
    /// Nullable, so a task may have no claim; the int? comparison treats null to null as no change,
    /// while null to 5 or 5 to null notifies.
    /// </summary>
    private int? claimId = null;
    [Display(Name = "Заявка #")]
    [Source(typeof(DocClaimModel), "Id", "Name")]
    [ColumnInvisible]
    public int? ClaimId { get => claimId; set { if (claimId == value) { return; } claimId = value; OnChanged(nameof(ClaimId)); } }

    /// <summary>
    /// Unlike LaboratoryName this computed name carries no RefSource, only the read-only and
    /// computed markers.
    /// </summary>
    private string claimName;
    [Display(Name = "Заявка")]
    [ReadOnly(true)][PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string ClaimName { get => claimName; set { if (String.Equals(claimName, value, StringComparison.Ordinal)) { return; } claimName = value; OnChanged(nameof(ClaimName)); } }

    /// <summary>
    /// Has no initializer, so a new task starts with the enum's zero value until Kind is set.
    /// </summary>
    private ClaimTaskKind kind;
    [Display(Name = "Род задачи")]
    [Required]
    public ClaimTaskKind Kind { get => kind; set { if (kind == value) { return; } kind = value; OnChanged(nameof(Kind)); } }

    /// <summary>
    /// Same as Kind: starts at the enum's zero value, and repeated assignment of the current status
    /// raises nothing.
    /// </summary>
    private ClaimTaskStatus taskStatus;
    [Display(Name = "Состояние")]
    [Required]
    public ClaimTaskStatus TaskStatus { get => taskStatus; set { if (taskStatus == value) { return; } taskStatus = value; OnChanged(nameof(TaskStatus)); } }

    /// <summary>
    /// Nullable, so a task can be left without an assignee; the Source attribute points at
    /// UserModel's Id and Name.
    /// </summary>
    private int? assigneeId = null;
    [Display(Name = "Исполнитель #")]
    [Source(typeof(UserModel), "Id", "Name")]
    [ColumnInvisible]
    public int? AssigneeId { get => assigneeId; set { if (assigneeId == value) { return; } assigneeId = value; OnChanged(nameof(AssigneeId)); } }

    private string assigneeName;
    [Display(Name = "Исполнитель")]
    [ReadOnly(true)][PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public string AssigneeName { get => assigneeName; set { if (String.Equals(assigneeName, value, StringComparison.Ordinal)) { return; } assigneeName = value; OnChanged(nameof(AssigneeName)); } }

    /// <summary>
    /// String setters compare with StringComparison.Ordinal, so changing "a" to "A" counts as a
    /// change, and null equals only null.
    /// </summary>
    private string text;
    [Display(Name = "Задача")]
    [UseMemo]
    [Required]
    public string Text { get => text; set { if (String.Equals(text, value, StringComparison.Ordinal)) { return; } text = value; OnChanged(nameof(Text)); } }

    /// <summary>
    /// Optional, unlike Text, which is Required.
    /// </summary>
    private string resolution;
    [Display(Name = "Резолюция")]
    [UseMemo]
    public string Resolution { get => resolution; set { if (String.Equals(resolution, value, StringComparison.Ordinal)) { return; } resolution = value; OnChanged(nameof(Resolution)); } }

    /// <summary>
    /// StringLength(100) makes validation reject a key longer than 100 characters; a null key
    /// passes that check.
    /// </summary>
    private string externalKey;
    [Display(Name = "Ключ внешней системы")]
    [PropertyInvisible]
    [StringLength(100)]
    public string ExternalKey { get => externalKey; set { if (String.Equals(externalKey, value, StringComparison.Ordinal)) { return; } externalKey = value; OnChanged(nameof(ExternalKey)); } }

    /// <summary>
    /// Declared with new, so it hides any inherited member of the same name; code holding the
    /// object through its base type does not reach this field.
    /// </summary>
    private DateTime? createdIndex = null;
    [Display(Name = "Создана")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [ColumnInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public new DateTime? CreatedIndex { get => createdIndex; set { if (createdIndex == value) { return; } createdIndex = value; OnChanged(nameof(CreatedIndex)); } }

    /// <summary>
    /// Also hides an inherited Name and is filled by the database, so setting it in code changes
    /// only the in-memory copy.
    /// </summary>
    private string name;
    [Display(Name = "Задача")]
    [ReadOnly(true)]
    [PropertyInvisible]
    [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
    public new string Name { get => name; set { if (String.Equals(name, value, StringComparison.Ordinal)) { return; } name = value; OnChanged(nameof(Name)); } }
}
