using System.Collections.ObjectModel;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// The sub items of a TreeListViewNode, one per column after the first.
    /// </summary>
    public class ListViewExtSubItemCollection : Collection<ListViewExtSubItem>
    {
        private TreeListViewNode m_owner;

        public ListViewExtSubItemCollection(TreeListViewNode owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// The item at the index, null if there is none.
        /// </summary>
        public new ListViewExtSubItem this[int index]
        {
            get { return (index >= 0 && index < Count) ? base[index] : null; }
        }

        protected override void InsertItem(int index, ListViewExtSubItem item)
        {
            base.InsertItem(index, item);
            if (m_owner.TreeListView != null)
                m_owner.TreeListView.LayoutRows();
        }
    }
}
