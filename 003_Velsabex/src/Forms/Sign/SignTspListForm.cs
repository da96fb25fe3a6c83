/*
 * Adds a "Проверить" button to the list of timestamp services. The button checks each selected row
 * in turn through SignTspService.CheckAsync and collects one result line per service. It then
 * reloads the list, passing the first checked row's Id, and shows all the lines in a single
 * message box. The box shows a warning icon if any check failed or threw.
 */
namespace Velsabex.Forms.Sign;

using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;

using JalriTo.Sign;

using DevExpress.Images;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

using Dapper;

using System.Windows.Forms;

/// <summary>
/// Список служб штампов времени с проверкой выбранных служб.
/// </summary>
public class SignTspListForm : BaseListForm<SignTspModel>
{
    protected BarLargeButtonItem CheckBtn = null!;

    public SignTspListForm() : base(new BaseListFormOptions<SignTspModel> { CrudService = new SignTspService() })
    {
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        // Updates are opened here and closed in reverse order below, so the bar manager applies
        // the new item in one pass.
        Toolbar.BeginUpdate();

        CheckBtn = new BarLargeButtonItem(BarMng, "Проверить")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "CheckBtn",
        };
        CheckBtn.ImageOptions.Image = ImageResourceCache.Default.GetImage(Program.LocalSettings.ShowSmallIcons ? "images/actions/apply_16x16.png" : "images/actions/apply_32x32.png");
        CheckBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        CheckBtn.ItemClick += CheckBtnOnItemClick;

        // Index 9 places the button at that position among the links that base.SetToolbar created.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(CheckBtn, true));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private async void CheckBtnOnItemClick(object sender, ItemClickEventArgs e)
    {
        // Distinct drops repeats of the same row data, so no service is checked twice.
        var rows = GridVw.GetSelectedFocusedRowsData<SignTspModel>()?.Distinct().ToList();
        if (rows is null || rows.Count == 0) return;

        // The check exists only on SignTspService; with any other CrudService the click does
        // nothing.
        var crud = Options.CrudService as SignTspService;
        if (crud is null) return;

        var lines = new List<string>();
        var allOk = true;

        try
        {
            GridVw.ShowLoadingPanel();

            foreach (var row in rows)
            {
                var result = await crud.CheckAsync(row);
                // Once any result is false, allOk stays false; for example, results true, false,
                // true give false.
                allOk &= result.Ok;
                lines.Add($"{row.Name} ({row.Address}): {(result.Ok ? "работает" : "не работает")} — {result.Text}");
            }
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            // An exception ends the loop. Rows checked before it keep their lines, the message is
            // added as the last line, and the remaining rows go unchecked.
            lines.Add(ex.Message);
            allOk = false;
        }
        finally
        {
            GridVw.HideLoadingPanel();
        }

        // The reload runs after the loading panel is hidden. rows[0] is safe here because the
        // empty case returned earlier.
        await LoadDataAsync(rows[0].Id);

        XtraMessageBox.Show(string.Join(Environment.NewLine + Environment.NewLine, lines), "Службы штампов времени", MessageBoxButtons.OK,
            allOk ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
    }
}
