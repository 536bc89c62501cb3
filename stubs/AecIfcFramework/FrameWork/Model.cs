// Stand-in for the IFC framework's model objects (Autodesk.Aec.Ifc.FrameWork): every IFC entity
// instance (FwEntity) gets a line number when it is generated into the model that FwConfigurator
// keeps; rooted objects carry their GUID, name, property sets and aggregation; products their
// placement, representations, layer, material and style; spatial elements and the project hold
// their decomposition, so that a writer can walk the model from the project down.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Entities
    /// An instance of an IFC entity: it has a line number (its STEP id) once generated into the model.
    public abstract class FwEntity
    {
        private ulong m_lineNumber;

        public ulong GetOdIfcLineNumber() { return m_lineNumber; }
        public ulong GetStepID() { return m_lineNumber; }
        internal void SetOdIfcLineNumber(ulong lineNumber) { m_lineNumber = lineNumber; }

        /// The IFC class of the entity, e.g. IfcWall for FwWall (IfcDistributionElement for FwDistributionElementBase).
        public virtual string GetOdIfcClassName()
        {
            string name = GetType().Name.Substring(2);
            return "Ifc" + (name.EndsWith("Base", StringComparison.Ordinal) ? name.Substring(0, name.Length - 4) : name);
        }

        /// Writes the entity into the model (once); it gets its line number there.
        public virtual void Generate() { FwConfigurator.GetInstance().AddToModel(this); }

        /// Reads the entity back from the model: takes the attributes of the instance that stands
        /// there under the same line number.
        public virtual void Retrieve()
        {
            FwEntity stored = FwConfigurator.GetInstance().GetEntity(m_lineNumber);
            if (stored == null || ReferenceEquals(stored, this) || !GetType().IsInstanceOfType(stored))
                return;
            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(this, p.GetValue(stored));
            }
        }
    }

    /// An object with identity (IfcRoot / IfcObject): GUID, name, description, object type,
    /// property sets, classifications and the objects aggregated under it.
    public abstract class FwObjectBase : FwEntity, IDisposable
    {
        private FwObjectBase m_aggregationParent;

        protected FwObjectBase() : this(null, null) { }

        protected FwObjectBase(string globalId, string name)
        {
            GlobalId = string.IsNullOrEmpty(globalId) ? FwUtils.GenerateGUID() : globalId;
            Name = name;
        }

        public string GlobalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ObjectType { get; set; }
        public FwPropertySet PropertySets { get; set; } = new FwPropertySet();
        public IList<FwClassificationReference> ClassificationRefs { get; } = new List<FwClassificationReference>();
        public IList<FwObjectBase> AggregationChildren { get; } = new List<FwObjectBase>();
        public FwStyleBase Style { get; set; }

        /// The object that this one is part of; setting it adds this object to its children.
        public FwObjectBase AggregationParent
        {
            get { return m_aggregationParent; }
            set
            {
                if (m_aggregationParent != null)
                    m_aggregationParent.AggregationChildren.Remove(this);
                m_aggregationParent = value;
                if (value != null && !value.AggregationChildren.Contains(this))
                    value.AggregationChildren.Add(this);
            }
        }

        // Releasing an object leaves the model as it is: only one not yet in the model leaves its
        // parent.
        public virtual void Dispose()
        {
            if (GetOdIfcLineNumber() == 0)
                AggregationParent = null;
        }
    }

    /// A product: placed, with shape representations, a layer, materials and presentation.
    public abstract class FwProductBase : FwObjectBase
    {
        private IList<FwRepresentation> m_generated;

        protected FwProductBase() { }
        protected FwProductBase(string globalId, string name) : base(globalId, name) { }

        public FwObjectPlacement Placement { get; set; }
        public IList<FwRepresentation> GeoRep { get; set; } = new List<FwRepresentation>();
        public FwLayer Layer { get; set; }
        public FwMaterialSelect MaterialComponents { get; set; }
        public FwGeneralPresentation ObjectPresentation { get; set; }
        public FwGeneralPresentation MaterialPresentation { get; set; }

        /// Its representations; once the plug-in has released them, those it was generated into the model with.
        public IList<FwRepresentation> Representations { get { return GeoRep != null && GeoRep.Count > 0 ? GeoRep : m_generated ?? new List<FwRepresentation>(); } }

        /// The representation named "Body".
        public FwRepresentation BodyRepresentation { get { return GetRepresentation("Body"); } }
        /// The representation named "Axis".
        public FwRepresentation AxisRepresentation { get { return GetRepresentation("Axis"); } }

        public bool HasMaterial() { return MaterialComponents != null; }

        public override void Generate()
        {
            base.Generate();
            if (GeoRep != null && GeoRep.Count > 0)
                m_generated = GeoRep.ToList();
        }

        public FwRepresentation GetRepresentation(string identifier)
        {
            return Representations.FirstOrDefault(r => string.Equals(r.RepresentationIdentifier, identifier, StringComparison.OrdinalIgnoreCase));
        }

        /// Adds a geometry to the body representation, making that representation if there is none.
        public void BodyRepresentationAdd(FwGeometry geometry)
        {
            FwRepresentation body = BodyRepresentation;
            if (body == null)
            {
                body = new FwRepresentation("Body");
                GeoRep.Add(body);
            }
            body.GeometryList.Add(geometry);
        }
    }

    /// An element of the building, contained in a spatial element, with its openings.
    public class FwElementBase : FwProductBase
    {
        public FwElementBase(ref string globalId, ref string name) : base(globalId, name) { }

        public FwSpatialElementBase Container { get; set; }
        public string Tag { get; set; }
        public IList<FwOpening> OpeningVoids { get; } = new List<FwOpening>();

        public void AddOpening(FwOpening opening)
        {
            if (!OpeningVoids.Contains(opening))
                OpeningVoids.Add(opening);
            opening.VoidedElement = this;
        }
    }

    public class FwBuildingElementBase : FwElementBase
    {
        public FwBuildingElementBase(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }
    #endregion

    #region Project and spatial structure
    /// The context of the objects of a file: its long name and units.
    public abstract class FwContext : FwObjectBase
    {
        protected FwContext(string globalId, string name) : base(globalId, name) { }

        public string Longname { get; set; }
        public IList<FwUnit> Units { get; set; }
    }

    public class FwProject : FwContext
    {
        public FwProject(ref string globalId, ref string name, ref IList<FwUnit> units) : base(globalId, name) { Units = units; }

        /// The sites (and other spatial elements) directly under the project.
        public IList<FwSpatialElementBase> SpatialElements { get { return AggregationChildren.OfType<FwSpatialElementBase>().ToList(); } }
    }

    public abstract class FwSpatialElementBase : FwProductBase
    {
        protected FwSpatialElementBase(ref string globalId, ref string name, ref FwPlacement placement) : base(globalId, name) { Placement = placement; }
        protected FwSpatialElementBase(ref string globalId, ref string name) : base(globalId, name) { }

        public string LongName { get; set; }
        public enumCompositionType CompositionType { get; set; } = enumCompositionType.ELEMENT;
        /// The elements contained in this spatial element.
        public IList<FwElementBase> ContainedElements { get { return FwConfigurator.GetInstance().Entities.OfType<FwElementBase>().Where(e => e.Container == this).ToList(); } }
    }

    public class FwSite : FwSpatialElementBase
    {
        public FwSite(ref string globalId, ref string name, ref FwPlacement placement) : base(ref globalId, ref name, ref placement) { }

        public string LandTitle { get; set; }
        public double ReferenceElevation { get; set; }
        /// Degrees, minutes, seconds (and millionths) of the latitude and longitude.
        public int[] Latitude { get; set; }
        public int[] Longitude { get; set; }
        public bool HasGeographicLocation { get { return Latitude != null && Latitude.Length > 0 && Longitude != null && Longitude.Length > 0; } }
        public IList<FwBuilding> Buildings { get { return AggregationChildren.OfType<FwBuilding>().ToList(); } }
    }

    public class FwBuilding : FwSpatialElementBase
    {
        public FwBuilding(ref string globalId, ref string name, ref FwPlacement placement) : base(ref globalId, ref name, ref placement) { }

        public FwPostalAddress Address { get; set; }
        public double ReferenceHeightElevation { get; set; }
        public double TerrainElevation { get; set; }
        public IList<FwElementQuantity> ElementQuantitySet { get; set; } = new List<FwElementQuantity>();
        public IList<FwBuildingStorey> BuildingStoreys { get { return AggregationChildren.OfType<FwBuildingStorey>().ToList(); } }
    }

    public class FwBuildingStorey : FwSpatialElementBase
    {
        public FwBuildingStorey(ref string globalId, ref string name, ref FwPlacement placement) : base(ref globalId, ref name, ref placement) { }

        public double Elevation { get; set; }
    }

    public class FwSpace : FwSpatialElementBase
    {
        public FwSpace(ref string globalId, ref string name, ref FwPlacement placement) : base(ref globalId, ref name, ref placement) { }

        /// A space placed later.
        public FwSpace(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    /// A group of spaces (IfcZone).
    public class FwZone : FwObjectBase
    {
        public FwZone(ref string globalId, ref string name) : base(globalId, name) { }
    }

    /// Someone who occupies spaces (IfcOccupant).
    public class FwOccupant : FwObjectBase
    {
        public FwOccupant(ref string globalId, ref string name) : base(globalId, name) { }

        public enumOccupantType OccupantType { get; set; }
        public string OrgnizationName { get; set; }
    }
    #endregion

    #region Building elements
    public class FwWall : FwBuildingElementBase
    {
        public FwWall(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public double WallThickness { get; set; }
        public double CleanUpRadius { get; set; }

        /// A wall of one straight axis, one material layer set and one extruded body (IfcWallStandardCase).
        public bool IsWallStandardCase()
        {
            return IsExportedAsWallStandardCase() && MaterialComponents != null && MaterialComponents.MaterialType == FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage;
        }

        /// A wall of the shape of a standard case, which the export then gives its layer set usage.
        public bool IsExportedAsWallStandardCase()
        {
            FwRepresentation body = BodyRepresentation;
            FwRepresentation axis = AxisRepresentation;
            return body != null && body.GeometryList.Count == 1 && body.GeometryList[0] is FwExtrudedAreaSolid
                && axis != null && axis.GeometryList.Count == 1 && axis.GeometryList[0] is FwPolyline;
        }

        /// The half-spaces and other solids that cut the body of the wall (the second operands of its boolean results).
        public IList<FwGeometry> IdentifyBodyModifierGeometry()
        {
            var result = new List<FwGeometry>();
            FwRepresentation body = BodyRepresentation;
            if (body == null)
                return result;
            foreach (FwGeometry geometry in body.GeometryList)
            {
                for (var csg = geometry as FwCSGSolid; csg != null; csg = csg.FirstOperand as FwCSGSolid)
                    result.Add(csg.SecondOperand);
            }
            return result;
        }
    }

    public class FwSlab : FwBuildingElementBase
    {
        public FwSlab(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public double BaseThickness { get; set; }
        public enumSlabInstanceType SlabInstanceType { get; set; }
    }

    public class FwRoofSlab : FwSlab
    {
        public FwRoofSlab(ref string globalId, ref string name) : base(ref globalId, ref name) { SlabInstanceType = enumSlabInstanceType.ROOF; }
        public override string GetOdIfcClassName() { return "IfcSlab"; }
    }

    public class FwRoof : FwBuildingElementBase
    {
        public FwRoof(ref string globalId, ref string name, ref enumRoofType shapeType) : base(ref globalId, ref name) { ShapeType = shapeType; }

        public enumRoofType ShapeType { get; set; }
        /// The slabs that make the roof.
        public IList<FwObjectBase> ComponentList { get { return AggregationChildren; } }
    }

    public class FwStair : FwBuildingElementBase
    {
        public FwStair(ref string globalId, ref string name, ref enumStairShapeType shapeType) : base(ref globalId, ref name) { ShapeType = shapeType; }

        public enumStairShapeType ShapeType { get; set; }
    }

    public class FwRamp : FwBuildingElementBase
    {
        public FwRamp(ref string globalId, ref string name, ref enumRampShapeType shapeType) : base(ref globalId, ref name) { ShapeType = shapeType; }

        public enumRampShapeType ShapeType { get; set; }
    }

    public class FwCurtainWall : FwBuildingElementBase
    {
        public FwCurtainWall(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwBeam : FwBuildingElementBase
    {
        public FwBeam(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwColumn : FwBuildingElementBase
    {
        public FwColumn(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwMember : FwBuildingElementBase
    {
        public FwMember(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwRailing : FwBuildingElementBase
    {
        public FwRailing(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwPlate : FwBuildingElementBase
    {
        public FwPlate(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwPile : FwBuildingElementBase
    {
        public FwPile(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumPileType PredefinedType { get; set; } = enumPileType.NOTDEFINED;
        public enumPileConstruction ConstructionTypeOpt { get; set; } = enumPileConstruction.NOTDEFINED;
    }

    public class FwFooting : FwBuildingElementBase
    {
        public FwFooting(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumFootingType PredefinedType { get; set; } = enumFootingType.NOTDEFINED;
    }

    public class FwCovering : FwBuildingElementBase
    {
        public FwCovering(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumCoveringType PredefinedTypeOpt { get; set; } = enumCoveringType.NOTDEFINED;
    }

    public class FwBuildingElementProxy : FwBuildingElementBase
    {
        public FwBuildingElementProxy(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumBuildingElementProxyType PredefinedType { get; set; } = enumBuildingElementProxyType.NOTDEFINED;
    }

    public class FwBuildingElementPart : FwBuildingElementBase
    {
        public FwBuildingElementPart(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    /// An opening or recess that voids an element and may be filled by a door or window.
    public class FwOpening : FwElementBase
    {
        public FwOpening(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public FwElementBase VoidedElement { get; internal set; }
        public IList<FwBuildingElementBase> ElementFills { get; } = new List<FwBuildingElementBase>();
        /// A recess does not go through the element.
        public bool Recess { get; set; }

        public bool IsRecess() { return Recess; }
        public override string GetOdIfcClassName() { return "IfcOpeningElement"; }

        public void AddFillin(FwBuildingElementBase filling)
        {
            if (!ElementFills.Contains(filling))
                ElementFills.Add(filling);
            var door = filling as FwDoor;
            if (door != null)
                door.Opening = this;
            var window = filling as FwWindow;
            if (window != null)
                window.Opening = this;
        }
    }

    public class FwVirtualElement : FwElementBase
    {
        public FwVirtualElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwDoor : FwBuildingElementBase
    {
        public FwDoor(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public double OverallHeight { get; set; }
        public double OverallWidth { get; set; }
        public double OpenPercent { get; set; }
        public FwOpening Opening { get; set; }
    }

    public class FwWindow : FwBuildingElementBase
    {
        public FwWindow(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public double OverallHeight { get; set; }
        public double OverallWidth { get; set; }
        public FwOpening Opening { get; set; }
        public bool CornerWindowFlag { get; set; }
        public bool CornerWindowIsAtStart { get; set; }
        public double CornerWindowAngle { get; set; }
        public double CornerWindowWidth1 { get; set; }
        public double CornerWindowWidth2 { get; set; }
        public enumCornerWindowMeasureType CornerWindowMeasureType { get; set; }
    }

    /// An object of an IFC class that the framework has no class of its own for.
    public class FwGenericObject : FwElementBase
    {
        public FwGenericObject(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    /// An element of one of the IFC classes that the plug-in exports without a class of its own.
    public class FwGenericElement : FwGenericObject
    {
        public FwGenericElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumGenericElementType ElementType { get; set; }
        public override string GetOdIfcClassName() { return "Ifc" + ElementType; }
    }

    public class FwElementAssembly : FwElementBase
    {
        public FwElementAssembly(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumElementAssemblyType PredefinedType { get; set; } = enumElementAssemblyType.NOTDEFINED;
        public enumAssemblyPlace AssemblyPlaceOpt { get; set; } = enumAssemblyPlace.NOTDEFINED;
    }

    public class FwFurnishingElement : FwElementBase
    {
        public FwFurnishingElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwTransportElement : FwElementBase
    {
        public FwTransportElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public enumTransportElementType PredefinedType { get; set; } = enumTransportElementType.NOTDEFINED;
        public int? CapacityByNumberOpt { get; set; }
        public double? CapacityByWeightOpt { get; set; }
    }

    public class FwDiscreteAccessory : FwElementBase
    {
        public FwDiscreteAccessory(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFastener : FwElementBase
    {
        public FwFastener(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwMechanicalFastener : FwElementBase
    {
        public FwMechanicalFastener(ref string globalId, ref string name) : base(ref globalId, ref name) { }

        public double? NominalDiameterOpt { get; set; }
        public double? NominalLengthOpt { get; set; }
    }

    public class FwDistributionElementBase : FwElementBase
    {
        public FwDistributionElementBase(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwDistributionFlowElement : FwDistributionElementBase
    {
        public FwDistributionFlowElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwDistributionControlElement : FwDistributionElementBase
    {
        public FwDistributionControlElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwDistributionChamberElement : FwDistributionFlowElement
    {
        public FwDistributionChamberElement(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwEnergyConversionDevice : FwDistributionFlowElement
    {
        public FwEnergyConversionDevice(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowController : FwDistributionFlowElement
    {
        public FwFlowController(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwElectricDistributionPoint : FwFlowController
    {
        public FwElectricDistributionPoint(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowFitting : FwDistributionFlowElement
    {
        public FwFlowFitting(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowMovingDevice : FwDistributionFlowElement
    {
        public FwFlowMovingDevice(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowSegment : FwDistributionFlowElement
    {
        public FwFlowSegment(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowStorageDevice : FwDistributionFlowElement
    {
        public FwFlowStorageDevice(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowTerminal : FwDistributionFlowElement
    {
        public FwFlowTerminal(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    public class FwFlowTreatmentDevice : FwDistributionFlowElement
    {
        public FwFlowTreatmentDevice(ref string globalId, ref string name) : base(ref globalId, ref name) { }
    }

    /// A grid of U and V axes.
    public class FwGrid : FwProductBase
    {
        public FwGrid(ref string globalId, ref string name, List<FwGridAxis> uAxes, List<FwGridAxis> vAxes) : base(globalId, name)
        {
            UAxes = uAxes; VAxes = vAxes;
        }

        public FwSpatialElementBase Container { get; set; }
        public List<FwGridAxis> UAxes { get; private set; }
        public List<FwGridAxis> VAxes { get; private set; }
    }

    public class FwGridAxis : FwEntity
    {
        public FwGridAxis(FwCurve axisCurve, FwGrid grid, enumGridAxisType axisType, bool sameSense)
        {
            AxisCurve = axisCurve; Grid = grid; AxisType = axisType; SameSense = sameSense;
        }

        public FwCurve AxisCurve { get; private set; }
        public FwGrid Grid { get; private set; }
        public enumGridAxisType AxisType { get; private set; }
        public bool SameSense { get; private set; }
        public string AxisTag { get; set; }
    }
    #endregion
}
