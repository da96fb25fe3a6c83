/*
 * Record form for a checklist load entry whose CRUD service is supplied by the caller. After load,
 * and before the base load step, it narrows the gauge lookup bound to GaugeId with the condition
 * IsLoad = 1. It also sets that lookup to load on popup and loads it once right away; a missing
 * lookup is skipped.
 */
using System.Threading.Tasks;
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Documents
{
    public class DocChecklistLoadRecordForm : BaseRecordForm<DocChecklistLoadModel>
    {
        public DocChecklistLoadRecordForm(IBaseCrudService<DocChecklistLoadModel> crud,
            BaseRecordFormOptions parameters = null) : base(crud, parameters)
        {
        }

        public DocChecklistLoadRecordForm(IBaseCrudService<DocChecklistLoadModel> crud, int id,
            BaseRecordFormOptions parameters = null) : base(
            crud, id, parameters)
        {
        }

        public DocChecklistLoadRecordForm(IBaseCrudService<DocChecklistLoadModel> crud, DocChecklistLoadModel record,
            BaseRecordFormOptions parameters = null) : base(
            crud, record, parameters)
        {
        }

        protected override async Task AfterFormOnLoad()
        {
            // The lookup is found by the GaugeId property name, so if no lookup matches, the
            // filter is quietly not applied.
            var l = DataLayout.GetLookup<GaugeModel>(nameof(DocChecklistLoadModel.GaugeId));
            if (l != null)
            {
                l.Options.QueryConditions = " IsLoad = 1 ";
                l.Options.LoadDataOnPopup = true;
                // The data is loaded once here so the filtered list is ready before the base load
                // step runs.
                await l.LoadDataAsync();
            }

            await base.AfterFormOnLoad();
        }
    }
}
