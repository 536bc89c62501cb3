/*
 * Declares a delegate that returns a display name string for an RXClass.
 */
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop
{
    public delegate string MyGetDisplayName(RXClass rxClass);
}
