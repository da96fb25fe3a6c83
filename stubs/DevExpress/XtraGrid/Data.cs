// Stand-in for DevExpress.Data (DevExpress can't be had): the sort, summary and unbound-column kinds
// of the grid, and a helper that reads captions and formats from DataAnnotations by name.
using System.Reflection;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public class SelectionChangedEventArgs : EventArgs { }

    /// <summary>Reads [Display]/[DisplayName]/[DisplayFormat] by attribute name, so no DataAnnotations reference is needed.</summary>
    internal static class DataAnnotations
    {
        static object? Attr(MemberInfo? m, string name) => m?.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == name);

        public static string? DisplayName(MemberInfo? m)
        {
            var d = Attr(m, "DisplayAttribute");
            var name = d?.GetType().GetMethod("GetName")?.Invoke(d, null) as string;
            return !string.IsNullOrEmpty(name) ? name : (Attr(m, "DisplayNameAttribute") as System.ComponentModel.DisplayNameAttribute)?.DisplayName;
        }

        public static string? DisplayFormat(MemberInfo? m)
        {
            var d = Attr(m, "DisplayFormatAttribute");
            return d?.GetType().GetProperty("DataFormatString")?.GetValue(d) as string;
        }

        /// <summary>The text of a value: enum members by their [Display] name, dates without a zero time.</summary>
        public static string Format(object? value, string? format)
        {
            switch (value)
            {
                case null or DBNull: return "";
                case Enum e: return DevExpress.XtraEditors.Repository.EnumDisplay.Text(e);
                case IFormattable f when !string.IsNullOrEmpty(format):
                    return format!.Contains("{0") ? string.Format(format, value) : f.ToString(format, null);
                case DateTime d: return d.TimeOfDay == TimeSpan.Zero ? d.ToString("d") : d.ToString("g");
                case bool b: return b ? "Да" : "Нет";
                default: return Convert.ToString(value) ?? "";
            }
        }
    }
}
