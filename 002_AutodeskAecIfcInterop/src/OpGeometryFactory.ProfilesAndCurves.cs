/*
 * Converts profiles and curves in both directions between the Aec geometry model (Profile, Ring,
 * Segment2d) and the IFC framework types (FwProfile, FwCurve and their kin). An incoming FwProfile
 * is dispatched on its classification to a per-shape builder, and the result is then validated. An
 * Aec profile going out is tested first as a circle, then as a rectangle, and otherwise each ring
 * becomes an arbitrary closed profile with its interior voids. Ring and segment conversion is
 * shared. CreateCurve(Ring) tries a pure polyline first and falls back to a composite curve built
 * by CreateCurve(Segment2d). Both profile directions snapshot the logger's warning count so they
 * can report any warnings raised during conversion.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common;                          // OD Common logging
using Autodesk.Aec.Ifc.FrameWork;                       // OD FrameWork (Profile + Geometry)
using Autodesk.Aec.DatabaseServices;                    // ImpObject / SetToStandard
using Autodesk.Aec.Geometry;                            // Aec Profile, Ring, Segment2d
using Autodesk.AutoCAD.Geometry;                        // Point2d, Vector2d, LineSegment2d, CircularArc2d
using Autodesk.AutoCAD.DatabaseServices;                // HostApplicationServices
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Common.Interface;                // ICleanable, IInitializable, IRegistable

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Util functions for programmer to convert a open design geometry and profiles into its corresponding IFC framework characteristics, and vice versa.
    /// </summary>
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
        /// <summary>
        /// Builds an Aec profile from an IFC framework profile, or returns null when the input is
        /// null, the classification has no case, the builder throws, or the result fails
        /// IsValidProfile. The C, E, I, L, rounded-rectangle, T, U and Z shapes all share the
        /// parameterized builder. Arbitrary, composite, derived, circle, centre-line, ellipse,
        /// rectangle and hollow-rectangle profiles each have their own builder.
        /// </summary>
        public Autodesk.Aec.Geometry.Profile CreateProfile(FwProfile prof)
        {
            if (null == prof)
                return null;

            // Warning count before conversion; the finally block compares against it to tell
            // whether any builder logged a warning along the way.
            int stacksize = AppLogger.GetMessageStackWarningCount();

            Autodesk.Aec.Geometry.Profile profAec = null;
            try
            {
                switch (prof.ClassifcationType)
                {
                    case enumProfileClassificationType.Arbitrary:
                        profAec = CreateAecProfilefromArbitaryProfile(prof);
                        break;
                    case enumProfileClassificationType.Composite:
                        profAec = CreateAecProfilefromCompositeProfile(prof);
                        break;
                    case enumProfileClassificationType.Derived:
                        profAec = CreateAecProfilefromDerivedProfile(prof);
                        break;
                    case enumProfileClassificationType.Parameterized:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.Circle:
                        profAec = CreateAecProfilefromCircleProfile(prof);
                        break;
                    case enumProfileClassificationType.CenterLine:
                        profAec = CreateAecProfilefromCenterLineProfile(prof);
                        break;
                    case enumProfileClassificationType.CShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.EShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.Ellipse:
                        profAec = CreateAecProfilefromEllipseProfile(prof);
                        break;
                    case enumProfileClassificationType.IShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.LShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.Rectangle:
                        profAec = CreateAecProfilefromRectangleProfile(prof);
                        break;
                    case enumProfileClassificationType.RectangleHollow:
                        profAec = CreateAecProfilefromRectangleHollowProfile(prof);
                        break;
                    case enumProfileClassificationType.RoundedRectangle:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.TShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.UShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    case enumProfileClassificationType.ZShape:
                        profAec = CreateAecProfilefromParameterizedProfile(prof);
                        break;
                    // An unhandled classification leaves profAec null, which falls through to the
                    // NULL-profile warning below rather than throwing.
                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                // A failing builder is logged with the source IFC line number and turned into a
                // null result instead of propagating to the caller.
                AppLogger.LogException(e);
                string str = string.Format("Fail to create Profile from #{0}", prof.GetOdIfcLineNumber().ToString());
                AppLogger.LogError(str);
                profAec = null;
            }
            finally
            {
                // Runs on both the success and the exception path, so one summary warning is added
                // whenever the count grew, whatever the outcome.
                if (stacksize != AppLogger.GetMessageStackWarningCount())
                {
                    string str = string.Format("Profile created with warning. #{0}", prof.GetOdIfcLineNumber().ToString());
                    AppLogger.LogWarning(str);
                }
            }

            if (profAec == null)
            {
                string str = string.Format("NULL profile created from #{0}", prof.GetOdIfcLineNumber().ToString());
                AppLogger.LogWarning(str);
            }
            else
            {
                // Validity is checked only for a non-null result; an invalid profile is discarded
                // so callers never receive one.
                if (profAec.IsValidProfile(true) == false)
                {
                    AppLogger.LogWarning(string.Format("Profile ID [{0}] is not valid.", prof.GetOdIfcLineNumber()));
                    return null;
                }
            }

            return profAec;
        }

        /// <summary>
        /// Requires a curve of at least three dimensions and throws a plain System.Exception
        /// otherwise; the conversion itself is done by CreateSegment3D.
        /// </summary>
        public CompositeCurve3d CreateCompositeCurve3d(FwCurve fwCurve)
        {
            if (fwCurve.Dim < 3)
                throw new System.Exception("OpGeometryFactory::CreateCompositeCurve3d() expecting 3 dimensional curves.");

            return CreateSegment3D(fwCurve);
        }

        /// <summary>
        /// Accepts exactly two-dimensional curves, converts them to Aec segments, and joins the
        /// segment curves into one composite curve.
        /// </summary>
        public CompositeCurve2d CreateCompositeCurve2d(FwCurve fwCurve)
        {
            if (fwCurve.Dim != 2)
                throw new System.Exception("OpGeometryFactory::CreateCompositeCurve2d() expecting 2 dimensional curves.");

            List<Segment2d> segments = CreateSegment2D(fwCurve);
            int count = segments.Count;
            Curve2d[] curves = new Curve2d[count];
            for (int i = 0; i < count; i++)
            {
                // Each segment's curve is cloned, so the composite holds its own curve objects
                // rather than the ones still owned by the segments list.
                curves[i] = (Curve2d)((Entity2d)segments[i].Curve).Clone();
            }
            return new CompositeCurve2d(curves);
        }

        /// <summary>
        /// A profile counts as rectangular only if it is topologically equivalent to a 10 by 10
        /// reference rectangle and has one valid ring of four line segments. Each pair of
        /// consecutive edges must meet at a right angle, and the first edge must be parallel to the
        /// X or Y axis, so a rotated rectangle returns false.
        /// </summary>
        public bool IsRectangularProfile(Autodesk.Aec.Geometry.Profile prof)
        {
            // The reference rectangle is used only for the topology comparison; its size is
            // irrelevant to the result.
            Autodesk.Aec.Geometry.Profile profRecCom = Autodesk.Aec.Geometry.Profile.CreateRectangle(10, 10, 0, new Vector2d(0, 0));
            IntegerCollection icCommon;

            if (prof.IsTopologicallyEquivalent(profRecCom, out icCommon) && prof.RingCount == 1)
            {
                Ring outter = prof.Rings[0];
                if (false == isValidRing(outter))
                    return false;

                if (outter.SegmentCount == 4 && outter.Segments[0].IsCurveLineSegment2d && outter.Segments[1].IsCurveLineSegment2d && outter.Segments[2].IsCurveLineSegment2d && outter.Segments[3].IsCurveLineSegment2d)
                {
                    // Edge vectors run from start to end, so the angle between consecutive edges
                    // is measured in ring order.
                    var v0 = ((LineSegment2d)(outter.Segments[0].Curve)).EndPoint - ((LineSegment2d)(outter.Segments[0].Curve)).StartPoint;
                    var v1 = ((LineSegment2d)(outter.Segments[1].Curve)).EndPoint - ((LineSegment2d)(outter.Segments[1].Curve)).StartPoint;
                    var v2 = ((LineSegment2d)(outter.Segments[2].Curve)).EndPoint - ((LineSegment2d)(outter.Segments[2].Curve)).StartPoint;
                    var v3 = ((LineSegment2d)(outter.Segments[3].Curve)).EndPoint - ((LineSegment2d)(outter.Segments[3].Curve)).StartPoint;
                    // The deviation from 90 degrees, in radians, is compared against the global
                    // EqualPoint tolerance.
                    if (Math.Abs(Math.PI / 2.0 - v0.GetAngleTo(v1)) <= Tolerance.Global.EqualPoint &&
                        Math.Abs(Math.PI / 2.0 - v1.GetAngleTo(v2)) <= Tolerance.Global.EqualPoint &&
                        Math.Abs(Math.PI / 2.0 - v2.GetAngleTo(v3)) <= Tolerance.Global.EqualPoint &&
                        Math.Abs(Math.PI / 2.0 - v3.GetAngleTo(v0)) <= Tolerance.Global.EqualPoint)
                    {
                        if (v0.IsParallelTo(new Vector2d(1, 0)) || v0.IsParallelTo(new Vector2d(0, 1)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Converts an Aec profile into zero or more IFC framework profiles. A single-ring circle
        /// becomes one circle profile, a single-ring rectangle becomes one rectangle profile, and
        /// anything else gives one profile per ring. If an exception escapes, it is logged and the
        /// profiles collected so far are still returned.
        /// </summary>
        public IList<FwProfile> CreateProfile(Autodesk.Aec.Geometry.Profile prof)
        {
            int stacksize = AppLogger.GetMessageStackWarningCount();
            IList<FwProfile> listprofile = new List<FwProfile>();

            try
            {
                Autodesk.Aec.Geometry.Profile profRecCom = Autodesk.Aec.Geometry.Profile.CreateRectangle(10, 10, 0, new Vector2d(0, 0));
                // The U-shape reference profile is created but not consulted by any branch below.
                Autodesk.Aec.Geometry.Profile profUCom = Autodesk.Aec.Geometry.Profile.CreateUShape(10, 10, 1, 0, new Vector2d(0, 0));
                IntegerCollection icCommon;    // tmp integer collection.
                // Set only when the circle or rectangle branch actually produced a profile; while
                // it stays false, the per-ring fallback runs.
                bool RegistProfile = false;

                //Check Circular
                if (IsCircleProfile(prof))
                {
                    // When IsCircleProfile succeeds but the ring checks below fail, no profile is
                    // added and the per-ring fallback handles the input instead.
                    if (prof.RingCount == 1)
                    {
                        Ring outter = prof.Rings[0];
                        if (isValidRing(outter) == true)
                        {
                            if (outter.SegmentCount > 0 && outter.Segments[0].IsCurveCircularArc2d)
                            {
                                CircularArc2d arc = (CircularArc2d)outter.Segments[0].Curve;

                                // The circle's placement uses the arc centre as origin with world
                                // X and Y axes, so the circle carries no rotation.
                                FwCoordinate coord = new FwCoordinate(
                                    new FwPoint(arc.Center.X, arc.Center.Y),
                                    new FwVector(1, 0),
                                    new FwVector(0, 1));
                                FwCircleProfile circle = new FwCircleProfile(enumProfileType.Area, coord, arc.Radius);
                                listprofile.Add(circle);
                                RegistProfile = true;
                            }
                        }
                    }
                }
                else if (prof.IsTopologicallyEquivalent(profRecCom, out icCommon) && prof.RingCount == 1) //Check rect
                {
                    Ring outter = prof.Rings[0];
                    if (isValidRing(outter))
                    {
                        if (outter.SegmentCount == 4 && outter.Segments[0].IsCurveLineSegment2d && outter.Segments[1].IsCurveLineSegment2d && outter.Segments[2].IsCurveLineSegment2d && outter.Segments[3].IsCurveLineSegment2d)
                        {
                            LineSegment2d l0 = (LineSegment2d)(outter.Segments[0].Curve);
                            LineSegment2d l1 = (LineSegment2d)(outter.Segments[1].Curve);
                            LineSegment2d l2 = (LineSegment2d)(outter.Segments[2].Curve);
                            LineSegment2d l3 = (LineSegment2d)(outter.Segments[3].Curve);

                            Vector2d v0 = l0.EndPoint - l0.StartPoint;
                            Vector2d v1 = l1.EndPoint - l1.StartPoint;
                            Vector2d v2 = l2.EndPoint - l2.StartPoint;
                            Vector2d v3 = l3.EndPoint - l3.StartPoint;

                            if (Math.Abs(Math.PI / 2.0 - v0.GetAngleTo(v1)) <= Tolerance.Global.EqualPoint &&
                                Math.Abs(Math.PI / 2.0 - v1.GetAngleTo(v2)) <= Tolerance.Global.EqualPoint &&
                                Math.Abs(Math.PI / 2.0 - v2.GetAngleTo(v3)) <= Tolerance.Global.EqualPoint &&
                                Math.Abs(Math.PI / 2.0 - v3.GetAngleTo(v0)) <= Tolerance.Global.EqualPoint)
                            {
                                // The origin is the midpoint of the diagonal from the first edge's
                                // start to the second edge's end, i.e. the rectangle centre. For
                                // example, edges (0,0)->(4,0) and (4,0)->(4,2) give origin (2,1),
                                // X axis (4,0), Y axis (0,4), width 4 and height 2.
                                FwPoint fwOrigin = new FwPoint((l0.StartPoint.X + l1.EndPoint.X) * 0.5, (l0.StartPoint.Y + l1.EndPoint.Y) * 0.5);
                                FwVector fwDir0 = new FwVector(l0.EndPoint.X - l0.StartPoint.X, l0.EndPoint.Y - l0.StartPoint.Y);
                                // The Y axis is the X axis turned 90 degrees counter-clockwise, so
                                // the placement stays right-handed whichever way the ring runs.
                                FwVector fwDir1 = new FwVector(-fwDir0.Y, fwDir0.X);
                                FwCoordinate fwCoord = new FwCoordinate(fwOrigin, fwDir0, fwDir1);
                                FwRectangleProfile fwRectanglleProf = new FwRectangleProfile(enumProfileType.Area, fwCoord, l0.Length, l1.Length);

                                listprofile.Add(fwRectanglleProf);
                                RegistProfile = true;
                            }
                        }
                    }
                }

                if (RegistProfile == false)
                {
                    // Fallback: each ring is handled separately, so a profile with several solid
                    // rings yields several framework profiles in ring order.
                    RingCollection outterdummyA = prof.Rings;
                    foreach (Ring dummya in outterdummyA)
                    {
                        // A one-segment circular ring becomes a circle profile whose radius is
                        // recovered from the area, r = sqrt(A / pi). For example, an area of
                        // 12.566 gives r = 2, centred on the ring centroid.
                        if (dummya.IsCircle && dummya.SegmentCount == 1 && dummya.Area > 0)
                        {
                            double r = Math.Sqrt(dummya.Area / Math.PI);

                            FwCoordinate coord = new FwCoordinate(new FwPoint(dummya.Centroid.X, dummya.Centroid.Y), new FwVector(1, 0), new FwVector(0, 1));
                            FwCircleProfile circle = new FwCircleProfile(enumProfileType.Area, coord, r);
                            listprofile.Add(circle);
                        }
                        else if (isValidRing(dummya) == true && dummya.IsVoid == false && dummya.SegmentCount != 0)
                        {
                            Segment2dCollection scDummya = dummya.Segments;
                            IList<FwCurve> closedcurves = new List<FwCurve>();
                            IList<bool> samesense = new List<bool>();
                            IList<enumTransitionCode> transitiongcode = new List<enumTransitionCode>();

                            foreach (Segment2d s in scDummya)
                            {
                                FwCurve segcurve = CreateCurve(s);
                                closedcurves.Add(segcurve);
                                // Every segment is taken in its own direction with continuous
                                // transitions, because the ring segments already join end to end.
                                samesense.Add(true);
                                transitiongcode.Add(enumTransitionCode.Continuous);
                            }

                            FwCurve curveOuter = new FwCompositeCurve(closedcurves, samesense, transitiongcode);
                            IList<FwCurve> innercurves = new List<FwCurve>();

                            // A temporary standard profile holding only a clone of this outer ring
                            // is used to test which voids lie inside it; the using blocks dispose
                            // the temporary profile and the clone afterwards.
                            using (Autodesk.Aec.Geometry.Profile area = new Autodesk.Aec.Geometry.Profile())
                            {
                                ((ImpObject)area).SetToStandard(HostApplicationServices.WorkingDatabase);
                                using (Ring outerloop = (Ring)dummya.Clone())
                                {
                                    area.AddRing(outerloop);
                                    RingCollection innerRings = prof.Rings;
                                    // All rings of the source profile are scanned for each outer
                                    // ring, so a void is attached to every outer ring that
                                    // contains it.
                                    foreach (Ring inner in innerRings)
                                    {
                                        //Icheck valid inner ring
                                        try
                                        {
                                            if (!isValidRing(inner))
                                                continue;

                                            if (!inner.IsVoid)
                                                continue;

                                            if (inner.SegmentCount == 0)
                                                continue;

                                            // Only voids reported as interior to this outer ring
                                            // become its inner boundaries.
                                            if (inner.IsVoid && area.RingInProfile(inner) == ProfileResult.IsInterior) //Check if it is interior
                                            {
                                                Segment2dCollection listLineSegment = inner.Segments;
                                                IList<FwCurve> listCurve = new List<FwCurve>();
                                                IList<bool> samesense1 = new List<bool>();
                                                IList<enumTransitionCode> transitiongcode1 = new List<enumTransitionCode>();

                                                foreach (Segment2d s in listLineSegment)
                                                {
                                                    FwCurve segcurve = CreateCurve(s);
                                                    listCurve.Add(segcurve);
                                                    samesense1.Add(true);
                                                    transitiongcode1.Add(enumTransitionCode.Continuous);
                                                }

                                                FwCurve curveInner = new FwCompositeCurve(listCurve, samesense1, transitiongcode1);
                                                innercurves.Add(curveInner);
                                            }
                                        }
                                        catch (Autodesk.AutoCAD.Runtime.Exception e1)
                                        {
                                            AppLogger.LogWarning(e1.Message);
                                        }
                                    }
                                }
                            }

                            FwProfile fwProfile = new FwArbitaryClosedProfile(enumProfileType.Area, curveOuter, innercurves);
                            listprofile.Add(fwProfile);
                        }
                    }
                }
                return listprofile;
            }
            catch (System.Exception e)
            {
                AppLogger.LogException(e);
                string str = string.Format(res.AecIfcInteropCommon.MSG_ERR_GEOMETRY_FACTORY_WITH_EXCEPTION, "OpGeometryFactory", "CreateProfile");
                AppLogger.LogError(str);
            }
            finally
            {
                if (stacksize != AppLogger.GetMessageStackWarningCount())
                {
                    string str = string.Format(res.AecIfcInteropCommon.MSG_ERR_GEOMETRY_FACTORY_WITH_WARNING, "OpGeometryFactory", "CreateProfile");
                    AppLogger.LogWarning(str);
                }
            }

            return listprofile;
        }

        /// <summary>
        /// Converts a single Aec segment to a framework curve: an arc becomes a circle trimmed
        /// between its end points, a line becomes a two-point polyline. Any other segment kind
        /// throws FwException.
        /// </summary>
        public FwCurve CreateCurve(Segment2d segment)
        {
            FwCurve fwCurve = null;
            if (segment.IsCurveCircularArc2d)
            {
                Point2d posStart = segment.StartPoint;
                Point2d posEnd = segment.EndPoint;
                Point2d posMid = segment.MidPoint;

                // posCenter is the chord midpoint, u is the half chord and v is the sagitta, the
                // distance from the arc midpoint to the chord. The radius then follows from r = (v
                // squared + u squared) / (2v), which requires a nonzero sagitta.
                Point2d posCenter = new Point2d(posStart.X / 2.0 + posEnd.X / 2.0, posStart.Y / 2.0 + posEnd.Y / 2.0);
                double u = posEnd.GetDistanceTo(posStart) / 2.0;
                double v = posMid.GetDistanceTo(posCenter);
                double r = (v * v + u * u) / (2 * v);

                // The centre lies r away from the arc midpoint, moving toward the chord midpoint.
                // For example, start (1,0), end (-1,0) and mid (0,1) give u = 1, v = 1, r = 1 and
                // centre (0,1) + 1 * (0,-1) = (0,0).
                double dummy = r * (posCenter.X - posMid.X) / v + posMid.X;
                double dummy1 = r * (posCenter.Y - posMid.Y) / v + posMid.Y;

                FwPoint p = new FwPoint(dummy, dummy1);
                FwCoordinate cd = new FwCoordinate(p, new FwVector(1, 0), new FwVector(0, 1));
                FwCircle curve = new FwCircle(cd, r);

                FwPoint ps = new FwPoint(posStart.X, posStart.Y);
                FwPoint pe = new FwPoint(posEnd.X, posEnd.Y);
                // The trim keeps the segment's own start and end points, and the direction flag
                // selects which of the two arcs between them is meant.
                fwCurve = new FwTrimmedCurve(curve, ps, pe, segment.CurveDirectionPositive);
            }
            else if (segment.IsCurveLineSegment2d)
            {
                Point2d s = segment.StartPoint;
                Point2d e = segment.EndPoint;
                IList<FwPoint> points = new List<FwPoint>();
                FwPoint fwstart = new FwPoint(s.X, s.Y);
                FwPoint fwend = new FwPoint(e.X, e.Y);
                points.Add(fwstart);
                points.Add(fwend);
                fwCurve = new FwPolyline(points);
            }
            else
            {
                string str = string.Format(res.AecIfcInteropCommon.MSG_ERR_GEOMETRY_UNSUPPORTED_SEGMENT, "OpGeometryFactory::CreateCurve");
                throw new FwException(str);
            }

            return fwCurve;
        }

        /// <summary>
        /// A ring can be converted when it is valid and does not intersect itself
        /// </summary>
        private static bool isValidRing(Ring ring)
        {
            return ring != null && ring.IsValidRing && !ring.IsSelfIntersecting;
        }

        /// <summary>
        /// Returns null for an invalid or self-intersecting ring. Otherwise it gives a polyline
        /// when every segment is a line, and a composite curve of line and arc pieces otherwise.
        /// </summary>
        public FwCurve CreateCurve(Ring ring)
        {
            if (!isValidRing(ring))
                return null;

            FwCurve fwCurve = null;
            fwCurve = CreatePolyLineCurve(ring);
            if (fwCurve == null)
            {
                fwCurve = CreateCompositeCurve(ring);
            }

            return fwCurve;
        }

        /// <summary>
        /// Converts every convertible ring of the profile. It returns null when none converts, the
        /// single curve itself when one does, and a geometry set when there are several.
        /// </summary>
        public FwGeometry Create2DGeometry(Autodesk.Aec.Geometry.Profile profile)
        {
            RingCollection rings = profile.Rings;
            IList<FwGeometry> geometrySetList = new List<FwGeometry>();

            foreach (Ring r in rings)
            {
                FwCurve fco = CreateCurve(r);
                if (null != fco)
                {
                    geometrySetList.Add(fco);
                }
            }

            if (geometrySetList.Count == 0)
            {
            }
            else if (geometrySetList.Count == 1)
                return geometrySetList[0];
            else
            {
                FwGeometrySet geometrySet = new FwGeometrySet(geometrySetList);
                return geometrySet;
            }

            return null;
        }

        /// <summary>
        /// Each segment becomes one member curve, so a segment that is neither a line nor an arc
        /// makes the whole call throw FwException from CreateCurve.
        /// </summary>
        public FwCompositeCurve CreateCompositeCurve(Ring ring)
        {
            if (!isValidRing(ring))
                return null;

            IList<FwCurve> curves = new List<FwCurve>();
            IList<bool> samesense = new List<bool>();
            IList<enumTransitionCode> transitioncode = new List<enumTransitionCode>();

            foreach (Segment2d segment in ring.Segments)
            {
                curves.Add(CreateCurve(segment));
                samesense.Add(true);
                transitioncode.Add(enumTransitionCode.Continuous);
            }

            return new FwCompositeCurve(curves, samesense, transitioncode);
        }

        /// <summary>
        /// Returns null as soon as any segment is not a line, which is the signal CreateCurve(Ring)
        /// uses to fall back to a composite curve.
        /// </summary>
        public FwPolyline CreatePolyLineCurve(Ring ring)
        {
            if (!isValidRing(ring))
                return null;

            FwPolyline fwCurve = null;
            IList<FwPoint> points = new List<FwPoint>();
            FwPoint lastEndPoint = null;

            foreach (Segment2d segment in ring.Segments)
            {
                if (segment.IsCurveLineSegment2d)
                {
                    // The start point of every segment is collected, and the last end point is
                    // appended once at the end. A closed four-edge ring therefore yields five
                    // points, with the first and last at the same position.
                    points.Add(new FwPoint(segment.StartPoint.X, segment.StartPoint.Y));
                    lastEndPoint = new FwPoint(segment.EndPoint.X, segment.EndPoint.Y);
                }
                else
                    return fwCurve;
            }

            // A ring with no segments leaves lastEndPoint null and produces an empty polyline
            // rather than null.
            if (lastEndPoint != null) points.Add(lastEndPoint);

            fwCurve = new FwPolyline(points);
            return fwCurve;
        }
    }
}
