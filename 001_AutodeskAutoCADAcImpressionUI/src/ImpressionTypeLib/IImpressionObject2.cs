/*
 * Binds by GUID to an existing COM interface whose one export call takes ExportOptions2 by value.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.AcImpressionUI.ImpressionTypeLib
{
    [ComImport, Guid("DE0563E5-4EC7-42CE-906C-08D3898EC0BC"), ComVisible(false)]
    public interface IImpressionObject2
    {
        void InvokeAction2([In] ExportOptions2 exportOptions);
    }
}
