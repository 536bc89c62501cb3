/*
 * Ensures a drawing database has a property set definition stored under s_propSetDefName that
 * holds three text properties, named by OpIfcPropertyGUID, OpIfcPropertyName and
 * OpIfcPropertyObjectType. The static CreatePropertyDefinition either adds whichever of the three
 * are absent to an existing definition, or builds a new definition and registers it in the
 * definitions dictionary, all inside one transaction. An instance only looks the definition up by
 * name. CreatePropertyDefinition therefore has to run first for Id to be useful, and Exist reports
 * whether that lookup found it.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using DictionaryPropertySetDefinitions = Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions;
using System.Collections.Specialized;
using UnitConverter = Autodesk.Aec.Ifc.Common.UnitConverter;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Static definitions for Common Propertysets of IFC 
    /// </summary>
    internal class OpIfcBasePropertyDef
    {
        /// <summary>
        /// Dictionary key under which the definition is stored and found. OpIfcPropertyBase also
        /// checks for this key before it reads an object's property set.
        /// </summary>
        public static readonly string s_propSetDefName = "IfcBaseProperty";
        /// <summary>
        /// Class names of AEC object types, filled once by the static constructor.
        /// </summary>
        private static readonly StringCollection s_filters;
        /// <summary>
        /// Starts as the working database, but the constructor replaces it with the database passed
        /// in.
        /// </summary>
        Database m_db = HostApplicationServices.WorkingDatabase;
        private ObjectId m_propSetDefId;

        static OpIfcBasePropertyDef()
        {
            s_filters = new StringCollection();
            s_filters.Add("AecDbWall");
            s_filters.Add("AecDbDoor");
            s_filters.Add("AecDbWindow");
            s_filters.Add("AecDbSlab");
            s_filters.Add("AecsDbMember");
            s_filters.Add("AecDbCurtainWallLayout");
            s_filters.Add("AecDbRoof");
            s_filters.Add("AecDbRoofSlab");
            s_filters.Add("AecDbWindowAssembly");
            s_filters.Add("AecDbMassElem");
        }

        /// <summary>
        /// Binds to db and resolves the definition id at once. If the definition is absent, the id
        /// stays null and Exist returns false.
        /// </summary>
        public OpIfcBasePropertyDef(Database db)
        {
            m_db = db;
            this.Initialize();
        }

        public ObjectId Id
        {
            get { return m_propSetDefId; }
        }

        /// <summary>
        /// True only when Initialize found a record whose id is still valid. A default ObjectId is
        /// null, so this is false before any successful lookup.
        /// </summary>
        public bool Exist()
        {
            return (!m_propSetDefId.IsNull && m_propSetDefId.IsValid);
        }

        /// <summary>
        /// An AutoCAD runtime exception from GetAt, such as one for a missing key, is swallowed
        /// before the assignment runs, so m_propSetDefId keeps its previous value (null on the
        /// first call).
        /// </summary>
        public void Initialize()
        {
            try
            {
                DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(m_db);
                m_propSetDefId = propSetDefDict.GetAt(s_propSetDefName);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
        }

        /// <summary>
        /// Can be called repeatedly: when the definition already has all three properties, nothing
        /// is added. A runtime exception skips Commit, so disposing the transaction discards its
        /// changes, and the exception is logged.
        /// </summary>
        public static void CreatePropertyDefinition(Database db)
        {
            try
            {
                TransactionManager tm = db.TransactionManager;

                // Set only when an existing definition was opened and topped up. While it is
                // false, a fresh definition is built below.
                bool bExist = false;
                using (Transaction tr = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(db);

                    ObjectId propSetDefId = new ObjectId();
                    // An empty dictionary cannot hold the key, so the lookup is skipped and a new
                    // definition is created.
                    if (propSetDefDict.Records.Count > 0)
                    {
                        try
                        {
                            propSetDefId = propSetDefDict.GetAt(s_propSetDefName);
                            if (!propSetDefId.IsNull && propSetDefId.IsValid)
                            {
                                PropertySetDefinition propSetDef = tm.GetObject(propSetDefId, OpenMode.ForWrite) as PropertySetDefinition;
                                if (null != propSetDef)
                                {
                                    PropertyDefinitionCollection propDefs = propSetDef.Definitions;

                                    // Each property is built first so that its Name can be
                                    // compared. Only names not already present are added, and
                                    // existing definitions with those names are left as they are.
                                    PropertyDefinition propDefGUID = CreatePropDefGUID(db);
                                    if (!ContainsName(propDefs, propDefGUID.Name))
                                    {
                                        propDefs.Add(propDefGUID);
                                    }

                                    PropertyDefinition propDefName = CreatePropDefName(db);
                                    if (!ContainsName(propDefs, propDefName.Name))
                                    {
                                        propDefs.Add(propDefName);
                                    }

                                    PropertyDefinition propDefObjectType = CreatePropDefObjectType(db);
                                    if (!ContainsName(propDefs, propDefObjectType.Name))
                                    {
                                        propDefs.Add(propDefObjectType);
                                    }

                                    bExist = true;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A failed lookup lands here with bExist still false, so the code
                            // falls through to creating the definition instead of aborting the
                            // transaction.
                            AppLogger.LogDebug(ex.Message);
                        }
                    }

                    if (!bExist)
                    {
                        // The new definition gets the same SetToStandard and
                        // SubSetDatabaseDefaults initialisation that CreatePropDef gives each
                        // property.
                        PropertySetDefinition propSetDefRec = new PropertySetDefinition();
                        propSetDefRec.SetToStandard(db);
                        propSetDefRec.SubSetDatabaseDefaults(db);

                        PropertyDefinitionCollection propDefs = propSetDefRec.Definitions;

                        PropertyDefinition propDefGUID = CreatePropDefGUID(db);
                        propDefs.Add(propDefGUID);

                        PropertyDefinition propDefName = CreatePropDefName(db);
                        propDefs.Add(propDefName);

                        PropertyDefinition propDefObjectType = CreatePropDefObjectType(db);
                        propDefs.Add(propDefObjectType);

                        // AddNewRecord gives the new definition its dictionary entry under the
                        // fixed name. AddNewlyCreatedDBObject then registers it with the
                        // transaction so that Commit keeps it.
                        propSetDefDict.AddNewRecord(s_propSetDefName, propSetDefRec);

                        tm.AddNewlyCreatedDBObject(propSetDefRec, true);
                    }

                    tr.Commit();
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive string comparison and returns false for an empty
        /// collection.
        /// </summary>
        private static bool ContainsName(PropertyDefinitionCollection propDefs, string sName)
        {
            foreach (PropertyDefinition propDef in propDefs)
            {
                if (propDef.Name == sName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// GUID is the only one of the three properties created read-only. Name and ObjectType stay
        /// editable.
        /// </summary>
        private static PropertyDefinition CreatePropDefGUID(Database db)
        {
            return CreatePropDef(db, OpIfcPropertyGUID.s_propSetName, AecIfcInteropCommon.IfcBasePropertyDesc_Guid, true);
        }

        private static PropertyDefinition CreatePropDefName(Database db)
        {
            return CreatePropDef(db, OpIfcPropertyName.s_propSetName, AecIfcInteropCommon.IfcBasePropertyDesc_Name, false);
        }

        private static PropertyDefinition CreatePropDefObjectType(Database db)
        {
            return CreatePropDef(db, OpIfcPropertyObjectType.s_propSetName, AecIfcInteropCommon.IfcBasePropertyDesc_ObjectType, false);
        }

        /// <summary>
        /// Every property is a visible Text property initialised to the database's standard
        /// defaults. Only the name, description and read-only flag differ between callers.
        /// </summary>
        private static PropertyDefinition CreatePropDef(Database db, string sName, string sDescription, bool bIsReadOnly)
        {
            PropertyDefinition propDefGUID = new PropertyDefinition();
            propDefGUID.SetToStandard(db);
            propDefGUID.SubSetDatabaseDefaults(db);
            propDefGUID.Name = sName;
            propDefGUID.Description = sDescription;
            propDefGUID.DataType = PropertyData.DataType.Text;
            propDefGUID.IsVisible = true;
            propDefGUID.IsReadOnly = bIsReadOnly;
            return propDefGUID;
        }
    }
}
