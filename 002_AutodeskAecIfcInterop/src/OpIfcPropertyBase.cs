/*
 * Base for wrappers that tie one named property of a property set definition to an AEC object. The
 * constructor validates its arguments, and Initialize then makes sure the object carries a set for
 * the given definition, adding one unless an attached set's definition already contains the named
 * property. SetData and GetData then write and read that single property as text, each in its own
 * transaction, and log errors instead of throwing. OpIfcPropertyName and OpIfcPropertyObjectType
 * only fix the property name.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using DictionaryPropertySetDefinitions = Autodesk.Aec.PropertyData.DatabaseServices.DictionaryPropertySetDefinitions;
using UnitConverter = Autodesk.Aec.Ifc.Common.UnitConverter;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpIfcPropertyBase
    {
        /// <summary>
        /// Throws ArgumentNullException for a null definition id or object, and ArgumentException
        /// for an empty property name, before touching the database.
        /// </summary>
        public OpIfcPropertyBase(ObjectId propSetDefId,  DBObject aecObject, string sPropertyDefName)
        {
            if (propSetDefId.IsNull || null == aecObject)
            {
                throw new ArgumentNullException();
            }

            if (string.IsNullOrEmpty(sPropertyDefName))
            {
                throw new ArgumentException("sPropertyDefName shall not be null or empty!");
            }

            m_propertyDefName = sPropertyDefName;
            m_db = aecObject.Database;
            m_aecObject = aecObject;
            m_propSetDefId = propSetDefId;

            this.Initialize();
        }

        public ObjectId Id
        {
            get
            {
                return m_Id;
            }
        }

        private void Initialize()
        {
            TransactionManager tm = m_db.TransactionManager;

            // True means the add is skipped. It becomes true only when an attached set's
            // definition already contains m_propertyDefName. It stays false if the dictionary
            // lacks the s_propSetDefName key, if no set is attached, or if the lookup throws.
            bool bCreateNewSet = false;
            try
            {
                using (Transaction tr = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(m_db);
                    // The check uses the fixed definition name from OpIfcBasePropertyDef, not
                    // m_propSetDefId. Without that dictionary entry, the add below is always
                    // attempted.
                    if (propSetDefDict.Has(OpIfcBasePropertyDef.s_propSetDefName, tr))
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
                                if (propDefs.Count > 0)
                                {
                                    // Example: for OpIfcPropertyName the loop looks for a property
                                    // called Name, and finding it ends the scan and skips the add.
                                    foreach (PropertyDefinition propDef in propDefs)
                                    {
                                        if (propDef.Name.Equals(m_propertyDefName))
                                        {
                                            bCreateNewSet = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // InvalidInput is not logged. bCreateNewSet keeps its value, so the add below
                // still runs unless the name had already been found.
                if (ex.ErrorStatus != ErrorStatus.InvalidInput)
                {
                    AppLogger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }


            try
            {
                using (Transaction tr = tm.StartTransaction())
                {
                    if (!bCreateNewSet)
                    {
                        // The object must already be open, so it can be raised to write for
                        // AddPropertySet and lowered again afterwards.
                        m_aecObject.UpgradeOpen();

                        PropertyDataServices.AddPropertySet(m_aecObject, m_propSetDefId);

                        m_aecObject.DowngradeOpen();
                    }

                    // If AddPropertySet throws, this line is skipped and m_Id stays null.
                    m_Id = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);

                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // A DuplicateKey error from the add is not logged. As with any exception here,
                // Commit is skipped and Id stays null.
                if (ex.ErrorStatus != ErrorStatus.DuplicateKey)
                {
                    AppLogger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Stores strValue under m_propertyDefName in the object's set. If the set is missing or
        /// has no data, nothing is written, but the transaction is still committed. InvalidInput
        /// errors are silent, other runtime errors are logged as exceptions, and any other
        /// exception is logged as a warning.
        /// </summary>
        public void SetData(string strValue)
        {
            try
            {
                TransactionManager tm = m_db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    ObjectId idPropertySet = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
                    object obj = tm.GetObject(idPropertySet, OpenMode.ForWrite);

                    PropertySet propSet = obj as PropertySet;
                    if (null != propSet && propSet.PropertySetData.Count > 0)
                    {
                        int nIndex = propSet.PropertyNameToId(m_propertyDefName);
                        propSet.SetAt(nIndex, strValue);
                    }

                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                if (ex.ErrorStatus != ErrorStatus.InvalidInput)
                {
                    AppLogger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogWarning(ex.Message);
            }
        }

        /// <summary>
        /// Returns string.Empty when the set is missing, when the stored value is null, not a
        /// string or empty, or when a lookup throws. Otherwise it returns the stored text.
        /// </summary>
        public string GetData()
        {
            string strValue = string.Empty;

            try
            {
                TransactionManager tm = m_db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    ObjectId idPropertySet = PropertyDataServices.GetPropertySet(m_aecObject, m_propSetDefId);
                    object obj = tm.GetObject(idPropertySet, OpenMode.ForRead);

                    PropertySet propSet = obj as PropertySet;
                    if (null != propSet)
                    {
                        int nIndex = propSet.PropertyNameToId(m_propertyDefName);
                        object objData = propSet.GetAt(nIndex);
                        if (null != objData)
                        {
                            string sData = objData as string;
                            if (!string.IsNullOrEmpty(sData))
                            {
                                strValue = sData;
                            }
                        }
                    }

                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                if (ex.ErrorStatus != ErrorStatus.InvalidInput)
                {
                    AppLogger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogWarning(ex.Message);
            }

            return strValue;
        }

        /// <summary>
        /// Holds the set found at construction. SetData and GetData look the set up again instead
        /// of using this field.
        /// </summary>
        private ObjectId m_Id;
        private DBObject m_aecObject;
        private string m_propertyDefName = string.Empty;
        /// <summary>
        /// The constructor replaces this with the object's own database.
        /// </summary>
        Database m_db = HostApplicationServices.WorkingDatabase;
        private ObjectId m_propSetDefId;
    }
}
