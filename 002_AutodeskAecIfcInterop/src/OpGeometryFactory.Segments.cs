using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Arch;
using Autodesk.Aec.Ifc.Customized;

namespace Autodesk.Aec.Ifc.Interop
{
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
        /// <summary>
        /// This method create a List to store the Segment2d of a 2d curve.
        /// It will read the input FwCurve instance and only process these
        /// kind of curve:
        /// 1. Trimmed Curve
        /// 2. Composite Curve
        /// 3. Poly Line
        /// 
        /// Other kind of curve won't be processed by this method since other kind
        /// of curve segment is not used here.
        /// </summary>
        /// <param name="curve">FwCurve instance</param>
        /// <returns>List<Segment2d></returns>
        private List<Autodesk.Aec.Geometry.Segment2d> CreateSegment2D(FwCurve curve)
        {
            // The list is created before the null check, so a null curve and any curve type not
            // matched below both give an empty list rather than null.
            List<Autodesk.Aec.Geometry.Segment2d> segList = new List<Autodesk.Aec.Geometry.Segment2d>();
            if (null == curve)
                return segList;
            enumGeoType fwType = curve.GeometryType;
            switch (fwType)
            {
                case enumGeoType.CompositeCurve:
                    {
                        FwCompositeCurve compositeCurve = curve as FwCompositeCurve;
                        // Each member curve is converted by a recursive call, so nested composites
                        // flatten into one ordered list. SenseList is read with the same index as
                        // CurveList, so both lists must have the same length. A member whose sense
                        // flag is false has its segments walked from last to first, and each one
                        // is reversed, so that chain runs end to start. For example, A(p0→p1) and
                        // B(p1→p2) come out as B(p2→p1) and then A(p1→p0).
                        for (int i = 0; i < compositeCurve.CurveList.Count; i++)
                        {
                            FwCurve cv = compositeCurve.CurveList[i];
                            List<Autodesk.Aec.Geometry.Segment2d> tempSegList = CreateSegment2D(cv);
                            if (!compositeCurve.SenseList[i])
                            {
                                List<Autodesk.Aec.Geometry.Segment2d> finalSegList = new List<Autodesk.Aec.Geometry.Segment2d>();
                                for (int k = tempSegList.Count - 1; k >= 0; k--)
                                {
                                    Segment2d segment = tempSegList[k];
                                    segment.Reverse();
                                    finalSegList.Add(segment);
                                }
                                segList.AddRange(finalSegList);
                            }
                            else
                            {
                                segList.AddRange(tempSegList);
                            }
                        }
                    }
                    break;
                case enumGeoType.Polyline:
                    {
                        // Only X and Y of each point are kept, so the polyline is flattened onto
                        // the XY plane. N points give N-1 straight segments joining neighbours in
                        // order. Zero or one point gives no segments, because the second loop then
                        // never runs.
                        FwPolyline polyLine = curve as FwPolyline;
                        int pointCount = polyLine.PointList.Count;
                        Autodesk.AutoCAD.Geometry.Point2d[] points = new Autodesk.AutoCAD.Geometry.Point2d[pointCount];
                        int j = 0;
                        foreach (FwPoint fwPoint3d in polyLine.PointList)
                        {
                            points[j] = new Autodesk.AutoCAD.Geometry.Point2d(fwPoint3d.X, fwPoint3d.Y);
                            j++;
                        }
                        for (j = 0; j < (pointCount - 1); j++)
                        {
                            Autodesk.Aec.Geometry.Segment2d seg = new Segment2d(points[j], points[j + 1]);
                            segList.Add(seg);
                        }
                    }
                    break;
                case enumGeoType.TrimmedCurve:
                    {
                        FwTrimmedCurve trimCurve = curve as FwTrimmedCurve;
                        // trimCurve has the static type FwTrimmedCurve, so C# overload resolution
                        // calls the FwTrimmedCurve overload below rather than recursing into this
                        // method.
                        List<Autodesk.Aec.Geometry.Segment2d> tempSegList = CreateSegment2D(trimCurve);
                        segList.AddRange(tempSegList);
                    }

                    break;
                default:
                    break;
            }
            return segList;
        }

