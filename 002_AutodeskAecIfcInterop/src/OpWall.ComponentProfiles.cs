namespace Autodesk.Aec.Ifc.Interop
{
    using Autodesk.Aec.Arch.DatabaseServices;
    using Autodesk.Aec.Geometry;
    using Autodesk.Aec.Ifc.Customized;
    using Autodesk.Aec.Ifc.FrameWork;
    using Autodesk.Aec.Ifc.Interop.res;
    using Autodesk.Aec.Ifc.Mapping.OpenIFC;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.PlottingServices;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class represents the interop class for AecWall.
    /// </summary>
    internal partial class OpWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
         /// <summary>
         /// Fraction ExtendRing uses to move the inner arc inward and the outer arc outward.
         /// </summary>
         double overlapFactor = 0.30;

        /// <summary>
        /// Adjust the largest and smallest circular arcs in the ring to slightly smaller and larger arcs,
        /// because if the ring is concave typically no intersection with the subtracter wall could be found
        /// Required to correctly process IFC Open Shell
        /// </summary>
        /// <param name="r">the ring to adjust</param>
        /// <remarks>
        /// This function handles rings that appear concave but are actually valid for IFC export.
        /// It extends the convex hull of concentric arcs to ensure proper geometry representation.
        /// If the input ring doesn't meet certain criteria, it returns the original ring.
        /// </remarks>
        private Ring ExtendRing(Ring r)
        {
            Point2d min, max;
            Ring newRing = r;
            // Find all concentric arc pairs (arcs with the same center)
            CircularArc2d arc1 = null;
            CircularArc2d arc2 = null;
            int i1 = -1;
            int i2 = -1;
            // Only the first pair of concentric arcs found is used. The outer loop stops as soon
            // as a pair is set.
            for (int i = 0; i < r.SegmentCount; i++)
            {
                Segment2d seg = r.Segment(i);
                if (seg.Curve is CircularArc2d)
                {
                    CircularArc2d c1 = seg.Curve as CircularArc2d;
                    for (int j = i + 1; j < r.SegmentCount; j++)
                    {
                        seg = r.Segment(j);
                        if (seg.Curve is CircularArc2d)
                        {
                            CircularArc2d c2 = seg.Curve as CircularArc2d;
                            if (CompareValues(c1.Center.GetDistanceTo(c2.Center), 0) == 0)
                            {
                                // arc1 always becomes the arc with the smaller radius. With equal
                                // radii it is the one that comes later in the ring.
                                if (c1.Radius < c2.Radius)
                                {
                                    arc1 = c1;
                                    i1 = i;
                                    arc2 = c2;
                                    i2 = j;
                                    break;
                                }
                                else
                                {
                                    arc1 = c2;
                                    i1 = j;
                                    arc2 = c1;
                                    i2 = i;
                                    break;
                                }
                            }
                        }
                    }
                    if (arc1 != null && arc2 != null)
                    {
                        break;
                    }
                }
            }
            if (arc1 != null && arc2 != null)
            {
                if (CompareValues(arc1.Center.GetDistanceTo(arc2.Center), 0) == 0)
                {
                    // Arcs that are neighbours in the ring, including the last and the first
                    // segment, are left alone, and the original ring is returned unchanged.
                    if (Math.Abs(i1 - i2) != 1 && Math.Abs(i1 - i2) != r.SegmentCount - 1)
                    {
                        double minAngle = arc1.StartAngle;
                        double maxAngle = arc1.EndAngle;
                        double minRad = arc1.Radius;
                        Vector2d minVector = arc1.ReferenceVector;
                        double minAngle2 = arc2.StartAngle;
                        double maxAngle2 = arc2.EndAngle;
                        double maxRad = arc2.Radius;
                        Vector2d minVector2 = arc2.ReferenceVector;
                        // Store original center point before any transformations
                        Point2d originalCenter = arc1.Center;

                        // Iterate through all vertices to find the convex hull
                        foreach (CompoundCurve2dVertex v in r.Vertices)
                        {
                            // The radii widen to the nearest and farthest vertex from the shared
                            // center, so the rebuilt arcs reach every point of the ring.
                            minRad = Math.Min(minRad, v.Point.GetDistanceTo(originalCenter));
                            maxRad = Math.Max(maxRad, v.Point.GetDistanceTo(originalCenter));
                            Vector2d vec = v.Point - arc1.Center;
                            double angle = vec.Angle;
                            // Ensures proper extension when dealing with arcs in either direction
                            // by calculating relative angles from the center to each vertex.
                            double relativeAngle = arc1.IsClockWise ? -(angle - arc1.ReferenceVector.Angle) : angle - arc1.ReferenceVector.Angle;
                            // The angular spans also widen to cover every vertex as seen from the
                            // center. Each is measured from that arc's reference vector in that
                            // arc's own direction.
                            minAngle = Math.Min(minAngle, relativeAngle);
                            maxAngle = Math.Max(maxAngle, relativeAngle);

                            double angle2 = arc2.IsClockWise ? -(angle - arc2.ReferenceVector.Angle) : angle - arc2.ReferenceVector.Angle;
                            minAngle2 = Math.Min(minAngle2, angle2);
                            maxAngle2 = Math.Max(maxAngle2, angle2);
                        }

                        double radDif = maxRad - minRad;
                        // Each radius moves by the smaller of 30 percent of the radial span and 30
                        // percent of the radius itself, so a positive inner radius stays positive.
                        // Example: radii 2 and 3 give a span of 1, newMinRad = max(1.7, 1.4) = 1.7
                        // and newMaxRad = min(3.3, 3.9) = 3.3.
                        double newMinRad = Math.Max(minRad - radDif * overlapFactor, minRad * (1 - overlapFactor));
                        double newMaxRad = Math.Min(maxRad + radDif * overlapFactor, maxRad * (1 + overlapFactor));

                        CircularArc2d newArc1 = new CircularArc2d(arc1.Center, newMinRad, minAngle, maxAngle, arc1.ReferenceVector, arc1.IsClockWise);
                        CircularArc2d newArc2 = new CircularArc2d(arc2.Center, newMaxRad, minAngle2, maxAngle2, arc2.ReferenceVector, arc2.IsClockWise);
                        Segment2d newSeg1 = new Segment2d(newArc1);
                        // The two straight connectors join the inner arc's end to the outer arc's
                        // start and then lead back, closing the ring. All other segments of the
                        // original ring are dropped.
                        Segment2d newSeg2 = new Segment2d(newArc1.EndPoint, newArc2.StartPoint);
                        Segment2d newSeg3 = new Segment2d(newArc2);
                        Segment2d newSeg4 = new Segment2d(newArc2.EndPoint, newArc1.StartPoint);
                        newRing = new Ring();
                        newRing.AddSegment(newSeg1);
                        newRing.AddSegment(newSeg2);
                        newRing.AddSegment(newSeg3);
                        newRing.AddSegment(newSeg4);
                    }
                }
            }
            else
            {
                // Without a concentric pair, the ring is replaced by its axis-aligned bounding
                // rectangle.
                r.Extent(out min, out max);
                // Clockwise ring containing 4 segments
                Segment2d seg1 = new Segment2d(min, new Point2d(min.X, max.Y));
                Segment2d seg2 = new Segment2d(new Point2d(min.X, max.Y), max);
                Segment2d seg3 = new Segment2d(max, new Point2d(max.X, min.Y));
                Segment2d seg4 = new Segment2d(new Point2d(max.X, min.Y), min);

                newRing = new Ring();
                newRing.AddSegment(seg1);
                newRing.AddSegment(seg2);
                newRing.AddSegment(seg3);
                newRing.AddSegment(seg4);
            }

            // Falls back to the original ring whenever the rebuilt one is not a valid closed ring.
            if (!newRing.IsValidRing || !newRing.IsClosed)
            {
                newRing = r;
            }
            return newRing;
        }

        /// <summary>
        /// Determines if three points are on the same line
        /// </summary>
        /// <param name="p1">First point</param>
        /// <param name="p2">Second point</param>
        /// <param name="p3">Third point</param>
        /// <returns>True if the points are collinear, false otherwise</returns>
        private bool PointsOnSameLine(Point2d p1, Point2d p2, Point2d p3)
        {
            // Check if any two points are coincident
            if (p1.GetDistanceTo(p2) <= Tolerance.Global.EqualPoint || 
                p2.GetDistanceTo(p3) <= Tolerance.Global.EqualPoint ||
                p3.GetDistanceTo(p1) <= Tolerance.Global.EqualPoint)
            {
                // If any two points are coincident, all points are trivially on the same line
                return true;
            }
            
            // Calculate vectors between points
            Vector2d v1 = p1 - p2;
            // Points in order along a line give an angle of 0, and a turn straight back gives PI.
            // Both count as collinear.
            Vector2d v2 = p2 - p3;
            
            // Calculate angle between vectors
            double angle = v1.GetAngleTo(v2);
            
            // Check if vectors are parallel or anti-parallel
            // For collinear points, angle should be 0° or 180°
            if (angle <= Tolerance.Global.EqualVector || 
                Math.Abs(Math.PI - angle) <= Tolerance.Global.EqualVector)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Creates FwPolygonalHalfSpace object
        /// </summary>
        /// <param name="r">Profile ring</param>
        /// <param name="p1">Start point</param>
        /// <param name="p2">End point</param>
        /// <param name="extrudeUp">True if extrude to top, false if extrude to bottom</param>
        /// <returns>FwPolygonalHalfSpace object</returns>
        private FwPolygonalHalfSpace CreatePolygonalHalfSpace(Ring r, Point3d p1, Point3d p2, bool extrudeUp)
        {
            // Prevent degenerate planes
            if (p1.DistanceTo(p2) <= Tolerance.Global.EqualPoint || CompareValues(p1.X, p2.X) == 0)
            {
                // A zero-length segment, or a vertical one with equal X, gives null, so callers
                // get no half space for it.
                return null;
            }

            FwCurve fwBoundary = OpGeometryFactory.GetInstance().CreateCurve(r);
            FwCoordinate coor = OpUtils.AcadCoord3dToFwCoord(Matrix3d.Identity.CoordinateSystem3d);
            // The plane origin takes X and Z from p1 with Y set to 0, the plane the cut-line
            // points lie in.
            FwPoint origin = new FwPoint(p1.X, 0, p1.Z);
            Vector3d ltXaxis, ltYaxis, ltZaxis;

            if (CompareValues(p1.Z, p2.Z) == 0)
            {
                // Horizontal plane
                ltXaxis = new Vector3d(1, 0, 0);
                ltYaxis = new Vector3d(0, 1, 0);
                ltZaxis = new Vector3d(0, 0, 1);
            }
            else
            {
                // The X axis runs along the segment in the XZ plane. Any difference in Y is left
                // out of it.
                ltXaxis = new Vector3d(p2.X - p1.X, 0, p2.Z - p1.Z);
                ltXaxis = ltXaxis.GetNormal();

                // The Y axis is +Y unless p2.Y differs from p1.Y. In that case it points toward
                // p2's side.
                if (CompareValues(p2.Y, p1.Y) == 0)
                {
                    ltYaxis = new Vector3d(0, 1, 0);
                }
                else
                {
                    ltYaxis = new Vector3d(0, p2.Y - p1.Y, 0);
                }

                ltYaxis = ltYaxis.GetNormal();
                // The normal is X cross Y, so it stands perpendicular to the segment and tilts
                // with its slope.
                ltZaxis = ltXaxis.CrossProduct(ltYaxis);
            }

            FwVector xaxis = new FwVector(ltXaxis.X, ltXaxis.Y, ltXaxis.Z);
            FwVector yaxis = new FwVector(ltYaxis.X, ltYaxis.Y, ltYaxis.Z);
            FwVector zaxis = new FwVector(ltZaxis.X, ltZaxis.Y, ltZaxis.Z);
            FwPlane plane = new FwPlane(origin, xaxis, yaxis, zaxis);
            // The flag passed is the inverse of extrudeUp.
            FwPolygonalHalfSpace polygonalHalfSpace = new FwPolygonalHalfSpace(fwBoundary, coor, plane, !extrudeUp);
            return polygonalHalfSpace;
        }

        /// <summary>
        /// Returns true if the points define non-vertical segments
        /// </summary>
        /// <param name="pointList">point list representing a polyline</param>
        /// <returns>bool</returns>
        private bool HasZSegments(IList<Point3d> pointList)
        {
            bool hasNonVerticalSegment = false;

            if (pointList.Count >= 2)
            {
                for (int i = 1; i < pointList.Count; i++)
                {
                    if (CompareValues(pointList[i].Z, pointList[i - 1].Z) != 0)
                    {
                        // if Z value is different for 2 consecutive points
                        // then the segment is not vertical
                        if (CompareValues(pointList[i].X, pointList[i - 1].X) < 0)
                        {
                            // and the X is smaller for the later point
                            hasNonVerticalSegment = true;
                            break;
                        }
                    }
                }
            }
            return hasNonVerticalSegment;
        }

        /// <summary>
        /// checks whether all specified points are aligned
        /// </summary>
        /// <param name="pointList">point list</param>
        /// <returns>bool</returns>
        private bool PointsOnSameLine(IList<Point3d> pointList)
        {
            bool onSameLine = true;
            // Fewer than three points count as lying on one line.
            if (pointList.Count >= 3)
            {
                for (int i = 2; i < pointList.Count; i++)
                {
                    Point3d p1 = pointList[i - 2];
                    Point3d p2 = pointList[i - 1];
                    Point3d p3 = pointList[i];
                    // Triples whose three points share one Z are skipped, so flat runs never end
                    // the line.
                    if (CompareValues(p1.Z, p2.Z) != 0 || CompareValues(p2.Z, p3.Z) != 0)
                    {
                        // A flat segment next to a sloped one is treated as a bend.
                        if ((CompareValues(p1.Z, p2.Z) == 0 && CompareValues(p2.Z, p3.Z) != 0) ||
                            (CompareValues(p1.Z, p2.Z) != 0 && CompareValues(p2.Z, p3.Z) == 0))
                        {
                            onSameLine = false;
                            break;
                        }
                        // Both Z differences are nonzero here, so the slopes dX/dZ are defined.
                        // Example: (0,0,0), (1,0,2), (2,0,4) give k1 = k2 = 0.5.
                        double k1 = (p1.X - p2.X) / (p1.Z - p2.Z);
                        double k2 = (p2.X - p3.X) / (p2.Z - p3.Z);
                        if (k1 != k2)
                        {
                            onSameLine = false;
                            break;
                        }
                    }
                }
            }

            return onSameLine;
        }

        /// <summary>
        /// Returns true if the points define non-vertical segments
        /// </summary>
        /// <param name="pointList">point list representing a polyline</param>
        /// <returns>bool</returns>
        private bool HasNonVerticalSegments(IList<Point3d> pointList)
        {
            bool hasNonVerticalSegment = false;

            if (pointList.Count >= 2)
            {
                for (int i = 1; i < pointList.Count; i++)
                {
                    if (CompareValues(pointList[i].Z, pointList[i - 1].Z) != 0)
                    {
                        // if Z value is different for 2 consecutive points
                        // then the segment is not vertical
                        if (CompareValues(pointList[i].X, pointList[i - 1].X) != 0)
                        {
                            // and the X is different for any 2 consecutive points
                            hasNonVerticalSegment = true;
                            break;
                        }
                    }
                }
            }
            return hasNonVerticalSegment;
        }

        /// <summary>
        /// Returns true if all points lie onto a vertical line parallel to Y axis
        /// </summary>
        /// <param name="pointList">point list representing a polyline</param>
        /// <returns>bool</returns>
        private bool PointsOnSameY(IList<Point3d> pointList)
        {
            bool onSameY = true;

            if (pointList.Count >= 2)
            {
                for (int i = 1; i < pointList.Count; i++)
                {
                    // The check reads Z, the height of cut-line points, so true means every point
                    // has the same height. Fewer than two points also give true.
                    if (CompareValues(pointList[i].Z, pointList[i - 1].Z) != 0)
                    {
                        // if the Z value is different for 2 consecutive points
                        // then the segment is not vertical
                        // and the points are not on the same Y
                        onSameY = false;
                        break;
                    }
                }
            }

            return onSameY;
        }

        /// <summary>
        /// Creates FwExtrudedAreaSolid
        /// </summary>
        /// <param name="profile">The profile of extrusion</param>
        /// <param name="elevation">The elevation of base</param>
        /// <param name="height">The height of extrusion</param>
        /// <returns>The extruded area solid</returns>
        private FwExtrudedAreaSolid CreateFwExtrusion(FwProfile profile, double elevation, double height)
        {
            if (profile == null)
            {
                return null;
            }

            // The solid rises along Z by height from a base placed at elevation, with axes
            // parallel to the world axes.
            FwVector extrusion = new FwVector(0, 0, height);
            FwCoordinate coordSystem = new FwCoordinate(
                new FwPoint(0, 0, elevation),
                new FwVector(1, 0, 0),
                new FwVector(0, 1, 0),
                new FwVector(0, 0, 1));
            FwExtrudedAreaSolid extrusionArea = new FwExtrudedAreaSolid(extrusion, coordSystem, profile);
            return extrusionArea;
        }

        /// <summary>
        /// Analyse wall components
        /// </summary>
        /// <param name="aecWall">Wall</param>
        /// <param name="roofLinePoints">wall roof line points</param>
        /// <param name="floorLinePoints">wall floor line points</param>
        /// <param name="componentList">wall component list</param>
        private void AnalyseWallComponents(Wall aecWall, out IList<Point3d> roofLinePoints, out IList<Point3d> floorLinePoints, out IList<WallComponent> componentList)
        {
            double topOffset = aecWall.BaseHeight;
            double topCutLineOffset = aecWall.BaseHeight;
            if (aecWall.RoofLine != null)
            {
                // topOffset receives the highest roof-line anchor and topCutLineOffset the lowest.
                // Both keep BaseHeight when there is no roof line.
                roofLinePoints = this.CutLinePosition(aecWall.RoofLine, out topOffset, out topCutLineOffset);
            }
            else
            {
                // negative height wall or there is no Roof line is considered as no Roof line
                roofLinePoints = new List<Point3d>();
            }

            double bottomOffset = 0;
            double bottomCutLineOffset = 0;
            if (aecWall.FloorLine != null)
            {
                // bottomOffset receives the highest floor-line anchor and bottomCutLineOffset the
                // lowest. Both stay 0 without a floor line.
                floorLinePoints = this.CutLinePosition(aecWall.FloorLine, out bottomOffset, out bottomCutLineOffset);
            }
            else
            {
                // No Floor line is considered as const Z = 0
                floorLinePoints = new List<Point3d>();
            }

            componentList = new List<WallComponent>();
            // Components tied to the roof line use its highest point, and those tied to the floor
            // line use its lowest point.
            double effectiveTopOffset = topOffset;
            double effectiveBottomOffset = bottomCutLineOffset;
            double wallBaseHeight = aecWall.BaseHeight;
            WallStyle style = (aecWall as Autodesk.Aec.DatabaseServices.Entity).StyleId.GetObject(OpenMode.ForRead) as WallStyle;
            for (int i = 0; i < style.Components.Count; i++)
            {
                WallStyleComponentPosition comPos = style.Components[i].Position;

                double startOffset = this.EvaluateWallElevation(comPos.StartElevation, effectiveTopOffset, effectiveBottomOffset, wallBaseHeight);
                double endOffset = this.EvaluateWallElevation(comPos.EndElevation, effectiveTopOffset, effectiveBottomOffset, wallBaseHeight);

                double componentCutPosition = startOffset;
                double effectiveEndOffset = endOffset;

                // Raising the cut base to the floor line's highest point keeps the cut plane above
                // the floor wherever the floor line crosses the component.
                if (bottomOffset > startOffset && bottomOffset < endOffset)
                {
                    componentCutPosition = bottomOffset;
                }
                else if (bottomOffset >= endOffset)  // component outside floor cut line
                {
                    // the whole component lies below the floor line,
                    // use the top of the component as the cut line
                     componentCutPosition = endOffset;
                }

                if (topCutLineOffset < endOffset && topCutLineOffset > startOffset)
                {
                    effectiveEndOffset = topCutLineOffset;
                }
                else if (topCutLineOffset <= startOffset)   // component outside roof cut line
                {
                    // the whole component lies above the roof line,
                    // use the bottom of the component as the cut line
                    effectiveEndOffset = startOffset;
                }

                // The cut plane sits halfway through the part of the component left between the
                // floor and roof cut lines. Example: a component from 0 to 3, with a floor line
                // peaking at 1 and a roof line dipping to 2.5, gives a cut at (1 + 2.5) / 2 =
                // 1.75.
                double effectiveCutPos = (componentCutPosition + effectiveEndOffset) / 2;

                // The stored height is the full, unclipped endOffset - startOffset. Only the cut
                // position takes the cut lines into account.
                WallComponent wallComponent = new WallComponent(i, startOffset, endOffset - startOffset, effectiveCutPos);
                componentList.Add(wallComponent);
            }
            this.GetComponentProfiles(aecWall, ref componentList);
        }

        /// <summary>
        /// Gets profiles of all components of wall
        /// </summary>
        /// <param name="aecWall">wall</param>
        /// <param name="compList">component list</param>
        private void GetComponentProfiles(Wall aecWall, ref IList<WallComponent> compList)
        {
            // component index along with the profile list
            IDictionary<int, IList<Autodesk.Aec.Geometry.Profile>> compProfMap = new Dictionary<int, IList<Autodesk.Aec.Geometry.Profile>>();

            for (int i = 0; i < compList.Count; i++)
            {
                WallComponent compItem = compList[i];
                // only handle components which is not added into the map:
                if (!compProfMap.ContainsKey(compItem.Index))
                {
                    // get the profile list for all components that intersects the cut line
                    IList<ProfileComponentIndexPair> compIndexProfilePairList = this.GetWallComponentProfiles(aecWall, compItem.CutPosition);
                    if (compIndexProfilePairList == null)
                    {
                        continue;
                    }
                    IList<Autodesk.Aec.Geometry.Profile> compProfileList = null;
                    foreach (var pair in compIndexProfilePairList)
                    {
                        // only add profiles for the component being processed for
                        if (compProfMap.ContainsKey(pair.ComponentIndex))
                        {
                            continue;
                        }
                        else
                        {
                            compProfileList = new List<Autodesk.Aec.Geometry.Profile>();
                            foreach (var profile in pair.ProfileList)
                            {
                                if (profile != null && profile.IsValidProfile(true) && profile.Vertices.Count != 0)
                                {
                                    // the profile is valid
                                    compProfileList.Add(profile);
                                }
                            }
                            // A component whose profiles are all invalid stays unmapped here, so a
                            // later component's cut height can still supply them.
                            if (compProfileList.Count != 0)
                            {
                                // only map the profiles that are valid for exporting
                                compProfMap[pair.ComponentIndex] = compProfileList;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < compList.Count; i++)
            {
                WallComponent compItem = compList[i];
                if (compProfMap.ContainsKey(compItem.Index))
                {
                    compItem.ProfileList = compProfMap[compItem.Index];
                    // Writing the item back at the same index keeps the list in the order of the
                    // style's component indices.
                    compList.RemoveAt(i);
                    compList.Insert(i, compItem);
                }
                else
                {
                    // The component stays in the list without profiles; only a warning is logged.
                    OpLogger.LogAppWarning(this, string.Format("No proper profile is generated for component {0}", compItem.Index));
                }
            }
        }

        /// <summary>
        /// Gets the wall component profile list
        /// </summary>
        /// <param name="aecWall">Wall</param>
        /// <param name="cutPlaneHeight">Cut Plane height</param>
        /// <returns>wall component profile list</returns>
        private IList<ProfileComponentIndexPair> GetWallComponentProfiles(Wall aecWall, double cutPlaneHeight)
        {
            IList<ProfileComponentIndexPair> profileList = null;

            bool dontCleanup = false;

            // Wall plan section will return MultipleResults exception if BaseHeight of the wall is 0.
            try
            {
                // The first attempt keeps wall cleanup on. An exception, or any profile that
                // cannot be healed into valid profiles, switches to a second cut with cleanup
                // disabled.
                profileList = this.GetWallPlanSection(aecWall, cutPlaneHeight, dontCleanup);

                foreach (ProfileComponentIndexPair item in profileList)
                {
                    List<Autodesk.Aec.Geometry.Profile> tmpProfilelist = new List<Autodesk.Aec.Geometry.Profile>();
                    for (int i = 0; i < item.ProfileList.Count; i++)
                    {
                        Autodesk.Aec.Geometry.Profile profile = item.ProfileList[i];
                        IList<Autodesk.Aec.Geometry.Profile> healProfileList = this.HealProfile(profile);

                        if (healProfileList.Count == 0)
                        {
                            dontCleanup = true; //the profile is not valid
                        }

                        foreach (var healdedProfile in healProfileList)
                        {
                            if (healdedProfile == null || !healdedProfile.IsValidProfile(usePointInPolygonCheck: true))
                            {
                                dontCleanup = true; //the profile is not valid
                                break;
                            }
                        }

                        if (dontCleanup)
                        {
                            // This leaves only the current item's profile loop. Later items are
                            // still processed, but their results are discarded because the section
                            // is cut again below.
                            break;
                        }
                        else
                        {
                            tmpProfilelist.AddRange(healProfileList);
                        }
                    }
                    item.ProfileList.Clear();
                    item.ProfileList = tmpProfilelist;
                }
            }
            catch (Exception)
            {
                dontCleanup = true;
            }

            if (dontCleanup)
            {
                // Analytic mode need be disabled as profile need be cleaned up
                profileList = this.GetWallPlanSection(aecWall, cutPlaneHeight, true);
            }

            return profileList;
        }

        /// <summary>
        /// Gets the profile list of a wall cut
        /// </summary>
        /// <param name="aecWall">wall</param>
        /// <param name="cutPlaneHeight">cut plane height</param>
        /// <param name="dontCleanup">dont clean up</param>
        /// <returns>The profile list of a wall cut</returns>
        private IList<ProfileComponentIndexPair> GetWallPlanSection(Wall aecWall, double cutPlaneHeight, bool dontCleanup)
        {
            Wall wall = aecWall;
            // The flag is changed only on a clone, so the wall in the drawing keeps its own
            // DontCleanup setting. No clone is made when the flag already matches.
            if (wall.DontCleanup != dontCleanup)
            {
                wall = (Wall)aecWall.Clone();
                wall.DontCleanup = dontCleanup;
            }

            WallPlanSection section = wall.GetWallPlanSection(
                cutPlaneHeight,
                cutPlaneHeight,
                getRawProfile: false,
                considerFill: false,
                explodeBlocks: true,
                considerHiddenComponents: false,
                tryReuseResult: false,
                breakAtOpenings: true,
                returnOpeningProfiles: true,
                getDualProfile: false,
                considerRoofProfileParts: true);

            IList<ProfileComponentIndexPair> profileList = new List<ProfileComponentIndexPair>();

            foreach (WallPlanSectionProfile wallPlanSectionProfile in section.WallPlanSectionProfiles)
            {
                ProfileComponentIndexPair item = new ProfileComponentIndexPair(wallPlanSectionProfile.Profile, wallPlanSectionProfile.ComponentIndex);
                profileList.Add(item);
            }
            return profileList;
        }

        /// <summary>
        /// try to heal the profile to be valid 
        /// </summary>
        /// <param name="profileToHeal">profile being processed</param>
        /// <returns>healthy profile list</returns>
        private IList<Autodesk.Aec.Geometry.Profile> HealProfile(Autodesk.Aec.Geometry.Profile profileToHeal)
        {
            IList<Autodesk.Aec.Geometry.Profile> result = new List<Autodesk.Aec.Geometry.Profile>();
            // A null profile gives an empty list, which the caller treats as not healable.
            if (profileToHeal == null)
            {
                return result;
            }

            // Healing runs from least to most invasive: the profile as it is, then without
            // invisible segments, then the union of its rings, then each solid ring on its own.
            if (profileToHeal.IsValidProfile(true))
            {
                result.Add(profileToHeal);
                return result;
            }

            Autodesk.Aec.Geometry.Profile tmpProfile = InteropUtils.RemoveInvisibleSegments(profileToHeal);
            if (tmpProfile.IsValidProfile(true))
            {
                result.Add(tmpProfile);
                return result;
            }

            bool hasInValidRing = false;
            bool hasVoid = false;
            foreach (Ring item in profileToHeal.Rings)
            {
                hasInValidRing = hasInValidRing || !item.IsValidRing;
                hasVoid = hasVoid || item.IsVoid;
            }
            // Any invalid ring ends healing with an empty list, before the union and split steps
            // below are tried.
            if (hasInValidRing)
            {
                return result;
            }

            Autodesk.Aec.Geometry.Profile unionProfile = new Autodesk.Aec.Geometry.Profile();
            foreach (Ring item in profileToHeal.Rings)
            {
                tmpProfile = new Autodesk.Aec.Geometry.Profile();
                tmpProfile.AddRing((Ring)item.Clone());
                // Each ring is added as a separate one-ring profile, so overlapping rings merge
                // into one outline.
                unionProfile = unionProfile.UnionWith(tmpProfile, Tolerance.Global);
            }
            if (unionProfile.IsValidProfile(true))
            {
                result.Add(unionProfile);
                return result;
            }
            else
            {
                // Splitting is only done without voids, because the solid rings alone would lose
                // the holes the voids cut out. When voids exist and the union fails, the list
                // stays empty.
                if (!hasVoid)
                {
                    foreach (Ring item in profileToHeal.Rings)
                    {
                        if (!item.IsVoid)
                        {
                            tmpProfile = new Autodesk.Aec.Geometry.Profile();
                            tmpProfile.AddRing((Ring)item.Clone());
                            result.Add(tmpProfile);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Evaluates the wall elevation for a wall component.
        /// </summary>
        /// <param name="elevation">Elevation info of the component</param>
        /// <param name="topElevation">The top elevation of wall</param>
        /// <param name="bottomElevation">The bottom elevation of wall</param>
        /// <param name="baseHeight">The base height of wall</param>
        /// <returns>The evaluated elevation value of the wall component</returns>
        private double EvaluateWallElevation(WallElevation elevation, double topElevation, double bottomElevation, double baseHeight)
        {
            double elevationOffset = elevation.ElevationOffset;
            // The component offset is added to the reference level its type selects. Example: an
            // offset of 0.1 AtRoofLine with a top elevation of 3 gives 3.1. AtWallBase, and any
            // type not listed, return the bare offset.
            switch (elevation.ElevationType)
            {
                case WallElevationType.AtBaseHeight:                // Base Height
                    elevationOffset += baseHeight;
                    break;
                case WallElevationType.AtFloorLine:
                    elevationOffset += bottomElevation;
                    break;
                case WallElevationType.AtRoofLine:
                    elevationOffset += topElevation;
                    break;
                case WallElevationType.AtWallBase:                  // Start Elevation
                    break;
            }
            return elevationOffset;
        }

        /// <summary>
        /// Gets the position of a cutline.
        /// </summary>
        /// <param name="cutLine">cutLine to be measured</param>
        /// <param name="maxVerticalOffset">position out parameter with max vertical offset</param>
        /// <param name="minVerticalOffset">position out parameter with min vertical offset</param>
        /// <returns>A point is list representation of the cutLine</returns>
        private IList<Point3d> CutLinePosition(WallCutLine cutLine, out double maxVerticalOffset, out double minVerticalOffset)
        {
            // Cut-line points carry the horizontal distance along the wall in X, 0 in Y and the
            // height in Z. The point-list helpers in this class read slopes and levels from X and
            // Z.
            IList<Point3d> cutLinePoints = new List<Point3d>();

            // With no anchors, the offsets keep Double.MinValue and Double.MaxValue and are
            // returned that way, together with an empty point list.
            maxVerticalOffset = Double.MinValue;
            minVerticalOffset = Double.MaxValue;
            double horizontalDist, verticalDist;

            if (cutLine != null)
            {
                for (int i = 0; i < cutLine.Anchors.Count; i++)
                {
                    cutLine.CalculateAnchorPositionAt(i, out horizontalDist, out verticalDist, WallCutLineCalculationType.WorldSpace);
                    maxVerticalOffset = Math.Max(maxVerticalOffset, verticalDist);
                    minVerticalOffset = Math.Min(minVerticalOffset, verticalDist);
                    cutLinePoints.Add(new Point3d(horizontalDist, 0, verticalDist));
                }
            }

            return cutLinePoints;
        }

        /// <summary>
        /// Gets the horizontal offset status of wall components
        /// </summary>
        /// <param name="aecWall">Wall</param>
        /// <param name="bHasSideBySideComponents">indicates that if the horizontal projection of the component has any deviation</param>
        /// <param name="bHasOverlappedComponents">indicates that if the horizontal projection of the component is a line or any components are overlapped</param>
        private void GetHorizontalComponentOffset(
            Wall aecWall,
            out bool bHasSideBySideComponents,
            out bool bHasOverlappedComponents)
        {
            ObjectId wallStyleId = (aecWall as Autodesk.Aec.DatabaseServices.Entity).StyleId;
            WallStyle wallStyle = (wallStyleId.GetObject(OpenMode.ForRead)) as WallStyle;
            bHasSideBySideComponents = true;
            bHasOverlappedComponents = false;
            // Components are walked in the order GetSortedAecWallComponent returns, and only
            // neighbours in that order are compared.
            List<WallCompEdgeOffset> wallCompSortedList = GetSortedAecWallComponent(aecWall);

            double lastOffset = 0;
            double lastWidth = 0;
            double firstOffset = 0;     // We need to re-adjust x value according to the left bound of the wall
            WallElevation lastElevationStart = null;
            WallElevation lastElevationEnd = null;
            for (int j = 0; j < wallCompSortedList.Count; ++j)
            {
                double curOffset = wallCompSortedList[j].EdgeOffset;
                int index = wallCompSortedList[j].Index;
                WallStyleComponent comp = wallStyle.Components[index];
                WallStyleComponentPosition pos = comp.Position;
                double currentCompWidth = wallCompSortedList[j].ComponentWidth;
                if (j == 0)
                {
                    firstOffset = curOffset;
                }

                WallElevation elevationStart = pos.StartElevation;
                WallElevation elevationEnd = pos.EndElevation;
                if (j != 0)
                {
                    // A gap between one component's far edge and the next one's edge means the
                    // components are not side by side. Example: a component at 0 with width 0.1
                    // followed by one at 0.15 leaves a gap of 0.05.
                    if (OpUtils.IsLesserThan(lastOffset + lastWidth, curOffset))
                    {
                        bHasSideBySideComponents = false;
                    }

                    // A next edge that starts inside the previous component's width marks an
                    // overlap. A component at 0 with width 0.1 followed by one at 0.05 overlaps,
                    // while a start at exactly 0.1 only touches and sets neither flag.
                    if (!bHasOverlappedComponents &&
                        OpUtils.IsLesserThanOrEqual(lastOffset, curOffset) &&
                        OpUtils.IsLesserThan(curOffset, (lastOffset + lastWidth)))
                    {
                        bHasOverlappedComponents = true;
                    }
                }
                lastOffset = curOffset;
                lastWidth = currentCompWidth;
                lastElevationStart = wallStyle.Components[index].Position.StartElevation;
                lastElevationEnd = wallStyle.Components[index].Position.EndElevation;
            }

            // The warning is logged once per wall and names its style.
            if (bHasOverlappedComponents)
            {
                string msg = AecIfcInteropCommon.MSG_WARNING_WALL_COMPONENTS_OVERLAP;
                msg = string.Format(msg, wallStyle.Name);
                OpLogger.LogAppWarning(this, msg);
            }
        }
    }
}
