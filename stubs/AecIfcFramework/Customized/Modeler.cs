// Stand-in for the IFC framework's bridge to AutoCAD Architecture's modeler
// (Autodesk.Aec.Ifc.Customized): CmStream turns IFC geometry (extrusions, booleans, half-spaces,
// breps, mapped items, swept areas) into modeler bodies and bodies back into faceted breps, reads
// the bodies of drawing objects, and keeps the modeler tolerance; CmSurfaceUtility triangulates a
// terrain from survey points; CmSpaceHelper gives the bounded planes of spaces' surfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcCurve = Autodesk.AutoCAD.DatabaseServices.Curve;

namespace Autodesk.Aec.Ifc.Customized
{
    public static class CmStream
    {
        #region Tolerance
        private static double s_tolerance = 1e-6;
        private const double DefaultHalfSpaceSize = 1e5;
        private const int ArcSteps = 36;

        public static double GetAModelerTolerance() { return s_tolerance; }
        public static void SetAModelerTolerance(double tolerance) { s_tolerance = tolerance; }

        /// A micrometre in the drawing's length unit.
        public static void setGlobalTolerancesBasedOnDatabaseUnits(Database db)
        {
            var setup = (Autodesk.Aec.ApplicationServices.DrawingSetupVariables)Autodesk.Aec.ApplicationServices.DrawingSetupVariables.GetInstance(db, true).GetObject(OpenMode.ForRead);
            double metres;
            switch (setup.LinearUnit)
            {
                case BuiltInUnit.Inches: metres = 0.0254; break;
                case BuiltInUnit.Feet: metres = 0.3048; break;
                case BuiltInUnit.Centimeter: metres = 0.01; break;
                case BuiltInUnit.Decimeter: metres = 0.1; break;
                case BuiltInUnit.Meter: metres = 1.0; break;
                default: metres = 0.001; break;
            }
            s_tolerance = 1e-6 / metres;
        }
        #endregion

        #region IFC geometry to bodies
        public static Body CreateAModelerBodyFromFwGeometry(FwGeometry geometry) { return ToBody(geometry, DefaultHalfSpaceSize); }

        /// The same body whether made by the solid modeler or faceted: the stand-in's bodies are faceted.
        public static Body CreateAModelerBodyFromFwGeometry(FwGeometry geometry, bool useSolidModeler) { return ToBody(geometry, DefaultHalfSpaceSize); }

        /// Half-spaces are made as boxes reaching the given extent from their plane.
        public static Body CreateAModelerBodyFromFwGeometry(FwGeometry geometry, double halfSpaceExtent) { return ToBody(geometry, halfSpaceExtent > 0 ? halfSpaceExtent : DefaultHalfSpaceSize); }

        /// The body of the extrusions that the reader left on the node's bodies.
        public static Body CreateAModelerBodyFromAtf(AecIfcCacheNode node)
        {
            var body = new Body();
            foreach (AecIfcBrepData data in AecIfcCacheUtils.GetBrepData(node))
                body = body.Combine(Prism(ProfileRings(data.Profile), data.ZDir).Transform(data.Transformation));
            return body;
        }

