/*
 * Record card for a vehicle category whose parameters are split into two tabs: editable
 * characteristics in the standard parameters tab, and conditionally constant ones in an extra
 * control on Add2TabPage. BeforeFormOnLoadAsync configures the standard tab, builds the
 * constant-characteristics control, moves its page to the front, selects it and registers it in
 * RecordAdds. SetFillParametersAction then tells each RecordAdds entry which ParameterView to
 * request, chosen by its LogicalName. Both tabs take their editability from the form options.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using DevExpress.XtraTab;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Forms.Refs
{
    public class VehicleCategoryRecordForm : BaseRecordForm<VehicleCategoryModel>
    {
        public VehicleCategoryRecordForm(BaseRecordFormOptions? parameters = null) : base(new VehicleCategoriesService(), parameters) { }
        public VehicleCategoryRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new VehicleCategoriesService(), id, parameters) { }
        public VehicleCategoryRecordForm(VehicleCategoryModel record, BaseRecordFormOptions? parameters = null) : base(new VehicleCategoriesService(), record, parameters) { }

        protected override Task BeforeFormOnLoadAsync()
        {
            Options ??= new BaseRecordFormOptions();
            Options.Title = nameof(VehicleCategoryModel.Code);
            Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
            Options.ParametersOptions.HasParameters = true;
            Options.ParametersOptions.Editable = Options.Editable;
            Options.ParametersOptions.SourceTypes = [SourceType.Category];
            Options.ParametersOptions.ParametersListControlType = typeof(VehicleCategoryParametersControl);
            // The parameters panel gets extra height so the category's parameter list fits.
            Options.ParametersOptions.HeightAdd = UiExts.ZoomToHeight(80, 100, 120);

            Options.ParametersOptions.TabTitle = "Изменяемые характеристики";
            // The LogicalName marks the standard tab as the editable view, distinguishing it from
            // the constant tab built below.
            Options.ParametersOptions.LogicalName = nameof(ParameterView.Editable);

            // The constant tab gets its own options object with LogicalName Const, which
            // SetFillParametersAction later reads to pick the view.
            var constTab = new VehicleCategoryConditionsControl(new BaseRecordFormParametersOptions
            {
                Editable = Options.Editable,
                SourceTypes = [SourceType.Category],
                LogicalName = nameof(ParameterView.Const)
            });
            constTab.Dock = DockStyle.Fill;

            ParametersTabCtrl.SuspendLayout();
            Add2TabPage.SuspendLayout();
            // Add2TabPage is enabled and made visible here, since otherwise it would not show on
            // this card.
            Add2TabPage.Enabled = true;
            Add2TabPage.PageVisible = true;
            Add2TabPage.Text = "Условно постоянные характеристики";
            Add2TabPage.Controls.Add(constTab);
            // Moving the page to index 0 puts the constant characteristics first, and it is also
            // selected as the opening tab.
            ParametersTabCtrl.TabPages.Move(0, Add2TabPage);

            ParametersTabCtrl.SelectedTabPage = Add2TabPage;
            Add2TabPage.ResumeLayout();
            ParametersTabCtrl.ResumeLayout();

            // Registering the control in RecordAdds is what lets SetFillParametersAction reach it.
            RecordAdds.Add(constTab);

            return base.BeforeFormOnLoadAsync();
        }

        protected override void SetFillParametersAction()
        {
            foreach (var add in RecordAdds)
            {
                // Any LogicalName other than Const falls back to Editable; for example constTab,
                // named Const, gets ParameterView.Const.
                var view = add.LogicalName == nameof(ParameterView.Const) ? ParameterView.Const : ParameterView.Editable;
                // Each foreach iteration has its own view variable, so every lambda keeps the view
                // chosen for its own entry.
                add.SetFillParametersAction(() => new ParameterFillListControlFillPayload { ParameterView = view });
            }

            // Base logic runs after the per-entry views are set.
            base.SetFillParametersAction();
        }
    }
}
