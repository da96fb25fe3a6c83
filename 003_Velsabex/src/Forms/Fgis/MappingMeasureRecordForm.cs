/*
 * Edits one measure mapping record through MappingMeasuresService, whether the record is new,
 * loaded by id or supplied as an object. On top of the base record form it adds an F1 shortcut
 * that picks Value from a lookup of measure values. It also adds a claim-types checked combo box,
 * registered as a custom control for the ClaimTypes property and bound through its EditValue.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.LookUps;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Fgis;
using JalriTo.Fgis.Mapping;
using DevExpress.XtraEditors;

namespace Velsabex.Forms.Fgis
{
    public class MappingMeasureRecordForm : BaseRecordForm<MappingMeasureModel>
    {
        private readonly ClaimTypesCheckedComboBoxEdit _claimTypes = new ClaimTypesCheckedComboBoxEdit();

        public MappingMeasureRecordForm(BaseRecordFormOptions parameters = null)
            : base(new MappingMeasuresService(), parameters) { }

        public MappingMeasureRecordForm(int id, BaseRecordFormOptions parameters = null)
            : base(new MappingMeasuresService(), id, parameters) { }

        public MappingMeasureRecordForm(MappingMeasureModel record, BaseRecordFormOptions parameters = null)
            : base(new MappingMeasuresService(), record, parameters) { }

        protected override void FormOnKeyDown(object sender, KeyEventArgs e)
        {
            // Base key handling runs first, so F1 adds to it rather than replacing it.
            base.FormOnKeyDown(sender, e);
            if (e.KeyCode == Keys.F1)
                ShowEditor();
        }

        void ShowEditor()
        {
            var mpLookup = new FgisMeasureValuesLookupEdit { Width = 1000 };
            var args = new XtraInputBoxArgs { Caption = @"Выбор значения показателя", Prompt = @"Значение", DefaultButtonIndex = 0, Editor = mpLookup, DefaultResponse = string.Empty };
            var result = XtraInputBox.Show(args);
            // A cancelled box or a blank choice leaves Record.Value unchanged.
            if (result is null) return;

            string value = result as string;
            if (string.IsNullOrWhiteSpace(value)) return;

            Record.Value = value;
        }

        protected override void SetDataLayout()
        {
            Options ??= new BaseRecordFormOptions();
            Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();
            // Removing the entry first lets the layout be built again without Add throwing on a
            // duplicate key.
            Options.CustomControls.Remove("ClaimTypes");
            Options.CustomControls.Add("ClaimTypes", new BaseRecordFormControl { PropertyName = "EditValue", Control = _claimTypes });
            base.SetDataLayout();
        }
    }
}