        private static Body ToBody(FwGeometry geometry, double extent)
        {
            var extruded = geometry as FwExtrudedAreaSolid;
            if (extruded != null)
            {
                FwVector e = extruded.Extrusion;
                return Prism(ProfileRings(extruded.Profile), new Vector3d(e.X, e.Y, e.Z)).Transform(ToMatrix(extruded.Position));
            }
            var swept = geometry as FwSurfaceCurveSweptAreaSolid;
            if (swept != null)
                return Sweep(swept);
            var csg = geometry as FwCSGSolid;
            if (csg != null)
            {
                Body first = ToBody(csg.FirstOperand, extent), second = ToBody(csg.SecondOperand, extent);
                BooleanOperatorType op = csg.Operator == enumCSGOperator.Union ? BooleanOperatorType.BoolUnite
                    : csg.Operator == enumCSGOperator.IFC_INTERSECTION ? BooleanOperatorType.BoolIntersect : BooleanOperatorType.BoolSubtract;
                return first.BooleanOperation(second, op);
            }
            var halfSpace = geometry as FwHalfSpaceSolid;
            if (halfSpace != null)
                return HalfSpace(halfSpace, extent);
            var bounding = geometry as FwHalfSpaceBoundingPoint;
            if (bounding != null)
                return Box(Matrix3d.Displacement(new Vector3d(bounding.BasePoint.X, bounding.BasePoint.Y, bounding.BasePoint.Z) - new Vector3d(extent, extent, extent) / 2), extent, extent, extent);
            var brep = geometry as FwBrepSolid;
            if (brep != null)
                return brep.Voids.Aggregate(FacesBody(new[] { brep.FaceSet }), (b, v) => b.BooleanOperation(FacesBody(new[] { v }), BooleanOperatorType.BoolSubtract));
            var shell = geometry as FwBrepShell;
            if (shell != null)
                return FacesBody(shell.FaceSets);
            var surfaceModel = geometry as FwFaceBasedSurfaceModel;
            if (surfaceModel != null)
                return FacesBody(surfaceModel.FaceSets);
            var mapped = geometry as FwMappedGeometry;
            if (mapped != null)
                return Mapped(mapped, extent);
            var set = geometry as FwGeometrySet;
            if (set != null)
                return set.GeometryList.Aggregate(new Body(), (b, g) => b.Combine(ToBody(g, extent)));
            return new Body();
        }

        private static Body Mapped(FwMappedGeometry mapped, double extent)
        {
            FwRepresentationMap map = mapped.MappingSource;
            var body = new Body();
            if (map == null || map.MappedRepresentation == null)
                return body;
            foreach (FwGeometry item in map.MappedRepresentation.GeometryList)
                body = body.Combine(ToBody(item, extent));
            if (map.MappingOrigin != null)
                body.Transform(ToMatrix(map.MappingOrigin).Inverse());
            Vector3d x = ToVector(mapped.Axis1, Vector3d.XAxis), y = ToVector(mapped.Axis2, Vector3d.YAxis), z = ToVector(mapped.Axis3, x.CrossProduct(y));
            body.Scale(Point3d.Origin, new Vector3d(mapped.Scale1, mapped.Scale2, mapped.Scale3));
            FwPoint o = mapped.LocalOrigin ?? new FwPoint(0, 0, 0);
            return body.Transform(Frame(new Point3d(o.X, o.Y, o.Z), x.GetNormal(), y.GetNormal(), z.GetNormal()));
        }

        /// The profile swept along each straight piece of the directrix, square to it.
        private static Body Sweep(FwSurfaceCurveSweptAreaSolid swept)
        {
            List<Point3d> path = CurvePoints(swept.ExtrusionCurve);
            List<List<Point2d>> rings = ProfileRings(swept.Profile);
            Matrix3d position = swept.Position == null ? Matrix3d.Identity : ToMatrix(swept.Position);
            var body = new Body();
            for (int i = 0; i + 1 < path.Count; i++)
            {
                Vector3d along = path[i + 1] - path[i];
                if (along.Length <= s_tolerance)
                    continue;
                Vector3d z = along.GetNormal(), x = z.GetPerpendicularVector().GetNormal(), y = z.CrossProduct(x);
                body = body.Combine(Prism(rings, new Vector3d(0, 0, along.Length)).Transform(position * Frame(path[i], x, y, z)));
            }
            return body;
        }

