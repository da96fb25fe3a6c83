/*
 * Specialises BlanksListControl for DocBlankDisposeItemModel rows; the constructor only forwards
 * its options to the base.
 */
using Velsabex.Controls;
using JalriTo.Documents;

namespace Velsabex.BlanksControls
{
    public class DocBlanksDisposedListControl : BlanksListControl<DocBlankDisposeItemModel>
    {
        public DocBlanksDisposedListControl(BaseRecordFormParametersOptions options) : base(options)
        {
        }
    }
}
