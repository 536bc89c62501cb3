// Stand-in for the IFC framework's type objects (Autodesk.Aec.Ifc.FrameWork): the styles of walls,
// slabs, doors, windows and the other element types, with their shared representation maps,
// door and window panels and frames, wall components and the connections between walls.
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Styles
    /// A type object (IfcTypeProduct): the shared data and representation maps of its occurrences.
    public abstract class FwStyleBase : FwObjectBase
    {
        protected FwStyleBase() { }
        protected FwStyleBase(ref string name) : base(null, name) { }

        public string ApplicableOccurrence { get; set; }
        public string ElementType { get; set; }
        public string Tag { get; set; }
        public string KeyNote { get; set; }
        public bool IsBoundaryForAutomaticSpaces { get; set; }
        public IList<FwRepresentationMap> RepresentationMaps { get; } = new List<FwRepresentationMap>();

        public void AddRepresentationMap(FwRepresentationMap map) { RepresentationMaps.Add(map); }

        /// A handle on the style as it stands in the model (generated there if it is not yet).
        public FwStyleHandle CreateFwHandle()
        {
            if (GetOdIfcLineNumber() == 0)
                Generate();
            return new FwStyleHandle(this);
        }
    }

    /// Refers to a style already generated into the model: same name and line number.
    public class FwStyleHandle : FwStyleBase
    {
        public FwStyleHandle(FwStyleBase style)
        {
            Target = style is FwStyleHandle ? ((FwStyleHandle)style).Target : style;
            GlobalId = style.GlobalId; Name = style.Name; Description = style.Description;
            SetOdIfcLineNumber(style.GetOdIfcLineNumber());
        }

        public FwStyleBase Target { get; private set; }
        public override void Generate() { Target.Generate(); SetOdIfcLineNumber(Target.GetOdIfcLineNumber()); }
        public override string GetOdIfcClassName() { return Target.GetOdIfcClassName(); }
    }

    /// Stands for "no style".
    public class FwStyleNull : FwStyleBase
    {
        public override void Generate() { }
    }

    public class FwWallStyle : FwStyleBase
    {
        public FwWallStyle(ref string name) : base(ref name) { }

        public FwMaterialSelect LayeredComponents { get; set; }
    }

    public class FwSlabStyle : FwStyleBase
    {
        public FwSlabStyle(ref string name, ref enumSlabType slabType) : base(ref name) { SlabType = slabType; }

        public enumSlabType SlabType { get; set; }
        public FwMaterialSelect LayerList { get; set; }
    }

    public class FwDoorStyle : FwStyleBase
    {
        public FwDoorStyle(ref string name) : base(ref name) { }

        public FwDoorStyle(ref string name, ref enumDoorOperationType operationType, ref enumDoorConstructionType constructionType,
            ref FwFrameDoor frame, ref IList<FwDoorPanel> panels) : base(ref name)
        {
            OperationType = operationType; ConstructionType = constructionType; DoorFrame = frame; DoorPanels = panels;
        }

        public enumDoorOperationType OperationType { get; set; }
        public enumDoorConstructionType ConstructionType { get; set; }
        public FwFrameDoor DoorFrame { get; set; }
        public IList<FwDoorPanel> DoorPanels { get; set; } = new List<FwDoorPanel>();
        public bool ParameterTakesPrecedence { get; set; }
        public bool Sizeable { get; set; }
        public bool AdjustToWallWidth { get; set; }
        public double DoorThickness { get; set; }
        public double GlassThickness { get; set; }
        public double StopDepth { get; set; }
        public double StopWidth { get; set; }
    }

    public class FwWindowStyle : FwStyleBase
    {
        public FwWindowStyle(ref string name) : base(ref name) { }

        public FwWindowStyle(ref string name, ref enumWindowOperationType operationType, ref enumWindowConstructionType constructionType,
            ref FwFrameWindow frame, ref IList<FwWindowPanel> panels) : base(ref name)
        {
            OperationType = operationType; ConstructionType = constructionType; WindowFrame = frame; WindowPanels = panels;
        }

        public enumWindowOperationType OperationType { get; set; }
        public enumWindowConstructionType ConstructionType { get; set; }
        public FwFrameWindow WindowFrame { get; set; }
        public IList<FwWindowPanel> WindowPanels { get; set; } = new List<FwWindowPanel>();
        public bool ParameterTakesPrecedence { get; set; }
        public bool Sizeable { get; set; }
        public bool AdjustToWallWidth { get; set; }
        public double GlassThickness { get; set; }
        public double SashDepth { get; set; }
        public double SashWidth { get; set; }
    }

    public class FwCurtainWallStyle : FwStyleBase
    {
        public FwCurtainWallStyle(ref string name) : base(ref name) { }

        public enumCurtainWallType CurtainWallType { get; set; }
    }

    public class FwCoveringStyle : FwStyleBase
    {
        public FwCoveringStyle(ref string name) : base(ref name) { }

        public enumCoveringType CoveringType { get; set; }
    }

    public class FwPlateStyle : FwStyleBase
    {
        public FwPlateStyle(ref string name) : base(ref name) { }

        public enumPlateType PlateType { get; set; }
    }

    public class FwRailingStyle : FwStyleBase
    {
        public FwRailingStyle(ref string name) : base(ref name) { }
    }

    public class FwProxyStyle : FwStyleBase
    {
        public FwProxyStyle(ref string name) : base(ref name) { }

        public enumBuildingElementProxyType ProxyType { get; set; }
    }

    public class FwProxyElementStyle : FwStyleBase
    {
        public FwProxyElementStyle(ref string name) : base(ref name) { }

        public enumGenericElementType GenericElementType { get; set; }
    }

    public class FwTransportElementStyle : FwStyleBase
    {
        public FwTransportElementStyle(ref string name) : base(ref name) { }

        public enumTransportElementType TransElemType { get; set; }
    }
    #endregion

    #region Door and window parts
    public class FwDoorPanel : FwEntity
    {
        public FwDoorPanel(ref enumDoorPanelOperationType operationType, ref enumDoorPanelPositionType positionType)
        {
            OperationType = operationType; PositionType = positionType;
        }

        public enumDoorPanelOperationType OperationType { get; set; }
        public enumDoorPanelPositionType PositionType { get; set; }
        public double Depth { get; set; }
        /// Share of the door's width, 0 to 1.
        public double Width { get; set; }
    }

    public class FwWindowPanel : FwEntity
    {
        public FwWindowPanel(ref enumWindowPanelOperationType operationType, ref enumWindowPanelPositionType positionType)
        {
            OperationType = operationType; PositionType = positionType;
        }

        public enumWindowPanelOperationType OperationType { get; set; }
        public enumWindowPanelPositionType PositionType { get; set; }
        public double Depth { get; set; }
        public double Width { get; set; }
    }

    public class FwFrameDoor : FwEntity
    {
        public double Depth { get; set; }
        public double Width { get; set; }
    }

    public class FwFrameWindow : FwEntity
    {
        public double Depth { get; set; }
        public double Width { get; set; }
    }
    #endregion

    #region Wall parts
    /// A layer of a wall: its material, thickness, offset from the edge and cleanup priority.
    public class FwWallComponent : FwMaterialLayer
    {
        public FwWallComponent(ref FwMaterial material) : base(material) { }

        public double EdgeOffset { get; set; }
        public int Priority { get; set; }
    }

    /// How a wall of the drawing joins another one.
    public class FwWallConnection
    {
        public FwWallConnection(ObjectId referingWallId, ObjectId referedWallId, enumWallConnectionType referingType, enumWallConnectionType referedType)
        {
            this.referingWallId = referingWallId; this.referedWallId = referedWallId; this.referingType = referingType; this.referedType = referedType;
        }

        public ObjectId referingWallId { get; private set; }
        public ObjectId referedWallId { get; private set; }
        public enumWallConnectionType referingType { get; private set; }
        public enumWallConnectionType referedType { get; private set; }

        /// The same two walls joined the same way, seen from either wall.
        public bool IsSameConnection(FwWallConnection other)
        {
            return other != null && ((referingWallId == other.referingWallId && referedWallId == other.referedWallId && referingType == other.referingType && referedType == other.referedType)
                || (referingWallId == other.referedWallId && referedWallId == other.referingWallId && referingType == other.referedType && referedType == other.referingType));
        }
    }

    /// A connection of a wall of the model to another wall, by line number.
    public class WallConnection
    {
        public WallConnection(ulong odConnectedWallLineNumber, enumWallConnectionType type, enumWallConnectionType connectedWallType)
        {
            this.odConnectedWallLineNumber = odConnectedWallLineNumber; this.type = type; this.connectedWallType = connectedWallType;
        }

        public ulong odConnectedWallLineNumber { get; private set; }
        public enumWallConnectionType type { get; private set; }
        public enumWallConnectionType connectedWallType { get; private set; }
    }
    #endregion
}