        private static Body HalfSpace(FwHalfSpaceSolid halfSpace, double extent)
        {
            FwCoordinate plane = halfSpace.BaseSurface.GetPosition();
            Point3d origin = ToPoint(plane.Location);
            Vector3d n = ToVector(halfSpace.BaseSurface.GetNormal(), Vector3d.ZAxis).GetNormal();
            Vector3d u = n.GetPerpendicularVector().GetNormal(), v = n.CrossProduct(u);
            // With the agreement flag the solid lies on the side the normal points away from.
            Point3d corner = origin - u * extent - v * extent - (halfSpace.Agreement ? n * extent : Vector3d.ZAxis * 0);
            Body box = Box(Frame(corner, u, v, n), 2 * extent, 2 * extent, extent);
            var polygonal = halfSpace as FwPolygonalHalfSpace;
            if (polygonal != null)
            {
                Matrix3d frame = ToMatrix(polygonal.Position);
                List<Point2d> outline = CurvePoints(polygonal.Boundary).Select(p => new Point2d(p.X, p.Y)).ToList();
                Body prism = Prism(new List<List<Point2d>> { outline }, new Vector3d(0, 0, 2 * extent)).Transform(frame * Matrix3d.Displacement(new Vector3d(0, 0, -extent)));
                return box.BooleanOperation(prism, BooleanOperatorType.BoolIntersect);
            }
            var boxed = halfSpace as FwBoxedHalfSpace;
            if (boxed != null && boxed.Box != null)
                return box.BooleanOperation(Box(ToMatrix(boxed.Box.Position), boxed.Box.XLength, boxed.Box.YLength, boxed.Box.ZLength), BooleanOperatorType.BoolIntersect);
            return box;
        }

        private static Body FacesBody(IEnumerable<FwFaceSet> faceSets)
        {
            var faces = new List<IEnumerable<Point3d>>();
            foreach (FwFaceSet set in faceSets.Where(s => s != null))
                foreach (FwFace face in set.GetFaces())
                {
                    FwFaceBound outer = face.GetBounds().FirstOrDefault(b => b.OuterBound) ?? face.GetBounds().FirstOrDefault();
                    if (outer != null)
                        faces.Add(outer.GetVertices().Select(ToPoint).ToList());
                }
            return new Body(faces);
        }

        /// A prism of the outer rings, less prisms of the inner ones, along the extrusion.
        private static Body Prism(List<List<Point2d>> rings, Vector3d extrusion)
        {
            if (rings.Count == 0 || extrusion.Length <= 0)
                return new Body();
            Body body = PrismOf(rings[0], extrusion);
            foreach (List<Point2d> hole in rings.Skip(1))
                body = body.BooleanOperation(PrismOf(hole, extrusion), BooleanOperatorType.BoolSubtract);
            return body;
        }

        private static Body PrismOf(List<Point2d> outline, Vector3d e)
        {
            List<Point3d> bottom = outline.Select(p => new Point3d(p.X, p.Y, 0)).ToList();
            double area = 0;
            for (int i = 0; i < outline.Count; i++)
                area += outline[i].X * outline[(i + 1) % outline.Count].Y - outline[(i + 1) % outline.Count].X * outline[i].Y;
            if ((area < 0) == (e.Z > 0))
                bottom.Reverse();
            var faces = new List<IEnumerable<Point3d>> { Enumerable.Reverse(bottom).ToList(), bottom.Select(p => p + e).ToList() };
            for (int i = 0; i < bottom.Count; i++)
            {
                Point3d a = bottom[i], b = bottom[(i + 1) % bottom.Count];
                faces.Add(new[] { a, b, b + e, a + e });
            }
            return new Body(faces);
        }

        private static Body Box(Matrix3d frame, double x, double y, double z)
        {
            return PrismOf(new List<Point2d> { new Point2d(0, 0), new Point2d(x, 0), new Point2d(x, y), new Point2d(0, y) }, new Vector3d(0, 0, z)).Transform(frame);
        }
        #endregion