        /// <summary>
        /// This method will create segments for TrimmedCurve
        /// </summary>
        /// <param name="trimCurve">An instance of FwTrimmedCurve</param>
        /// <returns>A list of Segment2d</returns>
        private List<Autodesk.Aec.Geometry.Segment2d> CreateSegment2D(FwTrimmedCurve trimCurve)
        {
            // Works in two stages. First it settles a start point and an end point from the trim
            // data, according to the trim preference. Then it turns those points into segments,
            // depending on whether the base curve is a circle, an ellipse or a line. Every early
            // return leaves the list empty.
            List<Autodesk.Aec.Geometry.Segment2d> segList = new List<Autodesk.Aec.Geometry.Segment2d>();
            if (null == trimCurve)
                return segList;
            double startAngle = 0;
            double endAngle = 0;
            // The flags record which ends came from explicit trim points, so the no-preference
            // branch can fill in only the missing ends from angles.
            Autodesk.AutoCAD.Geometry.Point2d startPoint = Point2d.Origin;
            bool startPointFlag = false;
            Autodesk.AutoCAD.Geometry.Point2d endPoint = Point2d.Origin;
            bool endPointFlag = false;
            //Get base location info
            Autodesk.AutoCAD.Geometry.Point2d baseLocation = Point2d.Origin;
            Autodesk.AutoCAD.Geometry.Vector2d xAxis = Vector2d.XAxis;
            // ConvertAngles runs before the base-location lookup because the parameter and
            // no-preference branches need its result. A failed lookup ends the method with an
            // empty list.
            bool isConvert = ConvertAngles(trimCurve, out startAngle, out endAngle);
            if (!GetTrimmedCurveBaseLocation(trimCurve, ref baseLocation, ref xAxis))
                return segList;

            if (trimCurve.Prefer == enumTrimPreferrence.Parameter)
            {
                if (false == isConvert)
                    return segList;
                else if (trimCurve.BaseCurve.IsIfcCircle())
                {
                    // The start angle is moved down by full turns until it is no greater than the
                    // end, so the arc runs counterclockwise from start to end. For example, start
                    // 3π/2 and end π/2 become −π/2 and π/2, a half circle passing through angle 0.
                    // This arc only supplies endpoints; the final arc is rebuilt from them further
                    // down.
                    while (startAngle > endAngle)
                    {
                        startAngle -= 2 * Math.PI;
                    }
                    FwCircle circle = trimCurve.BaseCurve as FwCircle;
                    Autodesk.AutoCAD.Geometry.CircularArc2d arc = new Autodesk.AutoCAD.Geometry.CircularArc2d(baseLocation, circle.Radius, startAngle, endAngle, xAxis, false);
                    startPoint = arc.StartPoint;
                    endPoint = arc.EndPoint;
                }
                else if (trimCurve.BaseCurve.IsIfcEllipse())
                {
                    FwEllipse ellipse = trimCurve.BaseCurve as FwEllipse;
                    // The ellipse arc uses the local x axis from the base-location lookup and the
                    // ellipse's own y direction. Only its two endpoints are kept.
                    Autodesk.AutoCAD.Geometry.Vector2d yAxis = new Vector2d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y);
                    Autodesk.AutoCAD.Geometry.EllipticalArc2d ellipArc = new EllipticalArc2d(baseLocation, xAxis, yAxis, ellipse.SemiAxis1, ellipse.SemiAxis2, startAngle, endAngle);
                    startPoint = ellipArc.StartPoint;
                    endPoint = ellipArc.EndPoint;
                }
                else if (trimCurve.BaseCurve.IsIfcLine())
                {
                    FwRay line = trimCurve.BaseCurve as FwRay;
                    // For a line, the trim values are distances along the direction vector, not
                    // angles: each end is the base point plus direction times value. With base
                    // (1,0), direction (1,0) and values 2 and 5, the ends are (3,0) and (6,0). A
                    // false sense swaps them.
                    double lineStartAngle = trimCurve.StartAngle;
                    double lineEndAngle = trimCurve.EndAngle;
                    Point2d basePoint = new Point2d(line.Base.X, line.Base.Y);
                    Vector2d startVector = new Vector2d(line.Direction.X, line.Direction.Y);
                    startVector = startVector.MultiplyBy(lineStartAngle);
                    Vector2d endVector = new Vector2d(line.Direction.X, line.Direction.Y);
                    endVector = endVector.MultiplyBy(lineEndAngle);
                    startPoint = basePoint.Add(startVector);
                    endPoint = basePoint.Add(endVector);
                    if (false == trimCurve.SenseAgreement)
                    {
                        Autodesk.AutoCAD.Geometry.Point2d tempPoint = startPoint;
                        startPoint = endPoint;
                        endPoint = tempPoint;
                    }
                }
            }
            else if (trimCurve.Prefer == enumTrimPreferrence.Cartesian)
            {
                // Cartesian trimming needs both trim points. If either is missing, the list stays
                // empty.
                if (null == trimCurve.StartPoint || null == trimCurve.EndPoint)
                    return segList;
                startPoint = new Point2d(trimCurve.StartPoint.X, trimCurve.StartPoint.Y);
                startPointFlag = true;
                endPoint = new Point2d(trimCurve.EndPoint.X, trimCurve.EndPoint.Y);
                endPointFlag = true;
                if (trimCurve.BaseCurve.IsIfcCircle())
                {
                    FwCircle circle = trimCurve.BaseCurve as FwCircle;
                    Autodesk.AutoCAD.Geometry.Point2d circleCenter = new Point2d(circle.Position.Location.X, circle.Position.Location.Y);
                    Autodesk.AutoCAD.Geometry.CircularArc2d circleArc = new CircularArc2d(circleCenter, circle.Radius);
                    // A trim point that lies off the full circle is logged, and then both points
                    // are replaced by their closest points on that circle. This way the arc built
                    // later passes through points on the circle. The circle is centred on the
                    // circle's own position, not on the base location.
                    bool isStartPointOnArc = circleArc.IsOn(startPoint);
                    bool isEndPointOnArc = circleArc.IsOn(endPoint);
                    if (!isStartPointOnArc || !isEndPointOnArc)
                    {
                        string errorMessage = string.Format("TrimmedCurve #{0}: StartPoint{1} / EndPoint{2} is not on base curve", trimCurve.GetOdIfcLineNumber().ToString(), startPoint.ToString(), endPoint.ToString());
                        AppLogger.LogWarning(errorMessage);
                        AppLogger.LogInfo("System will get the closest point to the start and end point");
                        Autodesk.AutoCAD.Geometry.PointOnCurve2d startPointOnCurve2d = circleArc.GetClosestPointTo(startPoint);
                        Autodesk.AutoCAD.Geometry.PointOnCurve2d endPOiontOnCurve2d = circleArc.GetClosestPointTo(endPoint);
                        startPoint = new Point2d(startPointOnCurve2d.Point.X, startPointOnCurve2d.Point.Y);
                        endPoint = new Point2d(endPOiontOnCurve2d.Point.X, endPOiontOnCurve2d.Point.Y);

                    }
                }
                else if (trimCurve.BaseCurve.IsIfcEllipse())
                {
                    FwEllipse ellipse = trimCurve.BaseCurve as FwEllipse;
                    Autodesk.AutoCAD.Geometry.Vector2d yAxis = new Vector2d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y);
                    Autodesk.AutoCAD.Geometry.EllipticalArc2d ellipArc = new EllipticalArc2d(baseLocation, xAxis, yAxis, ellipse.SemiAxis1, ellipse.SemiAxis2);
                    // This is the same check and projection as for the circle, but against the
                    // full ellipse centred at the base location.
                    bool isStartPointOnEllpi = ellipArc.IsOn(startPoint);
                    bool isEndPointOnEllpi = ellipArc.IsOn(endPoint);
                    if (!isStartPointOnEllpi || !isEndPointOnEllpi)
                    {
                        string errorMessage = string.Format("TrimmedCurve #{0}: StartPoint{1} / EndPoint{2} is not on base curve", trimCurve.GetOdIfcLineNumber().ToString(), startPoint.ToString(), endPoint.ToString());
                        AppLogger.LogWarning(errorMessage);
                        AppLogger.LogInfo("System will get the closest point to the start and end point");
                        Autodesk.AutoCAD.Geometry.PointOnCurve2d startPointOnCurve2d = ellipArc.GetClosestPointTo(startPoint);
                        Autodesk.AutoCAD.Geometry.PointOnCurve2d endPOiontOnCurve2d = ellipArc.GetClosestPointTo(endPoint);
                        startPoint = new Point2d(startPointOnCurve2d.Point.X, startPointOnCurve2d.Point.Y);
                        endPoint = new Point2d(endPOiontOnCurve2d.Point.X, endPOiontOnCurve2d.Point.Y);
                    }

                }
            }
            else //No preference
            {
                // With no preference, each trim point that is supplied is used as given, and the
                // flags mark which ones exist.
                if (null != trimCurve.StartPoint)
                {
                    startPoint = new Point2d(trimCurve.StartPoint.X, trimCurve.StartPoint.Y);
                    startPointFlag = true;
                }

                if (null != trimCurve.EndPoint)
                {
                    endPoint = new Point2d(trimCurve.EndPoint.X, trimCurve.EndPoint.Y);
                    endPointFlag = true;
                }
                if (isConvert)
                {
                    // The angles are read again from the trim curve and treated as degrees: 90
                    // becomes 90/180·π = π/2. This replaces whatever ConvertAngles produced.
                    startAngle = trimCurve.StartAngle;
                    endAngle = trimCurve.EndAngle;
                    startAngle = startAngle / 180 * Math.PI;
                    endAngle = endAngle / 180 * Math.PI;
                    if (trimCurve.BaseCurve.IsIfcCircle())
                    {
                        // On a circle, an end with no explicit point is taken from an arc built on
                        // the converted angles, while supplied points are kept. Only a local copy
                        // of the start angle is normalized, so startAngle itself stays unchanged
                        // for the comparison below.
                        double arcStartAngle = startAngle;
                        while (arcStartAngle > endAngle)
                        {
                            arcStartAngle -= 2 * Math.PI;
                        }
                        FwCircle circle = trimCurve.BaseCurve as FwCircle;
                        Autodesk.AutoCAD.Geometry.CircularArc2d arc = new Autodesk.AutoCAD.Geometry.CircularArc2d(baseLocation, circle.Radius, arcStartAngle, endAngle, xAxis, false);
                        if (!startPointFlag)
                            startPoint = arc.StartPoint;
                        if (!endPointFlag)
                            endPoint = arc.EndPoint;
                    }
                }
                else
                {
                    // Without usable angles, an angle is derived from each point that exists,
                    // measured around the base location by MathConstants.GetAngle.
                    if (startPointFlag)
                        startAngle = MathConstants.GetAngle(baseLocation, startPoint);
                    if (endPointFlag)
                        endAngle = MathConstants.GetAngle(baseLocation, endPoint);
                }

                // isConvert is reused here to mean that the two angles differ. A warning is logged
                // when there are neither both points nor differing angles, but the method still
                // carries on with whatever points it has.
                isConvert = startAngle != endAngle;
                bool bothPoints = startPointFlag && endPointFlag;
                if (!(bothPoints || isConvert))
                    AppLogger.LogWarning(res.AecIfcInteropCommon.MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM);

            }

            // Second stage: the settled points become segments. Each base-curve branch returns its
            // own list, so curveSegment is only set inside those branches.
            FwCurve baseCurve = trimCurve.BaseCurve;
            Autodesk.Aec.Geometry.Segment2d curveSegment = null;
            if (baseCurve.IsIfcCircle())
            {
                FwCircle circle = trimCurve.BaseCurve as FwCircle;
                // Equal start and end points mean a closed trim. The whole circle is then emitted
                // as the segments of the first ring from Profile.CreateCircle, cloned so that the
                // returned list holds its own objects.
                if (startPoint.IsEqualTo(endPoint))
                {
                    Vector2d circCenter = new Vector2d(circle.Position.Location.X, circle.Position.Location.Y);
                    Profile circle2dSegments = Profile.CreateCircle(circle.Radius, circCenter);
                    foreach (Segment2d segment in circle2dSegments.Rings[0].Segments)
                    {
                        curveSegment = segment.Clone() as Segment2d;
                        segList.Add(curveSegment);
                    }
                    return segList;
                }

                Autodesk.AutoCAD.Geometry.Point2d arcLocation = new Point2d(circle.Position.Location.X, circle.Position.Location.Y);
                // The arc is rebuilt through three points. The middle point lies on the circle
                // halfway round, measured counterclockwise about +Z, from the start direction to
                // the end direction. On a unit circle at the origin with start (1,0) and end
                // (0,1), the angle is π/2, half of it is π/4, and the arc passes through
                // (0.707,0.707). A false sense negates that direction to (−0.707,−0.707), so the
                // three-point arc goes the other 270° way round.
                Autodesk.AutoCAD.Geometry.Vector2d startVector = arcLocation.GetVectorTo(startPoint).GetNormal();
                Autodesk.AutoCAD.Geometry.Vector2d endVector = arcLocation.GetVectorTo(endPoint).GetNormal();
                Autodesk.AutoCAD.Geometry.Vector3d vec_startVector = new Vector3d(startVector.X, startVector.Y, 0);
                Autodesk.AutoCAD.Geometry.Vector3d vec_endVector = new Vector3d(endVector.X, endVector.Y, 0);
                Autodesk.AutoCAD.Geometry.Vector3d normal = new Vector3d(0, 0, 1);
                double radGap = vec_startVector.GetAngleTo(vec_endVector, normal) / 2;
                Vector2d pointOnArcVector = startVector.RotateBy(radGap);
                pointOnArcVector = pointOnArcVector.GetNormal();
                if (false == trimCurve.SenseAgreement)
                {
                    pointOnArcVector = pointOnArcVector.Negate();
                }
                double cirlceRad = circle.Radius;
                // The middle direction is scaled by the radius and offset from the centre taken
                // from the circle's own position.
                Autodesk.AutoCAD.Geometry.Point2d pointOnArc = arcLocation.Add(pointOnArcVector.MultiplyBy(cirlceRad));
                CircularArc2d trimArc = new CircularArc2d(startPoint, pointOnArc, endPoint);
                curveSegment = new Autodesk.Aec.Geometry.Segment2d(trimArc);
                segList.Add(curveSegment);
                return segList;

            }

            if (baseCurve.IsIfcEllipse())
            {
                FwEllipse ellipse = baseCurve as FwEllipse;
                // A closed ellipse is built from its own centre and axes and then split into
                // straight line segments by InteropUtils.EllipseToLineSegments, so no elliptical
                // segment is returned.
                if (startPoint.IsEqualTo(endPoint))
                {
                    Autodesk.AutoCAD.Geometry.Point2d ellipCenter = new Point2d(ellipse.Position.Location.X, ellipse.Position.Location.Y);
                    Autodesk.AutoCAD.Geometry.EllipticalArc2d ellipArc = new EllipticalArc2d(ellipCenter, new Vector2d(ellipse.Position.XDir.X, ellipse.Position.XDir.Y), new Vector2d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y), ellipse.SemiAxis1, ellipse.SemiAxis2);
                    IList<LineSegment2d> lineSegList = InteropUtils.EllipseToLineSegments(ellipArc);
                    foreach (LineSegment2d lineSeg in lineSegList)
                    {
                        curveSegment = new Segment2d(lineSeg);
                        segList.Add(curveSegment);
                    }
                    return segList;
                }

                // The trim angles are the plane angles from the local x axis to the directions of
                // the two points, measured around +Z about the ellipse centre.
                Autodesk.AutoCAD.Geometry.Point2d ellipseCenter = new Point2d(ellipse.Position.Location.X, ellipse.Position.Location.Y);
                Autodesk.AutoCAD.Geometry.Vector2d startVector = ellipseCenter.GetVectorTo(startPoint).GetNormal();
                Autodesk.AutoCAD.Geometry.Vector2d endVector = ellipseCenter.GetVectorTo(endPoint).GetNormal();
                Autodesk.AutoCAD.Geometry.Vector3d vec_startVector = new Vector3d(startVector.X, startVector.Y, 0);
                Autodesk.AutoCAD.Geometry.Vector3d vec_endVector = new Vector3d(endVector.X, endVector.Y, 0);
                Autodesk.AutoCAD.Geometry.Vector3d normal = new Vector3d(0, 0, 1);

                Autodesk.AutoCAD.Geometry.Vector3d eXAxis = new Vector3d(xAxis.X, xAxis.Y, 0);

                startAngle = eXAxis.GetAngleTo(vec_startVector, normal);
                endAngle = eXAxis.GetAngleTo(vec_endVector, normal);
                // When the sense is false, the angles are swapped, so the arc is built
                // counterclockwise from the end point to the start point. The segment is reversed
                // afterwards so that it again runs from start to end. The loop then moves the
                // start angle below the end, as for the circle.
                if (!trimCurve.SenseAgreement)
                {
                    double tempAngle = startAngle;
                    startAngle = endAngle;
                    endAngle = tempAngle;
                }
                while (startAngle > endAngle)
                {
                    startAngle -= 2 * Math.PI;
                }
                EllipticalArc2d trimArc = new EllipticalArc2d();
                Autodesk.AutoCAD.Geometry.Vector2d ellYAxis = new Vector2d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y);
                trimArc.Set(baseLocation, xAxis, ellYAxis, ellipse.SemiAxis1, ellipse.SemiAxis2, startAngle, endAngle);
                curveSegment = new Autodesk.Aec.Geometry.Segment2d(trimArc);
                if (!trimCurve.SenseAgreement)
                {
                    curveSegment.Reverse();
                }
                // As in the closed case, the open elliptical arc is returned as straight line
                // segments, in the order given by the possibly reversed arc.
                IList<LineSegment2d> lineSegList2 = InteropUtils.EllipseToLineSegments(curveSegment.Curve as EllipticalArc2d);
                for (int j = 0; j < lineSegList2.Count; j++)
                {
                    LineSegment2d lineSeg = lineSegList2[j];
                    curveSegment = new Segment2d(lineSeg);
                    segList.Add(curveSegment);

                }
                return segList;


            }
            if (baseCurve.IsIfcLine())
            {
                // The base line is modelled as a ray from the base location along the local x
                // axis. Both trim points are projected onto it when neither lies on it. The result
                // is one straight segment from the start point to the end point.
                Autodesk.AutoCAD.Geometry.Ray2d line = new Ray2d(baseLocation, xAxis);
                bool isStartPointOnLine = line.IsOn(startPoint);
                bool isEndPointOnLine = line.IsOn(endPoint);
                if (!isStartPointOnLine && !isEndPointOnLine)
                {
                    string errorMessage = string.Format("TrimmedCurve #{0}: StartPoint{1} / EndPoint{2} is not on base curve", trimCurve.GetOdIfcLineNumber().ToString(), startPoint.ToString(), endPoint.ToString());
                    AppLogger.LogWarning(errorMessage);
                    AppLogger.LogInfo("System will get the closest point to the start and end point");
                    Autodesk.AutoCAD.Geometry.PointOnCurve2d startPointOnCurve2d = line.GetClosestPointTo(startPoint);
                    Autodesk.AutoCAD.Geometry.PointOnCurve2d endPOiontOnCurve2d = line.GetClosestPointTo(endPoint);
                    startPoint = new Point2d(startPointOnCurve2d.Point.X, startPointOnCurve2d.Point.Y);
                    endPoint = new Point2d(endPOiontOnCurve2d.Point.X, endPOiontOnCurve2d.Point.Y);
                }

                curveSegment = new Segment2d(new LineSegment2d(startPoint, endPoint));
                segList.Add(curveSegment);
                return segList;

            }
            // For any base curve other than a circle, ellipse or line, curveSegment is still null
            // here. The unsupported-trim warning is then logged and an empty list is returned.
            if (null == curveSegment)
            {
                AppLogger.LogWarning(res.AecIfcInteropCommon.MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM);
            }
            else
                segList.Add(curveSegment);
            return segList;
        }


        /// <summary>
        /// This method create a CompositeCurve3d from the curves of a 3d curve.
        /// It will read the input FwCurve instance and only process these
        /// kind of curve:
        /// 1. Trimmed Curve
        /// 2. Composite Curve
        /// 3. Poly Line
        /// 
        /// Other kind of curve won't be processed by this method since other kind
        /// of curve segment is not used here.
        /// </summary>
        /// <param name="curve">FwCurve instance</param>
        /// <returns>CompositeCurve3d</returns>
        private Autodesk.AutoCAD.Geometry.CompositeCurve3d CreateSegment3D(FwCurve curve )
        {
            // Unlike the 2D version, this returns null, not an empty result, for a null curve or
            // for a trimmed curve that cannot be built, so callers must check for null.
            Autodesk.AutoCAD.Geometry.CompositeCurve3d compv = null;
            Autodesk.AutoCAD.Geometry.Curve3dCollection cv = new Autodesk.AutoCAD.Geometry.Curve3dCollection();
            if (null == curve)
                return compv;
            Autodesk.AutoCAD.Geometry.Curve3d[] curvs;
            enumGeoType fwType = curve.GeometryType;
            switch (fwType)
            {
                case enumGeoType.CompositeCurve:
                    {
                        FwCompositeCurve compositeCurve = curve as FwCompositeCurve;
                        for (int i = 0; i < compositeCurve.CurveList.Count; i++)
                        {
                            FwCurve cur = compositeCurve.CurveList[i];
                            // Members that produce null are skipped, so the composite can end up
                            // with fewer pieces than CurveList has entries. A member whose sense
                            // flag is false is added as its reverse-parameter curve, which covers
                            // the same geometry from end to start.
                            Autodesk.AutoCAD.Geometry.CompositeCurve3d tempSegList = CreateSegment3D(cur);
                            if (null == tempSegList)
                                continue;
                            if (!compositeCurve.SenseList[i])
                            {
                               cv.Add( tempSegList.GetReverseParameterCurve() );
                            }
                            else
                            {
                                cv.Add(tempSegList);
                            }
                        }
                    }
                    break;
                case enumGeoType.Polyline:
                    {
                        FwPolyline polyLine = curve as FwPolyline;
                        // Unlike the 2D polyline, Z is kept here. N points give N-1 line segments,
                        // and fewer than two points give none.
                        int pointCount = polyLine.PointList.Count;
                        Autodesk.AutoCAD.Geometry.Point3d[] points = new Autodesk.AutoCAD.Geometry.Point3d[pointCount];
                        int j = 0;
                        foreach (FwPoint fwPoint3d in polyLine.PointList)
                        {
                            points[j] = new Autodesk.AutoCAD.Geometry.Point3d(fwPoint3d.X, fwPoint3d.Y, fwPoint3d.Z);
                            j++;
                        }
                        for (j = 0; j < (pointCount - 1); j++)
                        {
                            Autodesk.AutoCAD.Geometry.LineSegment3d seg = new Autodesk.AutoCAD.Geometry.LineSegment3d( points[j], points[j + 1] ) ;
                            cv.Add(seg);
                        }
                    }
                    break;
                case enumGeoType.TrimmedCurve:
                    {
                        FwTrimmedCurve trimCurve = curve as FwTrimmedCurve;
                        // A trimmed curve that cannot be built makes the whole call return null
                        // instead of an empty composite.
                        Autodesk.AutoCAD.Geometry.Curve3d tempSegList = CreateSegment3dFromTrimCurve(trimCurve);
                        if (null == tempSegList)
                            return compv;
                        cv.Add ( tempSegList ) ;
                    }

                    break;
                default:
                    break;
            }
            // The collected curves are copied in order into an array for the CompositeCurve3d
            // constructor used here. For an unmatched curve type the array is empty.
            int nCurve = cv.Count;
            curvs = new Autodesk.AutoCAD.Geometry.Curve3d[nCurve];
            for (int i = 0; i < nCurve; i++)
            {
                curvs[i] = cv[i];
            }
            compv = new Autodesk.AutoCAD.Geometry.CompositeCurve3d(curvs);

            return compv;
        }

        /// <summary>
        /// Builds one 3D curve from a trimmed curve by passing the geometry work to
        /// CreateCurveWithAnglePreference3d or CreateCurveWithPointPreference3d. Which one is used
        /// depends on the trim preference and on which points and angles are present. Returns null
        /// when the base location lookup fails or the trim data the chosen preference needs is
        /// missing.
        /// </summary>
        private Autodesk.AutoCAD.Geometry.Curve3d CreateSegment3dFromTrimCurve(FwTrimmedCurve trimCurve)
        {
            Autodesk.AutoCAD.Geometry.Curve3d curve3d = null;

            // Trimmed curves of dimension 2 are rejected with an exception; they go through the 2D
            // overload instead.
            if (2 == trimCurve.Dim)
                throw new Exception("Dimension of base curve is 2 and should not use CreateSegment3d to create curve");
            Autodesk.AutoCAD.Geometry.Point3d baseLocation = Point3d.Origin;
            Autodesk.AutoCAD.Geometry.Vector3d XAxis = Vector3d.XAxis;
            Autodesk.AutoCAD.Geometry.Vector3d ZAxis = Vector3d.ZAxis;
            // The base location, x axis and z axis filled in by this lookup are passed by
            // reference to both builder methods.
            if (!GetTrimmedCurveBaseLocation(trimCurve, ref baseLocation, ref XAxis, ref ZAxis))
                return null;
            double startAngle = 0;
            double endAngle = 0;
            bool startPointFlag = false;
            bool endPointFlag = false;
            bool isConvert = ConvertAngles(trimCurve, out startAngle, out endAngle);
            Autodesk.AutoCAD.Geometry.Point3d startPoint = Point3d.Origin;
            Autodesk.AutoCAD.Geometry.Point3d endPoint = Point3d.Origin;
            if (trimCurve.Prefer == enumTrimPreferrence.Parameter)
            {
                if (false == isConvert)
                    return null;
                curve3d = CreateCurveWithAnglePreference3d(ref trimCurve, ref XAxis, ref ZAxis, ref baseLocation, startAngle, endAngle);
            }
            else if (trimCurve.Prefer == enumTrimPreferrence.Cartesian)
            {
                if (null == trimCurve.StartPoint || null == trimCurve.EndPoint)
                    return null;
                curve3d = CreateCurveWithPointPreference3d(ref trimCurve, ref XAxis, ref ZAxis, ref baseLocation);
            }
            else //no preference
            {
                // With no preference, having both points first gives a point-based curve. If the
                // angles could not be converted, that curve is returned as it is.
                if (null != trimCurve.StartPoint)
                {
                    startPoint = new Point3d(trimCurve.StartPoint.X, trimCurve.StartPoint.Y, trimCurve.StartPoint.Z);
                    startPointFlag = true;
                }
                if (null != trimCurve.EndPoint)
                {
                    endPoint = new Point3d(trimCurve.EndPoint.X, trimCurve.EndPoint.Y, trimCurve.EndPoint.Z);
                    endPointFlag = true;
                }
                if (startPointFlag && endPointFlag)
                    curve3d = CreateCurveWithPointPreference3d(ref trimCurve, ref XAxis, ref ZAxis, ref baseLocation);
                if (null != curve3d && false == isConvert)
                    return curve3d;

                // Otherwise, a missing angle is derived from a supplied point, measured about the
                // base location around the z axis, and the other angle is read from the trim
                // curve. When both points exist, the second block runs last, so its pair of angles
                // is the one used.
                if (false == isConvert && startPointFlag)
                {
                    startAngle = MathConstants.GetAngle(baseLocation, startPoint, ZAxis);
                    endAngle = trimCurve.EndAngle;
                }

                if (false == isConvert && endPointFlag)
                {
                    startAngle = trimCurve.StartAngle;
                    endAngle = MathConstants.GetAngle(baseLocation, endPoint, ZAxis);
                }

                // Differing angles produce an angle-based curve, which replaces any point-based
                // curve built above. Equal angles log a warning and leave curve3d as it was, which
                // may be null.
                if (startAngle != endAngle)
                {
                    curve3d = CreateCurveWithAnglePreference3d(ref trimCurve, ref XAxis, ref ZAxis, ref baseLocation, startAngle, endAngle);
                }
                else
                    AppLogger.LogWarning(res.AecIfcInteropCommon.MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM);

            }
            return curve3d;

        }

    }
}
