// Stand-in for AutoCAD's geometry library (Autodesk.AutoCAD.Geometry): points, vectors and
// 4x4 affine matrices with real math.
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

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
        }
    }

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
}
