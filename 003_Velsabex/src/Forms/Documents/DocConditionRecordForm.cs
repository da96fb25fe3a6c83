/*
 * Record form for DocConditionModel that, just before loading, defaults Dated to the current date
 * and turns on an engineering parameters panel, then hands that date to each parameter add-in.
 */
using Velsabex.Controls;
using Velsabex.ParametersControls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo.Documents;
using JalriTo.Parameters;

namespace Velsabex.Forms.Documents;

public class DocConditionRecordForm : BaseRecordForm<DocConditionModel>
{
    public DocConditionRecordForm(BaseRecordFormOptions? parameters = null) : base(new DocConditionsCrudService(), parameters) { }

    public DocConditionRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new DocConditionsCrudService(), id, parameters) { }

    public DocConditionRecordForm(DocConditionModel record, BaseRecordFormOptions? parameters = null) : base(new DocConditionsCrudService(), record, parameters) { }

    protected override Task BeforeFormOnLoadAsync()
    {
        Options ??= new();
        Options.DefaultValues ??= new Dictionary<string, object?>();
        // AddOrUpdate replaces any Dated default that the caller supplied.
        Options.DefaultValues.AddOrUpdate("Dated", DateTime.Now.Trunc());
        // Assigned as a whole, so any ParametersOptions that the caller passed in are discarded.
        Options.ParametersOptions = new()
        {
            HasParameters = true,
            ParametersListControlType = typeof(DocConditionsParametersControl),
            HeightAdd = 0.ZoomToHeight(10, 20),
            SourceTypes = [SourceType.Engineering]
        };
        return base.BeforeFormOnLoadAsync();
    }

    protected override void SetFillParametersAction()
    {
        foreach (var add in RecordAdds)
            add.SetFillParametersAction(() => new() { Dated = Record?.Dated });

        base.SetFillParametersAction();
    }
}
