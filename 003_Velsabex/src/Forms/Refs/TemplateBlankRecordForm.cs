/*
 * Template blank form that, before the base load runs, sets defaults for new records and enables
 * attachments. Start defaults to DateTime.Now passed through Trunc and IsActive defaults to true.
 * BlankTemplate is the default file type, and attachment types are limited to the TemplateBlank
 * catalog.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;
using Velsabex.Utils;
using System.Linq;

namespace Velsabex.Forms.Refs;

public class TemplateBlankRecordForm : BaseRecordForm<TemplateBlankModel>
{
    public TemplateBlankRecordForm(
        BaseRecordFormOptions parameters = null) : base(new TemplatesBlanksService(), parameters)
    {
    }

    public TemplateBlankRecordForm(
        int id,
        BaseRecordFormOptions parameters = null) : base(new TemplatesBlanksService(), id, parameters)
    {
    }

    public TemplateBlankRecordForm(
        TemplateBlankModel record,
        BaseRecordFormOptions parameters = null) : base(new TemplatesBlanksService(), record, parameters)
    {
    }

    protected override Task BeforeFormOnLoadAsync()
    {
        Options ??= new BaseRecordFormOptions();

        Options.DefaultValues ??= new Dictionary<string, object>();

        // AddOrUpdate overwrites any default the caller gave for Start or IsActive. The time is
        // read each time the form loads.
        Options.DefaultValues.AddOrUpdate(nameof(TemplateBlankModel.Start), DateTime.Now.Trunc());
        Options.DefaultValues.AddOrUpdate(nameof(TemplateBlankModel.IsActive), true);

        // Assigning a new object replaces any FilesParameters the caller supplied.
        Options.FilesParameters = new BaseRecordFormFilesParameters
        {
            HasFiles = true,
            DefaultFileType = JalriTo.FileType.BlankTemplate,
            AvailableFileTypeNames = JalriTo.AttachedFilesCatalog.TemplateBlank.ToHashSet()
        };

        return base.BeforeFormOnLoadAsync();
    }
}
