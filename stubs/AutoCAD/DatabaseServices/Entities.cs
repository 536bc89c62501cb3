// Stand-in for AutoCAD's entities (Autodesk.AutoCAD.DatabaseServices): entities with a layer and
// a colour; curves (lines, circles, arcs, ellipses, lightweight and 3D
// polylines) whose geometry is a curve of the geometry library (GetGeCurve), points, block
// references with a real block transform, and solids.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType
    {
        Line = 0,
        Arc = 1,
        Coincident = 2,
        Point = 3,
        Empty = 4
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }

        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }

        // The box around the points.
        internal static Extents3d Of(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The entity has no extents.");
            return new Extents3d(new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)), new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)));
        }

        // The box around the transformed corners.
        internal Extents3d TransformBy(Matrix3d transform)
        {
            Point3d min = MinPoint, max = MaxPoint;
            return Of(Enumerable.Range(0, 8).Select(i => new Point3d(i % 2 == 0 ? min.X : max.X, i / 2 % 2 == 0 ? min.Y : max.Y, i / 4 == 0 ? min.Z : max.Z).TransformBy(transform)));
        }
    }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }

        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);

        public bool Visible { get; set; } = true;

        // The entity coordinate system: the world's, for an entity that lies in no plane of its own.
        public virtual Matrix3d Ecs => Matrix3d.Identity;

        public void SetDatabaseDefaults() { SetDatabaseDefaults(HostApplicationServices.WorkingDatabase); }

        // The current layer of the drawing, the colour by layer.
        public void SetDatabaseDefaults(Database database)
        {
            if (database != null)
                LayerId = database.Clayer;
            Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);
        }

        public void SetLayerId(ObjectId newValue, bool allowHidden) { LayerId = newValue; }

        public virtual Extents3d GeometricExtents
        {
            get { throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, GetType().Name + " has no extents."); }
        }

        public virtual void TransformBy(Matrix3d transform)
        {
            throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, GetType().Name + " cannot be transformed.");
        }
    }

    // A curve of the drawing: its geometry is the geometry library's curve that GetGeCurve makes.
    public abstract class Curve : Entity
    {
        public abstract Curve3d GetGeCurve();

        public abstract override void TransformBy(Matrix3d transform);

        [Transient]
        public virtual Point3d StartPoint
        {
            get { return GetGeCurve().StartPoint; }
            set { throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, GetType().Name + " has no settable start point."); }
        }

        [Transient]
        public virtual Point3d EndPoint
        {
            get { return GetGeCurve().EndPoint; }
            set { throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, GetType().Name + " has no settable end point."); }
        }

        public override Extents3d GeometricExtents => Extents3d.Of(GetGeCurve().GetSamplePoints(129));
    }

    public class Line : Curve
    {
        public override Point3d StartPoint { get; set; }

        public override Point3d EndPoint { get; set; }

        public override Curve3d GetGeCurve() { return new LineSegment3d(StartPoint, EndPoint); }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    // A planar curve: its normal gives it a coordinate system by the arbitrary axis rule.
    public abstract class PlanarCurve : Curve
    {
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public override Matrix3d Ecs => Matrix3d.PlaneToWorld(Normal);
    }

    public class Circle : PlanarCurve
    {
        public Circle() { }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            Center = center;
            Normal = normal.GetNormal();
            Radius = radius;
        }

        public Point3d Center { get; set; }

        public double Radius { get; set; }

        public override Curve3d GetGeCurve() { return new CircularArc3d(Center, Normal, Radius); }

        public override void TransformBy(Matrix3d transform)
        {
            Radius = (Radius * Normal.GetPerpendicularVector()).TransformBy(transform).Length;
            Center = Center.TransformBy(transform);
            Normal = Normal.TransformBy(transform).GetNormal();
        }
    }

    // An arc: its angles are counterclockwise from the x axis of its coordinate system.
    public class Arc : PlanarCurve
    {
        public Point3d Center { get; set; }

        public double Radius { get; set; }

        public double StartAngle { get; set; }

        public double EndAngle { get; set; }

        public override Curve3d GetGeCurve() { return new CircularArc3d(Center, Normal, Normal.GetPerpendicularVector(), Radius, StartAngle, EndAngle); }

        public override void TransformBy(Matrix3d transform)
        {
            var arc = (CircularArc3d)GetGeCurve().TransformBy(transform);
            Center = arc.Center;
            Normal = arc.Normal;
            Radius = arc.Radius;
            var reference = Normal.GetPerpendicularVector();
            StartAngle = reference.GetAngleTo(arc.StartPoint - Center, Normal);
            EndAngle = StartAngle + arc.EndAngle - arc.StartAngle;
        }
    }

    // An ellipse: its major axis vector (with the major radius as length), the ratio of its
    // minor radius to the major, and its start and end parameters.
    public class Ellipse : PlanarCurve
    {
        public Ellipse() { }

        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            Center = center;
            Normal = unitNormal.GetNormal();
            MajorAxis = majorAxis;
            RadiusRatio = radiusRatio;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public Point3d Center { get; set; }

        public Vector3d MajorAxis { get; set; } = Vector3d.XAxis;

        public double RadiusRatio { get; set; } = 1;

        public double StartAngle { get; set; }

        public double EndAngle { get; set; } = 2 * Math.PI;

        public Vector3d MinorAxis => Normal.CrossProduct(MajorAxis) * RadiusRatio;

        public double MajorRadius => MajorAxis.Length;

        public double MinorRadius => MajorAxis.Length * RadiusRatio;

        public override Curve3d GetGeCurve()
        {
            return new EllipticalArc3d(Center, MajorAxis, Normal.CrossProduct(MajorAxis), MajorRadius, MinorRadius, StartAngle, EndAngle);
        }

        public override void TransformBy(Matrix3d transform)
        {
            var minor = MinorAxis.TransformBy(transform);
            Center = Center.TransformBy(transform);
            MajorAxis = MajorAxis.TransformBy(transform);
            RadiusRatio = minor.Length / MajorAxis.Length;
            Normal = MajorAxis.CrossProduct(minor).GetNormal();
        }
    }

    // A lightweight polyline: vertices in its own plane (at its elevation, about its normal),
    // each with the bulge of the segment that starts there (the tangent of a quarter of the arc's
    // included angle, positive counterclockwise).
    public class Polyline : PlanarCurve
    {
        internal List<Point2d> Points { get; set; } = new List<Point2d>();

        internal List<double> Bulges { get; set; } = new List<double>();

        public double Elevation { get; set; }

        public double ConstantWidth { get; set; }

        [Transient]
        public bool Closed { get { return IsClosed; } set { IsClosed = value; } }

        internal bool IsClosed { get; set; }

        public int NumberOfVertices => Points.Count;

        private Plane Plane => new Plane(Point3d.Origin + Elevation * Normal, Normal);

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            Points.Insert(index, point);
            Bulges.Insert(index, bulge);
        }

        // Nothing to give back: the stand-in keeps no spare memory.
        public void MinimizeMemory()
        {
        }

        private int SegmentCount => IsClosed ? Points.Count : Math.Max(0, Points.Count - 1);

        public SegmentType GetSegmentType(int index)
        {
            if (Points.Count == 0)
                return SegmentType.Empty;
            if (Points.Count == 1)
                return SegmentType.Point;
            if (index < 0 || index >= SegmentCount)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidIndex);
            if (Points[index].IsEqualTo(Points[(index + 1) % Points.Count]))
                return SegmentType.Coincident;
            return Bulges[index] == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        public LineSegment2d GetLineSegment2dAt(int index)
        {
            if (GetSegmentType(index) != SegmentType.Line)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Segment " + index + " is no line.");
            return new LineSegment2d(Points[index], Points[(index + 1) % Points.Count]);
        }

        // The arc of a segment with a bulge: through the point of the arc at the chord's middle.
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            if (GetSegmentType(index) != SegmentType.Arc)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "Segment " + index + " is no arc.");
            Point2d start = Points[index], end = Points[(index + 1) % Points.Count];
            var chord = end - start;
            var right = new Vector2d(chord.Y, -chord.X).GetNormal();
            var middle = start + 0.5 * chord + Bulges[index] * chord.Length / 2 * right;
            return new CircularArc2d(start, middle, end);
        }

        public LineSegment3d GetLineSegmentAt(int index)
        {
            var segment = GetLineSegment2dAt(index);
            return new LineSegment3d(segment.StartPoint.Convert3d(Plane), segment.EndPoint.Convert3d(Plane));
        }

        public CircularArc3d GetArcSegmentAt(int index)
        {
            var arc = GetArcSegment2dAt(index);
            return new CircularArc3d(arc.StartPoint.Convert3d(Plane), arc.EvaluatePoint((arc.StartAngle + arc.EndAngle) / 2).Convert3d(Plane), arc.EndPoint.Convert3d(Plane));
        }

        public override Curve3d GetGeCurve()
        {
            var segments = new List<Curve3d>();
            for (var index = 0; index < SegmentCount; index++)
            {
                var type = GetSegmentType(index);
                if (type == SegmentType.Line)
                    segments.Add(GetLineSegmentAt(index));
                else if (type == SegmentType.Arc)
                    segments.Add(GetArcSegmentAt(index));
            }
            if (segments.Count == 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The polyline has no segments.");
            return new CompositeCurve3d(segments.ToArray());
        }

        // In its plane, the vertices are moved and the bulges kept (flipped by a mirroring).
        public override void TransformBy(Matrix3d transform)
        {
            var points = Points.Select(point => point.Convert3d(Plane).TransformBy(transform)).ToList();
            var normal = Normal.TransformBy(transform).GetNormal();
            var origin = (Point3d.Origin + Elevation * Normal).TransformBy(transform);
            Normal = normal;
            Elevation = (origin - Point3d.Origin).DotProduct(normal);
            Points = points.Select(point => point.Convert2d(Plane)).ToList();
        }
    }

    public class PolylineVertex3d : Entity
    {
        public PolylineVertex3d() { }

        public PolylineVertex3d(Point3d point) { Position = point; }

        public Point3d Position { get; set; }

        public override void TransformBy(Matrix3d transform) { Position = Position.TransformBy(transform); }
    }

    // A 3D polyline: straight segments through its vertices.
    public class Polyline3d : Curve
    {
        internal List<Point3d> Vertices { get; set; } = new List<Point3d>();

        public ObjectId AppendVertex(PolylineVertex3d vertexToAppend)
        {
            Vertices.Add(vertexToAppend.Position);
            return ObjectId.Null;
        }

        public override Curve3d GetGeCurve()
        {
            var points = Vertices;
            if (points.Count < 2)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The polyline has no segments.");
            return new CompositeCurve3d(Enumerable.Range(0, points.Count - 1).Select(i => (Curve3d)new LineSegment3d(points[i], points[i + 1])).ToArray());
        }

        public override void TransformBy(Matrix3d transform)
        {
            Vertices = Vertices.Select(point => point.TransformBy(transform)).ToList();
        }
    }

    [Runtime.Wrapper("AcDbPoint")]
    public class DBPoint : Entity
    {
        public DBPoint() { }

        public DBPoint(Point3d position) { Position = position; }

        public Point3d Position { get; set; }

        public override Extents3d GeometricExtents => new Extents3d(Position, Position);

        public override void TransformBy(Matrix3d transform) { Position = Position.TransformBy(transform); }
    }

    // A reference to a block: the block's entities placed by the block transform, which takes
    // the block's origin to the position, scaled, rotated about the normal and set into the
    // plane of the normal.
    public class BlockReference : Entity
    {
        public BlockReference() { }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord = blockTableRecord;
            Position = position;
        }

        public ObjectId BlockTableRecord { get; set; }

        public Matrix3d BlockTransform { get; set; } = Matrix3d.Identity;

        private Point3d BlockOrigin => BlockTableRecord.IsNull || BlockTableRecord.Database == null ? Point3d.Origin
            : ((BlockTableRecord)BlockTableRecord.Database.GetObjectInternal(BlockTableRecord)).Origin;

        public string Name => BlockTableRecord.IsNull ? null : ((BlockTableRecord)BlockTableRecord.Database.GetObjectInternal(BlockTableRecord)).Name;

        private Vector3d Column(int index) => new Vector3d(BlockTransform[0, index], BlockTransform[1, index], BlockTransform[2, index]);

        [Transient]
        public Point3d Position
        {
            get { return BlockOrigin.TransformBy(BlockTransform); }
            set { SetTransform(value, Rotation, ScaleFactors, Normal); }
        }

        [Transient]
        public Vector3d Normal
        {
            get { return Column(0).CrossProduct(Column(1)).GetNormal(); }
            set { SetTransform(Position, Rotation, ScaleFactors, value); }
        }

        // The angle of the block's x axis from the x axis of the normal's coordinate system.
        [Transient]
        public double Rotation
        {
            get { return Normal.GetPerpendicularVector().GetAngleTo(Column(0), Normal); }
            set { SetTransform(Position, value, ScaleFactors, Normal); }
        }

        [Transient]
        public Scale3d ScaleFactors
        {
            get { return new Scale3d(BlockTransform.Determinant < 0 ? -Column(0).Length : Column(0).Length, Column(1).Length, Column(2).Length); }
            set { SetTransform(Position, Rotation, value, Normal); }
        }

        private void SetTransform(Point3d position, double rotation, Scale3d scale, Vector3d normal)
        {
            var scaling = new Matrix3d(new[] { scale.X, 0, 0, 0, 0, scale.Y, 0, 0, 0, 0, scale.Z, 0, 0, 0, 0, 1 });
            BlockTransform = Matrix3d.Displacement(position - Point3d.Origin) * Matrix3d.PlaneToWorld(normal)
                * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin) * scaling * Matrix3d.Displacement(Point3d.Origin - BlockOrigin);
        }

        public override Matrix3d Ecs => Matrix3d.PlaneToWorld(Normal);

        public override void TransformBy(Matrix3d transform) { BlockTransform = transform * BlockTransform; }

        // The extents of the block's entities that have extents, placed.
        public override Extents3d GeometricExtents
        {
            get
            {
                var block = (BlockTableRecord)BlockTableRecord.Database.GetObjectInternal(BlockTableRecord);
                var points = new List<Point3d>();
                foreach (var id in block)
                {
                    try
                    {
                        var extents = ((Entity)block.Database.GetObjectInternal(id)).GeometricExtents.TransformBy(BlockTransform);
                        points.Add(extents.MinPoint);
                        points.Add(extents.MaxPoint);
                    }
                    catch (Runtime.Exception)
                    {
                    }
                }
                return Extents3d.Of(points);
            }
        }
    }

    // A 2D solid (a filled triangle or quadrilateral); 002 only tells it apart from other entities.
    [Runtime.Wrapper("AcDbTrace")]
    public class Solid : Entity
    {
    }

    // A 3D solid. Without a modeler, the stand-in's solid keeps its body as the drawing gives it: a
    // line for each planar face, "lump:x,y,z;x,y,z;..." (counter-clockwise seen from outside).
    public class Solid3d : Entity
    {
        internal List<string> BodyLines { get; set; } = new List<string>();
    }
}
