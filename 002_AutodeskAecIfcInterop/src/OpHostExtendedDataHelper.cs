/*
 * Stores IFC project, building and shared resource data in Xrecords in the model-space extension
 * dictionary of a drawing database, and reads that data back. Every entry is a string TypedValue
 * with the DxfCode.Start group code, so the structure comes only from position. Marker strings
 * open and close each block, and each attribute or property takes four entries in a row: start
 * marker, name, value text, end marker. The writers build these flat lists and store them under
 * one of three fixed record names. The readers fetch a record, find a block by scanning for its
 * markers, and rebuild attributes, property sets, quantity sets or resource objects; resources are
 * loaded into the shared OpResourceManager singleton in dependency order, because persons,
 * organizations and assignments refer to addresses and to each other by resource name.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Has only static members and no instance state; everything shared between calls lives in the
    /// stored Xrecords and in the OpResourceManager singleton.
    /// </summary>
    class OpHostExtendedDataHelper
    {
        #region Private static member
        // Custom tag used for extended data
        static readonly string START_TAG_PROJECT = "<PROJECT_START>";
        static readonly string END_TAG_PROJECT = "<PROJECT_END>";
        static readonly string START_TAG_BUILDING = "<BUILDING_START>";
        static readonly string END_TAG_BUILDING = "<BUILDING_END>";
        /// <summary>
        /// A property-set block holds its name directly after this marker, then property quads,
        /// then the end marker; the readers pair a start marker with the first end marker found
        /// after it.
        /// </summary>
        static readonly string START_TAG_PROPERTY_SET = "<PROPERTY_SET_START>";
        static readonly string END_TAG_PROPERTY_SET = "<PROPERTY_SET_END>";
        /// <summary>
        /// Property quads are checked by position: a reader expects the end marker exactly three
        /// entries after the start marker, with the name and value text in between.
        /// </summary>
        static readonly string START_TAG_PROPERTY = "<PROPERTY_START>";
        static readonly string END_TAG_PROPERTY = "<PROPERTY_END>";
        /// <summary>
        /// Attribute quads use the same four-entry layout as properties but separate markers, so
        /// FindValueIndex never takes a property for an attribute.
        /// </summary>
        static readonly string START_TAG_ATTRIBUTE = "<ATTRIBUTE_START>";
        static readonly string END_TAG_ATTRIBUTE = "<ATTRIBUTE_END>";
        /// <summary>
        /// GetBaseQuantity reads only the first quantity block inside an object block, and only if
        /// that block is named with the BaseQuantities resource string.
        /// </summary>
        static readonly string START_TAG_QUANTITY_SET = "<QUANTITY_SET_START>";
        static readonly string END_TAG_QUANTITY_SET = "<QUANTITY_SET_END>";
        /// <summary>
        /// Attribute keys sit in the second entry of an attribute quad and are matched by exact,
        /// case-sensitive equality. Renaming any of these keys means records written before the
        /// change no longer supply that field, and the reader falls back to its default.
        /// </summary>
        static readonly string ATTRIBUTE_NAME_GUID = "GUID";
        static readonly string ATTRIBUTE_NAME_NAME = "Name";
        static readonly string ATTRIBUTE_NAME_DESCRIPTION = "Description";
        static readonly string ATTRIBUTE_NAME_LONGNAME = "LongName";
        static readonly string ATTRIBUTE_NAME_OBJECTTYPE = "ObjectType";
        static readonly string ATTRIBUTE_NAME_COMPOSITIONTYPE = "CompositionType";
        static readonly string ATTRIBUTE_NAME_TERRAIN_ELEVATION = "TerrainElevation";
        static readonly string ATTRIBUTE_NAME_REF_HEIGHT_ELEVATION = "RefHeightElevation";
        static readonly string ATTRIBUTE_NAME_INTERNAL_LOCATION = "InternalLocation";
        static readonly string ATTRIBUTE_NAME_ADDRESS_LINE1 = "AddressLine1";
        static readonly string ATTRIBUTE_NAME_ADDRESS_LINE2 = "AddressLine2";
        static readonly string ATTRIBUTE_NAME_POSTAL_BOX = "PostalBox";
        static readonly string ATTRIBUTE_NAME_TOWN = "Town";
        static readonly string ATTRIBUTE_NAME_STATE_REGION = "Region";
        static readonly string ATTRIBUTE_NAME_POSTAL_CODE = "PostalCode";
        static readonly string ATTRIBUTE_NAME_COUNTRY = "Country";
        static readonly string ATTRIBUTE_NAME_TELEPHONENUMBERS = "TelecomNumbers";
        static readonly string ATTRIBUTE_NAME_FAXNUMBERS = "FaxNumbers";
        static readonly string ATTRIBUTE_NAME_EMAIL = "Email";
        static readonly string ATTRIBUTE_NAME_PAGER = "Pager";
        static readonly string ATTRIBUTE_NAME_URL = "URL";
        static readonly string ATTRIBUTE_NAME_ID = "ID";
        static readonly string ATTRIBUTE_NAME_FAMILYNAME = "FamilyName";
        static readonly string ATTRIBUTE_NAME_GIVENNAME = "GivenName";
        static readonly string ATTRIBUTE_NAME_MIDDLENAMES = "MiddleNames";
        static readonly string ATTRIBUTE_NAME_PREFIXES = "Prefixes";
        static readonly string ATTRIBUTE_NAME_SUFFIXES = "Suffixes";
        static readonly string ATTRIBUTE_NAME_ROLE = "Role";
        /// <summary>
        /// The role keys have no block markers of their own. They are written inside whichever
        /// person, organization, person-and-organization or assignment block owns the role, and
        /// GetRole searches only that block's range.
        /// </summary>
        static readonly string ATTRIBUTE_NAME_ROLE_USERDEFINEDROLE = "UserdefinedRole";
        static readonly string ATTRIBUTE_NAME_ROLE_DESCRIPTION = "RoleDescription";
        static readonly string ATTRIBUTE_NAME_PERSON = "Person";
        static readonly string ATTRIBUTE_NAME_ORGANIZATION = "Organization";
        static readonly string ATTRIBUTE_NAME_PERSONANDORGANIZATION = "PersonAndOrganization";
        static readonly string ATTRIBUTE_NAME_OWNINGUSER = "OwningUser";
        static readonly string ATTRIBUTE_NAME_ADDRESS = "Address";
        // Defines the Xrecord name that holds building properties.
        static readonly string AEC_IFC_PROJECT_PROPERTIES = "AEC_IFC_PROJECT_PROPERTIES";
        /// <summary>
        /// The project and building records are separate Xrecords in the same dictionary.
        /// AttachToDatabase picks one by the object's type, and each reader fetches its record by
        /// its own name.
        /// </summary>
        static readonly string AEC_IFC_BUILDING_PROPERTIES = "AEC_IFC_AEC_BUILDING_PROPERTIES";
        /// <summary>
        /// Name of the single Xrecord that holds the whole flat list of shared resources.
        /// AttachResourceAssignmentToDatabase writes it and GetResourceAssignment parses it.
        /// </summary>
        static readonly string AEC_IFC_RESOURCE_ASSIGNMENT = "AEC_IFC_RESOURCE_ASSIGNMENT";
        /// <summary>
        /// Outer markers of the resource record; every resource block, including the IFC address
        /// and owner history blocks, is written between them.
        /// </summary>
        static readonly string START_TAG_RESOURCE = "<RESOURCE_START>";
        static readonly string END_TAG_RESOURCE = "<RESOURCE_END>";
        static readonly string START_TAG_POSTALADDRESS = "<POSTALADDRESS_START>";
        static readonly string END_TAG_POSTALADDRESS = "<POSTALADDRESS_END>";
        static readonly string START_TAG_TELECOMADDRESS = "<TELECOMADDRESS_START>";
        static readonly string END_TAG_TELECOMADDRESS = "<TELECOMADDRESS_END>";
        static readonly string START_TAG_PERSON = "<PERSON_START>";
        static readonly string END_TAG_PERSON = "<PERSON_END>";
        static readonly string START_TAG_ORGANIZATION = "<ORGANIZATION_START>";
        static readonly string END_TAG_ORGANIZATION = "<ORGANIZATION_END>";
        static readonly string START_TAG_PERSONANDORGANIZATION = "<PERSONANDORGANIZATION_START>";
        static readonly string END_TAG_PERSONANDORGANIZATION = "<PERSONANDORGANIZATION_END>";
        static readonly string START_TAG_RELASSIGNTOACTOR = "<RELASSIGNSTOACTOR_START>";
        static readonly string END_TAG_RELASSIGNTOACTOR = "<RELASSIGNSTOACTOR_END>";
        /// <summary>
        /// The IFC address and owner history blocks hold only a reference by resource name. The
        /// reader resolves that name against resources already loaded from the same record.
        /// </summary>
        static readonly string START_TAG_IFCADDRESS = "<IFCADDRESS_START>";
        static readonly string END_TAG_IFCADDRESS = "<IFCADDRESS_END>";
        static readonly string START_TAG_IFCOWNERHISTORY = "<IFCOWNERHISTORY_START>";
        static readonly string END_TAG_IFCOWNERHISTORY = "<IFCOWNERHISTORY_END>";
        #endregion

        #region Get Informations
        /// <summary>
        /// Helper function that gets building informations from dwg.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="guid">Building guid.</param>
        /// <param name="name">Building name.</param>
        /// <param name="description">Building description.</param>
        /// <param name="longName">Building longName.</param>
        /// <param name="objectType">Building objectType.</param>
        /// <param name="compType">Building CompositionType.</param>
        /// <param name="refHeightElevation">Building ReferenceHeightElevation.</param>
        /// <param name="terrainElevation">Building TerrainElevation.</param>
        public static void GetBuildingAttributes(Database db, out string guid, out string name, out string description, out string longName, out string objectType, out enumCompositionType compType, out double refHeightElevation, out double terrainElevation)
        {
            // Default setting
            guid = null;
            name = null;
            description = null;
            longName = null;
            objectType = null;
            refHeightElevation = 0.0;
            terrainElevation = 0.0;
            // ELEMENT is the result only when there is no record or no building marker. Once both
            // markers are found, the stored composition text decides, and missing or unrecognized
            // text gives UNDEFINED instead of this default.
            compType = enumCompositionType.ELEMENT;

            // Stays empty if the CompositionType attribute is absent, which sends the comparison
            // chain below to UNDEFINED.
            string compositionType = string.Empty;

            // The Xrecord and its dictionary are opened through this transaction manager, so they
            // are read inside the transaction. Nothing is written, so the commit only ends the
            // read.
            TransactionManager tm = db.TransactionManager ;
            using (Transaction tr = tm.StartTransaction() )
            {
                // Null when model space has no extension dictionary or the dictionary has no
                // building entry; the defaults set above are then returned unchanged.
                Xrecord ifcXRec = GetIfcXRecord(db, tm, AEC_IFC_BUILDING_PROPERTIES);
                if (ifcXRec != null)
                {
                    // AsArray flattens the ResultBuffer so entries can be indexed by position;
                    // each entry is a string added by AddName, AddAttribute or AddProperty.
                    TypedValue[] typeValueList = ifcXRec.Data.AsArray();

                    // Each marker is taken at its first occurrence anywhere in the record.
                    int startIdx = FindIndex(ref typeValueList, START_TAG_BUILDING);
                    int endIdx = FindIndex(ref typeValueList, END_TAG_BUILDING);
                    if (startIdx >= 0 && endIdx >= 0)
                    {
                        // FindValueIndex returns the position of the value inside the matching
                        // attribute quad, two after its start marker, or -1. Example: for entries
                        // BUILDING_START, ATTRIBUTE_START, GUID, x, ATTRIBUTE_END it returns 3,
                        // and the value x is read from there. The length check guards the array
                        // access.
                        int valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_GUID);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out guid);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_NAME);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out name);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_DESCRIPTION);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out description);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_LONGNAME);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out longName);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_OBJECTTYPE);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out objectType);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_COMPOSITIONTYPE);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out compositionType);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_REF_HEIGHT_ELEVATION);
                        // The elevation is stored as text by AddAttribute, through ToString on a
                        // double, and parsed back with double.TryParse. Both use the current
                        // culture, and text that does not parse leaves 0.0.
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out refHeightElevation);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_TERRAIN_ELEVATION);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out terrainElevation);

                        // Each enum member's name has any leading run of the characters k, I, f
                        // and c trimmed off, and is then compared to the stored text ignoring
                        // case. Matching therefore depends on the text written from the building's
                        // CompositionType agreeing with that trimmed form.
                        if (string.Compare(compositionType, enumCompositionType.COMPLEX.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                            compType = enumCompositionType.COMPLEX;
                        else if (string.Compare(compositionType, enumCompositionType.ELEMENT.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                            compType = enumCompositionType.ELEMENT;
                        else if (string.Compare(compositionType, enumCompositionType.PARTIAL.ToString().TrimStart(new char[] { 'k', 'I', 'f', 'c' }), StringComparison.OrdinalIgnoreCase) == 0)
                            compType = enumCompositionType.PARTIAL;
                        else
                            compType = enumCompositionType.UNDEFINED;
                    }
                }
                // Committed even though only reads took place; the transaction is disposed by the
                // using block either way.
                tr.Commit ();
            }
        }
        
        /// <summary>
        /// Reads GUID, name, description and long name from the project record. Each output stays
        /// null when the record, the project markers or that attribute is missing.
        /// </summary>
        public static void GetProjectAttributes(Database db, out string guid, out string name, out string description, out string longName)
        {
            // Default setting
            guid = null;
            name = null;
            description = null;
            longName = null;

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                Xrecord ifcXRec = GetIfcXRecord(db, tm, AEC_IFC_PROJECT_PROPERTIES);
                if (ifcXRec != null)
                {
                    TypedValue[] typeValueList = ifcXRec.Data.AsArray();

                    int startIdx = FindIndex(ref typeValueList, START_TAG_PROJECT);
                    int endIdx = FindIndex(ref typeValueList, END_TAG_PROJECT);
                    // Besides requiring both markers, the project reader requires the start marker
                    // to come before the end marker; otherwise all outputs stay null.
                    if (startIdx >= 0 && endIdx >= 0 && startIdx < endIdx)
                    {
                        int valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_GUID);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out guid);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_NAME);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out name);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_DESCRIPTION);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out description);

                        valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_LONGNAME);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out longName);
                    }
                }
                tr.Commit();
            }
        }
		
        /// <summary>
        /// Helper fucntion that gets building property set retrieved from cad.
        /// </summary>
        /// <param name="db">Database object.</param>
        public static FwPropertySet GetBuildingPropertySet(Database db)
        {
            // Building and project property sets share one parser and differ only in the record
            // name and the markers that bound the object's block.
            return GetPropertySet(db, AEC_IFC_BUILDING_PROPERTIES, START_TAG_BUILDING, END_TAG_BUILDING);
        }

        /// <summary>
        /// Helper function that gets building quantity set from dwg.
        /// </summary>
        /// <param name="db">Database object.</param>
        public static IList<FwElementQuantity> GetBuildingQuantitySets(Database db)
        {
            // Always returns a list, which is empty when no usable base quantity set exists; at
            // most one set is ever added.
            IList<FwElementQuantity> quantitySets = new List<FwElementQuantity>();

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                Xrecord ifcXRec = GetIfcXRecord(db, tm, AEC_IFC_BUILDING_PROPERTIES);
                if (ifcXRec != null)
                {
                    TypedValue[] typeValueList = ifcXRec.Data.AsArray();

                    int startIdx = FindIndex(ref typeValueList, START_TAG_BUILDING);
                    int endIdx = FindIndex(ref typeValueList, END_TAG_BUILDING);
                    if (startIdx >= 0 && endIdx >= 0 && startIdx < endIdx)
                    {
                        FwElementQuantity baseQuantitySet = GetBaseQuantity(ref typeValueList, startIdx, endIdx);
                        // A quantity set whose entries all failed to parse is dropped, so callers
                        // never receive an empty set.
                        if(baseQuantitySet != null && baseQuantitySet.QuantityList.Count>0)
                            quantitySets.Add(baseQuantitySet);
                    }
                }
                tr.Commit();
            }
            return quantitySets;
        }

        /// <summary>
        /// Reads only the first quantity block within the object's range, and returns null unless
        /// its name matches the BaseQuantities resource string, ignoring case. For each property
        /// quad, the name's ending picks length, area or volume, and the part before that suffix
        /// becomes the quantity name.
        /// </summary>
        static private FwElementQuantity GetBaseQuantity(ref TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            FwElementQuantity baseQuantitySet = null;

            int currentPos = startIdx;
            int quStartIdx = FindIndex(ref typeValueList, currentPos, endIdx, START_TAG_QUANTITY_SET);
            // The end search starts one entry after the start position, so the start position
            // itself can never be taken as the end. The check quEndIdx <= quStartIdx catches an
            // end marker that lies before the first start marker.
            int quEndIdx = FindIndex(ref typeValueList, currentPos + 1, endIdx, END_TAG_QUANTITY_SET);
            
            // Start looking for Quantity Set
            if (quStartIdx < 0 || quEndIdx < 0 || quEndIdx <= quStartIdx)
                return baseQuantitySet;

            if ((quStartIdx + 1) >= typeValueList.Length)
                return baseQuantitySet;

            // The set name is the entry directly after the start marker, matching the AddName call
            // that follows the quantity start tag in AttachToDatabase.
            string quantityName = typeValueList[quStartIdx + 1].Value as string;
            if (string.Compare(quantityName, res.AecIfcDNTResource.BaseQuantities, StringComparison.OrdinalIgnoreCase) != 0)
                return baseQuantitySet;

            baseQuantitySet = new FwElementQuantity(res.AecIfcDNTResource.BaseQuantities);
            IList<FwPhysicalQuantity> attributeList = new List<FwPhysicalQuantity>();

            // Walks the whole quantity block entry by entry and treats only the property start
            // marker as the beginning of a quad. The set name and loose entries are stepped over.
            for (int i = quStartIdx; i <= quEndIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                {
                    // If a property marker has no end marker exactly three entries later, the scan
                    // stops. Quantities already read are kept and the rest of the block is
                    // ignored.
                    if ((i + 3) > quEndIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                        break;

                    string name = null;
                    GetTypedValue(ref typeValueList[i + 1], out name);

                    enumPhysicalSimpleQuantityType
                        currentQuantityType = enumPhysicalSimpleQuantityType.COUNTQUANTITY;
                    string currenttype = string.Empty;
                    string quantityString = string.Empty;
                    bool matchSuffix = false;

                    // Try to identify the value of the attribute.
                    if (name.EndsWith(res.AecIfcDNTResource.IFC_QUANTITY_LENGTH, StringComparison.Ordinal))
                    {
                        quantityString = res.AecIfcDNTResource.IFC_QUANTITY_LENGTH;
                        currentQuantityType = enumPhysicalSimpleQuantityType.LENGTHQUANTITY;
                        matchSuffix = true;
                    }
                    else if (name.EndsWith(res.AecIfcDNTResource.IFC_QUANTITY_AREA, StringComparison.Ordinal))
                    {
                        quantityString = res.AecIfcDNTResource.IFC_QUANTITY_AREA;
                        currentQuantityType = enumPhysicalSimpleQuantityType.AREAQUANTITY;
                        matchSuffix = true;
                    }
                    else if (name.EndsWith(res.AecIfcDNTResource.IFC_QUANTITY_VOLUME, StringComparison.Ordinal))
                    {
                        quantityString = res.AecIfcDNTResource.IFC_QUANTITY_VOLUME;
                        currentQuantityType = enumPhysicalSimpleQuantityType.VOLUMEQUANTITY;
                        matchSuffix = true;
                    }

                    double value = 0.0;
                    // The value entry must parse as a double in the current culture; otherwise the
                    // quantity is skipped.
                    if (matchSuffix && double.TryParse(typeValueList[i + 2].Value.ToString(), out value))
                    {
                        // Strips the suffix. Example: a 20-character name whose suffix has 6
                        // characters gives a 14-character quantity name. A name that is only the
                        // suffix gives length 0 and is skipped.
                        int quantityLen = name.Length - quantityString.Length;
                        if (quantityLen > 0)
                        {
                            currenttype = name.Substring(0, quantityLen);
                            FwPhysicalSimpleQuantity quantity =
                                new FwPhysicalSimpleQuantity(ref currenttype, value, currentQuantityType);
                            baseQuantitySet.Add(quantity);
                        }
                    }
                }
            }
            return baseQuantitySet;
        }
        
        /// <summary>
        /// Helper fucntion that gets project property set retrieved from cad.
        /// </summary>
        /// <param name="db">Database object.</param>
        public static FwPropertySet GetProjectPropertySet(Database db)
        {
            return GetPropertySet(db, AEC_IFC_PROJECT_PROPERTIES, START_TAG_PROJECT, END_TAG_PROJECT);
        }

        /// <summary>
        /// Returns null, not an empty set, when the record or a correctly ordered pair of object
        /// markers is missing. Otherwise it returns whatever the list parser builds, which may
        /// contain no entries.
        /// </summary>
        static private FwPropertySet GetPropertySet(Database db, string tagProperties, string startTag, string endTag)
        {
            FwPropertySet propertyset = null;

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                Xrecord ifcXRec = GetIfcXRecord(db, tm, tagProperties);
                if (ifcXRec != null)
                {
                    TypedValue[] typeValueList = ifcXRec.Data.AsArray();

                    int startIdx = FindIndex(ref typeValueList, startTag);
                    int endIdx = FindIndex(ref typeValueList, endTag);
                    if (startIdx >= 0 && endIdx >= 0 && startIdx < endIdx)
                    {
                        propertyset = GetPropertySet(ref typeValueList, startIdx, endIdx);
                    }
                }
                tr.Commit();
            }
            return propertyset;
        }

        /// <summary>
        /// Turns one Pset_BuildingCommon block into properties and adds them to pset under the
        /// block's name. GrossPlannedArea becomes an area measure and IsLandmarked a logical value;
        /// every other property goes through CreateProperty's type guessing.
        /// </summary>
        static private void GetBuildingCommonPSet(ref FwPropertySet pset, ref TypedValue[] typeValueList, int psetStartIdx, int psetEndIdx)
        {
            if (pset == null)
                return;
            
            // Repeats the caller's range checks so the method also works on its own; any bad range
            // leaves pset unchanged.
            if (psetStartIdx < 0 || psetEndIdx < 0 || psetEndIdx <= psetStartIdx)
                return;

            if ((psetStartIdx + 1) >= typeValueList.Length)
                return;

            string psetName = typeValueList[psetStartIdx + 1].Value as string;

            // Filter Pset to PsetBuildingCommon
            if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingCommon, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            IList<FwProperty> aplist = new List<FwProperty>();

            // Same scan as the other property readers: entries are stepped through one by one, and
            // a quad is recognized only at a property start marker.
            for (int i = psetStartIdx; i <= psetEndIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                {
                    // A property marker without its end marker three entries later stops the scan;
                    // properties read so far are still added below.
                    if ((i + 3) > psetEndIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                        break;

                    string propName = null;
                    GetTypedValue(ref typeValueList[i + 1], out propName);

                    FwPropertySingleValue ap = null;
                    // GrossPlannedArea is still added when its text does not parse as a double;
                    // the property then carries a null value.
                    if (string.Compare(propName, res.AecIfcDNTResource.GrossPlannedArea, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        double value = 0;
                        FwValue.SingleValue sv = new FwValue.SingleValue();
                        FwValue valuev = null;
                        if(double.TryParse(typeValueList[i + 2].Value.ToString(),out value))
                        {
                            sv.m_objvaluetype = enumValueType.AreaMeasureValue;
                            sv.m_objvalue = new object[1];
                            sv.m_objvalue[0] = value;
                            valuev = new FwValue(sv);
                        }
                        ap = new FwPropertySingleValue(ref propName);
                        ap.Value = valuev;
                    }
                    else if(string.Compare(propName, res.AecIfcDNTResource.IsLandmarked, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        int value = 0;
                        FwValue valuev = null;
                        // IsLandmarked is parsed as an integer, so text such as True fails and
                        // gives the property a null value. A parsed number is passed to the
                        // LOGICAL constructor as it is.
                        if (int.TryParse(typeValueList[i + 2].Value.ToString(), out value))
                        {
                            valuev = new FwValue(FwValue.enumSimpleValue.LOGICAL, value);
                        }
                        ap = new FwPropertySingleValue(ref propName);
                        ap.Value = valuev;
                    }
                    else
                    {
                        ap = CreateProperty(propName, ref typeValueList[i + 2]);
                    }

                    if (ap != null)
                        aplist.Add(ap);
                }
            }

            // Only a non-empty set name with at least one property is added, so a block whose
            // properties all failed leaves no dictionary entry.
            if (!string.IsNullOrEmpty(psetName) && aplist.Count > 0)
                pset.PropertyDictionary.Add(psetName, aplist);
        }

        /// <summary>
        /// Handles Pset_BuildingUse, whose stored values come in three shapes: semicolon-separated
        /// lists, bracketed bounds, and single values. Each shape is chosen by property name.
        /// </summary>
        static private void GetBuildingUsePSet(ref FwPropertySet pset, ref TypedValue[] typeValueList, int psetStartIdx, int psetEndIdx)
        {
            if (pset == null)
                return;
            
            if (psetStartIdx < 0 || psetEndIdx < 0 || psetEndIdx <= psetStartIdx)
                return;

            if ((psetStartIdx + 1) >= typeValueList.Length)
                return;

            string psetName = typeValueList[psetStartIdx + 1].Value as string;

            // Filter Pset to Pset_BuildingUse
            if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingUse, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            IList<FwProperty> aplist = new List<FwProperty>();

            for (int i = psetStartIdx; i <= psetEndIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                {
                    if ((i + 3) > psetEndIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                        break;

                    string propName = null;
                    GetTypedValue(ref typeValueList[i + 1], out propName);

                    if (string.Compare(propName, res.AecIfcDNTResource.TenureModesAvailableNow, StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(propName, res.AecIfcDNTResource.MarketSubCategoriesAvailableNow, StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(propName, res.AecIfcDNTResource.TenureModesAvailableFuture, StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(propName, res.AecIfcDNTResource.MarketSubCategoriesAvailableFuture, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // list values
                        string strTrunk = typeValueList[i + 2].Value.ToString();
                        if(strTrunk != null)
                        {
                            FwPropertyListValue ap = new FwPropertyListValue(ref propName);
                            // Example: a;;b splits into a, an empty piece and b. The empty piece
                            // is skipped, giving two LABEL values. An empty stored string still
                            // adds a list property with no values.
                            string[] arr = strTrunk.Split(';');
                            if (arr.Length > 0)
                            {
                                foreach (string str in arr)
                                {
                                    FwValue strv = null;
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        string strtmp = str;
                                        strv = new FwValue(FwValue.enumSimpleValue.LABEL, ref strtmp);
                                        ap.Value.Add(strv);
                                    }
                                }
                            }
                            aplist.Add(ap);
                        }
                    }
                    // Bounded value
                    else if (string.Compare(propName, res.AecIfcDNTResource.RentalRatesInCategoryNow, StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(propName, res.AecIfcDNTResource.RentalRatesInCategoryFuture, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        string strTrunk = typeValueList[i + 2].Value.ToString();
                        if(strTrunk != null)
                        {
                            FwPropertyBoundedValue ap = new FwPropertyBoundedValue(ref propName);
                            string strTrunkTmp = strTrunk.Trim();
                            // Only text wrapped in square brackets after trimming whitespace is
                            // parsed. Any other text still adds the bounded property, with no
                            // bounds set.
                            if (strTrunkTmp.StartsWith("[", StringComparison.Ordinal)
                                && strTrunkTmp.EndsWith("]", StringComparison.Ordinal))
                            {
                                strTrunkTmp = strTrunkTmp.TrimStart(new char[] { '[' });
                                strTrunkTmp = strTrunkTmp.TrimEnd(new char[] {']'});
                                // Example: [1200,800] becomes 1200,800 and splits into two parts;
                                // the first becomes UpperValue and the second LowerValue, both as
                                // monetary measures. A part that does not parse leaves that bound
                                // unset, and fewer than two parts sets neither bound.
                                string[] arr = strTrunkTmp.Split(',');
                                if(arr.Length>=2)
                                {
                                    double upperValue = 0.0 ;
                                    if(double.TryParse(arr[0], out upperValue))
                                    {
                                        FwValue.SingleValue sv = new FwValue.SingleValue();
                                        sv.m_objvaluetype = enumValueType.IfcMonetaryMeasureValue;
                                        sv.m_objvalue = new object[1];
                                        sv.m_objvalue[0] = upperValue;
                                        ap.UpperValue = new FwValue(sv);
                                    }
                                    
                                    double lowerValue = 0.0;
                                    if(double.TryParse(arr[1],out lowerValue))
                                    {
                                        FwValue.SingleValue sv = new FwValue.SingleValue();
                                        sv.m_objvaluetype = enumValueType.IfcMonetaryMeasureValue;
                                        sv.m_objvalue = new object[1];
                                        sv.m_objvalue[0] = lowerValue;
                                        ap.LowerValue = new FwValue(sv);
                                    }

                                    // A third part, as in [1200,800,1000], is read as the set
                                    // point only under a 4.x schema; under any other schema it is
                                    // ignored.
                                    if (OpUtils.IsSchema4xx() && arr.Length > 2)
                                    {
                                        double setPointValue = 0.0;
                                        if(double.TryParse(arr[2], out setPointValue))
                                        {
                                            FwValue.SingleValue sv = new FwValue.SingleValue();
                                            sv.m_objvaluetype = enumValueType.IfcMonetaryMeasureValue;
                                            sv.m_objvalue = new object[1];
                                            sv.m_objvalue[0] = setPointValue;
                                            ap.SetPointValue = new FwValue(sv);
                                        }
                                    }
                                }
                            }
                            aplist.Add(ap);
                        }
                    }
                    else
                    {
                        FwPropertySingleValue ap = null;
                        // Vacancy rates become normalised-ratio measures. Text that does not parse
                        // still adds the property, with a null value.
                        if (string.Compare(propName, res.AecIfcDNTResource.VacancyRateInCategoryNow, StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(propName, res.AecIfcDNTResource.VacancyRateInCategoryFuture, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ap = new FwPropertySingleValue(ref propName);
                            double value = 0;
                            if (double.TryParse(typeValueList[i + 2].Value.ToString(), out value))
                            {
                                FwValue.SingleValue sv = new FwValue.SingleValue();
                                sv.m_objvaluetype = enumValueType.IfcNormalisedRatioMeasureValue;
                                sv.m_objvalue = new object[1];
                                sv.m_objvalue[0] = value;
                                ap.Value = new FwValue(sv);
                            }
                        }
                        else if(string.Compare(propName, res.AecIfcDNTResource.NarrativeText, StringComparison.OrdinalIgnoreCase) == 0)
                        { 
                            // Test if this can be set as Text
                            string value = typeValueList[i + 2].Value.ToString();
                            // NarrativeText always keeps its raw text as TEXT and skips type
                            // guessing, so a stored 12 stays text instead of becoming an integer.
                            ap = new FwPropertySingleValue(ref propName);
                            ap.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref value);
                        }
                        else
                        {
                            // Every other Pset_BuildingUse property gets CreateProperty's type
                            // guess, and a null result is dropped.
                            ap = CreateProperty(propName, ref typeValueList[i + 2]);
                        }

                        if (ap != null)
                            aplist.Add(ap);
                    }
                }
            }

            if (!string.IsNullOrEmpty(psetName) && aplist.Count > 0)
                pset.PropertyDictionary.Add(psetName, aplist);
        }

        /// <summary>
        /// Handles Pset_BuildingUseAdjacent with the same scan. NarrativeText is kept as TEXT, and
        /// every other property goes through CreateProperty.
        /// </summary>
        static private void GetBuildingUseAdjacent(ref FwPropertySet pset, ref TypedValue[] typeValueList, int psetStartIdx, int psetEndIdx)
        {
            if (pset == null)
                return;

            if (psetStartIdx < 0 || psetEndIdx < 0 || psetEndIdx <= psetStartIdx)
                return;

            if ((psetStartIdx + 1) >= typeValueList.Length)
                return;

            string psetName = typeValueList[psetStartIdx + 1].Value as string;

            // Filter Pset to Pset_BuildingUseAdjacent
            if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingUseAdjacent, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            IList<FwProperty> aplist = new List<FwProperty>();

            for (int i = psetStartIdx; i <= psetEndIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                {
                    if ((i + 3) > psetEndIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                        break;

                    string propName = null;
                    GetTypedValue(ref typeValueList[i + 1], out propName);

                    FwPropertySingleValue ap = null;

                    // Test if this can be set as Text
                    if (string.Compare(propName, res.AecIfcDNTResource.NarrativeText, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ap = new FwPropertySingleValue(ref propName);
                        string value = typeValueList[i + 2].Value.ToString();
                        ap.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref value);
                    }
                    else
                    {
                        ap = CreateProperty(propName, ref typeValueList[i + 2]);
                    }
                    aplist.Add(ap);
                }
            }

            if (!string.IsNullOrEmpty(psetName) && aplist.Count > 0)
                pset.PropertyDictionary.Add(psetName, aplist);
        }

        /// <summary>
        /// Handles Pset_BuildingWaterStorage by treating every property as a volume measure. Text
        /// that does not parse as a double still adds the property, with no value set.
        /// </summary>
        static private void GetBuildingWaterStorage(ref FwPropertySet pset, ref TypedValue[] typeValueList, int psetStartIdx, int psetEndIdx)
        {
            if (pset == null)
                return;
            
            if (psetStartIdx < 0 || psetEndIdx < 0 || psetEndIdx <= psetStartIdx)
                return;

            if ((psetStartIdx + 1) >= typeValueList.Length)
                return;

            string psetName = typeValueList[psetStartIdx + 1].Value as string;

            // Filter Pset to Pset_BuildingWaterStorage
            if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingWaterStorage, StringComparison.OrdinalIgnoreCase) != 0)
                return;

            IList<FwProperty> aplist = new List<FwProperty>();

            for (int i = psetStartIdx; i <= psetEndIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                {
                    if ((i + 3) > psetEndIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                        break;

                    string propName = null;
                    GetTypedValue(ref typeValueList[i + 1], out propName);

                    FwPropertySingleValue ap = new FwPropertySingleValue(ref propName);
                    double value = 0;
                    FwValue.SingleValue sv = new FwValue.SingleValue();
                    if(double.TryParse(typeValueList[i + 2].Value.ToString(), out value))
                    {
                        sv.m_objvaluetype = enumValueType.IfcVolumeMeasureValue;
                        sv.m_objvalue = new object[1];
                        sv.m_objvalue[0] = value;
                        ap.Value = new FwValue(sv);
                    }
                    aplist.Add(ap);
                }
            }

            if (!string.IsNullOrEmpty(psetName) && aplist.Count > 0)
                pset.PropertyDictionary.Add(psetName, aplist);
        }

 
        /// <summary>
        /// Walks the object block one property-set block at a time, starting each search at the
        /// previous block's end marker. Four building property sets have their own handlers that
        /// assign typed values, and any other set is read generically through CreateProperty.
        /// Example: with blocks at entries 5 to 12 and 13 to 20, the second pass searches for a
        /// start from 12 and an end from 13, finds 13 and 20, and the third pass finds no start and
        /// stops.
        /// </summary>
        static private FwPropertySet GetPropertySet(ref TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            FwPropertySet propertySet = new FwPropertySet();
            int currentPos = startIdx;
            while (true)
            {
                // Get each property set
                int psetStartIdx = FindIndex(ref typeValueList, currentPos, endIdx, START_TAG_PROPERTY_SET);
                int psetEndIdx = FindIndex(ref typeValueList, currentPos + 1, endIdx, END_TAG_PROPERTY_SET);
                // Stops when a marker is missing or the end comes before the start; together with
                // the length check below, this is the loop's only exit.
                if (psetStartIdx < 0 || psetEndIdx < 0 || psetEndIdx <= psetStartIdx)
                    break;

                if ((psetStartIdx + 1) >= typeValueList.Length)
                    break;

                // The dispatch compares names ignoring case, and each handler checks the name
                // again with the same comparison before reading.
                string psetName = typeValueList[psetStartIdx + 1].Value as string;
                if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingCommon, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GetBuildingCommonPSet(ref propertySet, ref typeValueList, psetStartIdx, psetEndIdx);
                }
                else if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingUse, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GetBuildingUsePSet(ref propertySet, ref typeValueList, psetStartIdx, psetEndIdx);
                }
                else if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingUseAdjacent, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GetBuildingUseAdjacent(ref propertySet, ref typeValueList, psetStartIdx, psetEndIdx);
                }
                else if (string.Compare(psetName, res.AecIfcDNTResource.Pset_BuildingWaterStorage, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GetBuildingWaterStorage(ref propertySet, ref typeValueList, psetStartIdx, psetEndIdx);
                }
                else
                {
                    // Generic branch for any other set name: each property quad becomes a single
                    // value typed by CreateProperty.
                    IList<FwProperty> aplist = new List<FwProperty>();
                    for (int i = psetStartIdx; i <= psetEndIdx && i < typeValueList.Length; i++)
                    {
                        if (typeValueList[i].Value.Equals(START_TAG_PROPERTY))
                        {
                            if ((i + 3) > psetEndIdx
                                || (i + 3) >= typeValueList.Length
                                || !typeValueList[i + 3].Value.Equals(END_TAG_PROPERTY))
                                break;

                            string propName = null;
                            GetTypedValue(ref typeValueList[i + 1], out propName);
                            FwPropertySingleValue ap = CreateProperty(propName, ref typeValueList[i + 2]);
                            if (ap != null)
                                aplist.Add(ap);
                        }
                    }

                    if (!string.IsNullOrEmpty(psetName) && aplist.Count > 0)
                        propertySet.PropertyDictionary.Add(psetName, aplist);
                }
                // Moving to the end marker lets the next start search begin there. Because the
                // next end search starts one entry further on, the same end marker is never paired
                // twice.
                currentPos = psetEndIdx;
            }
            return propertySet;
        }

        /// <summary>
        /// Guesses the value type from the stored text in a fixed order: boolean, then integer,
        /// then double, then plain label. Example: True gives BOOLEAN, 42 gives IfcInteger, 4.5
        /// gives IfcReal, and North gives LABEL. Returns null for an empty name, a null stored
        /// value, or when an FwValue constructor throws ArgumentException.
        /// </summary>
        static private FwPropertySingleValue CreateProperty(string propertyName, ref TypedValue typedValue)
        {
            if (string.IsNullOrEmpty(propertyName))
                return null;

            if (typedValue.Value == null)
                return null;

            FwValue fwValue = null;
            FwPropertySingleValue property;
            try
            {
                bool bValue;
                int inValue;
                double dValue;
                FwValue.SingleValue singleValue = new FwValue.SingleValue();

                // bool.TryParse accepts only true or false, in any letter case. As a result, 0 and
                // 1 fall through to the integer branch, and the double branch parses in the
                // current culture.
                if (bool.TryParse(typedValue.Value.ToString(), out bValue))
                {
                    fwValue = new FwValue(FwValue.enumSimpleValue.BOOLEAN, bValue);
                }
                else if (int.TryParse(typedValue.Value.ToString(), out inValue))
                {
                    singleValue.m_objvaluetype = enumValueType.IfcInteger;
                    singleValue.m_objvalue = new object[1];
                    singleValue.m_objvalue[0] = inValue;
                    fwValue = new FwValue(singleValue);
                }
                else if (double.TryParse(typedValue.Value.ToString(), out dValue))
                {
                    singleValue.m_objvaluetype = enumValueType.IfcReal;
                    singleValue.m_objvalue = new object[1];
                    singleValue.m_objvalue[0] = dValue;
                    fwValue = new FwValue(singleValue);
                }
                else
                {
                    string strValue = typedValue.Value.ToString();
                    fwValue = new FwValue(FwValue.enumSimpleValue.LABEL, ref strValue);
                }
            }
            catch (System.ArgumentException)
            {
                return null;
            }

            property = new FwPropertySingleValue(ref propertyName);
            property.Value = fwValue;
            return property;
        }

        #endregion

        #region Private Helper
        /// <summary>
        /// Gives null when the stored value is not a string. Callers' variables are then
        /// overwritten with null even if they were initialized to string.Empty.
        /// </summary>
        static private void GetTypedValue(ref TypedValue typedValue, out string value)
        {
            value = typedValue.Value as string;
        }

        /// <summary>
        /// The non-string overloads convert the stored value through ToString, and keep their
        /// defaults (false, 0 or 0.0) when it is null or does not parse.
        /// </summary>
        static private void GetTypedValue(ref TypedValue typedValue, out bool value)
        {
            value = false;
            try
            {
                bool bValue;
                if (typedValue.Value != null && bool.TryParse(typedValue.Value.ToString(), out bValue))
                    value = bValue;
            }
            catch (System.ArgumentException)
            { }
        }

        static private void GetTypedValue(ref TypedValue typedValue, out int value)
        {
            value = 0;
            try
            {
                int inValue;
                if (typedValue.Value != null && int.TryParse(typedValue.Value.ToString(), out inValue))
                    value = inValue;
            }
            catch (System.ArgumentException)
            { }
        }

        static private void GetTypedValue(ref TypedValue typedValue, out double value)
        {
            value = 0.0;
            try
            {
                double dValue;
                if (typedValue.Value != null && double.TryParse(typedValue.Value.ToString(), out dValue))
                    value = dValue;
            }
            catch (System.ArgumentException)
            { }
        } 

        /// <summary>
        /// Looks up recName in model space's extension dictionary and returns the Xrecord opened
        /// for read, or null if there is no dictionary or no such entry. Objects are opened through
        /// the caller's transaction manager, so the caller must already have a transaction running
        /// and must use the result before ending it.
        /// </summary>
        static private Xrecord GetIfcXRecord(Database db, TransactionManager tm, string recName)
        {
            Xrecord xrec = null;

            BlockTable btbl = tm.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord modelspacebtr = tm.GetObject(btbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

            // Model space may have no extension dictionary until a writer creates one; this check
            // lets the readers return null in that case.
            if (OpUtils.IsValidObjectId(modelspacebtr.ExtensionDictionary))
            {
                DBDictionary dict = tm.GetObject(modelspacebtr.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                if (dict.Contains(recName))
                    xrec = tm.GetObject(dict.GetAt(recName), OpenMode.ForRead) as Xrecord;
            }
            return xrec;
        }

        /// <summary>
        /// Scans entries startIdx to endIdx for attribute quads and returns the value position of
        /// the first quad whose name equals name, or -1. Entries outside quads are stepped over one
        /// at a time. A start marker with no end marker three entries later stops the search and
        /// returns -1, even if a later quad would have matched.
        /// </summary>
        static private int FindValueIndex(ref TypedValue[] typeValueList, int startIdx, int endIdx, string name)
        {
            for (int i = startIdx; i <= endIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(START_TAG_ATTRIBUTE))
                {
                    if ((i + 3) > endIdx
                        || (i + 3) >= typeValueList.Length
                        || !typeValueList[i + 3].Value.Equals(END_TAG_ATTRIBUTE))
                        break;

                    // Uses object.Equals on the stored string, so the match is ordinal and
                    // case-sensitive.
                    if(typeValueList[i+1].Value.Equals(name))
                    {
                        return i + 2;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches the whole record and returns the first occurrence, so if a marker appears more
        /// than once only the first is used.
        /// </summary>
        static private int FindIndex(ref TypedValue[] typeValueList, string text)
        {
            return FindIndex(ref typeValueList, 0, typeValueList.Length - 1, text);
        }

        /// <summary>
        /// Returns the first position in the inclusive range whose value equals text, or -1. The
        /// loop also stops at the end of the array, so an endIdx past the last entry does no harm.
        /// </summary>
        static private int FindIndex(ref TypedValue[] typeValueList, int startIdx, int endIdx, string text)
        {
            int index = -1;
            for (int i = startIdx; i <= endIdx && i < typeValueList.Length; i++)
            {
                if (typeValueList[i].Value.Equals(text))
                {
                    index = i;
                    break;
                }
            }
            return index;
        } 
        #endregion
        #region Resource Related

        /// <summary>
        /// Appends one postal address block: start marker, the resource name as a bare entry, one
        /// attribute quad per non-empty field, then the end marker. Fields left out here are read
        /// back by GetPostalAddress as string.Empty.
        /// </summary>
        static public void AttachPostalAddress(IfcPostalAddress addressData, ref List<TypedValue> listofproperty)
        {
            if (addressData == null)
                return;

            AddTag(START_TAG_POSTALADDRESS, ref listofproperty);
            // The resource name must follow the start marker directly, because the readers take it
            // from the entry after the start. Persons and organizations also refer to this address
            // by that name.
            AddName(addressData.ResName, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.InternalLocation))
                AddAttribute(ATTRIBUTE_NAME_INTERNAL_LOCATION, addressData.InternalLocation, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.Address1))
                AddAttribute(ATTRIBUTE_NAME_ADDRESS_LINE1, addressData.Address1, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.Address2))
                AddAttribute(ATTRIBUTE_NAME_ADDRESS_LINE2, addressData.Address2, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.PostalBox))
                AddAttribute(ATTRIBUTE_NAME_POSTAL_BOX, addressData.PostalBox, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.City))
                AddAttribute(ATTRIBUTE_NAME_TOWN, addressData.City, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.StateRegion))
                AddAttribute(ATTRIBUTE_NAME_STATE_REGION, addressData.StateRegion, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.ZipCode))
                AddAttribute(ATTRIBUTE_NAME_POSTAL_CODE, addressData.ZipCode, ref listofproperty);
            if (!string.IsNullOrEmpty(addressData.Country))
                AddAttribute(ATTRIBUTE_NAME_COUNTRY, addressData.Country, ref listofproperty);
            AddTag(END_TAG_POSTALADDRESS, ref listofproperty);
        }

        /// <summary>
        /// Appends a telecom address block with the same layout. An empty field is not written, and
        /// the reader then leaves that property of the new address unassigned.
        /// </summary>
        static public void AttachTelecomAddress(IfcTelecomAddress address, ref List<TypedValue> listofproperty)
        {
            if (address == null)
                return;

            AddTag(START_TAG_TELECOMADDRESS,  ref listofproperty);
            AddName(address.ResName, ref listofproperty);
            if (!string.IsNullOrEmpty(address.TelephoneNumbers))
                AddAttribute(ATTRIBUTE_NAME_TELEPHONENUMBERS, address.TelephoneNumbers, ref listofproperty);
            if (!string.IsNullOrEmpty(address.FacsimileNumbers))
                AddAttribute(ATTRIBUTE_NAME_FAXNUMBERS, address.FacsimileNumbers, ref listofproperty);
            if (!string.IsNullOrEmpty(address.ElectronicMailAddresses))
                AddAttribute(ATTRIBUTE_NAME_EMAIL, address.ElectronicMailAddresses, ref listofproperty);
            if (!string.IsNullOrEmpty(address.PagerNumber))
                AddAttribute(ATTRIBUTE_NAME_PAGER, address.PagerNumber, ref listofproperty);
            if (!string.IsNullOrEmpty(address.WwwHomePageURL))
                AddAttribute(ATTRIBUTE_NAME_URL, address.WwwHomePageURL, ref listofproperty);
            AddTag(END_TAG_TELECOMADDRESS, ref listofproperty);
        }

        /// <summary>
        /// Writes the role as attribute quads inside the enclosing block, with no markers of its
        /// own. Roles other than the two accountant cases are stored by their enum name, which
        /// GetRole parses back with Enum.Parse.
        /// </summary>
        static public void AttachRole(IfcRole role, ref List<TypedValue> listofproperty)
        {
            if (role == null)
                return;

            string strRole = role.Role.ToString();

            // For IFC2x3 cad pattern files that already exported, 
            // the corresponding role objects need to be converted.
            if (OpUtils.IsSchema2xx() && role.Role == enumIfcRole.BUILDINGACCOUNTANT)
                strRole = enumIfcRole.ACCOUNTING.ToString();

            // To re-fetch the existing resources in drawings that already been exported from old version
            if (OpUtils.IsSchema4xx() && role.Role == enumIfcRole.ACCOUNTING)
                strRole = enumIfcRole.BUILDINGACCOUNTANT.ToString();

            AddAttribute(ATTRIBUTE_NAME_ROLE, strRole, ref listofproperty);
            // Only when it is USERDEFINE need to add userdefinerole
            if (role.Role == enumIfcRole.USERDEFINED)
            {
                if (!string.IsNullOrEmpty(role.UserDefinedRole))
                    AddAttribute(ATTRIBUTE_NAME_ROLE_USERDEFINEDROLE, role.UserDefinedRole, ref listofproperty);
                
                // The description is stored under RoleDescription, so a search for an
                // organization's Description in the same block cannot pick it up.
                if (!string.IsNullOrEmpty(role.Description))
                    AddAttribute(ATTRIBUTE_NAME_ROLE_DESCRIPTION, role.Description, ref listofproperty);
            }
        }

        /// <summary>
        /// Appends a person block whose range also holds the person's role quads and the address
        /// reference.
        /// </summary>
        static public void AttachPerson(IfcPerson person, ref List<TypedValue> listofproperty)
        {
            if (person == null)
                return;

            AddTag(START_TAG_PERSON, ref listofproperty);
            AddName(person.ResName, ref listofproperty);
            if (!string.IsNullOrEmpty(person.Id))
                AddAttribute(ATTRIBUTE_NAME_ID, person.Id, ref listofproperty);
            if (!string.IsNullOrEmpty(person.FamilyName))
                AddAttribute(ATTRIBUTE_NAME_FAMILYNAME, person.FamilyName, ref listofproperty);
            if (!string.IsNullOrEmpty(person.GivenName))
                AddAttribute(ATTRIBUTE_NAME_GIVENNAME, person.GivenName, ref listofproperty);
            if (!string.IsNullOrEmpty(person.MiddleNames))
                AddAttribute(ATTRIBUTE_NAME_MIDDLENAMES, person.MiddleNames, ref listofproperty);
            if (!string.IsNullOrEmpty(person.PrefixTitles))
                AddAttribute(ATTRIBUTE_NAME_PREFIXES, person.PrefixTitles, ref listofproperty);
            if (!string.IsNullOrEmpty(person.SuffixTitles))
                AddAttribute(ATTRIBUTE_NAME_SUFFIXES, person.SuffixTitles, ref listofproperty);
            AttachRole(person.Role, ref listofproperty);
            if(person.Address != null)
                AddAttribute(ATTRIBUTE_NAME_ADDRESS, person.Address.ResName, ref listofproperty);
            AddTag(END_TAG_PERSON, ref listofproperty);  
        }

        /// <summary>
        /// Appends an organization block with the same layout as a person: optional id, name and
        /// description, then role quads and the address reference by name.
        /// </summary>
        static public void AttachOrganization(IfcOrganization org, ref List<TypedValue> listofproperty)
        {
            if (org == null)
                return;

            AddTag(START_TAG_ORGANIZATION, ref listofproperty);
            AddName(org.ResName, ref listofproperty);
            if (!string.IsNullOrEmpty(org.Id))
                AddAttribute(ATTRIBUTE_NAME_ID, org.Id, ref listofproperty);
            if (!string.IsNullOrEmpty(org.Name))
                AddAttribute(ATTRIBUTE_NAME_NAME, org.Name, ref listofproperty);
            if (!string.IsNullOrEmpty(org.Description))
                AddAttribute(ATTRIBUTE_NAME_DESCRIPTION, org.Description, ref listofproperty);
            AttachRole(org.Role, ref listofproperty);
            if (org.Address != null)
                AddAttribute(ATTRIBUTE_NAME_ADDRESS, org.Address.ResName, ref listofproperty);
            AddTag(END_TAG_ORGANIZATION, ref listofproperty);
        }

        /// <summary>
        /// Refers to its person and organization only by resource name. GetPersonAndOrganization
        /// resolves these names once all persons and organizations have been loaded.
        /// </summary>
        static public void AttachPersonAndOrganization(IfcPersonAndOrganization personorganization, ref List<TypedValue> listofproperty)
        {
            if (personorganization == null)
                return;

            AddTag(START_TAG_PERSONANDORGANIZATION, ref listofproperty);
            AddName(personorganization.ResName, ref listofproperty); 
            if (personorganization.Person != null)
                AddAttribute(ATTRIBUTE_NAME_PERSON, personorganization.Person.ResName, ref listofproperty);
            if (personorganization.Organization != null)
                AddAttribute(ATTRIBUTE_NAME_ORGANIZATION, personorganization.Organization.ResName, ref listofproperty);
            AttachRole(personorganization.Role, ref listofproperty);
            AddTag(END_TAG_PERSONANDORGANIZATION, ref listofproperty);
        }

        /// <summary>
        /// Appends an assignment block. The relating actor is stored by resource name under one of
        /// three attribute names, chosen by the actor's runtime type; an actor of any other type is
        /// not written.
        /// </summary>
        static public void AttachRelAssignToActor(IfcRelAssignsToActor assignToActor, ref List<TypedValue> listofproperty)
        {
            if (assignToActor == null)
                return;

            AddTag(START_TAG_RELASSIGNTOACTOR, ref listofproperty);
            AddName(assignToActor.ResName, ref listofproperty);
            if (!string.IsNullOrEmpty(assignToActor.Name))
                AddAttribute(ATTRIBUTE_NAME_NAME, assignToActor.Name, ref listofproperty);
            if (!string.IsNullOrEmpty(assignToActor.Description))
                AddAttribute(ATTRIBUTE_NAME_DESCRIPTION, assignToActor.Description, ref listofproperty);
            if (assignToActor.RelatingActor != null)
            {
                // The type checks run in the order person, organization, person-and-organization,
                // and the first match decides the attribute name.
                if (assignToActor.RelatingActor is IfcPerson)
                {
                    IfcPerson person = assignToActor.RelatingActor as IfcPerson;
                    AddAttribute(ATTRIBUTE_NAME_PERSON, person.ResName, ref listofproperty);
                }
                else if (assignToActor.RelatingActor is IfcOrganization)
                {
                    IfcOrganization org = assignToActor.RelatingActor as IfcOrganization;
                    AddAttribute(ATTRIBUTE_NAME_ORGANIZATION, org.ResName, ref listofproperty);
                }
                else if (assignToActor.RelatingActor is IfcPersonAndOrganization)
                {
                    IfcPersonAndOrganization pao = assignToActor.RelatingActor as IfcPersonAndOrganization;
                    AddAttribute(ATTRIBUTE_NAME_PERSONANDORGANIZATION, pao.ResName, ref listofproperty);
                }
            }
            AttachRole(assignToActor.Role, ref listofproperty);
            AddTag(END_TAG_RELASSIGNTOACTOR, ref listofproperty);
        }
        /// <summary>
        /// Writes the project-level address reference only when one is set. Without this block,
        /// GetResourceAssignment does not touch that address.
        /// </summary>
        static public void AttachIfcAddress(ref List<TypedValue> listofproperty)
        {
            if (OpResourceManager.GetInstance().IfcAddress.Address != null)
            {
                AddTag(START_TAG_IFCADDRESS, ref listofproperty);
                AddAttribute(ATTRIBUTE_NAME_ADDRESS, OpResourceManager.GetInstance().IfcAddress.Address.ResName, ref listofproperty);
                AddTag(END_TAG_IFCADDRESS, ref listofproperty);
            }
        }

        /// <summary>
        /// Same for the owning user: the block is written only when one is set, and it is read back
        /// by resolving the name among person-and-organization pairs.
        /// </summary>
        static public void AttachIfcOwnerHistory(ref List<TypedValue> listofproperty)
        {
            if (OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser != null)
            {
                AddTag(START_TAG_IFCOWNERHISTORY, ref listofproperty);
                AddAttribute(ATTRIBUTE_NAME_OWNINGUSER, OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser.ResName, ref listofproperty);
                AddTag(END_TAG_IFCOWNERHISTORY, ref listofproperty);
            }
        }

        /// <summary>
        /// Builds a building object from the building data held by OpResourceManager and stores it
        /// as the building record through AttachToDatabase, which replaces any earlier building
        /// record.
        /// </summary>
        static public void AttachIfcBuilding(Database db)
        {
            OpBuilding ifcBuilding = new OpBuilding(OpResourceManager.GetInstance().IfcBuilding.Name, Matrix3d.Identity);

            //import parameters
            ifcBuilding.GUID = OpResourceManager.GetInstance().IfcBuilding.GUID;
            ifcBuilding.Description = OpResourceManager.GetInstance().IfcBuilding.Description;
            ifcBuilding.LongName = OpResourceManager.GetInstance().IfcBuilding.LongName;
            ifcBuilding.ObjectType = OpResourceManager.GetInstance().IfcBuilding.ObjectType;
            ifcBuilding.CompositionType = OpResourceManager.GetInstance().IfcBuilding.CompositionType.ToString();
            ifcBuilding.ReferenceHeightElevation = OpResourceManager.GetInstance().IfcBuilding.ElevationOfRefHeight;
            ifcBuilding.TerrainElevation = OpResourceManager.GetInstance().IfcBuilding.ElevationOfTerrain;

            FwPropertySet buildingPropertySet = new FwPropertySet();
            // The property set is filled from the resource manager's building data and is then
            // assigned as the building's property sets.
            OpResourceManager.GetInstance().IfcBuilding.updatePropertySet(ref buildingPropertySet);

            //import properties
            ifcBuilding.PropertySets = buildingPropertySet;

            // Base quantities are included only when the configuration flag for the BaseQuantities
            // set is on.
            if (OpConfiguration.BuildingPSetsToBeSet[res.AecIfcDNTResource.BaseQuantities])
                ifcBuilding.QuantitySets.Add(OpResourceManager.GetInstance().IfcBuilding.getQuantity());

            // AttachToDatabase returns at once for null or for any type other than project or
            // building, so a failed cast here writes nothing.
            OpBuilding dataobj = ifcBuilding.CreateSlimObject() as OpBuilding;

            AttachToDatabase(db, dataobj);
        }

        /// <summary>
        /// Serializes every shared resource from OpResourceManager into one list bounded by the
        /// resource markers and writes it as the resource Xrecord. When not importing, it also
        /// writes the building record. Blocks are appended grouped by kind: addresses, persons,
        /// organizations, person-and-organization pairs, assignments, then the IFC address and
        /// owner history references.
        /// </summary>
        static public  void AttachResourceAssignmentToDatabase(Database db, bool isImport)
        {
            List<TypedValue> listofproperty = new List<TypedValue>();
            AddTag(START_TAG_RESOURCE, ref listofproperty);
            // Only postal and telecom addresses are written; any other address kind in the list is
            // skipped.
            foreach (IfcAddressBase address in OpResourceManager.GetInstance().AddressRes.Addresses)
            {
                if (address is IfcPostalAddress)
                {
                    IfcPostalAddress post = address as IfcPostalAddress;
                    AttachPostalAddress(post, ref listofproperty);
                }
                else if (address is IfcTelecomAddress)
                {
                    IfcTelecomAddress telecom = address  as IfcTelecomAddress;
                    AttachTelecomAddress (telecom, ref listofproperty);
                }
            }

            foreach (IfcPerson person in OpResourceManager.GetInstance().PersonRes.Persons)
            {
                AttachPerson (person, ref listofproperty);
            }

            foreach (IfcOrganization org in OpResourceManager.GetInstance().OrganizationRes.Organizations)
            {
                AttachOrganization (org, ref listofproperty);
            }

            foreach (IfcPersonAndOrganization person_org in OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations )
            {
                AttachPersonAndOrganization(person_org, ref listofproperty);
            }

            foreach (IfcRelAssignsToActor assigntoactor in OpResourceManager.GetInstance().ProjectToActors )
            {
                AttachRelAssignToActor(assigntoactor, ref listofproperty);
            }

            AttachIfcAddress(ref listofproperty);
            AttachIfcOwnerHistory(ref listofproperty);

            AddTag(END_TAG_RESOURCE, ref listofproperty);

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                BlockTable btbl = tm.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelspacebtr = tm.GetObject(btbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                // Unlike the readers, this writer creates model space's extension dictionary when
                // it is missing, upgrading the record to write access first.
                if (modelspacebtr.ExtensionDictionary.IsNull)
                {
                    modelspacebtr.UpgradeOpen();
                    modelspacebtr.CreateExtensionDictionary();
                }
                DBDictionary dict = tm.GetObject(modelspacebtr.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                using (Xrecord xRec = new Xrecord())
                {
                    // SetAt stores the Xrecord under the fixed resource name, so each call
                    // replaces the previous resource record as a whole.
                    xRec.Data = new ResultBuffer(listofproperty.ToArray());
                    dict.SetAt(AEC_IFC_RESOURCE_ASSIGNMENT, xRec);
                }
                tr.Commit();
            }

            // Attach building resource before dwg saved
            if(!isImport)
                AttachIfcBuilding(db);
        }
       
        /// <summary>
        /// Rebuilds one postal address from the block between startIdx and endIdx and appends it to
        /// the shared address list. The resource name is the entry after the start marker, and
        /// missing fields stay string.Empty. It is called once per address block, so a name
        /// repeated in the record produces repeated entries.
        /// </summary>
        static public void GetPostalAddress(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            string  internalLocation = string.Empty;
            string  address1 = string.Empty;
            string  address2 = string.Empty;
            string  postalBox = string.Empty;
            string  town = string.Empty;
            string  region = string.Empty;
            string  postalCode = string.Empty;
            string  country = string.Empty;
            string  resname = typeValueList[startIdx + 1].Value as string;

            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_INTERNAL_LOCATION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out internalLocation);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ADDRESS_LINE1);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out address1);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ADDRESS_LINE2);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out address2);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_POSTAL_BOX);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out postalBox);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_TOWN);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out town);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_STATE_REGION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out region);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_POSTAL_CODE);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out postalCode);

            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_COUNTRY);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                GetTypedValue(ref typeValueList[valueIdx], out country);

            IfcPostalAddress address = new IfcPostalAddress();
            address.ResName = resname;
            address.InternalLocation = internalLocation;
            address.Address1 = address1;
            address.Address2 = address2;
            address.PostalBox = postalBox;
            address.City = town;
            address.StateRegion = region;
            address.ZipCode = postalCode;
            address.Country = country;

            OpResourceManager.GetInstance().AddressRes.Addresses.Add(address);
        }

        /// <summary>
        /// Rebuilds one telecom address and appends it to the shared list. After the resource name
        /// has been stored, resname is reused as a scratch variable, and an absent field leaves
        /// that address property unassigned.
        /// </summary>
        static public void GetTelecomAddress(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcTelecomAddress address = new IfcTelecomAddress();
            string resname = string.Empty;
            resname = typeValueList[startIdx + 1].Value as string;
            address.ResName = resname;
  
            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_TELEPHONENUMBERS);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                address.TelephoneNumbers = resname;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_FAXNUMBERS);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                address.FacsimileNumbers = resname;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_EMAIL);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                address.ElectronicMailAddresses = resname;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_PAGER);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                address.PagerNumber = resname;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_URL);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                address.WwwHomePageURL = resname;
            }

            OpResourceManager.GetInstance().AddressRes.Addresses.Add(address);
       }

        /// <summary>
        /// Returns null when the block has no Role attribute, so a role is optional. The text is
        /// parsed with Enum.Parse, which is case-sensitive here and throws if the text names no
        /// member. The user-defined role and description are read only for USERDEFINED.
        /// </summary>
        static public IfcRole GetRole(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcRole role = null;
            string resname= string.Empty;
            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ROLE);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                role = new IfcRole();
                GetTypedValue(ref typeValueList[valueIdx], out resname);
                role.Role = (enumIfcRole)Enum.Parse(typeof(enumIfcRole), resname);

                if (role.Role == enumIfcRole.USERDEFINED)
                {
                    valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ROLE_USERDEFINEDROLE);
                    if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                    {
                        GetTypedValue(ref typeValueList[valueIdx], out resname);
                        role.UserDefinedRole = resname;
                    }

                    valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ROLE_DESCRIPTION);
                    if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                    {
                        GetTypedValue(ref typeValueList[valueIdx], out resname);
                        role.Description = resname;
                    }
                }
            }
            return role;
        }

        /// <summary>
        /// Rebuilds one person, including the role found in the same block range, and appends it to
        /// the shared person list.
        /// </summary>
        static public void GetPerson(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcPerson person = new IfcPerson();
            string tmpvalue = string.Empty;
            tmpvalue = typeValueList[startIdx + 1].Value as string;
            person.ResName = tmpvalue;

            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ID);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.Id = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_FAMILYNAME);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.FamilyName = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_GIVENNAME);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.GivenName = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_MIDDLENAMES);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.MiddleNames = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_PREFIXES);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.PrefixTitles = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_SUFFIXES);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                person.SuffixTitles = tmpvalue;
            }

            person.Role = GetRole(typeValueList, startIdx, endIdx);

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ADDRESS);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                // The address is looked up by name through the AddressRes indexer, so all address
                // blocks must be loaded before any person; GetResourceAssignment runs its passes
                // in that order.
                person.Address = OpResourceManager.GetInstance().AddressRes[tmpvalue];
            }
            OpResourceManager.GetInstance().PersonRes.Persons.Add(person);
        }

        /// <summary>
        /// Rebuilds one organization the same way as a person: id, name, description, role, and an
        /// address resolved by resource name.
        /// </summary>
        static public void GetOrganization(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcOrganization org = new IfcOrganization();
            string tmpvalue = string.Empty;
            tmpvalue = typeValueList[startIdx + 1].Value as string;
            org.ResName = tmpvalue;

            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ID);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                org.Id = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_NAME);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                org.Name = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_DESCRIPTION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                org.Description = tmpvalue;
            }

            org.Role = GetRole(typeValueList, startIdx, endIdx);

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ADDRESS);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                org.Address = OpResourceManager.GetInstance().AddressRes[tmpvalue];
            }

            OpResourceManager.GetInstance().OrganizationRes.Organizations.Add(org);
        }
 
        /// <summary>
        /// The person and organization are looked up by resource name among those already loaded,
        /// which is why this runs after both the person and the organization passes.
        /// </summary>
        static public void GetPersonAndOrganization(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcPersonAndOrganization personandorganization = new IfcPersonAndOrganization();
            string tmpvalue = string.Empty;
            tmpvalue = typeValueList[startIdx + 1].Value as string;
            personandorganization.ResName = tmpvalue;

            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_PERSON);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                personandorganization.Person = OpResourceManager.GetInstance().PersonRes[tmpvalue];
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ORGANIZATION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                personandorganization.Organization = OpResourceManager.GetInstance().OrganizationRes[tmpvalue];
            }

            personandorganization.Role = GetRole(typeValueList, startIdx, endIdx);

            OpResourceManager.GetInstance().PersonAndOrganizationRes.PersonAndOrganizations.Add(personandorganization);
        }

        /// <summary>
        /// The three actor lookups run one after another, and each one found overwrites
        /// RelatingActor. AttachRelAssignToActor writes at most one of these attributes, so
        /// normally only one applies.
        /// </summary>
        static public void GetRelAssignToActor(TypedValue[] typeValueList, int startIdx, int endIdx)
        {
            IfcRelAssignsToActor assigntoactor = new IfcRelAssignsToActor();
            string tmpvalue = string.Empty;
            tmpvalue = typeValueList[startIdx + 1].Value as string;
            assigntoactor.ResName = tmpvalue;

            int valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_NAME);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                assigntoactor.Name = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_DESCRIPTION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                assigntoactor.Description = tmpvalue;
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_PERSON);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                assigntoactor.RelatingActor = OpResourceManager.GetInstance().PersonRes[tmpvalue];
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_ORGANIZATION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                assigntoactor.RelatingActor = OpResourceManager.GetInstance().OrganizationRes[tmpvalue];
            }

            valueIdx = -1;
            valueIdx = FindValueIndex(ref typeValueList, startIdx, endIdx, ATTRIBUTE_NAME_PERSONANDORGANIZATION);
            if (valueIdx >= 0 && valueIdx < typeValueList.Length)
            {
                GetTypedValue(ref typeValueList[valueIdx], out tmpvalue);
                assigntoactor.RelatingActor = OpResourceManager.GetInstance().PersonAndOrganizationRes[tmpvalue];
            }

            assigntoactor.Role = GetRole(typeValueList, startIdx, endIdx);

            OpResourceManager.GetInstance().ProjectToActors.Add(assigntoactor);
        }

        /// <summary>
        /// Reloads the shared OpResourceManager state from the drawing's resource record. It
        /// initializes the manager and records the drawing's file name, then parses each block kind
        /// in its own pass over the record. The passes run in dependency order: addresses, then
        /// persons and organizations that refer to addresses, then person-and-organization pairs,
        /// then assignments, and finally the IFC address and owner history references.
        /// UpdateBuildingIfos runs afterwards whether or not a record was found.
        /// </summary>
        static public void GetResourceAssignment(Database db)
        {
            OpResourceManager.GetInstance().Initialize();
            OpResourceManager.GetInstance().Drawing = db.Filename;

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                Xrecord assignmentXrec = GetIfcXRecord(db, tm, AEC_IFC_RESOURCE_ASSIGNMENT);
                if (assignmentXrec != null)
                {
                    TypedValue[] typeValueList = assignmentXrec.Data.AsArray();

                    int prestartidx = FindIndex(ref typeValueList, START_TAG_RESOURCE);
                    int endIdx = FindIndex(ref typeValueList, END_TAG_RESOURCE);

                    #region Parse the dictionanry
                    // Each pass restarts at the resource start marker, so the order of blocks
                    // inside the record does not matter; only the order of the passes does.
                    int startIdx = prestartidx;
                    while (true)
                    {
                        int addressstartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_POSTALADDRESS);
                        // The end search starts one entry past the current position, and after
                        // each block startIdx moves to that block's end marker. Example: blocks at
                        // entries 2 to 9 and 10 to 17 are read in two rounds, and the third round
                        // finds no start and stops.
                        int addressendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_POSTALADDRESS);

                        // The loop stops as soon as either marker is missing; no start-before-end
                        // check is made here.
                        if (addressstartidx < 0 || addressendidx < 0)
                            break;
                        GetPostalAddress(typeValueList, addressstartidx, addressendidx);
                        startIdx = addressendidx;
                    }

                    startIdx = prestartidx;
                    while (true)
                    {
                        int telecomstartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_TELECOMADDRESS);
                        int telecomendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_TELECOMADDRESS);

                        if (telecomstartidx < 0 || telecomendidx < 0)
                            break;

                        GetTelecomAddress(typeValueList, telecomstartidx, telecomendidx);
                        startIdx = telecomendidx;
                    }

                    startIdx = prestartidx;
                    while (true)
                    {
                        int personstartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_PERSON);
                        int personendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_PERSON);

                        if (personstartidx < 0 || personendidx < 0)
                            break;

                        GetPerson(typeValueList, personstartidx, personendidx);
                        startIdx = personendidx;
                    }

                    startIdx = prestartidx;
                    while (true)
                    {
                        int orgstartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_ORGANIZATION);
                        int orgendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_ORGANIZATION);

                        if (orgstartidx < 0 || orgendidx < 0)
                            break;

                        GetOrganization(typeValueList, orgstartidx, orgendidx);
                        startIdx = orgendidx;
                    }

                    startIdx = prestartidx;
                    while (true)
                    {
                        int pnostartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_PERSONANDORGANIZATION);
                        int pnoendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_PERSONANDORGANIZATION);

                        if (pnostartidx < 0 || pnoendidx < 0)
                            break;

                        GetPersonAndOrganization(typeValueList, pnostartidx, pnoendidx);
                        startIdx = pnoendidx;
                    }

                    startIdx = prestartidx;
                    while (true)
                    {
                        int atostartidx = FindIndex(ref typeValueList, startIdx, endIdx, START_TAG_RELASSIGNTOACTOR);
                        int atoendidx = FindIndex(ref typeValueList, startIdx + 1, endIdx, END_TAG_RELASSIGNTOACTOR);

                        if (atostartidx < 0 || atoendidx < 0)
                            break;

                        GetRelAssignToActor(typeValueList, atostartidx, atoendidx);
                        startIdx = atoendidx;
                    }

                    // These single blocks are found by searching the whole record, and only their
                    // first occurrence is used.
                    prestartidx = FindIndex(ref typeValueList, START_TAG_IFCADDRESS);
                    endIdx = FindIndex(ref typeValueList, END_TAG_IFCADDRESS);
                    if (prestartidx >= 0 && endIdx >= 0)
                    {
                        string resname = string.Empty;
                        int valueIdx = FindValueIndex(ref typeValueList, prestartidx, endIdx, ATTRIBUTE_NAME_ADDRESS);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out resname);

                        // The stored name is resolved among the loaded addresses. The as cast
                        // gives null when the address found is not a postal address.
                        OpResourceManager.GetInstance().IfcAddress.Address = OpResourceManager.GetInstance().AddressRes[resname] as IfcPostalAddress;
                    }

                    prestartidx = FindIndex(ref typeValueList, START_TAG_IFCOWNERHISTORY);
                    endIdx = FindIndex(ref typeValueList, END_TAG_IFCOWNERHISTORY);
                    if (prestartidx >= 0 && endIdx >= 0)
                    {
                        string resname = string.Empty;
                        int valueIdx = FindValueIndex(ref typeValueList, prestartidx, endIdx, ATTRIBUTE_NAME_OWNINGUSER);
                        if (valueIdx >= 0 && valueIdx < typeValueList.Length)
                            GetTypedValue(ref typeValueList[valueIdx], out resname);

                        // The owning user is resolved among person-and-organization pairs, so
                        // those must be loaded before this point.
                        OpResourceManager.GetInstance().IfcOwnerHistory.OwningUser = OpResourceManager.GetInstance().PersonAndOrganizationRes[resname];
                    }
                    #endregion
                }
                tr.Commit();
            }

            OpResourceManager.GetInstance().UpdateBuildingIfos(db);
        }
        
        #endregion

        /// <summary>
        /// Serializes a project or building as one block: start marker, attribute quads, a
        /// property-set block for each non-empty converted property set, for a building an optional
        /// base-quantity block, then the end marker. The list is stored as the project or building
        /// Xrecord in model space's extension dictionary, replacing any earlier record with that
        /// name. Null or any other object type returns before a transaction starts.
        /// </summary>
        static public void AttachToDatabase(Database db, OpSpatialContainerBase slimData)
        {
            if (slimData == null)
                return;

            if (!(slimData is OpProject) && !(slimData is OpBuilding))
                return;

            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                List<TypedValue> listofproperty = new List<TypedValue>();

                // Start tag
                AddTag(GetObjectStartTag(slimData), ref listofproperty);
                
                // Attributes
                if (slimData is OpBuilding)
                {
                    OpBuilding bulding = slimData as OpBuilding;
                    listofproperty.AddRange(GetAttributes(bulding));
                }
                else if (slimData is OpProject)
                {
                    OpProject project = slimData as OpProject;
                    listofproperty.AddRange(GetAttributes(project));
                }

                // Property Set
                IList<OpPropertySet> allPsets = slimData.ConvertedPropertySets;
                foreach (OpPropertySet pset in allPsets)
                {
                    // Empty property sets are skipped, so the readers never meet a property-set
                    // block that has no properties.
                    if (pset.Count == 0)
                        continue;
                    AddTag(START_TAG_PROPERTY_SET, ref listofproperty);
                    AddName(pset.FingerPrint.Name, ref listofproperty);
                    foreach (OpPropertySetData p in pset)
                    {
                        // Values are written with ToString and lose their type. The readers guess
                        // the type back from the text, through CreateProperty or the dedicated
                        // property-set handlers.
                        AddProperty(p.Name, p.Value, ref listofproperty);
                    }
                    AddTag(END_TAG_PROPERTY_SET, ref listofproperty);
                }

                // Quantity Sets
                if (slimData is OpBuilding)
                {
                    OpBuilding building = slimData as OpBuilding;
                    OpPropertySet quantitySet = building.ConvertedBaseQuantitySet;
                    if (quantitySet != null && quantitySet.Count > 0)
                    {
                        // Only a building writes a quantity block, and it is always named with the
                        // BaseQuantities resource string that GetBaseQuantity requires.
                        AddTag(START_TAG_QUANTITY_SET, ref listofproperty);
                        {
                            AddName(res.AecIfcDNTResource.BaseQuantities, ref listofproperty);
                            foreach (OpPropertySetData prop in quantitySet)
                            {
                                AddProperty(prop.Name, prop.Value, ref listofproperty);
                            }
                        }
                        AddTag(END_TAG_QUANTITY_SET, ref listofproperty);
                    }
                }

                // End tag
                AddTag(GetObjectEndTag(slimData), ref listofproperty);

                BlockTable btbl = tm.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelspacebtr = tm.GetObject(btbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                // Check if the database contains the extension dictionary of model space
                ObjectId drawOrderId = modelspacebtr.DrawOrderTableId;
                ObjectId extDictionaryId = modelspacebtr.ExtensionDictionary;
                // The record is written only when model space has a draw order table or an
                // extension dictionary; otherwise the list is built and dropped and the commit
                // changes nothing.
                if (drawOrderId != ObjectId.Null || extDictionaryId != ObjectId.Null)
                {
                    // Get the extension dictionary
                    DBDictionary dict = tm.GetObject(extDictionaryId, OpenMode.ForWrite) as DBDictionary;
                    // The record name follows the object's type, matching the names the project
                    // and building readers fetch.
                    string xrecName = slimData is OpProject ? AEC_IFC_PROJECT_PROPERTIES : AEC_IFC_BUILDING_PROPERTIES;
                    using (Xrecord xRec = new Xrecord())
                    {
                        xRec.Data = new ResultBuffer(listofproperty.ToArray());
                        dict.SetAt(xrecName, xRec);
                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Returns empty for other types; AttachToDatabase never passes those, because it filters
        /// them out first.
        /// </summary>
        static private string GetObjectStartTag(OpSpatialContainerBase slimData)
        {
            if (slimData is OpProject)
                return START_TAG_PROJECT;
            else if (slimData is OpBuilding)
                return START_TAG_BUILDING;

            return string.Empty;
        }

        static private string GetObjectEndTag(OpSpatialContainerBase slimData)
        {
            if (slimData is OpProject)
                return END_TAG_PROJECT;
            else if (slimData is OpBuilding)
                return END_TAG_BUILDING;

            return string.Empty;
        }

        /// <summary>
        /// Writes only non-empty text fields, and GetProjectAttributes returns a missing field as
        /// null.
        /// </summary>
        static private List<TypedValue> GetAttributes(OpProject slimData)
        {
            List<TypedValue> attList = new List<TypedValue>();

            if (!string.IsNullOrEmpty(slimData.GUID))
                AddAttribute(ATTRIBUTE_NAME_GUID, slimData.GUID, ref attList);

            if (!string.IsNullOrEmpty(slimData.Name))
                AddAttribute(ATTRIBUTE_NAME_NAME, slimData.Name, ref attList);

			if (!string.IsNullOrEmpty(slimData.Description))
                AddAttribute(ATTRIBUTE_NAME_DESCRIPTION, slimData.Description, ref attList);

            if (!string.IsNullOrEmpty(slimData.LongName))
                AddAttribute(ATTRIBUTE_NAME_LONGNAME, slimData.LongName, ref attList);

            return attList;
        }
        
        /// <summary>
        /// Text fields are written only when non-empty, but the composition type and both
        /// elevations are always written, the elevations as double text in the current culture.
        /// </summary>
        static private List<TypedValue> GetAttributes(OpBuilding slimData)
        {
            List<TypedValue> attList = new List<TypedValue>();

            if (!string.IsNullOrEmpty(slimData.GUID))
                AddAttribute(ATTRIBUTE_NAME_GUID, slimData.GUID, ref attList);

            if (!string.IsNullOrEmpty(slimData.Name))
                AddAttribute(ATTRIBUTE_NAME_NAME, slimData.Name, ref attList);

            if (!string.IsNullOrEmpty(slimData.Description))
                AddAttribute(ATTRIBUTE_NAME_DESCRIPTION, slimData.Description, ref attList);

            if (!string.IsNullOrEmpty(slimData.LongName))
                AddAttribute(ATTRIBUTE_NAME_LONGNAME, slimData.LongName, ref attList);

            if (!string.IsNullOrEmpty(slimData.ObjectType))
                AddAttribute(ATTRIBUTE_NAME_OBJECTTYPE, slimData.ObjectType, ref attList);

            AddAttribute(ATTRIBUTE_NAME_COMPOSITIONTYPE, slimData.CompositionType, ref attList);

            AddAttribute(ATTRIBUTE_NAME_REF_HEIGHT_ELEVATION, slimData.ReferenceHeightElevation, ref attList);

            AddAttribute(ATTRIBUTE_NAME_TERRAIN_ELEVATION, slimData.TerrainElevation, ref attList);

            return attList;
        }

        /// <summary>
        /// Appends the four-entry attribute quad that FindValueIndex expects: start marker, name,
        /// value text, end marker. The value is turned into text with ToString, so every value
        /// passed must be non-null.
        /// </summary>
        static private void AddAttribute(string name, object value, ref List<TypedValue> listofproperty)
        { 
            AddTag(START_TAG_ATTRIBUTE, ref listofproperty);
            listofproperty.Add(new TypedValue((int)DxfCode.Start, name));
            listofproperty.Add(new TypedValue((int)DxfCode.Start, value.ToString()));
            AddTag(END_TAG_ATTRIBUTE, ref listofproperty); 
        }

        /// <summary>
        /// Appends a property quad with the same four-entry layout; the property-set and quantity
        /// parsers check for its end marker three entries after the start.
        /// </summary>
        static private void AddProperty(string name, object value, ref List<TypedValue> listofproperty)
        {
            AddTag(START_TAG_PROPERTY, ref listofproperty);
            listofproperty.Add(new TypedValue((int)DxfCode.Start, name));
            listofproperty.Add(new TypedValue((int)DxfCode.Start, value.ToString()));
            AddTag(END_TAG_PROPERTY, ref listofproperty);
        }

        /// <summary>
        /// Markers are stored exactly like names, as plain strings. A name or value whose text
        /// equals a marker would be taken for that marker by the readers.
        /// </summary>
        static private void AddTag(string tag, ref List<TypedValue> listofproperty)
        {
           AddName(tag, ref listofproperty);
        }

        /// <summary>
        /// Every entry uses the DxfCode.Start group code with a string, so the record carries no
        /// type information and the readers rely only on position and marker text.
        /// </summary>
        static private void AddName(string name, ref List<TypedValue> listofproperty)
        {
            listofproperty.Add(new TypedValue((int)DxfCode.Start, name));
        }
    }
}
