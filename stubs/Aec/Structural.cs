// Stand-in for AutoCAD Architecture's structural members (Autodesk.Aec.Structural.DatabaseServices):
// beams, columns and braces with their styles and components, member shapes (named profiles), and
// column grids (rectangular, radial and custom) with their nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Structural.DatabaseServices
{
    public enum MemberType
    {
        Beam = 0,
        Brace = 1,
        Column = 2
    }

    public enum DetailLevel
    {
        Precise = 0,
        Medium = 1,
        Coarse = 2
    }

    public class MemberComponent
    {
        public int ComponentId { get; set; }

        public int Id
        {
            get { return ComponentId; }
            set { ComponentId = value; }
        }

        public string Name { get; set; }

        public ObjectId MaterialId { get; set; }
    }

    public class MemberStyle : DictionaryRecord
    {
        public List<MemberComponent> Components { get; } = new List<MemberComponent>();

        // The cross-section of the style's members, as profile text, centred on their axis.
        internal string SectionData { get; set; }
    }

    public class Member : Geo
    {
        public MemberType MemberType { get; set; }

        // The ends of the member's axis, in the drawing's coordinates.
        internal Point3d StartPoint { get; set; }

        internal Point3d EndPoint { get; set; }

        // The style's section swept from the start to the end: the section's Y axis points up
        // (its X axis along the drawing's X axis for a vertical member).
        internal override Body ModelBody
        {
            get
            {
                var style = StyleId.IsNull ? null : StyleId.GetObject(OpenMode.ForRead) as MemberStyle;
                var axis = EndPoint - StartPoint;
                if (style == null || axis.Length == 0)
                    return new Body();
                var z = axis.GetNormal();
                var x = Math.Abs(z.Z) > 0.999 ? Vector3d.XAxis : Vector3d.ZAxis.CrossProduct(z).GetNormal();
                var y = z.CrossProduct(x);
                var frame = new Matrix3d(new[] { x.X, y.X, z.X, StartPoint.X, x.Y, y.Y, z.Y, StartPoint.Y, x.Z, y.Z, z.Z, StartPoint.Z, 0, 0, 0, 1 });
                return Arch.DatabaseServices.SlabBase.Prism(ProfileText.Read(style.SectionData).Rings, axis.Length).Transform(frame);
            }
        }
    }

    // A named cross-section shape of members, one profile for each level of detail.
    public class MemberNodeShape : DictionaryRecord
    {
        private readonly Dictionary<DetailLevel, Profile> m_profiles = new Dictionary<DetailLevel, Profile>();

        public void SetProfile(DetailLevel level, Profile profile)
        {
            m_profiles[level] = profile.Clone();
        }

        public Profile GetProfile(DetailLevel level)
        {
            Profile profile;
            return m_profiles.TryGetValue(level, out profile) ? profile.Clone() : null;
        }
    }

    public class DictionaryMemberNodeShape : Dictionary
    {
        public DictionaryMemberNodeShape(Database database) : base(database, "AEC_MEMBER_NODE_SHAPE_DEFS") { }

        public static ObjectId GetStandardDefinition(Database database) { return GetStandard<MemberNodeShape>(new DictionaryMemberNodeShape(database)); }
    }


    public enum GridType
    {
        RectangularGrid = 0,
        RadialGrid = 1,
        CustomGrid = 2
    }

    public enum GridTypeEx
    {
        Cartesian = 0,
        Polar = 1
    }

    public enum NodeLocationType
    {
        Start = 0,
        Middle = 1,
        End = 2
    }

    // A node of a column grid: where a grid line starts or ends, with its position on the grid.
    public class LayoutGrid2dNode
    {
        public int NodeId { get; set; }

        public int SegmentId { get; set; }

        public NodeLocationType NodeLocation { get; set; }

        public double UPosition { get; set; }

        public double VPosition { get; set; }
    }

    public class GridCustomNode : LayoutGrid2dNode
    {
    }

    // A rectangular or radial grid: lines at the U and V parameters (distances, or radii and angles),
    // and a node where each U line meets each V line.
    public abstract class GridUv
    {
        internal GridUv(DoubleCollection uParameters, DoubleCollection vParameters)
        {
            UParameters = uParameters;
            VParameters = vParameters;
        }

        public DoubleCollection UParameters { get; }

        public DoubleCollection VParameters { get; }

        public IEnumerable<int> LayoutNodeIds => Enumerable.Range(0, UParameters.Count * VParameters.Count);

        public LayoutGrid2dNode GetLayoutGrid2dNode(int nodeId)
        {
            int u = nodeId % UParameters.Count, v = nodeId / UParameters.Count;
            return new LayoutGrid2dNode { NodeId = nodeId, UPosition = UParameters[u], VPosition = VParameters[v] };
        }
    }

    public class GridUvRectangular : GridUv
    {
        internal GridUvRectangular(DoubleCollection uParameters, DoubleCollection vParameters) : base(uParameters, vParameters) { }
    }

    public class GridUvRadial : GridUv
    {
        internal GridUvRadial(DoubleCollection uParameters, DoubleCollection vParameters) : base(uParameters, vParameters) { }
    }

    public class GridCustomSegment
    {
        public int Id { get; set; }

        public Curve2d Curve { get; set; }
    }

    public class GridCustomSegmentCollection : List<GridCustomSegment>
    {
    }

    // A grid of free lines and their nodes.
    public class GridCustom
    {
        private readonly List<GridCustomNode> m_nodes = new List<GridCustomNode>();

        public GridCustomSegmentCollection Segments { get; } = new GridCustomSegmentCollection();

        public IList<GridCustomNode> Nodes => m_nodes;

        public int NodeCount => m_nodes.Count;

        public GridCustomNode CustomGridNodeAt(int index)
        {
            return m_nodes[index];
        }
    }

    public class ColumnGridEnhancedData
    {
        public GridTypeEx GridType { get; set; }
    }

    [Autodesk.AutoCAD.Runtime.Wrapper("AecDbColumnGrid")]
    public class ColumnGrid : Geo
    {
        public GridType GridType { get; set; }

        // The U and V parameters of a rectangular or radial grid, kept in the drawing.
        internal DoubleCollection UParameters { get; set; } = new DoubleCollection();

        internal DoubleCollection VParameters { get; set; } = new DoubleCollection();

        public GridUv BaseGrid => GridType == GridType.RectangularGrid ? new GridUvRectangular(UParameters, VParameters)
            : GridType == GridType.RadialGrid ? (GridUv)new GridUvRadial(UParameters, VParameters) : null;

        public GridCustom CustomGrid { get; } = new GridCustom();

        public ColumnGridEnhancedData EnhancedData { get; } = new ColumnGridEnhancedData();
    }
}
