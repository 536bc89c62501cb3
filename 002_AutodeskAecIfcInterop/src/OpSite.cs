/*
 * Maps an IFC site to and from the drawing in both directions. Export fills a framework site
 * object from this object's placement, attributes, property sets and geographic location, then
 * generates it. Import reads the same data back, either from a cached file node when UseATF is set
 * or from a retrieved framework site, and attaches a child OpBuilding for each building found.
 * ImportSiteGeometry and ImportAggregationsATF run as separate steps. When the site body is a set
 * of survey points, the private helpers turn the imported block's points into a surface mass
 * element. Each public step first logs any exception, then logs a summary warning if new warnings
 * appeared while it ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.DatabaseServices;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Autodesk.Aec.Modeler;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Site container that holds the geographic location, elevation and land title on top of the
    /// shared spatial container state. Building children are added through AddSpatialElement during
    /// Import.
    /// </summary>
    internal class OpSite : OpSpatialContainerBase
    {
        #region Private_Members
        /// <summary>
        /// Set by the Latitude and Longitude setters when they accept an array, and by every
        /// Elevation assignment. It is never cleared, so once true it stays true for the life of
        /// the object.
        /// </summary>
        private bool m_hasGeographicLocation = false;
        /// <summary>
        /// Four integer parts as LatitudeInDouble reads them: degrees, minutes, seconds and
        /// millionths of a second. The setters write into this same array instead of replacing it.
        /// </summary>
        private int[] m_latitude = new int[4];
        private int[] m_longitude = new int[4];
        /// <summary>
        /// Stays 0.0 until it is set by import, by the pset reader or by a caller.
        /// </summary>
        private double m_elevation = 0.0d;
        private string m_landTitle = string.Empty;

        public static readonly string s_propIfcSite = "IfcBuildingSite";
        private static readonly string PROPERTY_NAME_ELEVATION = "Elevation";
        private static readonly string PROPERTY_NAME_LAND_TITLE_NUMBER = "LandTitleNumber";
        /// <summary>
        /// The object-attribute property set name, which is the shared prefix followed by "
        /// [IfcBuildingSite]". UpdateObjectAttributesFromPSet and HasSiteInformation both look up
        /// properties under this key.
        /// </summary>
        private static readonly string s_propertySetBldSite = string.Concat(OpObjectBase.s_objAttrPPSetPrefix, " [IfcBuildingSite]");
        #endregion

        #region Protected methods
        //To Get Object Attributes
        protected override string IfcAttributePPSetString()
        {
            // Returns the bare type tag, unlike ObjectAttributesPSetName, which returns the
            // prefixed set name.
            return s_propIfcSite;
        }
        #endregion

        #region Public_Properties

        public Int32[] Latitude
        {
            // Returns the live internal array, so a caller who writes into it changes this site's
            // latitude without setting HasGeographicLocation.
            get { return m_latitude; }
            set
            {
                // A null array is ignored, and the stored value and the location flag stay as they
                // were. This is how an import with a null default leaves the site without a
                // location.
                if (value == null)
                    return;
                // Arrays longer than four entries are dropped entirely. A shorter array overwrites
                // only its leading slots, so setting {10, 20} after {1, 2, 3, 4} leaves {10, 20,
                // 3, 4}.
                if (value.Length == 0 || value.Length > 4)
                    return;

                m_latitude[0] = value[0];
                if (value.Length >= 2)
                    m_latitude[1] = value[1];
                if (value.Length >= 3)
                    m_latitude[2] = value[2];
                if (value.Length >= 4)
                    m_latitude[3] = value[3];

                // This is reached only after at least the degrees slot has been copied.
                m_hasGeographicLocation = true;
            }
        }

        public Int32[] Longitude
        {
            // Same live-array behaviour as Latitude: the internal array is exposed directly.
            get { return m_longitude; }
            set
            {
                // Same validation and partial-overwrite rules as the Latitude setter.
                if (value == null)
                    return;
                if (value.Length == 0 || value.Length > 4)
                    return;

                m_longitude[0] = value[0];
                if (value.Length >= 2)
                    m_longitude[1] = value[1];
                if (value.Length >= 3)
                    m_longitude[2] = value[2];
                if (value.Length >= 4)
                    m_longitude[3] = value[3];

                m_hasGeographicLocation = true;
            }
        }

        public bool HasGeographicLocation { get { return m_hasGeographicLocation; } }

        /// <summary>
        /// Writing any value, including 0.0, marks the site as geolocated. This means
        /// CreateSlimObject and the pset reader can turn the flag on.
        /// </summary>
        public double Elevation
        {
            get { return m_elevation; }
            set { m_elevation = value; m_hasGeographicLocation = true; }
        }

        /// <summary>
        /// A plain pass-through with no validation; null is stored as given.
        /// </summary>
        public string LandTitle
        {
            get { return m_landTitle; }
            set { m_landTitle = value; }
        }
        #endregion

        #region Public functions

        public double LatitudeInDouble()
        {
            // The result is degrees plus minutes/60 plus seconds/3600 plus millionths/3.6e9, all
            // in floating point. For example, {45, 30, 36, 500000} gives 45 + 0.5 + 0.01 +
            // 0.000139 = 45.510139.
            double latitude = (double)(Latitude[0] + Latitude[1] / 60d + Latitude[2] / 3600d + Latitude[3] / (3600d * 1000d * 1000d));
            // The result is clamped to the valid latitude range, so {95, 0, 0, 0} returns 90.0.
            if (latitude > 90.0d)
                latitude = 90.0d;
            if (latitude < -90.0d)
                latitude = -90.0d;
            return latitude;
        }
        public double LongitudeInDouble()
        {
            // Uses the same parts-to-decimal formula as LatitudeInDouble, but clamps to ±180.
            double longitude = (double)(Longitude[0] + Longitude[1] / 60d + Longitude[2] / 3600d + Longitude[3] / (3600d * 1000d * 1000d));
            if (longitude > 180.0d)
                longitude = 180.0d;
            if (longitude < -180.0d)
                longitude = -180.0d;
            return longitude;
        }
        //AECO
        public OpSite(string name, Matrix3d transformation) : base(name, transformation)
        {
            
        }

        public OpSite(string name, Matrix3d transformation, string description) : this(name, transformation)
        {
            // Description is set after the base constructor has run, by way of the
            // name-and-transformation overload.
            Description = description;
        }

        //IFC
        public override void Export()
        {
            //Fix:Has the user issued a Cancel?
            //In that case the state would have been switched to
            //"Stopped"
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // The count is compared in the finally block, so that one summary warning is logged
            // only when this export added warnings.
            int warningCountBefore = AppLogger.GetMessageStackWarningCount();
            try
            {
                // This guid is used only to construct a new FwSite. GlobalId is overwritten below
                // with the GUID property.
                string guid = OpGuidGenerator.GenerateGUID();
                // The placement comes from the parent container's absolute coordinate, not from
                // this site's own, so Container must be set before Export runs.
                FwPoint globalLocation = Container.AbsCoordinate.Location;
                FwVector xDir = Container.AbsCoordinate.XDir;
                FwVector yDir = Container.AbsCoordinate.YDir;
                FwVector zDir = Container.AbsCoordinate.ZDir;
                string name = GetNameFromAECObject(AecIfcInteropCommon.Site);

                FwPlacement globalPlacement = new FwPlacement(ref globalLocation, ref xDir, ref yDir, ref zDir);

                // An already attached FwSite is reused and updated in place. Otherwise a new one
                // is created from the container placement.
                FwSite fwSite = FwObject as FwSite ?? new FwSite(ref guid, ref name, ref globalPlacement);

                fwSite.Description = GetDescriptionFromAECObject();

                //BaseObject must always be aggregated below the project
                OpSpatialContainerBase parentContainer = Container;
                // The parent container's framework object becomes the aggregation parent of the
                // site.
                FwObjectBase aggregationParent = parentContainer.FwObject;

                FwProject aggregatingProject = aggregationParent as FwProject;

                fwSite.AggregationParent = aggregationParent;

                // Retrieve attributes from property set
                UpdateObjectAttributesFromPSet();

                // Each identity field left empty after the pset pass gets a fallback. Values that
                // are already set are kept.
                if (string.IsNullOrEmpty(GUID))
                    GUID = OpGuidGenerator.GenerateGUID(OpGuidGenerator.ProjectLevelType.Site);

                if (string.IsNullOrEmpty(Name))
                    Name = GetNameFromAECObject(AecIfcInteropCommon.Site);

                if (string.IsNullOrEmpty(Description))
                    Description = GetDescriptionFromAECObject();

                // This overwrites the name and description given at construction with the resolved
                // values.
                fwSite.GlobalId = GUID;
                fwSite.Name = Name;
                fwSite.Description = Description;
                fwSite.LongName = LongName;

                // Assigned only when present, so an existing FwSite keeps its property sets when
                // this object has none.
                if (PropertySets != null)
                    fwSite.PropertySets = PropertySets;

                fwSite.ReferenceElevation = Elevation;
                fwSite.LandTitle = LandTitle;
                fwSite.ObjectType = ObjectType;

                // Matches the stored composition text case-insensitively against each enum name,
                // after TrimStart strips any leading run of the characters k, I, f and c. Any text
                // that matches none of them becomes None, while empty text leaves the FwSite value
                // untouched.
                if (CompositionType != null && CompositionType != string.Empty)
                {
                    if (string.Compare(CompositionType, enumCompositionType.Element.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                        fwSite.CompositionType = enumCompositionType.Element;
                    else if (string.Compare(CompositionType, enumCompositionType.Complex.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                        fwSite.CompositionType = enumCompositionType.Complex;
                    else if (string.Compare(CompositionType, enumCompositionType.PartialElement.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                        fwSite.CompositionType = enumCompositionType.PartialElement;
                    else
                        fwSite.CompositionType = enumCompositionType.None;
                }

                // Latitude, longitude and elevation are copied only when the flag is set.
                // ReferenceElevation has already been assigned above, so elevation is exported in
                // both cases.
                if (HasGeographicLocation)
                {
                    fwSite.Latitude = Latitude;
                    fwSite.Longitude = Longitude;
                    fwSite.ReferenceElevation = Elevation;
                }

                // FwObject is replaced only after Generate succeeds. If Generate throws, FwObject
                // keeps its previous value.
                fwSite.Generate();
                FwObject = fwSite;
            }
            catch (System.IO.IOException ex)
            {
                // I/O, out-of-memory and external failures abort the whole operation with an error
                // state. The framework and general exceptions below only log, so the run goes on.
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException Ex)
            {
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION,
                                                        nameof(OpSite), 0);
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }
            catch (Exception Ex)
            {
                AppLogger.LogException(Ex);
                
                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                                                        nameof(OpSite), 0);
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }
            finally
            {
                //Fix: Do not overlap errors and warnings
                if (warningCountBefore != AppLogger.GetMessageStackWarningCount())
                {
                    string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING,
                                                            nameof(OpSite), 0);
                    messageToDisplay += System.Environment.NewLine;
                    AppLogger.LogWarning(messageToDisplay);
                }
            }
        }

        /// <summary>
        /// Pulls the two site-specific attributes out of the attribute property set, after the base
        /// class has read the shared ones.
        /// </summary>
        protected override void UpdateObjectAttributesFromPSet()
        {
            base.UpdateObjectAttributesFromPSet();
            if (PropertySets == null)
                return;

            // When the attribute set is missing, the method returns before the removal at the end,
            // so PropertySets is not changed.
            if (!PropertySets.PropertyDictionary.ContainsKey(ObjectAttributesPSetName()))
                return;

            //Most providers read pset lazily. GetProperty Function forces entire PropertySet retrieval!!!!!!.
            //Hence, the implementation here is manual
            System.Collections.Generic.IList<FwProperty> propertyList = PropertySets.PropertyDictionary[ObjectAttributesPSetName()];
            foreach (FwProperty fwProperty in propertyList)
            {
                FwPropertySingleValue fwSV = fwProperty as FwPropertySingleValue;
                if (fwSV == null)
                    continue;

                // Entries without a name or a value are skipped, not treated as errors.
                if (string.IsNullOrEmpty(fwSV.Name) || fwSV.Value == null)
                    continue;

                if (fwSV.Name.Equals(PROPERTY_NAME_ELEVATION))
                {
                    // Only real-typed values are taken. An Elevation entry of any other type is
                    // skipped, and the location flag stays as it was.
                    if (fwSV.Value.DataType == FwValue.enumType.ftReal)
                    {
                        double elevation = 0.0d;
                        fwSV.Value.GetValue(ref elevation);
                        Elevation = elevation;
                    }
                    continue;
                }

                // LandTitle is taken from the pset only when none is set already, so a title set
                // earlier has priority. An empty string value is also ignored.
                if (fwSV.Name.Equals(PROPERTY_NAME_LAND_TITLE_NUMBER) && string.IsNullOrEmpty(LandTitle))
                {
                    if (fwSV.Value.DataType == FwValue.enumType.ftString)
                    {
                        string landTitle = string.Empty;
                        fwSV.Value.GetValue(ref landTitle);
                        if (!string.IsNullOrEmpty(landTitle))
                            LandTitle = landTitle;
                    }
                    continue;
                }
            }

            // The attribute set is removed even when neither property was found, because its
            // contents are now held in this object's fields.
            PropertySets.PropertyDictionary.Remove(ObjectAttributesPSetName());
        }

        /// <summary>
        /// Reports whether the property set carries the site attribute set and, if so, reads the
        /// name and description from it. The out values stay empty when it returns false.
        /// </summary>
        static public bool HasSiteInformation(ref FwPropertySet pset, out string name, out string description)
        {
            name = string.Empty;
            description = string.Empty;
            string neededPSetName = s_propertySetBldSite;
            
            // pset is dereferenced with no null check, so callers must pass an initialised
            // property set.
            if (!pset.PropertyDictionary.ContainsKey(neededPSetName))
                return false;

            IList<FwProperty> propertyList = pset.PropertyDictionary[neededPSetName];
            GetNameAndDescriptionFromProperties(propertyList, out name, out description);

            return true;
        }
        #endregion

        #region Public_Methods
        //AECO
        public OpSite(FwObjectBase fwObject) : base(fwObject)
        {
        }

        public override void Import()
        {
            //Fix:Has the user issued a Cancel?
            //In that case the state would have been switched to
            //"Stopped"
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // As in Export, the count is used to detect warnings that this import added.
            int warningCountBefore = AppLogger.GetMessageStackWarningCount();
            try
            {
                // The cached-node path reads every attribute from ATFCacheNode and builds child
                // buildings from its aggregated children.
                if (UseATF)
                {
                    // The site's own import placement becomes its absolute coordinate. It is also
                    // handed to each child building as the container transformation.
                    Matrix3d matrix = GetImportPlacement();
                    m_absCoordinate = OpUtils.AcadCoord3dToFwCoord(matrix.CoordinateSystem3d);

                    string nameFromFile = GetImportName();
                    // A missing name falls back to the localized default, and the result is then
                    // converted into a name that the drawing accepts.
                    nameFromFile = string.IsNullOrEmpty(nameFromFile) ? DefaultLocalizedName : nameFromFile;
                    Name = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), nameFromFile);// does not relyon base function due to Placement derive first Name here
                    Description = GetImportDescription();
                    GUID = GetImportGuid();
                    LongName = GetImportLongName();
                    // Composition type defaults to "ELEMENT" when the node does not carry one.
                    // This default matches the Element branch of Export case-insensitively.
                    CompositionType = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode, "compositiontype", "ELEMENT");
                    ObjectType = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode, "objecttype", string.Empty);
                    // A missing array comes back as null, which the setter ignores. The location
                    // flag is therefore set only when the node supplies a coordinate array.
                    Latitude = AecIfcCacheUtils.GetAttributeValueOrDefault<Int32[]>(ATFCacheNode, "RefLatitude", null);
                    Longitude = AecIfcCacheUtils.GetAttributeValueOrDefault<Int32[]>(ATFCacheNode, "RefLongitude", null);
                    // Elevation is read only for a geolocated site. -999 is used when the node has
                    // no elevation value.
                    if (HasGeographicLocation)
                    {
                        Elevation = AecIfcCacheUtils.GetAttributeValueOrDefault<double>(ATFCacheNode, "RefElevation", -999d);
                    }
                    LandTitle = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode, "LandTitleNumber", string.Empty);
                    // Children are ordered by StepId, so buildings are added in file order.
                    foreach (AecIfcCacheNode childNode in ATFCacheNode.AggregatedChildren.OrderBy(n=>n.StepId))
                    {
                        // Only IfcBuilding children become spatial elements here. Building element
                        // proxies are handled later by ImportAggregationsATF.
                        if (string.Equals(childNode.IfcType, "IfcBuilding", StringComparison.OrdinalIgnoreCase))
                        {
                            var opBuilding = new OpBuilding(childNode);
                            opBuilding.Container = this;
                            opBuilding.AtfContainerTransformation = matrix;
                            AddSpatialElement(opBuilding);
                        }
                        else
                        {
                            // Any other aggregated type is logged and skipped, and the import goes
                            // on.
                            AecAtfLogger.LogWarning("Unsupported SpatialContainer:{0} in {1}", childNode, ATFCacheNode);
                        }
                    }
                }
                else
                {
                    // In the framework path, FwObject is expected to be an FwSite, and Retrieve
                    // loads its data before any field is read.
                    FwSite fwSite = FwObject as FwSite;

                    fwSite.Retrieve();
                    // A site with no relative placement gets an identity coordinate system at the
                    // origin.
                    if (fwSite.Placement != null && fwSite.Placement.RelativePlacement != null)
                    {
                        m_absCoordinate = OpUtils.GetAbsolutePlacement(fwSite.Placement);
                    }
                    else
                    {
                        m_absCoordinate = new FwCoordinate(new FwPoint(0, 0, 0), new FwVector(1, 0, 0), new FwVector(0, 1, 0), new FwVector(0, 0, 1));
                    }

                    IList<FwBuilding> fwBuildings = fwSite.Buildings;
                    foreach (FwBuilding fwBuilding in fwBuildings)
                    {
                        // A cancel request is checked before each building, so a large site can
                        // stop part-way. Buildings added before the check are kept.
                        if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                        {
                            AppLogger.LogDebug("Import cancelled");
                            break;
                        }

                        OpBuilding opBuilding = new OpBuilding(fwBuilding);
                        opBuilding.Container = this;
                        if (UseATF && ATFCacheNode.TransformationMatrix != null)
                            opBuilding.AtfContainerTransformation = new Matrix3d(ATFCacheNode.TransformationMatrix);
                        AddSpatialElement(opBuilding);
                    }

                    // This uses the same default-name and name-conversion rule as the cached-node
                    // path.
                    Name = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), string.IsNullOrEmpty(fwSite.Name) ? DefaultLocalizedName : fwSite.Name);

                    Description = GetImportDescription();
                    GUID = fwSite.GlobalId;
                    LongName = GetImportLongName();

                    // None leaves CompositionType unchanged. Any other value is stored as text
                    // that Export can parse back.
                    if (fwSite.CompositionType != enumCompositionType.None)
                    {
                        CompositionType = fwSite.CompositionType.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' });
                    }

                    ObjectType = fwSite.ObjectType;
                    // This stores the retrieved property sets. A later Export reads the site
                    // attributes from them through UpdateObjectAttributesFromPSet.
                    PropertySets = fwSite.PropertySets;
                    // Geographic values are copied only when the file site reports a location, so
                    // the flag on this object mirrors the source.
                    if (fwSite.HasGeographicLocation)
                    {
                        Latitude = fwSite.Latitude;
                        Longitude = fwSite.Longitude;
                        Elevation = fwSite.ReferenceElevation;
                    }

                    // Land title is copied whether or not the site has a location.
                    LandTitle = fwSite.LandTitle;
                }

                // This only logs the cancel. Stopping the drawing step is left to the caller's
                // state check.
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                    AppLogger.LogDebug("Import cancelled. Not creating DWG");
            }
            catch (System.IO.IOException ex)
            {
                // Abort behaviour matches Export: I/O, memory and external errors set an error
                // state, and the other exceptions are only logged.
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ex)
            {
                AppLogger.LogException(ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException Ex)
            {
                AppLogger.LogException(Ex);
                
                // The message includes the file line number of FwObject, so FwObject must be set
                // for this handler to produce its message.
                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }
            catch (Exception Ex)
            {
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }

            finally
            {
                //Fix: Do not overlap errors and warnings
                if (warningCountBefore != AppLogger.GetMessageStackWarningCount())
                {
                    string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING,
                                                            nameof(OpSite), FwObject.GetOdIfcLineNumber());
                    messageToDisplay += System.Environment.NewLine;
                    AppLogger.LogWarning(messageToDisplay);
                }
            }
        }
        //to create slim object
        public override OpSpatialContainerBase CreateSlimObject()
        {
            //create object, set attributes, properties wherever needed
            OpSite site = new OpSite(Name, OpUtils.FwCoordToAcadMatrix3d(AbsCoordinate), Description);
            // Each setter copies values into the new object, so the slim site does not share the
            // latitude and longitude arrays. Assigning Elevation here always marks the slim site
            // as geolocated.
            site.Elevation = Elevation;
            site.GUID = GUID;
            site.LandTitle = LandTitle;
            site.Latitude = Latitude;
            site.Longitude = Longitude;
            site.LongName = LongName;

            // Property sets come from the cached node when UseATF is set, and otherwise from the
            // retrieved PropertySets.
            if (UseATF)
            {
                site.ConvertedPropertySets = GetPropertySetsAtf(null, false);
            }
            else
            {
                site.ConvertedPropertySets = OpPropertySetUtils.ConvertPSet(PropertySets, false);
            }
            return site;
        }

        protected override string ObjectAttributesPSetName()
        {
            // This name is the key for reading attributes from psets in
            // UpdateObjectAttributesFromPSet and HasSiteInformation.
            return s_propertySetBldSite;
        }

        /// <summary>
        /// Writes the site attributes into the property set definition on the drawing object, after
        /// the base class has written the shared ones.
        /// </summary>
        protected override void getAttributes(ObjectId idPPsetDef, DBObject aecObject)
        {
            // A null object, an invalid definition id or a detached object with no database ends
            // the method silently, before the base class runs.
            if (aecObject == null)
                return;

            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database dbDatabase = aecObject.Database;
            if (dbDatabase == null)
                return;

            base.getAttributes(idPPsetDef, aecObject);

            //"Elevation"
            OpPropertySetUtils.SetPropertyData(dbDatabase, aecObject, idPPsetDef, PROPERTY_NAME_ELEVATION, Elevation);

            //"LandTitleNumber"
            if (!string.IsNullOrEmpty(LandTitle))
                OpPropertySetUtils.SetPropertyData(dbDatabase, aecObject, idPPsetDef, PROPERTY_NAME_LAND_TITLE_NUMBER, LandTitle);
        }

        /// <summary>
        /// Chooses how the site body is imported: a survey-points body becomes a block plus surface
        /// meshes, and any other body goes through OpSiteGeometry.
        /// </summary>
        public void ImportSiteGeometry()
        {
            int warningCountBefore = AppLogger.GetMessageStackWarningCount();
            try
            {
                if (UseATF)
                {
                    // An absent identifier reads as an empty string, which takes the
                    // OpSiteGeometry branch.
                    string representationIdentifier = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode, "RepresentationIdentifier", string.Empty);
                    if (representationIdentifier.Equals("SurveyPoints", StringComparison.OrdinalIgnoreCase)
                        || representationIdentifier.Equals("Survey Points", StringComparison.OrdinalIgnoreCase))
                    {
                        // Survey points need the framework product, so the product is created and
                        // retrieved from the node's StepId if it is not loaded yet.
                        if (FwObject == null)
                        {
                            FwObject = FwProductFactory.CreateProduct(ATFCacheNode.StepId);
                            FwObject.Retrieve();
                        }
                        // After logging, control falls through to the framework path below, which
                        // handles the survey-points body.
                        OpAtfUtils.LogQUALENIXFallback("Site Processing ERROR, unsupported RepresentationIdentifier:'" + representationIdentifier + "'", FwObject);
                    }
                    else
                    {
                        OpSiteGeometry opSiteGeometry = new OpSiteGeometry(ATFCacheNode);
                        opSiteGeometry.Import();
                        // Returning here skips the framework path. The finally block still runs
                        // its warning check.
                        return;
                    }
                }
                FwSite fwSite = (FwObject as FwSite);
                // A site with no body representation, or a FwObject that is not an FwSite, imports
                // no geometry.
                if (fwSite?.BodyRepresentation != null)
                {
                    FwRepresentation fwRepresentation = fwSite.BodyRepresentation;
                    if (fwRepresentation.RepresentationIdentifier.Equals("SurveyPoints", StringComparison.OrdinalIgnoreCase)
                        || fwRepresentation.RepresentationIdentifier.Equals("Survey Points", StringComparison.OrdinalIgnoreCase))
                    {
                        // The block must be created first, because
                        // CreatePolygonMeshFromSurveyPoints opens it through AcadObjectId.
                        ImportGeometryAsMVBlock();
                        CreatePolygonMeshFromSurveyPoints();
                        // The classification is set only on the survey-points path.
                        SetClassification(enumIfcObjectClassification.kIfcSiteGeometry);

                    }
                    else
                    {
                        // The body is imported generically from the framework product.
                        OpSiteGeometry opSiteGeometry = new OpSiteGeometry(FwObject as FwProductBase);
                        opSiteGeometry.Import();
                    }
                }
            }
            catch (FwException Ex)
            {
                // The error messages here also read the line number from FwObject, which may be
                // null if the cached-node path returned no product.
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }
            catch (Exception Ex)
            {
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }

            finally
            {
                //Fix: Do not overlap errors and warnings
                if (warningCountBefore != AppLogger.GetMessageStackWarningCount())
                {
                    string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING,
                                                            nameof(OpSite), FwObject.GetOdIfcLineNumber());
                    messageToDisplay += System.Environment.NewLine;
                    AppLogger.LogWarning(messageToDisplay);
                }
            }
        }

        /// <summary>
        /// Imports building element proxies that sit directly under the site. This step applies
        /// only to the cached-node path.
        /// </summary>
        public void ImportAggregationsATF()
        {
            if (!UseATF)
                return;

            int warningCountBefore = AppLogger.GetMessageStackWarningCount();
            try
            {
                
                // Children are visited in collection order. Any type other than a proxy is passed
                // over without a log entry.
                foreach (AecIfcCacheNode childNode in ATFCacheNode.AggregatedChildren)
                {
                    if (string.Equals(childNode.IfcType, "IfcBuildingElementProxy", StringComparison.OrdinalIgnoreCase))
                    {
                        // A null product is skipped, and no error is raised.
                        FwProductBase fwProduct = FwProductFactory.CreateOdProduct(childNode.StepId);
                        if (fwProduct != null)
                        {
                            // The factory result is cast with as, so it is used without a null
                            // check. The site import placement is passed on as the container
                            // transformation.
                            var opBuilding = OpObjectFactoryManager.GetInstance().CreateObject(fwProduct) as OpProductBase;
                            opBuilding.AtfContainerTransformation = GetImportPlacement();
                            OpImportController.ImportBuildingElement(opBuilding);
                            // The placement is logged as a message, not a warning, so it does not
                            // add to the warning count that the finally block checks.
                            AecAtfLogger.LogMessage("Ideally IfcBuildingElementProxy should not be under IfcSite {0}", ATFCacheNode);
                        }
                    }

                }
                
            }
            catch (FwException Ex)
            {
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }
            catch (Exception Ex)
            {
                AppLogger.LogException(Ex);

                string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION,
                                                        nameof(OpSite), FwObject.GetOdIfcLineNumber());
                messageToDisplay += System.Environment.NewLine;
                AppLogger.LogError(messageToDisplay);
            }

            finally
            {
                //Fix: Do not overlap errors and warnings
                if (warningCountBefore != AppLogger.GetMessageStackWarningCount())
                {
                    string messageToDisplay = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING,
                                                            nameof(OpSite), FwObject.GetOdIfcLineNumber());
                    messageToDisplay += System.Environment.NewLine;
                    AppLogger.LogWarning(messageToDisplay);
                }
            }
        }
        #endregion

        #region Private_Methods
        /// <summary>
        /// Builds a surface in every block that the site's block definition references, all inside
        /// one outer transaction.
        /// </summary>
        private void CreatePolygonMeshFromSurveyPoints()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;

            using (Transaction tr = tm.StartTransaction())
            {
                // AcadObjectId is expected to refer to the block reference created by
                // ImportGeometryAsMVBlock. It is opened for read only to reach its definition.
                MultiViewBlockReference mvBlockReference = tm.GetObject(AcadObjectId, OpenMode.ForRead) as MultiViewBlockReference;

                ObjectId blockDefId = mvBlockReference.BlockDefId;
               
                MultiViewBlockDefinition mvBlockDefinition = tm.GetObject(blockDefId, OpenMode.ForRead) as MultiViewBlockDefinition;

                // Every block referenced by the definition is processed, and each one can receive
                // its own surface.
                ObjectIdCollection objIds = mvBlockDefinition.GetAllBlocksReferenced();

                foreach (ObjectId btrId in objIds)
                {
                    CreatePolygonMeshFromSurveyPointsForBlock(btrId);
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Scans one block's entities, recursing into nested block references, and adds a surface
        /// mass element built from its points, with its curves used as breaklines.
        /// </summary>
        private void CreatePolygonMeshFromSurveyPointsForBlock(ObjectId blockTableRecordId)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;

            using (Transaction tr = tm.StartTransaction())
            {
                // The record is opened for write because the new mass element is appended to it.
                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blockRecord = tm.GetObject(blockTableRecordId, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
                if (blockRecord == null)
                {
                    // Returning inside the using block disposes the transaction without a commit.
                    return;
                }

                BlockTableRecordEnumerator btrEnumerator = blockRecord.GetEnumerator();

                IList<DBPoint> originSurveyPoints = new List<DBPoint>();
                IList<Curve> breaklines = new List<Curve>();

                // The enumerator is reset before the loop starts.
                btrEnumerator.Reset();
                while (btrEnumerator.MoveNext())
                {
                    ObjectId objId = btrEnumerator.Current;

                    DBObject dbObject = tm.GetObject(objId, OpenMode.ForRead);
                    // Block references and points are detected by runtime class name. Every other
                    // entity is tested for Curve, so curves that are not points become breaklines.
                    string rxClassName = dbObject.GetRXClass().Name;
                    if (rxClassName.Equals("AcDbBlockReference", StringComparison.OrdinalIgnoreCase))
                    {
                        Autodesk.AutoCAD.DatabaseServices.BlockReference blockRef = tm.GetObject(dbObject.ObjectId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                        // The recursion opens the nested record in its own transaction, so a
                        // nested block gets its own surface built from its own points.
                        CreatePolygonMeshFromSurveyPointsForBlock(blockRef.BlockTableRecord);
                    }
                    else
                    if (rxClassName.Equals("AcDbPoint", StringComparison.OrdinalIgnoreCase))
                        {
                            DBPoint originalSurveyPoint = dbObject as DBPoint;
                            originSurveyPoints.Add(originalSurveyPoint);
                        }
                    else
                        if (dbObject is Curve)
                        {
                            Curve breakline = dbObject as Curve;
                            breaklines.Add(breakline);
                        }
                }

                // A surface is built only from points. A block that holds only curves gets no mass
                // element.
                if (originSurveyPoints.Count > 0)
                {
                    Body surfaceBody = CmSurfaceUtility.CreateSurfaceFromPointList(originSurveyPoints, breaklines);

                    // The new element is set to standard and database defaults before its shape
                    // type and body are set.
                    MassElement surfaceMassElement = new MassElement();
                    
                    surfaceMassElement.SetToStandard(db);
                    surfaceMassElement.SetDatabaseDefaults(db);
                    surfaceMassElement.ChangeTo(ShapeType.ThreeDSolid);
                    // The body is converted from the survey surface, and the element becomes a 3D
                    // solid mass element.
                    surfaceMassElement.SetBody(surfaceBody, false);

                    blockRecord.AppendEntity(surfaceMassElement);
                    // Registering the new object with the transaction is needed, so that the
                    // commit below saves the appended element.
                    tm.AddNewlyCreatedDBObject(surfaceMassElement, true);
                }
                tr.Commit();
            }
        }
        #endregion
    }
}
