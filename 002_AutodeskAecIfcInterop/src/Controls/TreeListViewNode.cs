using System;
using System.Drawing;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// A row of a TreeListView: a check box, an icon and a text in the first column, the sub
    /// items in the next columns, and the child nodes below it when expanded.
    /// </summary>
    public class TreeListViewNode
    {
        #region Members

        private TreeListView m_treeListView;
        private TreeListViewNode m_parent;
        private TreeListViewNodeCollection m_nodes;
        private ListViewExtSubItemCollection m_subItems;
        private int m_id;
        private string m_text = string.Empty;
        private Icon m_icon;
        private bool m_checked;
        private bool m_enabled = true;
        private bool m_expanded;
        private bool m_selected;
        private bool m_showChildControl;
        private bool m_selectionAffectChildNode;
        internal int m_rowIndex = -1;

        #endregion

        public TreeListViewNode()
        {
            m_nodes = new TreeListViewNodeCollection(null, this);
            m_subItems = new ListViewExtSubItemCollection(this);
        }

        #region Properties

        /// <summary>
        /// Identifier the application gives to the node.
        /// </summary>
        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; Repaint(); }
        }

        public Icon Icon
        {
            get { return m_icon; }
            set { m_icon = value; Repaint(); }
        }

        /// <summary>
        /// State of the check box; setting it affects neither the children nor the events.
        /// </summary>
        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; Repaint(); }
        }

        /// <summary>
        /// A disabled node is grayed: it can't be checked and shows no sub item control.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; Relayout(); }
        }

        public bool IsExpanded
        {
            get { return m_expanded; }
        }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_treeListView == null)
                    m_selected = value;
                else if (value)
                    m_treeListView.SelectedNodes.Add(this);
                else
                    m_treeListView.SelectedNodes.Remove(this);
            }
        }

        /// <summary>
        /// The node has the keyboard focus of its tree.
        /// </summary>
        public bool Focused
        {
            get { return m_treeListView != null && m_treeListView.FocusedNode == this; }
            set
            {
                if (m_treeListView != null && value)
                    m_treeListView.FocusedNode = this;
                else if (m_treeListView != null && m_treeListView.FocusedNode == this)
                    m_treeListView.FocusedNode = null;
            }
        }

        /// <summary>
        /// Shows the controls of the sub items over their cells.
        /// </summary>
        public bool ShowChildControl
        {
            get { return m_showChildControl; }
            set
            {
                if (m_showChildControl == value)
                    return;
                m_showChildControl = value;
                Relayout();
            }
        }

        /// <summary>
        /// Selecting the node selects its descendants too.
        /// </summary>
        public bool SelectionAffectChildNode
        {
            get { return m_selectionAffectChildNode; }
            set { m_selectionAffectChildNode = value; }
        }

        public TreeListViewNodeCollection Nodes
        {
            get { return m_nodes; }
        }

        public ListViewExtSubItemCollection SubItems
        {
            get { return m_subItems; }
        }

        public TreeListViewNode Parent
        {
            get { return m_parent; }
        }

        public TreeListView TreeListView
        {
            get { return m_treeListView; }
        }

        /// <summary>
        /// Depth of the node: 0 for a root node.
        /// </summary>
        public int Level
        {
            get { return (m_parent == null) ? 0 : m_parent.Level + 1; }
        }

        #endregion

        #region Methods

        public void Expand()
        {
            m_expanded = true;
            Restructure();
        }

        public void Collapse()
        {
            m_expanded = false;
            Restructure();
        }

        /// <summary>
        /// Sorts the descendants by their text.
        /// </summary>
        public void Sort()
        {
            m_nodes.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// True if this node or one of its descendants is checked.
        /// </summary>
        public bool IsCheckBoxesTicked()
        {
            if (m_checked)
                return true;
            foreach (TreeListViewNode node in m_nodes)
            {
                if (node.IsCheckBoxesTicked())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks or unchecks this node and its descendants; a disabled node is never checked.
        /// </summary>
        /// <param name="checkState">The new check state</param>
        /// <param name="bAlsoSetEnabled">Also enable or disable the sub item controls of the nodes by the check state</param>
        public void SetAllCheckStatus(bool checkState, bool bAlsoSetEnabled = false)
        {
            m_checked = checkState && m_enabled;
            if (bAlsoSetEnabled)
            {
                foreach (ListViewExtSubItem subItem in m_subItems)
                {
                    if (subItem.ItemControl != null)
                        subItem.ItemControl.Enabled = m_checked;
                }
            }
            foreach (TreeListViewNode node in m_nodes)
                node.SetAllCheckStatus(checkState, bAlsoSetEnabled);
            Repaint();
        }

        /// <summary>
        /// Shows or hides the sub item controls of this node, and of its descendants if asked.
        /// </summary>
        public void ShowSubItemsControl(bool bShow, bool bIncludeChildren)
        {
            ShowChildControl = bShow;
            if (!bIncludeChildren)
                return;
            foreach (TreeListViewNode node in m_nodes)
                node.ShowSubItemsControl(bShow, true);
        }

        /// <summary>
        /// The text of a column: the node's text in the first one, then the sub items'.
        /// </summary>
        public string GetColumnText(int column)
        {
            if (column == 0)
                return m_text;
            return (column - 1 < m_subItems.Count) ? m_subItems[column - 1].Text : string.Empty;
        }

        internal void SetSelected(bool bSelected)
        {
            m_selected = bSelected;
        }

        internal void Attach(TreeListView treeListView, TreeListViewNode parent)
        {
            m_treeListView = treeListView;
            m_parent = parent;
            m_nodes.TreeListView = treeListView;
        }

        private void Repaint()
        {
            if (m_treeListView != null)
                m_treeListView.Invalidate();
        }

        private void Relayout()
        {
            if (m_treeListView != null)
                m_treeListView.LayoutRows();
        }

        private void Restructure()
        {
            if (m_treeListView != null)
                m_treeListView.NodesChanged(false);
        }

        #endregion
    }
}
