/*
 * Flags enum where Single is zero and Range and Selective are separate bits, so both together give
 * 0x03.
 */
using System;

namespace Autodesk.Aec.Ifc.Interop.Controls
{
    [Flags]
    public enum enumMultiSelectMode
    {
        Single   = 0x00,
        Range    = 0x01,
        Selective= 0x02,
    }
}
