/*
 * Base for DevExpress forms that edit one record of type T through a CRUD service. Each
 * constructor fills Crud, Record and Options, with Options defaulting to a new instance, and then
 * calls BaseInit, which builds the footer around the current Record. Subclasses announce a save,
 * delete, commit or rollback through the protected On methods, which raise the matching events.
 */
using Velsabex.Services.Interfaces;
using JalriTo;
using DevExpress.XtraEditors;

namespace Velsabex.Controls;

public class ABaseRecordForm<T> : XtraForm where T : BaseModel
{
    public IBaseCrudService<T> Crud;

    public T? Record { get; set; }

    public BaseRecordFormOptions Options;

    public event EventHandler<RecordIdEventArgs>? RecordSaved;

    public event EventHandler<RecordIdEventArgs>? RecordDeleted;

    public event EventHandler<DocumentIdEventArgs>? DocumentCommited;

    public event EventHandler<DocumentIdEventArgs>? DocumentRollbacked;

    protected ABaseRecordForm(IBaseCrudService<T> crud, BaseRecordFormOptions? options = null)
    {
        Crud = crud;
        Record = Activator.CreateInstance<T>();
        Options = options ?? new();
        BaseInit();
    }

    protected ABaseRecordForm(IBaseCrudService<T> crud, int id, BaseRecordFormOptions? options = null)
    {
        Crud = crud;
        Record = Activator.CreateInstance<T>();
        // Only Id is set here; every other property keeps the default of a freshly created T.
        Record.Id = id;
        Options = options ?? new();
        BaseInit();
    }

    protected ABaseRecordForm(IBaseCrudService<T> crud, T record, BaseRecordFormOptions? options = null)
    {
        Crud = crud;
        Record = record;
        Options = options ?? new();
        BaseInit();
    }

    /// <summary>
    /// Stays null until BaseInit runs, so it is usable only once a constructor has finished.
    /// </summary>
    protected BaseRecordFormFooterControl<T> Footer = null!;

    protected void BaseInit()
    {
        Footer = new(Record!);
        Controls.Add(Footer);
        Footer.Dock = DockStyle.Bottom;
        Footer.Setup();
    }

    protected virtual void OnRecordSaved(RecordIdEventArgs e) => RecordSaved?.Invoke(this, e);

    protected virtual void OnRecordDeleted(RecordIdEventArgs e) => RecordDeleted?.Invoke(this, e);

    protected virtual void OnDocumentCommited(DocumentIdEventArgs e) => DocumentCommited?.Invoke(this, e);

    protected virtual void OnDocumentRollbacked(DocumentIdEventArgs e) => DocumentRollbacked?.Invoke(this, e);
}

public class RecordIdEventArgs : EventArgs
{
    public int RecordId { get; set; }
}

public class DocumentIdEventArgs : RecordIdEventArgs
{
    /// <summary>
    /// Nullable, unlike RecordId in the base class.
    /// </summary>
    public int? HeaderId { get; set; }
}