        #region Profiles and curves
        /// The outline of the profile as rings of points: the outer ring first, then the holes.
        private static List<List<Point2d>> ProfileRings(FwProfile profile)
        {
            var rings = new List<List<Point2d>>();
            var arbitrary = profile as FwArbitaryClosedProfile;
            if (arbitrary != null)
            {
                rings.Add(Flat(CurvePoints(arbitrary.OuterBoundary)));
                rings.AddRange(arbitrary.InnerBoundary.Select(c => Flat(CurvePoints(c))));
            }
            var centerLine = profile as FwCenterLineProfile;
            if (centerLine != null)
                rings.Add(Thicken(Flat(CurvePoints(centerLine.CenterLine)), centerLine.Thickness));
            var circle = profile as FwCircleProfile;
            if (circle != null)
            {
                rings.Add(Flat(Enumerable.Range(0, ArcSteps).Select(i => OnEllipse(circle.Position, circle.Radius, circle.Radius, 2 * Math.PI * i / ArcSteps)).ToList()));
                if (circle.WallThickness > 0 && circle.WallThickness < circle.Radius)
                {
                    double r = circle.Radius - circle.WallThickness;
                    rings.Add(Flat(Enumerable.Range(0, ArcSteps).Select(i => OnEllipse(circle.Position, r, r, 2 * Math.PI * i / ArcSteps)).ToList()));
                }
            }
            else if (profile is FwParameterizedProfile)
                rings.Add(Filleted(((FwParameterizedProfile)profile).GetPointRadius()));
            var composite = profile as FwCompositeProfile;
            if (composite != null)
                foreach (FwProfile part in composite.ProfileList)
                    rings.AddRange(ProfileRings(part));
            var derived = profile as FwDerivedProfile;
            if (derived != null)
            {
                Vector2d x = new Vector2d(derived.Axis1.X, derived.Axis1.Y) * derived.Scale, y = new Vector2d(derived.Axis2.X, derived.Axis2.Y) * derived.Scale2;
                FwPoint o = derived.LocalOrigin;
                rings.AddRange(ProfileRings(derived.BaseProfile).Select(r => r.Select(p => new Point2d(o.X + p.X * x.X + p.Y * y.X, o.Y + p.X * x.Y + p.Y * y.Y)).ToList()));
            }
            return rings.Where(r => r.Count > 2).ToList();
        }

        /// The corners, each with its fillet replaced by a few points of its arc.
        private static List<Point2d> Filleted(FwParameterizedProfile.FwPointRadiusList list)
        {
            var result = new List<Point2d>();
            int n = list.m_PointList.Count;
            for (int i = 0; i < n; i++)
            {
                Point2d p = new Point2d(list.m_PointList[i].X, list.m_PointList[i].Y);
                double r = list.m_RadiusList[i];
                if (r <= 0)
                {
                    result.Add(p);
                    continue;
                }
                Point2d prev = new Point2d(list.m_PointList[(i + n - 1) % n].X, list.m_PointList[(i + n - 1) % n].Y), next = new Point2d(list.m_PointList[(i + 1) % n].X, list.m_PointList[(i + 1) % n].Y);
                Vector2d a = (prev - p).GetNormal(), b = (next - p).GetNormal();
                double half = Math.Acos(Math.Max(-1, Math.Min(1, a.DotProduct(b)))) / 2;
                double d = r / Math.Tan(half);
                Point2d center = p + (a + b).GetNormal() * (r / Math.Sin(half));
                Point2d from = p + a * d, to = p + b * d;
                double start = Math.Atan2(from.Y - center.Y, from.X - center.X), end = Math.Atan2(to.Y - center.Y, to.X - center.X);
                double sweep = end - start;
                while (sweep > Math.PI) sweep -= 2 * Math.PI;
                while (sweep < -Math.PI) sweep += 2 * Math.PI;
                for (int s = 0; s <= 8; s++)
                    result.Add(center + new Vector2d(Math.Cos(start + sweep * s / 8), Math.Sin(start + sweep * s / 8)) * r);
            }
            return result;
        }

        /// The outline of a polyline thickened to both sides.
        private static List<Point2d> Thicken(List<Point2d> line, double thickness)
        {
            var left = new List<Point2d>();
            var right = new List<Point2d>();
            for (int i = 0; i < line.Count; i++)
            {
                Vector2d dir = (line[Math.Min(i + 1, line.Count - 1)] - line[Math.Max(i - 1, 0)]).GetNormal();
                var normal = new Vector2d(-dir.Y, dir.X) * (thickness / 2);
                left.Add(line[i] + normal);
                right.Add(line[i] - normal);
            }
            right.Reverse();
            return left.Concat(right).ToList();
        }

