/*
 * Attaches a property set built from a given definition to an AEC object, and reads or writes that
 * set's values by property name. During construction, Initialize checks whether the object's
 * existing set for that definition contains all five names in s_propSetNames. If any name is
 * missing, or the definition has no properties, the set is removed and added again. If no set is
 * attached, one is added, and otherwise the set is kept. SetData and GetData each open a short
 * transaction, look the property up by name and log failures instead of throwing.
 */
using System;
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
    /// Access class for IfcDoor for PropertySet READ/SET
    /// </summary>
    internal class OpIfcDoorCommon
    {
        private ObjectId m_Id;
        /// <summary>
        /// The five property names that the attached set's definition must all contain for the
        /// existing set to be kept.
        /// </summary>
        private static readonly StringCollection s_propSetNames;
        Database m_db = HostApplicationServices.WorkingDatabase;
        private ObjectId m_propSetDefId;
        private DBObject m_aecObject;

        static OpIfcDoorCommon()
        {
            s_propSetNames = new StringCollection();
            s_propSetNames.Add("AcousticRating");
            s_propSetNames.Add("FireExit");
            s_propSetNames.Add("FireRating");
            s_propSetNames.Add("GlazingAreaFraction");
            s_propSetNames.Add("HandicapAccessible");
        }

        /// <summary>
        /// m_db comes from the object, replacing the working-database default. aecObject must not
        /// be null, because its Database is read immediately.
        /// </summary>
        public OpIfcDoorCommon(ObjectId propSetDefId, DBObject aecObject)
        {
            m_db = aecObject.Database;
            m_aecObject = aecObject;
            m_propSetDefId = propSetDefId;

            this.Initialize();
        }

        public ObjectId Id
        {
            get { return m_Id; }
        }

        private void Initialize()
        {
            TransactionManager tm = m_db.TransactionManager;

            DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(m_db);

            // True means the current set is kept. It becomes true only when the existing
            // definition contains every name in s_propSetNames. It stays false when no set is
            // attached or the lookup throws, so the second transaction then adds a set.
            bool bRecreate = false;
            try
            {
                using (Transaction tr = tm.StartTransaction())
                {
                    ObjectId propSetId = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
                    PropertySet propSet = tm.GetObject(propSetId, OpenMode.ForRead) as PropertySet;
                    if (null != propSet)
                    {
                        ObjectId propSetDefTmpId = propSet.PropertySetDefinition;
                        PropertySetDefinition propSetDef = tm.GetObject(propSetDefTmpId, OpenMode.ForRead) as PropertySetDefinition;
                        if (null != propSetDef)
                        {
                            PropertyDefinitionCollection propDefs = propSetDef.Definitions;
                            // An empty definition leaves bRecreate false, so the set is replaced,
                            // just as when a name is missing.
                            if (propDefs.Count > 0)
                            {
                                bRecreate = true;
                                // Example: a definition holding FireRating and FireExit but not
                                // AcousticRating fails on the first name, so the loop breaks with
                                // bRecreate false and the set is removed below.
                                foreach (string propName in s_propSetNames)
                                {
                                    bool bExist = false;
                                    foreach (PropertyDefinition propDef in propDefs)
                                    {
                                        if (propDef.Name.Equals(propName))
                                        {
                                            bExist = true;
                                            break;
                                        }
                                    }

                                    if (!bExist)
                                    {
                                        bRecreate = false;
                                        break;
                                    }
                                }
                            }

                            if (!bRecreate)
                            {
                                PropertyDataServices.RemovePropertySet(m_aecObject, m_propSetDefId);
                                // Commits only when the set was removed. When the set is kept, the
                                // transaction is disposed uncommitted, which changes nothing
                                // because only reads happened.
                                tr.Commit();
                            }
                        }
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // InvalidInput is not logged. After any caught exception, the following
                // transaction still runs using whatever value bRecreate holds.
                if (ex.ErrorStatus != AutoCAD.Runtime.ErrorStatus.InvalidInput)
                {
                    AppLogger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            // Runs even after a failure above. Exceptions thrown here are not caught and reach the
            // constructor's caller.
            using (Transaction tr = tm.StartTransaction())
            {
                if (!bRecreate)
                {
                    PropertyDataServices.AddPropertySet(m_aecObject, m_propSetDefId);
                }
                tr.Commit();

                // Read again after the add, so that Id refers to the set that is now attached.
                m_Id = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
            }
        }

        /// <summary>
        /// value must suit the property's data type. Any exception, including one raised for an
        /// unknown name, is logged as a warning, and the uncommitted transaction discards the
        /// change.
        /// </summary>
        public void SetData(string propName, object value)
        {
            try
            {
                TransactionManager tm = m_db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    ObjectId idPropertySet = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
                    object obj = tm.GetObject(idPropertySet, OpenMode.ForWrite);

                    PropertySet propSet = obj as PropertySet;
                    // Nothing is written or committed when the set is absent or has no data
                    // entries.
                    if (null != propSet && propSet.PropertySetData.Count > 0)
                    {
                        int index = propSet.PropertyNameToId(propName);
                        propSet.SetAt(index, value);
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogWarning(ex.Message);
            }
        }

        /// <summary>
        /// Returns null for a null or empty name, when the set is missing or empty, or when a
        /// lookup throws. Otherwise it returns the raw stored value. The read-only transaction is
        /// not committed.
        /// </summary>
        public object GetData(string propName)
        {
            if (string.IsNullOrEmpty(propName))
            {
                return null;
            }

            object objData = null;
            
            try
            {
                TransactionManager tm = m_db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    ObjectId idPropertySet = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
                    object obj = tm.GetObject(idPropertySet, OpenMode.ForRead);

                    PropertySet propSet = obj as PropertySet;
                    if (null != propSet && propSet.PropertySetData.Count > 0)
                    {
                        int index = propSet.PropertyNameToId(propName);
                        objData = propSet.GetAt(index);
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogWarning(ex.Message);
            }

            return objData;
        }
    }
}
