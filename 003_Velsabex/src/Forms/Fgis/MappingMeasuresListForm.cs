/*
 * Lists measure mappings and adds an "Операции" drop-down whose single entry changes the start
 * date of every selected row. The handler asks for one date, then calls
 * MappingMeasuresService.SetStartDateAsync for each row in turn. When the service reports success,
 * it updates that row's StartDate and lock counter in memory so the grid shows the change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Properties;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Fgis;
using JalriTo.Fgis.Mapping;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;

namespace Velsabex.Forms.Fgis
{
    public class MappingMeasuresListForm : BaseListForm<MappingMeasureModel>
    {
        protected BarLargeButtonItem BulkOperationsBtn;
        protected PopupMenu BulkOperationsBtnPopUpMenu;
        protected BarLargeButtonItem SetStartDatesBtn;

        public MappingMeasuresListForm()
            : base(new BaseListFormOptions<MappingMeasureModel> { CrudService = new MappingMeasuresService() }) { }

        protected override void SetToolbar()
        {
            base.SetToolbar();
            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            #region BulkOperationsBtn
            BulkOperationsBtn = new BarLargeButtonItem(BarMng, "Операции")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph, Name = "BulkOperationsBtn"
            };
            BulkOperationsBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons ? Resources.batch_processing_16 : Resources.batch_processing_32;
            BulkOperationsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
            BulkOperationsBtn.PaintStyle = BarItemPaintStyle.CaptionGlyph;
            BulkOperationsBtn.ButtonStyle = BarButtonStyle.DropDown;
            // ActAsDropDown makes any click on the button open the menu, so the button itself
            // needs no ItemClick handler.
            BulkOperationsBtn.ActAsDropDown = true;
            BulkOperationsBtnPopUpMenu = new PopupMenu(BarMng) { Name = "BulkOperationsBtnPopUpMenu" };
            BulkOperationsBtn.DropDownControl = BulkOperationsBtnPopUpMenu;
            // This inserts the button as the tenth link with a group separator, which requires the
            // base toolbar to hold at least 9 links.
            Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(BulkOperationsBtn, true));

            SetStartDatesBtn = new BarLargeButtonItem(BarMng, "Изменить дату начала действия") { PaintStyle = BarItemPaintStyle.CaptionGlyph, Name = "SetStartDatesBtn" };
            SetStartDatesBtn.ImageOptions.Image = Program.LocalSettings.ShowSmallIcons
                ? DevExpress.Images.ImageResourceCache.Default.GetImage("images/scheduling/calendar_16x16.png")
                : DevExpress.Images.ImageResourceCache.Default.GetImage("images/scheduling/calendar_32x32.png");
            SetStartDatesBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom;
            SetStartDatesBtn.ItemClick += SetStartDatesBtnOnItemClick;
            // The date button is reachable only through this menu; it is not placed on the toolbar
            // itself.
            BulkOperationsBtnPopUpMenu.AddItem(SetStartDatesBtn);
            #endregion

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        private async void SetStartDatesBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            var rows = GridVw.GetSelectedFocusedRowsData<MappingMeasureModel>();
            if (rows == null || rows.Count == 0) return;
            // Duplicates are dropped so no record gets a second update call.
            rows = rows.Distinct().ToList();
            if (!rows.Any()) return;

            var promptEdit = new XtraInputBoxArgs { Caption = @"Задать дату", Prompt = @"Дата", DefaultButtonIndex = 0, Editor = new DateEdit(), DefaultResponse = DateTime.Now.Trunc() };
            var promptEditResult = XtraInputBox.Show(promptEdit);
            // Cancelling the prompt returns null and stops before any service call is made.
            if (promptEditResult is null) return;

            // The start-date call exists only on MappingMeasuresService, so the generic
            // CrudService has to be that type.
            if (Options.CrudService is not MappingMeasuresService crud) throw new Exception("Не удалось преобразовать crud");

            try
            {
                GridVw.ShowLoadingPanel();
                // The prompt result is unboxed to DateTime, which matches the DateEdit used as the
                // editor.
                var dated = (DateTime)promptEditResult;
                foreach (var row in rows)
                {
                    try
                    {
                        // Rows are updated one request at a time, and a false result skips the
                        // local update for that row only.
                        var actual = await crud.SetStartDateAsync(row.Id, dated);
                        if (!actual) continue;

                        row.StartDate = dated;
                        // The lock counter is incremented locally with null treated as 0, so null
                        // becomes 1 and 4 becomes 5.
                        row.OptimisticLockField = (row.OptimisticLockField ?? 0) + 1;
                    }
                    catch (Exception exception)
                    {
                        Program.Log.Error(exception);
                        // Each row has its own catch, so a failing row shows its id in a message
                        // and the loop continues with the remaining rows.
                        XtraMessageBox.Show($@"#{row.Id}: {exception.Message}", @"Ошибка изменения даты начала действия", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            finally { GridVw.HideLoadingPanel(); }
        }
    }
}
