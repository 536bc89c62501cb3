/*
 * Keeps each node's Selected flag equal to whether the node is in this collection, and repaints
 * the owner after every change.
 */
using System.Collections.ObjectModel;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// The selected nodes of a TreeListView; adding or removing a node sets its Selected.
    /// </summary>
    public class TreeListViewSelectedNodeCollection : Collection<TreeListViewNode>
    {
        private TreeListView m_owner;

        public TreeListViewSelectedNodeCollection(TreeListView owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, TreeListViewNode item)
        {
            // A node appears at most once, and adding an already selected node changes nothing and
            // doesn't repaint.
            if (Contains(item))
                return;
            base.InsertItem(index, item);
            item.SetSelected(true);
            m_owner.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            this[index].SetSelected(false);
            base.RemoveItem(index);
            m_owner.Invalidate();
        }

        protected override void ClearItems()
        {
            // Clears the flags while the items are still listed; base.ClearItems then empties the
            // list.
            foreach (TreeListViewNode node in this)
                node.SetSelected(false);
            base.ClearItems();
            m_owner.Invalidate();
        }
    }
}
