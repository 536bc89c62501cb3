using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Geo = Autodesk.Aec.DatabaseServices.Geo;
using AecEntity = Autodesk.Aec.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Base of the AEC objects that are exported with the body of their display representation
    /// (stairs, ramps, railings, roofs, spaces, structural members) and imported as multi-view blocks.
    /// The derived classes create their IFC object and add what is specific to them.
    /// </summary>
    internal abstract class OpElementBase : OpProductBase
    {
        #region Constructors
        protected OpElementBase(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        protected OpElementBase(FwProductBase obj)
            : base(obj)
        {
        }
        #endregion

        #region Abstract methods
        /// <summary>
        /// Creates the IFC object of the AEC entity with the given GUID and name
        /// </summary>
        protected abstract FwProductBase CreateFwObject(Entity entity, string guid, string name);

        /// <summary>
        /// Localized label of the class, the default name of its objects
        /// </summary>
        protected abstract string ElementLabel { get; }

        /// <summary>
        /// Counter naming the blocks of the imported objects
        /// </summary>
        protected abstract kCounterType ElementCounterType { get; }

        /// <summary>
        /// Sets what is specific to the class on its IFC object, in the transaction of the export
        /// </summary>
        protected virtual void ExportSpecificData(Entity entity)
        {
        }
        #endregion

        public override ObjectId GetStyleId()
        {
            return OpUtils.ReadObject(AcadObjectId, (AecEntity entity) => entity.StyleId, ObjectId.Null);
        }

        #region Export
        public override void Export(bool generateFwObject)
        {
            OpUtils.RunExportOrImport(this, true, AbortOperation, () =>
            {
                string guid = GetGUIDFromAECObject();
                string name = GetNameFromAECObject(ElementLabel);

                TransactionManager tm = AcadObjectId.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
                    FwObject = CreateFwObject(entity, guid, name);
                    FwObject.Description = GetDescriptionFromAECObject();
                    FwObject.ObjectType = GetIfcObjectTypeFromAECObject();
                    FwElementBase fwElement = FwObject as FwElementBase;
                    if (fwElement != null && Container != null)
                    {
                        fwElement.Container = Container.FwObject as FwSpatialElementBase;
                    }

                    GeneratePlacementAndRepresentation(entity);
                    ExportSpecificData(entity);

                    ExportAttributes(IfcAttributePPSetString(), entity, FwObject);
                    OpPropertySetsExporter psetExporter = new OpPropertySetsExporter(entity, FwObject);
                    psetExporter.Export();
                    FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(entity.LayerId, this);

                    tr.Commit();
                }

                FwObject.ObjectPresentation = GetPresentation();
                if (generateFwObject)
                {
                    FwObject.Generate();
                }
            });
        }

        /// <summary>
        /// Places the object in its container and takes its body from its display representation, relative to that placement
        /// </summary>
        protected void GeneratePlacementAndRepresentation(Entity entity)
        {
            Geo geo = entity as Geo;
            Matrix3d placementMatrix = m_transformation * (geo != null ? geo.GeoEcs : entity.Ecs);
            FwCoordinate relPlacement = OpUtils.AcadCoord3dToFwCoord(placementMatrix.CoordinateSystem3d);
            FwProductBase parent = Container == null ? null : Container.FwObject as FwProductBase;
            FwObject.Placement = new FwPlacement(ref relPlacement, ref parent);

            IList<FwGeometry> body = CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, relPlacement);
            if (body == null || body.Count == 0)
            {
                throw new FwException(string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId));
            }

            FwRepresentation representation = new FwRepresentation("Body");
            representation.GeometryList = body;
            FwObject.GeoRep = new List<FwRepresentation>();
            FwObject.GeoRep.Add(representation);
        }
        #endregion

        #region Import
        public override void Import()
        {
            OpUtils.RunExportOrImport(this, false, AbortOperation, () =>
            {
                CounterType = ElementCounterType;
                if (!UseATF || !ImportGeometryAsMvBlockATF())
                {
                    FwObject.Retrieve();
                    PreImportValidation();
                    ImportGeometryAsMVBlock();
                }

                TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    Entity entity = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as Entity;
                    ImportAttributes(IfcAttributePPSetString(), entity, FwObject);
                    tr.Commit();
                }
                ImportProperties(FwObject, AcadObjectId);
                ImportLayer();
                SetPresentation();
            });
        }
        #endregion
    }
}
