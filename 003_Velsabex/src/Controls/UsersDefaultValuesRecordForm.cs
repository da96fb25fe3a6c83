/*
 * Edit form for the current user's default values, with each form backed by its own
 * UsersDefaultValuesService. Before loading, it looks up the existing record for
 * Program.CurrentUser so that record is opened, and it hides the delete button.
 */
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;

namespace Velsabex.Controls;

public class UsersDefaultValuesRecordForm : BaseRecordForm<UsersDefaultValueModel>
{
    public UsersDefaultValuesRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new UsersDefaultValuesService(), parameters)
    {
    }

    public UsersDefaultValuesRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new UsersDefaultValuesService(), id, parameters)
    {
    }

    public UsersDefaultValuesRecordForm(UsersDefaultValueModel record, BaseRecordFormOptions? parameters = null)
        : base(new UsersDefaultValuesService(), record, parameters)
    {
    }

    protected override async Task BeforeFormOnLoadAsync()
    {
        // The first row whose UserId matches the current user is used, and any further matches are
        // ignored.
        var r = (await Crud.GetListAsync("UserId = @Id", Program.CurrentUser, null, null, true, null, null)).FirstOrDefault();
        // When no row exists, Record keeps the values it was constructed with and ShallLoadRecord
        // is not set here.
        if (r is { })
        {
            Record.Id = r.Id;
            ShallLoadRecord = true;
        }

        // The base step runs after the id and flag are set, so it sees them.
        await base.BeforeFormOnLoadAsync();
    }

    protected override void SetTitle()
    {
        var itemName = UiExts.GetBusinessName(typeof(UsersDefaultValueModel));
        Text = itemName;
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        DeleteBtn.Enabled = false;
        // The button is both disabled and hidden, so it cannot be reached even if it is shown
        // again elsewhere.
        DeleteBtn.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
    }
}
