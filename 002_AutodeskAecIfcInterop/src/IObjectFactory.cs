/*
 * Contract for a registrable factory that turns a drawing object, given by ObjectId, transform,
 * transaction manager and spatial container, or a framework object, into an OpObjectBase, and
 * tests whether an id can be handled.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public interface IObjectFactory:IRegistable
    {
        OpObjectBase CreateObject(ObjectId id, Matrix3d transformation, TransactionManager tm, OpSpatialContainerBase container);
        OpObjectBase CreateObject(ObjectId id,Matrix3d transformation,TransactionManager tm,bool alwaysReturnObject,OpSpatialContainerBase container);
        OpObjectBase CreateObject(FwObjectBase fwObj);

        bool CanObjectBeHandled(ObjectId id,TransactionManager tm);

        /// <summary>
        /// Because ids is passed by ref, Sort may replace the caller's collection instance, not
        /// only reorder its contents.
        /// </summary>
        void Sort(ref ObjectIdCollection ids,TransactionManager tm);
    }
}
