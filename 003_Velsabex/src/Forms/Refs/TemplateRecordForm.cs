/*
 * Edits a template record on top of the generic record form, in three hooks. BeforeFormOnLoadAsync
 * writes Start and IsActive into DefaultValues and turns on file attachments of the template type.
 * SetDataLayout puts a vehicle-categories checked combo in as the editor for Categories.
 * AfterFormOnLoad relies on DataLayout already holding the LaboratoryId and LaboratoryAddressId
 * lookups, and chains them so the address list is filtered by the selected laboratory.
 */
using Velsabex.Controls;
using Velsabex.Controls.CheckedComboBox;
using Velsabex.Services.Interfaces;
using JalriTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velsabex.Utils;
using Velsabex.Services;

namespace Velsabex.Forms.Refs
{
    public class TemplateRecordForm : BaseRecordForm<TemplateModel>
    {
        /// <summary>
        /// One categories editor per form instance; SetDataLayout registers this same object each
        /// time it runs.
        /// </summary>
        private readonly VehicleCategoriesCheckedComboBoxEdit _vehicleCategories = new VehicleCategoriesCheckedComboBoxEdit();

        public TemplateRecordForm(BaseRecordFormOptions parameters = null) : base(new TemplatesService(), parameters)
        {
        }

        public TemplateRecordForm(int id, BaseRecordFormOptions parameters = null) : base(new TemplatesService(), id, parameters)
        {
        }

        public TemplateRecordForm(TemplateModel record, BaseRecordFormOptions parameters = null) : base(new TemplatesService(), record, parameters)
        {
            
        }

        protected override Task BeforeFormOnLoadAsync()
        {
            // Options may be null, since every constructor's parameters argument defaults to null,
            // so it is created before any defaults are written.
            Options ??= new BaseRecordFormOptions();

            Options.DefaultValues ??= new Dictionary<string, object>();
            // Defaults are keyed by property name: Start gets DateTime.Now.Trunc() and IsActive
            // gets true.
            Options.DefaultValues.AddOrUpdate("Start", DateTime.Now.Trunc());
            Options.DefaultValues.AddOrUpdate("IsActive", true);

            // FilesParameters is replaced outright, so any file settings already present in
            // Options are dropped; the allowed type names are copied from
            // AttachedFilesCatalog.Template into a new set.
            Options.FilesParameters = new BaseRecordFormFilesParameters
            {
                HasFiles = true,
                DefaultFileType = FileType.Template,
                AvailableFileTypeNames = AttachedFilesCatalog.Template.ToHashSet(),
            };

            // run      
            return base.BeforeFormOnLoadAsync();
        }

        protected override async Task AfterFormOnLoad()
        {
            // Both lookups are found by field name, so the layout must already contain editors for
            // LaboratoryId and LaboratoryAddressId.
            var ctrl = DataLayout.GetLookup<JalriTo.Laboratory.LaboratoryModel>("LaboratoryId");
            var addressCtrl = DataLayout.GetLookup<JalriTo.Laboratory.LaboratoryAddressModel>("LaboratoryAddressId");

            ctrl.Options.LoadDataOnPopup = true;
            addressCtrl.Options.LoadDataOnPopup = true;

            // Until the record holds a laboratory (saved or defaulted), the address lookup gets a
            // condition that is always false, so no addresses are offered before one is chosen.
            addressCtrl.Options.QueryConditions = " 1=0 ";
            // Matches only a non-null Record whose LaboratoryId is above zero: with LaboratoryId 5
            // the address query becomes "LaboratoryId = @LaboratoryId" with parameter 5, while 0
            // or no record leaves " 1=0 ".
            if (Record is { LaboratoryId: > 0 })
            {
                addressCtrl.Options.QueryConditions = " LaboratoryId = @LaboratoryId ";
                addressCtrl.Options.QueryParameters.AddOrUpdate("LaboratoryId", Record.LaboratoryId);
            }

            // Выпадающий список Лаборатория
            ctrl.EditValueChanged += async (sender, _) =>
            {
                // Other sender types are ignored, so the address filter changes only when the
                // laboratory lookup itself raised the event.
                if (sender is not BaseSearchLookUpEdit<JalriTo.Laboratory.LaboratoryModel> lookup) return;

                // Each laboratory change rewrites the condition and parameter from the new
                // EditValue and reloads the address data at once, replacing the " 1=0 " condition.
                addressCtrl.Options.QueryConditions = " LaboratoryId = @LaboratoryId ";
                addressCtrl.Options.QueryParameters.AddOrUpdate("LaboratoryId", lookup.EditValue);
                await addressCtrl.LoadDataAsync();
            };

            // run      
            await base.AfterFormOnLoad();
        }


        protected override void SetDataLayout()
        {
            // Same null guard as before load, because SetDataLayout writes into Options and
            // CustomControls and either may still be null here.
            Options ??= new BaseRecordFormOptions();
            Options.CustomControls ??= new Dictionary<string, BaseRecordFormControl>();

            // Тип ТС
            Options.CustomControls.Remove("Categories");
            // Removing before Add is needed because Dictionary.Add throws on an existing key; this
            // way a Categories entry supplied by the caller, or left by an earlier run, is
            // replaced instead.
            Options.CustomControls.Add("Categories", new BaseRecordFormControl
            {
                PropertyName = "EditValue",
                Control = _vehicleCategories
            });

            // run
            base.SetDataLayout();
        }
    }
}
