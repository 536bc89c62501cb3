/*
 * Declares ItemMenuEventHandler, a void delegate taking a sender and WinForms MouseEventArgs.
 */
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public delegate void ItemMenuEventHandler(object sender, MouseEventArgs e);
}
