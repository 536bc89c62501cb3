// Stand-in for the IFC framework's enumerations (Autodesk.Aec.Ifc.FrameWork): the predefined types,
// operation types, geometry kinds and other choices that the model objects take.
namespace Autodesk.Aec.Ifc.FrameWork
{
    public enum enumAssemblyPlace { FACTORY, SITE, NOTDEFINED }
    public enum enumAxisType { U, V }
    public enum enumBuildingElementProxyType { USERDEFINED, NOTDEFINED, COMPLEX, ELEMENT, PARTIAL, PROVISIONFORVOID }
    public enum enumCSGOperator
    {
        Union, IFC_DIFFERENCE, Difference = IFC_DIFFERENCE, enumCSGOperatorDifference = IFC_DIFFERENCE,
        Subtract = IFC_DIFFERENCE, IFC_INTERSECTION
    }
    public enum enumCompositionType
    {
        Undefined, UNDEFINED = Undefined, None = Undefined, COMPLEX, Complex = COMPLEX, ELEMENT, Element = ELEMENT,
        PARTIAL, PartialElement = PARTIAL
    }
    public enum enumCornerWindowMeasureType { DIAGONAL, SEGMENTS, SIDE_LENGTH }
    public enum enumCoveringType
    {
        CEILING, FLOORING, CLADDING, ROOFING, INSULATION, MEMBRANE, SLEEVING, WRAPPING, USERDEFINED, MOLDING,
        SKIRTINGBOARD, NOTDEFINED
    }
    public enum enumCurtainWallType { kNotDefined, kUserDefined }
    public enum enumDirectionSense { POSITIVE, directionPos = POSITIVE, NEGATIVE }
    public enum enumDoorConstructionType
    {
        Undefined, Aluminum, Aluminum_Plastic, Aluminum_Wood, High_Grade_Steel, Plastic, Steel, Other, Wood
    }
    public enum enumDoorOperationType
    {
        NOTDEFINED, FOLDING_TO_LEFT, FOLDING_TO_RIGHT, DOUBLE_DOOR_FOLDING, DOUBLE_DOOR_SINGLE_SWING, DOUBLE_SWING_LEFT,
        DOUBLE_SWING_RIGHT, DOUBLE_DOOR_DOUBLE_SWING, DOUBLE_DOOR_SLIDING, ROLLINGUP, SLIDING_TO_LEFT, SLIDING_TO_RIGHT,
        REVOLVING, SINGLE_SWING_LEFT, SINGLE_SWING_RIGHT, DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT,
        DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT, USERDEFINED
    }
    public enum enumDoorPanelOperationType
    {
        NOTDEFINED, FOLDING, SWINGING, DOUBLE_ACTING, SLIDING, ROLLINGUP, REVOLVING, USERDEFINED
    }
    public enum enumDoorPanelPositionType { NOTDEFINED, LEFT, RIGHT, MIDDLE }
    public enum enumElementAssemblyType
    {
        ACCESSORY_ASSEMBLY, ARCH, BEAM_GRID, BRACED_FRAME, GIRDER, REINFORCEMENT_UNIT, RIGID_FRAME, SLAB_FIELD, TRUSS,
        USERDEFINED, NOTDEFINED
    }
    public enum enumFaceSetType { OPEN_SHELL }
    public enum enumFootingType
    {
        CAISSON_FOUNDATION, FOOTING_BEAM, PAD_FOOTING, PILE_CAP, STRIP_FOOTING, USERDEFINED, NOTDEFINED
    }
    public enum enumGenericElementType
    {
        BuildingElementProxy, Covering, DistributionElement, ElementAssembly, FurnishingElement, ProjectionElement,
        TransportElement, RampFlight, StairFlight, DistributionChamberElement, DistributionControlElement,
        DistributionFlowElement, EnergyConversionDevice, FlowController, FlowFitting, FlowMovingDevice, FlowSegment,
        FlowStorageDevice, FlowTerminal, FlowTreatmentDevice, ChamferEdgeFeature, RoundedEdgeFeature, DiscreteAccessory,
        MechanicalFastener, Fastener, BuildingElementPart, Footing, Pile, ReinforcingBar, ReinforcingMesh, TendonAnchor,
        Tendon, Railing, Ramp, Roof, Stair, Plate
    }
    public enum enumGeoType
    {
        NotInitialized, Point, geoCartesianPoint = Point, geoVertexPoint, CartesianPointList, Polyline,
        geoPolyline = Polyline, Circle, geoCircle = Circle, Ellipse, geoEllipse = Ellipse, TrimmedCurve,
        geoTrimmedCurve = TrimmedCurve, CompositeCurve, geoCompositeCurve = CompositeCurve,
        CompoundCurve = CompositeCurve, geoCartesianTransformationOperator2D, geoCartesianTransformationOperator3D,
        FWEXTRUDEDAREASOLID, IFC_SweptAreaSolid = FWEXTRUDEDAREASOLID, SurfaceCurveSweptArea,
        IFC_SurfaceCurveSweptAreaSolid = SurfaceCurveSweptArea, SweptDiskSolid, SweptSurface, CSGSolid,
        IFC_CSGSolid = CSGSolid, FWCSGSOLID = CSGSolid, IFC_HalfSpaceSolid, IFC_PolygonalHalfSpace, IFC_BoxedHalfSpace,
        BrepSolid, IFC_FacetedBREP = BrepSolid, Brep, BrepShell, IFC_FaceBasedSurfaceMode, MappedGeometry,
        IFC_MappedItem = MappedGeometry, GeometricSet, IFC_SolidReplica, AdvancedSurface, BoundingBox
    }
    public enum enumGridAxisType { U, V }
    public enum enumIfcRole
    {
        SUPPLIER, MANUFACTURER, CONTRACTOR, SUBCONTRACTOR, ARCHITECT, STRUCTURALENGINEER, COSTENGINEER, CLIENT,
        BUILDINGOWNER, BUILDINGOPERATOR, MECHANICALENGINEER, ELECTRICALENGINEER, PROJECTMANAGER, FACILITIESMANAGER,
        CIVILENGINEER, COMMISSIONINGENGINEER, ENGINEER, OWNER, CONSULTANT, CONSTRUCTIONMANAGER,
        FIELDCONSTRUCTIONMANAGER, RESELLER, BUILDINGACCOUNTANT, ACCOUNTING, USERDEFINED,
        IFCROLEENUM_USERDEFINED = USERDEFINED, User_Defined = USERDEFINED, Userdefined = USERDEFINED
    }
    /// The axis along which the layers follow each other: X, Y (walls, across the wall) or Z (slabs).
    public enum enumMaterialLayerSetAxis { AXIS1, Y, AXIS2 = Y, Axis1_MIDDLE = Y, AXIS_Z, AXIS3 = AXIS_Z }
    public enum enumOccupantType
    {
        ASSIGNEE, ASSIGNOR, LESSEE, LESSOR, LETTINGAGENT, OWNER, TENANT, CLEANING, DRIVING, MAINTENANCE,
        MAINTENANCEWORKER, USERDEFINED, USERDEFINE = USERDEFINED, NOTDEFINED, NULL = NOTDEFINED
    }
    public enum enumOdIfcSchema { enumOdBim2x3Ifc2x3, enumOdC3dCoordMod }
    public enum enumPhysicalSimpleQuantityType
    {
        kIfcQuantityUndefined, LENGTH, kIfcQuantityLength = LENGTH, LENGTHQUANTITY = LENGTH, AREA,
        kIfcQuantityArea = AREA, AREAQUANTITY = AREA, VOLUME, kIfcQuantityVolume = VOLUME, VOLUMEQUANTITY = VOLUME,
        COUNT, kIfcQuantityCount = COUNT, COUNTQUANTITY = COUNT, WEIGHT, kIfcQuantityWeight = WEIGHT, TIME,
        kIfcQuantityTime = TIME
    }
    public enum enumPileConstruction { CAST_IN_PLACE, COMPOSITE, PRECAST_CONCRETE, PREFAB_STEEL, USERDEFINED, NOTDEFINED }
    public enum enumPileType { COHESION, FRICTION, SUPPORT, BORED, DRIVEN, JETGROUTING, USERDEFINED, NOTDEFINED }
    public enum enumPlateType { CURTAIN_PANEL, SHEET, USERDEFINED, NOTDEFINED }
    public enum enumPresentationStyleType { eSURFACE, PSET_SURFACE, SurfaceStyleRendering }
    public enum enumProfileClassificationType
    {
        Arbitrary, Composite, Derived, Parameterized, Circle, CenterLine, CShape, EShape, Ellipse, IShape, LShape,
        Rectangle, RectangleHollow, RoundedRectangle, TShape, UShape, ZShape
    }
    public enum enumProfileType { Area, IFC_AREA = Area }
    public enum enumRampShapeType { NOTDEFINED }
    public enum enumRepresentationType
    {
        SweptSolid, Brep, Clipping, CSG, MappedRepresentation, Curve2D, GeometricSet, SurfaceModel
    }
    public enum enumRoofType { NOTDEFINED }
    public enum enumSlabInstanceType { NOTDEFINED, LANDING, ROOF, FLOOR, BASESLAB, USERDEFINED }
    public enum enumSlabType { NOTDEFINED }
    public enum enumStairShapeType { NOTDEFINED }
    public enum enumTransitionCode { Continuous }
    public enum enumTransportElementType { ELEVATOR, ESCALATOR, MOVINGWALKWAY, USERDEFINED, NOTDEFINED }
    public enum enumTrimPreferrence { Parameter, Cartesian, IfcUnspecified }
    public enum enumValueType
    {
        AreaMeasureValue, IfcMonetaryMeasureValue, IfcNormalisedRatioMeasureValue, IfcVolumeMeasureValue, IfcInteger,
        INTEGER = IfcInteger, IfcReal, REAL = IfcReal, _IFCLOGICAL, _UNKNOWN, POSITIVE_LENGTH_MEASURE, COUNTERREAL,
        VOLUMERATIOREAL,
        // The IFC types of the values that the reader reads: "_" and the type's name.
        _IFCLABEL, _IFCTEXT, _IFCIDENTIFIER, _IFCREAL, _IFCINTEGER, _IFCNUMERICMEASURE, _IFCCOUNTMEASURE, _IFCLENGTHMEASURE,
        _IFCPOSITIVELENGTHMEASURE, _IFCAREAMEASURE, _IFCVOLUMEMEASURE, _IFCPLANEANGLEMEASURE, _IFCPOSITIVEPLANEANGLEMEASURE,
        _IFCRATIOMEASURE, _IFCNORMALISEDRATIOMEASURE, _IFCPOSITIVERATIOMEASURE, _IFCMONETARYMEASURE, _IFCMASSMEASURE,
        _IFCMASSDENSITYMEASURE, _IFCTIMEMEASURE, _IFCTIMESTAMP, _IFCTHERMALTRANSMITTANCEMEASURE, _IFCTHERMALCONDUCTIVITYMEASURE,
        _IFCTHERMALRESISTANCEMEASURE, _IFCTHERMODYNAMICTEMPERATUREMEASURE, _IFCPOWERMEASURE, _IFCENERGYMEASURE,
        _IFCPRESSUREMEASURE, _IFCFORCEMEASURE, _IFCFREQUENCYMEASURE, _IFCELECTRICCURRENTMEASURE, _IFCELECTRICVOLTAGEMEASURE,
        _IFCILLUMINANCEMEASURE, _IFCLUMINOUSFLUXMEASURE, _IFCSOUNDPOWERMEASURE, _IFCLINEARVELOCITYMEASURE,
        _IFCVOLUMETRICFLOWRATEMEASURE, _IFCHEATFLUXDENSITYMEASURE, _IFCDESCRIPTIVEMEASURE
    }
    public enum enumVectorType { Array, Ratio, ORTHOGONAL, VtAxis2 }
    public enum enumWallCleanupType { None, Normal, Radical, Free }
    public enum enumWallConnectionType { NONE, START, END, PATH }
    public enum enumWindowConstructionType
    {
        NOTDEFINED, ALUMINIUM, ALUMINIUM_WOOD, HIGH_GRADE_STEEL, PLASTIC, STEEL, OTHER_CONSTRUCTION, WOOD
    }
    public enum enumWindowOperationType
    {
        NOTDEFINED, DOUBLE_PANEL_HORIZONTAL, DOUBLE_PANEL_VERTICAL, SINGLE_PANEL, TRIPLE_PANEL_BOTTOM,
        TRIPLE_PANEL_LEFT, TRIPLE_PANEL_RIGHT, TRIPLE_PANEL_TOP, TRIPLE_PANEL_VERTICAL, TRIPLE_PANEL_HORIZONTAL,
        UNKNOWN, USERDEFINED
    }
    public enum enumWindowPanelOperationType
    {
        NOTDEFINED, SIDE_HUNG_RIGHT_HAND, SIDEHUNGRIGHTHAND = SIDE_HUNG_RIGHT_HAND, SIDE_HUNG_LEFT_HAND,
        SIDEHUNGLEFTHAND = SIDE_HUNG_LEFT_HAND, TILT_AND_TURN_RIGHT_HAND, TOP_HUNG, TOPHUNG = TOP_HUNG, BOTTOM_HUNG,
        BOTTOMHUNG = BOTTOM_HUNG, PIVOT_HORIZONTAL, PIVOTHORIZONTAL = PIVOT_HORIZONTAL, PIVOT_VERTICAL,
        PIVOTVERTICAL = PIVOT_VERTICAL, SLIDING_HORIZONTAL, SLIDINGHORIZONTAL = SLIDING_HORIZONTAL, SLIDING_VERTICAL,
        SLIDINGVERTICAL = SLIDING_VERTICAL, FIXED_CASEMENT, FIXEDCASEMENT = FIXED_CASEMENT
    }
    public enum enumWindowPanelPositionType { NOTDEFINED, TOP, BOTTOM, RIGHT, LEFT, MIDDLE }
}