        /// Points along the curve: polylines as they are, circles and ellipses in chords.
        private static List<Point3d> CurvePoints(FwCurve curve)
        {
            var polyline = curve as FwPolyline;
            if (polyline != null)
                return polyline.PointList.Select(ToPoint).ToList();
            var circle = curve as FwCircle;
            if (circle != null)
                return Enumerable.Range(0, ArcSteps).Select(i => OnEllipse(circle.Position, circle.Radius, circle.Radius, 2 * Math.PI * i / ArcSteps)).ToList();
            var ellipse = curve as FwEllipse;
            if (ellipse != null)
                return Enumerable.Range(0, ArcSteps).Select(i => OnEllipse(ellipse.Position, ellipse.SemiAxis1, ellipse.SemiAxis2, 2 * Math.PI * i / ArcSteps)).ToList();
            var trimmed = curve as FwTrimmedCurve;
            if (trimmed != null)
            {
                var basisCircle = trimmed.BaseCurve as FwCircle;
                var basisEllipse = trimmed.BaseCurve as FwEllipse;
                if (basisCircle == null && basisEllipse == null)
                    return new List<Point3d> { ToPoint(trimmed.StartPoint), ToPoint(trimmed.EndPoint) };
                FwCoordinate c = basisCircle != null ? basisCircle.Position : basisEllipse.Position;
                double r1 = basisCircle != null ? basisCircle.Radius : basisEllipse.SemiAxis1, r2 = basisCircle != null ? basisCircle.Radius : basisEllipse.SemiAxis2;
                double start = trimmed.StartAngle, end = trimmed.EndAngle;
                double sweep = trimmed.SenseAgreement ? end - start : start - end;
                if (sweep <= 0)
                    sweep += 2 * Math.PI;
                int steps = Math.Max(2, (int)Math.Ceiling(ArcSteps * sweep / (2 * Math.PI)));
                double sign = trimmed.SenseAgreement ? 1 : -1;
                return Enumerable.Range(0, steps + 1).Select(i => OnEllipse(c, r1, r2, start + sign * sweep * i / steps)).ToList();
            }
            var composite = curve as FwCompositeCurve;
            if (composite != null)
            {
                var points = new List<Point3d>();
                for (int i = 0; i < composite.CurveList.Count; i++)
                {
                    List<Point3d> part = CurvePoints(composite.CurveList[i]);
                    if (composite.SenseList != null && i < composite.SenseList.Count && !composite.SenseList[i])
                        part.Reverse();
                    foreach (Point3d p in part)
                        if (points.Count == 0 || !points[points.Count - 1].IsEqualTo(p))
                            points.Add(p);
                }
                if (points.Count > 1 && points[0].IsEqualTo(points[points.Count - 1]))
                    points.RemoveAt(points.Count - 1);
                return points;
            }
            var ray = curve as FwRay;
            if (ray != null)
                return new List<Point3d> { ToPoint(ray.Base), ToPoint(ray.Base) + ToVector(ray.Direction, Vector3d.XAxis) };
            return new List<Point3d>();
        }

        private static Point3d OnEllipse(FwCoordinate c, double r1, double r2, double angle)
        {
            Point3d o = ToPoint(c.Location);
            Vector3d x = ToVector(c.XDir, Vector3d.XAxis).GetNormal(), y = ToVector(c.YDir, Vector3d.YAxis).GetNormal();
            return o + x * (r1 * Math.Cos(angle)) + y * (r2 * Math.Sin(angle));
        }

        private static List<Point2d> Flat(List<Point3d> points) { return points.Select(p => new Point2d(p.X, p.Y)).ToList(); }

        /// The ring of the curve's pieces: lines and circular arcs as they are, other curves in chords.
        public static Ring CurveToRing(CompositeCurve2d curve)
        {
            var ring = new Ring();
            foreach (Curve2d piece in curve.GetCurves())
            {
                if (piece is LineSegment2d || piece is CircularArc2d)
                {
                    ring.AddSegment(new Segment2d(piece), true);
                    continue;
                }
                Interval interval = piece.GetInterval();
                for (int i = 0; i < 16; i++)
                {
                    double t0 = interval.LowerBound + (interval.UpperBound - interval.LowerBound) * i / 16, t1 = interval.LowerBound + (interval.UpperBound - interval.LowerBound) * (i + 1) / 16;
                    ring.AddSegment(new Segment2d(piece.EvaluatePoint(t0), piece.EvaluatePoint(t1)), true);
                }
            }
            return ring;
        }
        #endregion

