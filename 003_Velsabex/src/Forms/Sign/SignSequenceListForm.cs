/*
 * Lists signing sequence rows and adds a button that creates steps from templates. The handler
 * picks a laboratory, asks for a start date and calls SignSequenceService.FillFromTemplateAsync.
 * After that it reloads the grid and reports how many steps were created. Cancelling either prompt
 * stops quietly, and any failure is logged and shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JalriTo.Laboratory;
using JalriTo.Sign;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Sign;

public class SignSequenceListForm : BaseListForm<SignSequenceModel>
{
    /// <summary>
    /// This is assigned in SetToolbar, after the base toolbar exists.
    /// </summary>
    protected BarLargeButtonItem FillBtn = null!;

    public SignSequenceListForm() : base(new BaseListFormOptions<SignSequenceModel>
    {
        CrudService = new SignSequenceService()
    })
    {
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        BarMng.BeginInit();
        Toolbar.BeginUpdate();

        FillBtn = new BarLargeButtonItem(BarMng, "Заполнить по макетам")
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            Name = nameof(FillBtn)
        };
        FillBtn.ImageOptions.Image = DevExpress.Images.ImageResourceCache.Default.GetImage(
            Program.LocalSettings.ShowSmallIcons ? "images/actions/add_16x16.png" : "images/actions/add_32x32.png");
        FillBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
        FillBtn.ItemClick += FillBtnOnItemClick;

        // Index 9 assumes the base toolbar already holds at least nine links. The true flag starts
        // a new group.
        Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(FillBtn, true));

        Toolbar.EndUpdate();
        BarMng.EndInit();
    }

    private async void FillBtnOnItemClick(object? sender, ItemClickEventArgs e)
    {
        try
        {
            // Sorting by Name makes both the default choice and the picker list alphabetical.
            var labs = (await UiExts.GetCrudService<LaboratoryModel>().GetListAsync())
                .OrderBy(l => l.Name)
                .ToList();
            // With no laboratories there is nothing to fill, so the handler returns without a
            // message.
            if (labs.Count == 0)
                return;

            // With exactly one laboratory it is used without asking. With several, the first by
            // name is the preselected answer.
            var lab = labs[0];
            if (labs.Count > 1)
            {
                // Typing is disabled, so the answer can only be one of the listed names. The First
                // lookup below therefore finds a match.
                var editor = new ComboBoxEdit
                {
                    Properties =
                    {
                        TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor
                    }
                };
                editor.Properties.Items.AddRange(labs.Select(l => l.Name).ToArray());
                var labName = XtraInputBox.Show(new XtraInputBoxArgs
                {
                    Caption = "Заполнить по макетам",
                    Prompt = "Лаборатория",
                    Editor = editor,
                    DefaultResponse = lab.Name,
                    DefaultButtonIndex = 0
                }) as string;
                // Cancelling the input box gives no name, so nothing is filled.
                if (string.IsNullOrWhiteSpace(labName))
                    return;
                // If two laboratories share a name, the first one in sorted order is taken.
                lab = labs.First(l => l.Name == labName);
            }

            // The date defaults to 1 January of the current year.
            var input = XtraInputBox.Show(new XtraInputBoxArgs
            {
                Caption = "Заполнить по макетам",
                Prompt = lab.Name + ": действует с",
                Editor = new DateEdit(),
                DefaultResponse = new DateTime(DateTime.Today.Year, 1, 1),
                DefaultButtonIndex = 0
            });
            // This stops unless the box returned a DateTime, for example when the user cancels.
            if (input is not DateTime startDate)
                return;

            if (Options.CrudService is not SignSequenceService service)
                throw new Exception("Не удалось преобразовать crud");

            // The loading panel covers only the fill call. The finally block hides it even when
            // the call throws, and the outer catch then reports the error.
            GridVw.ShowLoadingPanel();
            int count;
            try
            {
                count = await service.FillFromTemplateAsync(lab.Id, startDate);
            }
            finally
            {
                GridVw.HideLoadingPanel();
            }

            // The grid reloads before the summary appears, so the new steps are already visible.
            // The date is shown as dd.MM.yyyy.
            await LoadDataAsync();
            XtraMessageBox.Show($"{lab.Name}: заведено шагов — {count}, с {startDate:dd.MM.yyyy}. " +
                                "Перерывы между подписями — 60–180 с; порядок и перерывы правятся в строках. " +
                                "Фото в шаблоне нет — строку «Фото» заведите, когда решите, кто их подписывает.",
                "Заполнить по макетам", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Заполнить по макетам", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
