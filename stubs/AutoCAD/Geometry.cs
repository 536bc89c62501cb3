// Stand-in for AutoCAD's geometry library (Autodesk.AutoCAD.Geometry): points, vectors and
// 4x4 affine matrices with real math, tolerances, coordinate systems and planes.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d GetNormal()
        {
            var length = Length;
            return length == 0 ? this : this / length;
        }

        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        public Vector3d TransformBy(Matrix3d m)
        {
            return new Vector3d(m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z,
                m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z,
                m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z);
        }

        public double LengthSqrd => X * X + Y * Y + Z * Z;

        public Vector3d Negate() { return -this; }
        public Vector3d MultiplyBy(double value) { return this * value; }
        public Vector3d DivideBy(double value) { return this / value; }
        public bool IsZeroLength() { return IsZeroLength(Tolerance.Global); }
        public bool IsZeroLength(Tolerance tolerance) { return Length <= tolerance.EqualVector; }
        public bool IsEqualTo(Vector3d v) { return IsEqualTo(v, Tolerance.Global); }
        public bool IsEqualTo(Vector3d v, Tolerance tolerance) { return (this - v).Length <= tolerance.EqualVector; }
        public bool IsParallelTo(Vector3d v, Tolerance tolerance) { return GetNormal().CrossProduct(v.GetNormal()).Length <= tolerance.EqualVector; }
        public bool IsCodirectionalTo(Vector3d v) { return IsCodirectionalTo(v, Tolerance.Global); }
        public bool IsCodirectionalTo(Vector3d v, Tolerance tolerance) { return IsParallelTo(v, tolerance) && DotProduct(v) > 0; }
        public bool IsPerpendicularTo(Vector3d v) { return IsPerpendicularTo(v, Tolerance.Global); }
        public bool IsPerpendicularTo(Vector3d v, Tolerance tolerance) { return Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= tolerance.EqualVector; }

        // The angle to the vector, from 0 to pi.
        public double GetAngleTo(Vector3d v)
        {
            var lengths = Length * v.Length;
            return lengths == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / lengths)));
        }

        // The angle to the vector counterclockwise about the reference vector, from 0 to 2 pi.
        public double GetAngleTo(Vector3d v, Vector3d referenceVector)
        {
            var angle = GetAngleTo(v);
            return CrossProduct(v).DotProduct(referenceVector) < 0 ? 2 * Math.PI - angle : angle;
        }

        // Rotated counterclockwise about the axis (Rodrigues' formula).
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            return TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin));
        }

        // A unit vector perpendicular to this one, by DXF's arbitrary axis rule.
        public Vector3d GetPerpendicularVector()
        {
            var n = GetNormal();
            var axis = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? YAxis : ZAxis;
            return axis.CrossProduct(n).GetNormal();
        }

        public static bool operator ==(Vector3d a, Vector3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3d && this == (Vector3d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17; }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
        public static Vector3d operator *(double s, Vector3d v) { return new Vector3d(s * v.X, s * v.Y, s * v.Z); }
        public static Vector3d operator *(Vector3d v, double s) { return s * v; }
        public static Vector3d operator /(Vector3d v, double s) { return new Vector3d(v.X / s, v.Y / s, v.Z / s); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
        }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        // The point of the plane at the plane's coordinates.
        public Point3d(Plane plane, Point2d point) : this(0, 0, 0) { this = point.Convert3d(plane); }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public Point3d TransformBy(Matrix3d m)
        {
            var w = m[3, 0] * X + m[3, 1] * Y + m[3, 2] * Z + m[3, 3];
            return new Point3d((m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3]) / w,
                (m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3]) / w,
                (m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3]) / w);
        }

        public Point3d Add(Vector3d v) { return this + v; }
        public Vector3d GetAsVector() { return new Vector3d(X, Y, Z); }
        public double DistanceTo(Point3d p) { return (p - this).Length; }
        public bool IsEqualTo(Point3d p) { return IsEqualTo(p, Tolerance.Global); }
        public bool IsEqualTo(Point3d p, Tolerance tolerance) { return DistanceTo(p) <= tolerance.EqualPoint; }

        // The point in the plane's coordinates.
        public Point2d Convert2d(Plane plane)
        {
            var v = this - plane.PointOnPlane;
            return new Point2d(v.DotProduct(plane.UAxis), v.DotProduct(plane.VAxis));
        }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Point3d && this == (Point3d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
        }
    }

    // A 4x4 matrix of an affine (or projective) transformation, row-major, applied to column vectors.
    public struct Matrix3d
    {
        private double[] m_elements;

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
                throw new ArgumentException("A matrix takes 16 elements.");
            m_elements = (double[])data.Clone();
        }

        private double[] Elements => m_elements ?? (m_elements = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double this[int row, int column] => Elements[row * 4 + column];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public double[] ToArray() { return (double[])Elements.Clone(); }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1.0 });
        }

        // Counterclockwise about the axis through the center (Rodrigues' formula).
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var k = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new[]
            {
                t * k.X * k.X + c, t * k.X * k.Y - s * k.Z, t * k.X * k.Z + s * k.Y, 0,
                t * k.X * k.Y + s * k.Z, t * k.Y * k.Y + c, t * k.Y * k.Z - s * k.X, 0,
                t * k.X * k.Z - s * k.Y, t * k.Y * k.Z + s * k.X, t * k.Z * k.Z + c, 0,
                0, 0, 0, 1
            });
            var toCenter = center - Point3d.Origin;
            return Displacement(toCenter) * r * Displacement(-toCenter);
        }

        // The reflection in the plane.
        public static Matrix3d Mirroring(Plane plane)
        {
            var n = plane.Normal;
            var d = (plane.PointOnPlane - Point3d.Origin).DotProduct(n);
            return new Matrix3d(new[]
            {
                1 - 2 * n.X * n.X, -2 * n.X * n.Y, -2 * n.X * n.Z, 2 * d * n.X,
                -2 * n.Y * n.X, 1 - 2 * n.Y * n.Y, -2 * n.Y * n.Z, 2 * d * n.Y,
                -2 * n.Z * n.X, -2 * n.Z * n.Y, 1 - 2 * n.Z * n.Z, 2 * d * n.Z,
                0, 0, 0, 1
            });
        }

        // The matrix of the coordinate system: its axes are the columns, its origin the translation.
        private static Matrix3d FromCoordinateSystem(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        // From the plane's coordinates (its origin, u, v axes and normal) to the world.
        public static Matrix3d PlaneToWorld(Plane plane)
        {
            return FromCoordinateSystem(plane.PointOnPlane, plane.UAxis, plane.VAxis, plane.Normal);
        }

        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            return PlaneToWorld(new Plane(Point3d.Origin, normal));
        }


        public Matrix3d PostMultiplyBy(Matrix3d rightSide) { return this * rightSide; }
        public Matrix3d PreMultiplyBy(Matrix3d leftSide) { return leftSide * this; }

        public Vector3d Translation => new Vector3d(this[0, 3], this[1, 3], this[2, 3]);

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(new Point3d(this[0, 3], this[1, 3], this[2, 3]),
            new Vector3d(this[0, 0], this[1, 0], this[2, 0]), new Vector3d(this[0, 1], this[1, 1], this[2, 1]));

        // The determinant of the linear part.
        public double Determinant => this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1])
            - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
            + this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);

        public bool IsEqualTo(Matrix3d m) { return IsEqualTo(m, Tolerance.Global); }

        public bool IsEqualTo(Matrix3d m, Tolerance tolerance)
        {
            for (var i = 0; i < 16; i++)
                if (Math.Abs(this[i / 4, i % 4] - m[i / 4, i % 4]) > tolerance.EqualVector)
                    return false;
            return true;
        }

        public static bool operator ==(Matrix3d a, Matrix3d b) { return a.IsEqualTo(b, new Tolerance(0, 0)); }
        public static bool operator !=(Matrix3d a, Matrix3d b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Matrix3d && this == (Matrix3d)obj; }
        public override int GetHashCode() { return this[0, 3].GetHashCode() ^ this[1, 3].GetHashCode() * 31; }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var result = new double[16];
            for (var row = 0; row < 4; row++)
                for (var column = 0; column < 4; column++)
                    for (var k = 0; k < 4; k++)
                        result[row * 4 + column] += a[row, k] * b[k, column];
            return new Matrix3d(result);
        }

        // Gauss-Jordan elimination with partial pivoting.
        public Matrix3d Inverse()
        {
            var a = ToArray();
            var inverse = Identity.ToArray();
            for (var column = 0; column < 4; column++)
            {
                var pivot = column;
                for (var row = column + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + column]) > Math.Abs(a[pivot * 4 + column]))
                        pivot = row;
                if (Math.Abs(a[pivot * 4 + column]) < 1e-300)
                    throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The matrix is singular.");
                for (var k = 0; k < 4; k++)
                {
                    Swap(a, column * 4 + k, pivot * 4 + k);
                    Swap(inverse, column * 4 + k, pivot * 4 + k);
                }
                var scale = a[column * 4 + column];
                for (var k = 0; k < 4; k++)
                {
                    a[column * 4 + k] /= scale;
                    inverse[column * 4 + k] /= scale;
                }
                for (var row = 0; row < 4; row++)
                {
                    if (row == column)
                        continue;
                    var factor = a[row * 4 + column];
                    for (var k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= factor * a[column * 4 + k];
                        inverse[row * 4 + k] -= factor * inverse[column * 4 + k];
                    }
                }
            }
            return new Matrix3d(inverse);
        }

        private static void Swap(double[] a, int i, int j)
        {
            var t = a[i];
            a[i] = a[j];
            a[j] = t;
        }

        public override string ToString()
        {
            var e = Elements;
            return string.Format(CultureInfo.InvariantCulture, "(({0},{1},{2},{3}),({4},{5},{6},{7}),({8},{9},{10},{11}),({12},{13},{14},{15}))",
                e[0], e[1], e[2], e[3], e[4], e[5], e[6], e[7], e[8], e[9], e[10], e[11], e[12], e[13], e[14], e[15]);
        }
    }

    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public double EqualVector { get; }

        public double EqualPoint { get; }

        /// <summary>
        /// The default vector tolerance here is 1e-12, while AutoCAD's global tolerance starts at
        /// 1e-10 for both vectors and points, so vector tests made with Global (IsZeroLength,
        /// IsParallelTo, IsPerpendicularTo, Matrix3d.IsEqualTo) are stricter in this stub than in
        /// AutoCAD.
        /// </summary>
        public static Tolerance Global { get; set; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }

        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis).GetNormal();
    }

    // A plane by a point and a unit normal, with in-plane axes by DXF's arbitrary axis rule
    // unless they are given.
    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Set(origin, normal);
        }

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            PointOnPlane = origin;
            Normal = uAxis.CrossProduct(vAxis).GetNormal();
            UAxis = uAxis.GetNormal();
            VAxis = Normal.CrossProduct(UAxis);
        }

        public Plane(Point3d point1, Point3d point2, Point3d point3)
            : this(point1, point2 - point1, point3 - point1)
        {
        }

        public Point3d PointOnPlane { get; private set; }

        public Vector3d Normal { get; private set; }

        internal Vector3d UAxis { get; private set; }

        internal Vector3d VAxis { get; private set; }

        public void Set(Point3d point, Vector3d normal)
        {
            PointOnPlane = point;
            Normal = normal.GetNormal();
            UAxis = Normal.GetPerpendicularVector();
            VAxis = Normal.CrossProduct(UAxis);
        }

        public CoordinateSystem3d GetCoordinateSystem() { return new CoordinateSystem3d(PointOnPlane, UAxis, VAxis); }

        public double SignedDistanceTo(Point3d point) { return (point - PointOnPlane).DotProduct(Normal); }

        public double DistanceTo(Point3d point) { return Math.Abs(SignedDistanceTo(point)); }

        public bool IsCoplanarTo(Plane plane) { return IsCoplanarTo(plane, Tolerance.Global); }

        public bool IsCoplanarTo(Plane plane, Tolerance tolerance)
        {
            return Normal.IsParallelTo(plane.Normal, tolerance) && DistanceTo(plane.PointOnPlane) <= tolerance.EqualPoint;
        }
    }
}
