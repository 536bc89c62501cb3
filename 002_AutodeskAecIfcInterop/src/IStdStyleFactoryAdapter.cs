/*
 * Extends IStyleFactoryAdapter with CreateAcadStdStyle, which returns the ObjectId of the style it
 * creates.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface IStdStyleFactoryAdapter:IStyleFactoryAdapter
    {
   
        ObjectId CreateAcadStdStyle();

    }
}