        #region Bodies to IFC geometry
        /// The body as a faceted brep: a closed shell of its faces.
        public static FwGeometry CreateFwGeometryFromAModelerBody(Body body)
        {
            var shell = new FwFaceSet();
            foreach (Point3d[] polygon in body.Faces)
            {
                var bound = new FwFaceBound();
                foreach (Point3d p in polygon)
                    bound.AddVertex(new FwPoint(p.X, p.Y, p.Z));
                var face = new FwFace();
                face.AddBound(bound);
                shell.AddFace(face);
            }
            return new FwBrepSolid(shell);
        }

        /// The bodies of the drawing object in world coordinates: the body of an AEC object's model
        /// display (or those of the block that its display override draws it by), of a 3D solid, or
        /// of the entities of a block reference.
        public static IList<Body> GetBody(ObjectId entityId, ObjectId displayRepSetId)
        {
            var bodies = new List<Body>();
            Autodesk.AutoCAD.DatabaseServices.DBObject obj = entityId.GetObject(OpenMode.ForRead);
            var geo = obj as Geo;
            var solid = obj as Solid3d;
            var reference = obj as BlockReference;
            ObjectId overrideBlockId = geo == null ? ObjectId.Null : CmOverride.OverrideBlockOf(entityId);
            if (!overrideBlockId.IsNull)
            {
                // A display override draws the object by a block, in the object's coordinates.
                foreach (ObjectId id in (BlockTableRecord)overrideBlockId.GetObject(OpenMode.ForRead))
                    bodies.AddRange(GetBody(id, displayRepSetId).Select(b => b.Transform(geo.GeoEcs)));
            }
            else if (geo != null)
                bodies.Add(geo.ModelBody);
            else if (solid != null)
            {
                var body = new Body();
                foreach (string line in solid.BodyLines)
                    body.AddLine(line);
                bodies.Add(body);
            }
            else if (reference != null)
            {
                foreach (ObjectId id in (BlockTableRecord)reference.BlockTableRecord.GetObject(OpenMode.ForRead))
                    bodies.AddRange(GetBody(id, displayRepSetId).Select(b => b.Transform(reference.BlockTransform)));
            }
            if (bodies.All(b => b.IsNull))
                AppLogger.LogWarning(string.Format("No body can be read of the object {0} ({1}).", entityId.Handle, obj.GetType().Name));
            return bodies.Where(b => b != null && !b.IsNull).ToList();
        }

        /// The bodies of the drawing object as faceted breps in the given coordinate system.
        public static IList<FwGeometry> GetBody(ObjectId entityId, ObjectId displayRepSetId, FwCoordinate coordinate)
        {
            Matrix3d toLocal = coordinate == null ? Matrix3d.Identity : ToMatrix(coordinate).Inverse();
            return GetBody(entityId, displayRepSetId).Select(b => CreateFwGeometryFromAModelerBody(b.Copy().Transform(toLocal))).ToList();
        }
        #endregion

        #region Conversions
        internal static Point3d ToPoint(FwPoint p) { return p == null ? Point3d.Origin : new Point3d(p.X, p.Y, p.Z); }

        internal static Vector3d ToVector(FwVector v, Vector3d fallback) { return v == null || v.Length == 0 ? fallback : new Vector3d(v.X, v.Y, v.Z); }

        private static Matrix3d Frame(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }

        /// The matrix from the axis placement's coordinates to world coordinates.
        internal static Matrix3d ToMatrix(FwCoordinate c)
        {
            if (c == null)
                return Matrix3d.Identity;
            Vector3d x = ToVector(c.XDir, Vector3d.XAxis).GetNormal(), y = ToVector(c.YDir, Vector3d.YAxis).GetNormal();
            return Frame(ToPoint(c.Location), x, y, ToVector(c.ZDir, x.CrossProduct(y)).GetNormal());
        }
        #endregion
    }

