/*
 * Looks up an icon and a display name for an AutoCAD runtime class, but only for 3D solids and
 * block references, with InteropUtils supplying both. Any other class gets a null icon and an
 * empty name.
 */
using Autodesk.Aec.Ifc.Customized;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using System.Drawing;

namespace Autodesk.Aec.Ifc.Interop.res
{
    public class OpResUtils
    {
        public static Icon GetIconForType(RXClass rxClass)
        {
            Icon icon = null;
            // Only an exact class match counts here; a derived class falls through and gets null.
            if (rxClass == RXObject.GetClass(typeof(Solid3d)))
            {
                icon = InteropUtils.GetIconForObject(rxClass);
            }
            else if (rxClass == RXObject.GetClass(typeof(BlockReference)))
            {
                icon = InteropUtils.GetIconForObject(rxClass);
            }
            return icon;
        }

        public static string GetDisplayNameForType(RXClass rxClass)
        {
            // Starts as empty rather than null, so unsupported classes still return a usable
            // string.
            string value = string.Empty;
            if (rxClass == RXObject.GetClass(typeof(Solid3d)))
            {
                value = InteropUtils.GetDisplayNameForObject(rxClass);
            }
            else if (rxClass == RXObject.GetClass(typeof(BlockReference)))
            {
                value = InteropUtils.GetDisplayNameForObject(rxClass);
            }
            return value;
        }
    }
}
