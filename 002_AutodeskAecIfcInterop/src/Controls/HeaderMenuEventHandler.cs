/*
 * Declares HeaderMenuEventHandler, a void delegate taking a sender and WinForms MouseEventArgs.
 */
using System.Windows.Forms;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public delegate void HeaderMenuEventHandler(object sender, MouseEventArgs e);
}
