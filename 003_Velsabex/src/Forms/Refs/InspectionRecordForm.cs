/*
 * Record form for inspections using a generic BaseCrudService<InspectionModel>; before load it
 * turns on attached files with the inspection file types.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo;
using System.Linq;
using System.Threading.Tasks;

namespace Velsabex.Forms.Refs;

public class InspectionRecordForm : BaseRecordForm<InspectionModel>
{
    public InspectionRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new BaseCrudService<InspectionModel>(), parameters)
    {
    }

    public InspectionRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new BaseCrudService<InspectionModel>(), id, parameters)
    {
    }

    public InspectionRecordForm(InspectionModel record, BaseRecordFormOptions? parameters = null)
        : base(new BaseCrudService<InspectionModel>(), record, parameters)
    {
    }

    protected override Task BeforeFormOnLoadAsync()
    {
        Options ??= new BaseRecordFormOptions();
        // FilesParameters is replaced outright on each load, overriding any value the caller
        // passed. New files default to InspectionInvoice, and the allowed type names come from
        // AttachedFilesCatalog.Inspection as a set.
        Options.FilesParameters = new BaseRecordFormFilesParameters()
        {
            HasFiles = true,
            DefaultFileType = FileType.InspectionInvoice,
            AvailableFileTypeNames = AttachedFilesCatalog.Inspection.ToHashSet()
        };

        // The base load runs last so it sees the file settings.
        return base.BeforeFormOnLoadAsync();
    }
}
