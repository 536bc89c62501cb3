/*
 * Carries the selection before and after a change, so handlers can compare the nodes that were
 * selected with the ones that are selected now.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Data of TreeListView.SelectedItemChanged: the nodes selected before and after the change.
    /// </summary>
    public class TreeListViewSelectionChangedEventArgs : EventArgs
    {
        private IList<TreeListViewNode> m_originalSelections;
        private IList<TreeListViewNode> m_newSelections;

        /// <summary>
        /// Stores the given list references as they are and keeps no copy of them.
        /// </summary>
        public TreeListViewSelectionChangedEventArgs(IList<TreeListViewNode> originalSelections, IList<TreeListViewNode> newSelections)
        {
            m_originalSelections = originalSelections;
            m_newSelections = newSelections;
        }

        public IList<TreeListViewNode> OriginalSelections
        {
            get { return m_originalSelections; }
        }

        public IList<TreeListViewNode> NewSelections
        {
            get { return m_newSelections; }
        }
    }
}
