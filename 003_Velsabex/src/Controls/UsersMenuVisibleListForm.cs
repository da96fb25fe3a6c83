/*
 * Adds a "Заполнить" toolbar button to the menu-visibility list. Pressing it runs the service's
 * pre-fill and then reloads the grid. SetToolbar extends the base toolbar, and the click handler
 * acts only when the form's CrudService implements IUsersMenuVisibleService.
 */
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Controls;

public class  UsersMenuVisibleListForm : BaseListForm<UsersMenuVisibleModel>
{
    public UsersMenuVisibleListForm() : base()
    {
    }

    public UsersMenuVisibleListForm(BaseListFormOptions<UsersMenuVisibleModel> options) : base(options)
    {
    }

    protected BarLargeButtonItem FillBtn = default!;

    /// <summary>
    /// конструктор элементов управления формы
    /// </summary>
    protected override void SetToolbar()
    {
        // The base toolbar is built first, because the button is inserted at link index 5.
        base.SetToolbar();

        // BeginInit/EndInit and BeginUpdate/EndUpdate group these toolbar changes into one update.
        BarMng.BeginInit();

        Toolbar.BeginUpdate();

        FillBtn = new BarLargeButtonItem(BarMng, "Заполнить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = nameof(FillBtn)
        };

        // The small-icons setting chooses both the image size (16x16 or 32x32) and where the
        // caption sits.
        FillBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
            ? ImageResourceCache.Default.GetImage("images/format/fillbackground_16x16.png")
            : ImageResourceCache.Default.GetImage("images/format/fillbackground_32x32.png");

        FillBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
            ? BarItemCaptionAlignment.Right
            : BarItemCaptionAlignment.Bottom;

        FillBtn.ItemClick += FillBtnOnItemClick;

        // The true argument makes the button start a new link group.
        Toolbar.LinksPersistInfo.Insert(5, new LinkPersistInfo(FillBtn, true));

        Toolbar.EndUpdate();

        BarMng.EndInit();
    }

    private async void FillBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        // Because the panel is hidden in finally, it closes after success, after an early return,
        // or after an error.
        GridVw.ShowLoadingPanel();
        try
        {
            // Any other service type makes the click do nothing.
            if (Options.CrudService is not IUsersMenuVisibleService srv) return;

            await srv.PreFillAsync();
            // The data is reloaded only after the pre-fill finishes, so the new rows appear.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            // Any failure is logged and its message shown, and the form stays open.
            XtraMessageBox.Show(ex.Message);
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }
    }


}
