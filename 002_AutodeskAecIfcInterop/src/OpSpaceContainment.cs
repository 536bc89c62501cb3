/*
 * Finds, builds and attaches the space containment property set definition named by
 * s_propSetDefName, whose two properties are location properties pointing into the SpaceObjects
 * set managed by OpSpaceProperty. An instance is bound to one entity: the constructor runs
 * Initialize, which looks the definition up by name in the entity's database. AttachPropertySet
 * then adds that set to the entity if the lookup found it. CreatePropDefs is static and works per
 * database: it either rebuilds the two properties inside an existing definition or creates the
 * definition from scratch. Both properties resolve only when the SpaceObjects set and its matching
 * properties already exist, so that set must be created first.
 */
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    using Arch = Autodesk.Aec.Arch.DatabaseServices;

    /// <summary>
    /// OpSpaceContainment handles the retrieval of the Element Id which is contained or attached to a space object. 
    /// Retrieval follows the definition recommended by IAI, with the property definition
    /// IfcSpaceContainmentID from the property set definition IfcSpaceContainment.
    /// The class definition is as per below:
    /// <PropertySetDefinition Version="13">
    ///     <ObjectId>0</ObjectId>
    ///     <ObjectData>
    ///	         <ID>16fcf922-78e5-4660-aad7-c0208c74f7e5</ID>
	///			<Name>IfcSpaceContainment</Name>
	///			<Description>IfcSpaceContainment</Description>
	///			<PropDataUseType>1</PropDataUseType>
	///			<HelpText>
	///            </HelpText>
	///   			<Guid>16fcf922-78e5-4660-aad7-c0208c74f7e5</Guid>
	///			<HelpURL>
	///           </HelpURL>
	///   			<Notes>
	///           </Notes>
	///			<OPMProfileMask>18446744073709551615</OPMProfileMask>
	///			<OPMFlags>0</OPMFlags>
	///			<ExtensionName></ExtensionName>
	///			<FileCheckSum>0</FileCheckSum>
	///			<TargetProduct>0</TargetProduct>
	///			<GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
	///			<ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///         <GeneratedByExtension></GeneratedByExtension>
    ///         <LinesOutMaximum>0</LinesOutMaximum>
	///			<GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
	///		    <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
	///			<GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
	///			<GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
	///			<GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
	///			<GeneratedByPlatform>Applications</GeneratedByPlatform>
	///			<GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
	///			<GeneratedByLocale>en-US</GeneratedByLocale>
    ///         <AppliesFilterMode>15</AppliesFilterMode>
    ///         <PropertyDefinitions>
    ///             <PropertyDataLocation Version="1">
	///                <ID>64cb2c70-d549-4e70-aa24-f103a2ed2179</ID>
	///                <Name>IfcSpaceContainmentID</Name>
	///                <Description>IfcSpaceContainmentID</Description>
	///                <PropDataUseType>1</PropDataUseType>
	///		            <HelpText></HelpText>
	///			        <Guid>c3d89746-26a9-44df-95a8-88574de23591</Guid>
	///			        <HelpURL></HelpURL>
	///			        <Notes></Notes>
	///			        <OPMProfileMask>18446744073709551615</OPMProfileMask>
	///			        <OPMFlags>0</OPMFlags>
	///			        <ExtensionName></ExtensionName>
	///			        <FileCheckSum>0</FileCheckSum>
	///			        <TargetProduct>0</TargetProduct>
	///			        <GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
	///			        <ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///                 <GeneratedByExtension></GeneratedByExtension>
    ///                 <LinesOutMaximum>0</LinesOutMaximum>
	///		  	        <GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
	///			        <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
	///			        <GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
	///			        <GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
	///			        <GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
	///			        <GeneratedByPlatform>Applications</GeneratedByPlatform>
	///			        <GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
	///			        <GeneratedByLocale>en-US</GeneratedByLocale>
    ///                 <AppliesFilterMode>15</AppliesFilterMode>
    ///                 <PropertyDefinitionType>IfcGUID</PropertyDefinitionType>
	///		    	    <DataType>2</DataType>
	///			        <GroupName></GroupName>
	///			        <DefaultData></DefaultData>
	///			        <AllowedValues></AllowedValues>
	///			        <MinValue></MinValue>
    ///    			    <MaxValue></MaxValue>
	///			        <DisplayFormat></DisplayFormat>
	///			        <ReadOnly>0</ReadOnly>
	///			        <Visible>0</Visible>
    ///                 <Display>0</Display>
	///			        <DisplayUnit>0</DisplayUnit>
	///			        <DisplayPrecision>0</DisplayPrecision>
    ///                 <AutomaticDataSource></AutomaticDataSource>
    ///                 <AutomaticDataDescription></AutomaticDataDescription>
    ///                 <AutomaticDataLink></AutomaticDataLink>
    ///                 <FilterTableViewRegularExpression></FilterTableViewRegularExpression>
    ///                 <FilterRegularExpression></FilterRegularExpression>
    ///                 <FilterTableView></FilterTableView>
    ///                 <TagName></TagName>
    ///                 <TagSynonyms></TagSynonyms>
    ///                 <TagUnitNone></TagUnitNone>
    ///                 <DefaultChoiceValue></DefaultChoiceValue>
	///                <Choices></Choices>
	///			        <Time>2013-08-13T21:26:09.470Z</Time>
	///			        <Selected>0</Selected>
    ///                 <PathIndex>-1</PathIndex>
    ///                 <AppliesToClass>AecDbSpace</AppliesToClass>
    ///                 <PropertySetDefinitionId>16fcf922-78e5-4660-aad7-c0208c74f7e5</PropertySetDefinitionId>
    ///                 <PropertyDefinitionId>0c340bbe-5e2e-4a35-87d5-ef3ec5f87072</PropertyDefinitionId>
    ///             </PropertyDataLocation>
    ///             <PropertyDataLocation Version="1">
    ///                 <ID>54c5bf99-3ca8-494a-98b9-c99750b34ac0</ID>
	///				    <Name>IfcSpaceContainmentNumber</Name>
	///				    <Description>IfcSpaceContainmentNumber</Description>
	///			        <PropDataUseType>1</PropDataUseType>
	///			        <HelpText></HelpText>
	///			        <Guid>4be4ef4e-c31b-4fbc-99fa-2e1ff8ac332d</Guid>
	///			        <HelpURL></HelpURL>
	///			        <Notes></Notes>
	///			        <OPMProfileMask>18446744073709551615</OPMProfileMask>
	///			        <OPMFlags>0</OPMFlags>
	///			        <ExtensionName></ExtensionName>
	///			        <FileCheckSum>0</FileCheckSum>
	///			        <TargetProduct>0</TargetProduct>
	///			        <GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
	///			        <ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///                 <GeneratedByExtension></GeneratedByExtension>
    ///                 <LinesOutMaximum>0</LinesOutMaximum>
	///				    <GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
	///			        <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
	///			        <GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
	///			        <GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
	///			        <GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
	///			        <GeneratedByPlatform>Applications</GeneratedByPlatform>
	///			        <GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
	///			        <GeneratedByLocale>en-US</GeneratedByLocale>
    ///                 <AppliesFilterMode>15</AppliesFilterMode>
    ///                 <PropertyDefinitionType>Property</PropertyDefinitionType>
	///		    	    <DataType>2</DataType>
	///			        <GroupName></GroupName>
	///			        <DefaultData></DefaultData>
	///			        <AllowedValues></AllowedValues>
	///			        <MinValue>-999999999</MinValue>
	///			        <MaxValue>999999999</MaxValue>
	///			        <DisplayFormat></DisplayFormat>
	///			        <ReadOnly>0</ReadOnly>
	///			        <Visible>1</Visible>
    ///                 <Display>0</Display>
	///			        <DisplayUnit>0</DisplayUnit>
	///			        <DisplayPrecision>0</DisplayPrecision>
    ///                 <AutomaticDataSource></AutomaticDataSource>
    ///                 <AutomaticDataDescription></AutomaticDataDescription>
    ///                 <AutomaticDataLink></AutomaticDataLink>
    ///                 <FilterTableViewRegularExpression></FilterTableViewRegularExpression>
    ///                 <FilterRegularExpression></FilterRegularExpression>
    ///                 <FilterTableView></FilterTableView>
    ///                 <TagName></TagName>
    ///                 <TagSynonyms></TagSynonyms>
    ///                 <TagUnitNone></TagUnitNone>
    ///                 <DefaultChoiceValue></DefaultChoiceValue>
	///			        <Choices></Choices>
	///			        <Time>2013-08-13T21:08:49.588Z</Time>
	///			        <Selected>0</Selected>
    ///                 <PathIndex>-1</PathIndex>
    ///                 <AppliesToClass>AecDbSpace</AppliesToClass>
    ///                 <PropertySetDefinitionId>16fcf922-78e5-4660-aad7-c0208c74f7e5</PropertySetDefinitionId>
    ///                 <PropertyDefinitionId>4029</PropertyDefinitionId>
	///             </PropertyDataLocation>
    ///         </PropertyDefinitions>
    ///     </ObjectData>
    /// </PropertySetDefinition>
    /// </summary>
    internal class OpSpaceContainment
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// The entity passed is used to retrieve information relating to the space containment information property sets associated with it. 
        /// </summary>
        /// <param name="aecEnt"></param>
        public OpSpaceContainment(Autodesk.Aec.DatabaseServices.Entity aecEnt)
        {
            // All lookups happen here, so Id and Exist reflect the drawing as it was at
            // construction. A definition made later by CreatePropDefs is seen only after
            // Initialize is called again.
            Initialize(aecEnt);
        }
        #endregion

        #region Public Static Member Variables
        /// <summary>
        /// s_propSetDefName
        /// </summary>
        public static readonly string s_propSetDefName = AecIfcDNTResource.IfcSpaceContainmentPropSetName;
        /// <summary>
        /// s_propDefID
        /// </summary>
        public static readonly string s_propDefID = AecIfcDNTResource.IfcSpaceContainmentIDPropName;
        /// <summary>
        /// s_propDefNumber
        /// </summary>
        public static readonly string s_propDefNumber = AecIfcDNTResource.IfcSpaceContainmentNumberPropName;
        #endregion

        #region Public Methods
        /// <summary>
        /// Id
        /// This property returns the ObjectId of the property set definition IfcSpaceContainment.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.ObjectId Id
        {
            get
            {
                // Stays the default null ObjectId when Initialize found no definition or its
                // lookup threw.
                return m_propSetDefId;
            }
        }

        /// <summary>
        /// Exist
        /// This method determines whether the property set definition exists or not.
        /// </summary>
        /// <returns></returns>
        public bool Exist()
        {
            // Both checks are needed: IsNull catches the never-assigned default, and IsValid
            // catches an id that is set but does not refer to a usable object. AttachPropertySet
            // repeats the same test before attaching.
            return (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid);
        }

        /// <summary>
        /// Initialize
        /// This method is used to initialize the property set definition within the drawing.
        /// </summary>
        /// <param name="ent"></param>
        public void Initialize(Autodesk.Aec.DatabaseServices.Entity ent)
        {
            // The entity is kept for AttachPropertySet. Its database replaces the working-database
            // default set by the field initializer, so the lookup and later transactions go to the
            // drawing that owns the entity rather than the active one.
            m_aecEnt = ent;
            m_db = ent.Database;
            try
            {
                // The dictionary is opened without a transaction of its own; GetAt resolves the
                // definition by name only.
                Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions dict = new Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions(m_db);
                // If GetAt throws, the AutoCAD exception is swallowed below and m_propSetDefId
                // keeps its previous value, which for a fresh instance is null, so Exist returns
                // false.
                m_propSetDefId = dict.GetAt(s_propSetDefName);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }

        /// <summary>
        /// CreatePropDefs
        /// This static method creates the property set defitions. If one seems to exist already it is first destroyed and recreated
        /// due to not always being created correctly.
        /// </summary>
        public static void CreatePropDefs(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Any AutoCAD runtime exception in the rebuild is logged and not rethrown, so callers
            // get no failure signal. A throw before Commit leaves the transaction to be disposed
            // uncommitted, which discards the partial changes.
            try
            {
                TransactionManager tm = db.TransactionManager;
                using (Transaction t = tm.StartTransaction())
                {
                    // Existing definition: each of the two properties is removed and recreated in
                    // place, so the set keeps its ObjectId while its properties are replaced.
                    ObjectId psDefId = OpPropertySetUtils.HasPropertyDefinition(db, s_propSetDefName);
                    if (psDefId.IsNull == false && psDefId.IsValid)
                    {
                        PropertyDefinition idPropDef = null;
                        // Starts true so that a definition lacking the ID property goes straight
                        // to creation. It turns false only when a found property could not be
                        // removed, and then no second copy is added.
                        bool bIdRemoved = true;
                        if (OpPropertySetUtils.HasPropertyInPSetDefinition(db, psDefId, s_propDefID, out idPropDef))
                        {
                            // The result of RemovePropertyDefinition decides whether a fresh ID
                            // property is created.
                            bIdRemoved = OpPropertySetUtils.RemovePropertyDefinition(db, psDefId, idPropDef);
                        }
                        if (bIdRemoved)
                        {
                            PropertyDefinitionLocation propDefLocation;
                            // CreateSpaceIDProperty returns false when the SpaceObjects set or its
                            // object-ID property is missing. In that case the ID property stays
                            // absent from the set after this rebuild.
                            if (CreateSpaceIDProperty(db, out propDefLocation))
                            {
                                // Adds the newly built location property into the existing
                                // definition identified by psDefId, inside the open transaction.
                                OpPropertySetUtils.CreatePropertyDefinition(db, psDefId, propDefLocation);
                            }
                        }                        

                        PropertyDefinition numPropDef = null;
                        // Same remove-then-create pattern for the Number property. It runs whether
                        // or not the ID step succeeded.
                        bool bNumberRemoved = true;
                        if (OpPropertySetUtils.HasPropertyInPSetDefinition(db, psDefId, s_propDefNumber, out numPropDef))
                        {
                            bNumberRemoved = OpPropertySetUtils.RemovePropertyDefinition(db, psDefId, numPropDef);
                        }
                        if (bNumberRemoved)
                        {
                            PropertyDefinitionLocation propDefLocation;
                            if (CreateSpaceNumberProperty(db, out propDefLocation))
                            {
                                OpPropertySetUtils.CreatePropertyDefinition(db, psDefId, propDefLocation);
                            }
                        }                        
                    }
                    else
                    {
                        // No definition yet, so one is built in memory. The using block disposes
                        // it when the ID property cannot be built and the definition is never
                        // added to the dictionary.
                        using (PropertySetDefinition psDef = new PropertySetDefinition())
                        {
                            psDef.SetToStandard(db);
                            psDef.SubSetDatabaseDefaults(db);
                            PropertyDefinitionCollection pdc = psDef.Definitions;
                            PropertyDefinitionLocation propDefLocation;
                            // The definition is added to the database only when the ID property
                            // resolves. A failed Number property alone still lets a set holding
                            // just the ID property be created.
                            if (CreateSpaceIDProperty(db, out propDefLocation))
                            {
                                pdc.Add(propDefLocation);

                                PropertyDefinitionLocation propDefLocation2;
                                if (CreateSpaceNumberProperty(db, out propDefLocation2))
                                {
                                    pdc.Add(propDefLocation2);
                                }
                                // AddNewRecord stores psDef under s_propSetDefName, and
                                // AddNewlyCreatedDBObject registers it with the open transaction,
                                // so the Commit below makes it permanent.
                                Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions dict = new Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions(db);
                                dict.AddNewRecord(s_propSetDefName, psDef);
                                tm.AddNewlyCreatedDBObject(psDef, true);
                            }
                        }
                    }
                    // One commit covers either both removals and both additions, or the whole new
                    // definition.
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds, but does not add, a hidden location property named s_propDefID whose value is
        /// read from the SpaceObjects object-ID property. Returns true only once that source
        /// property is found; on false the out value is half filled and callers ignore it.
        /// GetObject relies on the caller's open transaction.
        /// </summary>
        private static bool CreateSpaceIDProperty(Database db, out PropertyDefinitionLocation propDef)
        {
            propDef = new PropertyDefinitionLocation();
            propDef.SetToStandard(db);
            propDef.SubSetDatabaseDefaults(db);
            propDef.Name = s_propDefID;
            propDef.Description = s_propDefID;
            propDef.IsVisible = false;

            // The location needs both the source set's ObjectId and the numeric id of the source
            // property, so the SpaceObjects set must already exist in this database.
            ObjectId spaceObjectsPropDefId = OpPropertySetUtils.HasPropertyDefinition(db, OpSpaceProperty.s_propSetDefName);
            if (spaceObjectsPropDefId.IsNull == false && spaceObjectsPropDefId.IsValid)
            {
                // AppliesTo and the source set id are assigned only when the source set is found.
                propDef.AppliesTo = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Arch.Space));
                propDef.PropertySetDefinitionId = spaceObjectsPropDefId;

                DBObject obj = db.TransactionManager.GetObject(spaceObjectsPropDefId, OpenMode.ForRead);
                PropertySetDefinition spaceObjectsPropDef = obj as PropertySetDefinition;
                if (spaceObjectsPropDef != null)
                {
                    PropertyDefinitionCollection pdc = spaceObjectsPropDef.Definitions;
                    foreach (PropertyDefinition def in pdc)
                    {
                        // Names are compared ordinally and case-insensitively, so a stored name
                        // that differs only in letter case still matches.
                        if (string.Compare(def.Name, OpSpaceProperty.s_propObjectID, System.StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The definition's Id is narrowed to uint for PropertyDefinitionId.
                            // The first matching property wins and the search stops.
                            propDef.PropertyDefinitionId = (uint)def.Id;
                            return true;
                        }
                    }
                }
            }
            // Reached when the SpaceObjects set is missing, is not a PropertySetDefinition, or has
            // no property with the wanted name.
            return false;
        }

        /// <summary>
        /// Same as CreateSpaceIDProperty but for the Number link: it is named s_propDefNumber and
        /// points at the SpaceObjects property named s_propNumber.
        /// </summary>
        private static bool CreateSpaceNumberProperty(Database db, out PropertyDefinitionLocation propDef)
        {
            propDef = new PropertyDefinitionLocation();
            propDef.SetToStandard(db);
            propDef.SubSetDatabaseDefaults(db);
            propDef.Name = s_propDefNumber;
            propDef.Description = s_propDefNumber;
            // Unlike the ID link, this location property is visible.
            propDef.IsVisible = true;

            ObjectId spaceObjectsPropDefId = OpPropertySetUtils.HasPropertyDefinition(db, OpSpaceProperty.s_propSetDefName);
            if (spaceObjectsPropDefId.IsNull == false && spaceObjectsPropDefId.IsValid)
            {
                propDef.AppliesTo = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Arch.Space));
                propDef.PropertySetDefinitionId = spaceObjectsPropDefId;

                DBObject obj = db.TransactionManager.GetObject(spaceObjectsPropDefId, OpenMode.ForRead);
                PropertySetDefinition spaceObjectsPropDef = obj as PropertySetDefinition;
                if (spaceObjectsPropDef != null)
                {
                    PropertyDefinitionCollection pdc = spaceObjectsPropDef.Definitions;
                    foreach (PropertyDefinition def in pdc)
                    {
                        if (string.Compare(def.Name, OpSpaceProperty.s_propNumber, System.StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            propDef.PropertyDefinitionId = (uint)def.Id;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// AttachPropertySet
        /// This method attaches a found property set definition to the element it has been called upon. 
        /// If it is not found nothing is attached.
        /// </summary>
        public void AttachPropertySet()
        {
            // Opens a transaction on the entity's database for AddPropertySet and commits it even
            // when nothing was attached. Failures are only logged.
            try
            {
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = m_db.TransactionManager;
                using (Autodesk.AutoCAD.DatabaseServices.Transaction t = tm.StartTransaction())
                {
                    if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                    {
                        // Attaches an instance of the definition to the entity held since
                        // Initialize; the entity is not reopened here.
                        Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.AddPropertySet(m_aecEnt, m_propSetDefId);
                    }
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Default database, replaced in Initialize by the entity's own database before
        /// AttachPropertySet can use it.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.Database m_db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
        /// <summary>
        /// Definition found by Initialize. Exist and AttachPropertySet both test it with IsNull and
        /// IsValid before use.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.ObjectId m_propSetDefId;
        /// <summary>
        /// Entity given to Initialize and the target of AttachPropertySet.
        /// </summary>
        private Autodesk.Aec.DatabaseServices.Entity m_aecEnt;
        #endregion
    }
}
