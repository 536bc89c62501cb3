/*
 * Exports an AEC space as an IFC space whose aggregation parent is its container's Fw object,
 * reading attributes from the "IfcSpace" property set. On import the space body becomes a
 * multi-view block, and its counter type is OpProxy.
 */
using Autodesk.AutoCAD.DatabaseServices;
using MultiViewBlockReference = Autodesk.Aec.DatabaseServices.MultiViewBlockReference;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC space exported as IfcSpace, contained in the storey of its drawing
    /// </summary>
    internal class OpSpace : OpElementBase
    {
        public static readonly string s_propIfcSpace = "IfcSpace";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcSpace;
        }

        public OpSpace(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpSpace(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.SPACE; }
        }

        protected override kCounterType ElementCounterType
        {
            // The proxy counter is used rather than a space-specific one.
            get { return kCounterType.OpProxy; }
        }

        /// <summary>
        /// A space is no element: its body is imported from the space itself
        /// </summary>
        protected override void ImportGeometryAsMVBlock()
        {
            // The importer is disposed once its block id has been taken. The block reference is
            // then reopened for write to receive the import name as its description, all in one
            // transaction.
            TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                using (OpMvBlockImporter opMvBlockImporter = new OpMvBlockImporter(FwObject, CounterType))
                {
                    opMvBlockImporter.CreateMvBlock();
                    AcadObjectId = opMvBlockImporter.AcadObjectId;
                }

                MultiViewBlockReference acadMVBlockReference = tr.GetObject(AcadObjectId, OpenMode.ForWrite) as MultiViewBlockReference;
                acadMVBlockReference.Description = GetImportName();
                tr.Commit();
            }
        }

        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            FwSpace space = new FwSpace(ref guid, ref name);
            // Without a container the space has no aggregation parent.
            if (Container != null)
            {
                space.AggregationParent = Container.FwObject;
            }
            return space;
        }
    }
}
