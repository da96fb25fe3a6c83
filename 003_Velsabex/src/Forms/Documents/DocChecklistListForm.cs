/*
 * List form for checklist documents, sorted by Dated and then by Id, both descending, with its
 * period filter on Dated. It adds a toolbar button that opens claimant documents for the chosen
 * checklists. Before a row is committed, it asks DocChecklistsCrudService for a warning question,
 * and when one comes back the user must confirm it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Properties;
using Velsabex.Reports;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Documents;
using DevExpress.Pdf;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;

namespace Velsabex.Forms.Documents
{
    public class DocChecklistListForm : BaseListForm<DocChecklistModel>
    {
        /// <summary>
        ///     Открыть документы заявителя
        /// </summary>
        protected BarLargeButtonItem OpenDocClaimsBtn;

        public DocChecklistListForm() :
            base(new BaseListFormOptions<DocChecklistModel>
            {
                CrudService = new DocChecklistsCrudService(),
                Sort = new Dictionary<string, DevExpress.Data.ColumnSortOrder>
                {
                    {nameof(DocChecklistModel.Dated), DevExpress.Data.ColumnSortOrder.Descending},
                    {nameof(DocChecklistModel.Id), DevExpress.Data.ColumnSortOrder.Descending}
                },
                PeriodProperty = nameof(DocChecklistModel.Dated)
            })
        {
        }

        #region Toolbar

        protected override void SetToolbar()
        {
            base.SetToolbar();
            BarMng.BeginInit();
            Toolbar.BeginUpdate();

            #region Открыть документы заявителей

            // The line break in the caption splits it over two lines. The icon and caption side
            // follow ShowSmallIcons.
            OpenDocClaimsBtn = new BarLargeButtonItem(BarMng, "Документы\n заявителей")
            {
                PaintStyle = BarItemPaintStyle.CaptionGlyph,
                Name = "OpenDocClaimsBtn"
            };
            OpenDocClaimsBtn.ImageOptions.Image =
                Program.LocalSettings.ShowSmallIcons
                    ? Resources.claim_16
                    : Resources.claim_32;
            OpenDocClaimsBtn.CaptionAlignment = Program.LocalSettings.ShowSmallIcons
                ? BarItemCaptionAlignment.Bottom
                : BarItemCaptionAlignment.Right;
            OpenDocClaimsBtn.ItemClick += OpenDocClaimsBtnOnItemClick;
            // The button is inserted at index 9 with a new group, so the base toolbar must already
            // hold at least nine links.
            Toolbar.LinksPersistInfo.Insert(9, new LinkPersistInfo(OpenDocClaimsBtn, true));

            #endregion

            Toolbar.EndUpdate();
            BarMng.EndInit();
        }

        private async void OpenDocClaimsBtnOnItemClick(object sender, ItemClickEventArgs e)
        {
            // Rows come from GetSelectedFocusedRowsData, and when it gives none nothing happens.
            // Ids are deduplicated before the claims form opens.
            var models = GridVw.GetSelectedFocusedRowsData<DocChecklistModel>();
            if (models == null || models.Count == 0) return;
            await UiExts.OpenDocClaimsFormFromDocCheckListAsync(models.Select(s => s.Id).Distinct().ToList());
        }

        #endregion
        /// <summary>
        /// Returns whether the commit may go ahead. A null row or a null question lets it through;
        /// otherwise only a Yes answer does.
        /// </summary>
        protected override async Task<bool> CheckBeforeCommitAsync(DocChecklistModel row)
        {
            if (row == null) return true;
            // The question is built from the stored record reloaded by Id, or from the grid row
            // when GetAsync returns null.
            var q = await DocChecklistsCrudService.CommitQuestionAsync(await Options.CrudService.GetAsync(row.Id) ?? row);
            if (q == null) return true;
            var dr = XtraMessageBox.Show(q,
                $"Проведение чек-листа {row.Vin} #{row.Id}",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return dr == DialogResult.Yes;
        }
    }
}
