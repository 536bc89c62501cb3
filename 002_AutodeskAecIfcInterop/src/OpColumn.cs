/*
 * Gives a column the IFC class, attribute set name, default label and block counter that the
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
    /// AEC structural member of a column, exported as IfcColumn
    /// </summary>
    internal class OpColumn : OpStructuralMember
    {
        /// <summary>
        /// Name of the attribute set read on export and written on import. It matches the IFC class
        /// that the column is created as.
        /// </summary>
        public static readonly string s_propIfcColumn = "IfcColumn";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcColumn;
        }

        public OpColumn(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpColumn(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.COLUMN; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpColumn; }
        }

        /// <summary>
        /// The entity is not read here, so the FwColumn carries only the GUID and name handed in.
        /// </summary>
        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            return new FwColumn(ref guid, ref name);
        }
    }
}
