/*
 * Produces filled report files for a blank-receipt document, following the same steps as the
 * disposal report. Templates are matched by the document's laboratory, date and blank type. Their
 * linked files are then found, with an optional file type filter. Each file is filled from the
 * document and the parameter result. An empty template list or an empty file list ends the run
 * with an exception instead of an empty result.
 */
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Documents;
using JalriTo.Parameters;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Velsabex.Reports;

public class DocBlanksIncomeReport : IReport<DocBlankIncomeModel>
{
    readonly FilesCrudService _filesCrud = new();
    /// <summary>
    /// Set only by the FileType constructor. While it stays null, no type restriction is added to
    /// the file query.
    /// </summary>
    private readonly FileType? _fileType;

    public DocBlanksIncomeReport()
    {
    }

    public DocBlanksIncomeReport(FileType fileType)
    {
        _fileType = fileType;
    }

    /// <summary>
    /// Laboratory, date and blank type bind from the document's own properties. Only active
    /// templates whose Start..Expired range contains the date are returned, and a missing Expired
    /// is read as an open end.
    /// </summary>
    private async Task<List<TemplateBlankModel>> GetTemplatesAsync(DocBlankIncomeModel doc)
    {
        TemplatesBlanksService service = new();

        string templatesWhere = $""" 
             x.LaboratoryId = @LaboratoryId
            AND x.IsActive = 1
            AND @Dated BETWEEN x.Start AND isnull (x.Expired, CONVERT (DATE, '9999-12-31', 120))
            AND x.BlankType = @BlankType
            """;

        var templates = await service.GetListAsync(templatesWhere, doc);
        return templates;
    }

    private async Task<List<FileModel>> GetFilesAsync(List<TemplateBlankModel> templates)
    {
        // Template ids are joined into the IN list as text, for example ids 4 and 9 give "IN
        // (4,9)". For that reason this method must not be called with an empty template list.
        var templateIds = templates.Select(s => s.Id);

        var templateFileWhere = $""" 
             EXISTS
             (SELECT NULL
              FROM files_sources fs
              WHERE     fs.Source = 'templates_blanks'
                    AND fs.SourceId IN ({string.Join(",", templateIds)})
                    AND fs.FileId = x.Id)
            """;
        if (_fileType.HasValue)
        {
            templateFileWhere = $"{templateFileWhere} AND x.[Type] = @Type ";
        }

        // Type is supplied whether or not the @Type clause was added. It matters only when
        // _fileType has a value.
        var templatesFiles = await _filesCrud.GetListAsync(templateFileWhere, new { Type = _fileType });
        return templatesFiles;
    }

    public async Task<List<ReportResultModel>> ExecuteAsync(DocBlankIncomeModel payload, ParametersResultModel parameters)
    {
        var result = new List<ReportResultModel>();
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentNullException.ThrowIfNull(parameters);

        // The error-level messages of the parameter result are gathered first. If there is at
        // least one, they are all thrown together, separated by line breaks.
        var messages = parameters.Messages
            .Where(w => w.MessageType == ParameterResultMessageType.Error)
            .Select(s => s.Message)
            .ToList();
        if (messages.Any())
        {
            throw new Exception(string.Join("\r\n", messages));
        }
        // If there are no errors but Parameters is null, there is nothing to fill the templates
        // with, so the report stops here.
        if (parameters.Parameters == null)
        {
            throw new Exception("Отсутствуют параметры для заполнения");
        }

        // найти подходящие шаблоны в документе шаблонов
        var templates = await GetTemplatesAsync(payload);

        if (!templates.Any())
        {
            throw new Exception("Ни одного шаблона не найдено");
        }

        var templatesFiles = await GetFilesAsync(templates);

        if (!templatesFiles.Any())
        {
            throw new Exception("Ни одного файла шаблона не найдено");
        }

        // Each fill is awaited in turn, and the result list keeps the order in which the files
        // were returned.
        foreach (var file in templatesFiles)
        {
            var item = await payload.FillFileTemplateAsync(file, parameters);
            result.Add(item);
        }

        return result;
    }
}
