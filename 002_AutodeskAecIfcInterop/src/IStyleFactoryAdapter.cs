/*
 * Extends IValidateStyle with creation of a FwStyleBase, a standard FwStyleBase, and an Acad style
 * returned as ObjectId.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface IStyleFactoryAdapter:IValidateStyle
    {
        FwStyleBase CreateFwStyle();
        FwStyleBase CreateStandardFwStyle();
        ObjectId CreateAcadStyle();
    }
}
