/*
 * User list form with delete removed and two added toolbar buttons that block or unblock the
 * selected users. Both buttons go through LockUnlockAsync. It takes the selected rows, removes
 * duplicates, asks for confirmation and locks the grid and buttons. It then calls
 * UsersCrudService.LockUnlockAsync for each user and updates the row's Locked flag only when that
 * call returns true.
 */
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Controls;

public class UsersListForm : BaseListForm<UserModel>
{
    /// <summary>
    /// конструктор
    /// </summary>
    public UsersListForm(BaseListFormOptions<UserModel> options) : base(Opts)
    {
    }

    /// <summary>
    /// One static options instance is shared by every UsersListForm, with copying turned off.
    /// </summary>
    protected static readonly BaseListFormOptions<UserModel> Opts =
        new()
        {
            CrudService = new UsersCrudService(),
            AllowCopy = false,
        };

    protected BarLargeButtonItem BlockBtn = default!;
    protected BarLargeButtonItem UnBlockBtn = default!;

    /// <summary>
    /// конструктор элементов управления формы
    /// </summary>
    protected override void SetToolbar()
    {
        // The base toolbar is built first so the inserts at indexes 3 and 4 land among its
        // existing links.
        base.SetToolbar();

        BarMng.BeginInit();

        Toolbar.BeginUpdate();

        DeleteBtn.Enabled = false;
        DeleteBtn.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;

        BlockBtn = new BarLargeButtonItem(BarMng, "Заблокировать")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "blockBtn"
        };

        BlockBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Properties.Resources.lock_16 : Properties.Resources.lock_32;

        BlockBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;

        BlockBtn.ItemClick += BlockBtnOnItemClick;

        // Inserted at index 3 with a new group started, so BlockBtn begins a group.
        Toolbar.LinksPersistInfo.Insert(3, new LinkPersistInfo(BlockBtn, true));

        UnBlockBtn = new BarLargeButtonItem(BarMng, "Разблокировать")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "unBlockBtn"
        };

        UnBlockBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? Properties.Resources.unlock_16
            : Properties.Resources.unlock_32;

        UnBlockBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;

        UnBlockBtn.ItemClick += UnBlockBtnOnItemClick;

        // No group flag is passed here, so UnBlockBtn sits at index 4 in the same group, right
        // after BlockBtn.
        Toolbar.LinksPersistInfo.Insert(4, new LinkPersistInfo(UnBlockBtn));

        Toolbar.EndUpdate();

        BarMng.EndInit();
    }

    private async void UnBlockBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        await LockUnlockAsync(false);
    }

    private async void BlockBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        await LockUnlockAsync(true);
    }

    /// <summary>
    /// The locked argument gives the target state: true blocks the users and false unblocks them.
    /// </summary>
    private async Task LockUnlockAsync(bool locked)
    {
        var users = GridVw.GetSelectedFocusedRowsData<UserModel>();
        // With nothing selected, the method returns without asking.
        if (users == null || users.Count == 0) return;
        // Distinct drops a user selected twice, so it is not processed twice and does not count
        // twice toward the single/plural choice.
        users = [.. users.Distinct()];

        var s = locked ? "Заблокировать" : "Разблокировать";
        s += " выделенных пользователей?";
        // For example, one selected user with locked=true gives "Заблокировать пользователя?",
        // while three give "Заблокировать выделенных пользователей?".
        if (users.Count == 1) s = locked ? "Заблокировать пользователя?" : "Разблокировать пользователя?";

        if (XtraMessageBox.Show(s, "Блокировка", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
            DialogResult.Yes) return;

        // The grid and buttons stay disabled during the loop so a second block or unblock cannot
        // start before this one ends.
        GridVw.ShowLoadingPanel();
        GridCtrl.Enabled = false;
        EditBtn.Enabled = false;
        BlockBtn.Enabled = false;
        UnBlockBtn.Enabled = false;

        try
        {
            foreach (var u in users)
            {
                // Users are processed one at a time, so a SqlException stops the loop and earlier
                // users keep their new state.
                var s1 = await ((UsersCrudService)Options.CrudService!).LockUnlockAsync(u.Id, locked);
                if (s1) u.Locked = locked;
            }
        }
        catch (System.Data.SqlClient.SqlException ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // The controls are re-enabled and the panel hidden in finally, whether the loop
            // finished or stopped on an error.
            EditBtn.Enabled = true;
            BlockBtn.Enabled = true;
            UnBlockBtn.Enabled = true;
            GridCtrl.Enabled = true;
            GridVw.HideLoadingPanel();
        }
    }
}
