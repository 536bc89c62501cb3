// Stand-in for AutoCAD's 2D curves (Autodesk.AutoCAD.Geometry): lines, segments, rays, circular
// and elliptical arcs and composite curves with real math. A curve is a point function of its
// parameter over an interval: a line's parameter runs along its direction vector (0 at the start
// point, 1 at a segment's end point), an arc's is its angle from the reference vector, and a
// composite's runs from i to i + 1 along its i-th curve.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public enum OffsetCurveExtensionType
    {
        Fillet = 0,
        Chamfer = 1,
        Extend = 2
    }

    public struct Interval
    {
        public Interval(double lowerBound, double upperBound, double tolerance)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
            Tolerance = tolerance;
        }

        public double LowerBound { get; }
        public double UpperBound { get; }
        public double Tolerance { get; }
        public double Length => UpperBound - LowerBound;

        public bool Contains(double value) { return value >= LowerBound - Tolerance && value <= UpperBound + Tolerance; }
    }

    // What the 2D and 3D curves share, for the math of their composites.
    internal interface ICurve<TPoint>
    {
        Interval GetInterval();
        TPoint EvaluatePoint(double parameter);
        double GetParameterOf(TPoint point);
    }

    public abstract class Entity2d : Runtime.RXObject
    {
        public abstract Entity2d TransformBy(Matrix2d transform);

        public virtual bool IsOn(Point2d point) { return IsOn(point, Tolerance.Global); }

        public abstract bool IsOn(Point2d point, Tolerance tolerance);
    }

    public class PointOnCurve2d
    {
        public PointOnCurve2d(Curve2d curve, double parameter)
        {
            Curve = curve;
            Parameter = parameter;
        }

        public Curve2d Curve { get; }
        public double Parameter { get; }
        public Point2d Point => Curve.EvaluatePoint(Parameter);
    }

    public abstract class Curve2d : Entity2d, ICurve<Point2d>
    {
        public abstract Interval GetInterval();

        public abstract Point2d EvaluatePoint(double parameter);

        public virtual Point2d StartPoint => EvaluatePoint(GetInterval().LowerBound);

        public virtual Point2d EndPoint => EvaluatePoint(GetInterval().UpperBound);

        public bool IsClosed(Tolerance tolerance) { return StartPoint.IsEqualTo(EndPoint, tolerance); }

        // The parameter of the curve's point closest to the given one: numerically, by sampling and
        // then narrowing down, where a curve knows no better.
        public virtual double GetParameterOf(Point2d point)
        {
            var interval = GetInterval();
            // Unlike AutoCAD, which finds the exact closest point, this stub samples 65 parameters
            // and refines only around the best sample. A curve whose nearest stretch is narrower
            // than one sample step can therefore yield a near but not nearest parameter.
            return CurveMath.ClosestParameter(t => EvaluatePoint(t).GetDistanceTo(point), interval.LowerBound, interval.UpperBound);
        }

        public PointOnCurve2d GetClosestPointTo(Point2d point) { return new PointOnCurve2d(this, GetParameterOf(point)); }
        public double GetDistanceTo(Point2d point) { return GetClosestPointTo(point).Point.GetDistanceTo(point); }
        public override bool IsOn(Point2d point, Tolerance tolerance) { return GetDistanceTo(point) <= tolerance.EqualPoint; }

        // Reverses the curve's direction in place and returns it.
        public abstract Curve2d GetReverseParameterCurve();

        // The curve offset by the distance to the left of its direction (to the right for a negative
        // distance), a composite's pieces joined where they meet again.
        public virtual Curve2dCollection GetTrimmedOffset(double distance, OffsetCurveExtensionType extensionType, Tolerance tolerance)
        {
            // This stub ignores extensionType and tolerance and returns the single curve from
            // Offset.
            return new Curve2dCollection { Offset(distance) };
        }

        internal virtual Curve2d Offset(double distance)
        {
            // Any curve kind that does not override Offset throws here, such as EllipticalArc2d,
            // or a CompositeCurve2d nested inside another composite's offset. AutoCAD returns
            // offset curves for these.
            throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet, GetType().Name + " has no offset curve of its kind.");
        }

        public override object Clone() { return MemberwiseClone(); }
    }

    public abstract class LinearEntity2d : Curve2d
    {
        protected Point2d m_point;
        protected Vector2d m_vector;
        private readonly double m_lower, m_upper;

        protected LinearEntity2d(Point2d point, Vector2d vector, double lower, double upper)
        {
            m_point = point;
            m_vector = vector;
            m_lower = lower;
            m_upper = upper;
        }

        public Point2d PointOnLine => m_point;
        public Vector2d Direction => m_vector.GetNormal();

        public override Interval GetInterval() { return new Interval(m_lower, m_upper, 0); }
        public override Point2d EvaluatePoint(double parameter) { return m_point + parameter * m_vector; }

        public override double GetParameterOf(Point2d point)
        {
            var t = (point - m_point).DotProduct(m_vector) / m_vector.LengthSqrd;
            return Math.Max(m_lower, Math.Min(m_upper, t));
        }

        public override Entity2d TransformBy(Matrix2d transform)
        {
            m_point = transform * m_point;
            m_vector = transform * m_vector;
            return this;
        }

        internal override Curve2d Offset(double distance)
        {
            var copy = (LinearEntity2d)Clone();
            copy.m_point = m_point + distance * Direction.GetPerpendicularVector();
            return copy;
        }
    }

    public class Line2d : LinearEntity2d
    {
        /// <summary>
        /// The interval is bounded at ±1e100 with zero tolerance, where AutoCAD gives a line an
        /// unbounded interval.
        /// </summary>
        public Line2d(Point2d point, Vector2d vector) : base(point, vector, -1e100, 1e100) { }

        public override Curve2d GetReverseParameterCurve() { m_vector = -m_vector; return this; }
    }

    public class Ray2d : LinearEntity2d
    {
        /// <summary>
        /// The upper bound of 1e100 takes the place of the open end that AutoCAD leaves unbounded.
        /// </summary>
        public Ray2d(Point2d point, Vector2d vector) : base(point, vector, 0, 1e100) { }

        public override Curve2d GetReverseParameterCurve() { m_vector = -m_vector; return this; }
    }

    public class LineSegment2d : LinearEntity2d
    {
        public LineSegment2d(Point2d point1, Point2d point2) : this(point1, point2 - point1) { }
        public LineSegment2d(Point2d point, Vector2d vector) : base(point, vector, 0, 1) { }

        public override Point2d StartPoint => m_point;
        public override Point2d EndPoint => m_point + m_vector;
        public double Length => m_vector.Length;

        public void Set(Point2d point1, Point2d point2) { m_point = point1; m_vector = point2 - point1; }

        public override Curve2d GetReverseParameterCurve() { m_point = EndPoint; m_vector = -m_vector; return this; }
    }

    public class CircularArc2d : Curve2d
    {
        private Point2d m_center;
        private double m_radius, m_startAngle, m_endAngle;
        private Vector2d m_reference;
        private bool m_isClockWise;

        public CircularArc2d(Point2d center, double radius) : this(center, radius, 0, 2 * Math.PI, Vector2d.XAxis, false) { }

        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle, Vector2d referenceVector, bool isClockWise)
        {
            m_center = center;
            m_radius = radius;
            m_reference = referenceVector.GetNormal();
            m_isClockWise = isClockWise;
            m_startAngle = startAngle;
            m_endAngle = endAngle;
            while (m_endAngle < m_startAngle)
                m_endAngle += 2 * Math.PI;
        }

        // The arc from the start point through the point to the end point.
        public CircularArc2d(Point2d startPoint, Point2d point, Point2d endPoint)
        {
            m_center = CurveMath.Circumcenter(startPoint, point, endPoint);
            m_radius = m_center.GetDistanceTo(startPoint);
            m_reference = Vector2d.XAxis;
            m_isClockWise = Vector2d.Cross(point - startPoint, endPoint - point) < 0;
            m_startAngle = AngleOf(startPoint);
            m_endAngle = AngleOf(endPoint);
            while (m_endAngle < m_startAngle)
                m_endAngle += 2 * Math.PI;
        }

        public Point2d Center => m_center;
        public double Radius => m_radius;
        public double StartAngle => m_startAngle;
        public double EndAngle => m_endAngle;
        public Vector2d ReferenceVector => m_reference;
        public bool IsClockWise => m_isClockWise;

        private Vector2d Side => m_isClockWise ? -m_reference.GetPerpendicularVector() : m_reference.GetPerpendicularVector();

        private double AngleOf(Point2d point)
        {
            var v = point - m_center;
            var angle = Math.Atan2(v.DotProduct(Side), v.DotProduct(m_reference));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public override Interval GetInterval() { return new Interval(m_startAngle, m_endAngle, 0); }

        public override Point2d EvaluatePoint(double parameter)
        {
            return m_center + m_radius * (Math.Cos(parameter) * m_reference + Math.Sin(parameter) * Side);
        }

        public override double GetParameterOf(Point2d point)
        {
            return CurveMath.ClosestAngle(AngleOf(point), m_startAngle, m_endAngle, t => EvaluatePoint(t).GetDistanceTo(point));
        }

        public override Entity2d TransformBy(Matrix2d transform)
        {
            var reference = transform * (m_radius * m_reference);
            m_center = transform * m_center;
            m_radius = reference.Length;
            m_reference = reference.GetNormal();
            if (transform.Determinant < 0)
                m_isClockWise = !m_isClockWise;
            return this;
        }

        public override Curve2d GetReverseParameterCurve()
        {
            var start = m_startAngle;
            m_isClockWise = !m_isClockWise;
            m_startAngle = -m_endAngle;
            m_endAngle = -start;
            return this;
        }

        internal override Curve2d Offset(double distance)
        {
            var copy = (CircularArc2d)Clone();
            copy.m_radius = m_radius + (m_isClockWise ? distance : -distance);
            return copy;
        }
    }

    public class EllipticalArc2d : Curve2d
    {
        private Point2d m_center;
        private Vector2d m_majorAxis, m_minorAxis;
        private double m_majorRadius, m_minorRadius, m_startAngle, m_endAngle;

        public EllipticalArc2d()
            : this(Point2d.Origin, Vector2d.XAxis, new Vector2d(0, 1), 1, 1)
        {
        }

        public EllipticalArc2d(Point2d center, Vector2d majorAxis, Vector2d minorAxis, double majorRadius, double minorRadius)
            : this(center, majorAxis, minorAxis, majorRadius, minorRadius, 0, 2 * Math.PI)
        {
        }

        public EllipticalArc2d(Point2d center, Vector2d majorAxis, Vector2d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            Set(center, majorAxis, minorAxis, majorRadius, minorRadius, startAngle, endAngle);
        }

        public EllipticalArc2d Set(Point2d center, Vector2d majorAxis, Vector2d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            m_center = center;
            m_majorAxis = majorAxis.GetNormal();
            m_minorAxis = minorAxis.GetNormal();
            m_majorRadius = majorRadius;
            m_minorRadius = minorRadius;
            m_startAngle = startAngle;
            m_endAngle = endAngle;
            while (m_endAngle < m_startAngle)
                m_endAngle += 2 * Math.PI;
            return this;
        }


        public override Interval GetInterval() { return new Interval(m_startAngle, m_endAngle, 0); }

        public override Point2d EvaluatePoint(double parameter)
        {
            return m_center + m_majorRadius * Math.Cos(parameter) * m_majorAxis + m_minorRadius * Math.Sin(parameter) * m_minorAxis;
        }

        public override Entity2d TransformBy(Matrix2d transform)
        {
            var major = transform * (m_majorRadius * m_majorAxis);
            var minor = transform * (m_minorRadius * m_minorAxis);
            m_center = transform * m_center;
            m_majorRadius = major.Length;
            m_minorRadius = minor.Length;
            m_majorAxis = major.GetNormal();
            m_minorAxis = minor.GetNormal();
            return this;
        }

        public override Curve2d GetReverseParameterCurve()
        {
            var start = m_startAngle;
            m_minorAxis = -m_minorAxis;
            m_startAngle = -m_endAngle;
            m_endAngle = -start;
            return this;
        }
    }

    public class CompositeCurve2d : Curve2d
    {
        private List<Curve2d> m_curves;

        public CompositeCurve2d(Curve2d[] curves)
        {
            m_curves = curves.ToList();
        }

        public Curve2d[] GetCurves() { return m_curves.ToArray(); }

        public override Interval GetInterval() { return new Interval(0, m_curves.Count, 0); }

        public override Point2d StartPoint => m_curves[0].StartPoint;
        public override Point2d EndPoint => m_curves[m_curves.Count - 1].EndPoint;

        public override Point2d EvaluatePoint(double parameter) { return CurveMath.EvaluateComposite(m_curves, parameter); }

        public override double GetParameterOf(Point2d point) { return CurveMath.CompositeParameterOf(m_curves, point, (a, b) => a.GetDistanceTo(b)); }

        public override Entity2d TransformBy(Matrix2d transform)
        {
            foreach (var curve in m_curves)
                curve.TransformBy(transform);
            return this;
        }

        public override Curve2d GetReverseParameterCurve()
        {
            m_curves.Reverse();
            foreach (var curve in m_curves)
                curve.GetReverseParameterCurve();
            return this;
        }

        // Each piece offset, then neighbouring lines extended or trimmed to where they meet, other
        // neighbours that no longer meet joined by a segment.
        public override Curve2dCollection GetTrimmedOffset(double distance, OffsetCurveExtensionType extensionType, Tolerance tolerance)
        {
            var pieces = m_curves.Select(curve => curve.Offset(distance)).ToList();
            var joined = new List<Curve2d>();
            var count = pieces.Count;
            var closed = IsClosed(tolerance);
            for (var index = 0; index < count; index++)
            {
                joined.Add(pieces[index]);
                if (index == count - 1 && !closed)
                    break;
                var next = pieces[(index + 1) % count];
                if (pieces[index].EndPoint.IsEqualTo(next.StartPoint, tolerance))
                    continue;
                var first = pieces[index] as LineSegment2d;
                var second = next as LineSegment2d;
                double t, s;
                // Only the Extend case is handled, and only between two line segments. For Fillet,
                // Chamfer or any arc neighbour, the stub bridges the gap with a straight segment.
                // AutoCAD instead fills a Fillet gap with an arc.
                if (first != null && second != null && extensionType == OffsetCurveExtensionType.Extend
                    && CurveMath.Intersect(first.StartPoint, first.EndPoint - first.StartPoint, second.StartPoint, second.EndPoint - second.StartPoint, out t, out s))
                {
                    var corner = first.EvaluatePoint(t);
                    first.Set(first.StartPoint, corner);
                    second.Set(corner, second.EndPoint);
                }
                else
                    joined.Add(new LineSegment2d(pieces[index].EndPoint, next.StartPoint));
            }
            return new Curve2dCollection { new CompositeCurve2d(joined.ToArray()) };
        }

        public override object Clone()
        {
            return new CompositeCurve2d(m_curves.Select(curve => (Curve2d)curve.Clone()).ToArray());
        }
    }

    public class Point2dCollection : Collection<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(Point2d[] points) : base(points.ToList()) { }
    }

    public class Curve2dCollection : Collection<Curve2d>
    {
        public Curve2dCollection() { }
    }

    // The math that the curves share.
    internal static class CurveMath
    {
        // The parameter in [lower, upper] where the distance is least: sampled, then narrowed down
        // by golden section search around the best sample.
        public static double ClosestParameter(Func<double, double> distance, double lower, double upper)
        {
            const int samples = 64;
            var step = (upper - lower) / samples;
            var best = lower;
            for (var i = 1; i <= samples; i++)
                if (distance(lower + i * step) < distance(best))
                    best = lower + i * step;
            double a = Math.Max(lower, best - step), b = Math.Min(upper, best + step);
            var ratio = (Math.Sqrt(5) - 1) / 2;
            for (var i = 0; i < 100 && b - a > 1e-14; i++)
            {
                double c = b - ratio * (b - a), d = a + ratio * (b - a);
                if (distance(c) < distance(d))
                    b = d;
                else
                    a = c;
            }
            var result = (a + b) / 2;
            return distance(result) < distance(best) ? result : best;
        }

        // The angle on the arc [start, end] for the angle of a point: itself where the arc holds it,
        // else the nearer end.
        public static double ClosestAngle(double angle, double start, double end, Func<double, double> distance)
        {
            while (angle < start)
                angle += 2 * Math.PI;
            while (angle > start + 2 * Math.PI)
                angle -= 2 * Math.PI;
            if (angle <= end)
                return angle;
            return distance(start) <= distance(end) ? start : end;
        }

        // A composite's point at the parameter: its i-th curve's, i to i + 1 spanning that curve's interval.
        public static TPoint EvaluateComposite<TPoint>(IReadOnlyList<ICurve<TPoint>> curves, double parameter)
        {
            var index = Math.Max(0, Math.Min(curves.Count - 1, (int)Math.Floor(parameter)));
            var interval = curves[index].GetInterval();
            return curves[index].EvaluatePoint(interval.LowerBound + (parameter - index) * interval.Length);
        }

        // A composite's parameter of the point closest to the given one: the closest of its curves'.
        public static double CompositeParameterOf<TPoint>(IReadOnlyList<ICurve<TPoint>> curves, TPoint point, Func<TPoint, TPoint, double> distanceOf)
        {
            var best = 0.0;
            var distance = double.MaxValue;
            for (var index = 0; index < curves.Count; index++)
            {
                var parameter = curves[index].GetParameterOf(point);
                var d = distanceOf(curves[index].EvaluatePoint(parameter), point);
                if (d >= distance)
                    continue;
                var interval = curves[index].GetInterval();
                distance = d;
                best = index + (interval.Length == 0 ? 0 : (parameter - interval.LowerBound) / interval.Length);
            }
            return best;
        }

        // Where p + t v meets q + s w; false for parallel lines.
        public static bool Intersect(Point2d p, Vector2d v, Point2d q, Vector2d w, out double t, out double s)
        {
            var denominator = Vector2d.Cross(v, w);
            t = s = 0;
            if (Math.Abs(denominator) <= 1e-300 || Math.Abs(denominator) <= Tolerance.Global.EqualVector * v.Length * w.Length)
                return false;
            var d = q - p;
            t = Vector2d.Cross(d, w) / denominator;
            s = Vector2d.Cross(d, v) / denominator;
            return true;
        }

        public static Point2d Circumcenter(Point2d a, Point2d b, Point2d c)
        {
            var d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            if (Math.Abs(d) < 1e-300)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The points are on a line.");
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            return new Point2d((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d, (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d);
        }
    }
}
