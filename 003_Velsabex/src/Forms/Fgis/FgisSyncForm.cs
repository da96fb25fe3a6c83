using DevExpress.Data;
using JalriTo.Fgis;
using Velsabex.Controls;
using Velsabex.Utils;

namespace Velsabex.Forms.Fgis;

/// <summary>
/// Brings the register of claims' FGIS protocols in line with FGIS: the user corrects, adds or
/// removes the protocol numbers recorded for claims (for example, after a draft was deleted in
/// FGIS), which decides what the draft list shows as already uploaded.
/// </summary>
public class FgisSyncForm : BaseListForm<FgisProtocolModel>
{
    public FgisSyncForm() : base(new BaseListFormOptions<FgisProtocolModel>
    {
        CrudService = UiExts.GetCrudService<FgisProtocolModel>(),
        Title = "Синхронизация с ФГИС: протоколы заявок",
        ShowRecordFormAsDialog = true,
        AllowCopy = false,
        Sort = new() { { nameof(FgisProtocolModel.Id), ColumnSortOrder.Descending } },
    })
    {
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1000, 600);
    }
}
