/*
 * Record card for a vehicle engine that turns on the parameters panel for engine sources, with its
 * own parameters list control and extra height. The settings are written into Options before the
 * base load runs, and the panel follows the form's editability.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using System.Threading.Tasks;

namespace Velsabex.Forms.Refs
{
    public class VehicleEngineRecordForm : BaseRecordForm<VehicleEngineModel>
    {
        public VehicleEngineRecordForm(BaseRecordFormOptions? parameters = null) : base(new VehicleEnginesService(), parameters) { }
        public VehicleEngineRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new VehicleEnginesService(), id, parameters) { }
        public VehicleEngineRecordForm(VehicleEngineModel record, BaseRecordFormOptions? parameters = null) : base(new VehicleEnginesService(), record, parameters) { }

        protected override Task BeforeFormOnLoadAsync()
        {
            // Options is null when none were passed, so it is created before the parameter
            // settings are written into it.
            Options ??= new BaseRecordFormOptions();
            Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
            Options.ParametersOptions.HasParameters = true;
            Options.ParametersOptions.Editable = Options.Editable;
            Options.ParametersOptions.SourceTypes = [SourceType.Engine];
            Options.ParametersOptions.ParametersListControlType = typeof(VehicleEngineParametersControl);
            Options.ParametersOptions.HeightAdd = UiExts.ZoomToHeight(126, 152, 180);

            // Base load runs only after the parameter options are in place.
            return base.BeforeFormOnLoadAsync();
        }
    }
}
