/*
 * Builds the output documents for a claim. It loads the claim's checklist, selects active
 * templates that match the claim's laboratory, date, lane address, claim type and vehicle
 * category, and collects the template files. Each file is then filled with the prepared parameter
 * values. Non-signature files are filled first, so page-count parameters hold a number or a
 * placeholder token before signature files are filled. With a file type set, the filled files come
 * back one by one with counts written directly; otherwise they are merged into one report, where
 * tokens are either resolved during the merge or kept when KeepPageTokens is set.
 */
using JalriTo;
using JalriTo.Documents;
using JalriTo.Parameters;
using Velsabex.Services;
using Velsabex.Utils;
using Dapper;

namespace Velsabex.Reports;

public class DocClaimReport : IDocClaimReport
{
    /// <summary>
    /// When set, only files of this type are loaded, page counting is requested while filling, and
    /// results are returned unmerged. When null, separate document types are dropped and the
    /// results are merged.
    /// </summary>
    private readonly FileType? _fileType;
    private readonly FilesCrudService _filesCrud = new();

    public const string PageTokenPrefix = "@@pages";

    public DocClaimReport()
    {
    }

    public DocClaimReport(FileType fileType)
    {
        _fileType = fileType;
    }

    /// <summary>
    /// Only used when no file type is set: the merged report keeps its tokens, and PageTokens
    /// records which file types each token counts.
    /// </summary>
    public bool KeepPageTokens { get; init; }
    /// <summary>
    /// When true, an empty file list returns an empty result instead of throwing.
    /// </summary>
    public bool SkipIfNoFile   { get; init; }

    private async Task<List<TemplateModel>> GetTemplatesAsync(DocClaimModel claim, DocChecklistModel checklist)
    {
        var crud = new TemplatesService();

        // A template matches when it has the claim's laboratory, is active, and the claim date
        // falls in Start..Expired, with a null Expired read as 9999-12-31. Lane address, claim
        // type and categories each match when unset on the template or equal. Categories is a
        // comma list wrapped in brackets for OPENJSON, so "3,7" becomes [3,7] and matches
        // CategoryId 7.
        var conditions = $" x.LaboratoryId = @{nameof(TemplateModel.LaboratoryId)}\r\n"
                         + $"            AND x.{nameof(TemplateModel.IsActive)} = 1\r\n"
                         + $"            AND @{nameof(DocClaimModel.Dated)} BETWEEN x.{nameof(TemplateModel.Start)} AND isnull (x.{nameof(TemplateModel.Expired)}, CONVERT (DATE, '9999-12-31', 120))\r\n\r\n"
                         + $"            AND (x.{nameof(TemplateModel.LaboratoryAddressId)} IS NULL OR (x.{nameof(TemplateModel.LaboratoryAddressId)} IS NOT NULL \r\n                AND x.{nameof(TemplateModel.LaboratoryAddressId)} in (\r\n                    select distinct ll.{nameof(JalriTo.Laboratory.LaboratoryLaneModel.LaboratoryAddressId)} from {DbExts.GetTableName(typeof(JalriTo.Laboratory.LaboratoryLaneModel))} ll where ll.{nameof(JalriTo.Laboratory.LaboratoryLaneModel.Id)} = @{nameof(DocChecklistModel.LaboratoryLaneId)}                    \r\n                )))\r\n\r\n"
                         + $"            AND (x.{nameof(TemplateModel.ClaimType)} IS NULL OR (x.{nameof(TemplateModel.ClaimType)} IS NOT NULL AND x.{nameof(TemplateModel.ClaimType)} = @{nameof(DocClaimModel.ClaimType)}))            \r\n"
                         + $"            AND (isnull(trim(x.{nameof(TemplateModel.Categories)}), '') = '' OR (isnull(trim(x.{nameof(TemplateModel.Categories)}), '') <> '' \r\n                AND EXISTS (\r\n                    SELECT null\r\n                    FROM OPENJSON(concat('[',x.{nameof(TemplateModel.Categories)} , ']')) \r\n                    WHERE CAST([value] AS INT) = @{nameof(Services.DocumentVehicle.CategoryId)}\r\n                ))) ";

        // The anonymous object's property names must match the @-names in the condition text.
        var documentVehicle = await Services.DocumentVehicle.LoadAsync(claim, checklist);
        return await crud.GetListAsync(conditions,
                                       new
                                       {
                                           claim.LaboratoryId,
                                           claim.Dated,
                                           checklist.LaboratoryLaneId,
                                           claim.ClaimType ,
                                           documentVehicle.CategoryId
                                       });
    }

