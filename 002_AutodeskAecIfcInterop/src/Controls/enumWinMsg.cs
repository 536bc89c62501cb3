/*
 * Win32 window message identifiers kept as named enum values with their standard numeric codes.
 */
namespace Autodesk.Aec.Ifc.Interop.Controls
{
    public enum enumWinMsg
    {
        WM_GETDLGCODE = 0x0087,
        WM_SETREDRAW = 0x000B,
        WM_CANCELMODE = 0x001F,
        WM_NOTIFY = 0x004E,
        WM_KEYDOWN = 0x0100,
        WM_KEYUP = 0x0101,
        WM_CHAR = 0x0102,
        WM_SYSKEYDOWN = 0x0104,
        WM_SYSKEYUP = 0x0105,
        WM_COMMAND = 0x0111,
        WM_MENUCHAR = 0x0120,
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_MOUSELAST = 0x020A,
        WM_USER = 0x0400,
        /// <summary>
        /// Derived from WM_USER: 0x0400 + 0x1C00 = 0x2000, so it sits above the WM_USER range
        /// start.
        /// </summary>
        WM_REFLECT = WM_USER + 0x1C00
    }
}
