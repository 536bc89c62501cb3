using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// A column of a ListViewExt: its header toggles between selected (the list is sorted by
    /// the column, painted in ColumnSortColor) and not selected when clicked.
    /// </summary>
    public class ToggleColumnHeader
    {
        private ListViewExt m_owner;
        private string m_text = string.Empty;
        private Image m_image;
        private int m_index;
        private int m_width = 100;
        private bool m_visible = true;
        private bool m_hovered;
        private bool m_pressed;
        private bool m_selected;
        private HorizontalAlignment m_textAlign = HorizontalAlignment.Left;
        private enumColumnScaleStyle m_scaleStyle = enumColumnScaleStyle.Slide;

        internal ListViewExt Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public string Text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; Changed(false); }
        }

        public Image Image
        {
            get { return m_image; }
            set { m_image = value; Changed(false); }
        }

        /// <summary>
        /// Position of the column in its list.
        /// </summary>
        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = System.Math.Max(value, 0); Changed(true); }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; Changed(true); }
        }

        /// <summary>
        /// The mouse is over the header.
        /// </summary>
        public bool Hovered
        {
            get { return m_hovered; }
            set { m_hovered = value; Changed(false); }
        }

        /// <summary>
        /// A mouse button is down on the header.
        /// </summary>
        public bool Pressed
        {
            get { return m_pressed; }
            set { m_pressed = value; Changed(false); }
        }

        /// <summary>
        /// The list is sorted by this column.
        /// </summary>
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; Changed(false); }
        }

        public HorizontalAlignment TextAlign
        {
            get { return m_textAlign; }
            set { m_textAlign = value; Changed(false); }
        }

        /// <summary>
        /// How resizing the column affects the next one.
        /// </summary>
        public enumColumnScaleStyle ScaleStyle
        {
            get { return m_scaleStyle; }
            set { m_scaleStyle = value; }
        }

        private void Changed(bool bLayout)
        {
            if (m_owner == null)
                return;
            if (bLayout)
                m_owner.AdjustScrollbars();
            else
                m_owner.Invalidate();
        }
    }
}
