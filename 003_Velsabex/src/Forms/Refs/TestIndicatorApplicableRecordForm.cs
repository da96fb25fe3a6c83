/*
 * Edits an applicability record. Before the base builds the layout, two custom editors go into
 * CustomControls, each bound through EditValue: an engine-types checked combo for EngineTypes and
 * a test-indicator tree lookup for IndicatorId.
 */
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.LookUps;
using Velsabex.Services;
using JalriTo.Gosts;
using System.Collections.Generic;

namespace Velsabex.Forms.Refs
{
    /// <summary>
    /// Применимость
    /// </summary>
    public class TestIndicatorApplicableRecordForm : BaseRecordForm<TestIndicatorApplicableModel>
    {
        /// <summary>
        /// Both editors are created once per form and reused each time SetDataLayout registers
        /// them.
        /// </summary>
        private readonly EngineTypesCheckedComboBoxEdit _engineTypes = new EngineTypesCheckedComboBoxEdit();
        private readonly TestIndicatorsTreeLookUpEdit _indicator = new TestIndicatorsTreeLookUpEdit();
        public TestIndicatorApplicableRecordForm(BaseRecordFormOptions parameters = null) : base(new TestIndicatorApplicableService(), parameters)
        {
        }

        public TestIndicatorApplicableRecordForm(int id, BaseRecordFormOptions parameters = null) : base(new TestIndicatorApplicableService(), id, parameters)
        {
        }

        public TestIndicatorApplicableRecordForm(TestIndicatorApplicableModel record, BaseRecordFormOptions parameters = null) 
            : base(new TestIndicatorApplicableService(), record, parameters)
        {
        }

        protected override void SetDataLayout()
        {
            // Options and CustomControls may be null when no parameters were passed, so both are
            // created before being written to.
            Options ??= new BaseRecordFormOptions();
            Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

            // Тип двигателя
            Options.CustomControls.Remove("EngineTypes");
            // Remove then Add, because Dictionary.Add throws on a duplicate key; a caller-supplied
            // EngineTypes entry is replaced by this editor.
            Options.CustomControls.Add("EngineTypes", new BaseRecordFormControl
            {
                PropertyName = "EditValue",
                Control = _engineTypes
            });

            // Показатели
            _indicator.Options.Editable = Options.Editable;
            // The tree lookup's Editable flag was copied from Options.Editable just above, so it
            // follows the form's setting as it stands at layout time; nothing here copies a later
            // change. As with EngineTypes, any existing IndicatorId entry is removed first.
            Options.CustomControls.Remove("IndicatorId");
            Options.CustomControls.Add("IndicatorId", new BaseRecordFormControl
            {
                PropertyName = "EditValue",
                Control = _indicator
            });

            // run
            base.SetDataLayout();
        }
    }
}
