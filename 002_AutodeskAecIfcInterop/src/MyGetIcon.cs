/*
 * Declares a delegate that returns an Icon for an RXClass.
 */
using System.Drawing;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop
{
    public delegate Icon MyGetIcon(RXClass rxClass);
}
