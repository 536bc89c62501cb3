// Stand-in for AutoCAD Architecture's building objects (Autodesk.Aec.Arch.DatabaseServices): walls
// with their styles, components, cut lines and custom geometry; openings, doors and windows with their
// styles; slabs, roof slabs and roofs with their faces; spaces and zones; stairs and railings; anchors.
// Each object holds what it is given and gives the body of its model display; walls also their
// plan sections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Entity = Autodesk.Aec.DatabaseServices.Entity;

namespace Autodesk.Aec.Arch.DatabaseServices
{
    #region Enumerations

    public enum WallType
    {
        LineWall = 0,
        RoundWallArc = 1,
        Curved = 2
    }

    public enum WallJustificationType
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Baseline = 3,
        BoundaryLeft = 4,
        BoundaryCenterLine = 5,
        BoundaryRight = 6,
        CoreCenterLine = 7,
        ComponentCustomLine = 8
    }

    public enum WallCutLineType
    {
        k_NoCutWallCutLine = 0,
        k_PartialHeightWallCutLine = 1,
        k_FullHeightWallCutLine = 2
    }

    public enum WallCutLineCalculationType
    {
        WorldSpace = 0,
        WallSpace = 1
    }

    public enum WallElevationType
    {
        AtWallBase = 0,
        AtBaseHeight = 1,
        AtRoofLine = 2,
        AtFloorLine = 3
    }

    public enum WallCustomGeometryOperationType
    {
        Additive = 0,
        Subtractive = 1,
        Subtract = 1,
        Replace = 2,
        CutOpening = 3
    }

    public enum SlabCustomGeometryOperationType
    {
        Additive = 0,
        Subtractive = 1,
        Replace = 2,
        AdditiveCutOpening = 3
    }

    public enum DoorType
    {
        NoDoor = 0, Single, Double, SingleSwingLeft, DoubleSwingLeft, DoubleSwingAcross, DoubleSwing2Door, DoubleSwingLeftAcross,
        DoubleSwingLeft2Door, DoubleSingleSwingSliderAcross, DoubleSingleSwingSlider2Door, Dutch, Sliding_Single, Sliding_Double,
        Sliding_DoubleSided, SliderSingleLeft, SliderDouble, SliderDouble4_0, SliderDouble6_0, BypassSliding, Bifold, FoldingLeft,
        FoldingToLeft, FoldingDouble, FoldingAcross, TwoPanelFolding, ThreePanelFolding, PanelFolding, LPanelFolding,
        SwingingFoldingDouble, Accordion, Overhead, RollingUp, Revolving, SwivelSingle, SwivelDouble, USERDEFINED,
        USERDEFINEDDouble2Door
    }

    public enum WindowType
    {
        Null = 0, Undefined, Picture, Fixed, Casement, DoubleCasement, Awning, AwningTransom, ModernAwning, Hopper, HopperTransom,
        ModernHopper, SingleHung, DoubleHung, UnevenSingleHung, UnevenDoubleHung, Glider, Sliding, SlidingV, PivotHorizontal,
        PivotVertical, DoubleLeaf
    }

    public enum CornerWindowMeasureType
    {
        SideLength = 0,
        Segments = 1,
        Diagonal = 2
    }

    public enum OpenShapeType
    {
        Rectangular = 0,
        RectangularOpen = 1,
        Round = 2,
        Custom = 3
    }

    public enum SpaceGeometryType
    {
        Extrusion = 0,
        SurfaceBased = 1,
        FreeFormSurface = 2
    }

    [Flags]
    public enum StairStyleFlags
    {
        None = 0,
        NoTreadAtTop = 1,
        NoTreadAtBottom = 2
    }

    public enum StairStringerType
    {
        ClosedBothSides = 0,
        OpenBothSides = 1
    }

    #endregion

    #region Walls

    // What an anchor's offsets of a cut line are measured from.
    public enum WallCutLineAnchorOffsetType
    {
        k_Mitered = 0,
        k_Deck = 1,
        k_Stud = 2
    }

    // A point of a cut line: its distance along the wall from its end and its height.
    public class WallCutLineAnchor
    {
        public double HorizontalDistance { get; private set; }

        public WallCutLineAnchorOffsetType HorizontalType { get; private set; }

        public double VerticalDistance { get; private set; }

        public WallCutLineAnchorOffsetType VerticalType { get; private set; }

        public void Set(double horizontalDistance, WallCutLineAnchorOffsetType horizontalType, double verticalDistance, WallCutLineAnchorOffsetType verticalType)
        {
            HorizontalDistance = horizontalDistance;
            HorizontalType = horizontalType;
            VerticalDistance = verticalDistance;
            VerticalType = verticalType;
        }
    }

    // The top (roof line) or bottom (floor line) outline of a wall, as points along the wall. In a
    // drawing it is a list of lines: its type, then one "h,type,v,type" line for each anchor.
    public class WallCutLine : ImpObject, IEnumerable<string>
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public WallCutLine() : this(WallCutLineType.k_NoCutWallCutLine)
        {
        }

        public WallCutLine(WallCutLineType type)
        {
            Type = type;
        }

        public WallCutLineType Type { get; private set; }

        public void Add(string line)
        {
            var parts = line.Split(',');
            if (parts.Length == 1)
            {
                Type = (WallCutLineType)Enum.Parse(typeof(WallCutLineType), line);
                return;
            }
            var anchor = new WallCutLineAnchor();
            anchor.Set(double.Parse(parts[0], Invariant), (WallCutLineAnchorOffsetType)Enum.Parse(typeof(WallCutLineAnchorOffsetType), parts[1]),
                double.Parse(parts[2], Invariant), (WallCutLineAnchorOffsetType)Enum.Parse(typeof(WallCutLineAnchorOffsetType), parts[3]));
            Anchors.Add(anchor);
        }

        public IEnumerator<string> GetEnumerator()
        {
            yield return Type.ToString();
            foreach (var a in Anchors)
                yield return string.Join(",", a.HorizontalDistance.ToString("R", Invariant), a.HorizontalType, a.VerticalDistance.ToString("R", Invariant), a.VerticalType);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public List<WallCutLineAnchor> Anchors { get; } = new List<WallCutLineAnchor>();

        // A cut line has an anchor at each end of the wall.
        public override void SetToStandard(Database db)
        {
            Anchors.Clear();
            Anchors.Add(new WallCutLineAnchor());
            Anchors.Add(new WallCutLineAnchor());
        }

        public void CalculateAnchorPositionAt(int index, out double horizontalDistance, out double verticalDistance, WallCutLineCalculationType calculationType)
        {
            horizontalDistance = Anchors[index].HorizontalDistance;
            verticalDistance = Anchors[index].VerticalDistance;
        }
    }

    // A height in a wall: an offset from one of the wall's reference lines.
    public class WallElevation
    {
        public WallElevation()
        {
        }

        public WallElevation(WallElevationType type, double offset)
        {
            ElevationType = type;
            ElevationOffset = offset;
        }

        public WallElevationType ElevationType { get; set; }

        public double ElevationOffset { get; set; }
    }

    // A width or offset of a style component: a fixed value, plus the object's own width or
    // thickness (times a factor) when it uses the instance value.
    public class ComponentPositionValue
    {
        public double BaseValue { get; set; }

        public bool UseInstanceValue { get; set; }

        public double InstanceFactor { get; set; } = 1;

        public double CalculateActualValue(double instanceValue)
        {
            return BaseValue + (UseInstanceValue ? InstanceFactor * instanceValue : 0);
        }

        internal void SetFixed(double value)
        {
            BaseValue = value;
            UseInstanceValue = false;
        }
    }

    // Where a wall style's component lies across the wall and how high it goes.
    public class WallStyleComponentPosition
    {
        public ComponentPositionValue InstanceWidth { get; } = new ComponentPositionValue();

        public ComponentPositionValue InstanceEdgeOffset { get; } = new ComponentPositionValue();

        public bool DependsOnWallInstanceWidth => InstanceWidth.UseInstanceValue || InstanceEdgeOffset.UseInstanceValue;

        public WallElevation StartElevation { get; set; } = new WallElevation(WallElevationType.AtWallBase, 0);

        public WallElevation EndElevation { get; set; } = new WallElevation(WallElevationType.AtBaseHeight, 0);

        public double GetWidth(double wallWidth)
        {
            return InstanceWidth.CalculateActualValue(wallWidth);
        }

        public double GetEdgeOffset(double wallWidth)
        {
            return InstanceEdgeOffset.CalculateActualValue(wallWidth);
        }

        public void SetFixedWidth(double width)
        {
            InstanceWidth.SetFixed(width);
        }

        public void SetFixedEdgeOffset(double offset)
        {
            InstanceEdgeOffset.SetFixed(offset);
        }
    }

    // One layer of a wall style.
    public class WallStyleComponent : ImpObject
    {
        public WallStyleComponent()
        {
        }

        public WallStyleComponent(short id, string name)
        {
            ComponentId = id;
            Name = name;
        }

        public short ComponentId { get; set; }

        public short Id
        {
            get { return ComponentId; }
            set { ComponentId = value; }
        }

        public string Name { get; set; }

        public int Priority { get; set; }

        public ObjectId MaterialId { get; set; }

        public WallStyleComponentPosition Position { get; set; } = new WallStyleComponentPosition();
    }

    public class WallStyleComponentCollection : List<WallStyleComponent>
    {
    }

    // A component of a wall as the exporter measures it: its index, where it lies across the
    // wall, its height at the cut and the profiles cut through it.
    public class WallComponent
    {
        public WallComponent(int index, double elevation, double height, double cutPosition)
        {
            Index = index;
            Elevation = elevation;
            Height = height;
            CutPosition = cutPosition;
        }

        public int Index { get; set; }

        public double Elevation { get; set; }

        public double Height { get; set; }

        public double CutPosition { get; set; }

        public IList<Profile> ProfileList { get; set; } = new List<Profile>();
    }

    public class WallStyle : DictionaryRecord
    {
        public WallStyleComponentCollection Components { get; } = new WallStyleComponentCollection();

        // The components in the drawing: id, name, priority, material, width, offset (value and
        // whether the wall's width counts), and the elevations at start and end.
        internal TextLines ComponentLines
        {
            get
            {
                return new TextLines(() => Components.Select(c => TextLines.Join(c.ComponentId, c.Name, c.Priority, c.MaterialId,
                    c.Position.InstanceWidth.BaseValue, c.Position.InstanceWidth.UseInstanceValue, c.Position.InstanceEdgeOffset.BaseValue, c.Position.InstanceEdgeOffset.UseInstanceValue,
                    c.Position.StartElevation.ElevationType, c.Position.StartElevation.ElevationOffset, c.Position.EndElevation.ElevationType, c.Position.EndElevation.ElevationOffset)), f =>
                {
                    var c = new WallStyleComponent((short)TextLines.Number(f, 0), TextLines.Field(f, 1)) { Priority = (int)TextLines.Number(f, 2), MaterialId = TextLines.Id(this, f, 3) };
                    c.Position.InstanceWidth.BaseValue = TextLines.Number(f, 4);
                    c.Position.InstanceWidth.UseInstanceValue = TextLines.Field(f, 5) == "True";
                    c.Position.InstanceEdgeOffset.BaseValue = TextLines.Number(f, 6);
                    c.Position.InstanceEdgeOffset.UseInstanceValue = TextLines.Field(f, 7) == "True";
                    c.Position.StartElevation = new WallElevation((WallElevationType)Enum.Parse(typeof(WallElevationType), TextLines.Field(f, 8)), TextLines.Number(f, 9));
                    c.Position.EndElevation = new WallElevation((WallElevationType)Enum.Parse(typeof(WallElevationType), TextLines.Field(f, 10)), TextLines.Number(f, 11));
                    Components.Add(c);
                });
            }
            set
            {
            }
        }

        public ObjectId ShrinkwrapBodyMaterialId { get; set; }

        // The standard style: one component as wide as the wall, on its middle.
        public override void SetToStandard(Database db)
        {
            Components.Clear();
            var component = new WallStyleComponent(1, "Unnamed");
            component.Position.InstanceWidth.UseInstanceValue = true;
            component.Position.InstanceEdgeOffset.UseInstanceValue = true;
            component.Position.InstanceEdgeOffset.InstanceFactor = -0.5;
            Components.Add(component);
        }
    }

    // A body added to, subtracted from or replacing a wall.
    public class WallCustomGeometry : ImpObject
    {
        public string Description { get; set; }

        public int ComponentId { get; set; }

        public WallCustomGeometryOperationType OperationType { get; set; }

        public Body Body { get; set; } = new Body();

        public virtual Body GetBody(Wall wall, WallStyle style)
        {
            return Body.Copy();
        }
    }

    // A custom body of a wall taken from a mass element.
    public class WallCustomGeometryBody : WallCustomGeometry
    {
        public void SetBodyFromMassElement(MassElement massElement, Matrix3d transform)
        {
            Body = massElement.Body.Copy().Transform(massElement.GeoEcs).Transform(transform);
        }
    }

    public class WallCustomGeometryCollection : List<WallCustomGeometry>
    {
    }

    public class WallInterference
    {
        public ObjectId EntityId { get; set; }
    }

    public class WallInterferenceCollection : List<WallInterference>
    {
    }

    // A profile of a wall's plan section, for one component of the wall.
    public class WallPlanSectionProfile
    {
        public WallPlanSectionProfile(Profile profile, int componentIndex)
        {
            Profile = profile;
            ComponentIndex = componentIndex;
        }

        public Profile Profile { get; }

        public int ComponentIndex { get; }
    }

    public class WallPlanSection
    {
        public List<WallPlanSectionProfile> WallPlanSectionProfiles { get; } = new List<WallPlanSectionProfile>();
    }

    // A straight or arc wall along its base line, with a width, a height and a justification.
    public class Wall : Geo
    {
        public WallType WallGeometryType { get; set; }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        // The mid point of an arc wall's base curve.
        public Point3d MidPoint { get; set; }

        public Vector3d BaseNormal { get; set; } = Vector3d.ZAxis;

        public double BaseHeight { get; set; }

        public double InstanceWidth { get; set; }

        public WallJustificationType JustificationType { get; set; }

        public double CleanupRadius { get; set; }

        public bool DontCleanup { get; set; }

        public WallCutLine RoofLine { get; set; }

        public WallCutLine FloorLine { get; set; }

        public WallCustomGeometryCollection WallCustomGeometry { get; } = new WallCustomGeometryCollection();

        // The custom bodies in the drawing: a "G" line (description, component, operation) for
        // each, then "B" lines for the faces of its body.
        internal TextLines CustomGeometryLines
        {
            get
            {
                return new TextLines(() => WallCustomGeometry.SelectMany(g => new[] { TextLines.Join("G", g.Description, g.ComponentId, g.OperationType) }
                    .Concat(g.Body.ToLines().Select(l => "B\t" + l))), f =>
                {
                    if (f[0] == "G")
                        WallCustomGeometry.Add(new WallCustomGeometryBody { Description = TextLines.Field(f, 1), ComponentId = (int)TextLines.Number(f, 2),
                            OperationType = (WallCustomGeometryOperationType)Enum.Parse(typeof(WallCustomGeometryOperationType), TextLines.Field(f, 3)) });
                    else
                        WallCustomGeometry[WallCustomGeometry.Count - 1].Body.AddLine(TextLines.Field(f, 1));
                });
            }
            set { }
        }

        public WallInterferenceCollection WallInterferences { get; } = new WallInterferenceCollection();

        public ObjectIdCollection WallMerges { get; internal set; } = new ObjectIdCollection();

        public ObjectIdCollection WallModifiers { get; internal set; } = new ObjectIdCollection();

        public ObjectIdCollection WallStyleOverrides { get; internal set; } = new ObjectIdCollection();

        public void Set(LineSegment3d baseLine, Vector3d normal)
        {
            WallGeometryType = WallType.LineWall;
            StartPoint = baseLine.StartPoint;
            EndPoint = baseLine.EndPoint;
            MidPoint = StartPoint + (EndPoint - StartPoint) / 2;
            BaseNormal = normal;
        }

        public void Set(Point3d start, Point3d middle, Point3d end, Vector3d normal)
        {
            WallGeometryType = WallType.RoundWallArc;
            StartPoint = start;
            MidPoint = middle;
            EndPoint = end;
            BaseNormal = normal;
        }

        // The faces across the wall (from the base line, to its left) of the whole wall.
        private void Faces(out double right, out double left)
        {
            switch (JustificationType)
            {
                case WallJustificationType.Left:
                case WallJustificationType.BoundaryLeft:
                    right = 0;
                    left = InstanceWidth;
                    break;
                case WallJustificationType.Right:
                case WallJustificationType.BoundaryRight:
                    right = -InstanceWidth;
                    left = 0;
                    break;
                default:
                    right = -InstanceWidth / 2;
                    left = InstanceWidth / 2;
                    break;
            }
        }

        // The outline in plan, in the wall's coordinates, of the band between two offsets from the base line.
        private List<Point2d> Band(double right, double left)
        {
            var curve = BaseCurve(false);
            var interval = curve.GetInterval();
            var count = WallGeometryType == WallType.LineWall ? 1 : 16;
            var points = new List<Point2d>();
            var normals = new List<Vector2d>();
            for (var i = 0; i <= count; i++)
            {
                var t = interval.LowerBound + (interval.UpperBound - interval.LowerBound) * i / count;
                var point = curve.EvaluatePoint(t);
                var delta = (interval.UpperBound - interval.LowerBound) / count / 100;
                var tangent = curve.EvaluatePoint(Math.Min(t + delta, interval.UpperBound)) - curve.EvaluatePoint(Math.Max(t - delta, interval.LowerBound));
                points.Add(new Point2d(point.X, point.Y));
                normals.Add(new Vector2d(-tangent.Y, tangent.X).GetNormal());
            }
            var band = points.Select((p, i) => p + normals[i] * right).ToList();
            band.AddRange(points.Select((p, i) => p + normals[i] * left).Reverse());
            return band;
        }

        private Body BandBody(double right, double left)
        {
            var band = Band(right, left);
            double area = 0;
            for (var i = 0; i < band.Count; i++)
                area += band[i].X * band[(i + 1) % band.Count].Y - band[(i + 1) % band.Count].X * band[i].Y;
            if (area < 0)
                band.Reverse();
            return SlabBase.Prism(band, BaseHeight);
        }

        // The style's components as (edge offset, width) across the wall, or the whole wall.
        private List<Tuple<short, double, double>> Components()
        {
            var style = StyleId.IsNull ? null : StyleId.GetObject(OpenMode.ForRead) as WallStyle;
            if (style == null || style.Components.Count == 0)
            {
                double right, left;
                Faces(out right, out left);
                return new List<Tuple<short, double, double>> { Tuple.Create((short)0, right, left) };
            }
            return style.Components.Select(c => Tuple.Create(c.ComponentId, c.Position.GetEdgeOffset(InstanceWidth), c.Position.GetEdgeOffset(InstanceWidth) + c.Position.GetWidth(InstanceWidth))).ToList();
        }

        // The outer body of the wall, in the wall's coordinates.
        public void GetShrinkWrapBody(out Body body, bool addCustom, bool subtractOpenings, bool addInterferences, bool useCleanup, bool useCache)
        {
            double right, left;
            Faces(out right, out left);
            body = BandBody(right, left);
            if (addCustom)
                foreach (var custom in WallCustomGeometry)
                    body = custom.OperationType == WallCustomGeometryOperationType.Additive ? body.Combine(custom.Body)
                        : body.BooleanOperation(custom.Body, BooleanOperatorType.BoolSubtract);
        }

        internal override Body ModelBody
        {
            get
            {
                Body body;
                GetShrinkWrapBody(out body, true, true, true, true, false);
                return body.Transform(Ecs);
            }
        }

        // A body for each component of the wall's style, in the wall's coordinates.
        public void GetComponentBodies(ref BodyCollection bodies, bool addCustom, bool subtractOpenings, bool addInterferences, bool useCleanup, bool useCache, bool mergeComponents, bool withHatches)
        {
            foreach (var component in Components())
                bodies.Add(BandBody(component.Item2, component.Item3));
        }

        public void GetLocalExtents(ref BoundBlock3d extents)
        {
            Body body;
            GetShrinkWrapBody(out body, false, false, false, false, false);
            var interval = body.Interval;
            if (interval.Count == 2)
                extents.Set(interval[0], interval[1]);
        }

        // The openings, doors, windows and window assemblies of the owner block that are anchored to the wall.
        public ObjectIdCollection GetAnchoredObjectsFor(bool recursive)
        {
            var ids = new ObjectIdCollection();
            var owner = OwnerId.IsNull ? null : OwnerId.GetObject(OpenMode.ForRead) as BlockTableRecord;
            if (owner != null)
                foreach (ObjectId id in owner)
                {
                    var filler = id.GetObject(OpenMode.ForRead);
                    if (filler is OpeningBase && ((OpeningBase)filler).AnchorWallId == ObjectId
                        || filler is WindowAssembly && ((WindowAssembly)filler).AnchorWallId == ObjectId)
                        ids.Add(id);
                }
            return ids;
        }

        // The plan section at the cut height: a profile for each component, in the wall's coordinates.
        public WallPlanSection GetWallPlanSection(double cutPlaneHeight, double cleanupCutPlaneHeight, bool getRawProfile, bool considerFill, bool explodeBlocks,
            bool considerHiddenComponents, bool tryReuseResult, bool breakAtOpenings, bool returnOpeningProfiles, bool getDualProfile, bool considerRoofProfileParts,
            bool considerFloorProfileParts = true)
        {
            var cutHeight = cutPlaneHeight;
            var section = new WallPlanSection();
            if (cutHeight < 0 || cutHeight > BaseHeight)
                return section;
            // A profile a component, by its index in the style's components.
            var index = 0;
            foreach (var component in Components())
            {
                var profile = new Profile();
                profile.AddRing(new Ring(new Point2dCollection(Band(component.Item2, component.Item3).ToArray())));
                profile.ConsistentlyOrientRings();
                section.WallPlanSectionProfiles.Add(new WallPlanSectionProfile(profile, index++));
            }
            return section;
        }

        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            StartPoint = StartPoint.TransformBy(transform);
            MidPoint = MidPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }

        // The base line or arc, in the wall's coordinates or (when world is true) in the drawing's.
        public Curve3d BaseCurve(bool world)
        {
            Curve3d curve = WallGeometryType == WallType.LineWall ? (Curve3d)new LineSegment3d(StartPoint, EndPoint) : new CircularArc3d(StartPoint, MidPoint, EndPoint);
            return world ? curve : (Curve3d)curve.TransformBy(Ecs.Inverse());
        }
    }

    #endregion

    #region Openings, doors and windows

    // The anchoring of an object along one axis of the wall: its distance from the anchor point.
    public class AnchorAxis
    {
        public double OffsetDistance { get; set; }
    }

    // Places an object in a wall: the flips and the anchoring of each axis.
    public class AnchorEntityToWall
    {
        public bool FlipX { get; set; }

        public bool FlipY { get; set; }

        public bool FlipZ { get; set; }

        public AnchorAxis AnchorX { get; } = new AnchorAxis();

        public AnchorAxis AnchorY { get; } = new AnchorAxis();

        public AnchorAxis AnchorZ { get; } = new AnchorAxis();

        // The wall the object is anchored to.
        public ObjectId WallId { get; set; }
    }

    // An object that sits in a wall: an opening, a door or a window, anchored to its wall.
    public abstract class OpeningBase : Geo
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double RoughWidth { get; set; }

        public double RoughHeight { get; set; }

        public bool StoringRoughDimensions { get; set; }

        public double OpenPercent { get; set; }

        public AnchorEntityToWall Anchor { get; private set; } = new AnchorEntityToWall();

        // The wall the filler is anchored to, kept in the drawing.
        public ObjectId AnchorWallId { get; set; }

        public void UpdateFromAnchor(AnchorEntityToWall anchor)
        {
            Anchor = anchor;
            AnchorWallId = anchor.WallId;
        }

        // A box of the object's width and height through the wall it stands in: its origin is the
        // bottom left corner on the wall's base line, its X axis along the wall; a door or window
        // stands in the middle of its rough opening.
        internal override Body ModelBody
        {
            get
            {
                var wall = AnchorWallId.IsNull ? null : AnchorWallId.GetObject(OpenMode.ForRead) as Wall;
                if (wall == null)
                    return new Body();
                double left = Math.Max(0, RoughWidth - Width) / 2, right = left + Width, side = wall.InstanceWidth / 2;
                return SlabBase.Prism(new[] { new Point2d(left, -side), new Point2d(right, -side), new Point2d(right, side), new Point2d(left, side) }, Height).Transform(GeoEcs);
            }
        }
    }

    // A door or a window: an object that fills an opening.
    public abstract class OpenFiller : OpeningBase
    {
    }

    public class Opening : OpeningBase
    {
        public OpenShapeType OpenShape { get; set; }
    }

    public class Door : OpenFiller
    {
        // The width inside the frame, and the width of the first leaf of a door of unequal leaves.
        public double InnerWidth { get; set; }

        public double LeafWidth { get; set; }

        public double OverallWidth => RoughWidth > 0 ? RoughWidth : Width;

        public double OverallHeight => RoughHeight > 0 ? RoughHeight : Height;
    }

    public class Window : OpenFiller
    {
        public bool CornerWindowFlag { get; set; }

        public bool CornerWindowIsAtStart { get; set; }

        public double CornerWindowAngle { get; set; }

        public double CornerWindowWidth1 { get; set; }

        public double CornerWindowWidth2 { get; set; }

        public CornerWindowMeasureType CornerWindowMeasureType { get; set; }
    }

    // A door or window style's materials, by component id.
    public abstract class OpeningStyle : DictionaryRecord
    {
        public ObjectId CustomShapeId { get; set; }

        public double FrameWidth { get; set; }

        public double FrameDepth { get; set; }

        public double GlassThickness { get; set; }

        public bool UseDepthOfWall { get; set; }

        public Dictionary<int, ObjectId> MaterialIds { get; } = new Dictionary<int, ObjectId>();

        // The materials in the drawing: component id and material.
        internal TextLines MaterialLines
        {
            get { return new TextLines(() => MaterialIds.Select(m => TextLines.Join(m.Key, m.Value)), f => MaterialIds[(int)TextLines.Number(f, 0)] = TextLines.Id(this, f, 1)); }
            set { }
        }

        public ObjectId GetMaterialId(int componentId)
        {
            ObjectId id;
            return MaterialIds.TryGetValue(componentId, out id) ? id : ObjectId.Null;
        }
    }

    public class DoorStyle : OpeningStyle
    {
        public DoorType DoorType { get; set; }

        public OpenShapeType DoorShape { get; set; }

        public double DoorThickness { get; set; }

        public double StopWidth { get; set; }

        public double StopDepth { get; set; }

        public int NumberOfLeaves { get; set; }

        public int DoorPanels { get; set; }
    }

    public class WindowStyle : OpeningStyle
    {
        public WindowType WindowType { get; set; }

        public OpenShapeType WindowShape { get; set; }

        public double SashWidth { get; set; }

        public double SashDepth { get; set; }
    }

    #endregion

    #region Slabs and roofs

    // Where a slab style's component lies through the slab.
    public class SlabStyleComponentPosition
    {
        public ComponentPositionValue Offset { get; } = new ComponentPositionValue();

        public ComponentPositionValue Thickness { get; } = new ComponentPositionValue();

        public bool DependsOnSlabInstanceThickness => Thickness.UseInstanceValue || Offset.UseInstanceValue;

        public double GetOffset(double slabThickness)
        {
            return Offset.CalculateActualValue(slabThickness);
        }

        public double GetThickness(double slabThickness)
        {
            return Thickness.CalculateActualValue(slabThickness);
        }

        public void SetFixedOffset(double offset)
        {
            Offset.SetFixed(offset);
        }

        public void SetFixedThickness(double thickness)
        {
            Thickness.SetFixed(thickness);
        }
    }

    public class SlabStyleComponent : ImpObject
    {
        public short ComponentId { get; set; }

        public short Id
        {
            get { return ComponentId; }
            set { ComponentId = value; }
        }

        public string Name { get; set; }

        public ObjectId MaterialId { get; set; }

        public SlabStyleComponentPosition Position { get; set; } = new SlabStyleComponentPosition();
    }

    public class SlabStyleComponentCollection : List<SlabStyleComponent>
    {
    }

    public class SlabStyle : DictionaryRecord
    {
        public SlabStyleComponentCollection Components { get; } = new SlabStyleComponentCollection();

        // The components in the drawing: id, name, material, thickness and offset (value and
        // whether the slab's thickness counts).
        internal TextLines ComponentLines
        {
            get
            {
                return new TextLines(() => Components.Select(c => TextLines.Join(c.ComponentId, c.Name, c.MaterialId, c.Position.Thickness.BaseValue,
                    c.Position.Thickness.UseInstanceValue, c.Position.Offset.BaseValue, c.Position.Offset.UseInstanceValue)), f =>
                {
                    var c = new SlabStyleComponent { ComponentId = (short)TextLines.Number(f, 0), Name = TextLines.Field(f, 1), MaterialId = TextLines.Id(this, f, 2) };
                    c.Position.Thickness.BaseValue = TextLines.Number(f, 3);
                    c.Position.Thickness.UseInstanceValue = TextLines.Field(f, 4) == "True";
                    c.Position.Offset.BaseValue = TextLines.Number(f, 5);
                    c.Position.Offset.UseInstanceValue = TextLines.Field(f, 6) == "True";
                    Components.Add(c);
                });
            }
            set
            {
            }
        }

        public ObjectId ShrinkwrapBodyMaterialId { get; set; }

        // The standard style: one component as thick as the slab.
        public override void SetToStandard(Database db)
        {
            Components.Clear();
            var component = new SlabStyleComponent { ComponentId = 1, Name = "Unnamed" };
            component.Position.Thickness.UseInstanceValue = true;
            Components.Add(component);
        }
    }

    public class RoofSlabStyle : SlabStyle
    {
    }

    public class SlabEdgeStyle : DictionaryRecord
    {
        public bool HasFascia { get; set; }

        public bool HasSoffit { get; set; }

        public ObjectId FasciaMaterialId { get; set; }

        public ObjectId SoffitMaterialId { get; set; }
    }

    // An edge of a slab's face: its style, its overhang and its cut.
    public class SlabEdge
    {
        public ObjectId StyleId { get; set; }

        public double Offset { get; set; }

        public double Angle { get; set; }

        public bool IsPlumbCut { get; set; }
    }

    // A loop of a slab's face (outline or hole) made of a ring.
    public class SlabLoop
    {
        public SlabLoop(Ring ring)
        {
            Ring = ring;
        }

        // A loop of the given lines and circular arcs.
        public SlabLoop(Curve2dCollection curves)
        {
            Ring = new Ring();
            foreach (var curve in curves)
                Ring.AddSegment(new Segment2d(curve), true);
        }

        public Ring Ring { get; }

        public int Id { get; set; }
    }

    // The face of a slab: its loops and an edge for each segment of them.
    public class SlabFace : ImpObject
    {
        private readonly List<SlabLoop> m_loops = new List<SlabLoop>();
        private readonly List<SlabEdge> m_edges = new List<SlabEdge>();

        public int NewLoopId => m_loops.Count == 0 ? 1 : m_loops.Max(l => l.Id) + 1;

        public IList<SlabLoop> Loops => m_loops;

        public int EdgeCount => m_edges.Count;

        // The edges read back from a drawing so far.
        internal int EdgesRead { get; set; }

        public void AddLoop(SlabLoop loop)
        {
            if (loop.Id == 0 || m_loops.Any(l => l.Id == loop.Id))
                loop.Id = NewLoopId;
            m_loops.Add(loop);
            for (var i = 0; i < loop.Ring.SegmentCount; i++)
                m_edges.Add(new SlabEdge());
        }

        public SlabEdge EdgeAt(int index)
        {
            return m_edges[index];
        }

        // The face as a profile: the first loop is its outline, the others its holes.
        public Profile GetProfile()
        {
            var profile = new Profile();
            for (var i = 0; i < m_loops.Count; i++)
            {
                var ring = m_loops[i].Ring.Clone();
                ring.IsVoid = i > 0;
                profile.AddRing(ring);
            }
            profile.ConsistentlyOrientRings();
            return profile;
        }
    }

    public class SlabInterference
    {
        public ObjectId EntityId { get; set; }
    }

    public class SlabInterferenceCollection : List<SlabInterference>
    {
    }

    // A body added to, subtracted from or replacing a slab, taken from a mass element.
    public class SlabCustomGeometryBody : ImpObject
    {
        public string Description { get; set; }

        public int ComponentId { get; set; }

        public SlabCustomGeometryOperationType OperationType { get; set; }

        public Body Body { get; set; } = new Body();

        public void SetBodyFromMassElement(MassElement massElement, Matrix3d transform)
        {
            Body = massElement.Body.Copy().Transform(massElement.GeoEcs).Transform(transform);
        }
    }

    public class SlabCustomGeometryCollection : List<SlabCustomGeometryBody>
    {
    }

    // A slab or roof slab: a face extruded by a thickness, with its edges and custom bodies.
    public abstract class SlabBase : Geo
    {
        public double BaseThickness { get; set; }

        public double Slope { get; set; }

        public SlabFace Face { get; private set; } = new SlabFace();

        // The face in the drawing: a line for each loop (its ring as profile text), then one for each edge.
        internal TextLines FaceLines
        {
            get
            {
                return new TextLines(() => Face.Loops.Select(l => "L\t" + ProfileText.Write(RingProfile(l.Ring)))
                    .Concat(Enumerable.Range(0, Face.EdgeCount).Select(i => Face.EdgeAt(i)).Select(e => TextLines.Join("E", e.StyleId, e.Offset, e.Angle, e.IsPlumbCut))), f =>
                {
                    if (f[0] == "L")
                    {
                        Face.AddLoop(new SlabLoop(ProfileText.Read(TextLines.Field(f, 1)).Ring(0)));
                        return;
                    }
                    var edge = Face.EdgeAt(Face.EdgesRead++);
                    edge.StyleId = TextLines.Id(this, f, 1);
                    edge.Offset = TextLines.Number(f, 2);
                    edge.Angle = TextLines.Number(f, 3);
                    edge.IsPlumbCut = TextLines.Field(f, 4) == "True";
                });
            }
            set { }
        }

        private static Profile RingProfile(Ring ring)
        {
            var profile = new Profile();
            profile.AddRing(ring);
            return profile;
        }

        public Point3d BaseStart { get; private set; }

        public Point3d BaseEnd { get; private set; } = new Point3d(1, 0, 0);

        public Vector3d BaseNormal { get; private set; } = Vector3d.ZAxis;

        // The base line of the slab: where its slope starts and the direction it rises.
        public void SetBaseCurve(Point3d start, Point3d end, Vector3d normal)
        {
            BaseStart = start;
            BaseEnd = end;
            BaseNormal = normal;
        }

        public SlabFace OffsetFace => Face;

        public SlabFace OffsetTrueCurveFace => Face;

        public SlabCustomGeometryCollection CustomGeometries { get; } = new SlabCustomGeometryCollection();

        // The custom bodies in the drawing, as for walls.
        internal TextLines CustomGeometryLines
        {
            get
            {
                return new TextLines(() => CustomGeometries.SelectMany(g => new[] { TextLines.Join("G", g.Description, g.ComponentId, g.OperationType) }
                    .Concat(g.Body.ToLines().Select(l => "B\t" + l))), f =>
                {
                    if (f[0] == "G")
                        CustomGeometries.Add(new SlabCustomGeometryBody { Description = TextLines.Field(f, 1), ComponentId = (int)TextLines.Number(f, 2),
                            OperationType = (SlabCustomGeometryOperationType)Enum.Parse(typeof(SlabCustomGeometryOperationType), TextLines.Field(f, 3)) });
                    else
                        CustomGeometries[CustomGeometries.Count - 1].Body.AddLine(TextLines.Field(f, 1));
                });
            }
            set { }
        }

        public SlabInterferenceCollection Interferences { get; } = new SlabInterferenceCollection();

        public BodyCollection FasciaBodies { get; } = new BodyCollection();

        public BodyCollection SoffitBodies { get; } = new BodyCollection();

        public void SetBaseFaceEcs(SlabFace face)
        {
            Face = face;
        }

        public void SetBaseFaceEcs(SlabFace face, Matrix3d ecs)
        {
            Face = face;
            EcsMatrix = ecs;
        }

        // The outline of the slab: its face extruded by the thickness, in the slab's coordinates.
        public Body GetShrinkWrapBody(bool addCustom, bool addFascia, bool addSoffit, bool subtractInterferences, bool useCache)
        {
            var body = Prism(Face.Loops.Select(l => l.Ring), BaseThickness);
            if (addCustom)
                foreach (var custom in CustomGeometries)
                    body = custom.OperationType == SlabCustomGeometryOperationType.Subtractive ? body.BooleanOperation(custom.Body, BooleanOperatorType.BoolSubtract) : body.Combine(custom.Body);
            return body;
        }

        internal override Body ModelBody => GetShrinkWrapBody(true, true, true, true, false).Transform(Ecs);

        // The solid rings extruded by the height.
        internal static Body Prism(IEnumerable<Ring> rings, double height)
        {
            var body = new Body();
            foreach (var ring in rings.Where(r => !r.IsVoid))
            {
                var outline = ring.Segments.SelectMany(segment => segment.Samples(false)).ToList();
                if (ring.Area < 0)
                    outline.Reverse();
                body = body.Combine(Prism(outline, height));
            }
            return body;
        }

        internal static Body Prism(IList<Point2d> outline, double height)
        {
            var faces = new List<IEnumerable<Point3d>>();
            faces.Add(outline.Reverse().Select(p => new Point3d(p.X, p.Y, 0)));
            faces.Add(outline.Select(p => new Point3d(p.X, p.Y, height)));
            for (var i = 0; i < outline.Count; i++)
            {
                Point2d a = outline[i], b = outline[(i + 1) % outline.Count];
                faces.Add(new[] { new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0), new Point3d(b.X, b.Y, height), new Point3d(a.X, a.Y, height) });
            }
            return new Body(faces);
        }
    }

    public class Slab : SlabBase
    {
    }

    public class RoofSlab : SlabBase
    {
        // A roof slab of the standard roof slab style.
        public override void SetToStandard(Database db)
        {
            StyleId = DictionaryRoofSlabStyle.GetStandardStyle(db);
        }
    }

    public class Roof : Geo
    {
    }

    #endregion

    #region Spaces and zones

    public class SpaceSurface
    {
        // What made the surface: an AttributeId for a surface of a bounding object.
        public object Attribute { get; set; }

        public ObjectId BoundingObjectId { get; set; }

        public ObjectIdCollection BoundingOpenings { get; } = new ObjectIdCollection();
    }

    public class SpaceSurfaceFreeForm : SpaceSurface
    {
        public bool InternalOrExternalBoundary { get; set; }

        public List<Plane> BoundedPlanes { get; } = new List<Plane>();
    }

    public class SpaceSurfaceCollection : List<SpaceSurface>
    {
    }

    public class Space : Geo
    {
        public SpaceGeometryType GeometryType { get; set; }

        public bool Associative { get; set; }

        public SpaceSurfaceCollection Surfaces { get; } = new SpaceSurfaceCollection();

        public List<SpaceSurfaceFreeForm> SurfacesFreeForm { get; } = new List<SpaceSurfaceFreeForm>();

        // The base profile, as profile text, and the height of the space.
        internal string ProfileData { get; set; }

        internal double Height { get; set; }

        // The base profile extruded by the height, in the drawing's coordinates.
        internal override Body ModelBody => SlabBase.Prism(ProfileText.Read(ProfileData).Rings, Height).Transform(GeoEcs);

        public ObjectIdCollection FindSurfaceBoundingOpenings(SpaceSurface surface)
        {
            return surface.BoundingOpenings;
        }

        public ObjectIdCollection FindSurfaceFreeFormBoundingOpenings(SpaceSurfaceFreeForm surface)
        {
            return surface.BoundingOpenings;
        }
    }

    // A group of spaces and of other zones.
    public class Zone : Geo
    {
        public string Name { get; set; }

        public ObjectIdCollection Spaces { get; internal set; } = new ObjectIdCollection();

        public ObjectIdCollection Zones { get; internal set; } = new ObjectIdCollection();
    }

    #endregion

    #region Stairs and railings

    public class StairComponentDefinition
    {
        public string Name { get; set; }
    }

    public class StairStringerComponentDefinition : StairComponentDefinition
    {
        public StairStringerType Type { get; set; }
    }

    public class StairComponentDefinitionCollection : List<StairComponentDefinition>
    {
    }

    public class StairStyle : DictionaryRecord
    {
        public StairStyleFlags Flags { get; set; }

        public StairComponentDefinitionCollection ComponentDefinitions { get; } = new StairComponentDefinitionCollection();
    }

    public class Stair : Geo
    {
    }

    public class Railing : Geo
    {
    }

    #endregion
}
