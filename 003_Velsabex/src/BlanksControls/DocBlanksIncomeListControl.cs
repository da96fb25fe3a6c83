/*
 * Specialises BlanksListControl for DocBlankIncomeItemModel rows and adds nothing beyond passing
 * options to the base constructor.
 */
using Velsabex.Controls;
using JalriTo.Documents;

namespace Velsabex.BlanksControls;

public class DocBlanksIncomeListControl : BlanksListControl<DocBlankIncomeItemModel>
{
    public DocBlanksIncomeListControl(BaseRecordFormParametersOptions options) : base(options)
    {
    }
}
