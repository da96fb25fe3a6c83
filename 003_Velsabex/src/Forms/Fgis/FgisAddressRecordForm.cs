/*
 * Edits one FGIS address record through the shared record form, loading and saving it with
 * FgisAddressesService. After the form loads, the laboratory and address lookups fetch their lists
 * only when opened, and the address list is tied to the chosen laboratory: it starts matching
 * nothing, is narrowed to the record's laboratory when one is set, and is re-filtered and reloaded
 * whenever the laboratory value changes.
 */
using System.Threading.Tasks;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Fgis;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Fgis;

public class FgisAddressRecordForm : BaseRecordForm<FgisAddressModel>
{
    public FgisAddressRecordForm(BaseRecordFormOptions parameters = null) : base(new FgisAddressesService(), parameters)
    {
    }

    public FgisAddressRecordForm(int id, BaseRecordFormOptions parameters = null) : base(new FgisAddressesService(), id, parameters)
    {
    }

    public FgisAddressRecordForm(FgisAddressModel record, BaseRecordFormOptions parameters = null) : base(new FgisAddressesService(), record, parameters)
    {
    }

    protected override async Task AfterFormOnLoad()
    {
        var labCtrl     = DataLayout.GetLookup<LaboratoryModel>(nameof(FgisAddressModel.LaboratoryId));
        var addressCtrl = DataLayout.GetLookup<LaboratoryAddressModel>(nameof(FgisAddressModel.LaboratoryAddressId));
        
        labCtrl.Options.LoadDataOnPopup     = true;
        addressCtrl.Options.LoadDataOnPopup = true;

        // The condition 1=0 is never true, so with no laboratory chosen the address list stays
        // empty instead of showing every laboratory's addresses.
        addressCtrl.Options.QueryConditions = " 1=0 ";
        // A record that holds a laboratory, saved or defaulted, starts with addresses limited to it.
        if (Record is { LaboratoryId: > 0 })
        {
            addressCtrl.Options.QueryConditions = " LaboratoryId = @LaboratoryId ";
            addressCtrl.Options.QueryParameters.AddOrUpdate(nameof(FgisAddressModel.LaboratoryId),
                        Record.LaboratoryId);
        }
        labCtrl.EditValueChanged +=  async (sender, _) =>
                                     {
                                         // Changes raised by anything but a laboratory lookup are
                                         // ignored; otherwise the new laboratory value replaces
                                         // the query parameter and the list is reloaded at once.
                                         if (sender is not BaseSearchLookUpEdit<LaboratoryModel> lab) return;
                                         
                                         addressCtrl.Options.QueryConditions = " LaboratoryId = @LaboratoryId ";
                                         addressCtrl.Options.QueryParameters.AddOrUpdate(nameof(FgisAddressModel.LaboratoryId),
                                                     lab.EditValue);
                            
                                         await addressCtrl.LoadDataAsync();
                                     };
        
        await base.AfterFormOnLoad();
    }
}
