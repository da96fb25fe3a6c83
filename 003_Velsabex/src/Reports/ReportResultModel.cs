/*
 * Carries one generated report: the path of its file, its title and MIME type, its page count and
 * file type. It can also hold optional parts, page tokens grouped by file type, and the signature
 * marks placed in it.
 */
using JalriTo;
using JalriTo.Sign;
using Velsabex.Utils;
using DevExpress.Pdf;

namespace Velsabex.Reports;

public sealed record CasePart(ReportResultModel Report, int Sections);

public class ReportResultModel
{
    public int                    SourceId      { get; set; }
    public string                 Filename      { get; set; }
    public string                 Title         { get; set; }
    public string                 MimeType      { get; set; }
    public string?                NewFilename   { get; set; }
    /// <summary>
    /// DocClaimReport reads this to fill page-count parameters and the #ALL_TEMPLATES# total.
    /// </summary>
    public int                    PagesCount    { get; set; }
    public FileType               FileType      { get; set; }
    public List<CasePart>?        Parts         { get; set; }

    /// <summary>
    /// Токены страниц, сгруппированные по типам файлов
    /// </summary>
    public Dictionary<string, List<FileType>>? PageTokens { get; set; }

    /// <summary>
    /// Отметки о расстановке подписей
    /// </summary>
    public List<SignatureMarkModel> PlacedSignatureMarks { get; set; } = [];
}
