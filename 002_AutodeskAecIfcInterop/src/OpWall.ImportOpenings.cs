/*
 * Imports the openings that void a wall, reading either framework objects (the QUALENIX path) or
 * cached nodes (the ATF path). For each opening, a chain of geometric checks decides whether to
 * add a subtractive or recess custom geometry to the caller's list, or to import the opening or
 * its door or window as an Arch object anchored to the wall, or both. The checks compare the
 * opening's extrusion direction with the wall's extrusion and base curve. Anchoring records the
 * object's coordinate system, attaches it to the wall, then corrects flips and offsets so it stays
 * where the file placed it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.DatabaseServices;

using Autodesk.Aec.Ifc.Customized;

using Autodesk.Aec.Geometry;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Modeler;

using Autodesk.Aec.Ifc.Interop.res;

using Autodesk.Aec.Ifc.Interop.Controllers;

using Autodesk.Aec.Arch.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    internal partial class OpWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
        #region Private methods

        /// <summary>
        /// Walks a chain of CSG solids down the FirstOperand side and appends each SecondOperand
        /// that is a half-space solid to geoList, outermost clip first. Recursion ends when
        /// FirstOperand is not a CSG solid, because the as-cast yields null and the null check
        /// returns.
        /// </summary>
        private void IdentifyHalfSpaceSolidInClipping(ref IList<FwGeometry> geoList, FwCSGSolid clipping)
        {
            if (clipping == null)
            {
                return;
            }
            if (clipping.SecondOperand is FwHalfSpaceSolid)
            {
                geoList.Add(clipping.SecondOperand);
            }
            IdentifyHalfSpaceSolidInClipping(ref geoList, clipping.FirstOperand as FwCSGSolid);
        }


        /// <summary>
        /// Two-stage test. The opening's extrusion must first be perpendicular to the wall's
        /// extrusion, or to global Z when no extruded wall body is found. Then, in wall
        /// coordinates, it must be perpendicular to a straight base curve or run along the radius
        /// of an arc. Any other curve type returns false.
        /// </summary>
        private bool IsOpeningExtrusionPerpendicularToWallQUALENIX(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, FwOpening opening)
        {
            FwWall fwWall = FwObject as FwWall;
            FwExtrudedAreaSolid wallExtrudedLayer = null;
            FwExtrudedAreaSolid openingPart = null;

            // Only the first body item of the wall is inspected. A CSG result is searched for the
            // extruded solid inside its clipping tree.
            IList<FwGeometry> wallGeoList = OpGeometryFactory.GetBodyGeometry(FwObject);
            if (wallGeoList.Count > 0)
            {
                FwGeometry geometry = wallGeoList[0];
                if (geometry is FwExtrudedAreaSolid)
                {
                    wallExtrudedLayer = geometry as FwExtrudedAreaSolid;
                }
                else if (geometry is FwCSGSolid)
                {
                    wallExtrudedLayer = IdentifyExtrudedSolidInClipping(wallGeoList[0] as FwCSGSolid) as FwExtrudedAreaSolid;
                }
            }

            IList<FwGeometry> openingGeoList = OpGeometryFactory.GetBodyGeometry(opening);
            // Only the first body item of the opening counts, and only if it is an extruded area
            // solid. Any other representation makes the method return false below.
            if (openingGeoList.Count > 0)
            {
                openingPart = openingGeoList[0] as FwExtrudedAreaSolid;
            }

            if (openingPart == null)
            {
                return false;
            }
            // vector representing the direction of the opening profile extrusion
            Vector3d openingVector = new Vector3d(openingPart.Extrusion.X, openingPart.Extrusion.Y, openingPart.Extrusion.Z);
            // PostMultiplyBy gives placement * position, so the solid's own position is applied
            // first and the opening placement second. Transforming a vector ignores the
            // translation part, so only the orientation changes.
            Matrix3d openingMatrix = OpUtils.FwCoordToAcadMatrix3d(opening.Placement.RelativePlacement).PostMultiplyBy(OpUtils.FwCoordToAcadMatrix3d(openingPart.Position));
            openingVector = openingVector.TransformBy(openingMatrix);

            Vector3d axisVector;
            if (wallExtrudedLayer != null)
            {
                // vector representing the direction of the wall profile extrusion
                axisVector = new Vector3d(wallExtrudedLayer.Extrusion.X, wallExtrudedLayer.Extrusion.Y, wallExtrudedLayer.Extrusion.Z);
                Matrix3d axisVectorMatrix = OpUtils.FwCoordToAcadMatrix3d(wallExtrudedLayer.Position);
                axisVector = axisVector.TransformBy(axisVectorMatrix);
            }
            else
            {
                // With no extruded wall body, the wall is taken to be extruded along global Z.
                axisVector = new Vector3d(0, 0, 1);
            }

            if (!openingVector.IsPerpendicularTo(axisVector))
            {
                return false;
            }

            // Check the opening extrusion direction against the wall base curve in the wall coordinate system.
            Curve3d baseCurve = aecWall.BaseCurve(true);
            // The same direction is rebuilt here, but relative to the current container placement
            // rather than the opening's own relative placement. It then goes through the inverse
            // wall ECS, so it can be compared with the base curve in wall-local coordinates.
            Vector3d localAxisVector = new Vector3d(openingPart.Extrusion.X, openingPart.Extrusion.Y, openingPart.Extrusion.Z);
            localAxisVector = localAxisVector.TransformBy(OpUtils.FwCoordToAcadMatrix3d(openingPart.Position));

            FwCoordinate openingToWallCoordinate = OpUtils.GetRelativePlacement(opening.Placement, OpImportController.CurrentContainerPlacement);
            localAxisVector = localAxisVector.TransformBy(OpUtils.FwCoordToAcadMatrix3d(openingToWallCoordinate));
            localAxisVector = localAxisVector.TransformBy(aecWall.GeoEcs.Inverse());

            if (baseCurve is LineSegment3d)
            {
                LineSegment3d segment = baseCurve as LineSegment3d;
                if (segment != null)
                {
                    // A straight wall's direction is end minus start. An opening direction
                    // perpendicular to it passes straight through the wall's thickness.
                    Vector3d wallVector = segment.EndPoint - segment.StartPoint;
                    if (wallVector.IsPerpendicularTo(localAxisVector))
                    {
                        return true;
                    }
                }
            }
            else if (baseCurve is CircularArc3d)
            {
                // Check if the opening is projected inside the arc wall
                CircularArc3d arc = baseCurve as CircularArc3d;
                if (arc != null)
                {
                    // The centroid of the opening solid is carried into wall-local coordinates:
                    // relative placement, then this object's transformation, then the inverse wall
                    // ECS.
                    Body body = OpGeometryFactory.GetInstance().CreateBodyFromGeometry(openingPart);
                    if (body != null && body.IsValid)
                    {
                        Point3d centroid = body.Centroid;
                        centroid = centroid.TransformBy(OpUtils.FwCoordToAcadMatrix3d(opening.Placement.RelativePlacement));
                        centroid = centroid.TransformBy(this.ObjectTransformation());
                        centroid = centroid.TransformBy(aecWall.GeoEcs.Inverse());

                        // vec1 points from the centroid to the arc centre in the XY plane.
                        // Rotating it 90° about the arc normal gives the tangent at the centroid's
                        // angle, so a perpendicular opening direction is radial. Example: centre
                        // (0,0), start (5,0), end (0,5) gives normal (0,0,25); a centroid at (5,0)
                        // gives vec1 (-5,0,0), rotated to (0,-5,0); a direction (1,0,0) passes the
                        // test.
                        Vector3d vec1 = new Vector3d(arc.Center.X - centroid.X, arc.Center.Y - centroid.Y, 0);
                        Vector3d normal = (arc.StartPoint - arc.Center).CrossProduct(arc.EndPoint - arc.Center);
                        vec1 = vec1.RotateBy(Math.PI / 2, normal);
                        // The first Tolerance argument is the vector tolerance, so 0.1 makes the
                        // radial test much looser than the global one. It allows for an opening
                        // centroid that sits slightly off the true radius.
                        Tolerance tolerance = new Tolerance(0.1, Tolerance.Global.EqualPoint);
                        if (vec1.IsPerpendicularTo(localAxisVector, tolerance))
                        {
                            return true;
                        }
                    }

                }
            }


            return false;
        }
        
        /// <summary>
        /// Same two-stage test as the QUALENIX variant, but driven by cached brep data and node
        /// transformation matrices instead of framework placements.
        /// </summary>
        private bool IsOpeningExtrusionPerpendicularToWallATF(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, AecIfcCacheNode wallNode, AecIfcCacheNode openingNode)
        {
            // The wall extrusion comes from the main body node's brep ZDir, falling back to global
            // Z when there is no body node or no brep data.
            AecIfcCacheNode wallBodyNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
            AecIfcBrepData wallBrepData = wallBodyNode == null ? null : (AecIfcBrepData)wallBodyNode.GetCustomData(CustomCacheNodeType.BrepData);
            Vector3d wallBaseExtrusionDir;
            if (wallBrepData != null)
            {
                wallBaseExtrusionDir = wallBrepData.ZDir;
            }
            else
            {
                wallBaseExtrusionDir = new Vector3d(0, 0, 1);
            }

            //do not look for fill element here
            AecIfcBrepData openingBrepData = AecIfcCacheUtils.GetBrepData(openingNode).FirstOrDefault();
            // Only the first brep data of the opening node is used. An opening without any brep
            // data is reported as not perpendicular.
            if (openingBrepData == null)
            {
                return false;
            }

            Vector3d openingExtrusionDir = openingBrepData.ZDir;
            openingExtrusionDir = openingExtrusionDir.TransformBy(openingBrepData.Transformation);

            // A null TransformationMatrix stands for identity. PreMultiplyBy(wall) yields wall *
            // opening, so the opening node's transform is applied first and the wall node's
            // second.
            Matrix3d openingMatrix = openingNode.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(openingNode.TransformationMatrix);
            Matrix3d wallMatrix = wallNode.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(wallNode.TransformationMatrix);
            openingMatrix = openingMatrix.PreMultiplyBy(wallMatrix);
            
            openingExtrusionDir = openingExtrusionDir.TransformBy(openingMatrix);

            if (!openingExtrusionDir.IsPerpendicularTo(wallBaseExtrusionDir))
            {
                return false;
            }

            // Moves the direction into wall-local coordinates before comparing it with the base
            // curve, as the QUALENIX variant does.
            openingExtrusionDir = openingExtrusionDir.TransformBy(aecWall.GeoEcs.Inverse());

            Curve3d baseCurve = aecWall.BaseCurve(true);
            if (baseCurve is LineSegment3d)
            {
                LineSegment3d segment = baseCurve as LineSegment3d;
                if (segment != null)
                {
                    Vector3d wallVector = segment.EndPoint - segment.StartPoint;
                    if (wallVector.IsPerpendicularTo(openingExtrusionDir))
                    {
                        return true;
                    }
                }
            }
            else if (baseCurve is CircularArc3d)
            {
                // Check if the opening is projected inside the arc wall
                CircularArc3d arc = baseCurve as CircularArc3d;
                if (arc != null)
                {
                    // The centroid here comes from the merged body of all the opening node's
                    // bodies. It is carried through the same combined matrix as the direction,
                    // then into wall coordinates.
                    Body body = OpGeometryFactory.GetInstance().CreateMergedBodyFromAtf(openingNode);
                    if (body != null && body.IsValid)
                    {
                        Point3d centroid = body.Centroid;
                        centroid = centroid.TransformBy(openingMatrix);
                        centroid = centroid.TransformBy(aecWall.GeoEcs.Inverse());

                        // Same radial test as above: the centre-to-centroid vector is turned into
                        // the arc tangent, with a loosened vector tolerance of 0.1.
                        Vector3d vec1 = new Vector3d(arc.Center.X - centroid.X, arc.Center.Y - centroid.Y, 0);
                        Vector3d normal = (arc.StartPoint - arc.Center).CrossProduct(arc.EndPoint - arc.Center);
                        vec1 = vec1.RotateBy(Math.PI / 2, normal);
                        Tolerance tolerance = new Tolerance(0.1, Tolerance.Global.EqualPoint);
                        if (vec1.IsPerpendicularTo(openingExtrusionDir, tolerance))
                        {
                            return true;
                        }
                    }

                }
            }
            return false;
        }
        
        /// <summary>
        /// Imports the wrapper through the import controller. When no AutoCAD object results
        /// (ObjectId.Null), the method returns before anchoring or any display change.
        /// </summary>
        private void ImportOpeningAndDispose(OpOpeningBase openingBase, Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, bool createAnchor)
        {
            OpImportController.ImportBuildingElement(openingBase);

            if (openingBase.AcadObjectId == ObjectId.Null)
            {
                return;
            }

            // Anchoring is requested only when no custom geometry was added for the opening; the
            // callers pass !openingCreated.
            if (createAnchor)
            {
                CreateAnchor(aecWall, openingBase);
            }

            //window sill display override is turned off for non-standard walls
            if (!IsWallStandardCase())
            {
                // Only a Window gets its sill plan display override turned off; doors and plain
                // openings pass through unchanged.
                var window = openingBase.AcadObjectId.GetObject(OpenMode.ForRead) as Window;
                if (window != null)
                    CmOverride.TurnOffDispPropsOverrideWindowSillPlan(window.ObjectId);
            }


            // The wrapper is disposed here, so callers must not use openingBase after this call.
            openingBase.Dispose();

        }

        /// <summary>
        /// Returns true as soon as one brep data has a non-null profile that the geometry factory
        /// does not recognise as rectangular. An empty brep list returns false.
        /// </summary>
        private static bool HasNonRectangleProfile(AecIfcCacheNode node)
        {
            List<AecIfcBrepData> brepData = AecIfcCacheUtils.GetBrepData(node);
            foreach(AecIfcBrepData data in brepData)
            {
                Profile profile = OpGeometryFactory.GetInstance().CreateProfile(data.Profile);
                if(data.Profile != null && !OpGeometryFactory.GetInstance().IsRectangularProfile(profile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ATF path: loops over the wall node's openings and, for each one, chooses a fill wrapper
        /// and possibly a custom geometry. It imports the fill or opening only as the rules below
        /// allow.
        /// </summary>
        private void ImportNestedObjectsATF(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, ref IList<OpCustomGeometry> customGeometries)
        {
            if (ATFCacheNode.Openings == null)
            {
                return;
            }

            // Taken once before the loop, so each opening's finally block compares against the
            // count as it stood before the first opening.
            int warnings = AppLogger.GetMessageStackWarningCount();
            foreach (AecIfcCacheNode openingNode in ATFCacheNode.Openings)
            {
                try
                {
                    OpOpeningBase fillOpening = null;
                    var fillNodes = openingNode.Fills;
                    // No fills, or a first fill whose type the user filtered out, leads to a plain
                    // opening wrapper built from the opening node. Exactly one fill leads to the
                    // fill's own wrapper. Two or more fills only log a warning and leave
                    // fillOpening null, so at most a custom geometry is made.
                    if (fillNodes == null || fillNodes.Count == 0 || OpObjectFilter.GetInstance().IsUserFiltered(fillNodes.First().GetType()))
                    {
                        OpOpening op = OpObjectFactory.GetInstance().CreateObject(openingNode.StepId) as OpOpening;
                        if (op != null)
                        {
                            op.VoidsOpWall = this;
                            fillOpening = op;
                        }
                    }
                    else if (fillNodes.Count == 1)
                    {
                        fillOpening = OpObjectFactory.GetInstance().CreateObject(fillNodes.First().StepId) as OpOpeningBase;
                        if (fillOpening != null)
                        {
                            fillOpening.VoidsOpWall = this;

                            // These casts and dereferences can throw when the instance data is
                            // missing. Any such exception is caught below, logged, and the loop
                            // goes on with the next opening.
                            AecIfcInstanceData openingInstanceData = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.InstanceData);
                            AecIfcInstanceData fillInstanceData = (AecIfcInstanceData)fillNodes.First().GetCustomData(CustomCacheNodeType.InstanceData);

                            // Only when both containers are known and differ does the fill's
                            // container transformation get re-expressed.
                            if (openingInstanceData.SpatialContainer != null && fillInstanceData.SpatialContainer != null &&
                                openingInstanceData.SpatialContainer != fillInstanceData.SpatialContainer)
                            {
                                Matrix3d openingContainerMatrix = openingInstanceData.SpatialContainer.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(openingInstanceData.SpatialContainer.TransformationMatrix);
                                Matrix3d fillContainerMatrix = fillInstanceData.SpatialContainer.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(fillInstanceData.SpatialContainer.TransformationMatrix);

                               
                                // PreMultiplyBy(X) computes X * this. The delta is therefore
                                // inverse(wall-side container) * fill container, and it is applied
                                // in front of the fill's existing container transformation.
                                Matrix3d deltaMatrix = fillContainerMatrix.PreMultiplyBy(openingContainerMatrix.Inverse());
                                fillOpening.AtfContainerTransformation = fillOpening.AtfContainerTransformation.PreMultiplyBy(deltaMatrix);
                            }
                        }
                    }
                    else
                    {
                        AecAtfLogger.LogWarning("Anchor Object: The data is not correct as opening (#{0}) has more than one fillins objects.", openingNode.StepId);
                    }

                    // Unlike the QUALENIX path, this flag is set from the return value, so a
                    // failed body creation leaves it false and lets the opening be imported and
                    // anchored instead.
                    bool openingCreated = false;

                    // [Revit] if opening does not close by walls, it needs opening modifier
                    if (!ATFWallData.HasBaseCurve() || !IsWallZOnGlobalZ())
                    {
                        // The branches are tried in order: no base curve or wall Z off global Z,
                        // then recess, then multiple non-rectangular bodies or a non-perpendicular
                        // extrusion. An opening that passes none of them gets no custom geometry.
                        openingCreated = AppendOpeningCustomGeometry(aecWall, ref customGeometries, openingNode, OpCustomGeometryType.Opening);
                    }
                    else if (AecIfcCacheUtils.IsOpeningRecess(openingNode))
                    {
                        openingCreated = AppendOpeningCustomGeometry(aecWall, ref customGeometries, openingNode, OpCustomGeometryType.Recess);
                    }
                    // [Revit] if opening does not extrusion perpendicular to wall direction, ARCH API will leave it in wrong direction
                    else if ((openingNode.HasMultipleBodies() && HasNonRectangleProfile(openingNode))
                        || !IsOpeningExtrusionPerpendicularToWallATF(aecWall, ATFCacheNode, openingNode))
                    {
                        openingCreated = AppendOpeningCustomGeometry(aecWall, ref customGeometries, openingNode, OpCustomGeometryType.Opening);
                    }


                    // if not append a opening custom geometry, then this opening should create an openingbase only if there is fills.
                    if (fillOpening != null)
                    {
                        // Openings are created in arch as openings or windows/doors, not as ARCH_OPENING in IFC.
                        if (!(fillOpening is OpOpening) || !openingCreated)
                        {
                            // Doors, windows and other fills are always imported. A plain opening
                            // wrapper is imported only when no custom geometry cut it. For
                            // example, a window with a modifier is imported unanchored, while a
                            // plain opening with a modifier is not imported at all.
                            ImportOpeningAndDispose(fillOpening, aecWall, !openingCreated);
                        }
                    }
                }
                catch (FwException e)
                {
                    // An FwException ends only this opening: it is logged with the node's step id
                    // and the loop continues.
                    OpLogger.LogAppException(this, e);
                    string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "Anchor Object", openingNode.StepId);
                    message += Environment.NewLine;
                    OpLogger.LogAppError(this, message);
                }
                catch (System.Exception e)
                {
                    // doesn't throw SystemException otherwise this imported will be lost
                    OpLogger.LogAppException(this, e);
                    string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "Anchor Object", openingNode.StepId);
                    message += Environment.NewLine;
                    OpLogger.LogAppError(this, message);
                }
                finally
                {
                    // Logs a per-opening warning message whenever the warning stack has grown
                    // since the snapshot.
                    if (warnings != AppLogger.GetMessageStackWarningCount())
                    {
                        string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "Anchor Object", openingNode.StepId);
                        message += Environment.NewLine;
                        OpLogger.LogAppWarning(this, message);
                    }
                    // Runs after every opening, whether it succeeded or failed, so the factory's
                    // half-space extend setting starts fresh for the next one.
                    OpGeometryFactory.GetInstance().ResetHalfSpaceExtend();
                }
            }
        }

        /// <summary>
        /// Builds one subtractive custom geometry from the opening node's merged body and appends
        /// it to the list. Returns true only when it was created.
        /// </summary>
        private static bool AppendOpeningCustomGeometry(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, ref IList<OpCustomGeometry> customGeometries, AecIfcCacheNode openingNode, OpCustomGeometryType custGeomType)
        {
            // Without its own body there is nothing to subtract. The error is logged and false is
            // returned, so the caller treats the opening as not cut.
            if(!openingNode.HasOwnBody())
            {
                AecAtfLogger.LogError("No brep info found for opening {0}, cannot create body modifier", openingNode);
                return false;
            }
            
            Matrix3d openingMatrix = openingNode.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(openingNode.TransformationMatrix);
            // Composes wall ECS * node transform, so the node transform is applied first and the
            // result lands in the wall's coordinate system.
            openingMatrix = aecWall.GeoEcs * openingMatrix;

            OpCustomGeometry opCustomGeometry;
            bool createdGeom = OpGeometryFactory.GetInstance().CreateCustomGeometryFromMergedBodyATF(out opCustomGeometry, openingNode, openingMatrix, custGeomType, OpCustomGeometryOperationType.Subtractive);
            if (createdGeom)
            {
                customGeometries.Add(opCustomGeometry);
                OpAtfUtils.LogSuccessAtfTranslation(openingNode);
                return true;
            }
            return false;
        }
        /// <summary>
        /// QUALENIX path, mirroring the ATF loop over the framework wall's opening voids. FwObject
        /// must be an FwWall: the cast result is dereferenced before the per-opening try block.
        /// </summary>
        private void ImportNestedObjectsQUALENIX(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, ref IList<OpCustomGeometry> customGeometries)
        {
            //ADD WARNINGS - openings fillings
            int warnings = AppLogger.GetMessageStackWarningCount();
            // Wall body
            FwWall fwWall = FwObject as FwWall;
            IList<FwOpening> openings = fwWall.OpeningVoids;
            foreach (FwOpening opening in openings)
            {
                try
                {
                    IList<FwBuildingElementBase> fillings = opening.ElementFills;
                    OpOpeningBase fillOpening = null;
                    // No fillings, or a first filling the user filtered out, leads to a plain
                    // opening wrapper from the FwOpening, marked as voiding this wall. Otherwise
                    // the first filling's wrapper is used.
                    if (fillings.Count == 0)
                    {
                        var openingOpening = OpObjectFactory.GetInstance().CreateObject(opening) as OpOpening;
                        openingOpening.VoidsOpWall = this;
                        fillOpening = openingOpening;
                    }
                    else if (!OpObjectFilter.GetInstance().IsUserFiltered(fillings[0].GetType()))
                    {
                        fillOpening = OpObjectFactory.GetInstance().CreateObject(fillings[0]) as OpOpeningBase;
                    }
                    else
                    {
                        var openingOpening = OpObjectFactory.GetInstance().CreateObject(opening) as OpOpening;
                        openingOpening.VoidsOpWall = this;
                        fillOpening = openingOpening;
                    }

                    // With more than one filling, the first is still imported and the rest are
                    // only reported.
                    if (fillings.Count > 1)
                    {
                        OpLogger.LogAppWarning(this, string.Format("Anchor Object: The data is not correct as opening (#{0}) has more than one fillin objects.", opening.GetOdIfcLineNumber()));
                    }

                    bool openingCreated = false;

                    // [Revit] if opening does not close by walls, it needs opening modifier
                    if (fwWall.AxisRepresentation == null || !IsWallZOnGlobalZ())
                    {
                        CreateOpeningModifiers(opening, ref customGeometries, OpCustomGeometryType.Opening);
                        openingCreated = true;
                    }
                    else if (opening.IsRecess())
                    {
                        CreateOpeningModifiers(opening, ref customGeometries, OpCustomGeometryType.Recess);
                        openingCreated = true;
                    }
                    // [Revit] if opening does not extrusion perpendicular to wall direction, ARCH API will leave it in wrong direction
                    else if (!IsOpeningExtrusionPerpendicularToWallQUALENIX(aecWall, opening))
                    {
                        CreateOpeningModifiers(opening, ref customGeometries, OpCustomGeometryType.Opening);
                        openingCreated = true;
                    }
                    // if the opening has multiple bodies, always add modifiers to the wall
                    else if (IsMultipleBodies(opening))
                    {
                        CreateOpeningModifiers(opening, ref customGeometries, OpCustomGeometryType.Opening);
                        openingCreated = true;
                    }

                    // if not append a opening custom geometry, then this opening should create an openingbase only if there is fills.
                    if (fillOpening != null)
                    {
                        // Openings are created in arch as openings or windows/doors, not as ARCH_OPENING in IFC.
                        if (!(fillOpening is OpOpening) || !openingCreated)
                        {
                            // Same import rule as the ATF path: fills always, plain openings only
                            // without a modifier, and anchoring only without a modifier.
                            ImportOpeningAndDispose(fillOpening, aecWall, !openingCreated);
                        }
                    }

                }
                catch (FwException e)
                {
                    OpLogger.LogAppException(this, e);
                    string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "Anchor Object", opening.GetOdIfcLineNumber());
                    message += Environment.NewLine;
                    OpLogger.LogAppError(this, message);
                }
                catch (System.Exception e)
                {
                    // doesn't throw SystemException otherwise this imported will be lost
                    OpLogger.LogAppException(this, e);
                    string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "Anchor Object", opening.GetOdIfcLineNumber());
                    message += Environment.NewLine;
                    OpLogger.LogAppError(this, message);
                }
                finally
                {
                    // Same warning comparison against the snapshot taken before the loop.
                    if (warnings != AppLogger.GetMessageStackWarningCount())
                    {
                        string message = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "Anchor Object", opening.GetOdIfcLineNumber());
                        message += Environment.NewLine;
                        OpLogger.LogAppWarning(this, message);
                    }
                    OpGeometryFactory.GetInstance().ResetHalfSpaceExtend();
                }

            }
        }

        /// <summary>
        /// An opening counts as having multiple bodies when its body representation holds more than
        /// one geometry item.
        /// </summary>
        private bool IsMultipleBodies(FwOpening opening)
        {
            var body = OpGeometryFactory.GetBodyGeometry(opening);
            return body.Count > 1;
        }
        /// <summary>
        /// Finds which axis of actualCoord (the pre-anchor system) the given wall axis is
        /// semi-parallel to, testing X, then Y, then Z. flip is set when the anchored system's
        /// matching axis points roughly the other way. offsetDifference is the distance along that
        /// axis from the anchored origin to the pre-anchor origin. Example: origins (2,3,0) and
        /// (2,1,0) matched on Y (0,1,0) give 3 - 1 = 2.
        /// </summary>
        private void CheckAnchorOnAxis(Vector3d axis, CoordinateSystem3d openingCoord, CoordinateSystem3d actualCoord, out bool flip, out double offsetDifference)
        {
            flip = false;
            offsetDifference = 0.0;

            // Check if the given axis is semi-parallel to any of the axises in the AEC opening, and get it in sign direction
            Vector3d dirVector = new Vector3d(0,0,0);
            // When no axis matches, dirVector stays zero, so flip stays false and offsetDifference
            // comes out as 0.
            if(OpUtils.VectorsSemiParellel(axis, actualCoord.Xaxis))
            {
                if(OpUtils.VectorsInSemiAntiDirection(openingCoord.Xaxis, actualCoord.Xaxis))
                {
                    flip = true;
                }
                dirVector = actualCoord.Xaxis;
            }
            else if(OpUtils.VectorsSemiParellel(axis, actualCoord.Yaxis))
            {
                if (OpUtils.VectorsInSemiAntiDirection(openingCoord.Yaxis, actualCoord.Yaxis))
                {
                    flip = true;
                }
                dirVector = actualCoord.Yaxis;
            }
            else if(OpUtils.VectorsSemiParellel(axis, actualCoord.Zaxis))
            {
                if (OpUtils.VectorsInSemiAntiDirection(openingCoord.Zaxis, actualCoord.Zaxis))
                {
                    flip = true;
                }
                dirVector = actualCoord.Zaxis;
            }
            offsetDifference = actualCoord.Origin.GetAsVector().DotProduct(dirVector) - openingCoord.Origin.GetAsVector().DotProduct(dirVector);
        }

        /// <summary>
        /// Anchors the door, window or opening imported in the wall to the wall, leaving it where the IFC file places it
        /// </summary>
        private void CreateAnchor(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, OpOpeningBase openingBase)
        {
            // The transaction is committed even when the object is not an OpeningBase, in which
            // case nothing is changed.
            TransactionManager tm = aecWall.Database.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                OpeningBase opening = tm.GetObject(openingBase.AcadObjectId, OpenMode.ForWrite) as OpeningBase;
                if (opening != null)
                {
                    // The ECS must be captured before UpdateFromAnchor, because anchoring moves
                    // the object and AdjustAnchor needs the original position to move it back.
                    Matrix3d actualOpeningECS = opening.GeoEcs;
                    AnchorEntityToWall anchor = new AnchorEntityToWall();
                    anchor.WallId = aecWall.ObjectId;
                    opening.UpdateFromAnchor(anchor);
                    // the anchor moves the opening onto the wall: its offsets bring it back to its place
                    AdjustAnchor(aecWall, opening, anchor, actualOpeningECS);
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Compares the ECS after anchoring with the recorded one and returns early when they
        /// match. For a straight base curve, it corrects the flip and offset of each anchor axis in
        /// turn, then reapplies the anchor.
        /// </summary>
        private void AdjustAnchor(Autodesk.Aec.Arch.DatabaseServices.Wall aecWall, Geo geo, AnchorEntityToWall anchor, Matrix3d actualOpeningECS)
        {
            // Now, since the extrusion profile of the wall could be inconsistent with the geometry Arch wall
            // provides, we will check if opening need to be changed
            Matrix3d wallEcs = aecWall.GeoEcs;
            Matrix3d openingEcs = geo.GeoEcs;
            if (openingEcs.IsEqualTo(actualOpeningECS))
            {
                return;
            }

            // For a non-straight base curve, the flips and offsets are left as they are and the
            // anchor is simply reapplied below.
            Curve3d curve = aecWall.BaseCurve(false);
            Vector3d xDir = wallEcs.CoordinateSystem3d.Xaxis;
            Vector3d yDir = wallEcs.CoordinateSystem3d.Yaxis;
            Vector3d zDir = wallEcs.CoordinateSystem3d.Zaxis;
            //Wall with Straight Cut :
            bool flip;
            double diff;
            if (curve is LineSegment3d)
            {
                // Each wall axis is matched against the opening's own axes, so the X, Y and Z
                // anchor components can each correct a different opening axis.
                CheckAnchorOnAxis(xDir, openingEcs.CoordinateSystem3d, actualOpeningECS.CoordinateSystem3d, out flip, out diff);
                if (flip)
                {
                    anchor.FlipX = !anchor.FlipX; //invert child anchor Flip rather than parent
                }
                // Adds the measured shift to the anchor's offset. If anchoring moved the origin 2
                // units back along the matched axis, the offset grows by 2 to restore it.
                anchor.AnchorX.OffsetDistance += diff;

                CheckAnchorOnAxis(yDir, openingEcs.CoordinateSystem3d, actualOpeningECS.CoordinateSystem3d, out flip, out diff);
                if (flip)
                {
                    anchor.FlipY = !anchor.FlipY;
                }
                anchor.AnchorY.OffsetDistance += diff;

                CheckAnchorOnAxis(zDir, openingEcs.CoordinateSystem3d, actualOpeningECS.CoordinateSystem3d, out flip, out diff);
                if (flip)
                {
                    anchor.FlipZ = !anchor.FlipZ;
                }
                anchor.AnchorZ.OffsetDistance += diff;
            }


            // Update the opening from the adjusted anchor
            if (geo is OpeningBase)
            {
                // Only an OpeningBase or a WindowAssembly receives the adjusted anchor. Any other
                // Geo keeps the position produced by the first anchoring.
                OpeningBase opening = geo as OpeningBase;
                opening.UpdateFromAnchor(anchor);
            }
            else if (geo is WindowAssembly)
            {
                WindowAssembly wa = geo as WindowAssembly;
                wa.UpdateFromAnchor(anchor);
            }
        }
        #endregion

    }
}
