/*
 * Represents a building in the spatial hierarchy during IFC exchange and converts it in both
 * directions. Export builds or reuses a framework building object and places it relative to its
 * parent container. It copies names, composition type, property and quantity sets, elevations and
 * the shared postal address onto that object, then stores it back in FwObject. Import reads the
 * same data either from a cached parse-tree node (when UseATF is set) or from the framework
 * object, adds child buildings and storeys as spatial elements, and registers the postal address
 * with the resource manager. CreateSlimObject and the conversion helpers turn the imported
 * property and quantity sets into internal property sets. Both directions return early when the
 * controller is stopped, and they catch and log exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

using Autodesk.Aec.DatabaseServices;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;

using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Spatial container for a building. The two elevations are kept in fields so they survive the
    /// removal of the attributes property set and can be written to the framework object or to
    /// property data.
    /// </summary>
    class OpBuilding : OpSpatialContainerBase
    {
        /// <summary>
        /// IFC type name handed to the base class through IfcAttributePPSetString.
        /// </summary>
        public static readonly String s_propIfcBuilding = "IfcBuilding";

        /// <summary>
        /// Defaults to 0.0 for objects built from a name and matrix. Import replaces it, with
        /// -999.0 when the cached node has no value.
        /// </summary>
        private double m_terrainElevation;
        private double m_refHeightElevation;

        // Userdefined Base Quantities
        private OpPropertySet m_convertedBaseQSet;
        /// <summary>
        /// Quantity sets as imported from the framework building. Export forwards them only when
        /// the list is non-empty, and ConvertQSet scans it for the base quantities set.
        /// </summary>
        private IList<FwElementQuantity> m_quantitySets = new List<FwElementQuantity>();

        /// <summary>
        /// These names must match the property names inside the attributes property set:
        /// UpdateObjectAttributesFromPSet reads them, and getAttributes writes them back.
        /// </summary>
        private static readonly string PROPERTY_NAME_REFERENCE_HEIGHT_ELEVATION = "Reference Height Elevation";
        private static readonly string PROPERTY_NAME_TERRAIN_ELEVATION = "Terrain Elevation";
        /// <summary>
        /// Name of the attributes property set, taken from the shared interop constants and
        /// returned by ObjectAttributesPSetName.
        /// </summary>
        private static readonly string s_propertySetBld = AecIfcInteropCommon.IFC_BUILDING_PSET_NAME;

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcBuilding;
        }

        public double TerrainElevation
        {
            get { return m_terrainElevation; }
            set { m_terrainElevation = value; }
        }

        public double ReferenceHeightElevation
        {
            get { return m_refHeightElevation; }
            set { m_refHeightElevation = value; }
        }

        public IList<FwElementQuantity> QuantitySets
        {
            get { return m_quantitySets; }
            set { m_quantitySets = value; }
        }

        public OpPropertySet ConvertedBaseQuantitySet
        {
            get { return m_convertedBaseQSet; }
            set { m_convertedBaseQSet = value; }
        }

        /// <summary>
        /// Both elevations start at zero, and each constructor overload ends up with its own fresh,
        /// empty quantity list.
        /// </summary>
        public OpBuilding(string name, Matrix3d absCoordinate)
            : base(name, absCoordinate)
        {
            m_terrainElevation = 0.0;
            m_refHeightElevation = 0.0;
            m_quantitySets = new List<FwElementQuantity>();
        }

        /// <summary>
        /// Used by CreateSlimObject, which passes the absolute coordinate converted to a matrix and
        /// the description.
        /// </summary>
        public OpBuilding(string name, Matrix3d absCoordinate, string description)
            : this(name, absCoordinate)
        {
            Description = description;
            m_quantitySets = new List<FwElementQuantity>();
        }

        /// <summary>
        /// Export order matters. The placement is computed first. Attributes are pulled out of the
        /// attributes property set before the remaining sets are attached. Missing GUID, name and
        /// description are then filled in, and FwObject is assigned only at the end, so a failure
        /// earlier leaves the previous FwObject in place.
        /// </summary>
        public override void Export()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Snapshot of the warning count. The finally block compares against it and adds one
            // summary warning when any warning was logged during this export.
            int warningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                string hierarchicalRelationName = string.Empty;
                string hierarchicalRelationDescription = string.Empty;

                FwPlacement placement;
                // export as nested hierarchy when the project exists
                if (Container != null && !(Container is OpProject))
                {
                    //Project -> Site -> Building -> BSG -> SE -> Window. CS is relative to nearest OpSpatialElement. If building is directly in project coordinate = Indentity,ZAxis=(0,0,1),XAxis=(1,0,0), Point = (0,0,0)
                    Matrix3d containerCoordinate = OpUtils.FwCoordToAcadMatrix3d(this.AbsCoordinate);
                    // The local placement is the transform between the parent's absolute
                    // coordinate system and this building's, so a building inside a site gets
                    // coordinates relative to the site rather than to the world.
                    Matrix3d parentContainerCoordinate = OpUtils.FwCoordToAcadMatrix3d(this.Container.AbsCoordinate);
                    Matrix3d objectToParent = OpUtils.GetTransformationBetweenMatrixs(parentContainerCoordinate, containerCoordinate);
                    FwCoordinate localPlacement = OpUtils.AcadCoord3dToFwCoord(objectToParent.CoordinateSystem3d);

                    // The parent's framework object becomes the placement reference, so the parent
                    // must already hold its FwObject when this runs.
                    FwProductBase parentContainerfwObject = this.Container.FwObject as FwProductBase;
                    placement = new FwPlacement(ref localPlacement, ref parentContainerfwObject);

                }
                else
                {
                    // With no container, or with a project as container, the absolute coordinate
                    // is used directly as the placement.
                    FwCoordinate localPlacement = this.AbsCoordinate;
                    placement = new FwPlacement(ref localPlacement);
                }

                // An existing framework building is reused as it is. A new one is created only
                // when FwObject is not a building, with an empty relation name and description and
                // the placement computed above.
                FwBuilding building = FwObject as FwBuilding;
                if (building == null)
                {
                    building = new FwBuilding(ref hierarchicalRelationName, ref hierarchicalRelationDescription, ref placement);
                }
                // The container's framework object becomes the aggregation parent, linking the
                // building under its site or project.
                OpSpatialContainerBase container = this.Container;
                FwObjectBase fwContainer = container.FwObject;
                building.AggregationParent = fwContainer;

                // Update fw attributes from pset
                UpdateObjectAttributesFromPSet();
                // This runs after UpdateObjectAttributesFromPSet has copied the elevations. An
                // empty GUID gets a newly generated building-level GUID that is stored on this
                // object, so exporting again reuses it.
                if (string.IsNullOrEmpty(this.GUID))
                {
                    this.GUID = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Building);
                }
                // Name and description fall back to values read from the source AEC object only
                // when they are empty.
                if (string.IsNullOrEmpty(this.Name))
                {
                    this.Name = GetNameFromAECObject(AecIfcInteropCommon.Building);
                }
                if (string.IsNullOrEmpty(this.Description))
                {
                    this.Description = GetDescriptionFromAECObject();
                }

                building.GlobalId = this.GUID;
                building.Name = this.Name;
                building.Description = this.Description;
                building.LongName = this.LongName;
                building.ObjectType = this.ObjectType;
                if (this.CompositionType != null)
                {
                    // Each enum name has any leading 'k', 'I', 'f' or 'c' characters trimmed and
                    // is compared case-insensitively, so a stored "complex" maps to COMPLEX.
                    // Unmatched text becomes Undefined, while a null CompositionType leaves the
                    // framework value untouched.
                    if (string.Compare(this.CompositionType, enumCompositionType.COMPLEX.ToString().TrimStart(new Char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        building.CompositionType = enumCompositionType.COMPLEX;
                    }
                    else if (string.Compare(this.CompositionType, enumCompositionType.ELEMENT.ToString().TrimStart(new Char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        building.CompositionType = enumCompositionType.ELEMENT;
                    }
                    else if (string.Compare(this.CompositionType, enumCompositionType.PARTIAL.ToString().TrimStart(new Char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        building.CompositionType = enumCompositionType.PARTIAL;
                    }
                    else
                    {
                        building.CompositionType = enumCompositionType.Undefined;
                    }
                }

                // By now the attributes property set has been removed from PropertySets, so only
                // the remaining sets are exported.
                if (PropertySets != null)
                {
                    building.PropertySets = PropertySets;
                }
                if (this.QuantitySets.Count > 0)
                {
                    building.ElementQuantitySet = QuantitySets;
                }

                // Set the Building related propertyset
                building.ReferenceHeightElevation = ReferenceHeightElevation;
                // Elevations come from the fields, which UpdateObjectAttributesFromPSet may have
                // just overwritten from the property set.
                building.TerrainElevation = TerrainElevation;

                // Translate address
                if (OpResourceManager.GetInstance().IfcAddress.Address != null)
                {
                    // Export address from database
                    IfcPostalAddress ifcAddress = OpResourceManager.GetInstance().IfcAddress.Address;
                    // The address is held by the resource manager rather than by this object, so
                    // every building exported in the run exports and attaches that same address.
                    ifcAddress.Export();
                    building.Address = ifcAddress.FwObj as FwPostalAddress;
                }

                // Generate HRN
                building.Generate();

                // Set project FwObject
                this.FwObject = building;
            }
            catch (System.IO.IOException except)
            {
                // IO, out-of-memory and external errors abort the whole operation with an error
                // state. The framework and generic exception handlers below only log and let the
                // caller continue.
                AppLogger.LogException(except);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException memoryException)
            {
                AppLogger.LogException(memoryException);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (ExternalException externalException)
            {
                AppLogger.LogException(externalException);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException acadCallstackException)
            {
                AppLogger.LogException(acadCallstackException);
                String logError = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION,
                                              "OpBuilding",
                                              0);
                logError += Environment.NewLine;
                AppLogger.LogError(logError);
            }
            catch (Exception except)
            {
                AppLogger.LogException(except);
                String logError = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                                              "OpBuilding",
                                              0);
                logError += Environment.NewLine;
                AppLogger.LogError(logError);

            }
            finally
            {
                if (warningCount != AppLogger.GetMessageStackWarningCount())
                {
                    String logError = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING,
                                                            "OpBuilding",
                                                            0);
                    logError += Environment.NewLine;
                    AppLogger.LogWarning(logError);

                }
            }
        }

        /// <summary>
        /// The base class reads its attributes first. This method then scans the attributes
        /// property set for the two elevation properties, accepting only single values of double
        /// type. A missing set leaves the elevations unchanged, and a found set is removed
        /// afterwards so it is not exported again as an ordinary property set.
        /// </summary>
        protected override void UpdateObjectAttributesFromPSet()
        {
            base.UpdateObjectAttributesFromPSet();
            if (PropertySets == null)
            {
                return;
            }

            if (!PropertySets.PropertyDictionary.ContainsKey(ObjectAttributesPSetName()))
            {
                return;
            }

            IList<FwProperty> properties = PropertySets.PropertyDictionary[ObjectAttributesPSetName()];
            foreach (FwProperty property in properties)
            {
                FwPropertySingleValue fw_singleValue = property as FwPropertySingleValue;
                if (fw_singleValue != null)
                {
                    if(!string.IsNullOrEmpty(property.Name) && (fw_singleValue.Value!=null))
                    {
                        // Names are matched with ordinal, case-sensitive Equals, so a property
                        // named "terrain elevation" would be ignored.
                        if (property.Name.Equals(PROPERTY_NAME_REFERENCE_HEIGHT_ELEVATION))
                        {
                            // A value of any other data type is skipped, and the field keeps its
                            // previous value.
                            if (fw_singleValue.Value.DataType == FwValue.enumType.doubleValue)
                            {
                                double value_ReferenceHeightElevation = 0.0;
                                fw_singleValue.Value.GetValue(ref value_ReferenceHeightElevation);
                                ReferenceHeightElevation = value_ReferenceHeightElevation;
                            }
                        }
                        else if (property.Name.Equals(PROPERTY_NAME_TERRAIN_ELEVATION))
                        {
                            if (fw_singleValue.Value.DataType == FwValue.enumType.doubleValue)
                            {
                                double value_TerrainElevation = 0.0;
                                fw_singleValue.Value.GetValue(ref value_TerrainElevation);
                                TerrainElevation = value_TerrainElevation;
                            }
                        }
                    }
                }
            }

            // Remove the attributes PSet from the PSet list after copying the attributes
            PropertySets.PropertyDictionary.Remove(ObjectAttributesPSetName());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fwObject">FwObjectBase</param>
        public OpBuilding(FwObjectBase fwObject)
            : base(fwObject)
        {
        }
        /// <summary>
        /// Built from a cached parse-tree node. Import reads all attributes from that node when
        /// UseATF is set.
        /// </summary>
        public OpBuilding(AecIfcCacheNode cacheNode)
            : base(cacheNode)
        { }

        /// <summary>
        /// Lazily yields child containers, each with Container set to this building. As an
        /// iterator, it creates nothing until Import enumerates it, which lets Import stop between
        /// children when the operation is cancelled.
        /// </summary>
        private IEnumerable<OpSpatialContainerBase> GetImportSpatialElements()
        {
            FwBuilding building;
            if (UseATF)
            {
                // Cached children are visited in ascending StepId order.
                foreach (var aggregateChild in ATFCacheNode.AggregatedChildren.OrderBy(n => n.StepId))
                {
                    // Type names are compared case-insensitively: nested buildings become
                    // OpBuilding, and storeys become OpBuildingStorey.
                    if (string.Equals(aggregateChild.IfcType, "IfcBuilding", StringComparison.OrdinalIgnoreCase))
                    {
                        OpBuilding spatialContainer = new OpBuilding(aggregateChild);
                        spatialContainer.Container = this;
                        yield return spatialContainer;
                    }
                    else if (string.Equals(aggregateChild.IfcType, "IfcBuildingStorey", StringComparison.OrdinalIgnoreCase))
                    {
                        OpBuildingStorey spatialContainer = new OpBuildingStorey(aggregateChild);
                        spatialContainer.Container = this;
                        yield return spatialContainer;
                    }
                    else
                    {
                        // Any other aggregated type is skipped with a warning instead of failing
                        // the import.
                        AecAtfLogger.LogWarning("Unsupported SpatialContainer:{0} in {1}", aggregateChild, ATFCacheNode);
                    }
                }
            }
            else
            {
                building = FwObject as FwBuilding;
                // The framework building's storey list may also hold buildings. Entries of other
                // types are skipped without a warning, unlike the cached path.
                foreach (var aggregateChild in building.BuildingStoreys)
                {
                    if (aggregateChild is FwBuilding)
                    {
                        OpBuilding container = new OpBuilding(aggregateChild);
                        container.Container = this;
                        yield return container;
                    }
                    else if (aggregateChild is FwBuildingStorey)
                    {
                        OpBuildingStorey container = new OpBuildingStorey(aggregateChild);
                        container.Container = this;
                        yield return container;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the building's postal address, reusing an entry already registered in the
        /// resource manager so a shared address is imported once. Returns null when the building
        /// has no address.
        /// </summary>
        private IfcPostalAddress GetImportAddress()
        {
            if (UseATF)
            {
                AecIfcSpecialAttrDictionary addrSpecialAttr = ATFCacheNode.GetSpecialAttributes("IfcPostalAddress").FirstOrDefault();
                if (addrSpecialAttr == null)
                    return null;
                // Looked up by the special attribute's step id. On a miss, an address built from
                // the attribute is registered.
                IfcPostalAddress address = OpResourceManager.GetInstance().AddressRes[addrSpecialAttr.GetStepId()] as IfcPostalAddress;
                if (address == null)
                {
                    address = new IfcPostalAddress(addrSpecialAttr);
                    OpResourceManager.GetInstance().AddressRes.Addresses.Add(address);
                }
                return address;
            }
            else
            {
                FwBuilding building = FwObject as FwBuilding;
                FwPostalAddress fwAddress = building.Address as FwPostalAddress;
                if (fwAddress != null)
                {
                    // The key is "#" followed by the framework line number, so line number 42
                    // gives "#42". On a miss, the address is imported before it is registered.
                    IfcPostalAddress address = OpResourceManager.GetInstance().AddressRes["#" + fwAddress.GetOdIfcLineNumber().ToString()] as IfcPostalAddress;
                    if (address == null)
                    {
                        address = new IfcPostalAddress(fwAddress);
                        address.Import();

                        OpResourceManager.GetInstance().AddressRes.Addresses.Add(address);
                    }
                    return address;
                }
                return null;
            }
        }

        /// <summary>
        /// Fills this object from the cached node or the framework building, then adds child
        /// containers, then sets name, description, GUID, long name and address. A cancellation
        /// between children returns before any name or address is set.
        /// </summary>
        public override void Import()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            int warningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                if (UseATF)
                {
                    // Missing cached attributes fall back to "ELEMENT", an empty object type and
                    // -999.0 for both elevations.
                    CompositionType = ATFCacheNode.GetAttributeValueOrDefault<string>("compositiontype", "ELEMENT");
                    ObjectType = ATFCacheNode.GetAttributeValueOrDefault<string>("objecttype", string.Empty);
                    ReferenceHeightElevation = ATFCacheNode.GetAttributeValueOrDefault<double>("ElevationOfRefHeight", -999.0);
                    TerrainElevation = ATFCacheNode.GetAttributeValueOrDefault<double>("ElevationOfTerrain", -999.0);
                    // The absolute coordinate comes from the resolved import placement of the
                    // cached node.
                    m_absCoordinate = OpUtils.AcadCoord3dToFwCoord(GetImportPlacement().CoordinateSystem3d);
                }
                else
                {
                    FwBuilding building = (FwObject as FwBuilding);
                    // Retrieve runs before any property is read from the framework building.
                    building.Retrieve();
                    // An Undefined composition type leaves CompositionType at its current value.
                    // Other values are stored with leading 'k', 'I', 'f' and 'c' characters
                    // trimmed, the same form Export compares against.
                    if (building.CompositionType != enumCompositionType.Undefined)
                    {
                        CompositionType = building.CompositionType.ToString().TrimStart(new Char[] { 'k', 'I', 'f', 'c' });
                    }
                    ObjectType = building.ObjectType;
                    PropertySets = building.PropertySets;
                    QuantitySets = building.ElementQuantitySet;
                    ReferenceHeightElevation = building.ReferenceHeightElevation;
                    TerrainElevation = building.TerrainElevation;
                    // Both the placement and its relative placement must be present to compute an
                    // absolute coordinate.
                    if (building.Placement != null && building.Placement.RelativePlacement != null)
                    {
                        // Set the building's AbsCoordinate by getting placement information
                        this.m_absCoordinate = OpUtils.GetAbsolutePlacement(building.Placement);
                    }
                    else
                    {
                        // If no building's placement info,use default values of world CS.
                        this.m_absCoordinate = new FwCoordinate(new FwPoint(0.0, 0.0, 0.0), new FwVector(1.0, 0.0, 0.0), new FwVector(0.0, 1.0, 0.0), new FwVector(0.0, 0.0, 1.0));
                    }
                }

                foreach (var spatial in GetImportSpatialElements())
                {
                    // Checked before each child is added, so a stop request leaves the children
                    // added so far in place.
                    if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                    {
                        AppLogger.LogDebug("Import cancelled");
                        return;
                    }
                    this.AddSpatialElement(spatial);
                }
                this.Name = GetImportName();
                // An empty imported name is replaced by the localized default name.
                this.Name = string.IsNullOrEmpty(this.Name) ? this.DefaultLocalizedName : this.Name;
                this.Description = GetImportDescription();
                this.GUID = GetImportGuid();
                this.LongName = GetImportLongName();

                // Only a found address overwrites the shared address in the resource manager, so a
                // building without one keeps the address set earlier in the run.
                IfcPostalAddress ifcAddress = GetImportAddress();
                if (ifcAddress != null)
                {
                    OpResourceManager.GetInstance().IfcAddress.Address = ifcAddress;
                }
            }
            catch (System.IO.IOException except)
            {
                AppLogger.LogException(except);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException memoryException)
            {
                AppLogger.LogException(memoryException);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (ExternalException externalException)
            {
                AppLogger.LogException(externalException);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException acadCallstackException)
            {
                AppLogger.LogException(acadCallstackException);
                String logError = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                              "OpBuilding",
                                              FwObject.GetOdIfcLineNumber());
                logError += Environment.NewLine;
                AppLogger.LogError(logError);
            }
            catch (Exception except)
            {
                AppLogger.LogException(except);
                String logError = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION,
                                              "OpBuilding",
                                              FwObject.GetOdIfcLineNumber());
                logError += Environment.NewLine;
                AppLogger.LogError(logError);

            }
            finally
            {
                if (warningCount != AppLogger.GetMessageStackWarningCount())
                {
                    String logError = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING,
                                                            "OpBuilding",
                                                            FwObject.GetOdIfcLineNumber());
                    logError += Environment.NewLine;
                    AppLogger.LogWarning(logError);

                }
            }
        }

        /// <summary>
        /// Builds a detached copy that holds converted internal property sets and base quantities
        /// instead of framework sets. Elevations, composition type and object type are copied as
        /// values.
        /// </summary>
        public override OpSpatialContainerBase CreateSlimObject()
        {
            OpBuilding slimBuilding = new OpBuilding(this.Name, OpUtils.FwCoordToAcadMatrix3d(this.AbsCoordinate), this.Description);
            slimBuilding.GUID = GUID;
            slimBuilding.LongName = LongName;
            // Both conversions read this object's imported data, so PropertySets and the quantity
            // list must already be filled by Import.
            slimBuilding.ConvertedPropertySets = ConvertBuildingPSet();
            slimBuilding.ConvertedBaseQuantitySet = ConvertQSet();
            slimBuilding.ReferenceHeightElevation = ReferenceHeightElevation;

            slimBuilding.TerrainElevation = TerrainElevation;

            slimBuilding.CompositionType = CompositionType;
            slimBuilding.ObjectType = ObjectType;

            return slimBuilding;
        }

        protected override string ObjectAttributesPSetName()
        {
            return s_propertySetBld;
        }

        /// <summary>
        /// Writes attributes into property data on the AEC object. Returns without writing when the
        /// object, the definition id or the object's database is missing. Otherwise the base class
        /// writes its attributes first, followed by the two elevations.
        /// </summary>
        protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject)
        {
            if (aecObject == null)
                return;
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database acSiteDatabase = aecObject.Database;
            if (acSiteDatabase == null)
                return;

            base.getAttributes(idPPsetDef, aecObject);

            //set the user defined pset data
            OpPropertySetUtils.SetPropertyData(acSiteDatabase, aecObject, idPPsetDef, PROPERTY_NAME_REFERENCE_HEIGHT_ELEVATION, ReferenceHeightElevation);
            OpPropertySetUtils.SetPropertyData(acSiteDatabase, aecObject, idPPsetDef, PROPERTY_NAME_TERRAIN_ELEVATION, TerrainElevation);
        }

        /// <summary>
        /// Turns framework property sets into internal property sets. Custom sets and sets with no
        /// properties are skipped, and an empty list is returned when there is nothing to convert.
        /// </summary>
        private IList<OpPropertySet> ConvertBuildingPSet()
        {
            if (UseATF)
            {
                // With a cached node, the conversion is handed entirely to the shared cached-node
                // helper.
                return GetPropertySetsAtf(null, false);
            }

            IList<OpPropertySet> convertedPSets = new List<OpPropertySet>();
            FwPropertySet pSet = this.PropertySets;
            if (pSet == null)
                return convertedPSets;

            if (pSet.PropertyDictionary == null)
                return convertedPSets;

            if (pSet.PropertyDictionary.Count < 1)
                return convertedPSets;

            foreach (var pPset in pSet.PropertyDictionary)
            {
                IList<FwProperty> fw_Properties = pPset.Value;
                // A set name with a null or empty property list is logged and skipped rather than
                // producing an empty set.
                if (fw_Properties == null || fw_Properties.Count < 1)
                {
                    AppLogger.LogWarning("FW properties is null while it has a property set definition");
                    continue;
                }

                string pSetName = pPset.Key;

                // Only non-custom sets are converted, and each gets a fingerprint built from its
                // name and properties.
                if (!Globals.IsCustomPset(pSetName))
                {
                    OpPSetFingerPrint fingerPrint = OpFingerprintPSetController.GetInstance().CreateFingerPrint(pSetName, fw_Properties);
                    OpPropertySet propertySet = new OpPropertySet(fingerPrint);
                    foreach (FwProperty fw_property in fw_Properties)
                    {
                        if (fw_property != null)
                        {
                            if (fw_property is FwPropertyListValue)
                            {
                                // Export the Internal PSet and fingerprint from the OdIfc Pset which has a list value.
                                FwPropertyListValue fw_plVal = fw_property as FwPropertyListValue;
                                // List values are kept only in Pset_BuildingUse, and each non-null
                                // entry is followed by ";", so values A and B give "A;B;". List
                                // values in other sets are dropped.
                                if ((fw_plVal != null) && (string.Compare(pSetName, AecIfcDNTResource.Pset_BuildingUse, StringComparison.OrdinalIgnoreCase) == 0))
                                {
                                    string plValue = string.Empty;
                                    IList<FwValue> fwValueList = fw_plVal.Value;
                                    int noOfElem = fwValueList.Count;
                                    for (int idx = 0; idx < noOfElem; ++idx)
                                    {
                                        FwValue fwValue_idx = fwValueList[idx];
                                        if (fwValue_idx != null)
                                        {
                                            string strValue = OpUtils.GetStringFromFwValue(fwValue_idx);
                                            plValue += strValue;
                                            plValue += ";";
                                        }
                                    }
                                    OpPropertySetData interPSetData = new OpPropertySetData(fw_property.Name, plValue);
                                    propertySet.Add(interPSetData);
                                }
                            }
                            else if (fw_property is FwPropertyBoundedValue)
                            {
                                FwPropertyBoundedValue fw_bvProperty = fw_property as FwPropertyBoundedValue;

                                // Bounded values are likewise kept only in Pset_BuildingUse, and
                                // only when at least one of the three bounds exists.
                                if ((fw_bvProperty != null) && (string.Compare(pSetName, AecIfcDNTResource.Pset_BuildingUse, StringComparison.OrdinalIgnoreCase) == 0))
                                {
                                    string bvValue = string.Empty;
                                    FwValue fwUpperValue = fw_bvProperty.UpperValue;
                                    FwValue fwLowerValue = fw_bvProperty.LowerValue;
                                    FwValue fwSetPointValue = fw_bvProperty.SetPointValue;
                                    if (fwUpperValue != null || fwLowerValue != null || fwSetPointValue != null)
                                    {
                                        // Missing bounds count as 0, and numbers use the current
                                        // culture's ToString. For upper 5, lower 2 and no set
                                        // point, the text is "[5,2]" for 2x schemas and "[5,2,0]"
                                        // for 4x schemas. If neither schema check holds, an empty
                                        // string is stored.
                                        double dUpperValue = 0;
                                        string strUpperValue = string.Empty;
                                        if (fwUpperValue != null)
                                        {
                                            fwUpperValue.GetValue(ref dUpperValue);
                                        }
                                        strUpperValue = dUpperValue.ToString();

                                        double dLowerValue = 0;
                                        string strLowerValue = string.Empty;
                                        if (fwLowerValue != null)
                                        {
                                            fwLowerValue.GetValue(ref dLowerValue);
                                        }
                                        strLowerValue = dLowerValue.ToString();

                                        double dSetPointValue = 0;
                                        string strSetPointValue = string.Empty;
                                        if (fwSetPointValue != null)
                                        {
                                            fwSetPointValue.GetValue(ref dSetPointValue);
                                        }
                                        strSetPointValue = dSetPointValue.ToString();

                                        if (OpUtils.IsSchema2xx())
                                        {
                                            bvValue += "[";
                                            bvValue += strUpperValue;
                                            bvValue += ",";
                                            bvValue += strLowerValue;
                                            bvValue += "]";
                                        }
                                        else if (OpUtils.IsSchema4xx())
                                        {
                                            bvValue += "[";
                                            bvValue += strUpperValue;
                                            bvValue += ",";
                                            bvValue += strLowerValue;
                                            bvValue += ",";
                                            bvValue += strSetPointValue;
                                            bvValue += "]";
                                        }

                                        OpPropertySetData interPSetData = new OpPropertySetData(fw_property.Name, bvValue);
                                        propertySet.Add(interPSetData);
                                    }
                                }
                            }
                            else
                            {
                                // All other property kinds are converted directly from the
                                // framework property.
                                OpPropertySetData interPSetData = new OpPropertySetData(fw_property);
                                propertySet.Add(interPSetData);
                            }
                        }
                    }
                    // The set is added even when every property in it was dropped.
                    convertedPSets.Add(propertySet);
                }
            }
            return convertedPSets;
        }

        /// <summary>
        /// Finds the base quantities set and converts it. Returns null when the list is empty or no
        /// set matches.
        /// </summary>
        private OpPropertySet ConvertQSet()
        {
            if (UseATF)
            {
                // Cached path: returns the first quantity set whose fingerprint name starts with
                // the base quantities name, compared case-insensitively, or null.
                return GetQuantitySetsAtf(ATFCacheNode, false).Where(opSet => opSet.FingerPrint.Name.StartsWith(AecIfcDNTResource.BaseQuantities, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }

            OpPropertySet baseQuantitySetWord = null;
            if (m_quantitySets.Count <= 0)
                return baseQuantitySetWord;

            foreach (FwElementQuantity fw_elementQuantity in m_quantitySets)
            {
                string quantitySetName = fw_elementQuantity.Name;
                // The framework path needs an exact, case-insensitive name match rather than a
                // prefix.
                if (string.Compare(quantitySetName, AecIfcDNTResource.BaseQuantities, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    OpPSetFingerPrint fingerPrint = OpFingerprintPSetController.GetInstance().CreateFingerPrint(AecIfcDNTResource.BaseQuantities, null);
                    baseQuantitySetWord = new OpPropertySet(fingerPrint);
                    IList<FwPhysicalQuantity> quantityList = fw_elementQuantity.QuantityList;
                    foreach (FwPhysicalQuantity fw_physicalQuantity in fw_elementQuantity.QuantityList)
                    {
                        // Only simple quantities are converted; others are logged with their type
                        // name and skipped.
                        if (!(fw_physicalQuantity is FwPhysicalSimpleQuantity))
                        {
                            AppLogger.LogWarning(String.Format("Unsupported FwPhysicalQuantity - {0}", fw_physicalQuantity.GetType().Name));
                            continue;
                        }

                        FwPhysicalSimpleQuantity fw_pSimpleQuantity = fw_physicalQuantity as FwPhysicalSimpleQuantity;
                        OpPropertySetData interPSetData = new OpPropertySetData(fw_pSimpleQuantity);
                        baseQuantitySetWord.Add(interPSetData);
                    }
                    // Stops at the first matching set, so any later set with the same name is
                    // ignored.
                    break;
                }
            }
            return baseQuantitySetWord;
        }

        public IList<OpBuildingStorey> GetContainedBuildingStorey()
        {
            IList<OpBuildingStorey> buildingStoreys = new List<OpBuildingStorey>();

            return buildingStoreys;
        }

        /// <summary>
        /// GetBuildingElements
        /// </summary>
        /// <returns></returns>
        public void GetBuildingElements(IDictionary<String, IList<OpObjectBase>> construct)
        {
            // Add throws when "ConstructName" is already a key, so calling this twice with the
            // same dictionary fails.
            IList<OpObjectBase> elements = new List<OpObjectBase>();
            construct.Add("ConstructName", elements);
        }
    }
}
