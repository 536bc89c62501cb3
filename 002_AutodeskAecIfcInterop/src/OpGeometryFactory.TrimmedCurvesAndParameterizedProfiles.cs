/*
 * Turns IFC trimmed curves into AutoCAD 3D curve segments, and IFC profile definitions into AEC
 * profiles, as part of OpGeometryFactory. GetTrimmedCurveBaseLocation reads a base curve's
 * placement into the same kind of position and axes that the two curve builders take as
 * parameters. ConvertAngles turns trim angles from degrees to radians for
 * CreateCurveWithAnglePreference3d, while CreateCurveWithPointPreference3d works from the trim
 * points instead. Both builders branch on whether the base curve is a circle, an ellipse or a
 * line, and return null for anything else. Every profile builder first creates its shape around
 * the local origin, then moves it with a matrix built from the profile's placement axes and
 * origin; any exception is logged and yields null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

using Autodesk.Aec.Arch;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
	/// <summary>	
	/// Creates DBObjects for the entities created in the IFC physical file.
	/// </summary>
	public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
	{
        #region Curve Approx

        /// <summary>
        /// Builds the segment of a circle, ellipse or line from trim angles already in radians,
        /// with Position, XDirection and ZDirection as the base curve's centre and axes. For
        /// circles and ellipses, SenseAgreement is consulted only when the start angle exceeds the
        /// end angle; for lines it decides whether the ends are swapped.
        /// </summary>
        private static Autodesk.AutoCAD.Geometry.Curve3d CreateCurveWithAnglePreference3d(ref Autodesk.Aec.Ifc.FrameWork.FwTrimmedCurve trimCurve,
            ref Autodesk.AutoCAD.Geometry.Vector3d XDirection, ref Autodesk.AutoCAD.Geometry.Vector3d ZDirection, ref Autodesk.AutoCAD.Geometry.Point3d Position,
            double startAngle, double endAngle)
        {
            Autodesk.AutoCAD.Geometry.Curve3d outCurve = null;

            // cut segment of  circle or ellipse
            if (trimCurve.BaseCurve.IsIfcCircle())
            {
                double start = startAngle;
                double end = endAngle;


                // Wraps a copy of the start angle below the end angle by whole turns, so a run
                // crossing 0 becomes increasing. For example, start 3π/2 and end π/2 give start
                // −π/2, an arc passing through angle 0. The branch tests below still compare the
                // original startAngle.
                while (start > end)
                    start -= 2 * Math.PI;

                // The radius comes from the IFC circle, while centre and axes come from the
                // arguments.
                Autodesk.Aec.Ifc.FrameWork.FwCircle circle = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwCircle;
                // Equal trim angles mean the whole circle, which returns at once as a full circle
                // about ZDirection with no reference axis.
                if (startAngle == endAngle)
                {   // circle = split arc
                    AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(Position, ZDirection, circle.Radius);
                    return arc;
                }
                else
                if (startAngle > endAngle)
                {
                    // Sense true runs counterclockwise from the wrapped start to the end, for
                    // example from −π/2 to π/2.
                    if (trimCurve.SenseAgreement)
                    {   // sense: true
                        Autodesk.AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(Position, ZDirection, XDirection, circle.Radius, start, end);
                        outCurve = arc;
                    }
                    else
                    {
                        // split over 0/2PI

                        AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(Position, ZDirection, XDirection, circle.Radius, end + 2 * Math.PI, start);

                        // check for the disrupted angle
                        AutoCAD.Geometry.Vector3d sVector = new AutoCAD.Geometry.Vector3d(arc.StartPoint.X - Position.X, arc.StartPoint.Y - Position.Y, arc.StartPoint.Z - Position.Z);
                        // The vectors from the centre to the arc's ends give the swept angle,
                        // measured by GetAngleTo about ZDirection. Rotating the start vector by
                        // half that angle and scaling it to the radius gives a point midway along
                        // the arc.
                        AutoCAD.Geometry.Vector3d eVector = new AutoCAD.Geometry.Vector3d(arc.EndPoint.X - Position.X, arc.EndPoint.Y - Position.Y, arc.EndPoint.Z - Position.Z);
                        AutoCAD.Geometry.Point3d mPoint = new AutoCAD.Geometry.Point3d();
                        double checkAngle = sVector.GetAngleTo(eVector, ZDirection);

                        AutoCAD.Geometry.Vector3d mVector = sVector.RotateBy(checkAngle / 2, ZDirection);
                        mVector = mVector.GetNormal();
                        mPoint = Position + mVector.MultiplyBy(circle.Radius);

                        // Snapping onto the arc keeps the midpoint on the curve despite rounding,
                        // so the three-point constructor gets three points of one circle.
                        mPoint = (arc as Curve3d).GetClosestPointTo(mPoint).Point;
                        // Rebuilds the arc through its own end, midpoint and start. The result
                        // covers the same points but begins where the first arc ended, so its
                        // direction is reversed.
                        arc = new AutoCAD.Geometry.CircularArc3d(arc.EndPoint, mPoint, arc.StartPoint);

                        outCurve = arc;
                    }
                }
                else
                {
                    // normal
                    Autodesk.AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(Position, ZDirection, XDirection, circle.Radius, start, end);
                    // A start below the end needs no wrapping, and the arc runs counterclockwise
                    // from start to end.
                    outCurve = arc;
                }
            }
            else
            if (trimCurve.BaseCurve.IsIfcEllipse())
            {   // ellipse
                double start = startAngle;
                double end = endAngle;
                while (start > end)
                    start -= 2 * Math.PI;

                Autodesk.Aec.Ifc.FrameWork.FwEllipse ellipse = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwEllipse;
                // The minor-axis direction is copied from the IFC ellipse's own placement, while
                // centre and major axis come from the passed Position and XDirection.
                Autodesk.AutoCAD.Geometry.Vector3d scaledYDirection = new Vector3d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y, ellipse.Position.YDir.Z);
                // Equal angles give the full ellipse. Unlike the circle branch, this one does not
                // return early but reaches the shared return.
                if (startAngle == endAngle)
                {
                    Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2);
                    outCurve = arc;
                }
                else
                    if (startAngle > endAngle)
                {
                    // Sense true runs counterclockwise from the wrapped start to the end, as for
                    // the circle.
                    if (trimCurve.SenseAgreement)
                    {
                        Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, start, end);
                        outCurve = arc;
                    }
                    else
                    {
                        // split ellipse
                        Autodesk.AutoCAD.Geometry.EllipticalArc3d newArc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, end, startAngle);
                        // Reverses the parameter direction of the arc built just above, which runs
                        // from end up to the original startAngle, so the result starts at
                        // startAngle. For example, start 3π/2 and end π/2 give the arc π/2..3π/2,
                        // returned running from 3π/2 back to π/2.
                        outCurve = newArc.GetReverseParameterCurve();
                    }
                }
                else
                {
                    // Increasing angles are used as given.
                    Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, startAngle, endAngle);
                    outCurve = arc;
                }
            }
            else
            if (trimCurve.BaseCurve.IsIfcLine())
            {   // ray
                Autodesk.Aec.Ifc.FrameWork.FwRay ray = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwRay;
                // For a line, the trim values are read again from trimCurve rather than from the
                // radian arguments, and are used as distances along XDirection: each end is
                // Position + value·XDirection. For example, Position (0,0,0), XDirection (1,0,0)
                // and trims 2 and 5 give (2,0,0) to (5,0,0). A longer XDirection scales both ends.
                double sangle = trimCurve.StartAngle;
                double eangle = trimCurve.EndAngle;
                Autodesk.AutoCAD.Geometry.Vector3d sstart = XDirection.MultiplyBy(sangle);
                Autodesk.AutoCAD.Geometry.Vector3d send = XDirection.MultiplyBy(eangle);

                Autodesk.AutoCAD.Geometry.Point3d sp = Position.Add(sstart);
                Autodesk.AutoCAD.Geometry.Point3d ep = Position.Add(send);
                // Sense false swaps the endpoints, so the segment runs from the end trim back to
                // the start trim.
                if (!trimCurve.SenseAgreement)
                {
                    Autodesk.AutoCAD.Geometry.Point3d tmp = sp;
                    sp = ep;
                    ep = tmp;
                }
                Autodesk.AutoCAD.Geometry.LineSegment3d line = new LineSegment3d(sp, ep);
                outCurve = line;
            }

            // Null when the base curve is not a circle, an ellipse or a line.
            return outCurve;
        }


        /// <summary>
        /// Builds the same kinds of segment as CreateCurveWithAnglePreference3d, but from the
        /// trim's cartesian points. For a circle or ellipse, each point is first projected onto the
        /// base curve; the arc is then picked through a computed midpoint (circle) or by polar
        /// angles (ellipse). Returns null for other base curves.
        /// </summary>
        private static Autodesk.AutoCAD.Geometry.Curve3d CreateCurveWithPointPreference3d(ref Autodesk.Aec.Ifc.FrameWork.FwTrimmedCurve trimCurve,
            ref Autodesk.AutoCAD.Geometry.Vector3d XDirection, ref Autodesk.AutoCAD.Geometry.Vector3d ZDirection, ref Autodesk.AutoCAD.Geometry.Point3d Position)
        {

            Autodesk.AutoCAD.Geometry.Curve3d outCurve = null;

            Autodesk.AutoCAD.Geometry.Point3d start = new Autodesk.AutoCAD.Geometry.Point3d(trimCurve.StartPoint.X, trimCurve.StartPoint.Y, trimCurve.StartPoint.Z);
            Autodesk.AutoCAD.Geometry.Point3d end = new Autodesk.AutoCAD.Geometry.Point3d(trimCurve.EndPoint.X, trimCurve.EndPoint.Y, trimCurve.EndPoint.Z);

            // cut segment of  circle or ellipse
            if (trimCurve.BaseCurve.IsIfcCircle())
            {
                Autodesk.Aec.Ifc.FrameWork.FwCircle circle = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwCircle;
                // This full circle about ZDirection is both the target the trim points are
                // projected onto and the result when they coincide.
                Autodesk.AutoCAD.Geometry.CircularArc3d circ = new Autodesk.AutoCAD.Geometry.CircularArc3d(Position, ZDirection, circle.Radius);
                // find start and end point on circle
                start = circ.GetClosestPointTo(start).Point;
                end = circ.GetClosestPointTo(end).Point;

                // Exact equality of the projected points, with no tolerance, decides the
                // full-circle case.
                if (start == end)
                {
                    // split circle
                    outCurve = circ;
                }
                else
                {
                    // cut on of the angles from start to center to end
                    Autodesk.AutoCAD.Geometry.Vector3d sVector = new AutoCAD.Geometry.Vector3d(start.X - Position.X, start.Y - Position.Y, start.Z - Position.Z);
                    Autodesk.AutoCAD.Geometry.Vector3d eVector = new AutoCAD.Geometry.Vector3d(end.X - Position.X, end.Y - Position.Y, end.Z - Position.Z);
                    // With ZDirection as reference, GetAngleTo gives the counterclockwise angle
                    // from the start vector to the end vector about that axis.
                    double radian = sVector.GetAngleTo(eVector, ZDirection);
                    if (trimCurve.SenseAgreement)
                    {    // sense true ..
						// Sense true puts the midpoint at half that angle, so the three-point arc
						// takes the counterclockwise way. For example, start at 0° and end at 90°
						// give radian π/2 and a midpoint at 45°, a quarter arc.
						AutoCAD.Geometry.Vector3d mVector = sVector.RotateBy(radian / 2, ZDirection);
                        mVector = mVector.GetNormal();
                        AutoCAD.Geometry.Point3d mPoint = Position + mVector.MultiplyBy(circle.Radius);

						Autodesk.AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(start, mPoint, end);

						outCurve = arc;
                    }
                    else
                    {
                        // Sense false adds π, moving the midpoint to the opposite side of the
                        // circle, so the three-point arc takes the clockwise way from start to
                        // end. In the same example the midpoint lands at 225°, giving the
                        // three-quarter arc.
                        double mAngle = radian / 2; // turn the midvector in the opposite direction
                        mAngle += Math.PI;
                        AutoCAD.Geometry.Vector3d mVector = sVector.RotateBy(mAngle, ZDirection);
                        mVector = mVector.GetNormal();
                        AutoCAD.Geometry.Point3d mPoint = Position + mVector.MultiplyBy(circle.Radius);
                        AutoCAD.Geometry.CircularArc3d fullCircle = new AutoCAD.Geometry.CircularArc3d(Position, ZDirection, circle.Radius);
                        // Snapping to a full circle keeps the rotated point on the circle before
                        // it goes into the three-point constructor.
                        mPoint = fullCircle.GetClosestPointTo(mPoint).Point;

                        Autodesk.AutoCAD.Geometry.CircularArc3d arc = new AutoCAD.Geometry.CircularArc3d(start, mPoint, end);

                        outCurve = arc;
                    }
                }
            }
            else
            if (trimCurve.BaseCurve.IsIfcEllipse())
            {
                Autodesk.Aec.Ifc.FrameWork.FwEllipse ellipse = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwEllipse;
                Autodesk.AutoCAD.Geometry.Vector3d scaledYDirection = new Vector3d(ellipse.Position.YDir.X, ellipse.Position.YDir.Y, ellipse.Position.YDir.Z);
                // This full ellipse uses the passed centre and major axis, the ellipse's own YDir
                // and both semi-axes. It is the projection target and also the result when the
                // projected points coincide.
                Autodesk.AutoCAD.Geometry.EllipticalArc3d ellipsearc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2);

                // find start and end point on ellipse
                start = ellipsearc.GetClosestPointTo(start).Point;
                end = ellipsearc.GetClosestPointTo(end).Point;

                if (start == end)
                {
                    // split ellipse
                    outCurve = ellipsearc;
                }
                else
                {
                    // cut on of the angles from start to center to end
                    Autodesk.AutoCAD.Geometry.Vector3d sVector = new AutoCAD.Geometry.Vector3d(start.X - Position.X, start.Y - Position.Y, start.Z - Position.Z);
                    Autodesk.AutoCAD.Geometry.Vector3d eVector = new AutoCAD.Geometry.Vector3d(end.X - Position.X, end.Y - Position.Y, end.Z - Position.Z);
                    // The polar angles of the projected points, measured counterclockwise from
                    // XDirection about ZDirection, serve as the arc's start and end angles.
                    double activStart = XDirection.GetAngleTo(sVector, ZDirection);
                    double activEnd = XDirection.GetAngleTo(eVector, ZDirection);

                    // Equal polar angles also give the full ellipse.
                    if (activStart == activEnd)
                    {
                        Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2);
                        outCurve = arc;
                    }
                    else
                        if (activStart > activEnd)
                    {
                        // Brings the start below the end. For example, start 270° and end 90° give
                        // −90°, and adding 2π below restores 270°.
                        while (activStart > activEnd)
                            activStart -= 2 * Math.PI;

                        // Sense true runs counterclockwise from the wrapped start to the end, −90°
                        // to 90° in that example.
                        if (trimCurve.SenseAgreement)
                        {
                            Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, activStart, activEnd);
                            outCurve = arc;
                        }
                        else
                        {
                            // Sense false builds the increasing range from the end to the restored
                            // start, 90° to 270° in the example, then reverses its parameter
                            // direction so the curve starts at the start point.
                            Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, activEnd, activStart + 2 * Math.PI);

                            outCurve = arc.GetReverseParameterCurve();
                        }
                    }
                    else
                    {
                        // A start already below the end needs no wrapping, and the arc spans
                        // activStart to activEnd.
                        Autodesk.AutoCAD.Geometry.EllipticalArc3d arc = new Autodesk.AutoCAD.Geometry.EllipticalArc3d(Position, XDirection, scaledYDirection, ellipse.SemiAxis1, ellipse.SemiAxis2, activStart, activEnd);
                        outCurve = arc;
                    }
                }
            }
            else
            if (trimCurve.BaseCurve.IsIfcLine())
            {
                // create line segment
                if (!trimCurve.SenseAgreement)
                {
                    Autodesk.AutoCAD.Geometry.Point3d tmp = start;
                    start = end;
                    end = tmp;
                }
                // The segment joins the trim points as read, since nothing projects them onto the
                // line, after the swap above when SenseAgreement is false.
                Autodesk.AutoCAD.Geometry.LineSegment3d line = new LineSegment3d(start, end);

                outCurve = line;
            }

            return outCurve;
        }

        /// <summary>
        /// Converts the trim angles from degrees to radians and returns true only when they differ;
        /// for example, 270 and 90 become 3π/2 and π/2. Equal trims return false with both outputs
        /// 0. Passed on to CreateCurveWithAnglePreference3d, those zeros land in its equal-angle
        /// full-curve branch.
        /// </summary>
        private static bool ConvertAngles(Autodesk.Aec.Ifc.FrameWork.FwTrimmedCurve trimCurve, out double startAngle, out double endAngle)
        {
            bool sameAngle = true;
            if (trimCurve.StartAngle != trimCurve.EndAngle)
            {
                startAngle = trimCurve.StartAngle;
                endAngle = trimCurve.EndAngle;
                startAngle /= 180;                     // degrees to radians
                startAngle *= Math.PI;
                endAngle /= 180;                           // degrees to radians
                endAngle *= Math.PI;
            }
            else
            {
                sameAngle = false;
                startAngle = 0;
                endAngle = 0;
            }

            return sameAngle;
        }

        /// <summary>
        /// Fills Position and Direction with the XY part of the base curve's placement, dropping Z.
        /// A circle or ellipse gives its location and X axis; a line gives its base point and
        /// direction. Returns false, leaving the ref arguments unchanged, when there is no base
        /// curve (silently) or its kind is unsupported (with a logged warning).
        /// </summary>
        private bool GetTrimmedCurveBaseLocation(FwTrimmedCurve trimCurve, ref AutoCAD.Geometry.Point2d Position, ref AutoCAD.Geometry.Vector2d Direction)
        {
            if (trimCurve.BaseCurve == null)
                return false;

            if (trimCurve.BaseCurve.IsIfcCircle())
            {            // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwCircle circle = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwCircle;
                Position = new Autodesk.AutoCAD.Geometry.Point2d(circle.Position.Location.X, circle.Position.Location.Y);
                Direction = new Autodesk.AutoCAD.Geometry.Vector2d(circle.Position.XDir.X, circle.Position.XDir.Y);

                return true;
            }
            else if (trimCurve.BaseCurve.IsIfcEllipse())
            {
                // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwEllipse ellipse = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwEllipse;

                Position = new Autodesk.AutoCAD.Geometry.Point2d(ellipse.Position.Location.X, ellipse.Position.Location.Y);
                Direction = new Autodesk.AutoCAD.Geometry.Vector2d(ellipse.Position.XDir.X, ellipse.Position.XDir.Y);

                return true;
            }
            else if (trimCurve.BaseCurve.IsIfcLine())
            {
                // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwRay ray = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwRay;
                Position = new Autodesk.AutoCAD.Geometry.Point2d(ray.Base.X, ray.Base.Y);
                Direction = new Autodesk.AutoCAD.Geometry.Vector2d(ray.Direction.X, ray.Direction.Y);

                return true;
            }
            AppLogger.LogWarning(AecIfcInteropCommon.MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM);

            return false;
        }


        /// <summary>
        /// The 3D counterpart fills the centre, X axis and normal of a circle or ellipse. A null
        /// base curve, or one whose Dim is not 3, is rejected without a warning; only an
        /// unsupported kind is logged. The arguments are left unchanged whenever it returns false.
        /// </summary>
        private bool GetTrimmedCurveBaseLocation(FwTrimmedCurve trimCurve, ref AutoCAD.Geometry.Point3d Position, ref AutoCAD.Geometry.Vector3d XDirection, ref AutoCAD.Geometry.Vector3d ZDirection)
        {
            if (trimCurve.BaseCurve == null)
                return false;

            if (trimCurve.BaseCurve.Dim != 3)
                return false;

            if (trimCurve.BaseCurve.IsIfcCircle())
            {            // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwCircle circle = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwCircle;
                Position = new Autodesk.AutoCAD.Geometry.Point3d(circle.Position.Location.X, circle.Position.Location.Y, circle.Position.Location.Z);
                XDirection = new Autodesk.AutoCAD.Geometry.Vector3d(circle.Position.XDir.X, circle.Position.XDir.Y, circle.Position.XDir.Z);
                ZDirection = new Autodesk.AutoCAD.Geometry.Vector3d(circle.Position.ZDir.X, circle.Position.ZDir.Y, circle.Position.ZDir.Z);
            }
            else if (trimCurve.BaseCurve.IsIfcEllipse())
            {
                // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwEllipse ellipse = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwEllipse;

                Position = new Autodesk.AutoCAD.Geometry.Point3d(ellipse.Position.Location.X, ellipse.Position.Location.Y, ellipse.Position.Location.Z);
                XDirection = new Autodesk.AutoCAD.Geometry.Vector3d(ellipse.Position.XDir.X, ellipse.Position.XDir.Y, ellipse.Position.XDir.Z);
                ZDirection = new Autodesk.AutoCAD.Geometry.Vector3d(ellipse.Position.ZDir.X, ellipse.Position.ZDir.Y, ellipse.Position.ZDir.Z);
            }
            else if (trimCurve.BaseCurve.IsIfcLine())
            {
                // the curve itself
                Autodesk.Aec.Ifc.FrameWork.FwRay ray = trimCurve.BaseCurve as Autodesk.Aec.Ifc.FrameWork.FwRay;
                Position = new Autodesk.AutoCAD.Geometry.Point3d(ray.Base.X, ray.Base.Y, ray.Base.Z);
                XDirection = new Autodesk.AutoCAD.Geometry.Vector3d(ray.Direction.X, ray.Direction.Y, ray.Direction.Z);
                // A line has no normal, so ZDirection just repeats its direction; the line
                // branches of both curve builders ignore ZDirection.
                ZDirection = XDirection;
            }
            else
            {
                AppLogger.LogWarning(AecIfcInteropCommon.MSG_GEOMETRY_WARNING_UNSUPPORTED_TRIM);

                return false;
            }

            return true;
        }

        #endregion // Curve Approx

        /// <summary>
        /// Builds the outline from a parameterized profile's points and radii, then places it with
        /// the profile's 2D placement. A profile of another type makes the cast null, so the next
        /// call throws; that error, like any other, is logged and yields null. An outline rejected
        /// by CreateAecProfilefromPoints also yields null.
        /// </summary>
        private Autodesk.Aec.Geometry.Profile CreateAecProfilefromParameterizedProfile(FwProfile prof)
        {
            try
            {
                Autodesk.Aec.Ifc.FrameWork.FwParameterizedProfile parameterizedProfileDef = prof as Autodesk.Aec.Ifc.FrameWork.FwParameterizedProfile;
                Autodesk.Aec.Ifc.FrameWork.FwParameterizedProfile.FwPointRadiusList pointRadius = parameterizedProfileDef.GetPointRadius();
                Autodesk.Aec.Geometry.Profile profile = CreateAecProfilefromPoints(pointRadius);
                // got a valid profile?
                if (profile != null)
                {
                    #region Positioning (optional aka IfcParameterizedProfileDef Inherit)
                    Autodesk.Aec.Ifc.FrameWork.FwCoordinate pos = parameterizedProfileDef.Position;
                    Autodesk.Aec.Ifc.FrameWork.FwPoint origin = pos.Location;
                    Autodesk.Aec.Ifc.FrameWork.FwVector xvector = pos.XDir;
                    Autodesk.Aec.Ifc.FrameWork.FwVector yvector = pos.YDir;
                    // Row-major 3×3 affine matrix whose columns are the X axis, the Y axis and the
                    // origin, so local (u, v) maps to origin + u·x + v·y. For example, x (0,1), y
                    // (−1,0) and origin (10,5) send local (2,0) to (10,7).
                    double[] po = new double[]{
                                                    xvector.X, yvector.X, origin.X,     
                                                    xvector.Y, yvector.Y, origin.Y,     
                                                    0.0,       0.0,       1.0       
                                                  };

                    AutoCAD.Geometry.Matrix2d tmat2d = new AutoCAD.Geometry.Matrix2d(po);

                    profile.TransformBy(tmat2d);
                    #endregion
                    return profile;
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Turns the point list and fillet radii into a closed polyline, converts that to a ring
        /// and wraps it in a new profile. Null comes back when the conversion fails (with a
        /// warning); when the ring is null, self-intersecting or invalid (without a warning); or on
        /// any exception (logged).
        /// </summary>
        private Autodesk.Aec.Geometry.Profile CreateAecProfilefromPoints(Autodesk.Aec.Ifc.FrameWork.FwParameterizedProfile.FwPointRadiusList pointlist)
        {
            try
            {
                AutoCAD.DatabaseServices.Polyline pLine = ConvertPointsWithFilletsToPolyline(pointlist.m_PointList, pointlist.m_RadiusList);
                // Closing adds the segment from the last vertex back to the first before the ring
                // conversion.
                pLine.Closed = true;
                Ring ring = null;
                if (ConvertPolylineToRing(pLine, out ring))
                {
                    if (ring != null)
                    {
                        Autodesk.Aec.Geometry.Profile p = new Profile();
                        // Only a valid, non-self-intersecting ring is added. Otherwise the new
                        // profile is dropped and the method falls through to null.
                        if (!ring.IsSelfIntersecting && ring.IsValidRing)
                        {
                            p.AddRing(ring);
                            return p;
                        }
                    }
                }
                else
                {
                    AppLogger.LogWarning("CreateAecProfilefromPoints cannot create valid profile from Polyline to Ring.");
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return null;
        }

        // no wallthickness used create from radiusproperty 
        private Autodesk.Aec.Geometry.Profile CreateAecProfilefromEllipseProfile(FwProfile prof)
        {
            try
            {
                // A profile of another type makes the cast null, so the next line throws, and the
                // catch logs it before returning null. Both semi-axes go to CreateCircle with a
                // zero offset, so the shape starts centred on the local origin.
                Autodesk.Aec.Ifc.FrameWork.FwEllipseProfile ellipseprof = prof as Autodesk.Aec.Ifc.FrameWork.FwEllipseProfile;
                double firstAxis = ellipseprof.SemiAxis1;
                double secondAxis = ellipseprof.SemiAxis2;
                Autodesk.AutoCAD.Geometry.Vector2d offset = new AutoCAD.Geometry.Vector2d(0.0, 0.0);
                Autodesk.Aec.Geometry.Profile profile = Autodesk.Aec.Geometry.Profile.CreateCircle(firstAxis, secondAxis, offset);

                #region Coordinate definition
                Autodesk.Aec.Ifc.FrameWork.FwCoordinate pos = ellipseprof.Position;
                Autodesk.Aec.Ifc.FrameWork.FwPoint origin = pos.Location;
                Autodesk.Aec.Ifc.FrameWork.FwVector xvector = pos.XDir;
                Autodesk.Aec.Ifc.FrameWork.FwVector yvector = pos.YDir;
                // Row-major 4×4 matrix whose columns are the placement's X and Y axes, the world Z
                // axis and the origin as translation, so local (u, v, 0) maps to origin + u·x +
                // v·y. For example, x (1,0,0), y (0,1,0) and origin (3,4,0) move the centre to
                // (3,4,0).
                double[] po = new double[]{
                                            xvector.X,  yvector.X,  0.0,    origin.X,   
                                            xvector.Y,  yvector.Y,  0.0,    origin.Y,   
                                            xvector.Z,  yvector.Z,  1.0,    origin.Z,   
                                            0.0,        0.0,        0.0,    1.0     
                                          };

                AutoCAD.Geometry.Matrix3d tmat2d = new AutoCAD.Geometry.Matrix3d(po);

                profile.TransformBy(tmat2d);
                #endregion
                return profile;
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
                return null;
            }
        }

        private Autodesk.Aec.Geometry.Profile CreateAecProfilefromCircleProfile(FwProfile prof)
        {
            try
            {
                // Same cast-and-catch behaviour as the ellipse builder; the starting shape is a
                // solid disc of the given radius centred on the local origin.
                Autodesk.Aec.Ifc.FrameWork.FwCircleProfile circleprof = prof as Autodesk.Aec.Ifc.FrameWork.FwCircleProfile;
                double firstAxis = circleprof.Radius;
                Autodesk.AutoCAD.Geometry.Vector2d offset = new AutoCAD.Geometry.Vector2d(0.0, 0.0);
                Autodesk.Aec.Geometry.Profile profile = Autodesk.Aec.Geometry.Profile.CreateCircle(firstAxis, offset);

                // A positive wall thickness turns the disc into a tube section by adding a clone
                // of a smaller circle, of radius minus thickness, marked as a void ring. For
                // example, radius 50 and thickness 5 add a void of radius 45. A thickness of zero
                // or less keeps the solid disc.
                if (circleprof.WallThickness > 0)
                {
                    Autodesk.Aec.Geometry.Profile profileInner = Autodesk.Aec.Geometry.Profile.CreateCircle(firstAxis - circleprof.WallThickness, offset);
                    Autodesk.Aec.Geometry.Ring ring = profileInner.Ring(0);
                    ring.IsVoid = true;
                    profile.AddRing((Ring)ring.Clone());
                }

                #region Coordinate definition
                Autodesk.Aec.Ifc.FrameWork.FwCoordinate pos = circleprof.Position;
                Autodesk.Aec.Ifc.FrameWork.FwPoint origin = pos.Location;
                Autodesk.Aec.Ifc.FrameWork.FwVector xvector = pos.XDir;
                Autodesk.Aec.Ifc.FrameWork.FwVector yvector = pos.YDir;
                // Same placement matrix as the ellipse profile, applied to the outer ring and any
                // void ring together.
                double[] po = new double[]{
                                            xvector.X,  yvector.X,  0.0,    origin.X,   
                                            xvector.Y,  yvector.Y,  0.0,    origin.Y,   
                                            xvector.Z,  yvector.Z,  1.0,    origin.Z,   
                                            0.0,        0.0,        0.0,    1.0     
                                          };

                AutoCAD.Geometry.Matrix3d tmat2d = new AutoCAD.Geometry.Matrix3d(po);

                profile.TransformBy(tmat2d);
                #endregion
                return profile;
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
                return null;
            }
        }

        private Autodesk.Aec.Geometry.Profile CreateAecProfilefromRectangleProfile(FwProfile prof)
        {
            try
            {
                Autodesk.Aec.Ifc.FrameWork.FwRectangleProfile rectprof = prof as Autodesk.Aec.Ifc.FrameWork.FwRectangleProfile;
                double dimx = rectprof.XDim;
                double dimy = rectprof.YDim;

                // Zero width or height is rejected by throwing, which this method's own catch
                // logs, so the caller only sees null. The message carries the entity's IFC line
                // number.
                if (dimx == 0 || dimy == 0)
                {
                    string message = String.Format("Rectangle profile with zero width or height [#{0}]", prof.GetOdIfcLineNumber().ToString());

                    throw new FwGeometryException(message);
                }

                Autodesk.AutoCAD.Geometry.Vector2d offset = new AutoCAD.Geometry.Vector2d(0.0, 0.0);
                // An XDim by YDim rectangle with zero offset, so all of its placement comes from
                // the matrix below.
                Autodesk.Aec.Geometry.Profile profile = Autodesk.Aec.Geometry.Profile.CreateRectangle(dimx, dimy, 0.0, offset);

                #region Coordinate definition
                Autodesk.Aec.Ifc.FrameWork.FwCoordinate pos = rectprof.Position;
                Autodesk.Aec.Ifc.FrameWork.FwPoint origin = pos.Location;
                Autodesk.Aec.Ifc.FrameWork.FwVector xvector = pos.XDir;
                Autodesk.Aec.Ifc.FrameWork.FwVector yvector = pos.YDir;
                // Same placement matrix as the other profile builders: placement X and Y axes,
                // world Z axis and origin.
                double[] po = new double[]{
                                            xvector.X,  yvector.X,  0.0,    origin.X,   
                                            xvector.Y,  yvector.Y,  0.0,    origin.Y,   
                                            xvector.Z,  yvector.Z,  1.0,    origin.Z,   
                                            0.0,        0.0,        0.0,    1.0     
                                          };

                AutoCAD.Geometry.Matrix3d tmat2d = new AutoCAD.Geometry.Matrix3d(po);

                profile.TransformBy(tmat2d);
                #endregion
                return profile;
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
                return null;
            }
        }

    }
}
