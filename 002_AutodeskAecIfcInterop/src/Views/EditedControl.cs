/*
 * Pairs a control with its text as it was at construction and with a collection of selected
 * tree-list nodes, so the earlier text stays available after the control is edited.
 */
using System.Windows.Forms;

using Autodesk.Aec.Ifc.Interop.Controls;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    class EditedControl
    {
        private string m_originalText;
        private Control m_control;
        private TreeListViewSelectedNodeCollection m_selectedNodes;

        public string OriginalText
        {
            get { return m_originalText; }
        }

        public Control Control
        {
            get { return m_control; }
        }

        public TreeListViewSelectedNodeCollection SelectedNodes
        {
            get { return m_selectedNodes; }
        }

        public EditedControl(Control control, TreeListViewSelectedNodeCollection selectedNodes)
        {
            m_control = control;
            // Captured only once; later changes to the control's text do not change OriginalText.
            m_originalText = control.Text;
            m_selectedNodes = selectedNodes;
        }
    }
}
