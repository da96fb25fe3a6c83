using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using JalriTo;
 

namespace Velsabex.Utils;

/// <summary>
/// Список значений выпадающего списка, в котором остаётся сохранённый в данных
/// пункт — даже если сейчас его в справочнике нет.
/// </summary>
public static class ComboValues
{
    public static BindingList<IdComboValueModel> WithSavedValue(this IEnumerable<IdComboValueModel> values, object savedValue)
    {
        var list = new BindingList<IdComboValueModel>((values ?? Array.Empty<IdComboValueModel>()).ToList());
        // Null, non-string or blank saved values add nothing.
        if (savedValue is not string saved || string.IsNullOrWhiteSpace(saved))
            return list;

        // Exact, case-sensitive match on Name; a match means nothing is inserted.
        if (list.Any(v => string.Equals(v.Name, saved, StringComparison.Ordinal)))
            return list;

        // The saved value goes first and has only a Name, so its other fields stay at their
        // defaults.
        list.Insert(0, new IdComboValueModel { Name = saved });
        return list;
    }
}
