// Stand-in for DevExpress.XtraDataLayout (DevExpress can't be had): a layout control that generates one
// bound editor per property of its DataSource, with captions and groups from DataAnnotations.
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraDataLayout
{
    public partial class RetrieveFieldParameters
    {
        public string? FieldName { get; set; }
        public bool GenerateField { get; set; } = true;
        public Control? ControlForField { get; set; }
        /// <summary>
        /// ControlPropertyName is never read, and a ControlForField gets no data binding in this
        /// stub; DevExpress binds the supplied control to the field through that property.
        /// </summary>
        public string? ControlPropertyName { get; set; }
    }

    public partial class RetrieveFieldsParameters
    {
        /// <summary>
        /// ColumnCount is never read in this stub, so generated items always stack in one column,
        /// unlike DevExpress, which arranges them in that many columns.
        /// </summary>
        public int ColumnCount { get; set; } = 1;
        public DataSourceUpdateMode DataSourceUpdateMode { get; set; } = DataSourceUpdateMode.OnValidation;
        public IList<RetrieveFieldParameters>? CustomListParameters { get; set; }
    }

    /// <summary>Builds its layout from the record in DataSource: an editor per property, bound to "EditValue".</summary>
    public partial class DataLayoutControl : LayoutControl
    {
        readonly Dictionary<string, LayoutControlItem> fields = new();
        readonly List<Control> generated = new();
        public object? DataSource { get; set; }
        public bool AllowGeneratingNestedGroups { get; set; } = true;
        /// <summary>
        /// AutoRetrieveFields is only stored in this stub, and assigning DataSource builds nothing,
        /// so RetrieveFields must be called; in DevExpress, true makes the control generate its
        /// items on its own once bound.
        /// </summary>
        public bool AutoRetrieveFields { get; set; }

        public LayoutControlItem? GetItemByFieldName(string fieldName) => fields.TryGetValue(fieldName, out var i) ? i : null;
        public Control? GetControlByFieldName(string fieldName) => GetItemByFieldName(fieldName)?.Control;

        public void RetrieveFields() => RetrieveFields(new RetrieveFieldsParameters());

        /// <summary>Replaces the layout with one item per property of the DataSource's type, ordered by [Display(Order)] and grouped by [Display(GroupName)].</summary>
        public void RetrieveFields(RetrieveFieldsParameters parameters)
        {
            var type = DataSource switch { null => null, BindingSource bs => bs.DataSource as Type ?? ListSourceType(bs), _ => DataSource.GetType() };
            if (type == null) return;
            var custom = parameters.CustomListParameters ?? new List<RetrieveFieldParameters>();
            BeginUpdate();
            try
            {
                Root.Items.Clear();
                fields.Clear();
                foreach (var c in generated) c.Dispose();
                generated.Clear();
                var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .GroupBy(p => p.Name).Select(g => g.First())
                    .Select((p, n) => (p, n, d: Display(p)))
                    .Where(x => (x.p.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true) && x.d.AutoGenerate != false)
                    .OrderBy(x => x.d.Order ?? 10000).ThenBy(x => x.n).Select(x => (x.p, x.d)).ToList();
                foreach (var (p, d) in props)
                {
                    var param = custom.LastOrDefault(c => c.FieldName == p.Name);
                    if (param is { GenerateField: false }) continue;
                    var control = param?.ControlForField;
                    if (control == null)
                    {
                        var editor = CreateEditor(p);
                        if (editor == null) continue;
                        control = editor;
                        generated.Add(editor);
                        if (DataSource != null) editor.DataBindings.Add("EditValue", DataSource, p.Name, true, parameters.DataSourceUpdateMode);
                    }
                    control.Name = string.IsNullOrEmpty(control.Name) ? "ItemFor" + p.Name : control.Name;
                    if (control.Parent != this) Controls.Add(control);
                    var item = new LayoutControlItem { Name = "ItemFor" + p.Name, Text = d.Name ?? p.Name, Control = control };
                    if (control is CheckEdit ce && string.IsNullOrEmpty(ce.Properties.Caption)) ce.Properties.Caption = "";
                    GroupFor(d.GroupName).Add(item);
                    fields[p.Name] = item;
                }
            }
            finally { EndUpdate(); }
        }

        static Type? ListSourceType(BindingSource bs) => bs.List is { Count: > 0 } l ? l[0]?.GetType() : bs.DataSource?.GetType();

        /// <summary>The editor for a property's type: text, check, date, spin or image combo (enums).</summary>
        static BaseEdit? CreateEditor(PropertyInfo p)
        {
            var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            BaseEdit editor;
            if (t.IsEnum)
            {
                var combo = new ImageComboBoxEdit();
                combo.Properties.Items.AddEnum(t);
                editor = combo;
            }
            else if (t == typeof(string)) editor = new TextEdit();
            else if (t == typeof(bool)) editor = new CheckEdit();
            else if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) editor = new DateEdit();
            else if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte))
            {
                var spin = new SpinEdit();
                spin.Properties.IsFloatValue = false;
                editor = spin;
            }
            else if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) editor = new SpinEdit();
            else if (t == typeof(byte[]) || typeof(System.Drawing.Image).IsAssignableFrom(t)) editor = new PictureEdit();
            else if (t == typeof(Guid) || t == typeof(TimeSpan)) editor = new TextEdit();
            else return null;
            if (!p.CanWrite || p.SetMethod?.IsPublic != true || p.GetCustomAttribute<ReadOnlyAttribute>()?.IsReadOnly == true) editor.Properties.ReadOnly = true;
            var format = p.GetCustomAttributes().FirstOrDefault(a => a.GetType().Name == "DisplayFormatAttribute");
            if (format?.GetType().GetProperty("DataFormatString")?.GetValue(format) is string fs) editor.Properties.DisplayFormat.FormatString = fs;
            var length = p.GetCustomAttributes().FirstOrDefault(a => a.GetType().Name == "StringLengthAttribute");
            if (editor is TextEdit te && length?.GetType().GetProperty("MaximumLength")?.GetValue(length) is int max && max > 0) te.Properties.MaxLength = max;
            if (editor is TextEdit pe && p.GetCustomAttribute<PasswordPropertyTextAttribute>()?.Password == true) pe.MaskPassword();
            return editor;
        }

        /// <summary>Finds or creates the group of a [Display(GroupName)] path: "{Tabs}/Page" is a tab page, "&lt;Name-&gt;" a borderless horizontal group, "[Name]" or "Name" a framed group.</summary>
        LayoutGroup GroupFor(string? path)
        {
            LayoutGroup current = Root;
            if (string.IsNullOrWhiteSpace(path)) return current;
            var parts = path!.Split('/');
            for (var n = 0; n < parts.Length; n++)
            {
                var part = parts[n].Trim();
                if (part.StartsWith("{") && part.EndsWith("}"))
                {
                    var name = part.Substring(1, part.Length - 2);
                    var tabs = current.Items.OfType<TabbedControlGroup>().FirstOrDefault(g => g.Name == name) ?? (TabbedControlGroup)current.Add(new TabbedControlGroup { Name = name, Text = name });
                    var pageName = n + 1 < parts.Length ? parts[++n].Trim() : name;
                    var page = tabs.TabPages.OfType<LayoutControlGroup>().FirstOrDefault(g => g.Text == pageName) ?? tabs.AddTabPage(pageName);
                    current = page;
                    continue;
                }
                var borderless = part.StartsWith("<") && part.EndsWith(">");
                var framed = part.StartsWith("[") && part.EndsWith("]");
                var inner = borderless || framed ? part.Substring(1, part.Length - 2) : part;
                var horizontal = inner.EndsWith("-");
                inner = inner.TrimEnd('-', '|');
                var key = part;
                var group = current.Items.OfType<LayoutControlGroup>().FirstOrDefault(g => g.Name == key);
                if (group == null)
                {
                    group = new LayoutControlGroup
                    {
                        Name = key, Text = inner, GroupBordersVisible = !borderless, TextVisible = !borderless,
                        DefaultLayoutType = horizontal ? LayoutType.Horizontal : LayoutType.Vertical
                    };
                    current.Add(group);
                }
                current = group;
            }
            return current;
        }

        static (string? Name, string? GroupName, int? Order, bool? AutoGenerate) Display(PropertyInfo p)
        {
            var d = p.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "DisplayAttribute");
            if (d == null) return ((p.GetCustomAttribute<DisplayNameAttribute>())?.DisplayName, null, null, null);
            var t = d.GetType();
            return (t.GetMethod("GetName")?.Invoke(d, null) as string, t.GetMethod("GetGroupName")?.Invoke(d, null) as string,
                t.GetMethod("GetOrder")?.Invoke(d, null) as int?, t.GetMethod("GetAutoGenerateField")?.Invoke(d, null) as bool?);
        }
    }
}
