// Stand-in for AutoCAD Architecture's utilities (Autodesk.Aec.Utility, Autodesk.Aec.Geometry):
// bodies swept from profiles along a path, and the waypoints that the Customer Involvement Program counts.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Geometry
{
    public enum ProfileExtrusionDirection
    {
        Forward = 0,
        Backward = 1
    }
}

namespace Autodesk.Aec
{
    public static class Utility
    {
        // The body between the start profile at the path's start and the end profile at its end (the
        // profiles lie in the XY plane, moved along the path), placed by the matrix; holes are cut out.
        public static Body GetBodyFromProfilesCurveSweep(Database database, Curve3d path, Matrix3d transform, Profile startProfile, Profile endProfile, ProfileExtrusionDirection direction)
        {
            var body = new Body();
            var holes = new Body();
            var start = path.StartPoint.GetAsVector();
            var end = path.EndPoint.GetAsVector();
            if (direction == ProfileExtrusionDirection.Backward)
                end = start - (end - start);
            for (var r = 0; r < startProfile.RingCount && r < endProfile.RingCount; r++)
            {
                Ring bottom = startProfile.Ring(r), top = endProfile.Ring(r);
                if (bottom.SegmentCount != top.SegmentCount)
                    continue;
                var lower = bottom.Segments.SelectMany(s => s.Samples(false)).Select(p => new Point3d(p.X, p.Y, 0) + start).ToList();
                // Only the path's end points are read, and the top profile sits straight above the
                // start at the end's height, so a curved or slanted path gives an upright prism in
                // this stub, whereas AutoCAD Architecture sweeps along the curve.
                var upper = top.Segments.SelectMany(s => s.Samples(false)).Select(p => new Point3d(p.X, p.Y, 0) + new Vector3d(start.X, start.Y, end.Z)).ToList();
                if (lower.Count != upper.Count || lower.Count < 3)
                    continue;
                if (bottom.Area < 0)
                {
                    lower.Reverse();
                    upper.Reverse();
                }
                var faces = new List<IEnumerable<Point3d>> { Enumerable.Reverse(lower), upper };
                for (var i = 0; i < lower.Count; i++)
                    faces.Add(new[] { lower[i], lower[(i + 1) % lower.Count], upper[(i + 1) % upper.Count], upper[i] });
                var solid = new Body(faces);
                if (bottom.IsVoid)
                    holes = holes.Combine(solid);
                else
                    body = body.Combine(solid);
            }
            if (!holes.IsNull)
                body = body.BooleanOperation(holes, BooleanOperatorType.BoolSubtract);
            return body.Transform(transform);
        }

        // The Customer Involvement Program's waypoints: how often each was passed, by name and detail.
        public static class CIPUtilites
        {
            private static readonly Dictionary<string, int> s_waypoints = new Dictionary<string, int>();

            public static IDictionary<string, int> Waypoints => s_waypoints;

            public static void WaypointButton(string name, string detail)
            {
                var key = name + ":" + detail;
                int count;
                s_waypoints.TryGetValue(key, out count);
                s_waypoints[key] = count + 1;
            }
        }
    }
}
