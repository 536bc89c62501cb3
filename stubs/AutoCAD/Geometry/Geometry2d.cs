// Stand-in for AutoCAD's 2D geometry (Autodesk.AutoCAD.Geometry): points, vectors, coordinate
// systems and 3x3 affine matrices of the plane, with real math.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public static Point2d Origin => new Point2d(0, 0);

        public Point2d Add(Vector2d v) { return this + v; }
        public Vector2d GetAsVector() { return new Vector2d(X, Y); }
        public Vector2d GetVectorTo(Point2d p) { return p - this; }
        public double GetDistanceTo(Point2d p) { return (p - this).Length; }
        public Point2d TransformBy(Matrix2d m) { return m * this; }
        public bool IsEqualTo(Point2d p) { return IsEqualTo(p, Tolerance.Global); }
        public bool IsEqualTo(Point2d p, Tolerance tolerance) { return GetDistanceTo(p) <= tolerance.EqualPoint; }

        // The point of the plane in world coordinates.
        public Point3d Convert3d(Plane plane)
        {
            return plane.PointOnPlane + X * plane.UAxis + Y * plane.VAxis;
        }

        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.X + v.X, p.Y + v.Y); }
        public static Point2d operator -(Point2d p, Vector2d v) { return new Point2d(p.X - v.X, p.Y - v.Y); }
        public static Vector2d operator -(Point2d a, Point2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static bool operator ==(Point2d a, Point2d b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point2d a, Point2d b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Point2d && this == (Point2d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }

        public double X { get; }
        public double Y { get; }

        public static Vector2d XAxis => new Vector2d(1, 0);

        public double Length => Math.Sqrt(X * X + Y * Y);
        public double LengthSqrd => X * X + Y * Y;

        // The angle from the x axis, counterclockwise, from 0 to 2 pi.
        public double Angle
        {
            get
            {
                var angle = Math.Atan2(Y, X);
                return angle < 0 ? angle + 2 * Math.PI : angle;
            }
        }

        public Vector2d GetNormal()
        {
            var length = Length;
            return length == 0 ? this : this / length;
        }

        public Vector2d Negate() { return -this; }
        public Vector2d MultiplyBy(double value) { return this * value; }
        public double DotProduct(Vector2d v) { return X * v.X + Y * v.Y; }
        public Vector2d RotateBy(double angle) { return new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle)); }
        public Vector2d GetPerpendicularVector() { return new Vector2d(-Y, X); }

        // The angle to the vector, from 0 to pi.
        public double GetAngleTo(Vector2d v)
        {
            var lengths = Length * v.Length;
            return lengths == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / lengths)));
        }

        public bool IsParallelTo(Vector2d v) { return IsParallelTo(v, Tolerance.Global); }
        public bool IsParallelTo(Vector2d v, Tolerance tolerance) { return Math.Abs(Cross(GetNormal(), v.GetNormal())) <= tolerance.EqualVector; }

        internal static double Cross(Vector2d a, Vector2d b) { return a.X * b.Y - a.Y * b.X; }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.X + b.X, a.Y + b.Y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static Vector2d operator -(Vector2d a) { return new Vector2d(-a.X, -a.Y); }
        public static Vector2d operator *(double s, Vector2d v) { return new Vector2d(s * v.X, s * v.Y); }
        public static Vector2d operator *(Vector2d v, double s) { return s * v; }
        public static Vector2d operator /(Vector2d v, double s) { return new Vector2d(v.X / s, v.Y / s); }
        public static bool operator ==(Vector2d a, Vector2d b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2d a, Vector2d b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector2d && this == (Vector2d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

    public struct CoordinateSystem2d
    {
        public CoordinateSystem2d(Point2d origin, Vector2d xAxis, Vector2d yAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Point2d Origin { get; }
        public Vector2d Xaxis { get; }
        public Vector2d Yaxis { get; }
    }

    // A 3x3 matrix of a plane's affine transformation, row-major, applied to column vectors.
    public struct Matrix2d
    {
        private double[] m_elements;

        public Matrix2d(double[] data)
        {
            if (data == null || data.Length != 9)
                throw new ArgumentException("A matrix takes 9 elements.");
            m_elements = (double[])data.Clone();
        }

        private double[] Elements => m_elements ?? (m_elements = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });

        public double this[int row, int column] => Elements[row * 3 + column];

        public static Matrix2d Displacement(Vector2d v) { return new Matrix2d(new[] { 1, 0, v.X, 0, 1, v.Y, 0, 0, 1.0 }); }

        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix2d(new[] { c, -s, center.X - c * center.X + s * center.Y, s, c, center.Y - s * center.X - c * center.Y, 0, 0, 1 });
        }

        /// <summary>
        /// Only the upper-left 2x2 block is used. That equals the full 3x3 determinant as long as
        /// the bottom row is 0, 0, 1, as in Displacement and Rotation. Any other bottom row is not
        /// taken into account.
        /// </summary>
        public double Determinant => this[0, 0] * this[1, 1] - this[0, 1] * this[1, 0];

        public static Matrix2d operator *(Matrix2d a, Matrix2d b)
        {
            var result = new double[9];
            for (var row = 0; row < 3; row++)
                for (var column = 0; column < 3; column++)
                    for (var k = 0; k < 3; k++)
                        result[row * 3 + column] += a[row, k] * b[k, column];
            return new Matrix2d(result);
        }

        public static Point2d operator *(Matrix2d m, Point2d p)
        {
            return new Point2d(m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2], m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2]);
        }

        public static Vector2d operator *(Matrix2d m, Vector2d v)
        {
            return new Vector2d(m[0, 0] * v.X + m[0, 1] * v.Y, m[1, 0] * v.X + m[1, 1] * v.Y);
        }

        public override string ToString()
        {
            var e = Elements;
            return string.Format(CultureInfo.InvariantCulture, "(({0},{1},{2}),({3},{4},{5}),({6},{7},{8}))", e[0], e[1], e[2], e[3], e[4], e[5], e[6], e[7], e[8]);
        }
    }
}
