/*
 * Record card for a vehicle model that shows its parameters and a tab listing the model's bodies.
 * Before load it enables the parameters panel for model sources and adds a tab holding a frames
 * list control. After load, and only for a saved model, it filters that list by the model's Id,
 * loads it, and presets ModelId for bodies created from it.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using DevExpress.XtraTab;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Forms.Refs
{
    public class VehicleModelRecordForm : BaseRecordForm<VehicleModelModel>
    {
        /// <summary>
        /// Bodies open as dialogs; the Id, external code, model name and category code columns are
        /// hidden in this per-model list.
        /// </summary>
        private readonly BaseListControl<VehicleFrameModel> _framesList = new(new BaseListFormOptions<VehicleFrameModel>
        {
            CrudService = UiExts.GetCrudService<VehicleFrameModel>(),
            ShowRecordFormAsDialog = true,
            Title = "Кузова",
            HiddenColumns = ["Id", "Code1C", "ModelName", "CategoryCode"]
        });

        public VehicleModelRecordForm(BaseRecordFormOptions? parameters = null) : base(new VehicleModelsService(), parameters) { }
        public VehicleModelRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new VehicleModelsService(), id, parameters) { }
        public VehicleModelRecordForm(VehicleModelModel record, BaseRecordFormOptions? parameters = null) : base(new VehicleModelsService(), record, parameters) { }

        protected override Task BeforeFormOnLoadAsync()
        {
            Options ??= new BaseRecordFormOptions();
            Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
            Options.ParametersOptions.HasParameters = true;
            Options.ParametersOptions.Editable = Options.Editable;
            Options.ParametersOptions.SourceTypes = [SourceType.Model];
            Options.ParametersOptions.ParametersListControlType = typeof(VehicleModelParametersControl);
            Options.ParametersOptions.HeightAdd = UiExts.ZoomToHeight(80, 100, 120);

            // Layout is suspended while the page is added and filled, so the tab control lays out
            // once.
            TabCtrl.SuspendLayout();

            var tpFrames = new XtraTabPage { Text = "Кузова" };
            TabCtrl.TabPages.AddRange([tpFrames]);

            _framesList.Dock = DockStyle.Fill;
            tpFrames.Controls.Add(_framesList);

            TabCtrl.ResumeLayout();

            return base.BeforeFormOnLoadAsync();
        }

        protected override async Task AfterFormOnLoad()
        {
            // Only a stored model has a positive Id to filter bodies by; a new model leaves the
            // list unloaded.
            if (Record is { Id: > 0 })
            {
                // The @Id parameter in the condition takes its value from the Record passed
                // alongside it.
                _framesList.SetConditions(" ModelId = @Id ", Record);
                await _framesList.LoadDataAsync();
                // Set after loading so new bodies created from this list get ModelId preset;
                // AddOrUpdate keeps a repeated load from adding a second key.
                _framesList.Options.RecordDefaultValues.AddOrUpdate("ModelId", Record.Id);
            }

            // Base post-load work runs after the bodies list is loaded.
            await base.AfterFormOnLoad();
        }
    }
}
