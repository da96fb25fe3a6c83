/*
 * Describes one row of sign_jobs: a signing job tied to an applicant document and a laboratory,
 * with its action, status, signing level, source versions, counters, retry schedule, timings,
 * error text and resulting file ids. Id properties pair with display-name properties through
 * Source and RefSource attributes that name the id property and the Name column. Properties marked
 * DatabaseGeneratedOption.Computed are left out of inserts and updates by Entity Framework and are
 * only read back. Every setter raises a change notification only when the value actually changes.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using JalriTo.Attributes;
using JalriTo.Documents;
using JalriTo.Laboratory;

namespace JalriTo.Sign;

[Display(Name = "Очередь подписи")]
[Table("sign_jobs")]
[UseView]
[MenuPath("DocMenu", 999, false, null, MenuFormType.List, null, null, Order = 1000, BeginGroup = true)]
[Policy("LaboratoryId", "LaboratoryPolicy")]
public class SignJobModel : BaseModel
{
	/// <summary>
	/// Holds the id of the linked DocClaimModel. Its Source attribute names that model's Id and
	/// Name columns, and the column itself is marked hidden.
	/// </summary>
	[Display(Name = "Документ заявителя #")]
	[Required]
	[ColumnInvisible]
	[Source(typeof(DocClaimModel), "Id", "Name")]
	public int DocClaimId { get => docClaimId; set { if (docClaimId == @value) return; docClaimId = @value; RaisePropertyChanged(nameof(DocClaimId)); } } private int docClaimId;

	/// <summary>
	/// Computed, so a value set here in code is not written back. The RefSource arguments tie it to
	/// DocClaimId and the Name column.
	/// </summary>
	[Display(Name = "Документ заявителя")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	[RefSource("DocClaimId", "Name")]
	public string DocClaimName { get => docClaimName; set { if (docClaimName == @value) return; docClaimName = @value; RaisePropertyChanged(nameof(DocClaimName)); } } private string docClaimName;

	/// <summary>
	/// The class-level Policy attribute refers to this property by the string "LaboratoryId".
	/// Renaming the property means updating that string as well.
	/// </summary>
	[Display(Name = "Лаборатория #")]
	[Required]
	[ColumnInvisible]
	[Source(typeof(LaboratoryModel), "Id", "Name")]
	public int LaboratoryId { get => laboratoryId; set { if (laboratoryId == @value) return; laboratoryId = @value; RaisePropertyChanged(nameof(LaboratoryId)); } } private int laboratoryId;

	/// <summary>
	/// Read-only display text for the laboratory. It is Computed like DocClaimName and is linked to
	/// LaboratoryId through RefSource.
	/// </summary>
	[Display(Name = "Лаборатория")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	[RefSource("LaboratoryId", "Name")]
	public string LaboratoryName { get => laboratoryName; set { if (laboratoryName == @value) return; laboratoryName = @value; RaisePropertyChanged(nameof(LaboratoryName)); } } private string laboratoryName;

	/// <summary>
	/// Nullable, so null leaves the document type unset. Unlike Kind, Status and SignLevel, it
	/// carries no EnumDataType attribute.
	/// </summary>
	[Display(Name = "Только документ")]
	public SignDocumentType? DocumentType { get => documentType; set { if (documentType == @value) return; documentType = @value; RaisePropertyChanged(nameof(DocumentType)); } } private SignDocumentType? documentType;

	[Display(Name = "Действие")]
	[EnumDataType(typeof(SignJobKind))]
	public SignJobKind Kind { get => kind; set { if (kind == @value) return; kind = @value; RaisePropertyChanged(nameof(Kind)); } } private SignJobKind kind;

	/// <summary>
	/// Non-nullable enum, so a new row starts at the enum's zero value until it is assigned.
	/// </summary>
	[Display(Name = "Состояние")]
	[EnumDataType(typeof(SignJobStatus))]
	public SignJobStatus Status { get => status; set { if (status == @value) return; status = @value; RaisePropertyChanged(nameof(Status)); } } private SignJobStatus status;

	[Display(Name = "Уровень подписи")]
	[EnumDataType(typeof(SignLevel))]
	public SignLevel SignLevel { get => signLevel; set { if (signLevel == @value) return; signLevel = @value; RaisePropertyChanged(nameof(SignLevel)); } } private SignLevel signLevel;

	/// <summary>
	/// Nullable so a job can exist without a recorded claim version. Null and 0 are distinct
	/// values.
	/// </summary>
	[Display(Name = "Версия заявки")]
	[ColumnInvisible]
	public int? ClaimVersion
	{
		get => claimVersion;
		set
		{
			if (claimVersion == value) return;
			claimVersion = value;
			RaisePropertyChanged(nameof(ClaimVersion));
		}
	}
	private int? claimVersion;

	/// <summary>
	/// A plain int without Required or a null option, so an unassigned checklist reference reads as
	/// 0.
	/// </summary>
	[Display(Name = "Чек-лист #")]
	[ColumnInvisible]
	[Source(typeof(DocChecklistModel), "Id", "Name")]
	public int ChecklistId { get => checklistId; set { if (checklistId == @value) return; checklistId = @value; RaisePropertyChanged(nameof(ChecklistId)); } } private int checklistId;

	[Display(Name = "Версия чек-листа")]
	[ColumnInvisible]
	public int? ChecklistVersion
	{
		get => checklistVersion;
		set
		{
			if (checklistVersion == value) return;
			checklistVersion = value;
			RaisePropertyChanged(nameof(ChecklistVersion));
		}
	}
	private int? checklistVersion;

	/// <summary>
	/// Stored as a non-nullable int on the job itself. It is not derived here from the per-file
	/// page counts.
	/// </summary>
	[Display(Name = "Листов в деле")]
	public int PagesCount { get => pagesCount; set { if (pagesCount == @value) return; pagesCount = @value; RaisePropertyChanged(nameof(PagesCount)); } } private int pagesCount;

	/// <summary>
	/// This count and the three that follow are Computed and hidden as properties. They are filled
	/// when the row is read, and assignments to them are not persisted.
	/// </summary>
	[Display(Name = "Документов")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int DocumentsCount { get => documentsCount; set { if (documentsCount == @value) return; documentsCount = @value; RaisePropertyChanged(nameof(DocumentsCount)); } } private int documentsCount;

	[Display(Name = "Фото")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int PhotosCount { get => photosCount; set { if (photosCount == @value) return; photosCount = @value; RaisePropertyChanged(nameof(PhotosCount)); } } private int photosCount;

	[Display(Name = "Шагов")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int StepsCount { get => stepsCount; set { if (stepsCount == @value) return; stepsCount = @value; RaisePropertyChanged(nameof(StepsCount)); } } private int stepsCount;

	[Display(Name = "Подписано шагов")]
	[ReadOnly(true)]
	[PropertyInvisible]
	[DatabaseGenerated(DatabaseGeneratedOption.Computed)]
	public int StepsSigned { get => stepsSigned; set { if (stepsSigned == @value) return; stepsSigned = @value; RaisePropertyChanged(nameof(StepsSigned)); } } private int stepsSigned;

	/// <summary>
	/// Optional header references. Null means no header is linked.
	/// </summary>
	[Display(Name = "Проведение заявки #")]
	[ColumnInvisible]
	public int? ClaimHeaderId
	{
		get => claimHeaderId;
		set
		{
			if (claimHeaderId == value) return;
			claimHeaderId = value;
			RaisePropertyChanged(nameof(ClaimHeaderId));
		}
	}
	private int? claimHeaderId;

	[Display(Name = "Проведение чек-листа #")]
	[ColumnInvisible]
	public int? ChecklistHeaderId
	{
		get => checklistHeaderId;
		set
		{
			if (checklistHeaderId == value) return;
			checklistHeaderId = value;
			RaisePropertyChanged(nameof(ChecklistHeaderId));
		}
	}
	private int? checklistHeaderId;

	/// <summary>
	/// Nothing in this class increments Attempts or sets NextAttemptAt, so the code that schedules
	/// retries must write both itself.
	/// </summary>
	[Display(Name = "Попыток дозаверения")]
	public int Attempts { get => attempts; set { if (attempts == @value) return; attempts = @value; RaisePropertyChanged(nameof(Attempts)); } } private int attempts;

	[Display(Name = "Следующая попытка")]
	public DateTime? NextAttemptAt
	{
		get => nextAttemptAt;
		set
		{
			// DateTime equality compares ticks only and ignores Kind. Re-assigning the same
			// instant with a different Kind therefore raises no notification.
			if (nextAttemptAt == value) return;
			nextAttemptAt = value;
			RaisePropertyChanged(nameof(NextAttemptAt));
		}
	}
	private DateTime? nextAttemptAt;

	/// <summary>
	/// Both timestamps stay null until the job is started or finished.
	/// </summary>
	[Display(Name = "Начато")]
	public DateTime? StartedAt
	{
		get => startedAt;
		set
		{
			if (startedAt == value) return;
			startedAt = value;
			RaisePropertyChanged(nameof(StartedAt));
		}
	}
	private DateTime? startedAt;

	[Display(Name = "Закончено")]
	public DateTime? FinishedAt
	{
		get => finishedAt;
		set
		{
			if (finishedAt == value) return;
			finishedAt = value;
			RaisePropertyChanged(nameof(FinishedAt));
		}
	}
	private DateTime? finishedAt;

	/// <summary>
	/// String == compares content, so assigning an equal error text raises no notification.
	/// </summary>
	[Display(Name = "Ошибка")]
	public string? Error { get => error; set { if (error == @value) return; error = @value; RaisePropertyChanged(nameof(Error)); } } private string? error;

	/// <summary>
	/// This id and the two below are optional, hidden file references. Each stays null until a file
	/// is recorded for it.
	/// </summary>
	[Display(Name = "Прежнее подписанное дело #")]
	[ColumnInvisible]
	public int? PreviousFileId
	{
		get => previousFileId;
		set
		{
			if (previousFileId == value) return;
			previousFileId = value;
			RaisePropertyChanged(nameof(PreviousFileId));
		}
	}
	private int? previousFileId;

	[Display(Name = "Подписанное дело #")]
	[ColumnInvisible]
	public int? ResultFileId
	{
		get => resultFileId;
		set
		{
			if (resultFileId == value) return;
			resultFileId = value;
			RaisePropertyChanged(nameof(ResultFileId));
		}
	}
	private int? resultFileId;

	[Display(Name = "Подпись документа #")]
	[ColumnInvisible]
	public int? ResultSignatureFileId
	{
		get => resultSignatureFileId;
		set
		{
			if (resultSignatureFileId == value) return;
			resultSignatureFileId = value;
			RaisePropertyChanged(nameof(ResultSignatureFileId));
		}
	}
	private int? resultSignatureFileId;
}
