using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Autodesk.Aec.Ifc.Interop.Controls.Dialogs
{
    /// <summary>
    /// The list that a property editor drops down below its grid row: picking an item
    /// (click or Enter) closes it, Escape closes it keeping the former value.
    /// </summary>
    public class PickListDropDown : ListBox
    {
        private IWindowsFormsEditorService m_editorService;
        private object m_pickedItem;
        private bool m_bPicked = false;

        public PickListDropDown(IWindowsFormsEditorService editorService)
        {
            m_editorService = editorService;
            this.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// True once the user has picked an item.
        /// </summary>
        public bool Picked
        {
            get { return m_bPicked; }
        }

        public object PickedItem
        {
            get { return m_pickedItem; }
        }

        /// <summary>
        /// Shows the list below the edited row and waits until it closes.
        /// </summary>
        public void ShowDropDown(object currentItem)
        {
            this.SelectedItem = currentItem;
            this.Height = this.ItemHeight * System.Math.Min(System.Math.Max(this.Items.Count, 1), 12) + 2;
            m_editorService.DropDownControl(this);
        }

        private void Pick()
        {
            m_pickedItem = this.SelectedItem;
            m_bPicked = true;
            m_editorService.CloseDropDown();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (IndexFromPoint(e.Location) >= 0)
                Pick();
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter)
            {
                Pick();
                return true;
            }
            if (keyData == Keys.Escape)
            {
                m_editorService.CloseDropDown();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
    }
}
