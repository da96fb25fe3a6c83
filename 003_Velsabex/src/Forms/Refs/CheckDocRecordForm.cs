/*
 * Builds the check-document record card. Its layout step replaces the editors for Expression and
 * Description with multi-line memo editors and then runs the base layout. Each constructor passes
 * a new CheckDocsService along with its own arguments.
 */
namespace Velsabex.Forms.Refs;

using Velsabex.Controls;
using Velsabex.Services;

using JalriTo;

public class CheckDocRecordForm : BaseRecordForm<CheckDocModel>
{
    public CheckDocRecordForm(BaseRecordFormOptions? parameters = null) : base(new CheckDocsService(), parameters)
    {

    }

    public CheckDocRecordForm(int id, BaseRecordFormOptions? parameters = null) : base(new CheckDocsService(), id, parameters)
    {

    }

    public CheckDocRecordForm(CheckDocModel record, BaseRecordFormOptions? parameters = null) : base(new CheckDocsService(), record, parameters)
    {

    }

    protected override void SetDataLayout()
    {
        Options ??= new BaseRecordFormOptions();
        Options.CustomControls ??= [];

        // These entries are written before base.SetDataLayout is called, so they are already in
        // place when the base builds the layout.
        Options.CustomControls[nameof(CheckDocModel.Expression)] = new BaseRecordFormControl { Control = new BaseMemoEdit(12)};
        Options.CustomControls[nameof(CheckDocModel.Description)] = new BaseRecordFormControl { Control = new BaseMemoEdit(3) };

        base.SetDataLayout();
    }
}
