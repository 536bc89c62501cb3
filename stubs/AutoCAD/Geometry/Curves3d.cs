// Stand-in for AutoCAD's 3D curves (Autodesk.AutoCAD.Geometry): lines, segments, rays, circular
// and elliptical arcs and composite curves with real math, parameterized as the 2D ones are (see
// Curves2d.cs), and an axis-aligned bounding box.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Entity3d : Runtime.RXObject
    {
        public abstract Entity3d TransformBy(Matrix3d transform);

        public bool IsOn(Point3d point) { return IsOn(point, Tolerance.Global); }

        public abstract bool IsOn(Point3d point, Tolerance tolerance);

        public override object Clone() { return MemberwiseClone(); }
    }

    public class PointOnCurve3d
    {
        public PointOnCurve3d(Curve3d curve, double parameter)
        {
            Curve = curve;
            Parameter = parameter;
        }

        public Curve3d Curve { get; }
        public double Parameter { get; }
        public Point3d Point => Curve.EvaluatePoint(Parameter);
    }

    public abstract class Curve3d : Entity3d, ICurve<Point3d>
    {
        public abstract Interval GetInterval();

        public abstract Point3d EvaluatePoint(double parameter);

        public virtual Point3d StartPoint => EvaluatePoint(GetInterval().LowerBound);

        public virtual Point3d EndPoint => EvaluatePoint(GetInterval().UpperBound);

        public virtual double GetParameterOf(Point3d point)
        {
            var interval = GetInterval();
            // As in the 2D curves, the closest parameter is found numerically by sampling and then
            // narrowing. It is not exact, unlike AutoCAD's.
            return CurveMath.ClosestParameter(t => EvaluatePoint(t).DistanceTo(point), interval.LowerBound, interval.UpperBound);
        }

        public PointOnCurve3d GetClosestPointTo(Point3d point) { return new PointOnCurve3d(this, GetParameterOf(point)); }
        public double GetDistanceTo(Point3d point) { return GetClosestPointTo(point).Point.DistanceTo(point); }
        public override bool IsOn(Point3d point, Tolerance tolerance) { return GetDistanceTo(point) <= tolerance.EqualPoint; }

        public Point3d[] GetSamplePoints(int numSample)
        {
            var interval = GetInterval();
            return Enumerable.Range(0, numSample).Select(i => EvaluatePoint(interval.LowerBound + interval.Length * i / Math.Max(1, numSample - 1))).ToArray();
        }

        // Reverses the curve's direction in place and returns it.
        public abstract Curve3d GetReverseParameterCurve();

        // Whether the curve is straight: then the line through its ends.
        public bool IsLinear(out Line3d line)
        {
            // Straightness is judged only at 33 sample points, so a curve that bends only between
            // samples counts as linear in this stub.
            var points = GetSamplePoints(33);
            line = new Line3d(StartPoint, EndPoint);
            var straight = line;
            return !StartPoint.IsEqualTo(EndPoint) && points.All(p => straight.GetDistanceTo(p) <= Tolerance.Global.EqualPoint);
        }

        // Whether the curve lies in a plane: then that plane (for a straight curve, one of those
        // that hold it).
        public bool IsPlanar(out Plane plane)
        {
            // Flatness is judged only at 65 sample points against a plane built from them, so this
            // stub's answer is approximate where AutoCAD's is exact.
            var points = GetSamplePoints(65);
            plane = null;
            var start = points[0];
            var span = points.Select(p => p - start).OrderByDescending(v => v.Length).First();
            var normal = points.Select(p => span.CrossProduct(p - start)).OrderByDescending(v => v.Length).First();
            if (normal.Length <= Tolerance.Global.EqualVector * Math.Max(1, span.LengthSqrd))
            {
                plane = new Plane(start, span.IsZeroLength() ? Vector3d.ZAxis : span.GetPerpendicularVector());
                return true;
            }
            var candidate = new Plane(start, normal);
            if (!points.All(p => candidate.DistanceTo(p) <= Tolerance.Global.EqualPoint))
                return false;
            plane = candidate;
            return true;
        }
    }

    public abstract class LinearEntity3d : Curve3d
    {
        protected Point3d m_point;
        protected Vector3d m_vector;
        private readonly double m_lower, m_upper;

        protected LinearEntity3d(Point3d point, Vector3d vector, double lower, double upper)
        {
            m_point = point;
            m_vector = vector;
            m_lower = lower;
            m_upper = upper;
        }

        public Point3d PointOnLine => m_point;

        public override Interval GetInterval() { return new Interval(m_lower, m_upper, 0); }
        public override Point3d EvaluatePoint(double parameter) { return m_point + parameter * m_vector; }

        public override double GetParameterOf(Point3d point)
        {
            var t = (point - m_point).DotProduct(m_vector) / m_vector.LengthSqrd;
            return Math.Max(m_lower, Math.Min(m_upper, t));
        }

        // Where the line crosses the plane, if it does.
        public Point3d[] IntersectWith(Plane plane)
        {
            var along = m_vector.DotProduct(plane.Normal);
            if (Math.Abs(along) <= Tolerance.Global.EqualVector)
                return new Point3d[0];
            var t = -plane.SignedDistanceTo(m_point) / along;
            return t >= m_lower && t <= m_upper ? new[] { EvaluatePoint(t) } : new Point3d[0];
        }

        public override Entity3d TransformBy(Matrix3d transform)
        {
            m_point = m_point.TransformBy(transform);
            m_vector = m_vector.TransformBy(transform);
            return this;
        }
    }

    public class Line3d : LinearEntity3d
    {
        /// <summary>
        /// The interval is bounded at ±1e100 with zero tolerance, where AutoCAD gives a line an
        /// unbounded interval.
        /// </summary>
        public Line3d(Point3d point, Vector3d vector) : base(point, vector, -1e100, 1e100) { }
        public Line3d(Point3d point1, Point3d point2) : this(point1, point2 - point1) { }

        public override Curve3d GetReverseParameterCurve() { m_vector = -m_vector; return this; }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d point1, Point3d point2) : this(point1, point2 - point1) { }
        public LineSegment3d(Point3d point, Vector3d vector) : base(point, vector, 0, 1) { }

        public override Point3d StartPoint => m_point;
        public override Point3d EndPoint => m_point + m_vector;

        public override Curve3d GetReverseParameterCurve() { m_point = EndPoint; m_vector = -m_vector; return this; }
    }

    // An arc of an ellipse (a circle where both radii are equal): center + a cos t major + b sin t
    // minor, t from the start angle to the end angle.
    public abstract class ConicArc3d : Curve3d
    {
        protected Point3d m_center;
        protected Vector3d m_majorAxis, m_minorAxis;
        protected double m_majorRadius, m_minorRadius, m_startAngle, m_endAngle;

        protected void Set(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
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
        }

        public Point3d Center => m_center;
        public Vector3d Normal => m_majorAxis.CrossProduct(m_minorAxis).GetNormal();
        public double StartAngle => m_startAngle;
        public double EndAngle => m_endAngle;

        public override Interval GetInterval() { return new Interval(m_startAngle, m_endAngle, 0); }

        public override Point3d EvaluatePoint(double parameter)
        {
            return m_center + m_majorRadius * Math.Cos(parameter) * m_majorAxis + m_minorRadius * Math.Sin(parameter) * m_minorAxis;
        }

        // The angle of the point's projection into the arc's plane.
        protected double AngleOf(Point3d point)
        {
            var v = point - m_center;
            var angle = Math.Atan2(v.DotProduct(m_minorAxis) / m_minorRadius, v.DotProduct(m_majorAxis) / m_majorRadius);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        // Where the line meets the arc: in the arc's plane the roots of the ellipse's equation along
        // the line, else where the line crosses the plane, if that point is on the arc.
        public Point3d[] IntersectWith(LinearEntity3d line) { return IntersectWith(line, Tolerance.Global); }

        public Point3d[] IntersectWith(LinearEntity3d line, Tolerance tolerance)
        {
            var plane = new Plane(m_center, Normal);
            var direction = line.EvaluatePoint(1) - line.EvaluatePoint(0);
            if (Math.Abs(direction.GetNormal().DotProduct(plane.Normal)) > tolerance.EqualVector)
                return line.IntersectWith(plane).Where(p => IsOn(p, tolerance)).ToArray();
            if (plane.DistanceTo(line.PointOnLine) > tolerance.EqualPoint)
                return new Point3d[0];

            var d = line.EvaluatePoint(0) - m_center;
            double du = d.DotProduct(m_majorAxis) / m_majorRadius, dv = d.DotProduct(m_minorAxis) / m_minorRadius;
            double wu = direction.DotProduct(m_majorAxis) / m_majorRadius, wv = direction.DotProduct(m_minorAxis) / m_minorRadius;
            double a = wu * wu + wv * wv, b = 2 * (du * wu + dv * wv), c = du * du + dv * dv - 1;
            var discriminant = b * b - 4 * a * c;
            if (discriminant < 0 || a == 0)
                return new Point3d[0];
            var root = Math.Sqrt(discriminant);
            var roots = root == 0 ? new[] { -b / (2 * a) } : new[] { (-b - root) / (2 * a), (-b + root) / (2 * a) };
            var interval = line.GetInterval();
            return roots.Where(t => interval.Contains(t)).Select(line.EvaluatePoint).Where(p => IsOn(p, tolerance)).ToArray();
        }

        public override double GetParameterOf(Point3d point)
        {
            if (Math.Abs(m_majorRadius - m_minorRadius) <= Tolerance.Global.EqualPoint)
                return CurveMath.ClosestAngle(AngleOf(point), m_startAngle, m_endAngle, t => EvaluatePoint(t).DistanceTo(point));
            return base.GetParameterOf(point);
        }

        public override Entity3d TransformBy(Matrix3d transform)
        {
            var major = (m_majorRadius * m_majorAxis).TransformBy(transform);
            var minor = (m_minorRadius * m_minorAxis).TransformBy(transform);
            m_center = m_center.TransformBy(transform);
            m_majorRadius = major.Length;
            m_minorRadius = minor.Length;
            m_majorAxis = major.GetNormal();
            m_minorAxis = minor.GetNormal();
            return this;
        }

        public override Curve3d GetReverseParameterCurve()
        {
            var start = m_startAngle;
            m_minorAxis = -m_minorAxis;
            m_startAngle = -m_endAngle;
            m_endAngle = -start;
            return this;
        }
    }

    public class CircularArc3d : ConicArc3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, double radius)
            : this(center, normal, normal.GetPerpendicularVector(), radius, 0, 2 * Math.PI)
        {
        }

        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            var n = normal.GetNormal();
            var reference = (referenceVector - referenceVector.DotProduct(n) * n).GetNormal();
            Set(center, reference, n.CrossProduct(reference), radius, radius, startAngle, endAngle);
        }

        // The arc from the start point through the point to the end point.
        public CircularArc3d(Point3d startPoint, Point3d point, Point3d endPoint)
        {
            var normal = (point - startPoint).CrossProduct(endPoint - point).GetNormal();
            if (normal.IsZeroLength())
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The points are on a line.");
            var plane = new Plane(startPoint, normal);
            var center = CurveMath.Circumcenter(startPoint.Convert2d(plane), point.Convert2d(plane), endPoint.Convert2d(plane)).Convert3d(plane);
            var reference = (startPoint - center).GetNormal();
            Set(center, reference, normal.CrossProduct(reference), center.DistanceTo(startPoint), center.DistanceTo(startPoint), 0, 0);
            m_endAngle = AngleOf(endPoint);
        }

        public double Radius => m_majorRadius;
    }

    public class EllipticalArc3d : ConicArc3d
    {
        public EllipticalArc3d(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double majorRadius, double minorRadius)
            : this(center, majorAxis, minorAxis, majorRadius, minorRadius, 0, 2 * Math.PI)
        {
        }

        public EllipticalArc3d(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            Set(center, majorAxis, minorAxis, majorRadius, minorRadius, startAngle, endAngle);
        }
    }

    public class CompositeCurve3d : Curve3d
    {
        private List<Curve3d> m_curves;

        public CompositeCurve3d(Curve3d[] curves)
        {
            m_curves = curves.ToList();
        }

        public Curve3d[] GetCurves() { return m_curves.ToArray(); }

        public override Interval GetInterval() { return new Interval(0, m_curves.Count, 0); }

        public override Point3d StartPoint => m_curves[0].StartPoint;
        public override Point3d EndPoint => m_curves[m_curves.Count - 1].EndPoint;

        public override Point3d EvaluatePoint(double parameter) { return CurveMath.EvaluateComposite(m_curves, parameter); }

        public override double GetParameterOf(Point3d point) { return CurveMath.CompositeParameterOf(m_curves, point, (a, b) => a.DistanceTo(b)); }

        public override Entity3d TransformBy(Matrix3d transform)
        {
            foreach (var curve in m_curves)
                curve.TransformBy(transform);
            return this;
        }

        public override Curve3d GetReverseParameterCurve()
        {
            m_curves.Reverse();
            foreach (var curve in m_curves)
                curve.GetReverseParameterCurve();
            return this;
        }

        public override object Clone()
        {
            return new CompositeCurve3d(m_curves.Select(curve => (Curve3d)curve.Clone()).ToArray());
        }
    }

    public class Point3dCollection : Collection<Point3d>
    {
        public Point3dCollection() { }
    }

    public class Curve3dCollection : Collection<Curve3d>
    {
        public Curve3dCollection() { }
    }

    public class IntegerCollection : Collection<int>
    {
        public IntegerCollection() { }
    }

    public class DoubleCollection : Collection<double>
    {
        public DoubleCollection() { }
    }

    // An axis-aligned box; empty until it is set or extended.
    public class BoundBlock3d
    {
        private Point3d m_min, m_max;
        private bool m_isEmpty = true;

        public BoundBlock3d() { }

        public Point3d GetMinimumPoint() { return m_min; }
        public Point3d GetMaximumPoint() { return m_max; }

        public BoundBlock3d Set(Point3d point1, Point3d point2)
        {
            m_isEmpty = true;
            Extend(point1);
            return Extend(point2);
        }

        public BoundBlock3d Extend(Point3d point)
        {
            m_min = m_isEmpty ? point : new Point3d(Math.Min(m_min.X, point.X), Math.Min(m_min.Y, point.Y), Math.Min(m_min.Z, point.Z));
            m_max = m_isEmpty ? point : new Point3d(Math.Max(m_max.X, point.X), Math.Max(m_max.Y, point.Y), Math.Max(m_max.Z, point.Z));
            m_isEmpty = false;
            return this;
        }
    }
}
