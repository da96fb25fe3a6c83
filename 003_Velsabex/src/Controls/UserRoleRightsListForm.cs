/*
 * Adds a "Заполнить" toolbar button to the user-role-rights list, which asks the list's service to
 * pre-fill records and then reloads the grid. SetToolbar builds on the base toolbar and inserts
 * the button into it, and the click handler works only when the form's CrudService implements
 * IUserRoleRightsService.
 */
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Controls;

public class UserRoleRightsListForm : BaseListForm<UserRoleRightModel>
{
    public UserRoleRightsListForm() : base()
    {
    }

    public UserRoleRightsListForm(BaseListFormOptions<UserRoleRightModel> options) : base(options)
    {
    }

    protected BarLargeButtonItem FillBtn = default!;

    /// <summary>
    /// конструктор элементов управления формы
    /// </summary>
    protected override void SetToolbar()
    {
        // The base toolbar must exist first, because the new link is inserted at a fixed index
        // among its links.
        base.SetToolbar();

        // The changes are wrapped in BeginInit/EndInit and BeginUpdate/EndUpdate so the bar
        // manager applies them in one batch.
        BarMng.BeginInit();

        Toolbar.BeginUpdate();

        FillBtn = new BarLargeButtonItem(BarMng, "Заполнить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = nameof(FillBtn)
        };

        // Icon size follows the local small-icons setting: the 16x16 image with the caption on the
        // right, or the 32x32 image with the caption below.
        FillBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png")
            : ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");

        FillBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;

        FillBtn.ItemClick += FillBtnOnItemClick;

        // The second argument true starts a new link group at index 5.
        Toolbar.LinksPersistInfo.Insert(5, new LinkPersistInfo(FillBtn, true));

        Toolbar.EndUpdate();

        BarMng.EndInit();
    }

    /// <summary>
    /// The loading panel is hidden in finally, so it also closes on an early return or an error.
    /// </summary>
    private async void FillBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        GridVw.ShowLoadingPanel();
        try
        {
            // If the service is not an IUserRoleRightsService, nothing is filled or reloaded.
            if (Options.CrudService is not IUserRoleRightsService srv) return;

            await srv.PreFillAsync();
            // The grid is reloaded after the pre-fill so it shows the rows the service created.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }
}
