/*
 * Record card for a vehicle brand that shows the brand's parameters and two extra tabs listing its
 * engines and models. Before load it switches on the parameters panel for brand sources and adds
 * the tab pages holding two list controls. After load, and only for a saved brand, it filters each
 * list by the brand's Id, loads it, and presets BrandId for records created from that list. For a
 * brand with Id 0 or less both lists stay unfiltered and unloaded.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Parameters;
using JalriTo.Vehicle;
using DevExpress.XtraTab;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Velsabex.Forms.Refs
{
    public class VehicleBrandRecordForm : BaseRecordForm<VehicleBrandModel>
    {
        #region Внутренние контролы карточки (модели и двигатели)

        /// <summary>
        /// Child records open as dialogs; the Id, external code and brand name columns are hidden
        /// because the list is meant to show one brand's models.
        /// </summary>
        private readonly BaseListControl<VehicleModelModel> _modelsList = new(new BaseListFormOptions<VehicleModelModel>
        {
            CrudService = UiExts.GetCrudService<VehicleModelModel>(),
            ShowRecordFormAsDialog = true,
            Title = "Модели",
            HiddenColumns = ["Id", "Code1C", "BrandName"]
        });

        /// <summary>
        /// Configured like the models list, for engines of the same brand.
        /// </summary>
        private readonly BaseListControl<VehicleEngineModel> _enginesList = new(new BaseListFormOptions<VehicleEngineModel>
        {
            CrudService = UiExts.GetCrudService<VehicleEngineModel>(),
            ShowRecordFormAsDialog = true,
            Title = "Двигателя",
            HiddenColumns = ["Id", "Code1C", "BrandName"]
        });

        #endregion

        #region Конструкторы

        public VehicleBrandRecordForm(BaseRecordFormOptions? parameters = null) : base(new VehicleBrandsService(), parameters) { }
        public VehicleBrandRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new VehicleBrandsService(), id, parameters) { }
        public VehicleBrandRecordForm(VehicleBrandModel record, BaseRecordFormOptions? parameters = null) : base(new VehicleBrandsService(), record, parameters) { }

        #endregion

        /// <summary>
        /// Options are filled in before calling the base, so the base load runs with the parameters
        /// panel already configured.
        /// </summary>
        protected override Task BeforeFormOnLoadAsync()
        {
            Options ??= new BaseRecordFormOptions();
            Options.ParametersOptions ??= new BaseRecordFormParametersOptions();
            // Editability of the parameters panel mirrors the form, so a read-only card also locks
            // the brand's parameters.
            Options.ParametersOptions.HasParameters = true;
            Options.ParametersOptions.Editable = Options.Editable;
            Options.ParametersOptions.SourceTypes = [SourceType.Brand];
            Options.ParametersOptions.ParametersListControlType = typeof(VehicleBrandParametersControl);
            Options.ParametersOptions.HeightAdd = UiExts.ZoomToHeight(80, 80, 100);

            // Layout is suspended while both pages are added and filled, so the tab control lays
            // out once at ResumeLayout.
            TabCtrl.SuspendLayout();

            var tpEngines = new XtraTabPage { Text = "Двигатели" };
            var tpModels = new XtraTabPage { Text = "Модели" };

            // The engines page is added ahead of the models page, which fixes their tab order.
            TabCtrl.TabPages.AddRange([tpEngines, tpModels]);

            _enginesList.Dock = DockStyle.Fill;
            tpEngines.Controls.Add(_enginesList);

            _modelsList.Dock = DockStyle.Fill;
            tpModels.Controls.Add(_modelsList);

            TabCtrl.ResumeLayout();

            return base.BeforeFormOnLoadAsync();
        }

        protected override async Task AfterFormOnLoad()
        {
            // Only a stored record has a positive Id to filter by; a new brand skips the child
            // lists.
            if (Record is { Id: > 0 })
            {
                // The condition uses the named parameter @Id, whose value is taken from the Record
                // object passed with it.
                _modelsList.SetConditions(" BrandId = @Id ", Record);
                await _modelsList.LoadDataAsync();
                // After loading, BrandId is set as a default value so new models created from this
                // list belong to the brand; AddOrUpdate avoids a duplicate key on repeated loads.
                _modelsList.Options.RecordDefaultValues.AddOrUpdate("BrandId", Record.Id);

                _enginesList.SetConditions(" BrandId = @Id ", Record);
                await _enginesList.LoadDataAsync();
                _enginesList.Options.RecordDefaultValues.AddOrUpdate("BrandId", Record.Id);
            }

            // Base post-load work runs after both child lists are loaded.
            await base.AfterFormOnLoad();
        }
    }
}
