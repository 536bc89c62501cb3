using System;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// A cell of a ListViewExt row after the first column: a text, and optionally a control
    /// (text box, combo box) that the list shows over the cell to edit it. The text takes
    /// the control's text whenever the control loses the focus.
    /// </summary>
    public class ListViewExtSubItem
    {
        private string m_text = string.Empty;
        private Control m_itemControl;

        public string Text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public Control ItemControl
        {
            get { return m_itemControl; }
            set
            {
                if (m_itemControl != null)
                    m_itemControl.Leave -= ItemControl_Leave;
                m_itemControl = value;
                if (m_itemControl != null)
                    m_itemControl.Leave += ItemControl_Leave;
            }
        }

        private void ItemControl_Leave(object sender, EventArgs e)
        {
            m_text = m_itemControl.Text;
        }
    }
}
