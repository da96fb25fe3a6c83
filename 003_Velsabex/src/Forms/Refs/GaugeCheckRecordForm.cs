/*
 * Record form for GaugesCheckModel; each constructor creates its own GaugeChecksService and passes
 * it to the matching new-record, by-id or existing-record base constructor.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Laboratory;

namespace Velsabex.Forms.Refs;

public class GaugeCheckRecordForm : BaseRecordForm<GaugesCheckModel>
{
    public GaugeCheckRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new GaugeChecksService(), parameters)
    {
    }

    public GaugeCheckRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new GaugeChecksService(), id, parameters)
    {
    }

    public GaugeCheckRecordForm(GaugesCheckModel record, BaseRecordFormOptions? parameters = null)
        : base(new GaugeChecksService(), record, parameters)
    {
    }
}
