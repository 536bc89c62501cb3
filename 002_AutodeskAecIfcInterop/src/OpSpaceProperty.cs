/*
 * Wraps one Space object and its SpaceObjects property set, named by s_propSetDefName. Number and
 * Remarks read and write text properties through OpPropertySetUtils, while a hidden object-ID
 * property is filled automatically from the space. Construction looks the definition up in the
 * space's database and creates it only when the two-argument constructor asks. AttachPropertySet
 * must then add the set to the space before values can be stored. The static Remove and Create
 * methods edit the Number and object-ID properties of an existing definition, which
 * OpSpaceContainment links to by definition id.
 */
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.DatabaseServices;


using System;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// 
    /// This class is responsible for retrieval of stored properties for all instances of Space objects, namely
    /// Number (string), Remarks (string), ObjectID (string). In an AutoCAD context, the strings representing
    /// the actual AutoCAD and IFC property names are public and can also be accessed.
    /// 
    /// The created property definition is shown below for reference:
    /// <PropertySetDefinition Version="13">
	///    <ObjectId>0</ObjectId>
	///     <ObjectData>
	///         <ID>e1f6227b-1b29-4249-8db7-340cc10cf33b</ID>
	///         <Name>SpaceObjects</Name>
	///         <Description>SpaceObjects</Description>
	///         <PropDataUseType>1</PropDataUseType>
	///         <HelpText>
	///         </HelpText>
	///         <Guid>e1f6227b-1b29-4249-8db7-340cc10cf33b</Guid>
	///         <HelpURL>
	///         </HelpURL>
	///         <Notes>
	///         </Notes>
	///         <OPMProfileMask>18446744073709551615</OPMProfileMask>
	///         <OPMFlags>0</OPMFlags>
	///         <ExtensionName></ExtensionName>
	///         <FileCheckSum>0</FileCheckSum>
	///         <TargetProduct>0</TargetProduct>
	///         <GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
	///         <ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
	///         <GeneratedByExtension></GeneratedByExtension>
	///         <LinesOutMaximum>0</LinesOutMaximum>
	///         <GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
	///         <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
	///         <GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
	///         <GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
	///         <GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
	///         <GeneratedByPlatform>Applications</GeneratedByPlatform>
	///         <GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
    ///         <GeneratedByLocale>en-US</GeneratedByLocale>
    ///         <AppliesFilterMode>4194304</AppliesFilterMode>
    ///         <PropertyDefinitions>
    ///             <PropertyData Version="1">
	///                    <ID>ecc1b81d-0713-4a7f-82ce-59710c66fc1c</ID>
	///                   <Name>Number</Name>
	///    				<Description>Number</Description>
	///    				<PropDataUseType>1</PropDataUseType>
	///    				<HelpText></HelpText>
	///    				<Guid>991bf7be-5a38-47d1-9a4c-851b6e1f7d4e</Guid>
	///    				<HelpURL></HelpURL>
	///    				<Notes></Notes>
	///    				<OPMProfileMask>18446744073709551615</OPMProfileMask>
	///    				<OPMFlags>0</OPMFlags>
	///    				<ExtensionName></ExtensionName>
	///    				<FileCheckSum>0</FileCheckSum>
	///    				<TargetProduct>0</TargetProduct>
	///    				<GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
	///    				<ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///                     <GeneratedByExtension></GeneratedByExtension>
    ///                     <LinesOutMaximum>0</LinesOutMaximum>
	///    				<GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
	///    				<GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
	///    				<GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
	///    				<GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
	///    				<GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
	///    				<GeneratedByPlatform>Applications</GeneratedByPlatform>
	///    				<GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
	///    				<GeneratedByLocale>en-US</GeneratedByLocale>
    ///                     <AppliesFilterMode>4194304</AppliesFilterMode>
    ///                    <PropertyDefinitionType>Property</PropertyDefinitionType>
	///    				<DataType>2</DataType>
	///    				<GroupName></GroupName>
	///    				<DefaultData></DefaultData>
	///    				<AllowedValues></AllowedValues>
    ///    				<MinValue>-999999999</MinValue>
    ///    				<MaxValue>999999999</MaxValue>
	///    				<DisplayFormat></DisplayFormat>
	///    				<ReadOnly>0</ReadOnly>
	///    				<Visible>1</Visible>
    ///                     <Display>0</Display>
    ///    				<DisplayUnit>0</DisplayUnit>
    ///    				<DisplayPrecision>0</DisplayPrecision>
    ///                     <AutomaticDataSource></AutomaticDataSource>
    ///                     <AutomaticDataDescription></AutomaticDataDescription>
    ///                     <AutomaticDataLink></AutomaticDataLink>
    ///                     <FilterTableViewRegularExpression></FilterTableViewRegularExpression>
    ///                     <FilterRegularExpression></FilterRegularExpression>
    ///                     <FilterTableView></FilterTableView>
    ///                     <TagName></TagName>
    ///                     <TagSynonyms></TagSynonyms>
    ///                     <TagUnitNone></TagUnitNone>
    ///                     <DefaultChoiceValue></DefaultChoiceValue>
    ///                     <Choices></Choices>
    ///                     <Time>2013-05-30T01:52:52.061Z</Time>
    ///                     <Selected>0</Selected>
    ///                     <PathIndex>-1</PathIndex>
    ///                     <AutomaticFieldCodeDataSource></AutomaticFieldCodeDataSource>
    ///                     <DataSourceID></DataSourceID>
    ///                     <AutomaticFieldCodeReferences></AutomaticFieldCodeReferences>
    ///                     <FieldCodeId></FieldCodeId>
    ///                 </PropertyData>
    ///                 <PropertyData Version="1">
    ///                     <ID>d2ba6c28-b25c-4406-8d5f-47fb63e74c69</ID>
    ///                     <Name>Remarks</Name>
    ///                     <Description>Additional user data</Description>
    ///                     <PropDataUseType>1</PropDataUseType>
    ///                     <HelpText></HelpText>
    ///                     <Guid>5f8cf03a-8467-4ef5-84ad-bda5b9c85c31</Guid>
    ///                     <HelpURL></HelpURL>
    ///                     <Notes></Notes>
    ///                     <OPMProfileMask>18446744073709551615</OPMProfileMask>
    ///                     <OPMFlags>0</OPMFlags>
    ///                     <ExtensionName></ExtensionName>
    ///                     <FileCheckSum>0</FileCheckSum>
    ///                     <TargetProduct>0</TargetProduct>
    ///                     <GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
    ///                     <ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///                     <GeneratedByExtension></GeneratedByExtension>
    ///                     <LinesOutMaximum>0</LinesOutMaximum>
    ///                     <GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
    ///                     <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
    ///                     <GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
    ///                     <GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
    ///                     <GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
    ///                     <GeneratedByPlatform>Applications</GeneratedByPlatform>
    ///                     <GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
    ///                     <GeneratedByLocale>en-US</GeneratedByLocale>
    ///                     <AppliesFilterMode>4194304</AppliesFilterMode>
    ///                     <PropertyDefinitionType>Property</PropertyDefinitionType>
    ///                     <DataType>2</DataType>
    ///                     <GroupName></GroupName>
    ///                     <DefaultData></DefaultData>
    ///                     <AllowedValues></AllowedValues>
    ///                     <MinValue>-999999999</MinValue>
    ///                     <MaxValue>999999999</MaxValue>
    ///                     <DisplayFormat></DisplayFormat>
    ///                     <ReadOnly>0</ReadOnly>
    ///                     <Visible>1</Visible>
    ///                     <Display>0</Display>
    ///                     <DisplayUnit>0</DisplayUnit>
    ///                     <DisplayPrecision>0</DisplayPrecision>
    ///                     <AutomaticDataSource></AutomaticDataSource>
    ///                     <AutomaticDataDescription></AutomaticDataDescription>
    ///                     <AutomaticDataLink></AutomaticDataLink>
    ///                     <FilterTableViewRegularExpression></FilterTableViewRegularExpression>
    ///                     <FilterRegularExpression></FilterRegularExpression>
    ///                     <FilterTableView></FilterTableView>
    ///                     <TagName></TagName>
    ///                     <TagSynonyms></TagSynonyms>
    ///                     <TagUnitNone></TagUnitNone>
    ///                     <DefaultChoiceValue></DefaultChoiceValue>
    ///                     <Choices></Choices>
    ///                     <Time>2013-05-30T01:52:52.061Z</Time>
    ///                     <Selected>0</Selected>
    ///                     <PathIndex>-1</PathIndex>
    ///                     <AutomaticFieldCodeDataSource></AutomaticFieldCodeDataSource>
    ///                     <DataSourceID></DataSourceID>
    ///                     <AutomaticFieldCodeReferences></AutomaticFieldCodeReferences>
    ///                     <FieldCodeId></FieldCodeId>
    ///                 </PropertyData>
    ///                <PropertyData Version="1">
    ///                    <ID>0c340bbe-5e2e-4a35-87d5-ef3ec5f87072</ID>
    ///                    <Name>_IfcSpaceObejcts_ID</Name>
    ///                    <Description>IFC space object ID</Description>
    ///                    <PropDataUseType>6</PropDataUseType>
    ///                    <HelpText></HelpText>
    ///                    <Guid>229f9598-6041-4ec7-8981-5240298917d0</Guid>
    ///                    <HelpURL></HelpURL>
    ///                    <Notes></Notes>
    ///                    <OPMProfileMask>18446744073709551615</OPMProfileMask>
    ///                    <OPMFlags>0</OPMFlags>
    ///                    <ExtensionName></ExtensionName>
    ///                    <FileCheckSum>0</FileCheckSum>
    ///                    <TargetProduct>0</TargetProduct>
    ///                    <GeneratedByProduct>Autodesk AutoCAD Architecture 2015 - Metric General Model (Imperial Content)</GeneratedByProduct>
    ///                    <ApplyFilterRegularExpression>0</ApplyFilterRegularExpression>
    ///                    <GeneratedByExtension></GeneratedByExtension>
    ///                    <LinesOutMaximum>0</LinesOutMaximum>
    ///                    <GeneratedByACVersionMajor>20</GeneratedByACVersionMajor>
    ///                    <GeneratedByACVersionMinor>0</GeneratedByACVersionMinor>
    ///                    <GeneratedByACVersionBuild>107</GeneratedByACVersionBuild>
    ///                    <GeneratedByACVersionMasterBuild>62</GeneratedByACVersionMasterBuild>
    ///                    <GeneratedByACVersionSub>0050</GeneratedByACVersionSub>
    ///                    <GeneratedByPlatform>Applications</GeneratedByPlatform>
    ///                    <GeneratedByApplicationVersion>20.0.0.107_AGT:Administrator:20100510_1500</GeneratedByApplicationVersion>
    ///                    <GeneratedByLocale>en-US</GeneratedByLocale>
    ///                    <AppliesFilterMode>4194304</AppliesFilterMode>
    ///                    <PropertyDefinitionType>IfcGUID</PropertyDefinitionType>
    ///                    <DataType>2</DataType>
    ///                    <GroupName></GroupName>
    ///                    <DefaultData></DefaultData>
    ///                    <AllowedValues></AllowedValues>
    ///                    <MinValue>1</MinValue>
    ///                    <MaxValue>999999999</MaxValue>
    ///                    <DisplayFormat></DisplayFormat>
    ///                    <ReadOnly>1</ReadOnly>
    ///                    <Visible>0</Visible>
    ///                    <Display>0</Display>
    ///                    <DisplayUnit>0</DisplayUnit>
    ///                    <DisplayPrecision>0</DisplayPrecision>
    ///                    <AutomaticDataSource>AecDbSpace</AutomaticDataSource>
    ///                    <AutomaticDataDescription></AutomaticDataDescription>
    ///                    <AutomaticDataLink></AutomaticDataLink>
    ///                    <FilterTableViewRegularExpression></FilterTableViewRegularExpression>
    ///                    <FilterRegularExpression></FilterRegularExpression>
    ///                    <FilterTableView></FilterTableView>
    ///                    <TagName></TagName>
    ///                    <TagSynonyms></TagSynonyms>
    ///                    <TagUnitNone></TagUnitNone>
    ///                    <DefaultChoiceValue></DefaultChoiceValue>
    ///                    <Choices></Choices>
    ///                    <Time>2013-04-11T13:11:24.562Z</Time>
    ///                    <Selected>0</Selected>
    ///                    <PathIndex>-1</PathIndex>
    ///                    <AutomaticFieldCodeDataSource></AutomaticFieldCodeDataSource>
    ///                    <DataSourceID></DataSourceID>
    ///                    <AutomaticFieldCodeReferences></AutomaticFieldCodeReferences>
    ///                    <FieldCodeId></FieldCodeId>
    ///                </PropertyData>
	///            </PropertyDefinitions>
    ///        </ObjectData>
    /// </PropertySetDefinition>
    /// </summary>
    internal class OpSpaceProperty
    {
        /// <summary>
        /// Constructor
        /// Reads the property set definition for the space without creating it if it is not found.
        /// </summary>
        public OpSpaceProperty(Autodesk.Aec.Arch.DatabaseServices.Space aecSpace)
        {
            // m_isCreatePropDefIfNotFound keeps its default false here, so a missing definition is
            // only noted. Number and Remarks then read as empty strings and ignore writes.
            Initialize(aecSpace);
        }

        /// <summary>
        /// Overloaded Constructor
        /// Allows the user to create a property definition should one not already exist on the space.
        /// </summary>
        /// <param name="aecSpace"></param>
        /// <param name="isCreatePropDefIfNotFound"></param>
        public OpSpaceProperty(Autodesk.Aec.Arch.DatabaseServices.Space aecSpace, bool isCreatePropDefIfNotFound)
        {
            // The flag must be stored before Initialize runs, because Initialize reads it to
            // decide whether to create the definition.
            m_isCreatePropDefIfNotFound = isCreatePropDefIfNotFound;
            Initialize(aecSpace);
        }

        /// <summary>
        /// RemoveSpaceObjectsNumberProperty
        /// </summary>
        public static bool RemoveSpaceObjectsNumberProperty(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Returns false without logging when the set definition itself is absent. Only a
            // missing or unremovable Number property produces the warning below.
            Autodesk.AutoCAD.DatabaseServices.ObjectId propSetDefId = OpPropertySetUtils.HasPropertyDefinition(db, OpSpaceProperty.s_propSetDefName);
            if (propSetDefId.IsNull || propSetDefId.IsValid == false)
                return false;

            Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition propDef = null;
            // HasPropertyInPSetDefinition hands out the matching PropertyDefinition, which
            // RemovePropertyDefinition needs to identify the entry to delete.
            if (OpPropertySetUtils.HasPropertyInPSetDefinition(db, propSetDefId, OpSpaceProperty.s_propNumber, out propDef))
            {
                if (OpPropertySetUtils.RemovePropertyDefinition(db, propSetDefId, propDef))
                    return true;
            }
            // Reached both when the property was not found and when its removal reported failure.
            AppLogger.LogWarning("Property definition " + s_propNumber + " is not removed.");
            return false;
        }

        /// <summary>
        /// CreateSpaceObjectsNumberProperty
        /// </summary>
        public static void CreateSpaceObjectsNumberProperty(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            try
            {
                // Nothing is created when the set definition is missing. Unlike
                // RemoveSpaceObjectsNumberProperty, this exits with no log entry and no return
                // value.
                Autodesk.AutoCAD.DatabaseServices.ObjectId matchingDefId = OpPropertySetUtils.HasPropertyDefinition(db, s_propSetDefName);
                if (matchingDefId.IsNull || matchingDefId.IsValid == false)
                    return;

                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
                using (Autodesk.AutoCAD.DatabaseServices.Transaction t = tm.StartTransaction())
                {
                    // Builds the Number property the same way CreatePropertyDef does: standard
                    // defaults first, then name, text type and visibility. It does not test for an
                    // existing property of the same name; RemoveSpaceObjectsNumberProperty is the
                    // matching step that takes one out.
                    Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition number = new Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition();

                    number.SetToStandard(db);
                    number.SubSetDatabaseDefaults(db);
                    number.Name = s_propNumber;        // AutoCAD property
                    number.Description = s_propNumber; // AutoCAD property
                    number.DataType = Autodesk.Aec.PropertyData.DataType.Text;
                    number.IsVisible = true;

                    // Adds the new property to the existing definition inside this transaction.
                    // The Commit below makes it permanent, and a thrown AutoCAD exception skips
                    // the commit and is only logged.
                    OpPropertySetUtils.CreatePropertyDefinition(db, matchingDefId, number);
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// RemoveSpaceObjectIDProperty
        /// </summary>
        public static bool RemoveSpaceObjectIDProperty(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            // Mirror of RemoveSpaceObjectsNumberProperty for the hidden object-ID property. It
            // returns false without a log when the set is absent, and false with a warning when
            // the property is missing or cannot be removed.
            Autodesk.AutoCAD.DatabaseServices.ObjectId propSetDefId = OpPropertySetUtils.HasPropertyDefinition(db, s_propSetDefName);
            if (propSetDefId.IsNull || propSetDefId.IsValid == false)
                return false;

            Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition propDef = null;
            if (OpPropertySetUtils.HasPropertyInPSetDefinition(db, propSetDefId, OpSpaceProperty.s_propObjectID, out propDef))
            {
                if (OpPropertySetUtils.RemovePropertyDefinition(db, propSetDefId, propDef))
                    return true;
            }
            AppLogger.LogWarning("Property definition " + s_propObjectID + " is not removed.");
            return false;
        }

        /// <summary>
        /// CreateSpaceObjectIDProperty
        /// </summary>
        public static void CreateSpaceObjectIDProperty(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            try
            {
                // Same early exit as CreateSpaceObjectsNumberProperty when the set definition is
                // not in this database.
                Autodesk.AutoCAD.DatabaseServices.ObjectId matchingDefId = OpPropertySetUtils.HasPropertyDefinition(db, s_propSetDefName);
                if (matchingDefId.IsNull || matchingDefId.IsValid == false)
                    return;

                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
                using (Autodesk.AutoCAD.DatabaseServices.Transaction t = tm.StartTransaction())
                {
                    Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition id = new Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition();
                    id.SetToStandard(db);
                    id.SubSetDatabaseDefaults(db);
                    id.Name = s_propObjectID;
                    id.Description = s_propObjectID;
                    // The value is automatic and comes from the AecDbSpace object through the
                    // source named by s_propObjectIDSource. No setter in this class writes it.
                    id.SetAutomaticData("AecDbSpace", s_propObjectIDSource);
                    // Hidden, like the ID property built in CreatePropertyDef, so both creation
                    // paths give the same property settings.
                    id.IsVisible = false;
                    // As with the Number property, there is no test for an existing property of
                    // this name before adding; RemoveSpaceObjectIDProperty is the step that takes
                    // one out.
                    OpPropertySetUtils.CreatePropertyDefinition(db, matchingDefId, id);
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }
        #region Public Properties
        /// <summary>
        /// Number
        /// Returns a string representing the Number property of the space object.
        /// </summary>
        public string Number
        {
            get
            {
                // Each read goes to the drawing and nothing is cached. GetNumber also registers an
                // export exclusion every time it runs.
                return GetNumber();
            }
            set
            {
                // Writes go straight to the attached property set. With no valid definition the
                // value is silently dropped.
                SetNumber(value);
            }
        }
       
        /// <summary>
        /// Remarks
        /// Returns a string representing the Remarks property of the space object.
        /// </summary>
        public string Remarks
        {
            get
            {
                // Reads through GetRemarks; only string values come back, and anything else yields
                // an empty string.
                return GetRemarks();
            }
            set
            {
                // Same silent drop as Number when no valid definition was found.
                SetRemarks(value);
            }
        }
        #endregion

        #region Static Valiables
        /// <summary>
        /// s_propSetDefName
        /// </summary>
        public static readonly string s_propSetDefName = AecIfcDNTResource.SpaceObjectsPropSetDefName;
        /// <summary>
        /// s_propNumber
        /// </summary>
        public static readonly string s_propNumber = AecIfcDNTResource.SpaceObjectsNumberPropName;
        /// <summary>
        /// s_propRemarks
        /// </summary>
        public static readonly string s_propRemarks = AecIfcDNTResource.SpaceObjectsRemarksPropName;
        /// <summary>
        /// s_propObjectID
        /// </summary>
        public static readonly string s_propObjectID = AecIfcDNTResource.SpaceObjectsIDPropName;
        /// <summary>
        /// Names the automatic data source for the object-ID property. Both CreatePropertyDef and
        /// CreateSpaceObjectIDProperty use it, so the two creation paths stay consistent.
        /// </summary>
        private static readonly string s_propObjectIDSource = AecIfcInteropCommon.SpaceObjectsIDAutoSource;
        #endregion

        #region Non-public methods.
        /// <summary>
        /// Binds this wrapper to the space and its database and finds the set definition by name.
        /// Exception is caught here rather than only the AutoCAD runtime exception used elsewhere,
        /// so a failed lookup is logged, construction continues, and m_propSetDefId stays null.
        /// </summary>
        private void Initialize(Autodesk.Aec.Arch.DatabaseServices.Space aecSpace)
        {
            try
            {
                m_aecSpace = aecSpace;

                // The space's own database replaces the working-database default, so a space from
                // another database is handled in that database.
                m_db = aecSpace.Database;
                m_propSetDefId = OpPropertySetUtils.HasPropertyDefinition(m_db, s_propSetDefName);
                if (m_propSetDefId.IsNull || m_propSetDefId.IsValid == false)
                {
                    // Creation happens only for a missing or invalid definition and only when
                    // requested. An existing definition is used as found, even if its properties
                    // differ.
                    if (m_isCreatePropDefIfNotFound)
                        CreatePropertyDef();
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Creates the SpaceObjects definition with Number, Remarks and the hidden object-ID
        /// property, restricted to AecDbSpace objects, then stores its new id in m_propSetDefId. It
        /// does not attach the set to the space; AttachPropertySet does that.
        /// </summary>
        private void CreatePropertyDef()
        {
            try
            {
                TransactionManager tm = m_db.TransactionManager;
                // The first transaction writes the definition. The second, below, reads the id
                // back by name after this one has committed.
                using (Transaction t = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions dict = new DictionaryPropertySetDefinitions(m_db);
                    using (PropertySetDefinition psetDef = new PropertySetDefinition())
                    {
                        psetDef.SetToStandard(m_db);
                        psetDef.SubSetDatabaseDefaults(m_db);
                        // The applies-to filter holds the single class name AecDbSpace, and the
                        // false argument is passed unchanged to SetAppliesToFilter.
                        System.Collections.Specialized.StringCollection col = new System.Collections.Specialized.StringCollection();
                        col.Add("AecDbSpace");
                        psetDef.SetAppliesToFilter(col, false);

                        PropertyDefinition numberPropDef = new PropertyDefinition();
                        numberPropDef.SetToStandard(m_db);
                        numberPropDef.SubSetDatabaseDefaults(m_db);
                        // Number and Remarks are named with literal strings here, while the Number
                        // and Remarks accessors look properties up by s_propNumber and
                        // s_propRemarks. Those resource names must hold the same text for the
                        // accessors to find these properties.
                        numberPropDef.Name = "Number";
                        numberPropDef.Description = "Number";
                        numberPropDef.DataType = DataType.Text;
                        numberPropDef.IsVisible = true;

                        PropertyDefinition remarksPropDef = new PropertyDefinition();
                        remarksPropDef.SetToStandard(m_db);
                        remarksPropDef.SubSetDatabaseDefaults(m_db);
                        remarksPropDef.Name = "Remarks";
                        remarksPropDef.Description = "Additional user data";
                        remarksPropDef.DataType = DataType.Text;
                        remarksPropDef.IsVisible = true;

                        // This third property is the one OpSpaceContainment's ID location property
                        // points at, found there by the name s_propObjectID.
                        PropertyDefinition idPropDef = new PropertyDefinition();
                        idPropDef.SetToStandard(m_db);
                        idPropDef.SubSetDatabaseDefaults(m_db);
                        idPropDef.Name = s_propObjectID;
                        idPropDef.Description = s_propObjectID;
                        idPropDef.SetAutomaticData("AecDbSpace", s_propObjectIDSource);
                        idPropDef.IsVisible = false;

                        PropertyDefinitionCollection pdc = psetDef.Definitions;
                        // Properties are added in the order Number, Remarks, object ID.
                        pdc.Add(numberPropDef);
                        pdc.Add(remarksPropDef);
                        pdc.Add(idPropDef);
                        // The dictionary record gives the definition the name s_propSetDefName,
                        // and AddNewlyCreatedDBObject hands it to the transaction. A throw before
                        // this point leaves the in-memory definition to the using block's
                        // disposal.
                        dict.AddNewRecord(s_propSetDefName, psetDef);
                        tm.AddNewlyCreatedDBObject(psetDef, true);
                    }
                    t.Commit();
                }

                // A fresh transaction reads the committed record, so m_propSetDefId changes only
                // when the first transaction succeeded. If the first one threw, the exception is
                // logged and the id stays null.
                using (Transaction t = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions dict = new DictionaryPropertySetDefinitions(m_db);
                    m_propSetDefId = dict.GetAt(s_propSetDefName);
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// AttachPropertySet
        /// Attaches a property set to the space object.
        /// </summary>
        public void AttachPropertySet()
        {
            // Adds an instance of the set to the space, which Number and Remarks writes need. With
            // no valid definition the transaction commits empty and nothing is attached.
            try
            {
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = m_db.TransactionManager;
                using (Autodesk.AutoCAD.DatabaseServices.Transaction t = tm.StartTransaction())
                {
                    // Same validity test as every accessor, so a definition that was never found
                    // or created is skipped.
                    if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                    {
                        Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.AddPropertySet(m_aecSpace, m_propSetDefId);
                    }
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Stores the text through OpPropertySetUtils.SetPropertyData on the space's attached set.
        /// AutoCAD exceptions are logged, not rethrown.
        /// </summary>
        private void SetNumber(string strValue)
        {
            try
            {
                if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                {
                    OpPropertySetUtils.SetPropertyData(m_db, m_aecSpace, m_propSetDefId, OpSpaceProperty.s_propNumber, strValue);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads Number by set name rather than by m_propSetDefId. Each call also marks Number as
        /// excluded from export for the space's class, so even a plain read changes the export
        /// filter.
        /// </summary>
        private string GetNumber()
        {
            // Empty is the result for a missing definition, a null value, an AutoCAD exception, or
            // a value whose type is not Int32, Double or String.
            string strNumber = string.Empty;
            try
            {
                if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                {
                    // The lookup is by set and property name on the space. The returned pair is
                    // tested for null below before its value is used.
                    PropertyValueUnitPair valuePair = OpPropertySetUtils.GetValueFromPropertySetByName(s_propSetDefName, OpSpaceProperty.s_propNumber, m_aecSpace, null);
                    // This lookup uses the working database, not m_db. For a space from another
                    // database, the exclusion is registered only when a definition of that name
                    // exists in the active drawing.
                    Autodesk.AutoCAD.DatabaseServices.ObjectId psetDefId = OpPropertySetUtils.GetPropertySetDef(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase, s_propSetDefName);
                    if (OpUtils.IsValidObjectId(psetDefId))
                    {
                        // Registers this set's Number property, keyed by the space's runtime class
                        // name, with the export filter singleton.
                        OpPropertyExportFilter.GetInstance().ExcludePropertyFromExport(m_aecSpace.GetRXClass().Name, psetDefId, s_propNumber);
                    }

                    if (valuePair != null)
                    {
                        // Conversion example: an Int32 12 gives "12", a Double 3.5 gives "3.5" or
                        // "3,5" depending on the current culture, and a String is returned as it
                        // is.
                        object variantType = valuePair.Value;
                        if (variantType != null)
                        {
                            //Identify the datatype and convert the value to a string.
                            if (variantType is System.Int32)
                                strNumber = ((Int32)variantType).ToString();
                            else if (variantType is System.Double)
                                strNumber = ((Double)variantType).ToString();
                            else if (variantType is System.String)
                                strNumber = variantType as string;
                        }
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return strNumber;
        }

        /// <summary>
        /// Same pattern as SetNumber, but for the Remarks property.
        /// </summary>
        private void SetRemarks(string strValue)
        {
            try
            {
                if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                {
                    OpPropertySetUtils.SetPropertyData(m_db, m_aecSpace, m_propSetDefId, OpSpaceProperty.s_propRemarks, strValue);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no valid definition, when the value is not a
        /// string, or when an AutoCAD exception occurs.
        /// </summary>
        private string GetRemarks()
        {
            string strRemarks = string.Empty;
            try
            {
                if (m_propSetDefId.IsNull == false && m_propSetDefId.IsValid)
                {
                    // Remarks is read through GetPropertyData with m_db and m_propSetDefId, unlike
                    // GetNumber, and makes no export-filter change.
                    Object propVal = OpPropertySetUtils.GetPropertyData(m_db, m_aecSpace, m_propSetDefId, OpSpaceProperty.s_propRemarks);
                    // Only string values are kept; a null or a value of another type leaves the
                    // empty default.
                    if (propVal != null && propVal is string)
                        strRemarks = (propVal as string);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return strRemarks;
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Default database, replaced in Initialize by the space's database. It stays the working
        /// database only if that assignment is never reached.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.Database m_db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
        /// <summary>
        /// Null until a definition is found or created. Every accessor tests IsNull and IsValid
        /// before using it.
        /// </summary>
        private ObjectId m_propSetDefId;
        /// <summary>
        /// The space given to Initialize, used for attaching and for reading and writing values.
        /// </summary>
        private Space m_aecSpace;
        /// <summary>
        /// False unless the two-argument constructor sets it.
        /// </summary>
        private bool m_isCreatePropDefIfNotFound;
        #endregion
    }
}
