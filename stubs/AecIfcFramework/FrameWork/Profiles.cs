// Stand-in for the IFC framework's profiles (Autodesk.Aec.Ifc.FrameWork): arbitrary closed areas,
// centre-line, composite and derived profiles, and the parameterized ones (rectangle, hollow
// rectangle, circle, ellipse) whose outline it works out as corner points with fillet radii.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.FrameWork
{
    public abstract class FwProfile : FwEntity
    {
        protected FwProfile(enumProfileType profileType) { ProfileType = profileType; }

        public string Name { get; set; }
        public enumProfileType ProfileType { get; private set; }
        public abstract enumProfileClassificationType ClassifcationType { get; }

        public FwProfile Clone() { return (FwProfile)MemberwiseClone(); }
    }

    /// An area bounded by an outer curve, less the areas of its inner curves.
    public class FwArbitaryClosedProfile : FwProfile
    {
        public FwArbitaryClosedProfile(enumProfileType profileType, FwCurve outerBoundary) : this(profileType, outerBoundary, new List<FwCurve>()) { }

        public FwArbitaryClosedProfile(enumProfileType profileType, FwCurve outerBoundary, IList<FwCurve> innerBoundaries) : base(profileType)
        {
            OuterBoundary = outerBoundary; InnerBoundary = innerBoundaries ?? new List<FwCurve>();
        }

        public FwCurve OuterBoundary { get; private set; }
        public IList<FwCurve> InnerBoundary { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Arbitrary; } }
    }

    /// The area of a curve thickened on both sides.
    public class FwCenterLineProfile : FwProfile
    {
        public FwCenterLineProfile(enumProfileType profileType, FwCurve centerLine, double thickness) : base(profileType)
        {
            CenterLine = centerLine; Thickness = thickness;
        }

        public FwCurve CenterLine { get; private set; }
        public double Thickness { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.CenterLine; } }
    }

    public class FwCompositeProfile : FwProfile
    {
        public FwCompositeProfile(enumProfileType profileType, IList<FwProfile> profiles) : base(profileType) { ProfileList = profiles; }

        public IList<FwProfile> ProfileList { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Composite; } }
    }

    /// A profile moved, turned and scaled from a base profile.
    public class FwDerivedProfile : FwProfile
    {
        public FwDerivedProfile(enumProfileType profileType, FwProfile baseProfile, FwPoint localOrigin, FwVector axis1, FwVector axis2, double scale, double scale2)
            : base(profileType)
        {
            BaseProfile = baseProfile; LocalOrigin = localOrigin; Axis1 = axis1; Axis2 = axis2; Scale = scale; Scale2 = scale2;
        }

        public FwProfile BaseProfile { get; private set; }
        public FwPoint LocalOrigin { get; private set; }
        public FwVector Axis1 { get; private set; }
        public FwVector Axis2 { get; private set; }
        public double Scale { get; private set; }
        public double Scale2 { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Derived; } }
    }

    /// A profile of a standard shape given by its dimensions, placed by a 2D position.
    public abstract class FwParameterizedProfile : FwProfile
    {
        /// The outline of the profile: its corners (in the profile's plane) with the fillet radius at each.
        public class FwPointRadiusList
        {
            public IList<FwPoint> m_PointList = new List<FwPoint>();
            public IList<double> m_RadiusList = new List<double>();

            public void Add(double x, double y, double radius)
            {
                m_PointList.Add(new FwPoint(x, y));
                m_RadiusList.Add(radius);
            }
        }

        protected FwParameterizedProfile(enumProfileType profileType, FwCoordinate position) : base(profileType) { Position = position; }

        public FwCoordinate Position { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Parameterized; } }

        /// The outline in the profile's own axes, moved to its position.
        public FwPointRadiusList GetPointRadius()
        {
            FwPointRadiusList local = GetLocalOutline();
            var result = new FwPointRadiusList();
            for (int i = 0; i < local.m_PointList.Count; i++)
            {
                FwPoint p = local.m_PointList[i];
                double x = p.X, y = p.Y;
                if (Position != null)
                {
                    FwCoordinate c = Position;
                    result.Add(c.Location.X + x * c.XDir.X + y * c.YDir.X, c.Location.Y + x * c.XDir.Y + y * c.YDir.Y, local.m_RadiusList[i]);
                }
                else
                    result.Add(x, y, local.m_RadiusList[i]);
            }
            return result;
        }

        protected abstract FwPointRadiusList GetLocalOutline();

        protected static FwPointRadiusList Rectangle(double xDim, double yDim, double radius)
        {
            var list = new FwPointRadiusList();
            list.Add(-xDim / 2, -yDim / 2, radius);
            list.Add(xDim / 2, -yDim / 2, radius);
            list.Add(xDim / 2, yDim / 2, radius);
            list.Add(-xDim / 2, yDim / 2, radius);
            return list;
        }
    }

    public class FwRectangleProfile : FwParameterizedProfile
    {
        public FwRectangleProfile(enumProfileType profileType, FwCoordinate position, double xDim, double yDim) : base(profileType, position)
        {
            XDim = xDim; YDim = yDim;
        }

        public double XDim { get; private set; }
        public double YDim { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Rectangle; } }

        protected override FwPointRadiusList GetLocalOutline() { return Rectangle(XDim, YDim, 0.0); }
    }

    public class FwRectangleHollowProfile : FwRectangleProfile
    {
        public FwRectangleHollowProfile(enumProfileType profileType, FwCoordinate position, double xDim, double yDim, double wallThickness,
            double innerFilletRadius, double roundingRadius) : base(profileType, position, xDim, yDim)
        {
            WallThickness = wallThickness; InnerFilletRadius = innerFilletRadius; RoundingRadius = roundingRadius;
        }

        public double WallThickness { get; private set; }
        public double InnerFilletRadius { get; private set; }
        /// The fillet radius of the outer corners.
        public double RoundingRadius { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.RectangleHollow; } }

        protected override FwPointRadiusList GetLocalOutline() { return Rectangle(XDim, YDim, RoundingRadius); }
    }

    public class FwCircleProfile : FwParameterizedProfile
    {
        public FwCircleProfile(enumProfileType profileType, FwCoordinate position, double radius) : base(profileType, position) { Radius = radius; }

        public double Radius { get; private set; }
        /// The thickness of the wall of a hollow circle; 0 for a full one.
        public double WallThickness { get; set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Circle; } }

        /// A square around the circle whose corners are filleted by the radius.
        protected override FwPointRadiusList GetLocalOutline() { return Rectangle(2 * Radius, 2 * Radius, Radius); }
    }

    public class FwEllipseProfile : FwParameterizedProfile
    {
        public FwEllipseProfile(enumProfileType profileType, FwCoordinate position, double semiAxis1, double semiAxis2) : base(profileType, position)
        {
            SemiAxis1 = semiAxis1; SemiAxis2 = semiAxis2;
        }

        public double SemiAxis1 { get; private set; }
        public double SemiAxis2 { get; private set; }
        public override enumProfileClassificationType ClassifcationType { get { return enumProfileClassificationType.Ellipse; } }

        /// Points along the ellipse, every 10 degrees.
        protected override FwPointRadiusList GetLocalOutline()
        {
            var list = new FwPointRadiusList();
            for (int i = 0; i < 36; i++)
            {
                double a = i * Math.PI / 18;
                list.Add(SemiAxis1 * Math.Cos(a), SemiAxis2 * Math.Sin(a), 0.0);
            }
            return list;
        }
    }
}
