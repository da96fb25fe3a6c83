/*
 * Shows GOST records, their clauses, test indicators and indicator values as one tree, and lets
 * the user add, edit, copy, delete and reorder them. LoadDataAsync runs the single SQL query,
 * Collapse reorders the flat rows and folds the values of non-composite indicators into their
 * indicator row, and the TreeList rebuilds the hierarchy from the Key and ParentKey columns. Every
 * toolbar action works on the focused node: its EntityModel picks one of four model types, and
 * generic helpers call that type's CRUD service and record form. After each change the tree is
 * reloaded, and _pendingFocusKey, built by KeyOf with the query's key prefixes, tells the reload
 * which node to focus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velsabex;
using Velsabex.Controls;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using JalriTo.Gosts;
using DevExpress.Images;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Dapper;

namespace Velsabex.Forms.Refs;

/// <summary>
/// Иерархический вид тестовых показателей: ГОСТ → подпункты → показатели → значения.
/// Данные — одним запросом.
/// </summary>
public class TestIndicatorsTreeForm : XtraForm
{
    /// <summary>
    /// Проекция иерархии в плоский список: узлы связаны через <c>Key</c>/<c>ParentKey</c>;
    /// у узлов-значений в колонке <c>Value</c> — тег параметра.
    /// </summary>
    private const string Sql = """
    SELECT 'g' + CAST(g.Id AS varchar(12)) AS [Key], CAST(NULL AS varchar(12)) AS ParentKey, N'ГОСТ' AS Kind,
           g.Code AS Name, CAST(NULL AS nvarchar(max)) AS NormDoc, CAST(NULL AS nvarchar(max)) AS [Value],
           CAST(NULL AS nvarchar(max)) AS Conclusion, CAST(NULL AS nvarchar(max)) AS Requirement,
           CAST(NULL AS nvarchar(max)) AS Criterion,
           CONVERT(varchar, g.[Start], 104) + ISNULL(N' – ' + CONVERT(varchar, g.Expired, 104), N'') AS Period,
           g.IsActive, CAST(0 AS bit) AS IsComposite, g.Id AS EntityId, 'GostModel' AS EntityModel, g.Sort AS SortKey
    FROM dbo.gosts g
    UNION ALL
    SELECT 'c' + CAST(c.Id AS varchar(12)), 'g' + CAST(c.GostId AS varchar(12)), N'Подпункт',
           c.Code, NULL, NULL, NULL, NULL, NULL, NULL, CAST(1 AS bit), CAST(0 AS bit), c.Id, 'GostClauseModel', c.Sort
    FROM dbo.gost_clauses c
    UNION ALL
    SELECT 'i' + CAST(i.Id AS varchar(12)), 'c' + CAST(i.GostClauseId AS varchar(12)), N'Показатель',
           i.[Name], i.NormDocText, NULL, i.ConclusionText, i.Requirement, i.DecisionCriterion,
           CONVERT(varchar, i.[Start], 104) + ISNULL(N' – ' + CONVERT(varchar, i.Expired, 104), N''),
           i.IsActive, i.IsComposite, i.Id, 'TestIndicatorModel', i.Sort
    FROM dbo.gosts_indicators_vw i
    UNION ALL
    SELECT 'v' + CAST(v.Id AS varchar(12)), 'i' + CAST(v.TestIndicatorId AS varchar(12)), N'Значение',
           ISNULL(v.Label + N' ', N'') + v.ParameterPlainName, NULL, N'{{' + v.ParameterTag + N'}}',
           NULL, NULL, NULL, NULL, CAST(1 AS bit), CAST(0 AS bit), v.Id, 'TestIndicatorValueModel', v.Sort
    FROM dbo.gosts_indicator_values_vw v;
    """;

    /// <summary>
    /// Row shape of the Sql query; Dapper fills it by matching column aliases to property names, so
    /// renaming a property or an alias breaks that mapping.
    /// </summary>
    public class TreeNode
    {
        /// <summary>
        /// Type prefix plus id, e.g. "i15" for indicator 15; unique across all four tables only
        /// because of the prefix.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Null for GOST rows, which makes them root nodes of the tree.
        /// </summary>
        public string ParentKey { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string NormDoc { get; set; }
        /// <summary>
        /// For value rows the parameter tag in double braces; for non-composite indicators Collapse
        /// overwrites it with the joined tags of their values.
        /// </summary>
        public string Value { get; set; }
        public string Conclusion { get; set; }
        public string Requirement { get; set; }
        public string Criterion { get; set; }
        public string Period { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Decides in Collapse whether the indicator's values stay as child nodes.
        /// </summary>
        public bool IsComposite { get; set; }
        public int EntityId { get; set; }
        /// <summary>
        /// One of four model names; the switch statements, ResolveModelType and KeyOf all match on
        /// these exact strings.
        /// </summary>
        public string EntityModel { get; set; }
        /// <summary>
        /// Drives display order through the hidden ascending SortKey column and the sibling order
        /// used by MoveFocusedAsync.
        /// </summary>
        public int SortKey { get; set; }
    }

    private BarManager _barMng;
    private Bar _toolbar;
    private BarDockControl _dockTop, _dockBottom, _dockLeft, _dockRight;
    private TreeList _tree;
    /// <summary>
    /// Image order here is gost, clause, indicator, value, which the indices in
    /// TreeOnGetSelectImage and MakeAddItem rely on.
    /// </summary>
    private ImageCollection _nodeImages;
    private PopupMenu _addMenu;
    /// <summary>
    /// One-shot focus target: set before a reload, read and cleared by the next LoadDataAsync.
    /// </summary>
    private string _pendingFocusKey;

    public TestIndicatorsTreeForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the toolbar, the Add drop-down with one item per node kind, and the tree bound by
    /// Key/ParentKey; the four images are added in the index order used elsewhere. Double-click
    /// edits the focused node, F5 reloads (KeyPreview lets the form see the key before the tree),
    /// and the first load waits for the Shown event so the form is visible while data loads.
    /// </summary>
    private void InitializeComponent()
    {
        var components = new System.ComponentModel.Container();
        _barMng = new BarManager(components);
        _toolbar = new Bar();
        _dockTop = new BarDockControl();
        _dockBottom = new BarDockControl();
        _dockLeft = new BarDockControl();
        _dockRight = new BarDockControl();
        _tree = new TreeList();
        ((System.ComponentModel.ISupportInitialize)_barMng).BeginInit();
        ((System.ComponentModel.ISupportInitialize)_tree).BeginInit();
        SuspendLayout();
        _barMng.Bars.AddRange(new Bar[] { _toolbar });
        _barMng.DockControls.Add(_dockTop);
        _barMng.DockControls.Add(_dockBottom);
        _barMng.DockControls.Add(_dockLeft);
        _barMng.DockControls.Add(_dockRight);
        _barMng.Form = this;
        _toolbar.BarName = "Инструменты";
        _toolbar.DockStyle = BarDockStyle.Top;
        _toolbar.OptionsBar.AllowQuickCustomization = false;
        _toolbar.OptionsBar.DisableClose = true;
        _toolbar.OptionsBar.DisableCustomization = true;
        _toolbar.OptionsBar.UseWholeRow = true;
        _toolbar.OptionsBar.DrawDragBorder = false;

        _nodeImages = new ImageCollection { ImageSize = new Size(16, 16) };
        _nodeImages.AddImage(LoadNodeImage("node_gost.png"));
        _nodeImages.AddImage(LoadNodeImage("node_clause.png"));
        _nodeImages.AddImage(LoadNodeImage("node_indicator.png"));
        _nodeImages.AddImage(LoadNodeImage("node_value.png"));

        var btnClose = MakeButton("Закрыть", "images/actions/close_{0}.png");
        btnClose.ItemClick += (_, _) => Close();

        var btnAdd = MakeButton("Добавить", "images/actions/additem_{0}.png");
        btnAdd.ButtonStyle = BarButtonStyle.DropDown;
        btnAdd.ActAsDropDown = true;
        _addMenu = new PopupMenu(_barMng) { Name = "AddMenu" };
        btnAdd.DropDownControl = _addMenu;
        _addMenu.AddItem(MakeAddItem("ГОСТ", 0, () => AddAsync<GostModel>("ГОСТ")));
        _addMenu.AddItem(MakeAddItem("Подпункт", 1, () => AddAsync<GostClauseModel>("Подпункт")));
        _addMenu.AddItem(MakeAddItem("Показатель", 2, () => AddAsync<TestIndicatorModel>("Показатель")));
        _addMenu.AddItem(MakeAddItem("Значение", 3, () => AddAsync<TestIndicatorValueModel>("Значение")));

        var btnEdit = MakeButton("Изменить", "images/edit/edit_{0}.png");
        btnEdit.ItemClick += async (_, _) => await EditFocusedAsync();

        var btnCopy = MakeButton("Скопировать", "office2013/edit/copy_{0}.png");
        btnCopy.ItemClick += async (_, _) => await CopyFocusedAsync();

        var btnDelete = MakeButton("Удалить", "images/actions/deletelist_{0}.png");
        btnDelete.ItemClick += async (_, _) => await DeleteFocusedAsync();

        var btnUp = MakeButton("Вверх", "images/arrows/moveup_{0}.png");
        btnUp.ItemClick += async (_, _) => await MoveFocusedAsync(-1);

        var btnDown = MakeButton("Вниз", "images/arrows/movedown_{0}.png");
        btnDown.ItemClick += async (_, _) => await MoveFocusedAsync(1);

        var btnRefresh = MakeButton("Обновить", "office2013/actions/refresh_{0}.png");
        btnRefresh.ItemClick += async (_, _) => await LoadDataAsync();

        var btnExpand = MakeButton("Развернуть всё", "images/spreadsheet/expandfieldpivottable_{0}.png");
        btnExpand.ItemClick += (_, _) => _tree.ExpandAll();

        var btnCollapse = MakeButton("Свернуть всё", "images/spreadsheet/collapsefieldpivottable_{0}.png");
        btnCollapse.ItemClick += (_, _) => _tree.CollapseAll();

        var btnOpen = MakeButton("Открыть список", "images/actions/open_{0}.png");
        btnOpen.ItemClick += (_, _) => OpenFocusedList();

        _toolbar.LinksPersistInfo.AddRange(new[] { new LinkPersistInfo(btnClose)
            , new LinkPersistInfo(btnAdd, true)
            , new LinkPersistInfo(btnEdit)
            , new LinkPersistInfo(btnCopy)
            , new LinkPersistInfo(btnDelete)
            , new LinkPersistInfo(btnUp, true)
            , new LinkPersistInfo(btnDown)
            , new LinkPersistInfo(btnRefresh, true)
            , new LinkPersistInfo(btnExpand)
            , new LinkPersistInfo(btnCollapse)
            , new LinkPersistInfo(btnOpen, true) });

        foreach ((BarDockControl dc, DockStyle ds) in new[] { (_dockTop, DockStyle.Top)
            , (_dockBottom, DockStyle.Bottom)
            , (_dockLeft, DockStyle.Left)
            , (_dockRight, DockStyle.Right) })
        {
            dc.Manager = _barMng;
            dc.Dock = ds;
            dc.CausesValidation = false;
        }

        _tree.Dock = DockStyle.Fill;
        _tree.MenuManager = _barMng;
        _tree.KeyFieldName = "Key";
        _tree.ParentFieldName = "ParentKey";
        _tree.OptionsBehavior.Editable = false;
        _tree.OptionsBehavior.PopulateServiceColumns = false;
        _tree.OptionsView.EnableAppearanceEvenRow = true;
        _tree.OptionsView.ShowIndicator = false;
        _tree.OptionsView.ShowHorzLines = false;
        _tree.OptionsView.ShowVertLines = false;
        _tree.OptionsView.AutoWidth = false;
        _tree.OptionsFind.AlwaysVisible = true;
        _tree.OptionsSelection.EnableAppearanceFocusedRow = true;
        _tree.Appearance.FocusedRow.BackColor = Color.FromArgb(204, 224, 248);
        _tree.Appearance.FocusedRow.ForeColor = Color.Black;
        _tree.NodeCellStyle += TreeOnNodeCellStyle;
        _tree.DoubleClick += async (_, _) => await EditFocusedAsync();
        _tree.SelectImageList = _nodeImages;
        _tree.GetSelectImage += TreeOnGetSelectImage;
        SetColumns();

        Controls.Add(_tree);
        Controls.Add(_dockLeft);
        Controls.Add(_dockRight);
        Controls.Add(_dockBottom);
        Controls.Add(_dockTop);
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(1100, 640);
        StartPosition = FormStartPosition.CenterParent;
        Text = "Показатели испытаний — дерево";
        KeyPreview = true;
        KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.F5)
            {
                _ = LoadDataAsync();
            }
        };
        ((System.ComponentModel.ISupportInitialize)_barMng).EndInit();
        ((System.ComponentModel.ISupportInitialize)_tree).EndInit();
        ResumeLayout(false);
        PerformLayout();

        Shown += async (_, _) => await LoadDataAsync();
    }

    private BarLargeButtonItem MakeButton(string caption, string imageTemplate)
    {
        // The small-icons setting chooses both caption placement and the image size substituted
        // into the template, e.g. "images/actions/close_{0}.png" becomes
        // "images/actions/close_16x16.png".
        bool small = Program.LocalSettings.ShowSmallIcons;
        var item = new BarLargeButtonItem(_barMng, caption)
        {
            PaintStyle = BarItemPaintStyle.CaptionGlyph,
            CaptionAlignment = small ? BarItemCaptionAlignment.Right : BarItemCaptionAlignment.Bottom
        };
        if (!string.IsNullOrEmpty(imageTemplate))
        {
            try
            {
                item.ImageOptions.Image = ImageResourceCache.Default.GetImage(string.Format(imageTemplate, small ? "16x16" : "32x32"));
            }
            catch
            {
                // иконка не критична
            }
        }
        return item;
    }

    /// <summary>
    /// Hidden columns are still registered so their fields exist on the tree; the hidden SortKey
    /// column then orders siblings ascending.
    /// </summary>
    private void SetColumns()
    {
        colW("Name", "Наименование", 460);
        colW("Kind", "Тип", 90);
        colW("NormDoc", "Нормативный документ", 200);
        colW("Value", "Значение (тег)", 130);
        colW("Conclusion", "Заключение", 220);
        colW("Requirement", "Требование", 160);
        colW("Criterion", "Критерий", 160);
        colW("Period", "Период", 150);
        colW("IsActive", "Действует", 80).ColumnEdit = new RepositoryItemCheckEdit();
        colW("SortKey", "SortKey", 0, visible: false);
        colW("Key", "Key", 0, visible: false);
        colW("ParentKey", "ParentKey", 0, visible: false);
        colW("EntityId", "EntityId", 0, visible: false);
        colW("EntityModel", "EntityModel", 0, visible: false);

        _tree.Columns["SortKey"].SortOrder = System.Windows.Forms.SortOrder.Ascending;
    }

    /// <summary>Файлы иконок узлов дерева; в ресурсах ищутся по имени.</summary>
    private static readonly string[] NodeImageFiles = { "node_gost.png", "node_clause.png", "node_indicator.png", "node_value.png" };

    /// <summary>
    /// Columns are added read-only and with user sorting turned off, so only the SortKey order set
    /// in SetColumns applies.
    /// </summary>
    private TreeListColumn colW(string field, string caption, int width, bool visible = true)
    {
        var column = new TreeListColumn
        {
            Caption = caption,
            FieldName = field,
            Name = "col" + field,
            Visible = visible,
            Width = width
        };
        column.OptionsColumn.AllowEdit = false;
        column.OptionsColumn.AllowSort = false;
        _tree.Columns.Add(column);
        return column;
    }

    /// <summary>
    /// Takes the first embedded resource whose name ends with "." plus the file name, ignoring
    /// case; if none is found, a blank 16x16 bitmap is returned instead of throwing.
    /// </summary>
    private static Image LoadNodeImage(string file)
    {
        var assembly = typeof(Program).Assembly;
        string resource = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("." + file, StringComparison.OrdinalIgnoreCase));
        if (resource == null)
        {
            return new Bitmap(16, 16);
        }
        using Stream stream = assembly.GetManifestResourceStream(resource);
        if (stream == null)
        {
            return new Bitmap(16, 16);
        }
        using Image src = Image.FromStream(stream);
        // A copy is made so the source image and its stream can be disposed; an image loaded from
        // a stream needs that stream kept open for its lifetime.
        return new Bitmap(src, new Size(16, 16));
    }

    private void TreeOnGetSelectImage(object sender, DevExpress.XtraTreeList.GetSelectImageEventArgs e)
    {
        var rec = _tree.GetDataRecordByNode(e.Node) as TreeNode;
        if (rec == null)
        {
            return;
        }
        // Indices follow the order of _nodeImages; any other Kind gets -1.
        e.NodeImageIndex = rec.Kind switch
        {
            "ГОСТ"       => 0,
            "Подпункт"   => 1,
            "Показатель" => 2,
            "Значение"   => 3,
            _            => -1
        };
    }

    private void TreeOnNodeCellStyle(object sender, DevExpress.XtraTreeList.GetCustomNodeCellStyleEventArgs e)
    {
        var rec = _tree.GetDataRecordByNode(e.Node) as TreeNode;
        if (rec == null)
        {
            return;
        }
        // Only the Name column is coloured by kind; indicator rows keep the default look.
        if (e.Column?.FieldName == "Name")
        {
            switch (rec.Kind)
            {
                case "ГОСТ":
                    e.Appearance.Font = new Font(e.Appearance.Font, FontStyle.Bold);
                    e.Appearance.ForeColor = Color.FromArgb(0, 70, 140);
                    break;
                case "Подпункт":
                    e.Appearance.ForeColor = Color.FromArgb(90, 90, 90);
                    break;
                case "Значение":
                    e.Appearance.ForeColor = Color.FromArgb(0, 120, 60);
                    break;
            }
        }
        // Runs after the kind colours, so inactive rows are grey in every column, the Name column
        // included.
        if (!rec.IsActive)
        {
            e.Appearance.ForeColor = Color.Gray;
        }
    }

    private async Task LoadDataAsync()
    {
        // A pending key from add, copy or delete wins; otherwise the currently focused node's key
        // is kept across the reload.
        string focusKey = _pendingFocusKey ?? (_tree.GetDataRecordByNode(_tree.FocusedNode) as TreeNode)?.Key;
        // Cleared before the query so a stale key is not reused if the load fails.
        _pendingFocusKey = null;
        _tree.ShowLoadingPanel();
        try
        {
            await using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
            var flat = (await db.QueryAsync<TreeNode>(Sql, commandTimeout: 120)).ToList();
            // The data source is the reordered list; the tree still builds parents from ParentKey,
            // not from list order.
            _tree.DataSource = Collapse(flat);
            _tree.ForceInitialize();
            _tree.ExpandAll();
            _tree.BestFitColumns();
            // If the key is gone (e.g. the focused row was deleted), focus falls back to the first
            // root node.
            TreeListNode node = focusKey != null ? _tree.FindNodeByFieldValue("Key", focusKey) : null;
            if (node != null)
            {
                _tree.MakeNodeVisible(node);
                _tree.FocusedNode = node;
            }
            else if (_tree.Nodes.Count > 0)
            {
                _tree.FocusedNode = _tree.Nodes[0];
            }
        }
        catch (Exception ex)
        {
            // Query and binding errors are logged and shown; the finally block still hides the
            // loading panel.
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            _tree.HideLoadingPanel();
        }
    }

    /// <summary>
    /// Выстраивает записи дерева в порядке ГОСТ → подпункт → показатель. У показателей
    /// сбрасывается нормативный документ; значения обычного показателя склеиваются в его
    /// колонку <c>Value</c>, а у составного показателя остаются отдельными узлами.
    /// </summary>
    private static List<TreeNode> Collapse(List<TreeNode> flat)
    {
        // Children lists keep query order; each level sorts them by SortKey when emitted.
        var byParent = flat.Where(n => n.ParentKey != null)
            .GroupBy(n => n.ParentKey)
            .ToDictionary(g => g.Key, g => g.ToList());
        var result = new List<TreeNode>();

        // Returns an empty list for keys with no children instead of failing.
        List<TreeNode> Children(string key)
        {
            return byParent.TryGetValue(key, out var list) ? list : new List<TreeNode>();
        }

        void EmitIndicator(TreeNode ind)
        {
            List<TreeNode> vals = Children(ind.Key);
            // A composite indicator with no values falls through and is added like a plain one.
            if (ind.IsComposite && vals.Count > 0)
            {
                // составной показатель остаётся со всеми своими значениями
                result.Add(ind);
                result.AddRange(vals.OrderBy(v => v.SortKey));
                return;
            }
            if (vals.Count > 0)
            {
                // E.g. values "{{A}}" (sort 2) and "{{B}}" (sort 1) give Value "{{B}}  {{A}}"; the
                // value rows themselves are not emitted.
                ind.Value = string.Join("  ", vals.OrderBy(v => v.SortKey).Select(v => v.Value));
            }
            result.Add(ind);
        }

        // Only rows reachable from a GOST through a clause are emitted; rows whose parent chain
        // does not reach a GOST row are left out.
        foreach (TreeNode gost in flat.Where(n => n.Kind == "ГОСТ").OrderBy(n => n.SortKey))
        {
            result.Add(gost);
            foreach (TreeNode clause in Children(gost.Key).OrderBy(n => n.SortKey))
            {
                result.Add(clause);
                foreach (TreeNode ind in Children(clause.Key).OrderBy(n => n.SortKey))
                {
                    // Mutates the row object itself, so the NormDoc column stays empty for
                    // indicators.
                    ind.NormDoc = null;
                    EmitIndicator(ind);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns null for an unknown name, which callers treat as "do nothing".
    /// </summary>
    private static Type ResolveModelType(string modelName)
    {
        return modelName switch
        {
            "GostModel"               => typeof(GostModel),
            "GostClauseModel"         => typeof(GostClauseModel),
            "TestIndicatorModel"      => typeof(TestIndicatorModel),
            "TestIndicatorValueModel" => typeof(TestIndicatorValueModel),
            _ => null
        };
    }

    /// <summary>Открывает обычный список справочника сущности под фокусом.</summary>
    private void OpenFocusedList()
    {
        TreeNode rec = _tree.GetDataRecordByNode(_tree.FocusedNode) as TreeNode;
        if (rec == null)
        {
            return;
        }
        Type t = ResolveModelType(rec.EntityModel);
        if (t == null)
        {
            return;
        }
        // The list form is opened through the main form under the key type name plus "_listform".
        XtraForm form = Velsabex.Utils.UiExts.GetListForm(t);
        Program.MainForm.OpenForm(form, t.Name + "_listform");
    }

    #region Добавление

    private BarButtonItem MakeAddItem(string caption, int imageIndex, Func<Task> action)
    {
        // imageIndex also orders the icon: 0..3 map to NodeImageFiles, and any other value leaves
        // the item without an image.
        var item = new BarButtonItem(_barMng, caption) { Name = "Add_" + imageIndex };
        if (imageIndex >= 0 && imageIndex < NodeImageFiles.Length)
        {
            item.ImageOptions.Image = LoadNodeImage(NodeImageFiles[imageIndex]);
        }
        item.ItemClick += async (_, _) => await action();
        return item;
    }

    /// <summary>Идентификатор ближайшего предка узла нужного типа.</summary>
    private int? AncestorId(TreeListNode start, string kind)
    {
        // The walk starts at the node itself, so a focused clause already counts as the nearest
        // "Подпункт"; a null start yields null.
        for (TreeListNode n = start; n != null; n = n.ParentNode)
        {
            var rec = _tree.GetDataRecordByNode(n) as TreeNode;
            if (rec != null && rec.Kind == kind)
            {
                return rec.EntityId;
            }
        }
        return null;
    }

    /// <summary>Начальные значения формы добавления по контексту фокуса.</summary>
    private Dictionary<string, object> DefaultsFor(string addKind)
    {
        // Keys are model property names passed to the record form; "ГОСТ" and any unknown kind get
        // an empty dictionary.
        var def = new Dictionary<string, object>();
        TreeListNode focused = _tree.FocusedNode;
        switch (addKind)
        {
            case "Подпункт":
                if (AncestorId(focused, "ГОСТ") is int gostId) def["GostId"] = gostId;
                break;
            case "Показатель":
                if (AncestorId(focused, "Подпункт") is int clauseId) def["GostClauseId"] = clauseId;
                break;
            case "Значение":
                // E.g. with a clause focused, adding a value finds no indicator ancestor, so
                // TestIndicatorId is left unset.
                if (AncestorId(focused, "Показатель") is int indicatorId) def["TestIndicatorId"] = indicatorId;
                break;
        }
        return def;
    }

    private async Task AddAsync<T>(string addKind) where T : BaseModel
    {
        var crud = Velsabex.Utils.UiExts.GetCrudService<T>();
        var options = new BaseRecordFormOptions
        {
            Editable = true,
            DefaultValues = DefaultsFor(addKind)
        };
        var form = Velsabex.Utils.UiExts.GetRecordForm<T>(null, new object[] { crud, options });
        // The form may be null; then nothing is created and the tree is only reloaded.
        form?.ShowDialog();
        T created = form?.Record;
        // A positive Id is taken as proof that the record was saved.
        if (created != null && created.Id > 0)
        {
            // typeof(T).Name must match one of the KeyOf cases, or the key is null and the current
            // focus is kept.
            _pendingFocusKey = KeyOf(typeof(T).Name, created.Id);
        }
        await LoadDataAsync();
    }

    #endregion

    #region Редактирование / копирование / удаление

    private async Task EditFocusedAsync()
    {
        if (!(_tree.GetDataRecordByNode(_tree.FocusedNode) is TreeNode rec))
        {
            return;
        }
        // Nodes with an unrecognised EntityModel are ignored.
        switch (rec.EntityModel)
        {
            case "GostModel": await EditAsync<GostModel>(rec.EntityId); break;
            case "GostClauseModel": await EditAsync<GostClauseModel>(rec.EntityId); break;
            case "TestIndicatorModel": await EditAsync<TestIndicatorModel>(rec.EntityId); break;
            case "TestIndicatorValueModel": await EditAsync<TestIndicatorValueModel>(rec.EntityId); break;
        }
    }

    private async Task EditAsync<T>(int id) where T : BaseModel
    {
        var crud = Velsabex.Utils.UiExts.GetCrudService<T>();
        // The record is read fresh by id; if it no longer exists, the method returns without
        // reloading.
        T record = await crud.GetAsync(id);
        if (record == null)
        {
            return;
        }
        var options = new BaseRecordFormOptions { Editable = true };
        var form = Velsabex.Utils.UiExts.GetRecordForm<T>(null, new object[] { crud, record, options });
        form?.ShowDialog();
        // Reloads whatever the dialog result was; focus stays on the edited node because no
        // pending key is set.
        await LoadDataAsync();
    }

    private async Task CopyFocusedAsync()
    {
        if (!(_tree.GetDataRecordByNode(_tree.FocusedNode) is TreeNode rec))
        {
            return;
        }
        switch (rec.EntityModel)
        {
            case "GostModel": await CopyAsync<GostModel>(rec.EntityId); break;
            case "GostClauseModel": await CopyAsync<GostClauseModel>(rec.EntityId); break;
            case "TestIndicatorModel": await CopyAsync<TestIndicatorModel>(rec.EntityId); break;
            case "TestIndicatorValueModel": await CopyAsync<TestIndicatorValueModel>(rec.EntityId); break;
        }
    }

    /// <summary>
    /// Копирование по образцу списковой формы (ACudListForm): копия создаётся сразу,
    /// а форма открывается уже от неё с InitialRecord = исходному id, чтобы сохранение
    /// вело себя как по F4.
    /// </summary>
    private async Task CopyAsync<T>(int id) where T : BaseModel
    {
        var crud = Velsabex.Utils.UiExts.GetCrudService<T>();
        // If no copy is produced, nothing opens and the tree is not reloaded.
        T copy = await crud.GetCopyAsync(id);
        if (copy == null)
        {
            return;
        }
        var options = new BaseRecordFormOptions { Editable = true, InitialRecord = id };
        var form = Velsabex.Utils.UiExts.GetRecordForm<T>(null, new object[] { crud, copy, options });
        form?.ShowDialog();
        T created = form?.Record;
        if (created != null && created.Id > 0)
        {
            _pendingFocusKey = KeyOf(typeof(T).Name, created.Id);
        }
        await LoadDataAsync();
    }

    private async Task DeleteFocusedAsync()
    {
        if (!(_tree.GetDataRecordByNode(_tree.FocusedNode) is TreeNode rec))
        {
            return;
        }
        // Declining the prompt leaves focus and data unchanged.
        if (XtraMessageBox.Show($"Удалить «{rec.Name}»?", "Удаление", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }
        // после удаления фокус достаётся соседу сверху (или контейнеру)
        TreeListNode cur = _tree.FocusedNode;
        // PrevNode is the previous sibling; with no sibling above and no parent (the first root),
        // the key is null and the reload falls back to the first root.
        TreeListNode neighbor = cur.PrevNode ?? cur.ParentNode;
        // Set before the delete runs; if the delete fails there is no reload, so the key stays
        // pending for the next load.
        _pendingFocusKey = (_tree.GetDataRecordByNode(neighbor) as TreeNode)?.Key;
        switch (rec.EntityModel)
        {
            case "GostModel": await DeleteAsync<GostModel>(rec.EntityId); break;
            case "GostClauseModel": await DeleteAsync<GostClauseModel>(rec.EntityId); break;
            case "TestIndicatorModel": await DeleteAsync<TestIndicatorModel>(rec.EntityId); break;
            case "TestIndicatorValueModel": await DeleteAsync<TestIndicatorValueModel>(rec.EntityId); break;
        }
    }

    private async Task DeleteAsync<T>(int id) where T : BaseModel
    {
        IBaseCrudService<T> crud = Velsabex.Utils.UiExts.GetCrudService<T>();
        try
        {
            await crud.DeleteAsync(id);
        }
        catch (SqlException ex) when (ex.Number == 547)
        {
            XtraMessageBox.Show("Существуют связанные записи — удаление невозможно.", "Удаление", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        // Reached only after a successful delete.
        await LoadDataAsync();
    }

    #endregion

    #region Перемещение

    private async Task MoveFocusedAsync(int dir)
    {
        TreeListNode tn = _tree.FocusedNode;
        if (tn == null || !(_tree.GetDataRecordByNode(tn) is TreeNode cur))
        {
            return;
        }
        // Siblings come from the parent's child nodes, or from the root nodes for GOSTs, filtered
        // to the same Kind and ordered by SortKey.
        List<TreeNode> siblings = (tn.ParentNode?.Nodes ?? _tree.Nodes)
            .Cast<TreeListNode>()
            .Select(x => _tree.GetDataRecordByNode(x) as TreeNode)
            .Where(x => x != null && x.Kind == cur.Kind)
            .OrderBy(x => x.SortKey)
            .ToList();
        // Match is by model and id, because Key alone is not kept on the list entries.
        int i = siblings.FindIndex(x => x.EntityModel == cur.EntityModel && x.EntityId == cur.EntityId);
        int j = i + dir;
        // E.g. sorts [10, 20, 30], focus on 20: i = 1, dir = -1 gives j = 0 and a swap with the 10
        // record; at either end nothing happens.
        if (i < 0 || j < 0 || j >= siblings.Count)
        {
            return;
        }
        int neighborId = siblings[j].EntityId;
        switch (cur.EntityModel)
        {
            case "GostModel": await MoveAsync<GostModel>(cur.EntityId, neighborId); break;
            case "GostClauseModel": await MoveAsync<GostClauseModel>(cur.EntityId, neighborId); break;
            case "TestIndicatorModel": await MoveAsync<TestIndicatorModel>(cur.EntityId, neighborId); break;
            case "TestIndicatorValueModel": await MoveAsync<TestIndicatorValueModel>(cur.EntityId, neighborId); break;
        }
    }

    /// <summary>Обмен Sort двух записей через временное значение (уникальный индекс Sort).</summary>
    private async Task MoveAsync<T>(int id, int neighborId) where T : BaseModel
    {
        IBaseCrudService<T> crud = Velsabex.Utils.UiExts.GetCrudService<T>();
        // Sort is found by reflection; a model without it is skipped, and its value is cast to
        // int.
        System.Reflection.PropertyInfo prop = typeof(T).GetProperty("Sort");
        if (prop == null)
        {
            return;
        }
        T a = await crud.GetAsync(id);
        T b = await crud.GetAsync(neighborId);
        if (a == null || b == null)
        {
            return;
        }
        int sa = (int)prop.GetValue(a);
        int sb = (int)prop.GetValue(b);
        try
        {
            // The temporary value sits far below any normal sort and differs per id, so at no step
            // do the two records hold the same Sort; e.g. a (id 42, sort 5) and b (sort 6) go to
            // -1000000042, then b = 5, then a = 6.
            prop.SetValue(a, -1000000000 - a.Id);
            await crud.UpdateAsync(a);
            prop.SetValue(b, sa);
            await crud.UpdateAsync(b);
            // a is read again before its final update; if it is gone by then, the method returns
            // before the reload.
            a = await crud.GetAsync(id);
            if (a == null)
            {
                return;
            }
            prop.SetValue(a, sb);
            await crud.UpdateAsync(a);
        }
        catch (Exception ex)
        {
            Program.Log.Error(ex);
            XtraMessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        // Reloads even after an error, so the tree shows whatever Sort values were saved.
        await LoadDataAsync();
    }

    #endregion

    /// <summary>Ключ строки плоского запроса по имени модели и идентификатору.</summary>
    private static string KeyOf(string modelName, int id)
    {
        // Mirrors the prefixes of the Key column in Sql; it must change together with the query.
        return modelName switch
        {
            "GostModel" => "g" + id,
            "GostClauseModel" => "c" + id,
            "TestIndicatorModel" => "i" + id,
            "TestIndicatorValueModel" => "v" + id,
            _ => null
        };
    }
}
