// Stand-in for the IFC framework's geometry resources (Autodesk.Aec.Ifc.FrameWork): points,
// directions, axis placements, curves, surfaces, solids, half-spaces, mapped items and the shape
// representations that hold them, each an IFC entity of the model with its real vector math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Points, directions, placements
    public class FwPoint : FwGeometry
    {
        public FwPoint(double x, double y) { X = x; Y = y; m_dim = 2; }
        public FwPoint(double x, double y, double z) { X = x; Y = y; Z = z; m_dim = 3; }
        public FwPoint(FwPoint p) { X = p.X; Y = p.Y; Z = p.Z; m_dim = p.Dim; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public override enumGeoType GeometryType { get { return enumGeoType.Point; } }

        public FwVector Subtract(FwPoint p) { return new FwVector(X - p.X, Y - p.Y, Z - p.Z); }
        public override string ToString() { return string.Format("({0}, {1}, {2})", X, Y, Z); }
    }

    public class FwVector
    {
        private readonly int m_dim;

        public FwVector(double x, double y) { X = x; Y = y; m_dim = 2; }
        public FwVector(double x, double y, double z) { X = x; Y = y; Z = z; m_dim = 3; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public int Dim { get { return m_dim; } }
        public enumVectorType VectorType { get; set; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public void Normalize()
        {
            double length = Length;
            if (length > 0)
            {
                X /= length; Y /= length; Z /= length;
            }
        }

        public FwVector CrossProduct(FwVector v) { return new FwVector(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public double DotProduct(FwVector v) { return X * v.X + Y * v.Y + Z * v.Z; }

        public bool Equals(FwVector v)
        {
            const double tol = 1e-9;
            return v != null && Math.Abs(X - v.X) < tol && Math.Abs(Y - v.Y) < tol && Math.Abs(Z - v.Z) < tol;
        }

        public override bool Equals(object obj) { return Equals(obj as FwVector); }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format("[{0}, {1}, {2}]", X, Y, Z); }
    }

    /// An axis placement: a location and its axes (IfcAxis2Placement2D/3D).
    public class FwCoordinate : FwEntity
    {
        public FwCoordinate(FwPoint location, FwVector xDir, FwVector yDir)
        {
            Location = location; XDir = xDir; YDir = yDir;
        }

        public FwCoordinate(FwPoint location, FwVector xDir, FwVector yDir, FwVector zDir)
            : this(location, xDir, yDir)
        {
            ZDir = zDir;
        }

        public FwPoint Location { get; set; }
        public FwVector XDir { get; set; }
        public FwVector YDir { get; set; }
        /// The Z axis; a 2D placement has none.
        public FwVector ZDir { get; set; }
        public int Dim { get { return ZDir == null ? 2 : 3; } }

        public static FwCoordinate Create3DIdentityCoordinate()
        {
            return new FwCoordinate(new FwPoint(0, 0, 0), new FwVector(1, 0, 0), new FwVector(0, 1, 0), new FwVector(0, 0, 1));
        }
    }

    /// Where a product lies: its axis placement, relative to the placement of another product.
    public class FwObjectPlacement : FwEntity
    {
        public FwCoordinate RelativePlacement { get; set; }
        /// The placement that this one is relative to; none for an absolute placement.
        public FwObjectPlacement PlacementRelTo { get; set; }
    }

    public class FwPlacement : FwObjectPlacement
    {
        public FwPlacement(ref FwCoordinate relativePlacement) { RelativePlacement = relativePlacement; }

        public FwPlacement(ref FwCoordinate relativePlacement, ref FwProductBase relativeTo)
        {
            RelativePlacement = relativePlacement; PlacementRelTo = relativeTo == null ? null : relativeTo.Placement;
        }

        public FwPlacement(ref FwPoint location, ref FwVector xDir, ref FwVector yDir, ref FwVector zDir)
        {
            RelativePlacement = new FwCoordinate(location, xDir, yDir, zDir);
        }

        public FwPlacement(ref FwPoint location, ref FwVector xDir, ref FwVector yDir, ref FwVector zDir, ref FwProductBase relativeTo)
            : this(ref location, ref xDir, ref yDir, ref zDir)
        {
            PlacementRelTo = relativeTo == null ? null : relativeTo.Placement;
        }
    }
    #endregion

    #region Geometric items
    /// A geometric representation item.
    public abstract class FwGeometry : FwEntity
    {
        protected int m_dim = 3;
        private readonly List<FwPresentationStyle> m_styles = new List<FwPresentationStyle>();

        public abstract enumGeoType GeometryType { get; }
        public virtual int Dim { get { return m_dim; } }
        /// The first presentation style given to the item (its colour).
        public FwPresentationStyle GeometryPresentation { get { return m_styles.FirstOrDefault(); } }
        public IList<FwPresentationStyle> PresentationStyles { get { return m_styles; } }

        public void AddPresentationStyle(FwPresentationStyle style) { m_styles.Add(style); }

        public bool IsIfcHalfSpaceSolid() { return this is FwHalfSpaceSolid; }
        public bool IsIfcPolyline() { return this is FwPolyline; }
        public bool IsIfcTrimmedCurve() { return this is FwTrimmedCurve; }
    }

    public abstract class FwCurve : FwGeometry
    {
        public bool IsIfcCircle() { return this is FwCircle; }
        public bool IsIfcEllipse() { return this is FwEllipse; }
        public bool IsIfcLine() { return this is FwRay; }
    }

    public class FwPolyline : FwCurve
    {
        public FwPolyline(IList<FwPoint> points)
        {
            PointList = points;
            m_dim = points.Count > 0 ? points[0].Dim : 3;
        }

        public IList<FwPoint> PointList { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.Polyline; } }
    }

    /// An unbounded line through a point along a direction (IfcLine).
    public class FwRay : FwCurve
    {
        public FwRay(FwPoint basePoint, FwVector direction)
        {
            Base = basePoint; Direction = direction; m_dim = basePoint.Dim;
        }

        public FwPoint Base { get; private set; }
        public FwVector Direction { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.NotInitialized; } }
    }

    public class FwCircle : FwCurve
    {
        public FwCircle(FwCoordinate position, double radius)
        {
            Position = position; Radius = radius; m_dim = position.Dim;
        }

        public FwCoordinate Position { get; private set; }
        public double Radius { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.Circle; } }
    }

    public class FwEllipse : FwCurve
    {
        public FwEllipse(FwCoordinate position, double semiAxis1, double semiAxis2)
        {
            Position = position; SemiAxis1 = semiAxis1; SemiAxis2 = semiAxis2; m_dim = position.Dim;
        }

        public FwCoordinate Position { get; private set; }
        public double SemiAxis1 { get; private set; }
        public double SemiAxis2 { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.Ellipse; } }
    }

    /// A piece of a basis curve between two trims, given as parameters (angles in degrees, as the plug-in gives and reads them) or points.
    public class FwTrimmedCurve : FwCurve
    {
        public FwTrimmedCurve(FwCurve baseCurve, double startAngle, double endAngle, bool senseAgreement)
        {
            BaseCurve = baseCurve; StartAngle = startAngle; EndAngle = endAngle; SenseAgreement = senseAgreement;
            Prefer = enumTrimPreferrence.Parameter;
            var circle = baseCurve as FwCircle;
            if (circle != null)
            {
                StartPoint = PointOnCircle(circle, startAngle);
                EndPoint = PointOnCircle(circle, endAngle);
            }
            m_dim = baseCurve.Dim;
        }

        public FwTrimmedCurve(FwCurve baseCurve, FwPoint startPoint, FwPoint endPoint, bool senseAgreement)
        {
            BaseCurve = baseCurve; StartPoint = startPoint; EndPoint = endPoint; SenseAgreement = senseAgreement;
            Prefer = enumTrimPreferrence.Cartesian;
            var circle = baseCurve as FwCircle;
            if (circle != null)
            {
                StartAngle = AngleOnCircle(circle, startPoint);
                EndAngle = AngleOnCircle(circle, endPoint);
            }
            m_dim = baseCurve.Dim;
        }

        public FwCurve BaseCurve { get; private set; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
        public FwPoint StartPoint { get; private set; }
        public FwPoint EndPoint { get; private set; }
        public bool SenseAgreement { get; private set; }
        public enumTrimPreferrence Prefer { get; set; }
        public override enumGeoType GeometryType { get { return enumGeoType.TrimmedCurve; } }

        private static FwPoint PointOnCircle(FwCircle c, double angle)
        {
            FwCoordinate p = c.Position;
            double cos = c.Radius * Math.Cos(angle * Math.PI / 180), sin = c.Radius * Math.Sin(angle * Math.PI / 180);
            return new FwPoint(p.Location.X + cos * p.XDir.X + sin * p.YDir.X, p.Location.Y + cos * p.XDir.Y + sin * p.YDir.Y,
                p.Location.Z + cos * p.XDir.Z + sin * p.YDir.Z);
        }

        private static double AngleOnCircle(FwCircle c, FwPoint point)
        {
            FwVector d = point.Subtract(c.Position.Location);
            double angle = Math.Atan2(d.DotProduct(c.Position.YDir), d.DotProduct(c.Position.XDir)) * 180 / Math.PI;
            return angle < 0 ? angle + 360 : angle;
        }
    }

    public class FwCompositeCurve : FwCurve
    {
        public FwCompositeCurve(IList<FwCurve> curves, IList<bool> senses, IList<enumTransitionCode> transitions)
        {
            CurveList = curves; SenseList = senses; TransitionList = transitions;
            m_dim = curves.Count > 0 ? curves[0].Dim : 3;
        }

        public IList<FwCurve> CurveList { get; private set; }
        public IList<bool> SenseList { get; private set; }
        public IList<enumTransitionCode> TransitionList { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.CompositeCurve; } }
    }

    public abstract class FwSurface : FwGeometry
    {
        public FwCoordinate Position { get; protected set; }
        public FwCoordinate GetPosition() { return Position; }
        public virtual FwPoint GetLocation() { return Position.Location; }
        public virtual FwVector GetNormal() { return Position.ZDir ?? Position.XDir.CrossProduct(Position.YDir); }
    }

    public class FwPlane : FwSurface
    {
        public FwPlane(FwPoint location, FwVector xDir, FwVector yDir, FwVector zDir) { Position = new FwCoordinate(location, xDir, yDir, zDir); }
        public override enumGeoType GeometryType { get { return enumGeoType.NotInitialized; } }
    }

    /// A plane cut out by an outer boundary less its inner ones (IfcCurveBoundedPlane).
    public class FwBoundedPlane : FwSurface
    {
        public FwBoundedPlane(FwPlane basisSurface, FwCurve outerBoundary, IList<FwCurve> innerBoundaries)
        {
            BasisSurface = basisSurface; OuterBoundary = outerBoundary; InnerBoundaries = innerBoundaries ?? new List<FwCurve>();
            Position = basisSurface.Position;
        }

        public FwPlane BasisSurface { get; private set; }
        public FwCurve OuterBoundary { get; private set; }
        public IList<FwCurve> InnerBoundaries { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.NotInitialized; } }
    }
    #endregion

    #region Solids
    public abstract class FwSolid : FwGeometry
    {
    }

    public abstract class FwSweptSolid : FwSolid
    {
        public FwCoordinate Position { get; set; }
        public FwProfile Profile { get; protected set; }
        public FwSweptSolid Clone() { return (FwSweptSolid)MemberwiseClone(); }
    }

    public class FwExtrudedAreaSolid : FwSweptSolid
    {
        public FwExtrudedAreaSolid(FwVector extrusion, FwCoordinate position, FwProfile profile)
        {
            Extrusion = extrusion; Position = position; Profile = profile;
        }

        /// The direction of the extrusion, as long as its depth.
        public FwVector Extrusion { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.FWEXTRUDEDAREASOLID; } }

        public double GetExtrusionDepth() { return Extrusion.Length; }
    }

    /// A profile swept along a directrix lying on a reference surface.
    public class FwSurfaceCurveSweptAreaSolid : FwSweptSolid
    {
        public FwSurfaceCurveSweptAreaSolid(FwProfile profile, FwCoordinate position, FwCurve directrix, FwSurface referenceSurface)
        {
            Profile = profile; Position = position; ExtrusionCurve = directrix; ReferenceSurface = referenceSurface;
        }

        public FwCurve ExtrusionCurve { get; private set; }
        public FwSurface ReferenceSurface { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.SurfaceCurveSweptArea; } }
    }

    /// A boolean result of two solids.
    public class FwCSGSolid : FwSolid
    {
        public FwCSGSolid(FwSolid firstOperand, FwSolid secondOperand, enumCSGOperator op)
        {
            FirstOperand = firstOperand; SecondOperand = secondOperand; Operator = op;
        }

        public FwSolid FirstOperand { get; private set; }
        public FwSolid SecondOperand { get; private set; }
        public enumCSGOperator Operator { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.CSGSolid; } }
    }

    /// The half of space on one side of a surface (the side away from its normal when Agreement is false).
    public class FwHalfSpaceSolid : FwSolid
    {
        public FwHalfSpaceSolid(FwSurface baseSurface, bool agreement) { BaseSurface = baseSurface; Agreement = agreement; }

        public FwSurface BaseSurface { get; protected set; }
        public bool Agreement { get; protected set; }
        public override enumGeoType GeometryType { get { return enumGeoType.IFC_HalfSpaceSolid; } }
    }

    /// A half-space bounded by a polygon extruded along the normal of its plane.
    public class FwPolygonalHalfSpace : FwHalfSpaceSolid
    {
        public FwPolygonalHalfSpace(FwCurve boundary, FwCoordinate position, FwPlane baseSurface, bool agreement)
            : base(baseSurface, agreement)
        {
            Boundary = boundary; Position = position;
        }

        public FwCurve Boundary { get; private set; }
        public FwCoordinate Position { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.IFC_PolygonalHalfSpace; } }
    }

    /// A box given by its corner placement and its three lengths.
    public class FwBoundingBox
    {
        public FwBoundingBox(FwCoordinate position, double xLength, double yLength, double zLength)
        {
            Position = position; XLength = xLength; YLength = yLength; ZLength = zLength;
        }

        public FwCoordinate Position { get; private set; }
        public double XLength { get; private set; }
        public double YLength { get; private set; }
        public double ZLength { get; private set; }
    }

    /// A half-space that only matters inside a box.
    public class FwBoxedHalfSpace : FwHalfSpaceSolid
    {
        public FwBoxedHalfSpace(FwSurface baseSurface, bool agreement, FwBoundingBox box) : base(baseSurface, agreement) { Box = box; }

        public FwBoundingBox Box { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.IFC_BoxedHalfSpace; } }
    }

    /// The point of a wall cleanup half-space and the side of it that is kept.
    public class FwHalfSpaceBoundingPoint : FwGeometry
    {
        public FwHalfSpaceBoundingPoint(FwPoint basePoint, bool agreement) { BasePoint = basePoint; Agreement = agreement; }

        public FwPoint BasePoint { get; private set; }
        public bool Agreement { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.Point; } }
    }

    /// A solid bounded by a closed shell, less its voids (IfcFacetedBrep).
    public class FwBrepSolid : FwSolid
    {
        public FwBrepSolid(FwFaceSet outer) { FaceSet = outer; }

        public FwFaceSet FaceSet { get; private set; }
        public IList<FwFaceSet> Voids { get; } = new List<FwFaceSet>();
        public override enumGeoType GeometryType { get { return enumGeoType.BrepSolid; } }
    }

    /// Shells of faces, open or closed, standing alone as a geometric item (IfcShellBasedSurfaceModel).
    public class FwBrepShell : FwGeometry
    {
        public FwBrepShell(IList<FwFaceSet> shells) { FaceSets = shells; }

        public IList<FwFaceSet> FaceSets { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.BrepShell; } }
    }

    public class FwFaceBasedSurfaceModel : FwGeometry
    {
        public IList<FwFaceSet> FaceSets { get; } = new List<FwFaceSet>();
        public override enumGeoType GeometryType { get { return enumGeoType.IFC_FaceBasedSurfaceMode; } }

        public void AddConnectedFaceSet(FwFaceSet faceSet) { FaceSets.Add(faceSet); }
    }

    /// An instance of a representation map, placed at an origin with its axes and scales.
    public class FwMappedGeometry : FwGeometry
    {
        public FwMappedGeometry(FwRepresentationMap source, FwPoint localOrigin)
        {
            MappingSource = source; LocalOrigin = localOrigin;
        }

        public FwRepresentationMap MappingSource { get; private set; }
        public FwPoint LocalOrigin { get; set; }
        public FwVector Axis1 { get; set; }
        public FwVector Axis2 { get; set; }
        public FwVector Axis3 { get; set; }
        public double Scale1 { get; set; } = 1.0;
        public double Scale2 { get; set; } = 1.0;
        public double Scale3 { get; set; } = 1.0;
        public override enumGeoType GeometryType { get { return enumGeoType.MappedGeometry; } }
    }

    public class FwGeometrySet : FwGeometry
    {
        public FwGeometrySet(IList<FwGeometry> geometries) { GeometryList = geometries; }

        public IList<FwGeometry> GeometryList { get; private set; }
        public override enumGeoType GeometryType { get { return enumGeoType.GeometricSet; } }
    }

    public class FwGeometricCurveSet : FwGeometrySet
    {
        public FwGeometricCurveSet(IList<FwGeometry> curves) : base(curves) { }
    }

    /// The geometry that connects a space to the element that bounds it.
    public class FwConnectionGeometry : FwEntity
    {
        public FwGeometry GeometryOnRelatingElement { get; set; }
        public FwGeometry GeometryOnRelatedElement { get; set; }
    }
    #endregion

    #region Representations
    /// A shape representation: its identifier ("Body", "Axis", ...) and its items.
    public class FwRepresentation : FwEntity, IDisposable
    {
        public FwRepresentation(string identifier) { RepresentationIdentifier = identifier; }

        public string RepresentationIdentifier { get; private set; }
        /// The kind of shape; none when the writer is to tell it from the items.
        public enumRepresentationType? RepresentationType { get; set; }
        public IList<FwGeometry> GeometryList { get; set; } = new List<FwGeometry>();
        public FwLayer Layer { get; set; }

        /// Releasing a representation leaves the model as it is.
        public void Dispose() { }
    }

    /// A representation defined once (in a type) and mapped into its instances.
    public class FwRepresentationMap : FwEntity
    {
        public FwRepresentationMap(FwCoordinate mappingOrigin, FwRepresentation mappedRepresentation)
        {
            MappingOrigin = mappingOrigin; MappedRepresentation = mappedRepresentation;
        }

        public FwCoordinate MappingOrigin { get; private set; }
        public FwRepresentation MappedRepresentation { get; private set; }

        /// The map as it stands in the model (generated there if it is not yet).
        public FwRepresentationMap CreateFwHandle()
        {
            if (GetOdIfcLineNumber() == 0)
                Generate();
            return this;
        }
    }
    #endregion
}
