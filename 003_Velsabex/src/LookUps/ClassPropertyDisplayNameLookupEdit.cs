/*
 * Plain search lookup that lists property paths with readable names, storing the path as the value
 * and showing the name.
 */
#nullable enable
using Velsabex.Controls;
using Velsabex.Services;
using Velsabex.Utils;
using JalriTo;
using DevExpress.XtraEditors;

namespace Velsabex.LookUps;

public class ClassPropertyDisplayNameLookupEdit : SearchLookUpEdit
{
    public ClassPropertyDisplayNameLookupEdit() : base()
    {

        Properties.DataSource = ClassPropertyDisplayNameService.Get();
        Properties.ValueMember = nameof(JalriTo.ClassPropertyDisplayName.ClassProperty);
        Properties.DisplayMember = nameof(JalriTo.ClassPropertyDisplayName.DisplayName);
        // An empty NullText shows a blank box, not the default placeholder, when no value is
        // chosen.
        Properties.NullText = string.Empty;
    }


}
