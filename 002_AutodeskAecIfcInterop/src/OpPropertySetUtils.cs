/*
 * Static helpers for AEC property data in an AutoCAD database. They look up or create property set
 * definitions and data formats by name, add or remove property definitions, attach property sets
 * to objects, and read or write single values. They also turn framework or cache property sets
 * into OpPropertySet lists and map UnitType values to OpPropertyDef units. Most methods open their
 * own transaction from the database's TransactionManager and commit it. Most of them also log
 * exceptions through AppLogger rather than throw, and fall back to ObjectId.Null, false or null.
 * The get-or-create methods check and add in a first transaction, then read the id back in a
 * second transaction that starts after the first has committed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.BaseInterface;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using Exception = System.Exception;

namespace Autodesk.Aec.Ifc.Interop
{
   ///<summary>
   ///  Property Set Utilities
   ///</summary>
    public class OpPropertySetUtils
    {
        /// <summary>
        ///  Get PropertySet Definition, create one
        ///  </summary>
        /// <param name="db"></param>
        /// <param name="propSetDefName"></param>
        /// <param name="filters"></param>
        public static ObjectId GetOrCreatePropertySetDef(Database db, string propSetDefName, StringCollection filters, bool isForStyle)
        {
            // Remains ObjectId.Null if the name conversion, the creation or the lookup throws, so
            // callers must test IsNull rather than expect an exception.
            ObjectId pSetDefID = ObjectId.Null;
            try
            {
                // The same name conversion runs in HasPropertyDefinition(Database, string) and
                // GetPropertySetDef, so all three can take the raw name and still reach the same
                // dictionary key.
                propSetDefName = OpACANameHelper.GetInstance().convertToACAvalidString(typeof(OpPropertySetUtils), propSetDefName);
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans1 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);
                    // A definition is created only when the name is missing. An existing
                    // definition is returned as it is, so filters and isForStyle take effect only
                    // on the call that first creates it.
                    if (!setDefDict.Has(propSetDefName, trans1)) //doesn't exit, create one
                    {
                        //Create propertySetDefinition
                        PropertySetDefinition def = new PropertySetDefinition();


                        // The new definition gets the database's standard settings and defaults
                        // before its applies-to filter is set. The filters collection and the
                        // isForStyle flag are passed straight through.
                        def.SetToStandard(db);
                        def.SubSetDatabaseDefaults(db);
                        def.SetAppliesToFilter(filters, isForStyle);

                        // The record is added under the converted name and then registered with
                        // trans1 as a new object, so the commit writes it to the database.
                        setDefDict.AddNewRecord(propSetDefName, def);
                        trans1.AddNewlyCreatedDBObject(def, true);

                    }
                    // Committed whether or not anything was created, so the transaction ends
                    // normally in both cases.
                    trans1.Commit();
                }

                // A second transaction reads the id only after the create transaction above has
                // committed.
                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);
                    try
                    {
                        // GetAt throws for a name that is not in the dictionary. The catch below
                        // logs it and leaves pSetDefID Null.
                        pSetDefID = setDefDict.GetAt(propSetDefName);
                    }
                    catch(Exception e)//doesnt exit
                    {
                        AppLogger.LogException(e);
                    }
                    
                    trans0.Commit();
                }
            }
            catch (Exception e)
            {
                // The outer catch covers the name conversion, both transactions and the dictionary
                // construction.
                AppLogger.LogException(e);
            }
            return pSetDefID;
        }

        /// <summary>
        /// Creates PropertyDataFormat only if it does not exist and returns ObjectId
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propDataFormat"></param>
        /// <returns>ObjectId</returns>
        public static ObjectId GetOrCreatePropertyDataFormat(Database db, string propDataFormat)
        {
            // Stays ObjectId.Null on any failure. Unlike the property set methods, the format name
            // is used exactly as given and is not passed through the name helper.
            ObjectId dataFormatID = ObjectId.Null;
            try
            {

                TransactionManager tm = db.TransactionManager;
                using (Transaction trans1 = tm.StartTransaction())
                {
                    DictionaryPropertyDataFormat propDataFormatDict = new DictionaryPropertyDataFormat(db);
                    // Creates the format only when no record of that name exists. An existing
                    // format is never reset to standard.
                    if (!propDataFormatDict.Has(propDataFormat, trans1)) //doesn't exit, create one
                    {
                        //Create propertyData
                        PropertyDataFormat propDataDef = new PropertyDataFormat();


                        // The new format is given the database's standard settings and defaults
                        // before it is added to the dictionary under propDataFormat.
                        propDataDef.SetToStandard(db);
                        propDataDef.SubSetDatabaseDefaults(db);
                        propDataFormatDict.AddNewRecord(propDataFormat, propDataDef);
                        // The new format is registered through the TransactionManager, which adds
                        // it to the top transaction, here trans1.
                        tm.AddNewlyCreatedDBObject(propDataDef, true);

                    }
                    trans1.Commit();
                }

                // The lookup runs in its own transaction after the create transaction has
                // committed, as in GetOrCreatePropertySetDef.
                using (Transaction trans0 = tm.StartTransaction())
                {
                    // check if definition objectid exists
                    DictionaryPropertyDataFormat propDataFormatDict = new DictionaryPropertyDataFormat(db);
                    try
                    {
                        // GetAt throws when the name is absent. That is logged and dataFormatID
                        // stays Null.
                        dataFormatID = propDataFormatDict.GetAt(propDataFormat);
                    }
                    catch (Exception e)//doesnt exit
                    {

                        AppLogger.LogException(e);

                    }
                    trans0.Commit();
                }
            }
            catch (Exception e)
            {
                // The outer catch covers failures while creating the format or starting the
                // transactions.
                AppLogger.LogException(e);
            }
            return dataFormatID;
        }

        /// <summary>
        /// Determines if the supplied property definition exists 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propSetDefName"></param>
        public static ObjectId HasPropertyDefinition(Database db, string propSetDefName)
        {
            // Returns the definition id when a definition of the converted name exists, and
            // ObjectId.Null when it does not or when an error occurs. This method never creates a
            // record.
            ObjectId pSetDefID = ObjectId.Null;
            try
            {
                // Converted the same way as in GetOrCreatePropertySetDef, so a name that method
                // created is found here.
                propSetDefName = OpACANameHelper.GetInstance().convertToACAvalidString(typeof(OpPropertySetUtils), propSetDefName);
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);
                    // Has is checked first, so GetAt is reached only for a name that is present
                    // and a missing name is not logged as an exception.
                    if(setDefDict.Has(propSetDefName, trans0))
                    {
                        pSetDefID = setDefDict.GetAt(propSetDefName);
                    
                    }

                    trans0.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return pSetDefID;
        }

        /// <summary>
        /// Determines if a property set definition contains the supplied property definition
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propDef"></param>
        public static bool HasPropertyDefinition(Database db, ObjectId propSetDefId, PropertyDefinition propDef)
        {
            // Starts false and stays false unless the definition collection contains propDef. Any
            // exception is logged and false is returned.
            bool batho = false;
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    // Opened for read only, because this method only tests membership.
                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead, false) as PropertySetDefinition;
                    PropertyDefinitionCollection defColl = setDef.Definitions;

                    // Tests whether the given PropertyDefinition object is in the definition's
                    // collection.
                    batho = (defColl.Contains(propDef));

                    tia.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            
            return batho;
        }

        /// <summary>
        /// Looks up the ids in HostApplicationServices.WorkingDatabase rather than a passed
        /// database, so propSetDefId must belong to the working database.
        /// </summary>
        public static bool HasPropertyInPSetDefinition(ObjectId propSetDefId, String propName, out DataType dataType)
        {
            bool batho = false;
            // Text is the default for the out value. Callers must check the return value before
            // using dataType, because a missing property still yields Text.
            dataType = DataType.Text;

            try
            {
                Database database = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = database.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead, false) as PropertySetDefinition;
                    PropertyDefinitionCollection defColl = setDef.Definitions;

                    foreach (PropertyDefinition propDef in defColl)
                    {
                        // C# string == is an ordinal, case-sensitive comparison, so "width" does
                        // not match a property named "Width".
                        if (propDef.Name == propName)
                        {
                            batho = true;
                            dataType = propDef.DataType;
                            // Stops at the first property whose name matches, so for duplicate
                            // names the first one in collection order is reported.
                            break;
                        }
                    }
                    tia.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return batho;
        }

        /// <summary>
        /// Works like the overload above, but reads from the given database and returns the whole
        /// matching PropertyDefinition.
        /// </summary>
        public static bool HasPropertyInPSetDefinition(Database db, ObjectId propSetDefId, String propName, out PropertyDefinition propDefFound)
        {
            bool batho = false;
            // propDefFound always starts as a fresh PropertyDefinition, so the out value is never
            // null even when false is returned.
            propDefFound = new PropertyDefinition();

            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead, false) as PropertySetDefinition;
                    PropertyDefinitionCollection defColl = setDef.Definitions;

                    foreach (PropertyDefinition propDef in defColl)
                    {
                        // Ordinal, case-sensitive name comparison. The first match wins.
                        if(propDef.Name == propName)
                        {
                            propDefFound = propDef;
                            batho = true;
                            break;
                        }
                    }
                    tia.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // Only Autodesk.AutoCAD.Runtime.Exception is caught here. Other exception types
                // pass on to the caller.
                AppLogger.LogException(e);
                batho = false;
            }
            return batho;
        }

        public static bool HasPropertyDefinitionDataType(Database db, ObjectId propSetDefId, PropertyDefinition propDef)
        {
            // True only when propDef is in the collection and the stored entry's DataType equals
            // propDef.DataType. A definition that is absent, or present with another type, returns
            // false.
            bool batho = false;
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead, false) as PropertySetDefinition;
                    PropertyDefinitionCollection defColl = setDef.Definitions;

                    if(defColl.Contains(propDef))
                    {
                        // IndexOf finds the stored entry that Contains matched, so its DataType
                        // can be compared with the one passed in.
                        int index = defColl.IndexOf(propDef);

                        PropertyDefinition foundDef = defColl[index];

                        if(foundDef.DataType.Equals(propDef.DataType))
                            batho = true;
                    }
                    tia.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return batho;
        }

        /// <summary>
        /// Removes a supplied property defnition from PropertySetDefinition, this is to resolve the problem with finger print
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propDef"></param>
        /// <returns></returns>
        public static bool RemovePropertyDefinition(Database db, ObjectId propSetDefId, PropertyDefinition propDef)
        {
            // Set to true only when propDef was present and removed. An absent definition returns
            // false without logging.
            bool batho = false;
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    // Opened for write, because Definitions.Remove changes the property set
                    // definition.
                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForWrite, false) as PropertySetDefinition;
                    PropertyDefinitionCollection defColl = setDef.Definitions;

                    // Contains is checked first, so a definition that is not present is never
                    // passed to Remove.
                    if(defColl.Contains(propDef))
                    {
                        defColl.Remove(propDef);
                        batho = true;
                    }

                    tia.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return batho;
        }

        /// <summary>
        /// Add propert definition to property set definition
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propDef"></param>
        public static void CreatePropertyDefinition(Database db, ObjectId propSetDefId, PropertyDefinition propDef)
        {
            // Errors are logged rather than thrown, so a caller cannot tell from this method
            // whether the add succeeded.
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction tia = tm.StartTransaction())
                {

                    // The `as` cast yields null when the id opens as some other object type. That
                    // case goes to the LogError branch.
                    PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForWrite, false) as PropertySetDefinition;
                    if(setDef != null)
                    {
                        // A definition already in the collection is not added again, so a repeated
                        // call with the same propDef adds nothing.
                        if (!setDef.Definitions.Contains(propDef))
                        {
                            setDef.Definitions.Add(propDef);
                        }
                    }
                    else
                    {
                        AppLogger.LogError("ObjectId is not a PropertySetDefinition");
                    }
                    tia.Commit();
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
        }

        /// <summary>
        /// Gets the id of the object's PropertySet if it holds the named property
        /// </summary>
        /// <param name="db"></param>
        /// <param name="aecObject"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static ObjectId GetPropertyId(Database db, DBObject aecObject, ObjectId propSetDefId, string propName)
        {
            // Stays ObjectId.Null unless the object has a non-empty property set for propSetDefId
            // that resolves propName.
            ObjectId propId = ObjectId.Null;
            TransactionManager tm = db.TransactionManager;
            try
            {
                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);

                    // Asks for the object's property set instance that belongs to the given
                    // definition.
                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    // The id must pass both the IsNull test and the inequality with ObjectId.Null
                    // before it is opened.
                    if (!propSetId.IsNull && !(propSetId == ObjectId.Null)) // Exists
                    {
                        DBObject obj = tm.GetObject(propSetId, OpenMode.ForRead);
                        PropertySet set = obj as PropertySet;
                        // Sets with no property data are skipped, so propId stays Null for them.
                        if (set != null && set.PropertySetData.Count > 0)
                        {
                            PropertySetDataCollection propSetDataC = set.PropertySetData;

                            // The name is resolved to the set's internal property id. Judging by
                            // the catch below, an unknown name ends in a KeyNotFound exception.
                            int id = set.PropertyNameToId(propName);

                            PropertySetData propSetData = set.GetPropertySetDataAt(id);

                            if (propSetData != null)
                            {
                                // The value stored is the property set's id for this definition,
                                // found by the same call as above.
                                propId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);
                            }
                        }
                    }
                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // KeyNotFound here means the named property is missing, which is an expected
                // outcome. It is not logged and Null is returned.
                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }

            return propId;
        }

        /// <summary>
        /// Create PropertySet if it doesn't exist and return ObjectId
        /// </summary>
        public static ObjectId CreatePropertyIfNotExist(Database db, DBObject aecObject, ObjectId propSetDefId, PropertyDefinition propDef)
        {
            // Holds the property set id found after the second phase, or Null if that phase fails.
            ObjectId propId = ObjectId.Null;
            TransactionManager tm = db.TransactionManager;
            // True when the object already has a non-empty set for this definition that resolves
            // propDef.Name. It decides whether the second phase attaches a set.
            bool b2 = false;
            try
            {
                // The first transaction only inspects the object. It adds nothing.
                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);

                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    if (!propSetId.IsNull && !(propSetId == ObjectId.Null)) // Exists
                    {
                        DBObject obj = tm.GetObject(propSetId, OpenMode.ForWrite);
                        PropertySet set = obj as PropertySet;
                        if (set != null && set.PropertySetData.Count > 0)
                        {
                            PropertySetDataCollection propSetDataC = set.PropertySetData;

                            // Only propDef.Name is used here. The definition's data type plays no
                            // part in this check.
                            int id = set.PropertyNameToId(propDef.Name);

                            PropertySetData propSetData = set.GetPropertySetDataAt(id);

                            if (propSetData != null)
                            {
                                b2 = true;
                            }
                        }
                    }
                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // When the property name is unknown, KeyNotFound leaves b2 false without logging,
                // so the second phase goes on to add the set.
                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {

                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            try
            {
                using (Transaction trans1 = tm.StartTransaction())
                {
                    if (!b2) // doesn't exist
                    {
                        //add property set and create property set data
                        aecObject.UpgradeOpen();

                        // Attaches a property set for propSetDefId to the object.
                        PropertyDataServices.AddPropertySet(aecObject, propSetDefId);

                    }

                    trans1.Commit();

                    // The id is read back after trans1 has committed, so it is valid both when a
                    // set was added and when one already existed.
                    propId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {

                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            // Returns a property set id, not the id of a single property.
            return propId;
        }//CreatePropertyIfNotExist

        /// <summary>
        /// create property set if not exsit
        /// </summary>
        /// <param name="db"></param>
        /// <param name="aecObject"></param>
        /// <param name="propSetDefId"></param>
        /// <returns></returns>
        public static ObjectId CreatePropertySet(Database db, DBObject aecObject, ObjectId propSetDefId)
        {
            // Id of the object's property set for the definition, read back after the attach
            // phase. It is Null on failure.
            ObjectId setId = ObjectId.Null;
            TransactionManager tm = db.TransactionManager;
            // batho means the object already has a set whose definition holds at least one
            // property. extended means the definition's property count differs from the set's data
            // count, so the set must be synchronized.
            bool batho = false, extended = false;
            try
            {
                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);

                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    // If this lookup or open throws, the catch leaves batho false, so the second
                    // phase attaches a new set.
                    PropertySet set = tm.GetObject(propSetId, OpenMode.ForRead) as PropertySet;

                    if (set != null)
                    {
                        PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead) as PropertySetDefinition;
                        if (setDef!= null)
                        {
                            if (setDef.Definitions.Count > 0)
                            {
                                batho = true;

                                // Example: a definition with 5 properties and a set holding data
                                // for 3 gives batho true and extended true, so trans2 runs
                                // Synchronize. Counts of 5 and 5 skip it.
                                if (setDef.Definitions.Count != set.PropertySetData.Count)
                                    extended = true;
                            }
                        }
                    }
                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            try
            {
                using (Transaction trans1 = tm.StartTransaction())
                {
                    // A set is attached only when the first phase did not confirm an existing,
                    // non-empty one.
                    if (!batho) // doesn't exist
                    {
                        aecObject.UpgradeOpen();

                        PropertyDataServices.AddPropertySet(aecObject, propSetDefId);
                    }
                    trans1.Commit();

                    // Read after trans1 commits, so trans2 can open the set by this id.
                    setId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);
                }

                // The third transaction does work only when the set existed and its counts
                // differed from the definition's. Otherwise it commits with no changes.
                using (Transaction trans2 = tm.StartTransaction())
                {
                    // Add the props that are inside the definition but not inside the PropertySet instance.
                    if(batho && extended)
                    {
                        // modify the PropertySet instance.
                        PropertySet set = tm.GetObject(setId, OpenMode.ForWrite) as PropertySet;

                        // get the defintion as input data.
                        PropertySetDefinition setDef = tm.GetObject(propSetDefId, OpenMode.ForRead) as PropertySetDefinition;

                        // Synchronize takes the definition and the owning object, and brings the
                        // set instance into line with the definition's property list.
                        set.Synchronize(setDef, aecObject);
                    }

                    trans2.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {

                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return setId;

        }

        /// <summary>
        /// Sets value in propertyset if the property set exists
        /// </summary>
        /// <param name="db"></param>
        /// <param name="aecObject"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        public static void SetPropertyData(Database db, DBObject aecObject, ObjectId propSetDefId, string propName, object value)
        {
            // A null value returns before any transaction starts, so this method never clears a
            // property. The error messages below also rely on value being non-null.
            if (value == null)
                return;
            
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans0 = tm.StartTransaction())
                {
                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    // Nothing is written when the object has no set for this definition. That case
                    // is not logged.
                    if (!propSetId.IsNull && !(propSetId == ObjectId.Null)) // Exists
                    {
                        DBObject obj = tm.GetObject(propSetId, OpenMode.ForWrite);
                        PropertySet set = obj as PropertySet;
                        // A set with no property data is left unchanged.
                        if (set != null && set.PropertySetData.Count > 0)
                            
                        {
                            // The name is resolved to the property's id. An unknown name throws
                            // and goes to the KeyNotFound case below.
                            int id = set.PropertyNameToId(propName);
                            // Writes the value without a type check. SetPropertyDataWithTypeCheck
                            // is the variant that first compares the value's type with the
                            // property's data type.
                            set.SetAt(id, value);
                        }
                    }

                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // NotThatKindOfClass is silently ignored as well as KeyNotFound. Every other
                // status logs the property name and the value's type and text, then the exception.
                switch(e.ErrorStatus)
                {
                    case Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound: //Above KeyNotFound errors are ok. just means the property does not exist.
                    case Autodesk.AutoCAD.Runtime.ErrorStatus.NotThatKindOfClass:
                        break;
                    default:
                        AppLogger.LogError(string.Format("Erroring setting data for Property name {0}:{1}:{2}", propName, value.GetType().ToString(), value.ToString()));
                        AppLogger.LogException(e);
                        break;

                }
                
            }
            catch (Exception e)
            {
                AppLogger.LogError(string.Format("Erroring setting data for Property name {0}:{1}:{2}",propName, value.GetType().ToString(), value.ToString()));
                AppLogger.LogException(e);
            }
        }


        /// <summary>
        /// Gets the value of the named property from the object's PropertySet
        /// </summary>
        /// <param name="db"></param>
        /// <param name="aecObject"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public static object GetPropertyData(Database db, DBObject aecObject, ObjectId propSetDefId, string propName)
        {
            // null is returned when the set is missing or empty, when the name is unknown, or on
            // any error. A null result therefore cannot tell a missing property from a stored
            // null.
            object theValue = null;
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans0 = tm.StartTransaction())
                {
                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    if (!propSetId.IsNull && !(propSetId == ObjectId.Null)) // Exists
                    {
                        DBObject obj = tm.GetObject(propSetId, OpenMode.ForRead);
                        PropertySet set = obj as PropertySet;
                        if (set != null && set.PropertySetData.Count > 0)
                        {
                            PropertySetDataCollection propSetDataC = set.PropertySetData;

                            // An unknown name throws KeyNotFound, which the catch below does not
                            // log.
                            int id = set.PropertyNameToId(propName);

                            // GetAt returns the stored value for the resolved property id.
                            theValue = set.GetAt(id);
                        }
                    }

                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            return theValue;
        }

        /// <summary>
        /// Sets value in propertyset if the property set exists and the value's type matches the property's data type
        /// </summary>
        /// <param name="db"></param>
        /// <param name="aecObject"></param>
        /// <param name="propSetDefId"></param>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        public static void SetPropertyDataWithTypeCheck(Database db, DBObject aecObject, ObjectId propSetDefId, string propName, object value)
        {
            // There is no null guard here. A null value fails every `is` test below and is logged
            // as a mismatch, so nothing is written.
            try
            {
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans0 = tm.StartTransaction())
                {
                    ObjectId propSetId = PropertyDataServices.GetPropertySet(aecObject, propSetDefId);

                    if (!propSetId.IsNull && !(propSetId == ObjectId.Null)) // Exists
                    {
                        DBObject obj = tm.GetObject(propSetId, OpenMode.ForWrite);
                        PropertySet set = obj as PropertySet;
                        // Unlike SetPropertyData, a set with no property data is not skipped here.
                        // Name resolution simply fails for it.
                        if (set != null)
                        {

                            int id = set.PropertyNameToId(propName);
                            bool datatypeMatched = false;

                            // The property's set data supplies the DataType that the value is
                            // checked against.
                            PropertySetData foundPropSetData = set.GetPropertySetDataAt(id);

                            if(foundPropSetData !=null)
                            {
                                // Integer and AutoIncrement accept int. Real accepts double. Text,
                                // AlphaIncrement and List accept string. TrueFalse accepts bool.
                                // Any other DataType never matches. The `is` tests are exact, so
                                // for example the int 3 is rejected for a Real property, while 3.0
                                // is accepted.
                                switch(foundPropSetData.DataType)
                                {
                                    case DataType.Integer:
                                        if(value is int)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;

                                    case DataType.Real:
                                        if (value is double)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    case DataType.Text:
                                        if(value is string)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    case DataType.TrueFalse:
                                        if (value is bool)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    case DataType.AlphaIncrement:
                                        if (value is string)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    case DataType.AutoIncrement:
                                        if (value is int)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    case DataType.List:
                                        if (value is string)
                                        {
                                            datatypeMatched = true; 
                                        }
                                        break;
                                    default:    
                                        datatypeMatched = false; 
                                        break;
                                }
                            }

                            // A mismatch writes nothing and logs the object and the property name.
                            if (datatypeMatched)
                            {
                                set.SetAt(id, value);
                            }
                            else
                            {
                                AppLogger.LogError(string.Format("Object {0} property {1} value's datatype does not match definition", aecObject.ToString(), propName));
                            }
                            
                        }
                    }

                    // Commits even after a mismatch. Only reads and the optional SetAt happened in
                    // this transaction.
                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                if (e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound)
                {
                    AppLogger.LogException(e);
                }
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
        }

        /// <summary>
        /// No transaction is started here. tm.GetObject needs one, so the caller must have a
        /// transaction open on dbobj's database.
        /// </summary>
        public static ArrayList GetValuesFromPropertySetByName(string pname, Autodesk.AutoCAD.DatabaseServices.DBObject dbobj)
        {
            ObjectIdCollection collSets = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(dbobj);
            ArrayList alist = new ArrayList();

            // An object with no property sets returns an empty list, not null.
            if (collSets.Count == 0) // No sets, pointless to try to find values.
                return alist;

            Autodesk.AutoCAD.DatabaseServices.Database database = dbobj.Database;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = database.TransactionManager;

            foreach (ObjectId oSetId in collSets)
            {
                // Opened for read. The false, false arguments leave out erased objects and do not
                // force-open locked ones.
                PropertySet set = tm.GetObject(oSetId, OpenMode.ForRead, false, false) as PropertySet;
                try
                {
                    // Each set that resolves pname adds one value-and-unit entry, in the order
                    // GetPropertySets returns the sets. For example, three sets of which two hold
                    // "Width" give a list of two entries.
                    int nIdx = set.PropertyNameToId(pname);
                    alist.Add(set.GetValueAndUnitAt(nIdx));

                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    // For some reason the COM interface does not return false. if the property is not found it seems the only way
                    // to check if it exists is to catch this exception.
                }
            }

            return alist;
        }


        /// <summary>
        /// As with GetValuesFromPropertySetByName, the caller must have an active transaction.
        /// Passing a precomputed setIds skips the lookup on dbobj. Passing null makes the method
        /// fetch the sets itself.
        /// </summary>
        public static PropertyValueUnitPair GetValueFromPropertySetByName(string psetName, string pname, Autodesk.AutoCAD.DatabaseServices.DBObject dbobj, ObjectIdCollection setIds)
        {
            if(setIds == null)
                setIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(dbobj);

            // An empty collection returns null, as when no set matches.
            if (setIds.Count == 0) // No sets, pointless to try to find values.
                return null;

            Autodesk.AutoCAD.DatabaseServices.Database database = dbobj.Database;
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = database.TransactionManager;
            foreach (ObjectId oSetId in setIds)
            {
                PropertySet set = tm.GetObject(oSetId, OpenMode.ForRead, false, false) as PropertySet;

                if (set != null)
                {
                    string setName = set.PropertySetDefinitionName;
                    // The names are compared case-insensitively by upper-casing both. Sets with an
                    // empty definition name never match. psetName must not be null.
                    if (!string.IsNullOrEmpty(setName) && setName.ToUpper().Equals(psetName.ToUpper()))
                    {
                        try
                        {
                            int nIdx = set.PropertyNameToId(pname);
                            var collectionObjects = new ObjectIdCollection() { };
                            // This overload of GetValueAndUnitAt takes the owning object's id and
                            // an empty id collection along with the property index.
                            PropertyValueUnitPair pdata = set.GetValueAndUnitAt(dbobj.Id, collectionObjects, nIdx);

                            try // Trap here
                            {
                                var propSetData = set.GetPropertySetDataAt(nIdx);
                                if(propSetData != null && propSetData.DataType == DataType.Real)
                                {
                                    var unit = propSetData.UnitType;
                                }
                            }
                            catch(Autodesk.AutoCAD.Runtime.Exception)
                            {
                            }

                            // The first matching set with a non-null value wins. A match whose
                            // value is null lets the loop go on to later sets with the same
                            // definition name.
                            if (pdata != null && pdata.Value != null)
                            {
                                return pdata;
                            }


                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception)
                        {
                            // For some reason the COM interface does not return false. if the property is not found it seems the only way
                            // to check if it exists is to catch this exception.
                        }
                    }
                }
            }

            // Null when no set matches the name or none holds a non-null value for the property.
            return null;
        }//GetValueFromPropertySetByName

        public static ObjectId GetPropertySetDef(Database db, string psetName)
        {
            // Null when the converted name is not in the dictionary. A missing name is an expected
            // case and is not logged.
            ObjectId pSetDefID = ObjectId.Null;
            try
            {
                // Uses the same conversion as the create method, so raw IFC names find definitions
                // that method created.
                psetName = OpACANameHelper.GetInstance().convertToACAvalidString(typeof(OpPropertySetUtils), psetName);
                TransactionManager tm = db.TransactionManager;

                using (Transaction trans0 = tm.StartTransaction())
                {
                    DictionaryPropertySetDefinitions setDefDict = new DictionaryPropertySetDefinitions(db);
                    try
                    {
                        pSetDefID = setDefDict.GetAt(psetName);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        // Only failures other than a missing key are logged.
                        if (Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound != e.ErrorStatus)
                        {
                            AppLogger.LogException(e);
                        }

                    }

                    trans0.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                AppLogger.LogException(e);
            }
            return pSetDefID;
        }//GetPropertySetDef

        /// <summary>
        /// obj is passed by ref because a short is replaced in place by the equal int. For example,
        /// (short)7 becomes a boxed int 7 and the result is Integer. A long is classed as Integer
        /// but keeps its type. float, decimal, null and other types give Undefined.
        /// </summary>
        public static OpPropertyDef.OpDataType GetOpDataType(ref object obj)
        {
            OpPropertyDef.OpDataType theDataType = OpPropertyDef.OpDataType.Undefined;
            if(obj is double)
            {
                theDataType = OpPropertyDef.OpDataType.Double;
            }
            else if(obj is int)
            {
                theDataType = OpPropertyDef.OpDataType.Integer;
            }
            else if(obj is short)
            {
                short sobj = (short)obj;
                int nobj = sobj;
                obj = nobj;
                theDataType = OpPropertyDef.OpDataType.Integer;
            }
            else if(obj is long)
            {
                theDataType = OpPropertyDef.OpDataType.Integer;
            }
            else if(obj is bool)
            {
                theDataType = OpPropertyDef.OpDataType.Boolean;
            }
            else if(obj is string)
            {
                theDataType = OpPropertyDef.OpDataType.String;
            }
            return theDataType;
        }//GetOpDataType

        /// <summary>
        /// Only the length, angular, area and volume built-in types are mapped. Any other UnitType
        /// returns Undefined.
        /// </summary>
        public static OpPropertyDef.OpUnitType GetOpUnitType(UnitType unitType)
        {
            if(unitType.Type == BuiltInType.kBuiltInUnitTypeLength)
            {
                return OpPropertyDef.OpUnitType.Length;
            }
            if(unitType.Type == BuiltInType.kBuiltInUnitTypeAngular)
            {
                return OpPropertyDef.OpUnitType.Angle;
            }
            if (unitType.Type == BuiltInType.kBuiltInUnitTypeArea)
            {
                return OpPropertyDef.OpUnitType.Area;
            }
            if (unitType.Type == BuiltInType.kBuiltInUnitTypeVolume)
            {
                return OpPropertyDef.OpUnitType.Volume;
            }
            return OpPropertyDef.OpUnitType.Undefined;
        }//GetOpUnitType

        public static OpPropertyDef.OpUnit GetOpUnit(UnitType unitType)
        {
            // Length, area and volume units go to the metric or the imperial name parser depending
            // on IsMetric. Angular units use their own parser. Every other type is Unitless.
            if (unitType.Type == BuiltInType.kBuiltInUnitTypeLength
                || unitType.Type == BuiltInType.kBuiltInUnitTypeArea
                || unitType.Type == BuiltInType.kBuiltInUnitTypeVolume)
            {
                if (unitType.IsMetric)
                {
                    return GetMetricUnit(unitType.InternalName);
                }
                else
                {
                    return GetImperialUnit(unitType.InternalName);
                }
            }
            else if(unitType.Type == BuiltInType.kBuiltInUnitTypeAngular)
            {
                return GetAngularUnit(unitType.InternalName);
            }
            return OpPropertyDef.OpUnit.Unitless;
        }//GetOpUnit

        private static OpPropertyDef.OpUnit GetMetricUnit(string internalname)
        {
           // The internal name is split on underscores. A name without one is matched whole;
           // otherwise only the second part is checked. For example, "square_meter" splits into
           // ["square", "meter"], index 1 is "meter", and the result is Meter. Parts after the
           // second are ignored.
           string[] units = internalname.Split('_');
           int index = units.Length == 1 ? 0 : 1;

            // Only the millimeter test uses Contains, so any second part that includes
            // "millimeter" maps to Millimeter. The other tests need an exact, case-sensitive
            // match.
            if (units[index].Contains("millimeter"))
            {
                 return OpPropertyDef.OpUnit.Millimeter;
            }

            else if(units[index].Equals("meter"))
            {
                return OpPropertyDef.OpUnit.Meter;
            }
            else if(units[index].Equals("meters"))
            {
                return OpPropertyDef.OpUnit.Meter;
            }
            else if(units[index].Equals("centimeter"))
            {
                return OpPropertyDef.OpUnit.Centimeter;
            }
            else if(units[index].Equals("decimeter"))
            {
                return OpPropertyDef.OpUnit.Decimenter;
            }
            // Any part that matches none of the tests, including one from an empty name, yields
            // Unitless.
            return OpPropertyDef.OpUnit.Unitless;
        }//GetMetricUnit

        private static OpPropertyDef.OpUnit GetImperialUnit(string internalname)
        {
            // Split the same way as GetMetricUnit, so only the whole name or its second
            // underscore-separated part is checked.
            string[] units = internalname.Split('_');
            int index = units.Length == 1 ? 0 : 1;

            // Exact, case-sensitive comparisons. The singular and plural inch forms both map to
            // Inchs. An unmatched part is Unitless.
            if (units[index].Equals("foot"))
            {
                return OpPropertyDef.OpUnit.Feet;
            }
            else if (units[index].Equals("inches"))
            {
                return OpPropertyDef.OpUnit.Inchs;
            }
            else if (units[index].Equals("inch"))
            {
                return OpPropertyDef.OpUnit.Inchs;
            }
            else if (units[index].Equals("yard"))
            {
                return OpPropertyDef.OpUnit.Yards;
            }
            else if (units[index].Equals("acre"))
            {
                return OpPropertyDef.OpUnit.Acre;
            }
            return OpPropertyDef.OpUnit.Unitless;
        }//GetImperialUnit

        private static OpPropertyDef.OpUnit GetAngularUnit(string internalname)
        {
            // The same split-and-pick rule as the metric and imperial parsers.
            string[] units = internalname.Split('_');
            int index = units.Length == 1 ? 0 : 1;

            // Only the degree, radian and grad parts are recognized, by exact match. Anything else
            // is Unitless.
            if (units[index].Equals("degree"))
            {
                return OpPropertyDef.OpUnit.Degree;
            }
            if (units[index].Equals("radian"))
            {
                return OpPropertyDef.OpUnit.Radian;
            }
            if (units[index].Equals("grad"))
            {
                return OpPropertyDef.OpUnit.Grad;
            }

            return OpPropertyDef.OpUnit.Unitless;
        }//GetAngularUnit

        public static OpPropertyDef.OpUnit GetTargetUnit(Database db, PropertyDefinition propDef)
        {
            // There is no try/catch here, so a failure to open the format or read its UnitType
            // reaches the caller, and the using block disposes the transaction.
            OpPropertyDef.OpUnit ou = OpPropertyDef.OpUnit.Unitless;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trans0 = tm.StartTransaction())
            {
                // The property definition's FormatId names its data format, whose UnitType decides
                // the target unit.
                PropertyDataFormat propDataDef = tm.GetObject(propDef.FormatId, OpenMode.ForRead) as PropertyDataFormat;
                ou = OpPropertySetUtils.GetOpUnit(propDataDef.UnitType);
                trans0.Commit();
            }
            return ou;
        }


        #region ## Property Set Code from Framework ##
        /// <summary>
        /// Editor to retrieve PropertySetIds  through different user scenario
        /// </summary>
        /// <param name="dbobj"></param>
        /// <param name="setIds"></param>
        public static void GetPropertySetsFromStyle(DBObject dbobj, out ObjectIdCollection setIds)
        {
            // setIds is always assigned, so callers get an empty collection whenever no style sets
            // are found.
            setIds = new ObjectIdCollection();

            // Roof and Opening objects return before any transaction starts.
            if (dbobj is Roof)
            {
                AppLogger.LogDebug("Ignoring Roof as it has no Style");
                return;
            }

            if (dbobj is Opening)
            {
                AppLogger.LogDebug("Ignoring Opening as it has no Style");
                return;
            }

            Database db = dbobj.Database;
            TransactionManager trustworthyManager = db.TransactionManager;
            // This transaction is started by hand and disposed in finally without a commit. It is
            // used only for read access while the object and its style are opened.
            Transaction tr = trustworthyManager.StartTransaction();

            try
            {
                ObjectId id;
                DBObject dbobjIn;

                id = dbobj.Id;

                // Reopens the object by its id inside this transaction rather than using the
                // passed instance directly.
                dbobjIn = trustworthyManager.GetObject(id, OpenMode.ForRead, false, false);
                var entity = dbobjIn as Autodesk.Aec.DatabaseServices.Entity;
                if (entity == null)
                {
                    return;
                }
                // StyleId is read as object and type-checked, so a non-ObjectId or null style
                // value just returns an empty collection.
                object temp = entity.StyleId;
                if (!(temp is ObjectId))
                    return;
                ObjectId styleId = (ObjectId)temp;
                if(styleId == ObjectId.Null)
                    return;

                // Invalid style ids also return empty. The return goes through finally, so the
                // transaction is still disposed.
                if (!OpUtils.IsValidObjectId(styleId))
                {
                    return;
                }
                dbobjIn = trustworthyManager.GetObject(styleId, OpenMode.ForRead, false, false);
                Autodesk.Aec.DatabaseServices.DBObject dbobjStyle = dbobjIn as Autodesk.Aec.DatabaseServices.DBObject;

                if (dbobjStyle == null)
                {
                    return;
                }


                // The property sets attached to the style object, not those on the object itself.
                setIds = PropertyDataServices.GetPropertySets(dbobjStyle);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                AppLogger.LogError(e.ErrorStatus.ToString());
                AppLogger.LogException(e);
            }
            catch (Exception e)
            {
                AppLogger.LogException(e);
            }
            finally
            {
                tr.Dispose();
            }
        }

        /// <summary>
        /// Convert Native PropertySet to FW property set
        /// </summary>
        /// <param name="fwPSet"></param>
        /// <param name="isForStyle"></param>
        /// <returns></returns>
        public static IList<OpPropertySet> ConvertPSet(FwPropertySet fwPSet, bool isForStyle)
        {
            // A null framework set, a null dictionary or an empty dictionary all give an empty
            // list rather than null.
            IList<OpPropertySet> psetList = new List<OpPropertySet>();

            if (fwPSet == null)
            {
                return psetList;
            }

            if (fwPSet.PropertyDictionary == null)
            {
                return psetList;
            }

            if (fwPSet.PropertyDictionary.Count < 1)
            {
                return psetList;
            }

            var propertyDictionary = fwPSet.PropertyDictionary;
            // Each dictionary entry becomes one OpPropertySet, keyed by its property set name.
            // Entries with no properties, and custom sets, are left out.
            foreach (KeyValuePair<string, IList<FwProperty>> valuePair in propertyDictionary)
            {
                IList<FwProperty> properties = valuePair.Value;

                if (properties == null || properties.Count < 1)
                {
                    AppLogger.LogWarning("FW properties is null while it has a property set definition");
                    continue;
                }

                string pSetName = valuePair.Key;

                // The custom-set check uses the raw name, before any style suffix is added.
                if (Autodesk.Aec.Ifc.Common.Globals.IsCustomPset(pSetName))
                    continue;

                if (isForStyle)
                {
                    // Style property sets get the style suffix, so their fingerprint names differ
                    // from the instance set names.
                    pSetName += AecIfcInteropCommon.IFC_STYLE_PSET_SUFFIX;
                }

                // The fingerprint is built from the suffixed name and the full property list,
                // including any null entries skipped below.
                OpPSetFingerPrint pFinger = OpFingerprintPSetController.GetInstance().CreateFingerPrint(pSetName, properties);
                OpPropertySet propSet = new OpPropertySet(pFinger);

                foreach(FwProperty property in properties)
                {
                    // Null properties are skipped, so the set may hold fewer entries than the list
                    // the fingerprint was built from.
                    if( property == null) continue;
                    OpPropertySetData setData = new OpPropertySetData(property);
                    propSet.Add(setData);
                }

                psetList.Add(propSet);
            }

            return psetList;
        }
        /// <summary>
        /// Converting from AEC IFC's PropertySet to Acdb propertyset.
        /// ATFCacheNode can be PropertyInStyleNode or PropertyInItemNode
        /// </summary>
        /// <param name="atfCacheNode"></param>
        /// <param name="isForStyle"></param>
        /// <returns></returns>
        public static IList<OpPropertySet> ConvertPSet(AecIfcCacheNode atfCacheNode, bool isForStyle)
        {
            List<OpPropertySet> opPSetList = new List<OpPropertySet>();

            // atfCacheNode is not checked for null. Each name it returns yields one OpPropertySet
            // unless that name is a custom set.
            ICollection<string> pSetNames = atfCacheNode.GetPropertySetNames();

            foreach (string pSetName in pSetNames)
            {
                if (Autodesk.Aec.Ifc.Common.Globals.IsCustomPset(pSetName))
                    continue;

                string propSetName;
                if (isForStyle)
                {
                    propSetName = pSetName + AecIfcInteropCommon.IFC_STYLE_PSET_SUFFIX;
                }
                else
                {
                    propSetName = pSetName;
                }
                // Unlike the FwPropertySet overload, the fingerprint here is built from the name
                // alone with a null property list.
                OpPSetFingerPrint pFinger = OpFingerprintPSetController.GetInstance().CreateFingerPrint(propSetName, null);
               
                OpPropertySet opPSet = new OpPropertySet(pFinger);

                ICollection<AecIfcCacheProperty> atfCacheProperties = atfCacheNode.GetPropertySet(pSetName);
                foreach (AecIfcCacheProperty propertyItem in atfCacheProperties)
                {
                    // skip "GlobalId" from being added to the PSet.
                    // It is not a valid property of AECIfc Framework
                    if(propertyItem.Name.Equals("GlobalId"))
                        continue;
                    
                    OpPropertyDef.OpDataType oType = OpPropertyDef.OpDataType.Undefined;
                    // A ValueType of -1 keeps the type Undefined instead of parsing it.
                    if ((int)propertyItem.ValueType != -1) // we had one occurrence of custom property set assigned as logical.
                    {
                        // The ValueType's enum name, minus its first character, is parsed
                        // case-insensitively as an OpDataType. If nothing matches, Enum.Parse
                        // throws, and this method does not catch it.
                        oType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), propertyItem.ValueType.ToString().Substring(1), true);
                    }
                   
                    // Each cache property is copied as its name, value and resolved data type.
                    OpPropertySetData setData = new OpPropertySetData(propertyItem.Name, propertyItem.Value, oType); 
                    opPSet.Add(setData);
                }

                opPSetList.Add(opPSet);
            }

            return opPSetList;
        }
        #endregion

        /// <summary>
        /// There is no try/catch. Any failure reaches the caller, and the using block disposes the
        /// uncommitted transaction.
        /// </summary>
        public static void RemovePropertySetInObjects(ObjectId objectId)
        {
            Database database = objectId.Database;
            TransactionManager tm = database.TransactionManager;
            using (Transaction trans1 = tm.StartTransaction())
            {
                // The object is opened for write because removing property sets changes it.
                DBObject obj = tm.GetObject(objectId, OpenMode.ForWrite);
                // The set ids are gathered before the loop starts removing them.
                ObjectIdCollection setIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(obj);
                foreach (ObjectId setId in setIds)
                {
                    PropertySet set = tm.GetObject(setId, OpenMode.ForRead) as PropertySet;
                    // Each set is removed by its definition id, read from the set instance, and
                    // not by the set's own id.
                    Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.RemovePropertySet(obj, set.PropertySetDefinition);
                }
                trans1.Commit();

            }
        }

    }//OpPropertySetUtils
}
