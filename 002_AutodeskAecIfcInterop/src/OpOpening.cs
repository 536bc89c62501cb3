/*
 * Exports AEC openings as IfcOpeningElement and imports them back as AEC openings. Two public
 * static helpers build the box-shaped void and its placement for a door, window or opening.
 * CreateRepresentation makes a rectangular extruded solid whose depth is a multiple of the wall
 * width, or of the object's own depth. It reports through mapped whether it succeeded.
 * CreatePlacement must be given that same flag: it places the void at the object only when mapped
 * is true, and otherwise at the host's own origin. Import reverses the export, sizing a new
 * opening from the extents of the IFC profile.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Opening = Autodesk.Aec.Arch.DatabaseServices.Opening;
using Wall = Autodesk.Aec.Arch.DatabaseServices.Wall;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC opening exported as IfcOpeningElement; also builds the openings that the doors, windows and
    /// openings make in their walls: a box of the width and height of the object through the wall
    /// </summary>
    internal class OpOpening : OpOpeningBase
    {
        public static readonly string s_propIfcOpeningElement = "IfcOpeningElement";

        // The void goes through the wall with a margin on both sides
        private static readonly double s_depthFactor = 8.0;

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcOpeningElement;
        }

        public OpOpening(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpOpening(FwOpening obj)
            : base(obj)
        {
        }

        protected override FwOpening GetFwOpening()
        {
            return FwObject as FwOpening;
        }

        protected override bool HasToBeFlipped()
        {
            return false;
        }

        #region Opening representation and placement
        /// <summary>
        /// Body of the opening made by a door, window or opening, in the coordinate system of the object
        /// </summary>
        public static FwRepresentation CreateRepresentation(Geo obj, ref bool mapped)
        {
            // With no wall, the box stays in the object's own coordinate system.
            return CreateRepresentation(obj, null, ref mapped);
        }

        /// <summary>
        /// Body of the opening made by a door, window or opening: in the coordinate system of the given wall,
        /// or of the object when there is none. mapped tells that it is a rectangular box.
        /// </summary>
        public static FwRepresentation CreateRepresentation(Geo obj, Wall wall, ref bool mapped)
        {
            // A null object, or a width or height of zero or less, returns null with mapped false.
            // The caller then adds no body, and CreatePlacement falls back to the host.
            if (obj == null)
            {
                mapped = false;
                return null;
            }

            double width = GetWidth(obj);
            double height = GetHeight(obj);
            if (width <= 0 || height <= 0)
            {
                mapped = false;
                return null;
            }

            Matrix3d position = GetPosition(obj);
            // Depth is eight times the wall's InstanceWidth, or eight times the object's Y extent
            // when there is no wall. For example, a wall 200 wide gives a depth of 1600.
            double depth = s_depthFactor * (wall != null ? wall.InstanceWidth : GetDepth(obj, position));
            // A depth of zero or less falls back to eight times the width. This happens, for
            // example, when GetDepth failed and returned 0.
            if (depth <= 0)
            {
                depth = s_depthFactor * width;
            }

            // The profile lies in the XZ plane of the object and is extruded through the wall along -Y
            Matrix3d profilePlane = new Matrix3d(new double[] { 1, 0, 0, width / 2.0,
                                                                0, 0, -1, depth / 2.0,
                                                                0, 1, 0, height / 2.0,
                                                                0, 0, 0, 1 });
            // Without a wall, the frame maps profile coordinates straight into object coordinates.
            // Its origin is at (width/2, depth/2, height/2), and its local Z axis points along -Y,
            // so the box runs from Y = depth/2 to Y = -depth/2.
            Matrix3d frame = profilePlane;
            if (wall != null)
            {
                // With a wall, the frame becomes the inverse of the wall's GeoEcs times the object
                // position times the profile plane. The box is then expressed in wall coordinates.
                frame = wall.GeoEcs.Inverse().PostMultiplyBy(position.PostMultiplyBy(profilePlane));
            }

            FwCoordinate profileCoord = new FwCoordinate(new FwPoint(0, 0), new FwVector(1, 0), new FwVector(0, 1));
            FwProfile profile = new FwRectangleProfile(enumProfileType.Area, profileCoord, width, height);
            // Extrudes along local +Z of the frame, which the profile plane has turned to object
            // -Y.
            FwExtrudedAreaSolid solid = new FwExtrudedAreaSolid(new FwVector(0, 0, depth), OpUtils.AcadCoord3dToFwCoord(frame.CoordinateSystem3d), profile);

            FwRepresentation representation = new FwRepresentation("Body");
            representation.GeometryList = new List<FwGeometry>();
            representation.GeometryList.Add(solid);
            // Set to true only on this successful path.
            mapped = true;
            return representation;
        }

        /// <summary>
        /// Placement of the opening made by a door, window or opening, relative to its host: at the position of the
        /// object when its body is in the object coordinate system (mapped), else at the host itself
        /// </summary>
        public static FwPlacement CreatePlacement(Geo obj, FwProductBase fwHost, Matrix3d transformation, OpWall opWall, bool mapped)
        {
            // An unmapped body keeps the identity placement, so it sits at the host's own origin.
            Matrix3d local = Matrix3d.Identity;
            if (mapped && obj != null)
            {
                Matrix3d hostMatrix = Matrix3d.Identity;
                // Opens the wall through ObjectId.GetObject, which uses the caller's top
                // transaction.
                Wall wall = opWall == null || !OpUtils.IsValidObjectId(opWall.AcadObjectId) ? null : opWall.AcadObjectId.GetObject(OpenMode.ForRead) as Wall;
                if (wall != null)
                {
                    // The host and the object are both moved by the same transformation, so it
                    // cancels. local then becomes the inverse of the wall's GeoEcs times the
                    // object position, which is the frame CreateRepresentation used with that
                    // wall.
                    hostMatrix = transformation.PostMultiplyBy(wall.GeoEcs);
                }
                else if (fwHost != null && fwHost.Placement != null)
                {
                    // With no wall, the host's absolute IFC placement is turned back into a
                    // matrix.
                    hostMatrix = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetAbsolutePlacement(fwHost.Placement));
                }
                // With neither a wall nor a host placement, hostMatrix stays identity. local is
                // then the object position after the transformation.
                local = hostMatrix.Inverse().PostMultiplyBy(transformation.PostMultiplyBy(GetPosition(obj)));
            }

            FwCoordinate localCoord = OpUtils.AcadCoord3dToFwCoord(local.CoordinateSystem3d);
            return new FwPlacement(ref localCoord, ref fwHost);
        }

        /// <summary>
        /// Extent of the object along the Y axis of its position
        /// </summary>
        private static double GetDepth(Geo obj, Matrix3d position)
        {
            // Transforms all eight corners of the world-aligned extents into object coordinates
            // and takes the span of their Y. For example, corners at local Y -100 and 100 give
            // 200. For a rotated object this span can be larger than the true thickness.
            try
            {
                Extents3d extents = obj.GeometricExtents;
                Matrix3d toLocal = position.Inverse();
                double minY = double.MaxValue, maxY = double.MinValue;
                foreach (double x in new double[] { extents.MinPoint.X, extents.MaxPoint.X })
                    foreach (double y in new double[] { extents.MinPoint.Y, extents.MaxPoint.Y })
                        foreach (double z in new double[] { extents.MinPoint.Z, extents.MaxPoint.Z })
                        {
                            double localY = new Point3d(x, y, z).TransformBy(toLocal).Y;
                            minY = Math.Min(minY, localY);
                            maxY = Math.Max(maxY, localY);
                        }
                return maxY - minY;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // AutoCAD errors, such as an object without extents, return 0.
                // CreateRepresentation then uses its width fallback.
                return 0.0;
            }
        }
        #endregion

        #region Export
        public override void Export(bool generateFwObject)
        {
            OpUtils.RunExportOrImport(this, true, AbortOperation, () =>
            {
                string guid = GetGUIDFromAECObject();
                // An opening without an IFC name is named after the localized opening label.
                string name = GetNameFromAECObject(AecIfcInteropCommon.OPENING);
                FwOpening fwOpening = new FwOpening(ref guid, ref name);
                fwOpening.Description = GetDescriptionFromAECObject();
                fwOpening.ObjectType = GetIfcObjectTypeFromAECObject();
                FwObject = fwOpening;

                TransactionManager tm = AcadObjectId.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    Opening aecOpening = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Opening;

                    bool mapped = false;
                    // No wall is given here, so the body is built in the opening's own
                    // coordinates.
                    FwRepresentation representation = CreateRepresentation(aecOpening, ref mapped);
                    fwOpening.GeoRep = new List<FwRepresentation>();
                    if (representation != null)
                    {
                        fwOpening.GeoRep.Add(representation);
                    }

                    FwProductBase parent = Container == null ? null : Container.FwObject as FwProductBase;
                    // No wall is given here, so a mapped placement is taken against the
                    // container's absolute IFC placement. An unmapped one sits at the container's
                    // origin.
                    fwOpening.Placement = CreatePlacement(aecOpening, parent, m_transformation, null, mapped);

                    // Attributes, property sets and layer are read while the transaction still
                    // holds the opening open.
                    ExportAttributes(s_propIfcOpeningElement, aecOpening, FwObject);
                    OpPropertySetsExporter psetExporter = new OpPropertySetsExporter(aecOpening, FwObject);
                    psetExporter.Export();
                    FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(aecOpening.LayerId, this);
                    tr.Commit();
                }

                if (generateFwObject)
                {
                    FwObject.Generate();
                }
            });
        }
        #endregion

        #region Import
        /// <summary>
        /// Creates an AEC opening of the extents of the opening profile at the placement of the IFC opening
        /// </summary>
        public override void Import()
        {
            OpUtils.RunExportOrImport(this, false, AbortOperation, () =>
            {
                // Retrieve runs only when there is an IFC object.
                if (FwObject != null)
                {
                    FwObject.Retrieve();
                }

                Profile profile = GetOpeningProfile();
                // Without a profile there is nothing to size the opening from, so the import stops
                // with an FwException.
                if (profile == null)
                {
                    throw new FwException(AecIfcInteropCommon.MSG_ERR_NO_REPRESENTATION);
                }
                Point2d low, high;
                // Width and height are the absolute spans of the profile's 2D extents. For
                // example, low (-450, 0) and high (450, 2100) give an opening 900 wide and 2100
                // high.
                profile.Extent(out low, out high);

                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    BlockTable bt = tm.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    Opening aecOpening = new Opening();
                    // Standard style and database defaults are set first, so the description, size
                    // and placement below override them.
                    aecOpening.SetToStandard(db);
                    aecOpening.SetDatabaseDefaults(db);
                    aecOpening.Description = GetImportDescription();
                    aecOpening.Width = Math.Abs(high.X - low.X);
                    aecOpening.Height = Math.Abs(high.Y - low.Y);
                    aecOpening.GeoEcs = GetImportPlacement();

                    // The id returned by AppendEntity is kept in AcadObjectId for the attribute,
                    // property and layer steps that follow.
                    AcadObjectId = btr.AppendEntity(aecOpening);
                    tm.AddNewlyCreatedDBObject(aecOpening, true);
                    tr.Commit();
                }

                // A second transaction reopens the committed opening for write to apply the IFC
                // attributes.
                using (Transaction tr = tm.StartTransaction())
                {
                    Entity item = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as Entity;
                    ImportAttributes(s_propIfcOpeningElement, item, FwObject);
                    tr.Commit();
                }
                // Properties and layer are imported through the stored id, after both transactions
                // are committed.
                ImportProperties(FwObject, AcadObjectId);
                ImportLayer();
            });
        }
        #endregion
    }
}
