/*
 * Exports an AEC object as an IfcRamp. It supplies the element base with the label, the counter
 * type and the name of the attribute property set, and builds the framework ramp with its shape
 * type left at NOTDEFINED.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC stair exported as IfcRamp (a stair without treads at its ends and with stringers only)
    /// </summary>
    internal class OpRamp : OpElementBase
    {
        public static readonly string s_propIfcRamp = "IfcRamp";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcRamp;
        }

        public OpRamp(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpRamp(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.RAMP; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpRamp; }
        }

        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            // The shape type is not read from the drawing, so every ramp made here starts as
            // NOTDEFINED; the constructor takes it by reference.
            enumRampShapeType rampType = enumRampShapeType.NOTDEFINED;
            return new FwRamp(ref guid, ref name, ref rampType);
        }
    }
}
