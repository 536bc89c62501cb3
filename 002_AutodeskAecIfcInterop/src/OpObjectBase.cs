/*
 * Base class for objects that carry one AutoCAD/AEC database object to or from an IFC framework
 * object, in either the export or the import direction. Export-side helpers use the object's
 * database id to read the GUID, name, description and object type, trying the "IfcObjectAttributes
 * [type]" property set first, then the IFC base property definition, then generated or derived
 * fallbacks. Import-side helpers read values from the framework object (FwObject) or from a cache
 * node (ATFCacheNode), chosen by UseATF and the fallback flags, and write property and quantity
 * sets onto the database object. Dispose releases the framework object and every reference added
 * by SetReferences.
 */
using System;
using System.Collections.Generic;

// AutoCAD managed API namespaces
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

// Aec/Ifc namespaces
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    public abstract class OpObjectBase : IDisposable
    {
        /// <summary>
        /// Property names inside the attribute property set. The GetIfc*Property readers use them
        /// to look values up, and CheckAndGetPropertySet uses them to create any property
        /// definitions that are missing.
        /// </summary>
        public static readonly string s_propDefName = "Name";
        public static readonly string s_propDefObjectType = "ObjectType";
        public static readonly string s_propDefGUID = "GUID";

        /// <summary>
        /// The full set name is this prefix, a space and the IFC type in brackets. For example, a
        /// type string "IfcWall" gives "IfcObjectAttributes [IfcWall]", and the base
        /// IfcAttributePPSetString gives "IfcObjectAttributes []".
        /// </summary>
        public static readonly string s_objAttrPPSetPrefix = "IfcObjectAttributes";

        /// <summary>
        /// Makes the body of Dispose(bool) run its cleanup at most once, even if Dispose is called
        /// repeatedly.
        /// </summary>
        private bool m_alreadyDisposedOpObjectBase = false;

        protected string m_name = string.Empty;
        /// <summary>
        /// Owned by this object: Dispose(true) releases it through DisposeFwObject and sets it to
        /// null.
        /// </summary>
        protected FwObjectBase m_fwObject = null;
        /// <summary>
        /// Only dropped on dispose, not disposed, so the container's lifetime is managed elsewhere.
        /// </summary>
        protected OpSpatialContainerBase m_container = null;
        /// <summary>
        /// Objects appended by SetReferences; Dispose(true) disposes each of them and then empties
        /// the list.
        /// </summary>
        protected IList<FwObjectBase> m_references = new List<FwObjectBase>();

        /// <summary>
        /// Assigned only by the export constructor; the import constructors leave it at the struct
        /// default.
        /// </summary>
        protected Matrix3d m_transformation;

        /// <summary>
        /// Database id of the AEC object. The Get*FromAECObject helpers read it through
        /// AcadObjectId, and each checks that it is valid before opening it.
        /// </summary>
        ObjectId m_id;
        private string m_description = string.Empty;

        protected enum enumExportOrImport
        {
            kExport,
            kImport
        };

        /// <summary>
        /// Set once by the constructors: only the ObjectId constructor marks export, and every
        /// other constructor marks import.
        /// </summary>
        enumExportOrImport m_exportOrImport;

        ///////////////////////////////////////////////////
        //Methods
        protected OpObjectBase(ObjectId id, string name, Matrix3d transformation)
        {
            // Assigns the field directly instead of using the Name setter, so the name is not
            // passed through convertToACAvalidString, and a null name stays null here.
            m_id = id;
            m_name = name;
            m_transformation = transformation;
            m_exportOrImport = enumExportOrImport.kExport;
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it. Every object added here becomes
        /// owned by this instance and is disposed in Dispose(true). A null list throws when the
        /// foreach starts.
        /// </summary>
        public void SetReferences(IList<FwObjectBase> references)
        {
            foreach (FwObjectBase fo in references)
            {
                m_references.Add(fo);
            }
        }

        public abstract void Export();

        public abstract void Import();

        /// <summary>
        /// Hook used as the second fallback in GetNameFromAECObject. The base returns empty, so the
        /// name chain goes on to the name manager.
        /// </summary>
        protected virtual string GetObjectSpecificName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Opens the object read-only in its own transaction and reads the GUID from the attribute
        /// property set. Any exception is logged and treated as "no GUID". The transaction is
        /// committed even though nothing is written.
        /// </summary>
        protected string GetGUIDFromAECObject()
        {
            string result = string.Empty;

            ObjectId id = AcadObjectId;
            try
            {
                if (OpUtils.IsValidObjectId(id))
                {
                    Database db = HostApplicationServices.WorkingDatabase;
                    TransactionManager tm = db.TransactionManager;
                    using (Transaction tr2 = tm.StartTransaction())
                    {
                        DBObject dbObj = tm.GetObject(id, OpenMode.ForRead);
                        result = GetIfcGUIDProperty(dbObj);

                        tr2.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            // Catches an invalid id, a missing property set, a thrown exception and a non-string
            // property value; the last makes GetIfcGUIDProperty return null. In each of these
            // cases a GUID is generated from the object id instead.
            if (string.IsNullOrEmpty(result))
            {
                result = OpGuidGenerator.GenerateGUID(id);
            }

            return result;
        }

        /// <summary>
        /// Tries sources in order and returns the first non-empty one: the attribute set's Name
        /// property, GetObjectSpecificName, the name manager using both the entity and its style,
        /// the name manager using the entity alone, and finally the stored Name. strResource is
        /// only passed on to the name manager.
        /// </summary>
        protected string GetNameFromAECObject(string strResource)
        {
            string result = string.Empty;
            ObjectId id = AcadObjectId;

            try
            {
                if (OpUtils.IsValidObjectId(id))
                {
                    Database db = HostApplicationServices.WorkingDatabase;
                    TransactionManager tm = db.TransactionManager;
                    using (Transaction tr2 = tm.StartTransaction())
                    {
                        DBObject dbObj = tm.GetObject(id, OpenMode.ForRead);
                        result = GetIfcNameProperty(dbObj);
                        tr2.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            result = GetObjectSpecificName();
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            // style id
            ObjectId styleId = ObjectId.Null;
            // Only product objects supply a style id. For every other object styleId stays Null,
            // so the entity-only branch of the name manager is used.
            if (this is OpProductBase)
            {
                OpProductBase p = this as OpProductBase;
                styleId = p.GetStyleId();
            }

            // This second transaction runs even when the id is invalid. In that case both lookups
            // are skipped and the stored Name is used.
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;
                using (Transaction tr2 = tm.StartTransaction())
                {
                    Autodesk.Aec.DatabaseServices.Entity p = null;
                    Autodesk.Aec.DatabaseServices.DictionaryRecord s = null;

                    if (OpUtils.IsValidObjectId(id))
                    {
                        // The "as" cast gives null when the object is not an AEC entity. That
                        // routes to the stored Name, even when a style was found.
                        p = tm.GetObject(id, OpenMode.ForRead) as Autodesk.Aec.DatabaseServices.Entity;
                    }
                    if (OpUtils.IsValidObjectId(styleId))
                    {
                        s = tm.GetObject(styleId, OpenMode.ForRead) as Autodesk.Aec.DatabaseServices.DictionaryRecord;
                    }
                    if (p != null && s != null)
                    {
                        result = OpNameManager.GetInstance().GetName(p, s, strResource);
                    }
                    else if (p != null)
                    {
                        result = OpNameManager.GetInstance().GetName(p, strResource);
                    }
                    else
                    {
                        result = Name;
                    }

                    tr2.Commit();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            // The name manager or the Name property could supply null, so the result is
            // normalized. Callers therefore always get a non-null string.
            result = result ?? string.Empty;
            return result;
        }

        /// <summary>
        /// Unlike the GUID, name and object-type helpers, this does not consult any property set.
        /// It uses the AEC entity's own Description, or the stored Description when the id is
        /// invalid or the object is not an AEC entity.
        /// </summary>
        protected string GetDescriptionFromAECObject()
        {
            ObjectId id = AcadObjectId;
            string result = string.Empty;

            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;
                using (Transaction tr2 = tm.StartTransaction())
                {
                    Autodesk.Aec.DatabaseServices.Entity ad = null;
                    if (OpUtils.IsValidObjectId(id))
                    {
                        ad = tm.GetObject(id, OpenMode.ForRead) as Autodesk.Aec.DatabaseServices.Entity;
                    }
                    if (ad != null)
                    {
                        result = ad.Description;
                    }
                    else
                    {
                        result = Description;
                    }

                    tr2.Commit();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            result = result ?? string.Empty;
            return result;
        }

        /// <summary>
        /// Has no fallback. An invalid id, an exception or a missing value leaves the initial empty
        /// string.
        /// </summary>
        protected string GetIfcObjectTypeFromAECObject()
        {
            string result = string.Empty;

            try
            {
                ObjectId id = AcadObjectId;
                if (OpUtils.IsValidObjectId(id))
                {
                    Database db = HostApplicationServices.WorkingDatabase;
                    TransactionManager tm = db.TransactionManager;
                    using (Transaction tr2 = tm.StartTransaction())
                    {
                        DBObject dbObj = tm.GetObject(id, OpenMode.ForRead);
                        result = GetIfcObjectTypeProperty(dbObj);
                        tr2.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            return result;
        }

        public string Name
        {
            get { return m_name; }
            // Null is stored as an empty string without conversion. Any other value is rewritten
            // by the name helper, keyed on the runtime subclass type, so reading Name back may not
            // return exactly what was assigned.
            set
            {
                if (value == null)
                {
                    // null is also allowed
                    m_name = string.Empty;
                    return;
                }

                m_name = value;
                m_name = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), m_name);
            }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public ObjectId AcadObjectId
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public OpSpatialContainerBase Container
        {
            get { return m_container; }
            set { m_container = value; }
        }

        protected enumExportOrImport ExportOrImport
        { get { return m_exportOrImport; } }

        public FwObjectBase FwObject
        {
            get { return m_fwObject; }
            set { m_fwObject = value; }
        }

        /// <summary>
        /// Reads only from the IFC base property definition and ignores the attribute property set.
        /// A null object, a database without that definition, or an exception (which is logged) all
        /// yield an empty string.
        /// </summary>
        public string GetGUID(DBObject aecObject)
        {
            if (null == aecObject)
            {
                return string.Empty;
            }

            string globalId = string.Empty;
            try
            {
                OpIfcBasePropertyDef ipd = new OpIfcBasePropertyDef(aecObject.Database);
                if (ipd.Exist())
                {
                    ObjectId id = ipd.Id;
                    OpIfcPropertyGUID ginf = new OpIfcPropertyGUID(id, aecObject);
                    globalId = ginf.GetData();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            return globalId;
        }

        /// <summary>
        /// Reads only from the attribute property set and has no base-definition fallback, unlike
        /// the name and object-type readers. There is no null check, so a null object throws at
        /// aecObject.Database. GetGUIDFromAECObject catches and logs that exception.
        /// </summary>
        public virtual string GetIfcGUIDProperty(DBObject aecObject)
        {
            string result = string.Empty;

            Database db = aecObject.Database;
            string pSetName = IfcAttributePPSetString();
            string name = s_objAttrPPSetPrefix + " [" + pSetName + "]";
            ObjectId pSetId = OpPropertySetUtils.GetPropertySetDef(db, name);
            if (OpUtils.IsValidObjectId(pSetId))
            {
                object val = OpPropertySetUtils.GetPropertyData(db, aecObject, pSetId, s_propDefGUID);
                if (val != null)
                {
                    // "as string" gives null for a non-string value, so this method can return
                    // null.
                    result = val as string;
                }
                return result;
            }

            return result;
        }

        /// <summary>
        /// When the attribute set definition exists, its Name value is final, even if it is empty:
        /// the method returns without trying the base definition. The base definition is consulted
        /// only when the attribute set definition is missing, and only that path catches
        /// exceptions.
        /// </summary>
        public virtual string GetIfcNameProperty(DBObject aecObject)
        {
            if (null == aecObject)
            {
                return string.Empty;
            }

            Database db = aecObject.Database;
            if (db == null)
            {
                return string.Empty;
            }

            string result = string.Empty;

            string pSetName = IfcAttributePPSetString();
            string name = s_objAttrPPSetPrefix + " [" + pSetName + "]";
            ObjectId pSetId = OpPropertySetUtils.GetPropertySetDef(db, name);
            if (OpUtils.IsValidObjectId(pSetId))
            {
                object val = OpPropertySetUtils.GetPropertyData(db, aecObject, pSetId, s_propDefName);
                if (val != null)
                {
                    result = val as string;
                }
                // A missing value or a non-string value leaves result null, which is turned into
                // an empty string here.
                if (result != null)
                {
                    return result;
                }

                return string.Empty;
            }

            try
            {
                OpIfcBasePropertyDef ipd = new OpIfcBasePropertyDef(aecObject.Database);
                if (ipd.Exist())
                {
                    ObjectId id = ipd.Id;
                    OpIfcPropertyName ginf = new OpIfcPropertyName(id, aecObject);
                    result = ginf.GetData();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Same lookup order and null handling as GetIfcNameProperty, but for the ObjectType
        /// property and the ObjectType reader of the base definition.
        /// </summary>
        public virtual string GetIfcObjectTypeProperty(DBObject aecObject)
        {
            if (null == aecObject)
            {
                return string.Empty;
            }

            Database db = aecObject.Database;
            if (db == null)
            {
                return string.Empty;
            }

            string result = string.Empty;
            string pSetName = IfcAttributePPSetString();
            string name = s_objAttrPPSetPrefix + " [" + pSetName + "]";
            ObjectId pSetId = OpPropertySetUtils.GetPropertySetDef(db, name);
            if (OpUtils.IsValidObjectId(pSetId))
            {
                object val = OpPropertySetUtils.GetPropertyData(db, aecObject, pSetId, s_propDefObjectType);
                if (val != null)
                {
                    result = val as string;
                }
                if (result != null)
                {
                    return result;
                }

                return string.Empty;
            }

            try
            {
                OpIfcBasePropertyDef ipd = new OpIfcBasePropertyDef(aecObject.Database);
                if (ipd.Exist())
                {
                    ObjectId id = ipd.Id;
                    OpIfcPropertyObjectType ot = new OpIfcPropertyObjectType(id, aecObject);
                    result = ot.GetData();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            return result;
        }

        ///////////////////////////////////////////////////
        //Methods
        protected OpObjectBase()
        {
            // Assigning through the setter passes the empty string through the name helper's
            // conversion.
            Name = string.Empty;
            m_exportOrImport = enumExportOrImport.kImport;
        }
        /// <summary>
        /// Holds the framework object for import. When tech-preview import is enabled, it also
        /// looks up the matching cache node. Finding a node there is what later makes UseATF true.
        /// </summary>
        protected OpObjectBase(FwObjectBase obj)
        {
            Name = string.Empty;
            FwObject = obj;
            m_exportOrImport = enumExportOrImport.kImport;

            if (FwConfigurator.GetInstance().IsAecIfcTechPreviewImportOn())
            {
                PopulateATFData();
            }
        }

        /// <summary>
        /// Import directly from a cache node. FwObject stays null, so the framework-object branches
        /// of the GetImport* helpers cannot be used for objects built this way.
        /// </summary>
        protected OpObjectBase(AecIfcCacheNode cacheNode)
        {
            Name = string.Empty;
            FwObject = null;
            ATFCacheNode = cacheNode;
            m_exportOrImport = enumExportOrImport.kImport;
        }

        /// <summary>
        /// Creates the framework product for the STEP id and then runs the framework-object
        /// constructor, so the cache lookup also happens when tech-preview import is on.
        /// </summary>
        protected OpObjectBase(ulong stepID)
            : this((FwObjectBase)FwProductFactory.CreateProduct(stepID))
        {
        }

        /// <summary>
        /// The cache node is used only when UseATF is true and the general fallback flag is off. A
        /// missing GlobalId attribute then gives an empty string rather than falling back to
        /// FwObject.
        /// </summary>
        protected string GetImportGuid()
        {
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.GeneralFallbacks))
            {
                string result = AecIfcCacheUtils.GetAttributeValueOrDefault(ATFCacheNode, AEC_IFC_STR.ATTR_GLOBALID, string.Empty);
                AecAtfLogger.LogMessage($"  Object GUID imported from ATF. Object:'({OpAtfUtils.ObjectAsString(ATFCacheNode)})'. GUID:'{result}'");
                return result;
            }
            else
            {
                return FwObject.GlobalId;
            }
        }

        protected string GetImportName()
        {
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.GeneralFallbacks))
            {
                // A null node name becomes empty; the framework name is not consulted.
                string result = ATFCacheNode.Name ?? string.Empty;
                AecAtfLogger.LogMessage($"  Object name imported from ATF. Object:'({OpAtfUtils.ObjectAsString(ATFCacheNode)})'. Name:'{result}'");
                return result;
            }
            else
            {
                return FwObject.Name;
            }
        }


        /// <summary>
        /// In the framework branch, only spatial elements and contexts have a long name. Any other
        /// framework type returns an empty string. Note the two properties are spelled differently:
        /// LongName and Longname.
        /// </summary>
        protected string GetImportLongName()
        {
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.GeneralFallbacks))
            {
                return AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode, AEC_IFC_STR.ATTR_LONGNAME, string.Empty);
            }
            else
            {
                FwSpatialElementBase fwPlace = FwObject as FwSpatialElementBase;
                if (null != fwPlace)
                    return fwPlace.LongName;
                FwContext fwContext = FwObject as FwContext;
                if (null != fwContext)
                    return fwContext.Longname;
            }
            return string.Empty;
        }

        protected string GetImportDescription()
        {
            // Governed by the description fallback flag, not the general one. The description can
            // therefore come from the framework object while the GUID and name come from the cache
            // node, or the other way round.
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.DescriptionFallback))
            {
                string result = ATFCacheNode.GetAttribute("Description")?.Value?.ToString() ?? string.Empty;
                AecAtfLogger.LogMessage($"  Object Description imported from ATF. Object:'({OpAtfUtils.ObjectAsString(ATFCacheNode)})'. Description:'{result}'");
                return result;
            }
            else
            {
                return FwObject.Description;
            }
        }

        protected string GetStyleDescription()
        {
            // Uses the cache only when the node also has a style. Otherwise it takes the framework
            // style's description, and an object without a style gives an empty string.
            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.DescriptionFallback) && ATFCacheNode.Style != null)
            {
                string result = ATFCacheNode.Style.GetAttribute("Description")?.Value?.ToString() ?? string.Empty;
                AecAtfLogger.LogMessage($"  Style Description imported from ATF. Object:'({OpAtfUtils.ObjectAsString(ATFCacheNode)})'. Style Description:'{result}'");
                return result;
            }
            else
            {
                return FwObject.Style?.Description ?? string.Empty;
            }
        }

        /// <summary>
        /// The base places imported objects at the origin with no rotation; subclasses override
        /// this to supply their own placement.
        /// </summary>
        protected virtual Matrix3d GetImportPlacement()
        {
            return Matrix3d.Identity;
        }

        /// <summary>
        /// Copies IFC properties onto the database object. An invalid id returns at once. The cache
        /// path is tried first, and it returns only if it succeeds.
        /// </summary>
        virtual protected void ImportProperties(FwProductBase fwProdBase, ObjectId objId)
        {
            if (!OpUtils.IsValidObjectId(objId))
            {
                return;
            }

            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.GeneralFallbacks))
            {
                try
                {
                    ImportPropertiesAtf(objId);
                    return;
                }
                catch (Exception ex)
                {
                    // After a failure in the cache path, control falls through to the framework
                    // path below. Because ImportPropertiesAtf runs in its own transaction, a
                    // failure inside it leaves that transaction uncommitted, so it is rolled back
                    // when disposed.
                    AecAtfLogger.LogException(ex, $"Property processing error for node ${ATFCacheNode}");
                }
            }

            if (fwProdBase == null)
                return;

            Database db = objId.Database;
            TransactionManager tm = db.TransactionManager;

            using (Transaction tr = tm.StartTransaction())
            {
                // Opened for write because the importer attaches and fills property sets on the
                // object.
                DBObject dbObj = tm.GetObject(objId, OpenMode.ForWrite);
                if (null != dbObj)
                {
                    OpPropertySetsImporter impprop = new OpPropertySetsImporter(fwProdBase, dbObj);
                    impprop.Import(false);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Takes the framework object's id first and the cache node's id second. Zero, the ulong
        /// default, means that neither is present.
        /// </summary>
        internal ulong GetStepID()
        {
            if (FwObject != null)
                return FwObject.GetStepID();
            else if (ATFCacheNode != null)
                return ATFCacheNode.StepId;
            else
                return default;
        }

        protected void PopulateATFData()
        {
            var stepId = GetStepID();
            // Zero is treated as "no STEP id", so no cache lookup is attempted.
            if (stepId == default)
                return;

            // The node may be null. Material layer data is then left unset, and UseATF reads as
            // false if it is first evaluated afterwards.
            ATFCacheNode = AecIfcCache.GetInstance().GetNode(stepId);
            if (ATFCacheNode != null)
            {
                ATFMatLayerSetData = AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode);
            }
        }

        /// <summary>
        /// Turns each non-custom property set of the node into an OpPropertySet keyed by a
        /// fingerprint of its name. With isForStyle, the style suffix is appended to the name, so
        /// style sets stay separate from instance sets. Sets that end up empty are left out.
        /// </summary>
        internal IList<OpPropertySet> GetPropertySetsAtf(AecIfcCacheNode cacheNode = null, bool isForStyle = false)
        {
            IList<OpPropertySet> result = new List<OpPropertySet>();
            if (cacheNode == null)
                cacheNode = ATFCacheNode;

            if (cacheNode == null)
                return result;

            var pSets = cacheNode.GetPropertySetNames();
            foreach (var pSet in pSets)
            {
                if (Globals.IsCustomPset(pSet))
                    continue;
                var pName = isForStyle ? pSet + AecIfcInteropCommon.IFC_STYLE_PSET_SUFFIX : pSet;
                var pSetFP = OpFingerprintPSetController.GetInstance().CreateFingerPrint(pName);
                var pSetData = new OpPropertySet(pSetFP);
                AecAtfLogger.LogMessage($"\t PropertySet:{pSet,-15}");
                var values = cacheNode.GetPropertySet(pSet);
                foreach (var v in values)
                {
                    if (v.Name.Equals("GlobalId", StringComparison.OrdinalIgnoreCase))
                        continue;

                    OpPropertyDef.OpDataType opType = OpPropertyDef.OpDataType.Undefined;
                    // A ValueType of -1 means no typed value. Otherwise the enum name minus its
                    // first character must match an OpDataType member, ignoring case, or
                    // Enum.Parse throws and aborts the whole method.
                    if ((int)v.ValueType != -1)
                    {
                        opType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), v.ValueType.ToString().Substring(1), true);
                    }
                    else
                    {
                        // If SourceType does not parse, TryParse sets opType to the enum's zero
                        // value, replacing the Undefined it started with.
                        Enum.TryParse(v.SourceType, true, out opType);
                    }

                    // A bounded value whose Value is exactly the string "[, ]" is not imported.
                    if (opType == OpPropertyDef.OpDataType.IfcPropertyBoundedValue && Object.Equals("[, ]", v.Value))
                    {
                        continue;
                    }

                    var pData = new OpPropertySetData(v.Name, v.Value, opType);
                    pSetData.Add(pData);
                    AecAtfLogger.LogMessage($"\t\t Property id: '{v.Id,-30}' name: '{v.Name,-30}' value: '{v.Value}' ");
                }
                if (pSetData.Count > 0)
                {
                    result.Add(pSetData);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one quantity set per element-quantity collection of the node, named as the
        /// collection name plus the resource quantity suffix. Unlike property sets, quantity sets
        /// are added even when they hold no values.
        /// </summary>
        internal IList<OpPropertySet> GetQuantitySetsAtf(AecIfcCacheNode cacheNode = null, bool needMethodOfMeasurement = true)
        {
            IList<OpPropertySet> result = new List<OpPropertySet>();
            if (cacheNode == null)
                cacheNode = ATFCacheNode;

            if (cacheNode == null)
                return result;

            var quantities = AecIfcDNTResource.IFC_ELEMENT_QUANTITY;
            var qSpecialAttrs = cacheNode.GetSpecialAttributes(AEC_IFC_STR.SPECIAL_ATTR_ELEMNT_QUANTITY);
            foreach (var pqtrec in qSpecialAttrs)
            {
                var pset = pqtrec.CollectionName;

                if (Globals.IsCustomPset(pset))
                {
                    AecAtfLogger.LogMessage("/t property set:'" + pset + "' should not be imported as 'ElementQuantity'");
                    continue;
                }

                var pset_name = pset + quantities;

                var psetFP = OpFingerprintPSetController.GetInstance().CreateFingerPrint(pset_name);
                var psetData = new OpPropertySet(psetFP);
                string methodOfMeasurement = null;

                AecAtfLogger.LogMessage($"\t PropertySet:{pset,-15}");

                foreach (var v in pqtrec.Values)
                {
                    if (v.Name.Equals("GlobalId", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // MethodOfMeasurement is not stored as a quantity of its own. It is held back
                    // and added once, under the resource key, after all the other values of the
                    // set.
                    if (v.Name.Equals("MethodOfMeasurement", StringComparison.OrdinalIgnoreCase))
                    {
                        methodOfMeasurement = v.Value?.ToString();
                        continue;
                    }

                    OpPropertyDef.OpDataType opType = OpPropertyDef.OpDataType.Undefined;
                    // Unlike GetPropertySetsAtf, there is no SourceType fallback here, so a
                    // ValueType of -1 leaves the type Undefined.
                    if ((int)v.ValueType != -1)
                    {
                        opType = (OpPropertyDef.OpDataType)Enum.Parse(typeof(OpPropertyDef.OpDataType), v.ValueType.ToString().Substring(1), true);
                    }

                    // The source type goes into the property name. For example, Name "Width" with
                    // SourceType "IfcQuantityLength" becomes "Width[IfcQuantityLength]".
                    var name = v.Name + "[" + v.SourceType + "]";

                    var pData = new OpPropertySetData(name, v.Value, opType);
                    psetData.Add(pData);
                    AecAtfLogger.LogMessage($"\t\t Property id: '{v.Id,-30}' name: '{v.Name,-30}' value: '{v.Value}' ");
                }

                // Added only when requested and non-empty, so a blank method of measurement is
                // dropped.
                if (needMethodOfMeasurement && !string.IsNullOrEmpty(methodOfMeasurement))
                {
                    var mom_key = AecIfcDNTResource.IFC_METHOD_OF_MEASUREMENT;
                    var momData = new OpPropertySetData(mom_key, methodOfMeasurement);
                    psetData.Add(momData);
                }
                result.Add(psetData);
            }

            return result;
        }
        private void ImportPropertiesAtf(ObjectId objId)
        {
            ImportPropertiesAtf(objId, ATFCacheNode);
        }

        /// <summary>
        /// Gathers the cache node's quantity and property sets and writes them onto the database
        /// object in one transaction. A null node or an invalid id does nothing.
        /// </summary>
        internal void ImportPropertiesAtf(ObjectId objId, AecIfcCacheNode cacheNode)
        {
            if (cacheNode == null || !OpUtils.IsValidObjectId(objId))
                return;

            // Styles are dictionary records. For them, property set names get the style suffix,
            // and the importer runs in style mode.
            var isStyle = objId.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Aec.DatabaseServices.DictionaryRecord)));
            var qSets = GetQuantitySetsAtf(cacheNode);
            var pSets = GetPropertySetsAtf(cacheNode, isStyle);

            var definitions = new List<OpPropertySet>(pSets);
            definitions.AddRange(pSets);
            definitions.AddRange(qSets);

            Database db = objId.Database;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                DBObject dbObj = tm.GetObject(objId, OpenMode.ForWrite);
                var impprop = new OpPropertySetsImporter(dbObj, definitions);
                impprop.Import(isStyle);
                tr.Commit();
            }
        }

        /// <summary>
        /// Chooses which "IfcObjectAttributes [...]" set the GetIfc*Property readers use. The base
        /// returns empty, so subclasses that have an attribute set override this.
        /// </summary>
        virtual protected string IfcAttributePPSetString()
        {
            string pSetName = string.Empty;
            return pSetName;
        }

        /// <summary>
        /// Export writes attributes only into an attribute set definition that already exists;
        /// nothing is created here. setAttributes does the actual writing and is a no-op in the
        /// base class. A null aecObject throws at its Database.
        /// </summary>
        protected void ExportAttributes(string sIfcType, DBObject aecObject, FwObjectBase fwObject)
        {
            Database db = aecObject.Database;
            if (db == null)
            {
                return;
            }

            string name = s_objAttrPPSetPrefix + " [" + sIfcType + "]";
            ObjectId pSetId = OpPropertySetUtils.GetPropertySetDef(db, name);
            if (!OpUtils.IsValidObjectId(pSetId))
            {
                return;
            }

            setAttributes(pSetId, aecObject, fwObject);
        }
        virtual protected void setAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        { }

        /// <summary>
        /// Unlike export, import ensures the definition exists with its three properties, attaches
        /// the set to the object, and only then fills it, from the cache node or from the framework
        /// object.
        /// </summary>
        protected void ImportAttributes(string sIfcType, DBObject aecObject, FwObjectBase fwObject)
        {
            Database db = aecObject.Database;
            if (db == null)
            {
                return;
            }

            ObjectId idPPsetDef = CheckAndGetPropertySet(sIfcType, db);
            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                return;
            }

            OpPropertySetUtils.CreatePropertySet(db, aecObject, idPPsetDef);

            if (UseATF && !FwUtils.IsFallbackFlagOn(FallbackFlags.GeneralFallbacks))
            {
                getAttributesATF(idPPsetDef, aecObject);
            }
            else
            {
                getAttributes(idPPsetDef, aecObject, fwObject);
            }
        }

        /// <summary>
        /// Looks up the attribute set definition for the IFC type and creates it if it is missing.
        /// It then adds whichever of the GUID, Name and ObjectType text properties are missing, so
        /// repeated calls change nothing. Only AutoCAD runtime exceptions are caught and logged.
        /// </summary>
        ObjectId CheckAndGetPropertySet(string sIfcType, Database db)
        {
            string name = s_objAttrPPSetPrefix + " [" + sIfcType + "]";
            ObjectId retId = OpPropertySetUtils.GetPropertySetDef(db, name);

            try
            {
                TransactionManager tm = db.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    if (!OpUtils.IsValidObjectId(retId))
                    {
                        DictionaryPropertySetDefinitions propSetDefDict = new DictionaryPropertySetDefinitions(db);

                        PropertySetDefinition propSetDefinition = new PropertySetDefinition();
                        // Initializes the new definition from the database's standard defaults
                        // before it is added to the definitions dictionary.
                        propSetDefinition.SetToStandard(db);
                        propSetDefinition.SubSetDatabaseDefaults(db);

                        propSetDefDict.AddNewRecord(name, propSetDefinition);
                        // Registers the new object with the transaction so that it is saved when
                        // the transaction commits.
                        tm.AddNewlyCreatedDBObject(propSetDefinition, true);
                        retId = propSetDefinition.ObjectId;
                    }

                    if (OpUtils.IsValidObjectId(retId))
                    {
                        DataType datType;
                        bool bHas = false;

                        bHas = OpPropertySetUtils.HasPropertyInPSetDefinition(retId, s_propDefGUID, out datType);
                        if (!bHas)
                        {
                            // The GUID property is hidden and read-only, while Name and ObjectType
                            // below are visible and editable.
                            PropertyDefinition pDef = new PropertyDefinition();
                            pDef.SetToStandard(db);
                            pDef.SubSetDatabaseDefaults(db);
                            pDef.Name = s_propDefGUID;
                            pDef.Description = AecIfcInteropCommon.IfcBasePropertyDesc_Guid;
                            pDef.DataType = DataType.Text;
                            pDef.IsVisible = false;
                            pDef.IsReadOnly = true;

                            OpPropertySetUtils.CreatePropertyDefinition(db, retId, pDef);
                        }

                        bHas = OpPropertySetUtils.HasPropertyInPSetDefinition(retId, s_propDefName, out datType);
                        if (!bHas)
                        {
                            PropertyDefinition pDef = new PropertyDefinition();
                            pDef.SetToStandard(db);
                            pDef.SubSetDatabaseDefaults(db);
                            pDef.Name = s_propDefName;
                            pDef.Description = AecIfcInteropCommon.IfcBasePropertyDesc_Name;
                            pDef.DataType = DataType.Text;
                            pDef.IsVisible = true;
                            pDef.IsReadOnly = false;

                            OpPropertySetUtils.CreatePropertyDefinition(db, retId, pDef);
                        }

                        bHas = OpPropertySetUtils.HasPropertyInPSetDefinition(retId, s_propDefObjectType, out datType);
                        if (!bHas)
                        {
                            PropertyDefinition pDef = new PropertyDefinition();
                            pDef.SetToStandard(db);
                            pDef.SubSetDatabaseDefaults(db);
                            pDef.Name = s_propDefObjectType;
                            pDef.Description = AecIfcInteropCommon.IfcBasePropertyDesc_ObjectType;
                            pDef.DataType = DataType.Text;
                            pDef.IsVisible = true;
                            pDef.IsReadOnly = false;

                            OpPropertySetUtils.CreatePropertyDefinition(db, retId, pDef);
                        }
                    }

                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }

            return retId;
        }

        /// <summary>
        /// Import hook for the cache path. It logs a warning and returns for a null object, a null
        /// database or an invalid definition id, and otherwise lets the importer fill the set from
        /// ATFCacheNode.
        /// </summary>
        virtual protected void getAttributesATF(ObjectId idPPsetDef, DBObject aecObject)
        {
            if (aecObject?.Database == null)
            {
                AecAtfLogger.LogWarning($"\t Null aecObject.Database in the getAttributesATF method calling");
                return;
            }

            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                AecAtfLogger.LogWarning($"\t Invalid idPPsetDef in the getAttributesATF method calling");
                return;
            }

            OpPropertySetsImporter.ImportProperties(idPPsetDef, aecObject, ATFCacheNode);
        }

        /// <summary>
        /// Import hook for the framework path. It writes GUID, Name and ObjectType from the
        /// framework object into the attribute set. Each value is written only when it is non-null,
        /// so an empty string is still written.
        /// </summary>
        virtual protected void getAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {

            if (UseATF)
            {
                // The warning does not stop the method; the framework values are still written.
                AecAtfLogger.LogWarning($"\t QUALENIX version of getAttributes method should not be called in ATF workflow calling. " + OpAtfUtils.ObjectAsString(FwObject));
            }

            if (null == aecObject)
            {
                return;
            }

            if (!OpUtils.IsValidObjectId(idPPsetDef))
            {
                return;
            }

            Database db = aecObject.Database;
            if (null == db)
            {
                return;
            }

            if (null == fwObject)
            {
                return;
            }

            string guid = fwObject.GlobalId;
            if (guid != null)
            {
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefGUID, guid);
            }

            string name = fwObject.Name;

            if (name != null)
            {
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefName, name);
            }

            string type = fwObject.ObjectType;
            if (type != null)
            {
                OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, s_propDefObjectType, type);
            }
        }

        /// <summary>
        /// Releases owned objects only when called with true; the false path just sets the flag.
        /// The container is detached but not disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_alreadyDisposedOpObjectBase)
            {
                if (isDisposing)
                {
                    if(FwObject != null) DisposeFwObject();
                    Container = null;
                    if (m_references != null)
                    {
                        foreach (var r in m_references)
                            r.Dispose();
                        m_references.Clear();
                    }
                }
            }

            m_alreadyDisposedOpObjectBase = true;
        }

        /// <summary>
        /// Overridable, so subclasses can change how the framework object is released;
        /// Dispose(true) calls this only when FwObject is non-null.
        /// </summary>
        protected virtual void DisposeFwObject()
        {
            FwObject.Dispose();
            FwObject = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Logs the abort and moves the active controller to the given state. The sub-state is set
        /// only when the controller supports sub-states. Nothing is thrown, so the caller must stop
        /// its own work. Without an active controller, only the log entry is made.
        /// </summary>
        protected void AbortOperation(ControllerState state, ControllerSubState subState)
        {
            string errorMessage = GetType().Name + " aborting operation...";
            Common.AppLogger.LogError(errorMessage);
            IStatefulContoller activeController = OpDefaultStateController.GetInstance().GetActiveController();
            if (null != activeController)
            {
                activeController.SetState(state);
                IStatefulControllerWithSubState subStateController = activeController as IStatefulControllerWithSubState;
                subStateController?.SetSubState(subState);
            }
        }

        /// <summary>
        /// Evaluated lazily and then fixed. The first read records whether a cache node existed at
        /// that moment, and a cache node assigned later does not change the value. Only the setter
        /// overrides it.
        /// </summary>
        internal bool UseATF
        {
            get
            {
                if (!m_useATF.HasValue)
                    m_useATF = ATFCacheNode != null;

                return m_useATF.Value;
            }
            set => m_useATF = value;
        }

        /// <summary>
        /// Set only by the cache-node constructor and PopulateATFData.
        /// </summary>
        internal AecIfcCacheNode ATFCacheNode { get; private set; }

        /// <summary>
        /// Filled only by PopulateATFData when a cache node is found; otherwise it stays null.
        /// </summary>
        internal AecIfcMaterialLayerSetData ATFMatLayerSetData { get; private set; }

        internal Matrix3d AtfContainerTransformation { get => m_atfContainerTransformation; set => m_atfContainerTransformation = value; }

        private bool? m_useATF;
        private Matrix3d m_atfContainerTransformation = Matrix3d.Identity;
    }
}
