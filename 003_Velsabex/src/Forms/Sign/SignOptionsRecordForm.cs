/*
 * Shows a SignOptionsModel record through SignOptionsService, titled with the model's business
 * name. The delete button is disabled and hidden so the record cannot be removed here.
 */
using JalriTo.Sign;
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using DevExpress.XtraBars;

namespace Velsabex.Forms.Sign;

public class SignOptionsRecordForm : BaseRecordForm<SignOptionsModel>
{
    public SignOptionsRecordForm() : base(new SignOptionsService(), 1, new BaseRecordFormOptions())
    {
    }

    protected override void SetTitle()
    {
        Text = typeof(SignOptionsModel).GetBusinessName();
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        DeleteBtn.Enabled = false;
        DeleteBtn.Visibility = BarItemVisibility.Never;
    }
}
