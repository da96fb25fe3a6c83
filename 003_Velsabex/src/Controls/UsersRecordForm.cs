/*
 * User edit form with each instance backed by its own UsersCrudService and sharing one static
 * options object. The login field can be edited only while the record is new: it is disabled when
 * the form shows an existing record and again once a save succeeds.
 */
using Velsabex.Services;
using JalriTo;

namespace Velsabex.Controls;

/// <summary>
/// карточка записи
/// </summary>
public class UsersRecordForm : BaseRecordForm<UserModel>
{

    //конструктор
    public UsersRecordForm() : base(new UsersCrudService(), Opts)
    {
    }

    //конструктор
    public UsersRecordForm(int id) : base(new UsersCrudService(), id, Opts)
    {
    }

    //конструктор
    public UsersRecordForm(UserModel record) : base(new UsersCrudService(), record, Opts)
    {
    }

    /// <summary>
    /// This one instance is passed to every constructor.
    /// </summary>
    private static readonly BaseRecordFormOptions Opts = new();

    /// <summary>
    /// событие отображения формы
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected override void FormOnShown(object? sender, EventArgs e)
    {
        base.FormOnShown(sender, e);

        //запрет изменения логина для существующих записей
        if (Record.Id > 0)
        {
            // The control is looked up by field name and skipped if the layout has none for Login.
            var ctrl = DataLayout.GetControlByFieldName(nameof(Record.Login));
            if (ctrl != null) ctrl.Enabled = false;
        }
    }

    /// <summary>
    /// After the first save the record exists, so the login is locked at once without reopening the
    /// form.
    /// </summary>
    protected override void OnRecordSaved(RecordIdEventArgs e)
    {
        var ctrl = DataLayout.GetControlByFieldName(nameof(Record.Login));
        if (ctrl != null) ctrl.Enabled = false;
        
        base.OnRecordSaved(e);
    }

}
