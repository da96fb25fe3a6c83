/*
 * Master-detail record form for gauges with its own GaugesService; before the base load it
 * registers three detail lists (checks, lanes, applicability), each linked to the gauge through
 * GaugeId.
 */
using Velsabex.Controls;
using Velsabex.Services;
using JalriTo.Laboratory;
using System.Threading.Tasks;

namespace Velsabex.Forms.Refs;

public class GaugesRecordForm : BaseMasterDetailRecordForm<GaugeModel>
{
    public GaugesRecordForm(BaseRecordFormOptions? parameters = null)
        : base(new GaugesService(), parameters)
    {
    }

    public GaugesRecordForm(int id, BaseRecordFormOptions? parameters = null)
        : base(new GaugesService(), id, parameters)
    {
    }

    public GaugesRecordForm(GaugeModel record, BaseRecordFormOptions? parameters = null)
        : base(new GaugesService(), record, parameters)
    {
    }

    protected override Task BeforeFormOnLoadAsync()
    {
        // The details are registered before base.BeforeFormOnLoadAsync so the base load already
        // knows them; the second argument names the detail property that holds the gauge's id.
        RegisterDetail<GaugesCheckModel>("Поверки", "GaugeId");
        RegisterDetail<GaugeLaneModel>("Линии", "GaugeId");
        RegisterDetail<GaugeApplicableModel>("Применимость", "GaugeId");

        return base.BeforeFormOnLoadAsync();
    }
}