    private async Task<List<FileModel>> GetFilesAsync(List<TemplateModel> templates)
    {
        // ExecuteAsync calls this only after checking that at least one template exists, so the IN
        // list is never empty here.
        var ids = templates.Select(s => s.Id);
        var conditionsFile = $""" 
                              EXISTS
                                             (SELECT NULL
                                              FROM files_sources fs
                                              WHERE     fs.Source = 'templates'
                                                    AND fs.SourceId IN ({string.Join(",", ids)})
                                                    AND fs.FileId = x.Id)
                              """;

        // The Type value is always passed, but the condition refers to it only when a file type is
        // set.
        if (_fileType != null)
        {
            conditionsFile += " AND x.[Type] = @Type " ;
        }
        
        return await _filesCrud.GetListAsync(conditionsFile, new { Type = _fileType });
    }

    public async Task<List<ReportResultModel>> ExecuteAsync(DocClaimModel claim, ParametersResultModel? parameters)
    {
        var result = new List<ReportResultModel>();
        
        if (claim is null) throw new ArgumentNullException(nameof(claim));
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));

        // Every error-level message stops the report, and all error texts are joined one per line.
        var errors = parameters.Messages.Where(w => w.MessageType == ParameterResultMessageType.Error)
                               .Select(s => s.Message).ToList();

        if (errors.Any())
        {
            throw new Exception(string.Join("\r\n", errors));
        }

        if (parameters.Parameters is null)
            throw new Exception("Отсутствуют параметры для заполнения");

        if (!claim.CheckListId.HasValue)
        {
            throw new Exception($"Не указан чек-лист в {claim.Name}");
        }

        var checklist = await new DocChecklistsCrudService().GetAsync(claim.CheckListId.Value);

        if (checklist is null)
        {
            throw new Exception($"Не найден чек-лист #{claim.CheckListId.Value} в {claim.Name}");
        }
        
        var templates = await GetTemplatesAsync(claim, checklist);

        if (!templates.Any())
        {
            throw new Exception("Ни одного шаблона не найдено");
        }

        var files = await GetFilesAsync(templates);

        // Without a file type, types in the list form's separate-document set are removed, so they
        // stay out of the merged report.
        if (!_fileType.HasValue)
        {
            files = files
                   .Where(f => !Forms.Documents.DocClaimListForm.SeparateDocumentTypes.Contains(f.Type))
                   .ToList();
        }

        if (!files.Any())
        {
            if (SkipIfNoFile)
            {
                return result;   
            }
            throw new Exception("Ни одного файла шаблона не найдено");
        }

        var countPages = _fileType.HasValue;

        // Signature files are filled later, after the page-count parameters have received numbers
        // or tokens.
        foreach (var file in files.Where(w => w.Type != FileType.sign))
        {
            // The claim number is left-padded to five digits, so 42 becomes "00042".
            var report = await claim.FillFileTemplateAsync(file, parameters, $"{claim.No}".PadLeft(5, '0'), countPages);

            result.Add(report);
        }
        
        // The first '|'-separated part of each selected path names either a FileType or
        // #ALL_TEMPLATES#.
        var pagesCntParams = parameters.Parameters
                                       .Where(w => w.SourceType == SourceType.NumberPages
                                                   && w.ParameterPath != null 
                                                   && w.ParameterPath.Contains("#PAGES_COUNT#"))
                                       .ToList();

        // This snapshot is taken before signature files are added, so signature pages are never
        // counted.
        var documents = result.ToList();

        var pageTokens = new Dictionary<string, ParameterValueModel>();

        if (!_fileType.HasValue)
        {
            for (var i = 0; i < pagesCntParams.Count; i++)
            {
                // A parameter naming a type with no filled document keeps its value and gets no
                // token. The index still advances, so token numbers can skip values.
                if (!WillBeCounted(pagesCntParams[i], documents)) continue;

                var token = $"{PageTokenPrefix}{i}@@";
                pagesCntParams[i].Value = token;
                pageTokens[token] = pagesCntParams[i];
            }
        }
        else
        {
            SetPagesCount(pagesCntParams, documents);
        }

        foreach (var file in files.Where(w => w.Type == FileType.sign))
        {
            var report = await claim.FillFileTemplateAsync(file, parameters, $"{claim.No}".PadLeft(5, '0'), countPages);
            result.Add(report);
        }

        if (_fileType.HasValue)
        {
            return result;
        }

        if (KeepPageTokens)
        {
            // The merge gets no resolver, so the tokens stay in the merged document.
            var mergedWithTokens = ReportsExts.GetMerged(claim.Id, result, $"{claim.No}".PadLeft(5, '0'), null, false);
            mergedWithTokens.PageTokens = PageTokenTypes(pageTokens);
            return [mergedWithTokens];
        }

        // The callback writes counts into the tokenised parameters and returns each token with its
        // new value as text, for example "@@pages0@@" to "4".
        var merged = ReportsExts.GetMerged(claim.Id, result, $"{claim.No}".PadLeft(5, '0'),
                                           () => {
                                                     SetPagesCount(pagesCntParams, documents);
                                                     return pageTokens.ToDictionary(kv => kv.Key,
                                                                                    kv => Convert.ToString(kv.Value.Value)!);
                                                 },
                                           true);
        return [merged];
    }
    
    /// <summary>
    /// Преобразует словарь токенов страниц, сгруппированных по типам файлов
    /// </summary>
    /// <param name="pageTokens">Словарь токенов страниц (ключ - токен, значение - параметр)</param>
    /// <returns>Словарь, где ключ - токен страницы, значение - список типов файлов, в которых токен используется</returns>
    public static Dictionary<string, List<FileType>> PageTokenTypes(IReadOnlyDictionary<string, ParameterValueModel> pageTokens)
    {
        // Each token tied to one type maps to a one-element list. A type name that does not parse
        // as a FileType makes Enum.Parse throw.
        Dictionary<string, List<FileType>> dict =
            pageTokens.Where(kv => PagesCountTemplate(kv.Value) != "#ALL_TEMPLATES#")
                      .ToDictionary(kv => kv.Key, kv => new List<FileType>([Enum.Parse<FileType>(PagesCountTemplate(kv.Value))]));

        // This is the union of all specific types, duplicates included. Every #ALL_TEMPLATES#
        // token shares this same list instance.
        List<FileType> all = dict.Values.SelectMany(t => t).ToList();

        Dictionary<string, List<FileType>> result = new(dict);
        foreach ((var key, _) in pageTokens.Where(kv => PagesCountTemplate(kv.Value) == "#ALL_TEMPLATES#"))
        {
            result[key] = all;
        }

        return result;
    }

    /// <summary>
    /// Извлекает имя шаблона из пути параметра #PAGES_COUNT#
    /// </summary>
    /// <param name="pageCntParam">Параметр количества страниц</param>
    /// <returns>Имя шаблона (первая часть пути параметра)</returns>
    private static string PagesCountTemplate(ParameterValueModel pageCntParam)
    {
        // Returns the first non-empty trimmed part, so " A | #PAGES_COUNT#" gives "A". A non-null
        // path is required; ExecuteAsync's filter ensures it.
        return pageCntParam.ParameterPath!.Split('|',
                                                   StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                           .First();
    }

    private static bool WillBeCounted(ParameterValueModel pageCntParam, List<ReportResultModel> documents)
    {
        var template = PagesCountTemplate(pageCntParam);

        // A FileType name must equal the template part exactly.
        return template == "#ALL_TEMPLATES#" || documents.Any(f => f.FileType.ToString("G") == template);
    }

    private static void SetPagesCount(List<ParameterValueModel> pagesCntParams, List<ReportResultModel> documents)
    {
        // Each type parameter takes the page count of the first document of that type. The total
        // adds one count per matched parameter, so with A=3 and B=5 the total is 8. A type named
        // twice is added twice.
        var allCount = 0;
        foreach (var pageCntParam in pagesCntParams)
        {
            var template = PagesCountTemplate(pageCntParam);

            if (template == "#ALL_TEMPLATES#") continue;

            var document = documents.FirstOrDefault(f => f.FileType.ToString("G") == template);

            if (document == null) continue;

            pageCntParam.Value = document.PagesCount;
            allCount           += document.PagesCount;
        }

        // This separate pass gives #ALL_TEMPLATES# parameters the full total wherever they sit in
        // the list.
        foreach (var pageCntParam in pagesCntParams.Where(w => PagesCountTemplate(w) == "#ALL_TEMPLATES#"))
        {
            pageCntParam.Value = allCount;
        }
    }
}
