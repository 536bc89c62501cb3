/*
 * Gives a brace member the IFC class, attribute set name, default label and block counter that the
 * shared element export and import of its base classes need. The base classes do the placement,
 * body, property sets and layer, and call back into these members.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC structural member of any other member (brace), exported as IfcMember
    /// </summary>
    internal class OpMember : OpStructuralMember
    {
        /// <summary>
        /// Name of the attribute set read on export and written on import. It matches the IFC class
        /// that the member is created as.
        /// </summary>
        public static readonly string s_propIfcMember = "IfcMember";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcMember;
        }

        public OpMember(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpMember(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.MEMBER; }
        }

        protected override kCounterType ElementCounterType
        {
            // Imported members are named with the brace counter.
            get { return kCounterType.OpBrace; }
        }

        /// <summary>
        /// The entity is not read here, so the FwMember carries only the GUID and name handed in.
        /// </summary>
        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            return new FwMember(ref guid, ref name);
        }
    }
}
