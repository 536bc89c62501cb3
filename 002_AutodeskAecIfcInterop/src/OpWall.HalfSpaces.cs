/*
 * Builds half-space solids that trim an AEC wall along a cut line, applies them to the wall's IFC
 * body geometry, and wraps geometry as a part under the IFC wall.
 * CreateHalfSpaceForCutLinePointList handles one cut line and keeps its results in the list stored
 * under key -1 of the caller's dictionary. It first calls AdjustCutLinePointList, which extends
 * the points to the profile's extent. It then picks a construction based on the wall type and the
 * layout of the points. CreateVerticalHalfSpace makes one polygonal half space per profile ring
 * for each segment. ApplyHalfSpace subtracts such a list from each solid in a geometry list, and
 * AddBuildingElementPart attaches a geometry list, with the component's material, to the wall's
 * aggregation children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec;


using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop
{
    internal partial class OpWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
        #region PrivateMethods
        /// <summary>
        /// Wraps geomList as the Body of a new building element part and adds the part to
        /// wall.AggregationChildren. The material comes from style component componentIndex. The
        /// part's presentation comes from that component's display name.
        /// </summary>
        private void AddBuildingElementPart(Wall aecWall, WallStyle style, int componentIndex, FwWall wall,
                       IList<FwGeometry> geomList)
        {
            // Create BuildingElementPart.
            String name = GetNameFromAECObject(AecIfcInteropCommon.BUILDINGELEMENTPART);
            // The GUID is derived from AcadObjectId alone; componentIndex does not enter it.
            String guid = OpGuidGenerator.GenerateGUID(AcadObjectId);
            FwBuildingElementPart part = new FwBuildingElementPart(ref guid, ref name);
            part.Description = GetDescriptionFromAECObject();
            part.ObjectType = GetIfcObjectTypeFromAECObject();
            bool hasCurrentLayerOverrides = false;

            // Graphical representation
            FwRepresentation rep = new FwRepresentation("Body");
            // The geometry objects are added to the single Body representation as they are, in
            // list order.
            foreach (FwGeometry geom in geomList)
            {
                rep.GeometryList.Add(geom);
            }
            part.GeoRep.Add(rep);

            // Local ACS origin
            FwCoordinate fwLocalAcs = OpUtils.AcadCoord3dToFwCoord(Matrix3d.Identity.CoordinateSystem3d);
            // An identity coordinate system placed relative to wall.Placement makes the part's
            // geometry share the wall's frame.
            part.Placement = new FwPlacement(ref fwLocalAcs);
            part.Placement.PlacementRelTo = wall.Placement;

            // Object presentation 
            string componentDisplayName = GetComponentDisplayName(componentIndex);
            // hasCurrentLayerOverrides is filled here and only used in the presentation decision
            // below.
            FwGeneralPresentation presentation = GetPresentation(componentDisplayName, out hasCurrentLayerOverrides);

            // Part as single material
            if (style != null && componentIndex >= 0 && componentIndex < style.Components.Count)
            {
                WallStyleComponent wc = style.Components[componentIndex];
                ObjectId materialId = GetComponentMaterialId(aecWall, style.Components[componentIndex]);

                FwMaterial material = OpMaterialDefinitionController.GetInstance().GetMaterial(materialId, wc.Name);
                IList<FwMaterial> matList = new List<FwMaterial>();
                matList.Add(material);
                FwMaterialSelect fwMats = new FwMaterialSelect(material);
                part.MaterialComponents = fwMats;
            }

            bool hasMaterial = part.HasMaterial();
            // This reduces to !hasMaterial || !hasCurrentLayerOverrides: the presentation is left
            // off only when the part has a material and layer overrides are present.
            if (!hasMaterial || (hasMaterial && !hasCurrentLayerOverrides))
            {
                part.ObjectPresentation = presentation;
            }

            wall.AggregationChildren.Add(part);
        }

        /// <summary>
        /// Rewrites, in place, each FwExtrudedAreaSolid or FwCSGSolid in geomList as that solid
        /// minus every half space in halfSpaceList. Other geometry kinds are left untouched. An
        /// empty halfSpaceList changes nothing.
        /// </summary>
        private void ApplyHalfSpace(IList<FwHalfSpaceSolid> halfSpaceList, ref IList<FwGeometry> geomList)
        {
            if (halfSpaceList.Count == 0)
            {
                // Nothing to do
                return;
            }

            FwCSGSolid csg = null;
            for (int i = 0; i < geomList.Count; i++)
            {
                // Every qualifying solid receives the whole halfSpaceList, not just one entry.
                if ((geomList[i] as FwExtrudedAreaSolid) != null ||
                    (geomList[i] as FwCSGSolid) != null)
                {
                    // The first half space must operate on a FwSolid. If first is
                    // FwExtrudedArea solid then we can operate.
                    int startIndex = 0;
                    // An extrusion needs a first Difference to become a CSG tree, which uses up
                    // half space 0. An existing CSG solid is extended from index 0 instead.
                    if ((geomList[i] as FwExtrudedAreaSolid) != null)
                    {
                        // Create a CSG object using the solid and the first half space and
                        // combine it with other half spaces afterwards.
                        csg = new FwCSGSolid((FwExtrudedAreaSolid)geomList[i] as FwExtrudedAreaSolid,
                             (FwSolid)halfSpaceList[0], enumCSGOperator.Difference);
                        startIndex = 1;
                    }
                    else
                    {
                        csg = geomList[i] as FwCSGSolid;
                    }

                    // Example: extrusion E with half spaces H0, H1, H2 gives ((E − H0) − H1) − H2;
                    // an existing CSG solid C gives ((C − H0) − H1) − H2.
                    for (int j = startIndex; j < halfSpaceList.Count; ++j)
                    {
                        csg = new FwCSGSolid(csg, (FwSolid)halfSpaceList[j], enumCSGOperator.Difference);
                    }

                    geomList[i] = (FwGeometry)csg;
                }
            }
        }

        /// <summary>
        /// Turns one cut line into half spaces, appending them to halfSpaceDict[-1], which is
        /// created if absent. isRoofLine chooses which side of the line is closed off. Fewer than
        /// two points returns before the dictionary is touched.
        /// </summary>
        private void CreateHalfSpaceForCutLinePointList(Wall aecWall, Profile baseProfile,
            IList<Point3d> pointList, bool isRoofLine, ref IDictionary<int, IList<FwHalfSpaceSolid>> halfSpaceDict)
        {
            if (pointList.Count < 2)
                return;

            IList<FwHalfSpaceSolid> halfSpaceList;
            // All cut lines share the key -1 list, so repeated calls accumulate half spaces in one
            // list.
            if (halfSpaceDict.ContainsKey(-1))
            {
                halfSpaceList = halfSpaceDict[-1];
            }
            else
            {
                halfSpaceList = new List<FwHalfSpaceSolid>();
                halfSpaceDict.Add(-1, halfSpaceList);
            }
            // This inserts into, and for arc walls overwrites, the caller's list object. Every
            // check below therefore sees the extended points, which for arc walls are in world XY.
            AdjustCutLinePointList(aecWall, baseProfile, ref pointList);

            // When neither wall type matches, or PointsOnSameY holds, no half space is added, but
            // the key -1 entry still exists.
            if (aecWall.WallGeometryType == WallType.RoundWallArc &&
                !PointsOnSameY(pointList) && !HasNonVerticalSegments(pointList))
            {
                CreateVerticalHalfSpace(aecWall, baseProfile, pointList, isRoofLine, ref halfSpaceList);
            }
            else if (aecWall.WallGeometryType == WallType.LineWall && !PointsOnSameY(pointList))
            {
                // With all points on one line, only the first two points define the cut. One half
                // space is made per solid ring, so void rings contribute none.
                if (PointsOnSameLine(pointList))
                {
                    // All cutline points are at same line, so cut entire wall.
                    Point3d point1 = pointList[0];
                    Point3d point2 = pointList[1];
                    foreach (Ring ring in baseProfile.Rings)
                    {
                        if (!ring.IsVoid)
                        {
                            FwPolygonalHalfSpace fwPolyHalfSpace = CreatePolygonalHalfSpace(ring, point1, point2, isRoofLine);
                            // PolygonHalfSpace is an implicit solid, hence let FwPolygonalHalfSpace be derived from FwSolid.
                            halfSpaceList.Add(fwPolyHalfSpace);
                        }
                    }
                }
                else if (!HasZSegments(pointList))
                {
                    // If cut line has no Z segments we could use rings too,
                    // but current way is straight forward.
                    CreateVerticalHalfSpace(aecWall, baseProfile, pointList, isRoofLine, ref halfSpaceList);
                }
                else
                {
                    // Define a polygonal half space bounded by the cut line in the wall's
                    // XZ plane and closed beyond the extreme Z of the cut line.

                    // Find out max and min z.
                    Point3d minZ = new Point3d(0.0, 0.0, double.MaxValue);
                    Point3d maxZ = new Point3d(0.0, 0.0, double.MinValue);
                    foreach (Point3d point in pointList)
                    {
                        minZ = (CompareValues(point.Z, minZ.Z) < 0) ? point : minZ;
                        maxZ = (CompareValues(point.Z, maxZ.Z) > 0) ? point : maxZ;
                    }

                    // Create the profile for half space. The plane y = 0.
                    double z = isRoofLine ? maxZ.Z + 10.0 : minZ.Z - 10.0;
                    // The profile lies in X/Z: the cut-line points, then two points at the offset
                    // z, then the first point again to close it. Example: roof points (0,_,3) and
                    // (5,_,4) give z = 14 and the polygon (0,3),(5,4),(5,14),(0,14),(0,3).
                    IList<FwPoint> pl = new List<FwPoint>();
                    foreach (Point3d p in pointList)
                    {
                        pl.Add(new FwPoint(p.X, p.Z));
                    }
                    pl.Add(new FwPoint(pointList[pointList.Count - 1].X, z));
                    pl.Add(new FwPoint(pointList[0].X, z));
                    pl.Add(pl[0]);

                    FwPolyline line = new FwPolyline(pl);
                    // The position and the plane use the same three axes and differ only in origin
                    // Y: −20 × Width() versus −Width().
                    FwCoordinate halfSpaceCoord =
                        new FwCoordinate(new FwPoint(0.0, -Width() * 20.0, 0.0),
                        new FwVector(1.0, 0.0, 0.0), new FwVector(0.0, 0.0, 1.0),
                        new FwVector(0.0, -1.0, 0.0));

                    FwPlane plane = new FwPlane(new FwPoint(0.0, -Width(), 0.0),
                        new FwVector(1.0, 0.0, 0.0), new FwVector(0.0, 0.0, 1.0),
                        new FwVector(0.0, -1.0, 0.0));
                    FwPolygonalHalfSpace halfSpace = new FwPolygonalHalfSpace(line, halfSpaceCoord, plane, true);
                    halfSpaceList.Add(halfSpace);
                }
            }

            // Key -1 is present on every path that reaches here, since it was added above, so this
            // re-stores the same list object.
            if (halfSpaceDict.ContainsKey(-1))
            {
                halfSpaceDict.Remove(-1);
                halfSpaceDict.Add(-1, halfSpaceList);
            }
        }

        /// <summary>
        /// Extends the cut line so that it spans the base profile. The first point is taken as the
        /// low-X end and the last as the high-X end. A point is prepended or appended when the
        /// profile reaches past that end. Fewer than two points, or a wall type other than line or
        /// arc, leaves the list unchanged.
        /// </summary>
        private void AdjustCutLinePointList(Wall aecWall, Profile baseProfile, ref IList<Point3d> pointList)
        {
            if (pointList.Count < 2)
                return;

            // For line walls, X is compared directly with the profile vertices' X values, and
            // inserted points get Y = 0.
            if (aecWall.WallGeometryType == WallType.LineWall)
            {
                // The x boundary of wall's profile plus the x range of cut line.
                double minOffset = double.MaxValue;
                double maxOffset = double.MinValue;

                foreach (CompoundCurve2dVertex v in baseProfile.Vertices)
                {
                    Point2d p = v.Point;
                    minOffset = Math.Min(p.X, minOffset);
                    p = v.Point;
                    maxOffset = Math.Max(p.X, maxOffset);
                }

                // The new point continues the end segment to x = minOffset. Example: points
                // (2,0,5),(4,0,7) with minOffset 0 have slope (5−7)/(2−4) = 1, so the inserted
                // point is (0,0,(0−2)·1+5) = (0,0,3).
                if (CompareValues(minOffset, pointList[0].X) < 0)
                {
                    Point3d endPnt = pointList[0];
                    Point3d p3d = pointList[1];
                    Point3d offsetPnt = endPnt;
                    // An end segment with equal X or equal Z cannot be extrapolated by the slope
                    // formula, so the end point's Z is kept.
                    if (CompareValues(endPnt.X, p3d.X) == 0 ||
                        CompareValues(endPnt.Z, p3d.Z) == 0)
                    {
                        offsetPnt = new Point3d(minOffset, 0.0, endPnt.Z);
                    }
                    else
                    {
                        offsetPnt = new Point3d(minOffset, 0.0, (minOffset - endPnt.X) *
                            (endPnt.Z - p3d.Z) / (endPnt.X - p3d.X) + endPnt.Z);
                    }
                    pointList.Insert(0, offsetPnt);
                }

                // This mirrors the start-end case, using the last two points and maxOffset.
                if (CompareValues(maxOffset, pointList[pointList.Count - 1].X) > 0)
                {
                    Point3d endPnt = pointList[pointList.Count - 1];
                    Point3d p3d = pointList[pointList.Count - 2];
                    Point3d offsetPnt = endPnt;
                    if (CompareValues(endPnt.X, p3d.X) == 0 ||
                        CompareValues(endPnt.Z, p3d.Z) == 0)
                    {
                        offsetPnt = new Point3d(maxOffset, 0.0, endPnt.Z);
                    }
                    else
                    {
                        offsetPnt = new Point3d(maxOffset, 0.0, (maxOffset - endPnt.X) *
                            (endPnt.Z - p3d.Z) / (endPnt.X - p3d.X) + endPnt.Z);
                    }
                    pointList.Insert(pointList.Count, offsetPnt);
                }
            }
            else
            if (aecWall.WallGeometryType == WallType.RoundWallArc)
            {
                // For arc walls, the cut line's X is treated as arc length from the base arc's
                // start point. Profile vertices are converted to the same measure through their
                // angle about the arc center.
                CircularArc3d arc = aecWall.BaseCurve(true) as CircularArc3d;
                // The x boundary of wall's profile plus the x/y range of cut line.
                double minOffset = double.MaxValue;
                double maxOffset = double.MinValue;

                // Local x-axis is the line from center to start point and local z-axis 
                // is counterclockwise to local x-axis. Basically, we rotate the profile
                // and cut line to local x-plane then process them.
                Point3d startPnt = arc.StartPoint;
                Point3d arcEndPnt = arc.EndPoint;
                Point3d center = arc.Center;
                Vector3d xDir = startPnt - center;
                Vector3d yDir = arcEndPnt - center;
                // zDir is +Z unless the arc's start point lies at the origin within
                // Tolerance.Global.EqualPoint, in which case it is −Z. All GetAngleTo calls and
                // the rotation below depend on this choice.
                Vector3d zDir = (startPnt.DistanceTo(new Point3d(0.0, 0.0, 0.0)) > Tolerance.Global.EqualPoint) ? new Vector3d(0.0, 0.0, 1.0) : new Vector3d(0.0, 0.0, -1.0);

                // Angular range of the profile along the arc, measured from the start point.
                double startAngle = 0;
                // endAngle is the angle from the end direction to the start direction about zDir.
                // Vertex angles are measured the same way, so values from 0 to endAngle cover the
                // arc.
                double endAngle = yDir.GetAngleTo(xDir, zDir);
                double angleSpan = endAngle - startAngle;
                // angleTolerance is a fraction of angleSpan: vertices slightly outside the span
                // still count, while vertices farther out are skipped.
                double angleTolerance = 0.2;
                {
                    foreach (CompoundCurve2dVertex vertex in baseProfile.Vertices)
                    {
                        Vector3d offsetDir = new Vector3d(vertex.Point.X - center.X,
                            vertex.Point.Y - center.Y, 0.0);
                        double angle = offsetDir.GetAngleTo(xDir, zDir);
                        // An angle equal to 2π by CompareValues is the start direction, so it is
                        // folded to 0.
                        angle = (CompareValues(angle, Math.PI * 2.0) == 0) ? 0.0 : angle;
                        // Example with angleSpan = 0.5π. Angle 0.55π exceeds endAngle by 0.1 of
                        // the span and is kept. Angle 1.95π exceeds it by 2.9 spans, wraps to
                        // −0.05π, is then only 0.1 span below 0, and is kept as a negative offset.
                        // Angle 1.5π wraps to −0.5π, a full span below 0, and is skipped.
                        if (angle > endAngle && (angle - endAngle) / angleSpan > angleTolerance)
                        {
                            angle -= Math.PI * 2.0;
                            if (angle < startAngle && (startAngle - angle) / angleSpan > angleTolerance)
                            {
                                continue;
                            }
                        }
                        else
                        if (angle < startAngle && (startAngle - endAngle) / angleSpan > angleTolerance)
                        {
                            angle += Math.PI * 2.0;
                            if (angle > endAngle && (angle - endAngle) / angleSpan > angleTolerance)
                            {
                                continue;
                            }
                        }
                        // Offsets are arc lengths (angle × radius), the same unit as cut-line X.
                        // If no vertex is kept, they stay at double.MaxValue and double.MinValue.
                        minOffset = Math.Min(angle * arc.Radius, minOffset);
                        maxOffset = Math.Max(angle * arc.Radius, maxOffset);
                    }
                }

                // This uses the same end extension as the line-wall branch, applied in arc-length
                // coordinates.
                if (CompareValues(minOffset, pointList[0].X) < 0)
                {
                    Point3d endPnt = pointList[0];
                    Point3d p3d = pointList[1];
                    Point3d offsetPnt = endPnt;
                    if (CompareValues(endPnt.X, p3d.X) == 0 ||
                        CompareValues(endPnt.Z, p3d.Z) == 0)
                    {
                        offsetPnt = new Point3d(minOffset, 0.0, endPnt.Z);
                    }
                    else
                    {
                        offsetPnt = new Point3d(minOffset, 0.0, (minOffset - endPnt.X) *
                            (endPnt.Z - p3d.Z) / (endPnt.X - p3d.X) + endPnt.Z);
                    }
                    pointList.Insert(0, offsetPnt);
                }

                if (CompareValues(maxOffset, pointList[pointList.Count - 1].X) > 0)
                {
                    Point3d endPnt = pointList[pointList.Count - 1];
                    Point3d p3d = pointList[pointList.Count - 2];
                    Point3d offsetPnt = endPnt;
                    if (CompareValues(endPnt.X, p3d.X) == 0 ||
                        CompareValues(endPnt.Z, p3d.Z) == 0)
                    {
                        offsetPnt = new Point3d(maxOffset, 0.0, endPnt.Z);
                    }
                    else
                    {
                        offsetPnt = new Point3d(maxOffset, 0.0, (maxOffset - endPnt.X) *
                            (endPnt.Z - p3d.Z) / (endPnt.X - p3d.X) + endPnt.Z);
                    }
                    pointList.Insert(pointList.Count, offsetPnt);

                }

                // Each X is mapped back to world XY by rotating the start direction by X / Radius
                // about −zDir; Z is kept. Example: radius 10 and X = 5π give a quarter-turn from
                // the start point, on the base arc.
                for (int i = 0; i < pointList.Count; ++i)
                {
                    Point3d point = pointList[i];
                    Vector3d offsetDir = xDir.RotateBy(point.X / arc.Radius, -zDir);
                    pointList[i] = new Point3d(offsetDir.X + center.X, offsetDir.Y + center.Y, point.Z);
                }
            }
        }

        /// <summary>
        /// For each cut-line segment, cuts baseProfile down to the part between the segment's end
        /// points. Each remaining solid ring is extended and becomes a polygonal half space through
        /// that segment, appended to halfSpaceList. Points are expected as AdjustCutLinePointList
        /// leaves them.
        /// </summary>
        private void CreateVerticalHalfSpace(Wall aecWall, Profile baseProfile, IList<Point3d> pointList,
            bool isRoofLine, ref IList<FwHalfSpaceSolid> halfSpaceList)
        {
            if (pointList.Count < 2)
                return;

            // The extreme Z values are used to drop segments that lie entirely at the closed-off
            // extreme.
            double maxZ = double.MinValue;
            double minZ = double.MaxValue;
            foreach (Point3d p in pointList)
            {
                maxZ = Math.Max(p.Z, maxZ);
                minZ = Math.Min(p.Z, minZ);
            }

            bool firstSegment = false;
            bool lastSegment = false;

            // Each i handles the segment from point i−1 to point i. The first and last flags
            // choose which split lines apply.
            for (int i = 1; i < pointList.Count; i++)
            {
                firstSegment = (i == 1) ? true : false;
                lastSegment = (i == (pointList.Count - 1)) ? true : false;

                Point3d first = pointList[i - 1];
                Point3d second = pointList[i];

                // Example: roof-line points with Z 3, 5, 5 give maxZ 5, so only the first segment
                // yields half spaces.
                if (isRoofLine)
                {
                    if (CompareValues(first.Z, maxZ) >= 0 && CompareValues(second.Z, maxZ) >= 0)
                        continue;
                }
                else
                {
                    if (CompareValues(first.Z, minZ) <= 0 && CompareValues(second.Z, minZ) <= 0)
                        continue;
                }

                Point3d center = new Point3d();
                Point3d startPnt = new Point3d();
                Point3d endPnt = new Point3d();
                Vector3d xDir = new Vector3d();
                Vector3d yDir = new Vector3d();
                Vector3d zDir = new Vector3d();
                Line2d location;
                Line2d sima;
                // center, xDir and zDir are filled only for arc walls, and they are read only in
                // the arc-wall ring test below.
                if (aecWall.WallGeometryType == WallType.RoundWallArc)
                {
                    // Split lines run radially through the end points of the segment.
                    CircularArc3d arc = aecWall.BaseCurve(true) as CircularArc3d;
                    startPnt = arc.StartPoint;
                    endPnt = arc.EndPoint;
                    center = arc.Center;
                    xDir = startPnt - center;
                    yDir = endPnt - center;
                    zDir = (startPnt.DistanceTo(new Point3d(0.0, 0.0, 0.0)) > Tolerance.Global.EqualPoint) ? new Vector3d(0.0, 0.0, 1.0) : new Vector3d(0.0, 0.0, -1.0);

                    // The split lines run radially through the two end points and point in
                    // opposite directions. The pairing of directions flips with the sign of zDir.
                    if (zDir.Z >= 0.0)
                    {
                        location = new Line2d(new Point2d(first.X, first.Y), new Vector2d(arc.Center.X -
                            first.X, arc.Center.Y - first.Y));
                        sima = new Line2d(new Point2d(second.X, second.Y), new Vector2d(second.X -
                            arc.Center.X, second.Y - arc.Center.Y));
                    }
                    else
                    {
                        location = new Line2d(new Point2d(first.X, first.Y), new Vector2d(first.X -
                            arc.Center.X, first.Y - arc.Center.Y));
                        sima = new Line2d(new Point2d(second.X, second.Y), new Vector2d(arc.Center.X -
                            second.X, arc.Center.Y - second.Y));
                    }
                }
                else
                {
                    // For line walls, the split lines run parallel to Y through each end point and
                    // point in opposite directions.
                    location = new Line2d(new Point2d(first.X, first.Y), new Vector2d(0.0, -1.0));
                    sima = new Line2d(new Point2d(second.X, second.Y), new Vector2d(0.0, 1.0));
                }

                // Cut the profile down to the part between the end points of the segment.
                Profile profile;
                // The end points were extended to the profile's extent, so the outer side of the
                // first and last segments needs no split. A single segment uses the whole profile.
                if (firstSegment && lastSegment)
                {
                    profile = baseProfile;
                }
                else
                {
                    if (firstSegment)
                    {
                        profile = baseProfile.Split(sima);
                    }
                    else
                    {
                        if (lastSegment)
                        {
                            profile = baseProfile.Split(location);
                        }
                        else
                        {
                            profile = baseProfile.Split(location);
                            // Split may return null; the second split is then skipped and the
                            // segment adds nothing.
                            if (profile != null)
                            {
                                profile = profile.Split(sima);
                            }
                        }
                    }
                }

                //If wall is curved, check if the ring lies between the angles of the segment's end points
                if (profile != null)
                {
                    foreach (Ring ring in profile.Rings)
                    {
                        if (ring.IsValidRing && !ring.IsVoid)
                        {
                            if (aecWall.WallGeometryType == WallType.RoundWallArc)
                            {
                                Vector3d firstDir = new Vector3d(first.X - center.X, first.Y - center.Y, xDir.Z);
                                // Segment end angles are measured the same way as in
                                // AdjustCutLinePointList. An angle equal to 2π is folded to 0.
                                double startAngle = firstDir.GetAngleTo(xDir, zDir);
                                startAngle = (CompareValues(startAngle, Math.PI * 2.0) == 0) ? 0.0 : startAngle;
                                Vector3d secondDir = new Vector3d(second.X - center.X, second.Y - center.Y, xDir.Z);
                                double endAngle = secondDir.GetAngleTo(xDir, zDir);
                                endAngle = (CompareValues(endAngle, Math.PI * 2.0) == 0) ? 0.0 : endAngle;
                                // Wrapping startAngle below endAngle turns a range that crosses
                                // the start direction into one continuous interval.
                                startAngle = (startAngle > endAngle) ? startAngle - Math.PI * 2.0 : startAngle;

                                bool insideSegment = true;
                                foreach (CompoundCurve2dVertex ringVertex in ring.Vertices)
                                {
                                    Point3d vertexPnt = new Point3d(ringVertex.Point.X, ringVertex.Point.Y,
                                        (first.Z + second.Z) / 2.0);
                                    Vector3d vertexDir = new Vector3d(vertexPnt.X - center.X, vertexPnt.Y - center.Y, xDir.Z);
                                    double angle = vertexDir.GetAngleTo(xDir, zDir);
                                    angle = (CompareValues(angle, Math.PI * 2.0) == 0) ? 0.0 : angle;
                                    // Vertex angles a full turn above startAngle are wrapped down
                                    // into the same interval before the range test.
                                    angle = (CompareValues(angle, startAngle + Math.PI * 2.0) >= 0) ? angle - Math.PI * 2.0 : angle;
                                    // One vertex outside [startAngle, endAngle] rejects the whole
                                    // ring for this segment, so no half space is made from it.
                                    if (CompareValues(startAngle, angle) > 0 || CompareValues(endAngle, angle) < 0)
                                    {
                                        insideSegment = false;
                                        break;
                                    }
                                }

                                if (!insideSegment)
                                    continue;  //do not apply this halfspace
                            }

                            // The half space is built from the extended ring and the segment's two
                            // end points. A null result adds nothing.
                            Ring extendedRing = ExtendRing(ring);
                            FwPolygonalHalfSpace hSpace = CreatePolygonalHalfSpace(extendedRing, first, second, isRoofLine);
                            if (hSpace != null)
                            {
                                halfSpaceList.Add(hSpace);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
