using System;
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    /// <summary>
    /// Combo box that edits a cell of a TreeListView: it keeps the arrow keys, and Enter
    /// ends the edit (the focus goes back to the list) instead of pressing the dialog's default button.
    /// </summary>
    public class CustomComboBox : ComboBox
    {
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Enter && Parent != null && !DroppedDown)
            {
                Parent.Focus();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == (int)enumWinMsg.WM_GETDLGCODE)
                m.Result = (IntPtr)(m.Result.ToInt32() | (int)(enumDialogCodes.DLGC_WANTARROWS | enumDialogCodes.DLGC_WANTCHARS));
        }
    }
}
