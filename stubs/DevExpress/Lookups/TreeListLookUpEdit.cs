// Stand-in for DevExpress TreeListLookUpEdit and its repository item (DevExpress can't be had): a lookup
// whose drop-down is a TreeList of the data source; EditValue is the picked node's ValueMember.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemTreeListLookUpEdit : RepositoryItemLookUpEditBase
    {
        readonly KeyIndex keys;
        object? treeSource;

        public RepositoryItemTreeListLookUpEdit()
        {
            keys = new KeyIndex(this, OnPropertiesChanged);
            PropertiesChanged += (_, _) => SyncTree();
        }

        public TreeList TreeList { get; } = new() { Dock = DockStyle.Fill };
        public bool AutoExpandAllNodes { get; set; } = true;
        protected override BaseEdit CreateEditorCore() => new TreeListLookUpEdit();

        void SyncTree()
        {
            if (ReferenceEquals(treeSource, DataSource)) return;
            treeSource = DataSource;
            keys.Watch();
            TreeList.DataSource = DataSource;
            if (AutoExpandAllNodes) TreeList.ExpandAll();
        }

        internal object? FindRow(object? key) => keys.Find(key);

        protected override string FormatValue(object? value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            return FindRow(value) is { } row ? Convert.ToString(GetDisplayValue(row)) ?? "" : "";
        }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A lookup with a tree drop-down: a click or Enter on a node picks its value.</summary>
    public class TreeListLookUpEdit : LookUpEditBase
    {
        public new RepositoryItemTreeListLookUpEdit Properties => (RepositoryItemTreeListLookUpEdit)base.Properties;
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTreeListLookUpEdit();
        protected override PopupBaseForm CreatePopupForm() => new TreePopupForm(this);
        public new object? GetSelectedDataRow() => Properties.FindRow(EditValue);

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            textBox.ReadOnly = true;
        }

        /// <summary>A typed character opens the list and goes into its find panel.</summary>
        protected override void ProcessAutoSearchChar(KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar) || Properties.ReadOnly) return;
            e.Handled = true;
            var tree = Properties.TreeList;
            var text = IsPopupOpen ? tree.FindFilterText + e.KeyChar : e.KeyChar.ToString();
            if (!IsPopupOpen) ShowPopup();
            tree.ShowFindPanel();
            tree.ApplyFindFilter(text);
        }

        internal void PopupKeyPress(KeyPressEventArgs e) => ProcessAutoSearchChar(e);

        sealed class TreePopupForm : PopupBaseForm
        {
            readonly TreeListLookUpEdit edit;
            public TreePopupForm(TreeListLookUpEdit owner) : base(owner) => edit = owner;
            TreeList Tree => edit.Properties.TreeList;
            public override Size DefaultPopupSize => new(500, 350);

            /// <summary>Hosts the item's tree and focuses the node of the current value.</summary>
            public override void BeforeShow()
            {
                var tree = Tree;
                if (tree.Parent != this) { tree.Parent?.Controls.Remove(tree); tree.Dock = DockStyle.Fill; Controls.Add(tree); }
                tree.NodeClick -= OnPick;
                tree.NodeClick += OnPick;
                tree.KeyDown -= OnKey;
                tree.KeyDown += OnKey;
                tree.KeyPress -= OnChar;
                tree.KeyPress += OnChar;
                if (edit.EditValue != null && tree.FindNodeByFieldValue(edit.Properties.ValueMember ?? "", edit.EditValue) is { } node)
                {
                    tree.MakeNodeVisible(node);
                    tree.FocusedNode = node;
                }
            }

            public override void AfterShow() => Tree.Focus();

            public override object? ResultValue
            {
                get => Tree.GetDataRecordByNode(Tree.FocusedNode) is { } r ? edit.Properties.GetKeyValue(r) : edit.EditValue;
                set { }
            }

            void OnPick(object? sender, EventArgs e) => Accept();
            void OnChar(object? sender, KeyPressEventArgs e) { if (!char.IsControl(e.KeyChar) && e.KeyChar is not ('*' or '+' or '-')) edit.PopupKeyPress(e); }
            void OnKey(object? sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter) { e.Handled = true; Accept(); }
                else if (e.KeyCode == Keys.Tab) { e.Handled = true; edit.PopupTabKey(e); }
            }
        }
    }
}
