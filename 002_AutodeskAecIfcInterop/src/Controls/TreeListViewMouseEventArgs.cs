using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Data of TreeListView.OnSubItemClicked: the node whose sub item was clicked (null when
    /// the click was elsewhere) and the column clicked.
    /// </summary>
    public class TreeListViewMouseEventArgs : MouseEventArgs
    {
        private TreeListViewNode m_node;
        private int m_columnIndex;

        public TreeListViewMouseEventArgs(MouseEventArgs e, TreeListViewNode node, int columnIndex)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            m_node = node;
            m_columnIndex = columnIndex;
        }

        public TreeListViewNode Node
        {
            get { return m_node; }
        }

        public int ColumnIndex
        {
            get { return m_columnIndex; }
        }
    }
}
