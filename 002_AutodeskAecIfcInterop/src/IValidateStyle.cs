/*
 * Contract that validates a FwStyleBase and returns an ObjectId, plus a parameterless ATF variant.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface IValidateStyle
    {
        ObjectId validateStyle(FwStyleBase style);
        ObjectId validateStyleATF();
    }
}
