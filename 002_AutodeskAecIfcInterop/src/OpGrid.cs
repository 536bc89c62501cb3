/*
 * Converts one AutoCAD column grid entity into an IFC framework grid object (FwGrid) during
 * export. Export reads the entity inside a transaction and creates an FwGrid with empty U and V
 * axis lists. It stores that object in FwObject before calling GenerateRepresentation and
 * GeneratePlacement, which both read FwObject. GenerateRepresentation fills the axis lists and a
 * single footprint curve set, choosing rectangular, radial, Cartesian-custom or polar-custom
 * handling. Import is a no-op, so this class only works in the export direction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Structural.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Export-side operation for a ColumnGrid, reached through the id and transformation
    /// constructor; the transformation is kept by the base class and applied in GeneratePlacement.
    /// </summary>
    internal class OpGrid : OpProductBase
    // class - OpGrid
    {
        #region fields & constructors
        /// <summary>
        /// Name of the attribute property set, returned by IfcAttributePPSetString and passed to
        /// ExportAttributes, so both use the same key.
        /// </summary>
        public static readonly string s_propIfcGrid = "IfcGrid";

        /// <summary>
        /// Base-class hook that tells the shared attribute logic which property set name belongs to
        /// grids.
        /// </summary>
        protected override string IfcAttributePPSetString()
        {
            return s_propIfcGrid;
        }

        /// <summary>
        /// Used on export: the object id is opened later in Export, and the transformation is later
        /// combined with the grid's ECS in GeneratePlacement.
        /// </summary>
        public OpGrid(Autodesk.AutoCAD.DatabaseServices.ObjectId id, Autodesk.AutoCAD.Geometry.Matrix3d transformation) :
            base(id, transformation)
        {
        }

        /// <summary>
        /// Wraps an existing framework product; Import does nothing with it.
        /// </summary>
        public OpGrid(Autodesk.Aec.Ifc.FrameWork.FwProductBase obj) :
            base(obj)
        {
        }
        #endregion

        #region general methods
        /// <summary>
        /// When generateFwObject is true, the framework object is generated right after it is
        /// filled; otherwise only the in-memory FwObject is built.
        /// </summary>
        public override void Export(bool generateFwObject)
        {
            // A stopped controller means the engine cancelled the run, so this returns before the
            // warning snapshot and before the try, and the finally block does not run.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            // as triggered from the engine
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Snapshot of the warning count; the finally block compares against it to add one
            // summary warning naming this grid if anything below logged warnings.
            int oldMsgCount = AppLogger.GetMessageStackWarningCount();
            try // to export the object
            {
                // The database comes from the entity's own id, so the transaction is opened on the
                // drawing that holds the grid.
                Autodesk.AutoCAD.DatabaseServices.Database acadDB = AcadObjectId.Database;
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tM = acadDB.TransactionManager;
                using (Transaction tr = tM.StartTransaction())
                {
                    // The "as" cast gives null for any other entity type; the early return then
                    // leaves FwObject unset, and the finally block still runs.
                    ColumnGrid grid = tr.GetObject(AcadObjectId, OpenMode.ForRead) as ColumnGrid;
                    if (grid == null)
                    {
                        string msg =
                            "AcadObjectId is not pointing to ColumnGrid: " + AcadObjectId.ToString();
                        OpLogger.LogAppError(this, msg);
                        return;
                    }

                    // guid and name are passed by ref to the FwGrid constructor; the two empty
                    // lists become UAxes and VAxes, which GenerateRepresentation appends to.
                    string guid = GetGUIDFromAECObject();
                    string name = GetNameFromAECObject("Grid");
                    FwGrid grids = new FwGrid(
                        ref guid,
                        ref name,
                        new List<FwGridAxis>(),
                        new List<FwGridAxis>());

                    grids.Description = GetDescriptionFromAECObject();
                    grids.ObjectType = GetIfcObjectTypeFromAECObject();

                    // The "as" cast yields null if the container's framework object is not a
                    // spatial element.
                    grids.Container = Container.FwObject as FwSpatialElementBase;
                    // FwObject must be assigned here, because GenerateRepresentation and
                    // GeneratePlacement both read it.
                    FwObject = grids;

                    // Both calls run inside the transaction because they read properties of the
                    // opened ColumnGrid.
                    GenerateRepresentation(grid);
                    GeneratePlacement(grid);
                    // export the user attributes
                    ExportAttributes(s_propIfcGrid, grid, FwObject);
                    // Property sets are exported after the user attributes and onto the same
                    // FwObject.
                    OpPropertySetsExporter propExporter = new OpPropertySetsExporter(grid, FwObject);
                    propExporter.Export();

                    // Layer assignments
                    FwObject.Layer =
                        OpLayerController.GetInstance().GetFwLayer(grid.LayerId, this);
                } // end transaction

                // generate representation after transaction
                // because only there the AutoCAD user settings
                // like round corner in polycurves are known
                FwObject.ObjectPresentation = GetPresentation();

                // Reached only when no exception occurred in the transaction block, so the
                // presentation is always set before Generate.
                if (generateFwObject == true)
                {
                    FwObject.Generate();
                }

                // The finally block still runs after this return.
                return;
            }
            catch (IOException ex)
            {
                // IO, out-of-memory and external exceptions abort the whole operation with an
                // error state; the two handlers further down only log.
                AppLogger.LogException(ex);
                // IO exception can happen
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
                return;
            }
            catch (OutOfMemoryException ex)
            {
                AppLogger.LogException(ex);
                // this is a fatal exception, currently we cannot do anything but aborting the export
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
                return;
            }
            catch (ExternalException ex)
            {
                // ExternalException is the base of COM and Win32 exceptions; the failure sub-state
                // stays Undefined because the cause is not known.
                AppLogger.LogException(ex);
                // Can be triggered by missing write permissions
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
                return;
            }
            catch (FwException ex)
            {
                // Framework errors are logged with the object id, but the operation is not
                // aborted, unlike the three handlers above.
                OpLogger.LogAppException(this, ex);
                string msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpGrid", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            catch (Exception ex)
            {
                // Catch-all for any other exception; it also only logs, with a separate
                // system-exception message.
                OpLogger.LogAppException(this, ex);
                string msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpGrid", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            finally
            {
                // Runs on success, on early return and after any caught exception, so new warnings
                // are always reported once per grid.
                if (oldMsgCount != AppLogger.GetMessageStackWarningCount())
                {
                    string msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpGrid", AcadObjectId);
                    msg += Environment.NewLine;
                    OpLogger.LogAppWarning(this, msg);
                }
            }
        } // method - Export

        /// <summary>
        /// Fills gridObject.UAxes and VAxes and builds one "FootPrint" representation holding every
        /// axis curve. If the grid has neither a BaseGrid nor a CustomGrid, or no branch yields a
        /// curve, GeoRep is left untouched.
        /// </summary>
        private void GenerateRepresentation(ColumnGrid grid)
        {
            FwGrid gridObject = FwObject as FwGrid;

            // Mapping the ECS origin through the inverse ECS gives the local origin, about
            // (0,0,0). All points below are therefore in grid-local coordinates, and
            // GeneratePlacement supplies the grid's world position.
            Matrix3d worldToGridEcs = grid.GeoEcs.Inverse();
            Point3d origin = grid.GeoEcs.CoordinateSystem3d.Origin;
            origin = origin.TransformBy(worldToGridEcs);

            // compute curve
            FwRepresentation bodyRepresentation = new FwRepresentation("FootPrint");
            IList<FwGeometry> curveList = new List<FwGeometry>();
            // BaseGrid is checked first, so CustomGrid is only examined when no base grid exists.
            if (grid.BaseGrid is not null)
            {
                if (grid.GridType == GridType.RectangularGrid)
                {
                    // Each v parameter yields one U axis, a polyline through every u parameter at
                    // that v. The next loop does the reverse for V axes. Example: u = [0, 5, 10]
                    // and v = [0, 4] give two U polylines of three points, e.g.
                    // (0,0),(5,0),(10,0), and three V polylines of two points.
                    var rectangularGrid = grid.BaseGrid as GridUvRectangular;
                    var uParameters = rectangularGrid.UParameters;
                    var vParameters = rectangularGrid.VParameters;
                    for (int j = 0; j < vParameters.Count; j++)
                    {
                        IList<FwPoint> uCurvePointsList = new List<FwPoint>();
                        FwPolyline uCurve;
                        FwGridAxis uAxisTag;
                        for (int i = 0; i < uParameters.Count; i++)
                        {
                            Point2d uPoint2d = new Point2d(origin.X + uParameters[i], origin.Y + vParameters[j]);
                            uCurvePointsList.Add(new FwPoint(uPoint2d.X, uPoint2d.Y));
                        }
                        uCurve = new FwPolyline(uCurvePointsList);
                        uAxisTag = new FwGridAxis(uCurve, gridObject, enumGridAxisType.U, false);

                        // get grid label from customized method
                        foreach (int nodeId in rectangularGrid.LayoutNodeIds)
                        {
                            LayoutGrid2dNode gridNode = rectangularGrid.GetLayoutGrid2dNode(nodeId);
                            // Only nodes at either end of this U axis (first or last u, same v)
                            // can supply its label. Positions are compared with exact equality.
                            if (gridNode.UPosition == uParameters[0] || gridNode.UPosition == uParameters[uParameters.Count - 1])
                            {
                                if (gridNode.VPosition == vParameters[j])
                                {
                                    // Stops at the first node that gives a non-empty label. If
                                    // every match is empty, the last empty value stays; if no node
                                    // matches, AxisTag keeps whatever the constructor set.
                                    uAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, nodeId, enumAxisType.U);
                                    if (!String.IsNullOrEmpty(uAxisTag.AxisTag)) break;
                                }
                            }
                        }

                        gridObject.UAxes.Add(uAxisTag);

                        curveList.Add(uCurve);
                    }

                    // V axes run through every v parameter at a fixed u, so each V polyline has
                    // vParameters.Count points.
                    for (int i = 0; i < uParameters.Count; i++)
                    { 
                        IList<FwPoint> vCurvePointsList = new List<FwPoint>();
                        FwPolyline vCurve;
                        FwGridAxis vAxisTag;
                        for (int j = 0; j < vParameters.Count; j++)
                        {
                            Point2d vPoint2d = new Point2d(origin.X + uParameters[i], origin.Y + vParameters[j]);
                            vCurvePointsList.Add(new FwPoint(vPoint2d.X, vPoint2d.Y));
                        }
                        vCurve = new FwPolyline(vCurvePointsList);
                        vAxisTag = new FwGridAxis(vCurve, gridObject, enumGridAxisType.V, false);

                        // get grid label from customized method
                        foreach (int nodeId in rectangularGrid.LayoutNodeIds)
                        {
                            LayoutGrid2dNode gridNode = rectangularGrid.GetLayoutGrid2dNode(nodeId);
                            // Mirror of the U case: the node must share this u and sit at the
                            // first or last v.
                            if (gridNode.UPosition == uParameters[i])
                            {
                                if (gridNode.VPosition == vParameters[0] || gridNode.VPosition == vParameters[vParameters.Count - 1])
                                {
                                    vAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, nodeId, enumAxisType.V);
                                    if (!String.IsNullOrEmpty(vAxisTag.AxisTag)) break;
                                }
                            }
                        }

                        gridObject.VAxes.Add(vAxisTag);

                        curveList.Add(vCurve);
                    }
                }
                else if (grid.GridType == GridType.RadialGrid)
                {
                    // RadialGrid
                    var radialGrid = grid.BaseGrid as GridUvRadial;

                    // In a radial grid, u values are radii and v values are angles in radians. U
                    // axes are radial lines and V axes are arcs.
                    var uParameters = radialGrid.UParameters;
                    var vParameters = radialGrid.VParameters;

                    // Circle placement for the V arcs: the local origin with the standard X and Y
                    // axes.
                    FwCoordinate origin2d = new FwCoordinate(
                        new FwPoint(origin.X, origin.Y),
                        new FwVector(1.0, 0.0),
                        new FwVector(0.0, 1.0));

                    for (int i = 0; i < vParameters.Count; i++)
                    {
                        IList<FwPoint> lineEndPoints = new List<FwPoint>();
                        // Each angle gives a straight line from the first radius to the last.
                        // Example: u = [2, 10] and angle 0 give (ox+2, oy) to (ox+10, oy).
                        Point2d startPoint = new Point2d(origin.X + uParameters[0] * Math.Cos(vParameters[i]), origin.Y + uParameters[0] * Math.Sin(vParameters[i]));
                        Point2d endPoint = new Point2d(origin.X + uParameters[uParameters.Count - 1] * Math.Cos(vParameters[i]), origin.Y + uParameters[uParameters.Count - 1] * Math.Sin(vParameters[i]));
                        lineEndPoints.Add(new FwPoint(startPoint.X, startPoint.Y));
                        lineEndPoints.Add(new FwPoint(endPoint.X, endPoint.Y));
                        FwPolyline uCurve = new FwPolyline(lineEndPoints);

                        FwGridAxis uAxisTag = new FwGridAxis(uCurve, gridObject, enumGridAxisType.U, false);
                        // get grid label from customized method
                        
                        foreach (int nodeId in radialGrid.LayoutNodeIds)
                        {
                            LayoutGrid2dNode gridNode = radialGrid.GetLayoutGrid2dNode(nodeId);
                            // Label lookup matches nodes at the inner or outer end of this radial
                            // line.
                            if (gridNode.UPosition == uParameters[0] || gridNode.UPosition == uParameters[uParameters.Count - 1])
                            {
                                if (gridNode.VPosition == vParameters[i])
                                {
                                    uAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, nodeId, enumAxisType.U);
                                    if (!String.IsNullOrEmpty(uAxisTag.AxisTag)) break;
                                }
                            }
                        }
 
                        gridObject.UAxes.Add(uAxisTag);

                        curveList.Add(uCurve);
                    }

                    for (int i = 0; i < uParameters.Count; i++)
                    {
                        double radius = uParameters[i];
                        // A zero radius is the centre point and gives no arc, so no V axis is
                        // created for it.
                        if (radius == 0)
                            continue;
                        FwCircle vCircle = new FwCircle(origin2d, radius);

                        // Angles are converted from radians to degrees for FwTrimmedCurve. For
                        // example, π/2 becomes 90 and π becomes 180, so the arc spans from the
                        // first angle to the last.
                        double startAngle = vParameters[0] * 180.0 / Math.PI;
                        double endAngle = vParameters[vParameters.Count - 1] * 180.0 / Math.PI;

                        FwTrimmedCurve vCurve = new FwTrimmedCurve(vCircle, startAngle, endAngle, true);
                        
                        FwGridAxis vAxisTag = new FwGridAxis(vCurve, gridObject, enumGridAxisType.V, false);

                        // get grid label from customized method
                        foreach (int nodeId in radialGrid.LayoutNodeIds)
                        {
                            LayoutGrid2dNode gridNode = radialGrid.GetLayoutGrid2dNode(nodeId);
                            // An arc's label comes from a node on its radius at the first or last
                            // angle.
                            if (gridNode.UPosition == uParameters[i])
                            {
                                if (gridNode.VPosition == vParameters[0] || gridNode.VPosition == vParameters[vParameters.Count - 1])
                                {
                                    vAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, nodeId, enumAxisType.V);
                                    if (!String.IsNullOrEmpty(vAxisTag.AxisTag)) break;
                                }
                            }
                        }
                        
                        gridObject.VAxes.Add(vAxisTag);

                        curveList.Add(vCurve);
                    }
                }
            }
            else if (grid.CustomGrid is not null)
            {
                if (grid.GridType == GridType.CustomGrid)
                {
                    GridCustom customGrid = grid.CustomGrid;
                    // Custom grids are read segment by segment. EnhancedData.GridType chooses
                    // between the Cartesian and polar rules, and any other value adds nothing.
                    if (grid.EnhancedData.GridType == GridTypeEx.Cartesian)
                    {
                        GridCustomSegmentCollection segs = customGrid.Segments;
                        foreach (GridCustomSegment seg in segs)
                        {
                            Curve2d customSeg = seg.Curve;
                            // Only straight segments are handled in the Cartesian case; other
                            // curve types are skipped and add no geometry.
                            if (customSeg is LineSegment2d)
                            {
                                LineSegment2d line = customSeg as LineSegment2d;
                                IList<FwPoint> lineEndPoints = new List<FwPoint>();
                                Point2d startPoint = line.StartPoint;
                                Point2d endPoint = line.EndPoint;
                                lineEndPoints.Add(new FwPoint(startPoint.X, startPoint.Y));
                                lineEndPoints.Add(new FwPoint(endPoint.X, endPoint.Y));
                                FwPolyline curve = new FwPolyline(lineEndPoints);
                                var lineDirection = line.Direction;
                                // Direction angles near 0 or π (horizontal) make a U axis, and
                                // angles near π/2 or 3π/2 (vertical) make a V axis, each compared
                                // through OpUtils.IsEqual. A diagonal line gets no axis but is
                                // still added to the footprint curves.
                                if (OpUtils.IsEqual(lineDirection.Angle, 0.0) || OpUtils.IsEqual(lineDirection.Angle, Math.PI))
                                {
                                    FwGridAxis uAxisTag = new FwGridAxis(curve, gridObject, enumGridAxisType.U, false);

                                    // get grid label from customized method
                                    for (int i = 0; i < customGrid.NodeCount; i++)
                                    {
                                        GridCustomNode gridNode = customGrid.CustomGridNodeAt(i);
                                        // A custom segment's label comes from a node that belongs
                                        // to this segment and sits at its start or end. This uses
                                        // the GetGridNodeLabel overload without an axis type.
                                        if (gridNode.SegmentId == seg.Id)
                                        {
                                            if (gridNode.NodeLocation == NodeLocationType.Start || gridNode.NodeLocation == NodeLocationType.End)
                                            {
                                                uAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, gridNode.NodeId);
                                                if (!String.IsNullOrEmpty(uAxisTag.AxisTag)) break; ;
                                            }
                                        }
                                    }
           
                                    gridObject.UAxes.Add(uAxisTag);
                                }
                                else if (OpUtils.IsEqual(lineDirection.Angle, Math.PI / 2.0) || OpUtils.IsEqual(lineDirection.Angle, 3.0 * Math.PI / 2.0))
                                {
                                    FwGridAxis vAxisTag = new FwGridAxis(curve, gridObject, enumGridAxisType.V, false);

                                    // get grid label from customized method
                                    for (int i = 0; i < customGrid.NodeCount; i++)
                                    {
                                        GridCustomNode gridNode = customGrid.CustomGridNodeAt(i);
                                        if (gridNode.SegmentId == seg.Id)
                                        {
                                            if (gridNode.NodeLocation == NodeLocationType.Start || gridNode.NodeLocation == NodeLocationType.End)
                                            {
                                                vAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, gridNode.NodeId);
                                                if (!String.IsNullOrEmpty(vAxisTag.AxisTag)) break; ;
                                            }
                                        }
                                    }
                                    
                                    gridObject.VAxes.Add(vAxisTag);
                                }
                                // Runs for every line segment, whatever its direction.
                                curveList.Add(curve);
                            }
                        }
                    }
                    else if (grid.EnhancedData.GridType == GridTypeEx.Polar)
                    {
                        GridCustomSegmentCollection segs = customGrid.Segments;
                        foreach (GridCustomSegment seg in segs)
                        {
                            Curve2d customSeg = seg.Curve;
                            // In the polar case, every straight segment becomes a U axis
                            // regardless of direction, and arcs become V axes.
                            if (customSeg is LineSegment2d)
                            {
                                LineSegment2d line = customSeg as LineSegment2d;
                                IList<FwPoint> lineEndPoints = new List<FwPoint>();
                                Point2d startPoint = line.StartPoint;
                                Point2d endPoint = line.EndPoint;
                                lineEndPoints.Add(new FwPoint(startPoint.X, startPoint.Y));
                                lineEndPoints.Add(new FwPoint(endPoint.X, endPoint.Y));
                                FwPolyline curve = new FwPolyline(lineEndPoints);
                                FwGridAxis uAxisTag = new FwGridAxis(curve, gridObject, enumGridAxisType.U, false);

                                // get grid label from customized method
                                for (int i = 0; i < customGrid.NodeCount; i++)
                                {
                                    GridCustomNode gridNode = customGrid.CustomGridNodeAt(i);
                                    if (gridNode.SegmentId == seg.Id)
                                    {
                                        if (gridNode.NodeLocation == NodeLocationType.Start || gridNode.NodeLocation == NodeLocationType.End)
                                        {
                                            uAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, gridNode.NodeId);
                                            if (!String.IsNullOrEmpty(uAxisTag.AxisTag)) break;
                                        }
                                    }
                                }

                                gridObject.UAxes.Add(uAxisTag);
                                curveList.Add(curve);
                            }
                            else if (customSeg is CircularArc2d)
                            {
                                CircularArc2d arc = customSeg as CircularArc2d;
                                double radius = arc.Radius;
                                // Zero-radius arcs are skipped entirely, so they add neither an
                                // axis nor a curve.
                                if (radius == 0)
                                    continue;
                                // Unlike the radial base grid, the circle is centred on the arc's
                                // own centre, not on the grid origin.
                                FwCoordinate origin2d = new FwCoordinate(
                                    new FwPoint(arc.Center.X, arc.Center.Y),
                                    new FwVector(1.0, 0.0),
                                    new FwVector(0.0, 1.0));
                                FwCircle circle = new FwCircle(origin2d, radius);

                                // Arc angles in radians are converted to degrees, the same as in
                                // the radial branch.
                                double startAngle = arc.StartAngle * 180.0 / Math.PI;
                                double endAngle = arc.EndAngle * 180.0 / Math.PI;

                                FwTrimmedCurve curve = new FwTrimmedCurve(circle, startAngle, endAngle, true);
                                FwGridAxis vAxisTag = new FwGridAxis(curve, gridObject, enumGridAxisType.V, false);

                                // get grid label from customized method
                                for (int i = 0; i < customGrid.NodeCount; i++)
                                {
                                    GridCustomNode gridNode = customGrid.CustomGridNodeAt(i);
                                    if (gridNode.SegmentId == seg.Id)
                                    {
                                        if (gridNode.NodeLocation == NodeLocationType.Start || gridNode.NodeLocation == NodeLocationType.End)
                                        {
                                            vAxisTag.AxisTag = CmColumnGridHelper.GetGridNodeLabel(grid.Id, gridNode.NodeId);
                                            if (!String.IsNullOrEmpty(vAxisTag.AxisTag)) break;
                                        }
                                    }
                                }

                                gridObject.VAxes.Add(vAxisTag);
                                curveList.Add(curve);
                            }
                        }
                    }
                }
            }

            // GeoRep is replaced by a list holding only the single footprint representation. That
            // representation contains one curve set made of all axis curves, in the order they
            // were built.
            if (curveList.Count > 0)
            {
                FwGeometricCurveSet set = new FwGeometricCurveSet(curveList);
                IList<FwGeometry> bodyCurveList = new List<FwGeometry>();
                bodyCurveList.Add(set);
                bodyRepresentation.GeometryList = bodyCurveList;
                var bodyRepresentationList = new List<FwRepresentation>();
                bodyRepresentationList.Add(bodyRepresentation);
                FwObject.GeoRep = (IList<FwRepresentation>)bodyRepresentationList;
            }
        }

        /// <summary>
        /// The transformation from the constructor is applied after the grid's ECS. This gives the
        /// local coordinate system in which the curves from GeneratePlacement's sibling,
        /// GenerateRepresentation, are expressed.
        /// </summary>
        private void GeneratePlacement(ColumnGrid grid)
        {
            Matrix3d resGridECS = m_transformation * grid.GeoEcs;
            FwCoordinate local = OpUtils.AcadCoord3dToFwCoord(resGridECS.CoordinateSystem3d);

            // The placement is relative to the container's framework object; the "as" cast gives
            // null if that object is not a product.
            FwProductBase container = Container.FwObject as FwProductBase;
            FwObject.Placement = new FwPlacement(ref local, ref container);
        }

        /// <summary>
        /// Grids are not imported here; this returns immediately without reading or creating
        /// anything.
        /// </summary>
        public override void Import()
        {
            return;
        }
        #endregion
    } // class - OpGrid
}
