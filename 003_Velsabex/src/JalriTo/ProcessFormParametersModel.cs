/*
 * Processing options: target directory, attachment download (on by default) and the reports to
 * run.
 */
using Velsabex.Reports;
namespace JalriTo;

public class ProcessFormParametersModel<T>
{
    public string? Directory { get; set; }

    public bool DownloadAttachmentFiles { get; set; } = true;

    public List<IReport<T>>? Reports { get; set; }
}
