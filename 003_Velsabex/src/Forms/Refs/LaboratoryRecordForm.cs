/*
 * Record form for a laboratory that, before the base load runs, registers four detail lists, each
 * tied back to the laboratory through its LaboratoryId property. The constructors only pass the
 * CRUD service, an optional id or record, and the options on to the base form.
 */
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Refs
{
    public class LaboratoryRecordForm : BaseMasterDetailRecordForm<LaboratoryModel>
    {
        public LaboratoryRecordForm(IBaseCrudService<LaboratoryModel> crud, BaseRecordFormOptions parameters = null) : base(crud, parameters)
        {
        }

        public LaboratoryRecordForm(IBaseCrudService<LaboratoryModel> crud, int id, BaseRecordFormOptions parameters = null) : base(crud, id, parameters)
        {
        }

        public LaboratoryRecordForm(IBaseCrudService<LaboratoryModel> crud, LaboratoryModel record, BaseRecordFormOptions parameters = null) : base(crud, record, parameters)
        {
        }

        protected override Task BeforeFormOnLoadAsync()
        {
            // Each detail is registered before the base method runs, so that the details already
            // exist when the base load runs. The first argument is a display text, and the second
            // names the property on the detail model that holds the laboratory's id.
            RegisterDetail<LaboratoryAddressModel>("Адреса", nameof(LaboratoryAddressModel.LaboratoryId));
            RegisterDetail<LaboratoryBrokerModel>("Брокеры", nameof(LaboratoryBrokerModel.LaboratoryId));
            RegisterDetail<StaffModel>("Сотрудники", nameof(StaffModel.LaboratoryId));
            RegisterDetail<LaboratoryScopeModel>("Область аккредитации", nameof(LaboratoryScopeModel.LaboratoryId));

            return base.BeforeFormOnLoadAsync();
        }
    }
}