    /// Terrain surfaces from survey points.
    public static class CmSurfaceUtility
    {
        /// The triangles (Delaunay in plan) through the points, as an open body of faces; the
        /// break lines add their end points.
        public static Body CreateSurfaceFromPointList(IList<DBPoint> points, IList<AcCurve> breaklines)
        {
            List<Point3d> all = points.Select(p => p.Position).ToList();
            if (breaklines != null)
                foreach (AcCurve c in breaklines)
                {
                    all.Add(c.StartPoint);
                    all.Add(c.EndPoint);
                }
            all = all.GroupBy(p => new { X = Math.Round(p.X, 9), Y = Math.Round(p.Y, 9) }).Select(g => g.First()).ToList();
            if (all.Count < 3)
                return new Body();
            double minX = all.Min(p => p.X), minY = all.Min(p => p.Y), size = Math.Max(all.Max(p => p.X) - minX, all.Max(p => p.Y) - minY) * 10 + 1;
            var pts = new List<Point3d>(all)
            {
                new Point3d(minX - size, minY - size, 0), new Point3d(minX + 2 * size, minY - size, 0), new Point3d(minX - size, minY + 2 * size, 0)
            };
            int n = all.Count;
            var triangles = new List<int[]> { new[] { n, n + 1, n + 2 } };
            for (int i = 0; i < n; i++)
            {
                Point3d p = pts[i];
                List<int[]> bad = triangles.Where(t => InCircle(pts[t[0]], pts[t[1]], pts[t[2]], p)).ToList();
                var edges = bad.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } }).ToList();
                var boundary = edges.Where(e => edges.Count(o => (o[0] == e[0] && o[1] == e[1]) || (o[0] == e[1] && o[1] == e[0])) == 1).ToList();
                triangles.RemoveAll(bad.Contains);
                triangles.AddRange(boundary.Select(e => new[] { e[0], e[1], i }));
            }
            var faces = triangles.Where(t => t.All(v => v < n)).Select(t =>
            {
                Point3d a = pts[t[0]], b = pts[t[1]], c = pts[t[2]];
                bool ccw = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y) > 0;
                return (IEnumerable<Point3d>)(ccw ? new[] { a, b, c } : new[] { a, c, b });
            });
            return new Body(faces);
        }

        private static bool InCircle(Point3d a, Point3d b, Point3d c, Point3d p)
        {
            double ax = a.X - p.X, ay = a.Y - p.Y, bx = b.X - p.X, by = b.Y - p.Y, cx = c.X - p.X, cy = c.Y - p.Y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            bool ccw = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y) > 0;
            return ccw ? det > 0 : det < 0;
        }
    }

    /// A planar piece of a space's boundary: its plane and its outline in that plane.
    public class CmBoundedPlane : IDisposable
    {
        public CmBoundedPlane(Plane plane, Profile profile) { Plane = plane; Profile = profile; }

        public Plane Plane { get; private set; }
        public Profile Profile { get; private set; }

        public void Dispose()
        {
            if (Profile != null)
                Profile.Dispose();
            Profile = null;
        }
    }

    /// A surface of a space bounded by one object (second-level space boundary).
    public class CmSpaceSurface2ndLevel
    {
        public CmSpaceSurface2ndLevel(ObjectId boundingObjectId, IList<CmBoundedPlane> boundedPlanes, enumInternalOrExternal internalOrExternal)
        {
            BoundingObjectId = boundingObjectId; BoundedPlanes = boundedPlanes; InternalOrExternalBoundary = internalOrExternal;
        }

        public ObjectId BoundingObjectId { get; private set; }
        public IList<CmBoundedPlane> BoundedPlanes { get; private set; }
        public enumInternalOrExternal InternalOrExternalBoundary { get; private set; }
    }

    /// The boundaries of spaces: which objects bound which surfaces, and their bounded planes.
    public static class CmSpaceHelper
    {
        private static readonly Dictionary<ObjectId, List<SpaceSurface>> s_surfaces = new Dictionary<ObjectId, List<SpaceSurface>>();
        private static readonly Dictionary<ObjectId, List<ObjectId>> s_openings = new Dictionary<ObjectId, List<ObjectId>>();

        public static void InitSpaceBoundaryModel() { s_surfaces.Clear(); s_openings.Clear(); }
        public static void DisposeSpaceBoundaryModel() { InitSpaceBoundaryModel(); }

        public static void AddSurfaceToSpaceBoundaryModel(ObjectId spaceId)
        {
            var space = (Space)spaceId.GetObject(OpenMode.ForRead);
            s_surfaces[spaceId] = space.Surfaces.Concat(space.SurfacesFreeForm).ToList();
        }

        public static void AddOpeningToSpaceBoundaryModel(ObjectId spaceId)
        {
            List<SpaceSurface> surfaces;
            if (!s_surfaces.TryGetValue(spaceId, out surfaces))
                AddSurfaceToSpaceBoundaryModel(spaceId);
            s_openings[spaceId] = s_surfaces[spaceId].SelectMany(s => s.BoundingOpenings.Cast<ObjectId>()).Distinct().ToList();
        }

        /// The surfaces of the space (bottom -2, top -1, then the sides); the free-form ones when it has them.
        private static SpaceSurface SurfaceAt(Space space, int index)
        {
            if (space.GeometryType == SpaceGeometryType.FreeFormSurface)
                return index >= 0 && index < space.SurfacesFreeForm.Count ? space.SurfacesFreeForm[index] : null;
            return index >= 0 && index < space.Surfaces.Count ? space.Surfaces[index] : null;
        }

        /// The planes of the surface; a surface with no planes of its own has none.
        public static IList<CmBoundedPlane> GetBoundedPlanes(ObjectId spaceId, int surfaceIndex)
        {
            var freeForm = SurfaceAt((Space)spaceId.GetObject(OpenMode.ForRead), surfaceIndex) as SpaceSurfaceFreeForm;
            return freeForm == null ? new List<CmBoundedPlane>() : freeForm.BoundedPlanes.Select(p => new CmBoundedPlane(p, null)).ToList();
        }

        /// The planes of the surface where the opening bounds it.
        public static IList<CmBoundedPlane> GetBoundedPlanesOpening(ObjectId spaceId, int surfaceIndex, int openingIndex, ObjectId openingId)
        {
            SpaceSurface surface = SurfaceAt((Space)spaceId.GetObject(OpenMode.ForRead), surfaceIndex);
            if (surface == null || !surface.BoundingOpenings.Cast<ObjectId>().Contains(openingId))
                return new List<CmBoundedPlane>();
            return GetBoundedPlanes(spaceId, surfaceIndex);
        }

        /// The objects that bound the surfaces still unbounded, with the planes of each surface they bound; the
        /// surfaces found are marked bounded.
        public static IDictionary<ObjectId, IDictionary<int, IList<CmBoundedPlane>>> GetBoundingObjectsWithConnectionGeometry(ObjectId spaceId, IDictionary<int, bool> boundedSurfaces)
        {
            var result = new Dictionary<ObjectId, IDictionary<int, IList<CmBoundedPlane>>>();
            var space = (Space)spaceId.GetObject(OpenMode.ForRead);
            foreach (int index in boundedSurfaces.Keys.ToList())
            {
                SpaceSurface surface = SurfaceAt(space, index);
                if (boundedSurfaces[index] || surface == null || surface.BoundingObjectId.IsNull)
                    continue;
                IDictionary<int, IList<CmBoundedPlane>> byIndex;
                if (!result.TryGetValue(surface.BoundingObjectId, out byIndex))
                    result[surface.BoundingObjectId] = byIndex = new Dictionary<int, IList<CmBoundedPlane>>();
                byIndex[index] = GetBoundedPlanes(spaceId, index);
                boundedSurfaces[index] = true;
            }
            return result;
        }

        /// The free-form surfaces of the space, each with its bounding object.
        public static IList<CmSpaceSurface2ndLevel> Get2ndLevelSpaceSurfaces(ObjectId spaceId)
        {
            var space = (Space)spaceId.GetObject(OpenMode.ForRead);
            return space.SurfacesFreeForm.Select((s, i) => new CmSpaceSurface2ndLevel(s.BoundingObjectId, GetBoundedPlanes(spaceId, i),
                s.InternalOrExternalBoundary ? enumInternalOrExternal.INTERNAL : enumInternalOrExternal.EXTERNAL)).ToList();
        }
    }
}
