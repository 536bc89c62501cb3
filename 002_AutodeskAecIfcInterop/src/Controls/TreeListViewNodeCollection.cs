/*
 * Keeps each node's tree and parent links in step with the collection that holds it. Inserting a
 * node attaches it to this collection's tree and parent; removing it detaches it and drops it from
 * the tree's selection. Each insert or removal makes an attached tree rebuild with
 * NodesChanged(true), while Sort asks it for NodesChanged(false).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// The root nodes of a TreeListView or the child nodes of a node.
    /// </summary>
    public class TreeListViewNodeCollection : Collection<TreeListViewNode>
    {
        private TreeListView m_treeListView;
        private TreeListViewNode m_parent;

        public TreeListViewNodeCollection(TreeListView treeListView, TreeListViewNode parent)
        {
            m_treeListView = treeListView;
            m_parent = parent;
        }

        /// <summary>
        /// The item at the index, null if there is none.
        /// </summary>
        public new TreeListViewNode this[int index]
        {
            get { return (index >= 0 && index < Count) ? base[index] : null; }
        }

        internal TreeListView TreeListView
        {
            get { return m_treeListView; }
            set
            {
                // Attach also sets the node's own Nodes.TreeListView, so this assignment recurses
                // and re-attaches the whole subtree below these nodes.
                m_treeListView = value;
                foreach (TreeListViewNode node in this)
                    node.Attach(value, m_parent);
            }
        }

        /// <summary>
        /// Sorts the nodes, and their children, by the given order.
        /// </summary>
        public void Sort(Comparison<TreeListViewNode> comparison)
        {
            ((List<TreeListViewNode>)Items).Sort(comparison);
            foreach (TreeListViewNode node in this)
                node.Nodes.Sort(comparison);
            if (m_treeListView != null)
                m_treeListView.NodesChanged(false);
        }

        protected override void InsertItem(int index, TreeListViewNode item)
        {
            base.InsertItem(index, item);
            item.Attach(m_treeListView, m_parent);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            // The node must be read before base.RemoveItem, because afterwards the index points at
            // the next node.
            TreeListViewNode node = this[index];
            base.RemoveItem(index);
            if (m_treeListView != null)
                m_treeListView.SelectedNodes.Remove(node);
            node.Attach(null, null);
            Changed();
        }

        protected override void ClearItems()
        {
            // Removes nodes one at a time from the end so that each goes through RemoveItem's
            // detach and unselect steps, which base.ClearItems would skip.
            while (Count > 0)
                RemoveItem(Count - 1);
        }

        private void Changed()
        {
            if (m_treeListView != null)
                m_treeListView.NodesChanged(true);
        }
    }
}
