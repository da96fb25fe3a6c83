/*
 * List form for gauges, fixed to a GaugesService, that adds two toolbar buttons opening child
 * lists for the focused gauge: its checks and its lanes. Each button reads the focused row and
 * calls a public static opener, so other code can open the same lists. An opener builds a list
 * form filtered by the condition GaugeId = @Id and presets GaugeId on new child records. It then
 * opens the form in the main window under a key that contains the gauge id.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Laboratory;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.XtraBars;
using System.Collections.Generic;
using Velsabex.Utils;
using Velsabex.Properties;

namespace Velsabex.Forms.Refs;

public class GaugesListForm() : BaseListForm<GaugeModel>(new BaseListFormOptions<GaugeModel>()
{
    CrudService = new GaugesService(),
})
{
    protected BarLargeButtonItem OpenChecksBtn;
    protected BarLargeButtonItem OpenLanesBtn;

    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();

        OpenChecksBtn = new BarLargeButtonItem(BarMng, "Поверки")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "OpenChecksBtn",
        };
        OpenChecksBtn.ImageOptions.Image =
            Program.LocalSettings.ShowSmallIcons
                ? Resources.checks_16
                : Resources.checks_32;
        OpenChecksBtn.CaptionAlignment =
            Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
        OpenChecksBtn.ItemClick += OpenChecksBtnOnItemClick;
        // The checks button goes at index 9 and starts a new group; the lanes button follows at
        // index 10 in the same group.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(OpenChecksBtn, true));

        OpenLanesBtn = new BarLargeButtonItem(BarMng, "Линии")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = "OpenLanesBtn",
        };
        OpenLanesBtn.ImageOptions.Image =
            Program.LocalSettings.ShowSmallIcons
                ? ImageResourceCache.Default.GetImage("images/data/managerelations_16x16.png")
                : ImageResourceCache.Default.GetImage("images/data/managerelations_32x32.png");
        OpenLanesBtn.CaptionAlignment =
            Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Right
                : BarItemCaptionAlignment.Bottom;
        OpenLanesBtn.ItemClick += OpenLanesBtnOnItemClick;
        Toolbar.LinksPersistInfo.Insert(10, new LinkPersistInfo(OpenLanesBtn));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private void OpenChecksBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        // Only the focused row is used; with no focused row the click does nothing.
        var row = UiExts.GetFocusedRowData<GaugeModel>(GridVw);
        if (row == null)
            return;
        OpenGaugeChecksListForm(row);
    }

    private void OpenLanesBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        var row = UiExts.GetFocusedRowData<GaugeModel>(GridVw);
        if (row == null)
            return;

        OpenGaugeLanesListForm(row);
    }

    public static void OpenGaugeChecksListForm(GaugeModel row)
    {
        // RecordDefaultValues presets GaugeId, so checks created from this list belong to the
        // gauge.
        var form = new GaugeCheckListForm(new BaseListFormOptions<GaugesCheckModel>()
        {
            CrudService = new GaugeChecksService(),
            RecordDefaultValues = new Dictionary<string, object>()
            {
                { "GaugeId", row.Id },
            },
            Title = $"Поверки для {row.Name}",
        })
        {
            // The condition refers to @Id, which must be added to QueryParameters under the same
            // name, as the next line does.
            QueryConditions = " GaugeId = @Id ",
        };
        form.QueryParameters.Add("Id", row.Id);
        // The key is per gauge, e.g. gauge 7 gives "GaugeCheckListForm_gauge_7". MainForm must
        // already exist because of the null-forgiving access.
        Program.MainForm!.OpenForm(form, $"{nameof(GaugeCheckListForm)}_gauge_{row.Id}", false);
    }

    public static void OpenGaugeLanesListForm(GaugeModel row)
    {
        // Lanes have no dedicated list form; a generic BaseListForm is used with the crud service
        // looked up by UiExts.GetCrudService.
        var form = new BaseListForm<GaugeLaneModel>(new BaseListFormOptions<GaugeLaneModel>()
        {
            CrudService = UiExts.GetCrudService<GaugeLaneModel>(),
            RecordDefaultValues = new Dictionary<string, object>()
            {
                { "GaugeId", row.Id },
            },
            Title = $"Линии для {row.Name}",
        })
        {
            QueryConditions = " GaugeId = @Id ",
        };
        form.QueryParameters.Add("Id", row.Id);
        // This key uses the model name, e.g. "GaugeLaneModel_gauge_7" for gauge 7.
        Program.MainForm!.OpenForm(form, $"{nameof(GaugeLaneModel)}_gauge_{row.Id}", false);
    }
}
