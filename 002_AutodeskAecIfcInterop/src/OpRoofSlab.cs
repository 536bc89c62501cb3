/*
 * Exports an AEC roof slab as an IFC slab of type ROOF, and on import creates the AEC roof slab
 * that the slab import then shapes. Export runs as a callback inside OpUtils.RunExportOrImport in
 * two transactions. The first reads the slab and fills the Fw object with placement, body, style,
 * materials, attributes, property sets and layer. The presentation is set and the object
 * optionally generated between them, and the second exports the fascias and soffits. The class
 * passes itself to the style controller as the IStyleFactoryAdapter whose CreateFwStyle builds the
 * IFC slab type.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC roof slab exported as IfcSlab of type ROOF with its fascias and soffits; imported as an AEC roof slab
    /// </summary>
    internal class OpRoofSlab : OpSlab, IStyleFactoryAdapter
    {
        /// <summary>
        /// Export constructor: the transformation is multiplied in front of the slab's own GeoEcs
        /// when the placement is computed.
        /// </summary>
        public OpRoofSlab(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        /// <summary>
        /// Import constructor around an IFC product already read.
        /// </summary>
        public OpRoofSlab(FwProductBase obj)
            : base(obj)
        {
        }

        #region ----- Export -----
        public override void Export(bool generateFwObject)
        {
            // FwObject is assigned before the transaction opens, so the placement, geometry, style
            // and layer steps below all write into this new roof slab.
            OpUtils.RunExportOrImport(this, true, AbortOperation, () =>
            {
                string elementName = GetNameFromAECObject(AecIfcInteropCommon.ROOFSLAB);
                string elementGUID = GetGUIDFromAECObject();
                FwRoofSlab fwRoofSlab = new FwRoofSlab(ref elementGUID, ref elementName);
                fwRoofSlab.Description = GetDescriptionFromAECObject();
                fwRoofSlab.ObjectType = GetIfcObjectTypeFromAECObject();
                fwRoofSlab.SlabInstanceType = enumSlabInstanceType.ROOF;
                // The container's Fw object is cast with as, so a container whose Fw object is no
                // spatial element leaves Container unset here.
                fwRoofSlab.Container = Container.FwObject as FwSpatialElementBase;
                FwObject = fwRoofSlab;

                TransactionManager transactionManager = AcadObjectId.Database.TransactionManager;
                using (Transaction transaction = transactionManager.StartTransaction())
                {
                    RoofSlab aecRoofSlab = transactionManager.GetObject(AcadObjectId, OpenMode.ForRead) as RoofSlab;
                    fwRoofSlab.BaseThickness = aecRoofSlab.BaseThickness;

                    // Placement and body relative to it, from the display representation
                    Matrix3d geoTransform = m_transformation * aecRoofSlab.GeoEcs;
                    FwCoordinate relPlacement = OpUtils.AcadCoord3dToFwCoord(geoTransform.CoordinateSystem3d);
                    FwProductBase parent = Container.FwObject as FwProductBase;
                    FwObject.Placement = new FwPlacement(ref relPlacement, ref parent);

                    // The body comes from the configured display representation set, relative to
                    // relPlacement; an empty result aborts with an FwException that names the
                    // object id.
                    IList<FwGeometry> body = CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, relPlacement);
                    if (body.Count == 0)
                    {
                        throw new FwException(string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId));
                    }
                    FwRepresentation repr = new FwRepresentation("Body");
                    repr.GeometryList = body;
                    // GeoRep is replaced, not appended to, so the object ends with the single
                    // "Body" representation.
                    FwObject.GeoRep = new List<FwRepresentation>();
                    FwObject.GeoRep.Add(repr);

                    // The key combines the style id with the slab, and this object is passed so
                    // the controller can call back into CreateFwStyle.
                    OpKeySlabStyleExport roofSlabStyleKey = new OpKeySlabStyleExport(aecRoofSlab.StyleId, aecRoofSlab);
                    FwObject.Style = OpStyleController.GetInstance().GetFwStyle(roofSlabStyleKey, this);
                    GenerateMaterials(aecRoofSlab);

                    ExportAttributes(IfcAttributePPSetString(), aecRoofSlab, FwObject);
                    OpPropertySetsExporter psetExporter = new OpPropertySetsExporter(aecRoofSlab, FwObject);
                    psetExporter.Export();
                    FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(aecRoofSlab.LayerId, this);
                    transaction.Commit();
                }

                // Set after the first transaction commits and before the optional Generate call.
                FwObject.ObjectPresentation = GetPresentation();
                if (generateFwObject)
                {
                    FwObject.Generate();
                }

                // Fascias and soffits get their own transaction and receive the same
                // generateFwObject flag, after the roof slab itself has been handled.
                using (Transaction transaction = transactionManager.StartTransaction())
                {
                    RoofSlab aecRoofSlab = transactionManager.GetObject(AcadObjectId, OpenMode.ForRead) as RoofSlab;
                    GenerateFasciaAndSoffit(aecRoofSlab, generateFwObject);
                    transaction.Commit();
                }
            });
        }

        /// <summary>
        /// Materials of the components of the roof slab style
        /// </summary>
        private void GenerateMaterials(RoofSlab aecRoofSlab)
        {
            // StyleId.GetObject opens the style through the caller's running transaction. A style
            // that is not a roof slab style leaves MaterialComponents untouched, as do zero
            // components. One component gives a single material, and for example three components
            // give a material list of three in component order.
            RoofSlabStyle roofSlabStyle = aecRoofSlab.StyleId.GetObject(OpenMode.ForRead) as RoofSlabStyle;
            if (roofSlabStyle == null)
            {
                return;
            }

            IList<FwMaterial> materials = new List<FwMaterial>();
            foreach (SlabStyleComponent component in roofSlabStyle.Components)
            {
                materials.Add(OpMaterialDefinitionController.GetInstance().GetMaterial(component.MaterialId, component.Name));
            }
            if (materials.Count == 1)
            {
                FwObject.MaterialComponents = new FwMaterialSelect(materials[0]);
            }
            else if (materials.Count > 1)
            {
                FwObject.MaterialComponents = new FwMaterialSelect(new FwMaterialList(materials));
            }
        }

        /// <summary>
        /// Opens its own transaction on the working database and returns ObjectId.Null when the
        /// object is not a roof slab.
        /// </summary>
        public override ObjectId GetStyleId()
        {
            ObjectId styleId = ObjectId.Null;
            TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                RoofSlab aecRoofSlab = tm.GetObject(AcadObjectId, OpenMode.ForRead) as RoofSlab;
                if (null != aecRoofSlab)
                {
                    styleId = aecRoofSlab.StyleId;
                }
                trx.Commit();
            }
            return styleId;
        }

        /// <summary>
        /// IFC slab type of the roof slab style
        /// </summary>
        public new FwStyleBase CreateFwStyle()
        {
            // GetObject uses the top transaction, so this relies on one being open, as it is
            // inside Export's first transaction.
            RoofSlab aecRoofSlab = AcadObjectId.GetObject(OpenMode.ForRead) as RoofSlab;
            RoofSlabStyle roofSlabStyle = aecRoofSlab.StyleId.GetObject(OpenMode.ForRead) as RoofSlabStyle;
            if (roofSlabStyle == null)
            {
                return null;
            }

            // The slab type is always NOTDEFINED; name, description, keynote and the space
            // boundary flag come from the general style info.
            enumSlabType slabType = enumSlabType.NOTDEFINED;
            OpGeneralStyleInfo info = GetGeneralStyleInfo<RoofSlabStyle>(roofSlabStyle);
            string typeName = info.Name;
            FwSlabStyle slabByType = new FwSlabStyle(ref typeName, ref slabType);
            slabByType.Description = info.Description;
            slabByType.KeyNote = info.Keynote;
            slabByType.IsBoundaryForAutomaticSpaces = info.IsBoundaryForAutomaticSpaces;

            // Style attributes are read under the inherited slab type property set name, then the
            // style's own property sets are exported onto the new type.
            ExportStyleAttributes(s_propIfcSlabType, roofSlabStyle, slabByType);
            OpStylePropertySetsExporter psetExporter = new OpStylePropertySetsExporter(aecRoofSlab, slabByType);
            psetExporter.Export();
            return slabByType;
        }
        #endregion

        #region ----- Import -----
        /// <summary>
        /// Creates the AEC roof slab that the import of the slab then shapes; it keeps the standard roof slab style,
        /// as the imported style is a slab style
        /// </summary>
        protected override void CreateSlab(ref ObjectId slabStyleId)
        {
            // The roof slab gets the database defaults, then the standard settings, the import
            // description and a unit base curve from the origin to (1,0,0) with Z up. The style id
            // parameter is neither read nor changed here. AddNewlyCreatedDBObject lets the
            // transaction commit the appended entity, whose id becomes AcadObjectId.
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trx = tm.StartTransaction())
            {
                BlockTable acBlkTbl = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);

                RoofSlab roofSlab = new RoofSlab();
                roofSlab.SetDatabaseDefaults(db);
                roofSlab.SetToStandard(db);
                roofSlab.Description = GetImportDescription();
                roofSlab.SetBaseCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Vector3d(0, 0, 1));
                AcadObjectId = acBlkTblRec.AppendEntity(roofSlab);
                tm.AddNewlyCreatedDBObject(roofSlab, true);
                trx.Commit();
            }
        }
        #endregion
    }
}
