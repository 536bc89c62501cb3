/*
 * Gives a beam the IFC class, attribute set name, default label and block counter that the shared
 * element export and import of its base classes need. The base classes do the placement, body,
 * property sets and layer, and call back into these members.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC structural member of a beam, exported as IfcBeam
    /// </summary>
    internal class OpBeam : OpStructuralMember
    {
        /// <summary>
        /// Name of the attribute set read on export and written on import. It matches the IFC class
        /// that the beam is created as.
        /// </summary>
        public static readonly string s_propIfcBeam = "IfcBeam";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcBeam;
        }

        public OpBeam(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpBeam(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.BEAM; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpBeam; }
        }

        /// <summary>
        /// The entity is not read here, so the FwBeam carries only the GUID and name handed in.
        /// </summary>
        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            return new FwBeam(ref guid, ref name);
        }
    }
}
