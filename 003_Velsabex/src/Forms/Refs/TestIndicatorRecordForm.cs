/*
 * Master-detail editor for a test indicator that uses whatever CRUD service the caller passes in.
 * Before load it registers two detail sets, values linked by TestIndicatorId and applicability
 * rows linked by IndicatorId.
 */
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Services.Interfaces;
using JalriTo.Gosts;
using System.Threading.Tasks;

namespace Velsabex.Forms.Refs
{
    /// <summary>
    /// Показатели испытаний
    /// </summary>
    public class TestIndicatorRecordForm : BaseMasterDetailRecordForm<TestIndicatorModel>
    {
        public TestIndicatorRecordForm(IBaseCrudService<TestIndicatorModel> crud, BaseRecordFormOptions parameters = null) 
            : base(crud, parameters)
        {
        }

        public TestIndicatorRecordForm(IBaseCrudService<TestIndicatorModel> crud, int id, BaseRecordFormOptions parameters = null) 
            : base(crud, id, parameters)
        {
        }

        public TestIndicatorRecordForm(IBaseCrudService<TestIndicatorModel> crud, TestIndicatorModel record, BaseRecordFormOptions parameters = null) 
            : base(crud, record, parameters)
        {
        }

        protected override Task BeforeFormOnLoadAsync()
        {
            // Both details are registered before the base load step runs; the first argument is
            // the caption shown for the detail and the second is the foreign-key field on the
            // detail model.
            RegisterDetail<TestIndicatorValueModel>("Значения", "TestIndicatorId");
            RegisterDetail<TestIndicatorApplicableModel>("Применимость", "IndicatorId");

            return base.BeforeFormOnLoadAsync();
        }
    }
}
