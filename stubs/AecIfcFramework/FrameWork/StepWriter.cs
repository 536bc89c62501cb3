// Stand-in for the IFC framework's file writer (Autodesk.Aec.Ifc.FrameWork): FwStepWriter writes the
// model that FwConfigurator keeps as an ISO 10303-21 (STEP) file of the IFC2X3 or the IFC4 schema:
// the header, then one numbered line an entity — the objects of the model with their owner history,
// units, representation contexts, placements, shapes, materials, colours, layers, properties,
// quantities, types and classifications, and the relationships between them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Autodesk.Aec.Ifc.FrameWork
{
    /// <summary>
    /// Writes the model held by the configurator as a STEP file of the IFC2X3 or IFC4 schema,
    /// picked in the constructor from the configurator's schema, and deletes the file if writing
    /// throws. Add gives each line the next number. An attribute that points to another object
    /// calls Ref first, so the referenced line is written, and numbered, before the line that
    /// refers to it. Ref and Memo keep each object's number by identity, and Shared keeps one
    /// number per text key for points, directions, units, contexts and colours, so each is written
    /// once. After every model entity, Relate walks the objects Ref collected; that list grows
    /// during the walk, so objects first reached there are related too. Then come the model's own
    /// relationships, the layers, material styles and map conversion, and last the relationships
    /// Group gathered, one line per kind and relating object.
    /// </summary>
    internal class FwStepWriter
    {
        #region Schema tables
        /// The attributes that follow an element's common ones, in IFC2X3|IFC4 (the reader reads them by the same table).
        // P its predefined type (NOTDEFINED when it has none), p the same but optional, H/W overall height/width,
        // A assembly place, C pile construction, w/n capacity by weight/number, d/l nominal diameter/length, $ no value.
        internal static readonly Dictionary<string, string[]> s_elementTails = Table(
            "Wall:|p WallStandardCase:|p Slab:p|p Roof:P|p Stair:P|p Ramp:P|p CurtainWall:|p Beam:|p Column:|p Member:|p Plate:|p " +
            "Railing:p|p Pile:PC|pC Footing:P|p Covering:p|p BuildingElementProxy:$|p BuildingElementPart:|p OpeningElement:|p " +
            "Door:HW|HW$$$ Window:HW|HW$$$ ElementAssembly:AP|Ap TransportElement:pwn|p DiscreteAccessory:|p Fastener:|p " +
            "MechanicalFastener:dl|dlp DistributionControlElement:$| DistributionChamberElement:|p ElectricDistributionPoint:P$| " +
            "ProjectionElement:|p RampFlight:|p StairFlight:$$$$|$$$$p ChamferEdgeFeature:$$$| RoundedEdgeFeature:$$| " +
            "ReinforcingBar:$$$$P$|$$$$p$ ReinforcingMesh:$$$$$$$$$|$$$$$$$$$p TendonAnchor:$|$p Tendon:$P$$$$$$$|$p$$$$$$$");

        /// The element types in IFC2X3|IFC4: P with a predefined type, - without, x not in the schema.
        internal static readonly Dictionary<string, string[]> s_types = Table(
            "Wall:P|P Slab:P|P CurtainWall:P|P Covering:P|P Plate:P|P Railing:P|P BuildingElementProxy:P|P TransportElement:P|P " +
            "RampFlight:P|P StairFlight:P|P DistributionChamberElement:P|P DiscreteAccessory:-|P Fastener:-|P MechanicalFastener:-|P " +
            "FurnishingElement:-|- DistributionElement:-|- DistributionControlElement:-|- DistributionFlowElement:-|- " +
            "ElementAssembly:x|P BuildingElementPart:x|P Footing:x|P Pile:x|P Roof:x|P Stair:x|P Ramp:x|P");

        /// The kinds of element type that the styles stand for (IfcWallType for FwWallStyle...).
        internal static readonly Dictionary<Type, string> s_styleKinds = new Dictionary<Type, string>
        {
            { typeof(FwWallStyle), "Wall" }, { typeof(FwSlabStyle), "Slab" }, { typeof(FwCurtainWallStyle), "CurtainWall" }, { typeof(FwCoveringStyle), "Covering" },
            { typeof(FwPlateStyle), "Plate" }, { typeof(FwRailingStyle), "Railing" }, { typeof(FwProxyStyle), "BuildingElementProxy" },
            { typeof(FwTransportElementStyle), "TransportElement" }
        };

        /// The IFC names of the members of enumDoorConstructionType, enumMaterialLayerSetAxis, enumWallConnectionType
        /// and enumPhysicalSimpleQuantityType, in their order.
        internal static readonly string[] s_doorConstructions = { "NOTDEFINED", "ALUMINIUM", "ALUMINIUM_PLASTIC", "ALUMINIUM_WOOD", "HIGH_GRADE_STEEL", "PLASTIC", "STEEL", "USERDEFINED", "WOOD" };
        internal static readonly string[] s_layerAxes = { "AXIS1", "AXIS2", "AXIS3" };
        internal static readonly string[] s_connectionTypes = { "NOTDEFINED", "ATSTART", "ATEND", "ATPATH" };
        internal static readonly string[] s_quantityTypes = { null, "IfcQuantityLength", "IfcQuantityArea", "IfcQuantityVolume", "IfcQuantityCount", "IfcQuantityWeight", "IfcQuantityTime" };

        private static Dictionary<string, string[]> Table(string text)
        {
            return text.Split(' ').Select(t => t.Split(':')).ToDictionary(t => "Ifc" + t[0], t => t[1].Split('|'), StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region Fields
        private readonly FwConfigurator m_config;
        private readonly bool m_ifc4;
        private readonly Dictionary<object, string> m_refs = new Dictionary<object, string>(new ReferenceComparer());
        private readonly Dictionary<string, string> m_shared = new Dictionary<string, string>();
        private readonly List<FwObjectBase> m_objects = new List<FwObjectBase>();
        private readonly List<FwMaterial> m_materials = new List<FwMaterial>();
        private readonly Dictionary<FwPropertySet, List<string>> m_propertySets = new Dictionary<FwPropertySet, List<string>>();
        private readonly Dictionary<FwLayer, List<FwRepresentation>> m_layers = new Dictionary<FwLayer, List<FwRepresentation>>();
        private readonly HashSet<FwGeometry> m_styled = new HashSet<FwGeometry>();
        private readonly Dictionary<string, List<string>> m_groups = new Dictionary<string, List<string>>();
        private TextWriter m_out;
        private int m_count;
        private string m_ownerHistory;
        #endregion

        public FwStepWriter(FwConfigurator config)
        {
            m_config = config;
            m_ifc4 = !config.IsSchema2x3();
        }

        /// Writes the model into the file; a file that could not be written whole is deleted.
        public void Write(string path)
        {
            try
            {
                WriteFile(path);
            }
            catch
            {
                File.Delete(path);
                throw;
            }
        }

        private void WriteFile(string path)
        {
            using (m_out = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                m_out.Write("ISO-10303-21;\nHEADER;\n");
                WriteHeader(Path.GetFileName(path));
                m_out.Write("ENDSEC;\nDATA;\n");
                foreach (FwEntity entity in m_config.Entities.ToList())
                    WriteEntity(entity);
                for (int i = 0; i < m_objects.Count; i++)
                    Relate(m_objects[i]);
                foreach (FwRelationship relationship in FwRelationships.All)
                    WriteRelationship(relationship);
                WriteResourceRelations();
                foreach (KeyValuePair<string, List<string>> group in m_groups)
                    Rel(group.Key.Substring(0, group.Key.IndexOf('#')), List(group.Value.Distinct()), group.Key.Substring(group.Key.IndexOf('#')));
                m_out.Write("ENDSEC;\nEND-ISO-10303-21;\n");
            }
        }

        #region Header, owner history, context and units
        private void WriteHeader(string fileName)
        {
            FwFileHeader header = m_config.FileHeader ?? new FwFileHeader(null, "", "", "", "");
            FwOwnerHistoryAttr history = m_config.OwnerHistory;
            List<string> description = header.Description != null && header.Description.Count > 0 ? header.Description : new List<string> { "" };
            string system = history == null ? "" : (history.ApplicationName + " " + history.ApplicationVersion).Trim();
            m_out.Write("FILE_DESCRIPTION(" + List(description.Select(Str)) + ",'2;1');\n");
            m_out.Write("FILE_NAME(" + Str(fileName) + "," + Str(DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", CultureInfo.InvariantCulture)) + ","
                + List(Str(header.Author ?? "")) + "," + List(Str(header.Organization ?? "")) + "," + Str("AecIfcFramework " + typeof(FwStepWriter).Assembly.GetName().Version) + ","
                + Str(system) + "," + Str(header.Authorization ?? "") + ");\n");
            m_out.Write("FILE_SCHEMA((" + Str(m_ifc4 ? "IFC4" : "IFC2X3") + "));\n");
        }

        /// The owner history that every rooted entity refers to: the owning user, the application and the creation date.
        private string OwnerHistory()
        {
            FwOwnerHistoryAttr history = m_config.OwnerHistory;
            if (m_ownerHistory == null && history != null)
            {
                string application = Add("IfcApplication", Ref(history.OwningApplicationDeveloper), Str(history.ApplicationVersion ?? ""), Str(history.ApplicationName ?? ""),
                    Str(history.ApplicationId ?? ""));
                long created = (long)(history.CreationDate.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                m_ownerHistory = Add("IfcOwnerHistory", Ref(history.OwningUser), application, "$", m_ifc4 ? "$" : ".ADDED.", "$", "$", "$", created.ToString(CultureInfo.InvariantCulture));
            }
            return m_ownerHistory ?? "$";
        }

        /// The 3D model context: precision, world coordinate system and true north.
        private string Context()
        {
            return Shared("Context", () =>
            {
                FwVector north = m_config.TrueNorth;
                return Add("IfcGeometricRepresentationContext", "$", Str("Model"), "3", Real(m_config.Precision),
                    Add("IfcAxis2Placement3D", Point(0, 0, 0), "$", "$"), north == null ? "$" : Direction(north.X, north.Y));
            });
        }

        /// The sub-context of the model context for the representations of an identifier (Body, Axis, FootPrint...).
        private string SubContext(string identifier)
        {
            string view = identifier == "Axis" ? "GRAPH_VIEW" : identifier == "FootPrint" ? "PLAN_VIEW" : "MODEL_VIEW";
            return Shared("Context " + identifier, () => Add("IfcGeometricRepresentationSubContext", Str(identifier), Str("Model"), "*", "*", "*", "*", Context(), "$", Enum(view), "$"));
        }

        private string Units(IList<FwUnit> units)
        {
            return Add("IfcUnitAssignment", List((units ?? new List<FwUnit>()).Select(Unit).Where(u => u != null).Distinct()));
        }

        /// A unit of the project: an SI unit with its prefix, or a unit converted from one (inch, foot, degree, pound).
        private string Unit(FwUnit unit)
        {
            if (unit.MassUnit.HasValue)
            {
                string kilogram = SIUnit("MASSUNIT", "KILO", "GRAM");
                return unit.MassUnit == FwUnit.enumMassUnits.KILOGRAM ? kilogram : ConversionUnit("MASSUNIT", "POUND", "IFCMASSMEASURE", 0.45359237, kilogram, 0, 1);
            }
            if (unit.TimeUnit.HasValue)
                return SIUnit("TIMEUNIT", null, "SECOND");
            if (unit.GetAngleUnitType() == FwUnit.enumAngleMeasure.RADIAN)
                return SIUnit("PLANEANGLEUNIT", null, "RADIAN");
            if (unit.GetAngleUnitType() == FwUnit.enumAngleMeasure.DEGREE)
            {
                // A disposed unit has dropped its conversion: a degree is pi/180 radians.
                FwUnit.FwConversionBasedUnit degree = unit.ConversionBasedUnit ?? new FwUnit.FwConversionBasedUnit("DEGREE", Math.PI / 180.0);
                double factor = 0.0;
                degree.ConversionValue.GetValue(ref factor);
                return ConversionUnit("PLANEANGLEUNIT", degree.Name, "IFCPLANEANGLEMEASURE", factor, SIUnit("PLANEANGLEUNIT", null, "RADIAN"), 0);
            }
            int power = (int)unit.Dimension + 1;
            string type = new[] { "LENGTHUNIT", "AREAUNIT", "VOLUMEUNIT" }[power - 1];
            string name = new[] { "METRE", "SQUARE_METRE", "CUBIC_METRE" }[power - 1];
            switch (unit.GetDrawingUnitType())
            {
                case FwUnit.enumDrawingUnits.MILLIMETER: return SIUnit(type, "MILLI", name);
                case FwUnit.enumDrawingUnits.CENTIMETER: return SIUnit(type, "CENTI", name);
                case FwUnit.enumDrawingUnits.DECIMETER: return SIUnit(type, "DECI", name);
                case FwUnit.enumDrawingUnits.METER: return SIUnit(type, null, name);
                case FwUnit.enumDrawingUnits.INCH:
                case FwUnit.enumDrawingUnits.FOOT:
                    bool inch = unit.GetDrawingUnitType() == FwUnit.enumDrawingUnits.INCH;
                    return ConversionUnit(type, new[] { "", "SQUARE ", "CUBIC " }[power - 1] + (inch ? "INCH" : "FOOT"),
                        new[] { "IFCLENGTHMEASURE", "IFCAREAMEASURE", "IFCVOLUMEMEASURE" }[power - 1], Math.Pow(inch ? 0.0254 : 0.3048, power), SIUnit(type, null, name), power);
                default: return null;
            }
        }

        private string SIUnit(string type, string prefix, string name)
        {
            return Shared("SI " + type + prefix + name, () => Add("IfcSIUnit", "*", Enum(type), prefix == null ? "$" : Enum(prefix), Enum(name)));
        }

        /// A unit of the given size in an SI unit; the exponents are those of length and mass.
        private string ConversionUnit(string type, string name, string measure, double factor, string siUnit, int length, int mass = 0)
        {
            return Shared("CU " + type + name, () => Add("IfcConversionBasedUnit", Add("IfcDimensionalExponents", Int(length), Int(mass), "0", "0", "0", "0", "0"),
                Enum(type), Str(name), Add("IfcMeasureWithUnit", measure + "(" + Real(factor) + ")", siUnit)));
        }
        #endregion

        #region Entities
        private void WriteEntity(FwEntity entity)
        {
            if (entity is FwRelationship)
                return;
            var layer = entity as FwLayer;
            var actor = entity as FwRelAssignsToActor;
            if (layer != null)
            {
                foreach (FwRepresentation representation in layer.AssignedRepresentations)
                    AddToLayer(layer, representation);
            }
            else if (actor != null)
            {
                object theActor = (object)actor.personAndOrganization ?? (object)actor.person ?? actor.organization;
                if (theActor != null && actor.RelatedObject != null)
                    NamedRel("IfcRelAssignsToActor", actor.name, actor.description, List(Ref(actor.RelatedObject)), "$",
                        Add("IfcActor", Root(null, null, null), "$", Ref(theActor)), Ref(actor.actingRole));
            }
            else
                Ref(entity);
        }

        /// The line of the object, written the first time it is asked for (one that its holder writes, as a shell, is not kept).
        private string Ref(object obj)
        {
            var handle = obj as FwStyleHandle;
            if (handle != null)
                obj = handle.Target;
            if (obj == null || obj is FwStyleNull)
                return "$";
            string id;
            if (!m_refs.TryGetValue(obj, out id) && (id = WriteObject(obj)) != "$")
            {
                m_refs[obj] = id;
                if (obj is FwObjectBase)
                    m_objects.Add((FwObjectBase)obj);
                if (obj is FwMaterial)
                    m_materials.Add((FwMaterial)obj);
            }
            return id;
        }

        private string WriteObject(object obj)
        {
            switch (obj)
            {
                case FwProject project:
                    return Add("IfcProject", ObjectHead(project), Str(project.Longname), "$", List(Context()), Units(project.Units));
                case FwSpatialElementBase spatial:
                    return WriteSpatialElement(spatial);
                case FwElementBase element:
                    return WriteElement(element);
                case FwGrid grid:
                    return Add("IfcGrid", ProductHead(grid), List(grid.UAxes.Select(Ref)), List(grid.VAxes.Select(Ref)), "$" + (m_ifc4 ? ",$" : ""));
                case FwGridAxis axis:
                    return Add("IfcGridAxis", Str(axis.AxisTag), Ref(axis.AxisCurve), Bool(axis.SameSense));
                case FwZone zone:
                    return Add("IfcZone", ObjectHead(zone) + (m_ifc4 ? ",$" : ""));
                case FwOccupant occupant:
                    int kind = (int)occupant.OccupantType;
                    return Add("IfcOccupant", ObjectHead(occupant), Add("IfcOrganization", "$", Str(occupant.OrgnizationName ?? ""), "$", "$", "$"),
                        Enum(kind <= (int)enumOccupantType.TENANT ? occupant.OccupantType.ToString() : kind == (int)enumOccupantType.NOTDEFINED ? "NOTDEFINED" : "USERDEFINED"));
                case FwStyleBase style:
                    return WriteType(style);
                case FwObjectPlacement placement:
                    return Add("IfcLocalPlacement", Ref(placement.PlacementRelTo), Ref(placement.RelativePlacement ?? FwCoordinate.Create3DIdentityCoordinate()));
                case FwCoordinate c:
                    if (c.Dim == 2)
                        return Add("IfcAxis2Placement2D", Point(c.Location.X, c.Location.Y), c.XDir == null ? "$" : Direction(c.XDir.X, c.XDir.Y));
                    return Add("IfcAxis2Placement3D", Point(c.Location.X, c.Location.Y, c.Location.Z), Direction(c.ZDir), Direction(c.XDir));
                case FwRepresentation representation:
                    AddToLayer(representation.Layer, representation);
                    string identifier = representation.RepresentationIdentifier ?? "Body";
                    return Add("IfcShapeRepresentation", SubContext(identifier), Str(identifier), Str(RepresentationType(representation)),
                        List(representation.GeometryList.Select(Ref).Where(item => item != "$")));
                case FwRepresentationMap map:
                    return Add("IfcRepresentationMap", Ref(map.MappingOrigin), Ref(map.MappedRepresentation));
                case FwProfile profile:
                    return WriteProfile(profile);
                case FwGeometry geometry:
                    return WriteGeometry(geometry);
                case FwConnectionGeometry connection:
                    return Add(connection.GeometryOnRelatingElement is FwCurve ? "IfcConnectionCurveGeometry" : "IfcConnectionSurfaceGeometry",
                        Ref(connection.GeometryOnRelatingElement), Ref(connection.GeometryOnRelatedElement));
                case FwFace face:
                    FwFaceBound outer = face.GetBounds().FirstOrDefault(b => b.OuterBound);
                    return Add("IfcFace", List(face.GetBounds().Where(b => b.GetVertices().Count >= 3).Select(b =>
                        Add(b == outer ? "IfcFaceOuterBound" : "IfcFaceBound", Add("IfcPolyLoop", List(b.GetVertices().Select(Point3))), ".T."))));
                case FwMaterialSelect select:
                    return Material(select, false);
                case FwMaterial material:
                    return Add("IfcMaterial", Str(material.Name) + (m_ifc4 ? ",$,$" : ""));
                case FwMaterialLayer layer:
                    return Add("IfcMaterialLayer", Ref(layer.Material), Real(layer.Thickness), "$" + (m_ifc4 ? ",$,$,$,$" : ""));
                case FwMaterialLayerSet layerSet:
                    return Add("IfcMaterialLayerSet", List(layerSet.Layers.Select(Ref)), Str(layerSet.Name) + (m_ifc4 ? ",$" : ""));
                case FwPresentationStyle presentation:
                    return SurfaceStyle(presentation.Colour);
                case FwPerson person:
                    return Add("IfcPerson", Str(person.Id), Str(person.FamilyName), Str(person.GivenName), OptionalList(person.MiddleNames), OptionalList(person.PrefixTitles),
                        OptionalList(person.SuffixTitles), OptionalList(person.Role), OptionalList(person.Address));
                case FwOrganization organization:
                    return Add("IfcOrganization", Str(organization.Id), Str(organization.Name ?? ""), Str(organization.Description), OptionalList(organization.Role),
                        OptionalList(organization.Address));
                case FwPersonAndOrganization personAndOrganization:
                    return Add("IfcPersonAndOrganization", Ref(personAndOrganization.Person), Ref(personAndOrganization.Organization), OptionalList(personAndOrganization.Role));
                case FwRole role:
                    string roleName = (int)role.Role > (int)enumIfcRole.RESELLER ? "USERDEFINED"
                        : role.Role == enumIfcRole.COMMISSIONINGENGINEER && !m_ifc4 ? "COMISSIONINGENGINEER" : role.Role.ToString();
                    return Add("IfcActorRole", Enum(roleName), Str(role.UserdefinedRole), Str(role.RoleDescription));
                case FwPostalAddress postal:
                    // The address lines, that BuildingAddress holds separated by ';'.
                    return Add("IfcPostalAddress", "$", Str(postal.Description), "$", Str(postal.InternalLocation),
                        OptionalList((postal.BuildingAddress ?? "").Split(';').Where(line => line.Length > 0).Select(Str)), Str(postal.PostalBox),
                        Str(postal.Town), Str(postal.Region), Str(postal.PostalCode), Str(postal.Country));
                case FwTelecomAddress telecom:
                    return Add("IfcTelecomAddress", "$", Str(telecom.Description), "$", OptionalList(telecom.TelephoneNumbers), OptionalList(telecom.FacsimileNumbers),
                        Str(telecom.PagerNumber), OptionalList(telecom.ElectronicMailAddresses), Str(telecom.WwwHomePageURL) + (m_ifc4 ? ",$" : ""));
                case FwClassification classification:
                    return m_ifc4 ? Add("IfcClassification", Str(classification.Source), Str(classification.Edition), "$", Str(classification.Name ?? ""), "$", "$", "$")
                        : Add("IfcClassification", Str(classification.Source ?? ""), Str(classification.Edition ?? ""), "$", Str(classification.Name ?? ""));
                case FwClassificationReference reference:
                    FwClassificationReference source = reference;
                    while (!m_ifc4 && source != null && source.Classification == null)
                        source = source.ClassificationReference;
                    return Add("IfcClassificationReference", Str(reference.Location), Str(reference.Identification), Str(reference.Name),
                        m_ifc4 ? Ref((object)reference.ClassificationReference ?? reference.Classification) + ",$,$" : Ref(source == null ? null : source.Classification));
                case FwProperty property:
                    return WriteProperty(property);
                case FwElementQuantity quantities:
                    return Add("IfcElementQuantity", Root(null, quantities.Name, null), "$", List(quantities.QuantityList.OfType<FwPhysicalSimpleQuantity>().Select(Quantity)));
                case FwProjectedCRS crs:
                    return Add("IfcProjectedCRS", Str(crs.Name ?? ""), Str(crs.Description), Str(crs.GeodeticDatum), "$", "$", "$", "$");
                default:
                    return "$";
            }
        }

        private string WriteSpatialElement(FwSpatialElementBase spatial)
        {
            string composition = spatial.CompositionType == enumCompositionType.COMPLEX ? ".COMPLEX." : spatial.CompositionType == enumCompositionType.PARTIAL ? ".PARTIAL."
                : spatial.CompositionType == enumCompositionType.ELEMENT || !m_ifc4 ? ".ELEMENT." : "$";
            string head = ProductHead(spatial) + "," + Str(spatial.LongName) + "," + composition;
            var site = spatial as FwSite;
            var building = spatial as FwBuilding;
            var storey = spatial as FwBuildingStorey;
            if (site != null)
            {
                bool located = site.HasGeographicLocation;
                return Add("IfcSite", head, located ? List(site.Latitude.Select(v => Int(v))) : "$", located ? List(site.Longitude.Select(v => Int(v))) : "$",
                    Real(site.ReferenceElevation), Str(site.LandTitle), "$");
            }
            if (building != null)
                return Add("IfcBuilding", head, Real(building.ReferenceHeightElevation), Real(building.TerrainElevation), Ref(building.Address));
            if (storey != null)
                return Add("IfcBuildingStorey", head, Real(storey.Elevation));
            return Add("IfcSpace", head, m_ifc4 ? "$" : ".NOTDEFINED.", "$");
        }

        /// An element: its class (a standard-case wall as IfcWallStandardCase), the common attributes and those of its class.
        private string WriteElement(FwElementBase element)
        {
            string type = element is FwWall && ((FwWall)element).IsWallStandardCase() ? "IfcWallStandardCase" : element.GetOdIfcClassName();
            if (m_ifc4 && (type == "IfcChamferEdgeFeature" || type == "IfcRoundedEdgeFeature"))
                type = "IfcBuildingElementProxy";
            else if (m_ifc4 && type == "IfcElectricDistributionPoint")
                type = "IfcFlowController";
            string[] tails;
            string tail = s_elementTails.TryGetValue(type, out tails) ? tails[m_ifc4 ? 1 : 0] : "";
            var attributes = new List<string> { ProductHead(element) + "," + Str(element.Tag) };
            foreach (char token in tail)
                attributes.Add(ElementAttribute(element, token));
            return Add(type, attributes.ToArray());
        }

        private string ElementAttribute(FwElementBase element, char token)
        {
            var door = element as FwDoor;
            var window = element as FwWindow;
            var transport = element as FwTransportElement;
            var fastener = element as FwMechanicalFastener;
            switch (token)
            {
                case 'P': return Enum(PredefinedType(element) ?? "NOTDEFINED");
                case 'p': return PredefinedType(element) == null ? "$" : Enum(PredefinedType(element));
                case 'H': return PositiveLength(door != null ? door.OverallHeight : window != null ? window.OverallHeight : 0.0);
                case 'W': return PositiveLength(door != null ? door.OverallWidth : window != null ? window.OverallWidth : 0.0);
                case 'A': return element is FwElementAssembly ? Enum(((FwElementAssembly)element).AssemblyPlaceOpt.ToString()) : "$";
                case 'C': return element is FwPile ? Enum(((FwPile)element).ConstructionTypeOpt.ToString()) : "$";
                case 'w': return transport != null && transport.CapacityByWeightOpt.HasValue ? Real(transport.CapacityByWeightOpt.Value) : "$";
                case 'n': return transport != null && transport.CapacityByNumberOpt.HasValue ? Real(transport.CapacityByNumberOpt.Value) : "$";
                case 'd': return fastener != null && fastener.NominalDiameterOpt.HasValue ? Real(fastener.NominalDiameterOpt.Value) : "$";
                case 'l': return fastener != null && fastener.NominalLengthOpt.HasValue ? Real(fastener.NominalLengthOpt.Value) : "$";
                default: return "$";
            }
        }

        /// The predefined (or shape) type that the element holds.
        private string PredefinedType(FwElementBase element)
        {
            switch (element)
            {
                case FwSlab slab: return slab.SlabInstanceType.ToString();
                case FwRoof roof: return roof.ShapeType.ToString();
                case FwStair stair: return stair.ShapeType.ToString();
                case FwRamp ramp: return ramp.ShapeType.ToString();
                case FwPile pile: return pile.PredefinedType.ToString();
                case FwFooting footing: return footing.PredefinedType.ToString();
                case FwCovering covering: return covering.PredefinedTypeOpt.ToString();
                case FwBuildingElementProxy proxy: return proxy.PredefinedType.ToString();
                case FwElementAssembly assembly: return assembly.PredefinedType.ToString();
                case FwTransportElement transport: return transport.PredefinedType.ToString();
                case FwOpening opening: return opening.IsRecess() ? "RECESS" : "OPENING";
                default: return null;
            }
        }

        /// A type object: the door or window style, the element type of the style's kind, or a plain type product.
        private string WriteType(FwStyleBase style)
        {
            var propertySets = PropertySets(style.PropertySets);
            string head = Root(style.GlobalId, style.Name, style.Description) + "," + Str(style.ApplicableOccurrence);
            string tail = "," + OptionalList(style.RepresentationMaps.Select(Ref)) + "," + Str(style.Tag);
            var door = style as FwDoorStyle;
            var window = style as FwWindowStyle;
            if (door != null)
            {
                if (door.DoorFrame != null)
                    propertySets.Add(Add("IfcDoorLiningProperties", Root(null, null, null), PositiveLength(door.DoorFrame.Depth), PositiveLength(door.DoorFrame.Width),
                        "$,$,$,$,$,$,$,$,$" + (m_ifc4 ? ",$,$" : "")));
                foreach (FwDoorPanel panel in door.DoorPanels ?? new List<FwDoorPanel>())
                    propertySets.Add(Add("IfcDoorPanelProperties", Root(null, null, null), PositiveLength(panel.Depth), Enum(panel.OperationType.ToString()),
                        panel.Width > 0 ? Real(panel.Width) : "$", Enum(panel.PositionType.ToString()), "$"));
                return Add("IfcDoorStyle", head, OptionalList(propertySets), tail.Substring(1), Enum(door.OperationType.ToString()), Enum(s_doorConstructions[(int)door.ConstructionType]),
                    Bool(door.ParameterTakesPrecedence), Bool(door.Sizeable));
            }
            if (window != null)
            {
                if (window.WindowFrame != null)
                    propertySets.Add(Add("IfcWindowLiningProperties", Root(null, null, null), PositiveLength(window.WindowFrame.Depth), PositiveLength(window.WindowFrame.Width),
                        "$,$,$,$,$,$,$" + (m_ifc4 ? ",$,$,$" : "")));
                foreach (FwWindowPanel panel in window.WindowPanels ?? new List<FwWindowPanel>())
                    propertySets.Add(Add("IfcWindowPanelProperties", Root(null, null, null), Enum(panel.OperationType.ToString().Replace("_", "")), Enum(panel.PositionType.ToString()),
                        PositiveLength(panel.Depth), PositiveLength(panel.Width), "$"));
                string operation = window.OperationType == enumWindowOperationType.UNKNOWN ? "NOTDEFINED" : window.OperationType.ToString();
                return Add("IfcWindowStyle", head, OptionalList(propertySets), tail.Substring(1), Enum(window.ConstructionType.ToString()), Enum(operation),
                    Bool(window.ParameterTakesPrecedence), Bool(window.Sizeable));
            }
            string kind;
            if (!s_styleKinds.TryGetValue(style.GetType(), out kind))
                kind = style is FwProxyElementStyle ? ((FwProxyElementStyle)style).GenericElementType.ToString() : "";
            string[] kinds;
            string form = s_types.TryGetValue("Ifc" + kind, out kinds) ? kinds[m_ifc4 ? 1 : 0] : "x";
            head += "," + OptionalList(propertySets) + tail;
            if (form == "x")
                return Add("IfcTypeProduct", head);
            if (form == "-")
                return Add("Ifc" + kind + "Type", head, Str(style.ElementType));
            string predefined = TypePredefinedType(style);
            if (predefined == "USERDEFINED" && string.IsNullOrEmpty(style.ElementType))
                predefined = "NOTDEFINED";
            return Add("Ifc" + kind + "Type", head, Str(style.ElementType), Enum(predefined) + (m_ifc4 && kind == "MechanicalFastener" ? ",$,$" : ""));
        }

        private string TypePredefinedType(FwStyleBase style)
        {
            switch (style)
            {
                case FwSlabStyle slab: return slab.SlabType.ToString();
                case FwCurtainWallStyle curtainWall: return curtainWall.CurtainWallType == enumCurtainWallType.kUserDefined ? "USERDEFINED" : "NOTDEFINED";
                case FwCoveringStyle covering: return covering.CoveringType.ToString();
                case FwPlateStyle plate: return plate.PlateType.ToString();
                case FwProxyStyle proxy: return m_ifc4 || proxy.ProxyType == enumBuildingElementProxyType.USERDEFINED ? proxy.ProxyType.ToString() : "NOTDEFINED";
                case FwTransportElementStyle transport: return transport.TransElemType.ToString();
                default: return "NOTDEFINED";
            }
        }
        #endregion

        #region Geometry
        private string WriteGeometry(FwGeometry geometry)
        {
            switch (geometry)
            {
                case FwPoint point:
                    return point.Dim == 2 ? Point(point.X, point.Y) : Point3(point);
                case FwPolyline polyline:
                    return Add("IfcPolyline", List(polyline.PointList.Select(p => polyline.Dim == 2 ? Point(p.X, p.Y) : Point3(p))));
                case FwRay ray:
                    return Add("IfcLine", Ref(ray.Base), Add("IfcVector", ray.Dim == 2 ? Direction(ray.Direction.X, ray.Direction.Y) : Direction(ray.Direction), Real(ray.Direction.Length)));
                case FwCircle circle:
                    return Add("IfcCircle", Ref(circle.Position), Real(circle.Radius));
                case FwEllipse ellipse:
                    return Add("IfcEllipse", Ref(ellipse.Position), Real(ellipse.SemiAxis1), Real(ellipse.SemiAxis2));
                case FwTrimmedCurve trimmed:
                    // A trim by parameter on a circle or an ellipse is the angle that the plug-in gives in degrees, in the project's angle unit.
                    bool cartesian = trimmed.Prefer == enumTrimPreferrence.Cartesian && trimmed.StartPoint != null && trimmed.EndPoint != null;
                    double unit = trimmed.BaseCurve is FwCircle || trimmed.BaseCurve is FwEllipse ? DegreeInAngleUnit() : 1.0;
                    return Add("IfcTrimmedCurve", Ref(trimmed.BaseCurve), List(cartesian ? Ref(trimmed.StartPoint) : "IFCPARAMETERVALUE(" + Real(trimmed.StartAngle * unit) + ")"),
                        List(cartesian ? Ref(trimmed.EndPoint) : "IFCPARAMETERVALUE(" + Real(trimmed.EndAngle * unit) + ")"), Bool(trimmed.SenseAgreement),
                        cartesian ? ".CARTESIAN." : ".PARAMETER.");
                case FwCompositeCurve composite:
                    return Add("IfcCompositeCurve", List(composite.CurveList.Select((c, i) => Add("IfcCompositeCurveSegment", ".CONTINUOUS.",
                        Bool(composite.SenseList == null || i >= composite.SenseList.Count || composite.SenseList[i]), Ref(c)))), ".F.");
                case FwPlane plane:
                    return Add("IfcPlane", Ref(plane.Position));
                case FwBoundedPlane bounded:
                    return Add("IfcCurveBoundedPlane", Ref(bounded.BasisSurface), Ref(bounded.OuterBoundary), List(bounded.InnerBoundaries.Select(Ref)));
                case FwExtrudedAreaSolid extruded:
                    FwVector e = extruded.Extrusion;
                    double depth = e.Length;
                    return Add("IfcExtrudedAreaSolid", Ref(extruded.Profile), Ref(extruded.Position),
                        depth > 0 ? Direction(e.X / depth, e.Y / depth, e.Z / depth) : Direction(0, 0, 1), Real(depth));
                case FwCSGSolid csg:
                    string op = csg.Operator == enumCSGOperator.Union ? ".UNION." : csg.Operator == enumCSGOperator.IFC_INTERSECTION ? ".INTERSECTION." : ".DIFFERENCE.";
                    return Add(IsClipping(csg) ? "IfcBooleanClippingResult" : "IfcBooleanResult", op, Ref(csg.FirstOperand), Ref(csg.SecondOperand));
                case FwPolygonalHalfSpace polygonal:
                    return Add("IfcPolygonalBoundedHalfSpace", Ref(polygonal.BaseSurface), Bool(polygonal.Agreement), Ref(polygonal.Position), Ref(polygonal.Boundary));
                case FwBoxedHalfSpace boxed:
                    return Add("IfcBoxedHalfSpace", Ref(boxed.BaseSurface), Bool(boxed.Agreement), Add("IfcBoundingBox", Point3(boxed.Box.Position.Location), Real(boxed.Box.XLength),
                        Real(boxed.Box.YLength), Real(boxed.Box.ZLength)));
                case FwHalfSpaceSolid halfSpace:
                    return Add("IfcHalfSpaceSolid", Ref(halfSpace.BaseSurface), Bool(halfSpace.Agreement));
                case FwBrepSolid brep:
                    return brep.Voids.Count == 0 ? Add("IfcFacetedBrep", Shell(brep.FaceSet, "IfcClosedShell"))
                        : Add("IfcFacetedBrepWithVoids", Shell(brep.FaceSet, "IfcClosedShell"), List(brep.Voids.Select(v => Shell(v, "IfcClosedShell"))));
                case FwBrepShell shells:
                    return Add("IfcShellBasedSurfaceModel", List(shells.FaceSets.Select(s => Shell(s, "IfcOpenShell"))));
                case FwFaceBasedSurfaceModel faces:
                    return Add("IfcFaceBasedSurfaceModel", List(faces.FaceSets.Select(s => Shell(s, "IfcConnectedFaceSet"))));
                case FwMappedGeometry mapped:
                    bool uniform = mapped.Scale2 == mapped.Scale1 && mapped.Scale3 == mapped.Scale1;
                    return Add("IfcMappedItem", Ref(mapped.MappingSource), Add(uniform ? "IfcCartesianTransformationOperator3D" : "IfcCartesianTransformationOperator3DnonUniform",
                        Direction(mapped.Axis1), Direction(mapped.Axis2), Point3(mapped.LocalOrigin ?? new FwPoint(0, 0, 0)), Real(mapped.Scale1), Direction(mapped.Axis3)
                        + (uniform ? "" : "," + Real(mapped.Scale2) + "," + Real(mapped.Scale3))));
                case FwGeometrySet set:
                    return Add(set is FwGeometricCurveSet ? "IfcGeometricCurveSet" : "IfcGeometricSet", List(set.GeometryList.Select(Ref)));
                default:
                    return "$";
            }
        }

        /// A degree in the plane angle unit of the project: a degree (or a unit of another size) that it converts, else a radian.
        private double DegreeInAngleUnit()
        {
            FwUnit degree = (m_config.Project.Units ?? new List<FwUnit>()).FirstOrDefault(u => u.GetAngleUnitType() == FwUnit.enumAngleMeasure.DEGREE);
            double radians = Math.PI / 180.0;
            if (degree != null && degree.ConversionBasedUnit != null)
                degree.ConversionBasedUnit.ConversionValue.GetValue(ref radians);
            return degree == null ? Math.PI / 180.0 : Math.PI / 180.0 / radians;
        }

        /// A boolean difference that cuts a swept solid (or such a difference) by a half-space.
        private static bool IsClipping(FwCSGSolid csg)
        {
            var first = csg.FirstOperand as FwCSGSolid;
            return csg.Operator == enumCSGOperator.IFC_DIFFERENCE && csg.SecondOperand is FwHalfSpaceSolid
                && (csg.FirstOperand is FwSweptSolid || (first != null && IsClipping(first)));
        }

        /// The shell of a face set as the given entity (closed shell of a brep, open shell, connected face set).
        private string Shell(FwFaceSet faceSet, string type)
        {
            string id;
            if (!m_refs.TryGetValue(faceSet, out id))
                m_refs[faceSet] = id = Add(type, List(faceSet.GetFaces().Where(f => f.GetBounds().Any(b => b.GetVertices().Count >= 3)).Select(Ref)));
            return id;
        }

        /// The kind of shape of a representation: its own, or the one its items make.
        private string RepresentationType(FwRepresentation representation)
        {
            if (representation.RepresentationType.HasValue)
                return representation.RepresentationType.Value.ToString();
            string[] kinds = representation.GeometryList.Select(ItemKind).Distinct().ToArray();
            if (kinds.Length == 1)
                return kinds[0];
            return representation.GeometryList.All(g => g is FwSolid) ? "SolidModel" : "GeometricSet";
        }

        private string ItemKind(FwGeometry geometry)
        {
            switch (geometry)
            {
                case FwSweptSolid _: return "SweptSolid";
                case FwBrepSolid _: return "Brep";
                case FwCSGSolid csg: return IsClipping(csg) ? "Clipping" : "CSG";
                case FwHalfSpaceSolid _: return "CSG";
                case FwMappedGeometry _: return "MappedRepresentation";
                case FwGeometricCurveSet _: return "GeometricCurveSet";
                case FwGeometrySet _: return "GeometricSet";
                case FwBrepShell _: return "SurfaceModel";
                case FwFaceBasedSurfaceModel _: return "SurfaceModel";
                case FwCurve curve: return curve.Dim == 2 ? "Curve2D" : m_ifc4 ? "Curve3D" : "GeometricCurveSet";
                default: return "GeometricSet";
            }
        }

        private string WriteProfile(FwProfile profile)
        {
            string head = ".AREA.," + Str(profile.Name);
            switch (profile)
            {
                case FwArbitaryClosedProfile arbitrary:
                    return arbitrary.InnerBoundary.Count == 0 ? Add("IfcArbitraryClosedProfileDef", head, Ref(arbitrary.OuterBoundary))
                        : Add("IfcArbitraryProfileDefWithVoids", head, Ref(arbitrary.OuterBoundary), List(arbitrary.InnerBoundary.Select(Ref)));
                case FwCenterLineProfile centerLine:
                    return Add("IfcCenterLineProfileDef", head, Ref(centerLine.CenterLine), Real(centerLine.Thickness));
                case FwCompositeProfile composite:
                    return Add("IfcCompositeProfileDef", head, List(composite.ProfileList.Select(Ref)), "$");
                case FwDerivedProfile derived:
                    bool uniform = derived.Scale2 == derived.Scale;
                    return Add("IfcDerivedProfileDef", head, Ref(derived.BaseProfile), Add(uniform ? "IfcCartesianTransformationOperator2D" : "IfcCartesianTransformationOperator2DnonUniform",
                        derived.Axis1 == null ? "$" : Direction(derived.Axis1.X, derived.Axis1.Y), derived.Axis2 == null ? "$" : Direction(derived.Axis2.X, derived.Axis2.Y),
                        Point(derived.LocalOrigin.X, derived.LocalOrigin.Y), Real(derived.Scale) + (uniform ? "" : "," + Real(derived.Scale2))), "$");
                case FwRectangleHollowProfile hollow:
                    return Add("IfcRectangleHollowProfileDef", head, Ref(hollow.Position), Real(hollow.XDim), Real(hollow.YDim), Real(hollow.WallThickness),
                        PositiveLength(hollow.InnerFilletRadius), PositiveLength(hollow.RoundingRadius));
                case FwRectangleProfile rectangle:
                    return Add("IfcRectangleProfileDef", head, Ref(rectangle.Position), Real(rectangle.XDim), Real(rectangle.YDim));
                case FwCircleProfile circle:
                    return circle.WallThickness > 0 ? Add("IfcCircleHollowProfileDef", head, Ref(circle.Position), Real(circle.Radius), Real(circle.WallThickness))
                        : Add("IfcCircleProfileDef", head, Ref(circle.Position), Real(circle.Radius));
                case FwEllipseProfile ellipse:
                    return Add("IfcEllipseProfileDef", head, Ref(ellipse.Position), Real(ellipse.SemiAxis1), Real(ellipse.SemiAxis2));
                default:
                    return "$";
            }
        }

        private string Point3(FwPoint p)
        {
            return Point(p.X, p.Y, p.Z);
        }

        /// A cartesian point, written once for its coordinates.
        private string Point(params double[] coordinates)
        {
            string values = List(coordinates.Select(Real));
            return Shared("P" + values, () => Add("IfcCartesianPoint", values));
        }

        private string Direction(FwVector v)
        {
            return v == null ? "$" : Direction(v.X, v.Y, v.Z);
        }

        /// A direction, written once for its ratios.
        private string Direction(params double[] ratios)
        {
            string values = List(ratios.Select(Real));
            return Shared("D" + values, () => Add("IfcDirection", values));
        }
        #endregion

        #region Materials, presentation, properties
        /// The material of an object: material, list, layer set, or (for an occurrence) the usage of a layer set.
        private string Material(FwMaterialSelect select, bool forType)
        {
            switch (select.MaterialType)
            {
                case FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage:
                    if (forType)
                        return Ref(select.MaterialLayerSet);
                    return Memo(select, () => Add("IfcMaterialLayerSetUsage", Ref(select.MaterialLayerSet), Enum(s_layerAxes[(int)select.Axis]),
                        select.DirectionSense == enumDirectionSense.NEGATIVE ? ".NEGATIVE." : ".POSITIVE.", Real(select.Offset) + (m_ifc4 ? ",$" : "")));
                case FwMaterialSelect.enumHoldingHandle.kMaterialLayerSet:
                    return Ref(select.MaterialLayerSet);
                case FwMaterialSelect.enumHoldingHandle.kMaterialList:
                    return Memo(select, () => Add("IfcMaterialList", List(select.MaterialList.Select(Ref))));
                case FwMaterialSelect.enumHoldingHandle.kMaterial:
                    return Ref(select.MaterialList.FirstOrDefault());
                default:
                    return "$";
            }
        }

        /// A surface style of the colour, written once a colour.
        private string SurfaceStyle(FwColourRgb c)
        {
            string rgb = Real(c.Red) + "," + Real(c.Green) + "," + Real(c.Blue);
            return Shared("S" + rgb, () => Add("IfcSurfaceStyle", "$", ".BOTH.", List(Add("IfcSurfaceStyleRendering", Add("IfcColourRgb", "$", rgb), "0.", "$,$,$,$,$,$", ".NOTDEFINED."))));
        }

        /// The styles of a styled item: the surface styles, assigned through a presentation style assignment in IFC2X3.
        private string StyleAssignment(IEnumerable<FwColourRgb> colours)
        {
            string styles = List(colours.Select(SurfaceStyle));
            return m_ifc4 ? styles : List(Shared("A" + styles, () => Add("IfcPresentationStyleAssignment", styles)));
        }

        /// Gives the items their own colours, or else the colour given; a mapped item gives it to the items of its map.
        private void StyleItems(IEnumerable<FwGeometry> items, FwColourRgb colour)
        {
            foreach (FwGeometry item in items)
            {
                var mapped = item as FwMappedGeometry;
                if (mapped != null && mapped.MappingSource != null && mapped.MappingSource.MappedRepresentation != null)
                    StyleItems(mapped.MappingSource.MappedRepresentation.GeometryList, colour);
                List<FwColourRgb> colours = item.PresentationStyles.Select(s => s.Colour).Where(c => c != null).ToList();
                if (colours.Count == 0 && colour != null)
                    colours.Add(colour);
                if (mapped == null && colours.Count > 0 && m_styled.Add(item))
                    Add("IfcStyledItem", Ref(item), StyleAssignment(colours), "$");
            }
        }

        /// The property sets of an object, one a set name, written once.
        private List<string> PropertySets(FwPropertySet sets)
        {
            if (sets == null)
                return new List<string>();
            List<string> result;
            if (!m_propertySets.TryGetValue(sets, out result))
                m_propertySets[sets] = result = sets.PropertyDictionary.Where(p => p.Value.Count > 0)
                    .Select(p => Add("IfcPropertySet", Root(null, p.Key, null), List(p.Value.Select(Ref)))).ToList();
            return new List<string>(result);
        }

        private string WriteProperty(FwProperty property)
        {
            string head = Str(property.Name) + "," + Str(property.Description);
            switch (property)
            {
                case FwPropertySingleValue single:
                    return Add("IfcPropertySingleValue", head, Value(single.Value), "$");
                case FwPropertyBoundedValue bounded:
                    return Add("IfcPropertyBoundedValue", head, Value(bounded.UpperValue), Value(bounded.LowerValue), "$" + (m_ifc4 ? "," + Value(bounded.SetPointValue) : ""));
                case FwPropertyListValue list:
                    return Add("IfcPropertyListValue", head, OptionalList(list.Value.Select(Value).Where(v => v != "$")), "$");
                case FwPropertyEnumeratedValue enumerated:
                    return Add("IfcPropertyEnumeratedValue", head, enumerated.EnumerationValue == null ? "$" : List(Value(enumerated.EnumerationValue)), "$");
                case FwPropertyReferenceValue reference:
                    object target = reference.PropertyReferenceOd;
                    if (target is DateTime && m_ifc4)
                        return Add("IfcPropertySingleValue", head, "IFCDATE(" + Str(((DateTime)target).ToString("yyyy'-'MM'-'dd", CultureInfo.InvariantCulture)) + ")", "$");
                    string referred = target is DateTime ? Add("IfcCalendarDate", Int(((DateTime)target).Day), Int(((DateTime)target).Month), Int(((DateTime)target).Year))
                        : Ref(target as FwEntity);
                    return Add("IfcPropertyReferenceValue", head, "$", referred);
                default:
                    return "$";
            }
        }

        /// A value of a property, typed by the kind of value it was made as.
        private static string Value(FwValue value)
        {
            if (value == null || value.Value == null)
                return "$";
            double number = 0.0;
            bool isNumber = value.GetValue(ref number) && !(value.Value is bool);
            // A value typed as the file that it was read from typed it (_IFCLENGTHMEASURE...): the same type (a logical of 0, 1, 2: .F., .U., .T.).
            string type = value.GetValueType().ToString();
            if (type.StartsWith("_IFC", StringComparison.Ordinal) && !(value.Value is bool))
                return type.Substring(1) + "(" + (value.Value is string ? Str((string)value.Value) : !(value.Value is int) ? Real(number)
                    : type == "_IFCLOGICAL" ? ((int)value.Value == 0 ? ".F." : (int)value.Value == 2 ? ".T." : ".U.") : Int((int)value.Value)) + ")";
            switch (value.GetValueType())
            {
                case enumValueType.AreaMeasureValue: return Typed("IFCAREAMEASURE", value, isNumber, number);
                case enumValueType.IfcMonetaryMeasureValue: return Typed("IFCMONETARYMEASURE", value, isNumber, number);
                case enumValueType.IfcNormalisedRatioMeasureValue: return Typed("IFCNORMALISEDRATIOMEASURE", value, isNumber, number);
                case enumValueType.IfcVolumeMeasureValue: return Typed("IFCVOLUMEMEASURE", value, isNumber, number);
                case enumValueType.VOLUMERATIOREAL: return Typed("IFCVOLUMEMEASURE", value, isNumber, number);
                case enumValueType.POSITIVE_LENGTH_MEASURE: return Typed("IFCPOSITIVELENGTHMEASURE", value, isNumber, number);
                case enumValueType.COUNTERREAL: return Typed("IFCPOSITIVERATIOMEASURE", value, isNumber, number);
                case enumValueType.IfcReal: return Typed("IFCREAL", value, isNumber, number);
                case enumValueType.IfcInteger:
                    return isNumber && value.SimpleValueKind != FwValue.enumSimpleValue.LOGICAL ? "IFCINTEGER(" + Int((long)Math.Round(number)) + ")" : Simple(value, number);
                default: return Simple(value, number);
            }
        }

        /// A value as the simple type of its kind: boolean, logical, label, text, integer or real.
        private static string Simple(FwValue value, double number)
        {
            bool truth = false;
            switch (value.SimpleValueKind)
            {
                case FwValue.enumSimpleValue.BOOLEAN:
                    return "IFCBOOLEAN(" + Bool(value.GetValue(ref truth) ? truth : number != 0) + ")";
                case FwValue.enumSimpleValue.LOGICAL:
                    return "IFCLOGICAL(" + (value.Value is bool ? Bool((bool)value.Value) : number == 0 ? ".F." : number == 1 ? ".U." : ".T.") + ")";
                case FwValue.enumSimpleValue.INTEGER:
                    return "IFCINTEGER(" + Int((long)Math.Round(number)) + ")";
                case FwValue.enumSimpleValue.REAL:
                    return "IFCREAL(" + Real(number) + ")";
                case FwValue.enumSimpleValue.TEXT:
                case FwValue.enumSimpleValue.TYPE_TEXT:
                case FwValue.enumSimpleValue.VALUE_TYPE_WITH_TEXT:
                    return "IFCTEXT(" + Str(value.ToString()) + ")";
                default:
                    string text = value.ToString();
                    return (text.Length > 255 ? "IFCTEXT(" : "IFCLABEL(") + Str(text) + ")";
            }
        }

        private static string Typed(string type, FwValue value, bool isNumber, double number)
        {
            return isNumber ? type + "(" + Real(number) + ")" : "IFCLABEL(" + Str(value.ToString()) + ")";
        }

        private string Quantity(FwPhysicalSimpleQuantity quantity)
        {
            string type = s_quantityTypes[(int)quantity.QuantityType] ?? "IfcQuantityCount";
            return Add(type, Str(quantity.Name), "$", "$", Real(Convert.ToDouble(quantity.Value, CultureInfo.InvariantCulture)) + (m_ifc4 ? ",$" : ""));
        }
        #endregion

        #region Relationships
        /// The relationships that stand for what an object holds: its parts, type, property sets, quantities,
        /// classifications, material, container, openings and fillings, and the colours of its shapes.
        private void Relate(FwObjectBase obj)
        {
            string id = Ref(obj);
            if (obj.AggregationChildren.Count > 0)
                Rel("IfcRelAggregates", id, List(obj.AggregationChildren.Select(Ref)));
            var style = obj as FwStyleBase;
            if (style == null)
            {
                if (Ref(obj.Style) != "$")
                    Group("IfcRelDefinesByType", Ref(obj.Style), id);
                foreach (string propertySet in PropertySets(obj.PropertySets))
                    Group("IfcRelDefinesByProperties", propertySet, id);
            }
            foreach (FwClassificationReference classification in obj.ClassificationRefs)
                Group("IfcRelAssociatesClassification", Ref(classification), id);
            var building = obj as FwBuilding;
            if (building != null && building.ElementQuantitySet != null)
            {
                foreach (FwElementQuantity quantities in building.ElementQuantitySet.Where(q => q.QuantityList.Count > 0))
                    Group("IfcRelDefinesByProperties", Ref(quantities), id);
            }
            FwMaterialSelect material = obj is FwProductBase ? ((FwProductBase)obj).MaterialComponents
                : obj is FwWallStyle ? ((FwWallStyle)obj).LayeredComponents : obj is FwSlabStyle ? ((FwSlabStyle)obj).LayerList : null;
            if (material != null && Material(material, style != null) != "$")
                Group("IfcRelAssociatesMaterial", Material(material, style != null), id);
            var product = obj as FwProductBase;
            if (product == null)
                return;
            var element = product as FwElementBase;
            var grid = product as FwGrid;
            FwSpatialElementBase container = element != null ? element.Container : grid != null ? grid.Container : null;
            if (container != null)
                Group("IfcRelContainedInSpatialStructure", Ref(container), id);
            if (element != null)
            {
                foreach (FwOpening opening in element.OpeningVoids)
                    Rel("IfcRelVoidsElement", id, Ref(opening));
            }
            var filled = product as FwOpening;
            if (filled != null)
            {
                foreach (FwBuildingElementBase filling in filled.ElementFills)
                    Rel("IfcRelFillsElement", id, Ref(filling));
            }
            foreach (FwRepresentation representation in Representations(product))
            {
                AddToLayer(product.Layer, representation);
                bool body = string.Equals(representation.RepresentationIdentifier, "Body", StringComparison.OrdinalIgnoreCase);
                StyleItems(representation.GeometryList, body && product.ObjectPresentation != null ? product.ObjectPresentation.Colour : null);
            }
        }

        /// A relationship that the model keeps between line numbers.
        private void WriteRelationship(FwRelationship relationship)
        {
            string relating = Line(relationship.Relating);
            List<string> related = relationship.Related.Select(Line).Where(r => r != "$").ToList();
            if (relating == "$" || related.Count == 0)
                return;
            switch (relationship.Kind)
            {
                case FwRelationship.GroupAssignment:
                    Rel("IfcRelAssignsToGroup", List(related), "$", relating);
                    break;
                case FwRelationship.ActorAssignment:
                    Rel("IfcRelAssignsToActor", List(related), "$", relating, "$");
                    break;
                case FwRelationship.SpatialContainment:
                case FwRelationship.ClassificationAssociation:
                    foreach (string r in related)
                        Group(relationship.Kind, relating, r);
                    break;
                case FwRelationship.SpaceBoundary:
                    bool isVirtual = m_config.GetEntity(relationship.Related[0]) is FwVirtualElement;
                    NamedRel("IfcRelSpaceBoundary", relationship.Level == 2 ? "2ndLevel" : "1stLevel", null, relating, related[0], Ref(relationship.ConnectionGeometry),
                        isVirtual ? ".VIRTUAL." : ".PHYSICAL.", Enum(relationship.InternalOrExternal.ToString()));
                    break;
                case FwRelationship.WallConnection:
                    Rel("IfcRelConnectsPathElements", relationship.CommonEdge == null ? "$" : Add("IfcConnectionCurveGeometry", Ref(relationship.CommonEdge), "$"),
                        relating, related[0], "()", "()", Enum(s_connectionTypes[(int)relationship.RelatedConnectionType]), Enum(s_connectionTypes[(int)relationship.RelatingConnectionType]));
                    break;
            }
        }

        /// The presentation layers with their representations, the colours and classifications of the
        /// materials, and the map conversion of the context (IFC4).
        private void WriteResourceRelations()
        {
            foreach (KeyValuePair<FwLayer, List<FwRepresentation>> layer in m_layers.Where(l => l.Value.Count > 0))
            {
                Add("IfcPresentationLayerWithStyle", Str(layer.Key.Name), Str(layer.Key.Description), List(layer.Value.Distinct().Select(Ref)), "$", Bool(layer.Key.IsOn),
                    Bool(layer.Key.IsFrozen), Bool(layer.Key.IsBlocked), layer.Key.Color == null ? "()" : List(SurfaceStyle(layer.Key.Color)));
            }
            foreach (FwMaterial material in m_materials.ToList())
            {
                List<FwColourRgb> colours = material.PresentationList.Select(p => p.Colour).Where(c => c != null).ToList();
                if (colours.Count > 0)
                {
                    string item = Add("IfcStyledItem", "$", StyleAssignment(colours), "$");
                    Add("IfcMaterialDefinitionRepresentation", "$", "$", List(Add("IfcStyledRepresentation", Context(), "$", "$", List(item))), Ref(material));
                }
                if (material.Classification != null)
                {
                    if (m_ifc4)
                        Add("IfcExternalReferenceRelationship", "$", "$", Ref(material.Classification), List(Ref(material)));
                    else
                        Add("IfcMaterialClassificationRelationship", List(Ref(material.Classification)), Ref(material));
                }
            }
            FwMapConversion conversion = m_config.MapConversion;
            if (m_ifc4 && conversion != null && conversion.TargetCRS != null)
                Add("IfcMapConversion", Context(), Ref(conversion.TargetCRS), Real(conversion.Eastings), Real(conversion.Northings), Real(conversion.OrthogonalHeight), "$", "$", "$");
        }

        /// Assigns the representation to the layer (layers of one name are one presentation layer).
        private void AddToLayer(FwLayer layer, FwRepresentation representation)
        {
            if (layer == null)
                return;
            layer = m_layers.Keys.FirstOrDefault(l => l.Name == layer.Name) ?? layer;
            List<FwRepresentation> representations;
            if (!m_layers.TryGetValue(layer, out representations))
                m_layers[layer] = representations = new List<FwRepresentation>();
            if (representation != null && representation.GeometryList.Count > 0)
                representations.Add(representation);
        }

        /// The entity of the model under the line number.
        private string Line(ulong lineNumber)
        {
            return Ref(m_config.GetEntity(lineNumber));
        }

        /// Adds an object to the relationship of a kind that has the relating one (written at the end, one a relating object).
        private void Group(string type, string relating, string related)
        {
            List<string> list;
            if (!m_groups.TryGetValue(type + relating, out list))
                m_groups[type + relating] = list = new List<string>();
            list.Add(related);
        }

        private string Rel(string type, params string[] tail)
        {
            return NamedRel(type, null, null, tail);
        }

        private string NamedRel(string type, string name, string description, params string[] tail)
        {
            return Add(type, new[] { Root(null, name, description) }.Concat(tail).ToArray());
        }
        #endregion

        #region Lines and values
        /// Writes an entity line under the next number and returns its reference.
        private string Add(string type, params string[] attributes)
        {
            string id = "#" + (++m_count).ToString(CultureInfo.InvariantCulture);
            m_out.Write(id + "=" + type.ToUpperInvariant() + "(" + string.Join(",", attributes) + ");\n");
            return id;
        }

        /// An entity written once for the key.
        private string Memo(object key, Func<string> write)
        {
            string id;
            if (!m_refs.TryGetValue(key, out id))
                m_refs[key] = id = write();
            return id;
        }

        /// An entity written once for a value.
        private string Shared(string key, Func<string> write)
        {
            string id;
            if (!m_shared.TryGetValue(key, out id))
                m_shared[key] = id = write();
            return id;
        }

        /// The attributes of a rooted entity: GUID (a new one when none is given), owner history, name, description.
        private string Root(string globalId, string name, string description)
        {
            return Str(globalId ?? FwUtils.GenerateGUID()) + "," + OwnerHistory() + "," + Str(name) + "," + Str(description);
        }

        private string ObjectHead(FwObjectBase obj)
        {
            return Root(obj.GlobalId, obj.Name, obj.Description) + "," + Str(obj.ObjectType);
        }

        /// The representations of the product that have items.
        private static List<FwRepresentation> Representations(FwProductBase product)
        {
            return product.Representations.Where(r => r.GeometryList.Count > 0).ToList();
        }

        private string ProductHead(FwProductBase product)
        {
            List<FwRepresentation> representations = Representations(product);
            string shape = representations.Count == 0 ? "$" : Add("IfcProductDefinitionShape", "$", "$", List(representations.Select(Ref)));
            return ObjectHead(product) + "," + Ref(product.Placement) + "," + shape;
        }

        private static string List(params string[] items)
        {
            return List((IEnumerable<string>)items);
        }

        private static string List(IEnumerable<string> items)
        {
            return "(" + string.Join(",", items) + ")";
        }

        /// A list, or unset when empty.
        private static string OptionalList(IEnumerable<string> items)
        {
            return items.Any() ? List(items) : "$";
        }

        /// A list of the one entity, or unset.
        private string OptionalList(FwEntity entity)
        {
            return entity == null ? "$" : List(Ref(entity));
        }

        /// A list of the one string, or unset.
        private static string OptionalList(string text)
        {
            return string.IsNullOrEmpty(text) ? "$" : List(Str(text));
        }

        private static string Enum(string name)
        {
            return "." + name + ".";
        }

        private static string Bool(bool value)
        {
            return value ? ".T." : ".F.";
        }

        private static string Int(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// A real with its decimal point (2., 1.5, 1.E-05).
        private static string Real(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                value = 0.0;
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            int exponent = text.IndexOf('E');
            if (text.IndexOf('.') < 0)
                text = exponent < 0 ? text + "." : text.Insert(exponent, ".");
            return text;
        }

        /// A positive length, or unset when it is not.
        private static string PositiveLength(double value)
        {
            return value > 0 ? Real(value) : "$";
        }

        /// A string: quotes and backslashes doubled, characters beyond printable ASCII as \X2\ (or \X4\) hex runs.
        private static string Str(string text)
        {
            if (text == null)
                return "$";
            var b = new StringBuilder("'");
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c >= ' ' && c <= '~')
                {
                    b.Append(c == '\'' ? "''" : c == '\\' ? "\\\\" : c.ToString());
                    continue;
                }
                int end = i;
                while (end < text.Length && (text[end] < ' ' || text[end] > '~'))
                    end++;
                bool wide = Enumerable.Range(i, end - i).Any(k => char.IsSurrogatePair(text, k));
                b.Append(wide ? "\\X4\\" : "\\X2\\");
                for (int k = i; k < end; k++)
                    b.Append(wide ? (char.IsSurrogatePair(text, k) ? char.ConvertToUtf32(text[k], text[++k]) : text[k]).ToString("X8") : ((int)text[k]).ToString("X4"));
                b.Append("\\X0\\");
                i = end - 1;
            }
            return b.Append('\'').ToString();
        }

        /// Compares keys by identity (vectors and others compare equal by value).
        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }
        #endregion
    }
}
