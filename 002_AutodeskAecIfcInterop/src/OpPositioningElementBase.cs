using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the positioning elements (IfcPositioningElement: grids and the like). They are placed in the
    /// project rather than in a storey: on import the project keeps them (OpProject.AddPositioningElement),
    /// builds them in the imported file and disposes them with itself.
    /// </summary>
    public abstract class OpPositioningElementBase : OpProductBase
    {
        protected OpPositioningElementBase(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        protected OpPositioningElementBase(FwProductBase obj)
            : base(obj)
        {
        }

        protected OpPositioningElementBase(AecIfcCacheNode cacheNode)
            : base(cacheNode)
        {
        }
    }
}
