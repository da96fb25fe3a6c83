/*
 * Record card for test indicator values that replaces the generic editors for the indicator and
 * parameter fields with tree lookup editors. SetDataLayout registers each lookup in
 * Options.CustomControls under the model property name and binds it through the lookup's
 * EditValue. It then hands over to the base, so the layout is built with these controls already in
 * place. Both lookups follow the form's Editable option.
 */
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.TextEditController;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Customization;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraTab;
using Velsabex.LookUps;
using Velsabex.Services;
using JalriTo;
using JalriTo.Gosts;
using JalriTo.Parameters;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Velsabex.Forms.Refs
{
    public class TestIndicatorValueRecordForm : BaseRecordForm<TestIndicatorValueModel>
    {
        readonly TestIndicatorsTreeLookUpEdit _indicator = new();
        /// <summary>
        /// The parameter picker takes its items from a CRUD service for ParameterModel, resolved
        /// when the field is initialised.
        /// </summary>
        readonly ParametersTreeLookUpEdit _parameter = new(ParameterPickerOptions.Create(UiExts.GetCrudService<ParameterModel>()));

        public TestIndicatorValueRecordForm(IBaseCrudService<TestIndicatorValueModel> crud, BaseRecordFormOptions? parameters = null) : base(crud, parameters) { }
        public TestIndicatorValueRecordForm(IBaseCrudService<TestIndicatorValueModel> crud, int id, BaseRecordFormOptions? parameters = null) : base(crud, id, parameters) { }
        public TestIndicatorValueRecordForm(IBaseCrudService<TestIndicatorValueModel> crud, TestIndicatorValueModel record, BaseRecordFormOptions? parameters = null) : base(crud, record, parameters) { }

        protected override void SetDataLayout()
        {
            // Options is null when the constructor got no options; creating them here keeps the
            // assignments below from failing.
            Options ??= new BaseRecordFormOptions();
            Options.CustomControls ??= [];

            _indicator.Options.Editable = Options.Editable;
            // Removing first lets Add register this control even when the options already held an
            // entry under the same key.
            Options.CustomControls.Remove(nameof(TestIndicatorValueModel.TestIndicatorId));
            Options.CustomControls.Add(nameof(TestIndicatorValueModel.TestIndicatorId), new BaseRecordFormControl
            {
                PropertyName = nameof(_indicator.EditValue),
                Control = _indicator
            });

            _parameter.Options.Editable = Options.Editable;
            // Same replace-then-add step as for the indicator, so a caller-supplied entry for
            // ParameterId is overridden by the tree lookup.
            Options.CustomControls.Remove(nameof(TestIndicatorValueModel.ParameterId));
            Options.CustomControls.Add(nameof(TestIndicatorValueModel.ParameterId), new BaseRecordFormControl
            {
                PropertyName = nameof(_parameter.EditValue),
                Control = _parameter
            });

            // Called last so the base sees both custom controls when it lays out the record
            // fields.
            base.SetDataLayout();
        }
    }
}
