/*
 * Exports an AEC stair as an IFC stair. Attributes come from the "IfcStair" property set, and the
 * OpStair counter numbers imported stairs.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC stair exported as IfcStair (a stair with treads at its ends or with other components than stringers)
    /// </summary>
    internal class OpStair : OpElementBase
    {
        public static readonly string s_propIfcStair = "IfcStair";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcStair;
        }

        public OpStair(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpStair(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.STAIR; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpStair; }
        }

        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            // The shape type is always NOTDEFINED; it is passed by ref as the FwStair constructor
            // takes it.
            enumStairShapeType stairType = enumStairShapeType.NOTDEFINED;
            return new FwStair(ref guid, ref name, ref stairType);
        }
    }
}
