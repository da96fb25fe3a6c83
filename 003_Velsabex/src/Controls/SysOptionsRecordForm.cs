using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using DevExpress.XtraBars;

namespace Velsabex.Controls;

/// <summary>
/// Single-record settings form for the system options; the record is opened with key 1.
/// </summary>
public class SysOptionsRecordForm : BaseRecordForm<SysOptionModel>
{
    public SysOptionsRecordForm() : base(new SysOptionsCrudService(), 1, new BaseRecordFormOptions())
    {
    }

    protected override void SetTitle()
    {
        Text = typeof(SysOptionModel).GetBusinessName();
    }

    protected override void SetToolbar()
    {
        base.SetToolbar();

        // The settings record is the only one, so deleting it is disabled and the button is
        // hidden.
        DeleteBtn.Enabled = false;
        DeleteBtn.Visibility = BarItemVisibility.Never;
    }
}
