/*
 * Describes one row of the sign_job_files table: a file attached to a sign job, with its position,
 * kind, file type, title, file reference, hash and optional page count. Each setter compares the
 * new value with the stored one and returns early if they are equal. It assigns and raises a
 * change notification only on a real change, so assigning the same value twice notifies once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriTo.Sign;

[Display(Name = "Файлы задания подписи")]
[Table("sign_job_files")]
public class SignJobFileModel : BaseModel
{
	[Display(Name = "Задание #")]
	[Required]
	public int JobId { get => jobId; set { if (jobId == @value) return; jobId = @value; RaisePropertyChanged(nameof(JobId)); } } private int jobId;

	[Display(Name = "Порядок")]
	public int Sort { get => sort; set { if (sort == @value) return; sort = @value; RaisePropertyChanged(nameof(Sort)); } } private int sort;

	[Display(Name = "Что")]
	[EnumDataType(typeof(SignJobFileKind))]
	public SignJobFileKind Kind { get => kind; set { if (kind == @value) return; kind = @value; RaisePropertyChanged(nameof(Kind)); } } private SignJobFileKind kind;

	[Display(Name = "Вид")]
	[EnumDataType(typeof(FileType))]
	public FileType FileType { get => fileType; set { if (fileType == @value) return; fileType = @value; RaisePropertyChanged(nameof(FileType)); } } private FileType fileType;

	[Display(Name = "Наименование")]
	[StringLength(500)]
	public string? Title { get => title; set { if (title == @value) return; title = @value; RaisePropertyChanged(nameof(Title)); } } private string? title;

	[Display(Name = "Файл #")]
	[Required]
	public int FileId { get => fileId; set { if (fileId == @value) return; fileId = @value; RaisePropertyChanged(nameof(FileId)); } } private int fileId;

	/// <summary>
	/// The limit of 64 matches a SHA-256 digest written in hexadecimal: 32 bytes, two characters
	/// each.
	/// </summary>
	[Display(Name = "SHA-256")]
	[StringLength(64)]
	public string? Sha256 { get => sha256; set { if (sha256 == @value) return; sha256 = @value; RaisePropertyChanged(nameof(Sha256)); } } private string? sha256;

	/// <summary>
	/// Nullable, so a missing page count stays null and is kept apart from a real 0.
	/// </summary>
	[Display(Name = "Листов")]
	public int? PagesCount
	{
		get => pagesCount;
		set
		{
			// Lifted int? equality treats two nulls as equal, so re-assigning null raises nothing,
			// while null to 0 does notify.
			if (pagesCount == value) return;
			pagesCount = value;
			RaisePropertyChanged(nameof(PagesCount));
		}
	}
	private int? pagesCount;
}
