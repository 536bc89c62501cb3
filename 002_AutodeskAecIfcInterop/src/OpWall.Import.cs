/*
 * Imports one IFC wall into the AutoCAD drawing as an AEC Wall. It creates the wall, then fills it
 * in over several transactions: dimensions, baseline, placement, clipping modifiers,
 * building-element parts, nested objects, attributes, layer and presentation. Each step takes one
 * of two geometry paths, ATF or QUALENIX, chosen by UseATF. ATF steps can turn UseATF off partway
 * through, so every later step falls back to QUALENIX. The helpers derive the wall's baseline from
 * the IFC axis (a line segment, an arc of a circle, or a trimmed ray). They also derive floor and
 * roof cut lines from the height and extrusion direction of the body solid.
 */
namespace Autodesk.Aec.Ifc.Interop
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Autodesk.Aec.DatabaseServices;
    using Autodesk.Aec.Arch.DatabaseServices;
    using Autodesk.Aec.Geometry;
    using Autodesk.Aec.PropertyData.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Autodesk.Aec.Ifc.FrameWork;
    using Autodesk.Aec.Ifc.Interop.Controllers;
    using Autodesk.Aec.Ifc.Common;

    internal partial class OpWall :
        OpProductBase,
        IStyleFactoryAdapter,
        IValidateStyle,
        IStdStyleFactoryAdapter,
        IStyleFingerprintAdapter
    {
        /// <summary>
        /// Runs the whole import for one wall. Each transaction reopens the wall through
        /// AcadObjectId, so the id saved in the first transaction must be set before anything else
        /// runs. Some failures abort the whole controller; any other exception deletes only this
        /// wall.
        /// </summary>
        public override void Import()
        {
            // A stopped controller means the user or an earlier error ended the run, so nothing is
            // created for this wall.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Snapshot of the warning count. The finally block compares against it to add one
            // summary warning for this wall if any step logged a new warning.
            Int32 messageCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                Database acDb = HostApplicationServices.WorkingDatabase;
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = acDb.TransactionManager;

                using (Transaction myT = tm.StartTransaction())
                {
                    BlockTable acBlkTbl = (BlockTable)tm.GetObject(acDb.BlockTableId, OpenMode.ForRead, false);
                    // Model space is opened for write only in this first transaction, because this
                    // is the only place an entity is appended.
                    using (BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false))
                    {
                        Autodesk.Aec.Arch.DatabaseServices.Wall acWall = new Autodesk.Aec.Arch.DatabaseServices.Wall();
                        // Standard settings and database defaults are applied before the wall is
                        // appended, so it enters the drawing fully initialised.
                        acWall.SetToStandard(acDb);
                        acWall.SetDatabaseDefaults(acDb);
                        // Add the new object to the block table record and the transaction
                        ObjectId id = acBlkTblRec.AppendEntity(acWall);
                        // This id is the only handle the later transactions and helpers use to
                        // reach the wall.
                        AcadObjectId = id;
                        tm.AddNewlyCreatedDBObject(acWall, true);
                    }
                    myT.Commit();
                }

                // Runs after the first commit, so validation and the standard-case test see a wall
                // that is already in the database.
                FwObject.Retrieve();
                PreImportValidation();
                // Computed once here and reused for style creation, geometry, clipping and
                // attribute selection, so every step agrees on which IFC entity type is being
                // handled.
                bool isWallStandardCase = IsWallStandardCase();

                using (Transaction myT = tm.StartTransaction())
                {
                    BlockTable acBlkTbl = (BlockTable)tm.GetObject(acDb.BlockTableId, OpenMode.ForRead, false);
                    using (BlockTableRecord acBlkTblRec = (BlockTableRecord)tm.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead, false))
                    {
                        Autodesk.Aec.Arch.DatabaseServices.Wall acWall = (Autodesk.Aec.Arch.DatabaseServices.Wall)tm.GetObject(AcadObjectId, OpenMode.ForWrite, false);
                        acWall.Description = GetImportDescription();
                        CreateWallStyle(acWall, isWallStandardCase);
                    }
                    myT.Commit();
                }

                IList<OpCustomGeometry> geometryList = new List<OpCustomGeometry>();
                using (Transaction myT = tm.StartTransaction())
                {
                    Autodesk.Aec.Arch.DatabaseServices.Wall acWall = (Autodesk.Aec.Arch.DatabaseServices.Wall)tm.GetObject(AcadObjectId, OpenMode.ForWrite, false);

                    // Dimensions are assigned before the baseline and body are built, because
                    // CreateWallSC reads BaseHeight and InstanceWidth afterwards.
                    AssignWallDimentions(acWall);

                    // A standard-case wall is rebuilt from its axis and extrusion. Any other wall
                    // gets its shape from body-modifier geometry, which is collected in
                    // geometryList and applied later.
                    if (isWallStandardCase)
                    {
                        CreateWallSC(acWall);
                    }
                    else
                    {
                        CreateWallBodyModifier(acWall, ref geometryList);
                    }

                    // The geometry above is built in the wall's local coordinates, so the
                    // placement matrix is applied only after the baseline and cut lines exist.
                    Matrix3d placement = ObjectTransformation();
                    acWall.TransformBy(placement);

                    // Clipping modifiers are derived only for standard-case walls. Their geometry
                    // goes into the same list that ApplyModifiers consumes later.
                    if (isWallStandardCase)
                    {
                        if (UseATF)
                        {
                            CreateClippingModifiersATF(ref geometryList);
                        }
                        else
                        {
                            CreateClippingModifiersQUALENIX(ref geometryList, acWall);
                        }
                    }

                    if (UseATF)
                    {
                        try
                        {
                            // ATF parts are gathered into a separate list and merged only after
                            // the call succeeds. Parts from a failed ATF attempt therefore never
                            // reach geometryList.
                            IList<OpCustomGeometry> atfGeometrylist = new List<OpCustomGeometry>();
                            ImportBuildingElementPartsATF(ref atfGeometrylist);
                            foreach (OpCustomGeometry k in atfGeometrylist)
                            {
                                geometryList.Add(k);
                            }
                        }
                        catch (System.Exception atfEx)
                        {
                            // Turning UseATF off here switches every remaining step of this
                            // import, and of later calls on this object, to the QUALENIX path.
                            UseATF = false;
                            AecAtfLogger.LogException(atfEx, "Wall processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(FwObject));
                        }
                    }

                    // Also runs right after an ATF failure in the block above, so the parts are
                    // still imported by the fallback path.
                    if (!UseATF)
                    {
                        ImportBuildingElementPartsQUALENIX(ref geometryList);
                    }

                    myT.Commit();
                }

                using (Transaction myT = tm.StartTransaction())
                {
                    Autodesk.Aec.Arch.DatabaseServices.Wall aecWall = (Autodesk.Aec.Arch.DatabaseServices.Wall)tm.GetObject(AcadObjectId, OpenMode.ForWrite, false);

                    if (UseATF)
                    {
                        // Nested objects are imported in their own transaction after the part
                        // geometry has been committed. They can add further entries to
                        // geometryList.
                        ImportNestedObjectsATF(aecWall, ref geometryList);
                    }
                    else
                    {
                        ImportNestedObjectsQUALENIX(aecWall, ref geometryList);
                    }

                    myT.Commit();
                }

                using (Transaction myT = tm.StartTransaction())
                {
                    Autodesk.Aec.Arch.DatabaseServices.Wall aecWall = (Autodesk.Aec.Arch.DatabaseServices.Wall)tm.GetObject(AcadObjectId, OpenMode.ForWrite, false);

                    // ApplyModifiers is the last consumer of geometryList. The list is disposed
                    // immediately after, so nothing that follows may read it.
                    ApplyModifiers(aecWall, ref geometryList);
                    // all geometry has been used by modifiers, so dispose
                    OpModifierHelper.DisposeCustomGeometry(ref geometryList);

                    // Import all IFC attributes into the aec objects
                    FwWall fwWall = FwObject as FwWall;
                    // The attribute set matches the IFC entity type detected earlier:
                    // IfcWallStandardCase or plain IfcWall.
                    if (isWallStandardCase)
                    {
                        ImportAttributes(s_propIfcWallStandardCase,
                            aecWall, fwWall);
                    }
                    else
                    {
                        ImportAttributes(s_propIfcWall,
                            aecWall, fwWall);
                    }

                    //import the extended information for customer using apis
                    ImportProperties(FwObject, AcadObjectId);

                    myT.Commit();
                }

                // Layer and presentation are set after all transactions have committed, so they
                // act on the finished wall.
                ImportLayer();
                SetPresentation();

                if (UseATF)
                {
                    // Success is logged for ATF only if UseATF is still true, which means no step
                    // fell back to QUALENIX.
                    OpAtfUtils.LogSuccessAtfTranslation(ATFCacheNode);
                }
            }
            catch (IOException ioEx)
            {
                OpLogger.LogAppException(this, ioEx);
                // I/O, out-of-memory and external (native) errors abort the whole operation with a
                // matching sub-state, rather than just dropping this wall.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException oomEx)
            {
                OpLogger.LogAppException(this, oomEx);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (ExternalException aceEx)
            {
                OpLogger.LogAppException(this, aceEx);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (System.Exception ex)
            {
                OpLogger.LogAppException(this, ex);
                string err = string.Empty;
                // FwException is raised by this code itself, for example when an object has no
                // placement. It gets a different message from other runtime errors. Both messages
                // carry the IFC line number.
                if (ex is FwException)
                {
                    err = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpWall", FwObject.GetOdIfcLineNumber());
                }
                else
                {
                    err = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpWall", FwObject.GetOdIfcLineNumber());
                }
                err = err + Environment.NewLine;
                OpLogger.LogAppError(this, err);
                // The partially built wall is deleted and the id cleared, so no later code treats
                // this wall as imported.
                RemoveObject();
                AcadObjectId = ObjectId.Null;
            }
            finally
            {
                // Runs on success and on failure alike. The summary warning appears only if the
                // count changed since the snapshot taken at the start.
                if (messageCount != AppLogger.GetMessageStackWarningCount())
                {
                    string err = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "OpWall", FwObject.GetOdIfcLineNumber());
                    err = err + Environment.NewLine;
                    OpLogger.LogAppWarning(this, err);
                }

                // The half-space extent set during this import, for example by SetObjectExtend in
                // CreateWallSC, is reset so the next object starts from the default.
                OpGeometryFactory.GetInstance().ResetHalfSpaceExtend();
            }
        }

        /// <summary>
        /// Picks the two presentations handed to the ATF or QUALENIX presentation setter. For a
        /// wall that is not standard-case, a missing first presentation is replaced by the material
        /// presentation. Standard-case walls pass a missing one through as null.
        /// </summary>
        protected override void SetPresentation()
        {
            bool isWallStandardCase = IsWallStandardCase();

            if (UseATF)
            {
                AecIfcRenderStyleData materialPresentation = ATFCacheNode.GetObjectPresentation(false);
                AecIfcRenderStyleData objectPresentation = ATFCacheNode.GetMaterialPresentation();
                if (materialPresentation == null && !isWallStandardCase)
                {
                    materialPresentation = objectPresentation;
                }

                SetPresentationATF(materialPresentation, objectPresentation);
            }
            else
            {
                FwGeneralPresentation materialPresentation = FwObject.ObjectPresentation;
                if (materialPresentation == null && !isWallStandardCase)
                {
                    materialPresentation = FwObject.MaterialPresentation;
                }

                SetPresentationQUALENIX(materialPresentation, FwObject.MaterialPresentation);
            }
        }

        /// <summary>
        /// Returns the wall's placement relative to the current container, as an AutoCAD matrix. On
        /// the ATF path the placement comes straight from GetImportPlacement.
        /// </summary>
        public Matrix3d ObjectTransformation()
        {
            if (UseATF)
            {
                return GetImportPlacement();
            }

            FwObjectPlacement localplacement = FwObject.Placement;
            // Find placement from ADT children
            // Floorlines/festturelines can be used as children of wall but don't have placement
            if (localplacement == null)
            {
                // A wall with no placement of its own borrows the first placement found among its
                // aggregation children of product type. Children without a placement are skipped.
                foreach (FwObjectBase child in FwObject.AggregationChildren)
                {
                    if (child is FwProductBase)
                    {
                        FwProductBase childElement = child as FwProductBase;
                        localplacement = childElement.Placement;

                        if (localplacement != null)
                        {
                            break;
                        }
                    }
                }
            }

            // And throw exception when no child has placement
            if (localplacement == null)
            {
                // Thrown when neither the wall nor any child has a placement. In Import this lands
                // in the general catch, which logs the error and deletes the wall.
                string err = string.Format(res.AecIfcInteropCommon.MSG_ERR_OBJECT_WITHOUT_PLACEMENT, FwObject.GetOdIfcLineNumber());
                throw new FwException(err);
            }

            FwObjectPlacement containerPlacement = OpImportController.CurrentContainerPlacement;
            // With no container placement, the wall is placed relative to a world-aligned frame at
            // the origin. The result is then just the wall's own placement.
            if (containerPlacement == null)
            {
                FwPoint origin = new FwPoint(0, 0, 0);
                FwVector xAxis = new FwVector(1, 0, 0);
                FwVector yAxis = new FwVector(0, 1, 0);
                FwVector zAxis = new FwVector(0, 0, 1);
                containerPlacement = new FwPlacement(ref origin, ref xAxis, ref yAxis, ref zAxis);
            }

            FwCoordinate relativeMatrix = OpUtils.GetRelativePlacement(localplacement, containerPlacement);
            return OpUtils.FwCoordToAcadMatrix3d(relativeMatrix);
        }
        #region CreateStandardCase

        /// <summary>
        /// return whether wall's z axis in local axis is on global Z+ or Z-.
        /// if not, means wall is tilted
        /// </summary>
        /// <returns></returns>
        private bool IsWallZOnGlobalZ()
        {
            Matrix3d ADimension = ObjectTransformation();
            Autodesk.AutoCAD.Geometry.Vector3d tmp = ADimension.CoordinateSystem3d.Zaxis;
            // The Z axis of the placement frame is compared with +Z and with -Z. A downward-facing
            // wall still counts as on global Z.
            if (tmp == new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, 1) || tmp == new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, -1))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Create AEC wall for IfcWallStandardCase
        /// Note: User is required to check if the wall z axis is on global Z axis prior to call this function
        /// </summary>
        /// <param name="aecWall"></param>
        private void CreateWallSC(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall)
        {
            // BaseHeight is set first, because CreateAecWallRoofFloorLine reads it to compute
            // offsets and may overwrite it.
            aecWall.BaseHeight = GetBaseHeight();

            // the return value is used for object extend calculation
            double centerProfileLength = CreateBaseCurve(aecWall);
            CreateAecWallRoofFloorLine(aecWall);

            // The extent is the largest of height, width and baseline length. For example, height
            // 3000, width 200 and length 5000 give 5000.
            SetObjectExtend(Math.Max(Math.Max(aecWall.BaseHeight, aecWall.InstanceWidth), centerProfileLength));
        }

        /// <summary>
        /// Adds a partial-height floor cut line, and when needed a roof cut line, so the wall
        /// matches a body whose extrusion starts above or below the wall base or runs downward.
        /// zStart is the height where the extrusion starts. skipCreation is true when the extrusion
        /// points up or is flat.
        /// </summary>
        private void CreateAecWallRoofFloorLine(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall)
        {
            double zStart = 0;
            // These defaults mean that if neither geometry source supplies data, the early return
            // below fires and no cut lines are made.
            bool skipCreation = true;
            bool useQUALENIX = !UseATF;

            if (UseATF)
            {
                AecIfcCacheNode extrusionBodyItemCacheNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
                // The main body node may be missing, and so may its geometry data. Either case
                // makes the method fall back to QUALENIX below.
                AecIfcBrepData brepData = extrusionBodyItemCacheNode == null ? null : (AecIfcBrepData)extrusionBodyItemCacheNode.GetCustomData(CustomCacheNodeType.MainGeometry);
                if (brepData != null)
                {
                    Matrix3d position = brepData.Transformation;
                    Vector3d tmp = position.Translation;
                    zStart = tmp.Z;

                    Vector3d extrudeDirect = brepData.ZDir;
                    extrudeDirect = extrudeDirect.TransformBy(brepData.Transformation);
                    // The extrusion direction is moved into wall coordinates by the body's own
                    // transformation before its Z sign is tested.
                    skipCreation = extrudeDirect.Z >= 0;
                }
                else
                {
                    AecAtfLogger.LogError("Error in getting extrusion vector from ATF. Fall back to QUALENIX. {0}", ATFCacheNode);
                    useQUALENIX = true;
                }
            }

            if (useQUALENIX)
            {
                #region QUALENIX import solid path

                // Without an identifiable axis there is nothing to align the cut lines with, so
                // the method leaves the wall unchanged.
                FwGeometry standardCase = IdentifyWallSCAxis();
                if (standardCase == null)
                {
                    return;
                }

                IList<FwGeometry> geometryList = IdentifyWallGeometry();
                // The QUALENIX path continues only when exactly one body geometry is found and it
                // is an extruded area solid. In every other case it logs a warning and adds no cut
                // lines.
                if (geometryList.Count != 1)
                {
                    OpLogger.LogAppWarning(this, string.Format("Wall {0}, object shall have at least one \"Body\" representation.", FwObject.GetOdIfcLineNumber()));
                    return;
                }

                if (!(geometryList[0] is FwExtrudedAreaSolid))
                {
                    OpLogger.LogAppWarning(this, string.Format("Wall {0}, IfcWallStandardcase shall only have IfcExtrudedAreaSolid or IfcBooleanResult as its geometry.", FwObject.GetOdIfcLineNumber()));
                    return;
                }

                FwExtrudedAreaSolid solid = geometryList[0] as FwExtrudedAreaSolid;
                zStart = solid.Position.Location.Z;
                Matrix3d localPlacement = OpUtils.FwCoordToAcadMatrix3d(solid.Position);
                Matrix3d containerPlacement = FwObject.Placement == null ? Matrix3d.Identity : OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);
                Matrix3d placement = localPlacement;

                Vector3d extrudeDirect = new Vector3d(solid.Extrusion.X, solid.Extrusion.Y, solid.Extrusion.Z);
                // Only the solid's local position is applied to the extrusion vector, so the sign
                // test is done in the wall's own frame.
                extrudeDirect = extrudeDirect.TransformBy(placement);
                skipCreation = extrudeDirect.Z >= 0;
                #endregion
            }

            // An upward extrusion that starts at the wall base already matches a plain wall, so no
            // cut line is needed.
            if (zStart == 0 & skipCreation)
            {
                return;
            }

            double topOffset = 0;
            
            double wallHeight = aecWall.BaseHeight;
            // Upward extrusion starting at a height: the floor is lifted and the wall grown by the
            // same amount. For example, zStart 200 and height 3000 give offset 200 and height
            // 3200.
            if (skipCreation)
            {
                topOffset = zStart;
                wallHeight = wallHeight + topOffset;
            }
            else
            {
                // Downward extrusion from zStart: the top sits at zStart. For example, zStart 3000
                // and height 3000 give offset 0 and height 3000.
                topOffset = zStart - wallHeight;
                wallHeight = zStart;
            }

            Autodesk.Aec.Arch.DatabaseServices.WallCutLine floorLine = new Autodesk.Aec.Arch.DatabaseServices.WallCutLine(WallCutLineType.k_PartialHeightWallCutLine);
            floorLine.SetToStandard(HostApplicationServices.WorkingDatabase);

            // Both anchors of the floor line get the same offset value, so the cut is applied
            // uniformly at the two anchor positions.
            WallCutLineAnchor anchor = floorLine.Anchors[0];
            anchor.Set(
                0,
                WallCutLineAnchorOffsetType.k_Deck,
                topOffset,
                WallCutLineAnchorOffsetType.k_Mitered
                );

            anchor = floorLine.Anchors[1];
            anchor.Set(
                0,
                WallCutLineAnchorOffsetType.k_Stud,
                topOffset,
                WallCutLineAnchorOffsetType.k_Mitered
                );

            aecWall.FloorLine = floorLine;

            // A positive height just becomes the new base height. A height of zero or less keeps
            // the existing height and adds a roof cut line at that offset instead. For example,
            // zStart 0 with a downward extrusion gives a height of 0.
            if (wallHeight > 0)
            {
                aecWall.BaseHeight = wallHeight;
            }
            else
            {
                Autodesk.Aec.Arch.DatabaseServices.WallCutLine roofLine = new Autodesk.Aec.Arch.DatabaseServices.WallCutLine(WallCutLineType.k_NoCutWallCutLine);
                roofLine.SetToStandard(HostApplicationServices.WorkingDatabase);

                double topOffsetFinal = wallHeight;
                anchor = roofLine.Anchors[0];
                anchor.Set(
                    0,
                    WallCutLineAnchorOffsetType.k_Deck,
                    topOffsetFinal,
                    WallCutLineAnchorOffsetType.k_Mitered
                    );

                anchor = roofLine.Anchors[1];
                anchor.Set(
                    0,
                    WallCutLineAnchorOffsetType.k_Stud,
                    topOffsetFinal,
                    WallCutLineAnchorOffsetType.k_Mitered
                    );

                aecWall.RoofLine = roofLine;
            }
        }

        /// <summary>
        /// Sets the wall's baseline and returns its length, which the caller uses for the object
        /// extent. Axis types other than those handled here leave the wall unchanged and return 0.
        /// </summary>
        private double CreateBaseCurve(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall)
        {
            double distance = 0;

            FwGeometry standardCase = IdentifyWallSCAxis();

            // The ATF baseline is a straight segment. It is used only when the IFC axis is not a
            // trimmed curve, so arc walls always go through the QUALENIX path below.
            if (UseATF && ATFWallData.HasBaseCurve() && (standardCase == null || !standardCase.IsIfcTrimmedCurve()))
            {
                Point3d start = new Point3d(ATFWallData.StartPointBC.X, ATFWallData.StartPointBC.Y, ATFWallData.StartPointBC.Z);
                Point3d end = new Point3d(ATFWallData.EndPointBC.X, ATFWallData.EndPointBC.Y, ATFWallData.EndPointBC.Z);
                LineSegment3d lineSegment = new LineSegment3d(start, end);
                aecWall.Set(lineSegment, new Vector3d(0, 0, 1));
                distance = start.DistanceTo(end);
            }
            else
            {
                if (UseATF)
                {
                    AecAtfLogger.LogWarning("Wall-BaseCurve: Don't have enough information to create base curve for wall in {0}", ATFCacheNode);
                }

                #region QUALENIX import solid path

                // With no axis at all, a unit segment along X is used. The wall gets a baseline
                // and the returned length is 1.
                if (standardCase == null)
                {
                    IList<FwPoint> points = new List<FwPoint>();
                    points.Add(new FwPoint(0, 0, 0));
                    points.Add(new FwPoint(1, 0, 0));
                    FwPolyline pline = new FwPolyline(points);
                    distance = DetermineADTWallProfile(aecWall, pline);
                }
                else if (standardCase.IsIfcPolyline())
                {
                    FwPolyline pline = standardCase as FwPolyline;
                    distance = DetermineADTWallProfile(aecWall, pline);
                }
                else if (standardCase.IsIfcTrimmedCurve())
                {
                    FwTrimmedCurve polyline = standardCase as FwTrimmedCurve;
                    distance = DetermineADTWallProfile(aecWall, polyline);
                }
                #endregion
            }

            return distance;
        }
        private double DetermineADTWallProfile(Autodesk.Aec.Arch.DatabaseServices.Wall wall, FwPolyline pline)
        {
            double centerProfileLength = 0;

            // Only a two-point polyline becomes a baseline. With any other point count the wall is
            // left unchanged and the length is 0.
            if (pline.PointList.Count == 2)
            {
                Point3d startPoint = new Point3d(pline.PointList[0].X, pline.PointList[0].Y, pline.PointList[0].Z);
                Point3d endPoint = new Point3d(pline.PointList[1].X, pline.PointList[1].Y, pline.PointList[1].Z);
                LineSegment3d lineSegment = new LineSegment3d(startPoint, endPoint);
                wall.Set(lineSegment, new Vector3d(0, 0, 1));
                centerProfileLength = startPoint.DistanceTo(endPoint);
            }

            return centerProfileLength;
        }
        private double DetermineADTWallProfile(Autodesk.Aec.Arch.DatabaseServices.Wall wall, FwTrimmedCurve trimcurve)
        {
            double centerProfileLength = 0;
            // A circle base curve gives an arc wall. The arc is set through its start, middle and
            // end points, and the returned length is the arc length. A ray base curve gives a
            // straight wall.
            if (trimcurve.BaseCurve is FwCircle)
            {
                FwCircle circle = trimcurve.BaseCurve as FwCircle;
                CoordinateSystem2d acGPlane = OpUtils.FwCoordToAcadCoord2d(circle.Position);
                Point3d center = new Point3d(acGPlane.Origin.X, acGPlane.Origin.Y, 0);
                Vector3d xdir = new Vector3d(acGPlane.Xaxis.X, acGPlane.Xaxis.Y, 0);
                Vector3d zDir = new Vector3d(0, 0, 1);
                double endAngle = 0.0;
                double startAngle = 0.0;
                Vector3d agrDir = new Vector3d(0, 0, 1);
                Vector3d axleDir = new Vector3d(acGPlane.Xaxis.X, acGPlane.Xaxis.Y, 0);
                if (trimcurve.StartPoint != null)
                {
                    // Angles of the trim points are measured from the circle's X axis around +Z,
                    // which yields values from 0 up to a full turn.
                    Vector3d dirStart = new Vector3d(trimcurve.StartPoint.X - acGPlane.Origin.X, trimcurve.StartPoint.Y - acGPlane.Origin.Y, 0);
                    startAngle = axleDir.GetAngleTo(dirStart, agrDir);
                }

                if (trimcurve.EndPoint != null)
                {
                    Vector3d dirTrimm = new Vector3d(trimcurve.EndPoint.X - acGPlane.Origin.X, trimcurve.EndPoint.Y - acGPlane.Origin.Y, 0);
                    endAngle = axleDir.GetAngleTo(dirTrimm, agrDir);
                }
                // When a trim preference is given, the trim values are read as angles in degrees
                // and replace the point-derived angles. For example, 90 becomes π/2.
                if (trimcurve.Prefer != enumTrimPreferrence.IfcUnspecified)
                {
                    startAngle = trimcurve.StartAngle / 180 * Math.PI;
                    endAngle = trimcurve.EndAngle / 180 * Math.PI;
                }

                // startAngle is wound back by full turns until it is not greater than endAngle.
                // For example, start 3π/2 and end π/2 give start -π/2.
                while (endAngle < startAngle)
                {
                    startAngle -= Math.PI * 2;
                }

                // The middle point sits halfway between the two angles, or on the opposite side of
                // the circle when the sense is reversed. For example, -π/2 and π/2 give 0, or π
                // when reversed.
                double alpm = (startAngle + endAngle) / 2;
                if (!trimcurve.SenseAgreement)
                {
                    alpm += Math.PI;
                }
                // Angles above are relative to the circle's X axis. Adding that axis's global
                // angle turns them into positions in plan.
                double globalTheta = acGPlane.Xaxis.Angle;
                Point3d start = new Point3d(
                    circle.Position.Location.X + circle.Radius * Math.Cos(globalTheta + startAngle),
                    circle.Position.Location.Y + circle.Radius * Math.Sin(globalTheta + startAngle),
                    0);
                Point3d end = new Point3d(
                    circle.Position.Location.X + circle.Radius * Math.Cos(globalTheta + endAngle),
                    circle.Position.Location.Y + circle.Radius * Math.Sin(globalTheta + endAngle),
                    0);

                Point3d middle = new Point3d(
                    circle.Position.Location.X + circle.Radius * Math.Cos(globalTheta + alpm),
                    circle.Position.Location.Y + circle.Radius * Math.Sin(globalTheta + alpm),
                    0);

                wall.Set(start, middle, end, new Vector3d(0, 0, 1));
                if (trimcurve.SenseAgreement)
                {
                    // For example, the range -π/2 to π/2 gives π·r. With reversed sense, 2π - π/2
                    // + (-π/2) also gives π·r.
                    centerProfileLength = Math.Abs(endAngle - startAngle) * circle.Radius;
                }
                else
                {
                    centerProfileLength = Math.Abs(2 * Math.PI - endAngle + startAngle) * circle.Radius;
                }
            }
            else if (trimcurve.BaseCurve is FwRay)
            {
                FwRay ray = trimcurve.BaseCurve as FwRay;
                FwPoint centerPoint = ray.Base;
                FwVector direction = ray.Direction;
                // A trimmed ray must be two-dimensional, because the baseline is built in plan.
                // Any other dimension raises an FwException, which Import reports and then deletes
                // the wall.
                if (((FwGeometry)centerPoint).Dim != 2)
                {
                    string err = string.Format(res.AecIfcInteropCommon.MSG_ERR_AXIS_WRONG_DIMENSION, "OpWall", "2");
                    throw new FwException(err);
                }

                // Default endpoints, used when the trim points are missing.
                Point2d startPoint = new Point2d(0, 0);
                Point2d endPoint = new Point2d(1, 0);
                if (trimcurve.StartPoint != null)
                {
                    startPoint = new Point2d(trimcurve.StartPoint.X, trimcurve.StartPoint.Y);
                }

                if (trimcurve.EndPoint != null)
                {
                    endPoint = new Point2d(trimcurve.EndPoint.X, trimcurve.EndPoint.Y);
                }

                if (trimcurve.Prefer != enumTrimPreferrence.IfcUnspecified)
                {
                    // With a trim preference, the trim values act as parameters along the
                    // direction vector. For example, base (0,0), direction (1,0) and trims 2 and 5
                    // give (2,0) and (5,0).
                    startPoint = new Point2d(ray.Base.X + ray.Direction.X * trimcurve.StartAngle, ray.Base.Y + ray.Direction.Y * trimcurve.StartAngle);
                    endPoint = new Point2d(ray.Base.X + ray.Direction.X * trimcurve.EndAngle, ray.Base.Y + ray.Direction.Y * trimcurve.EndAngle);
                }

                // A reversed sense swaps the endpoints, so the wall runs the other way along the
                // ray.
                if (!trimcurve.SenseAgreement)
                {
                    Point2d temp = startPoint;
                    startPoint = endPoint;
                    endPoint = temp;
                }

                // The endpoints are projected onto the segment built from the ray base and
                // direction. The baseline is then set at Z 0 between the projected points.
                LineSegment2d baseLine = new LineSegment2d(new Point2d(centerPoint.X, centerPoint.Y), new Vector2d(direction.X, direction.Y));
                PointOnCurve2d start = baseLine.GetClosestPointTo(startPoint);
                PointOnCurve2d end = baseLine.GetClosestPointTo(endPoint);
                LineSegment3d newBaseLine = new LineSegment3d(new Point3d(start.Point.X, start.Point.Y, 0), new Point3d(end.Point.X, end.Point.Y, 0));
                wall.Set(newBaseLine, new Vector3d(0, 0, 1));
                // The length is measured between the projected points, not the raw trim points.
                centerProfileLength = start.Point.GetDistanceTo(end.Point);
            }

            return centerProfileLength;
        }
        #endregion
    }
}
