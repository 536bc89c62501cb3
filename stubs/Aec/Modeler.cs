// Stand-in for AutoCAD Architecture's solid modeler (Autodesk.Aec.Modeler): a body is a set of
// lumps, each a closed polyhedron of planar faces. Bodies are moved, scaled, mirrored, combined
// and cut: intersection and subtraction clip by the face planes of the other body's lumps
// (exact for convex lumps, as the boxes and extrusions of the exporter are).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Modeler
{
    public enum BooleanOperatorType
    {
        BoolUnite = 0,
        BoolIntersect = 1,
        BoolSubtract = 2
    }

    public enum ValidityCheckingLevel
    {
        NECessary = 0,
        Fast = 1,
        Full = 2
    }

    public class Body : ImpObject
    {
        // Each lump is a list of faces; each face a planar polygon, counter-clockwise seen from outside.
        private static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;
        private readonly List<List<Point3d[]>> m_lumps = new List<List<Point3d[]>>();

        public Body()
        {
        }

        // A body of one lump made of the given faces.
        public Body(IEnumerable<IEnumerable<Point3d>> faces)
        {
            var lump = faces.Select(f => f.ToArray()).Where(f => f.Length > 2).ToList();
            if (lump.Count > 0)
                m_lumps.Add(lump);
        }

        public bool IsNull => m_lumps.Count == 0;

        public bool IsValid => !IsNull && m_lumps.All(l => l.Count >= 4);

        public bool GetIsValid(ValidityCheckingLevel level)
        {
            // The level is ignored in this stub: every level makes the same test, that the body
            // has a lump and each lump has at least four faces. A full modeler also checks the
            // body's geometry and topology.
            return IsValid;
        }

        public int Count => m_lumps.Count;

        public IEnumerable<Point3d[]> Faces => m_lumps.SelectMany(l => l);

        // The lowest and the highest corner of the body's extents.
        public Point3dCollection Interval
        {
            get
            {
                var result = new Point3dCollection();
                var points = Faces.SelectMany(f => f).ToList();
                if (points.Count == 0)
                    return result;
                result.Add(new Point3d(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)));
                result.Add(new Point3d(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
                return result;
            }
        }

        public double Volume => m_lumps.Sum(l => LumpVolume(l, Point3d.Origin));

        // The centre of the volume.
        public Point3d Centroid
        {
            get
            {
                double volume = 0, x = 0, y = 0, z = 0;
                foreach (var face in Faces)
                    for (var i = 1; i + 1 < face.Length; i++)
                    {
                        Point3d a = face[0], b = face[i], c = face[i + 1];
                        var v = a.GetAsVector().DotProduct(b.GetAsVector().CrossProduct(c.GetAsVector())) / 6;
                        volume += v;
                        x += v * (a.X + b.X + c.X) / 4;
                        y += v * (a.Y + b.Y + c.Y) / 4;
                        z += v * (a.Z + b.Z + c.Z) / 4;
                    }
                return volume == 0 ? Point3d.Origin : new Point3d(x / volume, y / volume, z / volume);
            }
        }

        private static double LumpVolume(List<Point3d[]> lump, Point3d origin)
        {
            double volume = 0;
            foreach (var face in lump)
                for (var i = 1; i + 1 < face.Length; i++)
                    volume += (face[0] - origin).DotProduct((face[i] - origin).CrossProduct(face[i + 1] - origin)) / 6;
            return volume;
        }

        // The body as text: a line for each face, "lump:x,y,z;x,y,z;...".
        internal IEnumerable<string> ToLines()
        {
            for (var l = 0; l < m_lumps.Count; l++)
                foreach (var face in m_lumps[l])
                    yield return l.ToString(Invariant) + ":" + string.Join(";", face.Select(p => string.Join(",", p.X.ToString("R", Invariant), p.Y.ToString("R", Invariant), p.Z.ToString("R", Invariant))));
        }

        internal void AddLine(string line)
        {
            var colon = line.IndexOf(':');
            var lump = int.Parse(line.Substring(0, colon), Invariant);
            while (m_lumps.Count <= lump)
                m_lumps.Add(new List<Point3d[]>());
            m_lumps[lump].Add(line.Substring(colon + 1).Split(';').Select(p => p.Split(',')).Select(xyz =>
                new Point3d(double.Parse(xyz[0], Invariant), double.Parse(xyz[1], Invariant), double.Parse(xyz[2], Invariant))).ToArray());
        }

        public Body Copy()
        {
            var body = new Body();
            body.m_lumps.AddRange(m_lumps.Select(l => l.Select(f => (Point3d[])f.Clone()).ToList()));
            return body;
        }

        // A body of the lumps of both.
        public Body Combine(Body other)
        {
            var body = Copy();
            if (other != null)
                body.m_lumps.AddRange(other.Copy().m_lumps);
            return body;
        }

        public BodyCollection DecomposeIntoLumps()
        {
            var lumps = new BodyCollection();
            foreach (var lump in m_lumps)
            {
                var body = new Body();
                body.m_lumps.Add(lump.Select(f => (Point3d[])f.Clone()).ToList());
                lumps.Add(body);
            }
            return lumps;
        }

        public Body BooleanOperation(Body other, BooleanOperatorType operation)
        {
            if (operation == BooleanOperatorType.BoolUnite)
                return Combine(other);
            var result = new Body();
            if (operation == BooleanOperatorType.BoolIntersect)
            {
                foreach (var tool in other.m_lumps)
                    foreach (var lump in m_lumps)
                        result.AddLump(tool.Aggregate(lump, (l, f) => l == null ? null : Clip(l, FacePlane(f), false)));
                return result;
            }
            var pieces = m_lumps.ToList();
            foreach (var tool in other.m_lumps)
            {
                var next = new List<List<Point3d[]>>();
                foreach (var lump in pieces)
                {
                    // lump - tool = the parts outside one face plane and inside the ones before it.
                    var inside = lump;
                    foreach (var face in tool)
                    {
                        if (inside == null)
                            break;
                        var plane = FacePlane(face);
                        var outside = Clip(inside, plane, true);
                        if (outside != null)
                            next.Add(outside);
                        inside = Clip(inside, plane, false);
                    }
                }
                pieces = next;
            }
            foreach (var lump in pieces)
                result.AddLump(lump);
            return result;
        }

        private void AddLump(List<Point3d[]> lump)
        {
            if (lump != null && lump.Count >= 4 && Math.Abs(LumpVolume(lump, lump[0][0])) > 1e-9)
                m_lumps.Add(lump);
        }

        private static Plane FacePlane(Point3d[] face)
        {
            var normal = new Vector3d();
            for (var i = 0; i < face.Length; i++)
                normal += (face[i] - Point3d.Origin).CrossProduct(face[(i + 1) % face.Length] - Point3d.Origin);
            return new Plane(face[0], normal.GetNormal());
        }

        // The part of the lump below the plane (or above it), closed by a cap face; null when empty.
        private static List<Point3d[]> Clip(List<Point3d[]> lump, Plane plane, bool keepAbove)
        {
            Func<Point3d, double> side = p => (keepAbove ? -1 : 1) * (p - plane.PointOnPlane).DotProduct(plane.Normal);
            var sides = lump.SelectMany(f => f).Select(side).ToList();
            if (sides.All(d => d <= 1e-9))
                return lump.Select(f => (Point3d[])f.Clone()).ToList();
            if (sides.All(d => d >= -1e-9))
                return null;
            var result = new List<Point3d[]>();
            var cut = new List<Point3d>();
            foreach (var face in lump)
            {
                var kept = new List<Point3d>();
                for (var i = 0; i < face.Length; i++)
                {
                    Point3d a = face[i], b = face[(i + 1) % face.Length];
                    double sa = side(a), sb = side(b);
                    if (sa <= 1e-9)
                        kept.Add(a);
                    if (sa <= 1e-9 && Math.Abs(sa) <= 1e-9)
                        cut.Add(a);
                    if ((sa < -1e-9 && sb > 1e-9) || (sa > 1e-9 && sb < -1e-9))
                    {
                        var p = a + (b - a) * (sa / (sa - sb));
                        kept.Add(p);
                        cut.Add(p);
                    }
                }
                if (kept.Count > 2)
                    result.Add(kept.ToArray());
            }
            if (result.Count == 0)
                return null;
            if (cut.Count > 2)
            {
                // The cap: the cut points around their centre, facing out of the kept side.
                var center = new Point3d(cut.Average(p => p.X), cut.Average(p => p.Y), cut.Average(p => p.Z));
                var outward = keepAbove ? -plane.Normal : plane.Normal;
                var u = outward.GetPerpendicularVector().GetNormal();
                var v = outward.CrossProduct(u);
                var cap = cut.Select(p => new { p, angle = Math.Atan2((p - center).DotProduct(v), (p - center).DotProduct(u)) })
                    .OrderBy(x => x.angle).Select(x => x.p).ToList();
                for (var i = cap.Count - 1; i > 0; i--)
                    if (cap[i].IsEqualTo(cap[i - 1]))
                        cap.RemoveAt(i);
                if (cap.Count > 2)
                    result.Add(cap.ToArray());
            }
            return result;
        }

        public Body Transform(Matrix3d transform)
        {
            foreach (var face in Faces)
                for (var i = 0; i < face.Length; i++)
                    face[i] = face[i].TransformBy(transform);
            if (transform.Determinant < 0)
                foreach (var face in Faces)
                    Array.Reverse(face);
            return this;
        }

        public Body Translate(Vector3d offset)
        {
            return Transform(Matrix3d.Displacement(offset));
        }

        // Scales by each axis about the point.
        public Body Scale(Point3d center, Vector3d factors)
        {
            var m = Matrix3d.Displacement(center.GetAsVector()) * new Matrix3d(new[] { factors.X, 0, 0, 0, 0, factors.Y, 0, 0, 0, 0, factors.Z, 0, 0, 0, 0, 1 })
                * Matrix3d.Displacement(-center.GetAsVector());
            return Transform(m);
        }

        public Body Mirror(Plane plane)
        {
            return Transform(Matrix3d.Mirroring(plane));
        }
    }

    public class BodyCollection : List<Body>
    {
    }
}
