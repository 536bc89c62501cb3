using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Imports property sets into an AutoCAD object: the property set definitions are found or made (applying
    /// to the class of the object, or to its style), completed with the properties they lack, attached to the
    /// object and filled with the values
    /// </summary>
    public class OpPropertySetsImporter
    {
        #region Data Members
        private readonly DBObject m_dbObject;
        private readonly FwPropertySet m_fwPropertySet;
        private readonly IList<OpPropertySet> m_propertySets;
        #endregion

        #region Constructors
        /// <summary>
        /// Imports the property sets of an IFC object
        /// </summary>
        public OpPropertySetsImporter(FwProductBase fwProduct, DBObject dbObject)
        {
            m_dbObject = dbObject;
            m_fwPropertySet = fwProduct == null ? null : fwProduct.PropertySets;
        }

        /// <summary>
        /// Imports the given property sets
        /// </summary>
        public OpPropertySetsImporter(DBObject dbObject, IList<OpPropertySet> propertySets)
        {
            m_dbObject = dbObject;
            m_propertySets = propertySets;
        }
        #endregion

        #region Public Methods
        public void Import(bool isStyle)
        {
            if (m_dbObject == null || m_dbObject.Database == null)
                return;

            IList<OpPropertySet> propertySets = m_propertySets ?? OpPropertySetUtils.ConvertPSet(m_fwPropertySet, isStyle);
            if (propertySets == null)
                return;

            foreach (OpPropertySet propertySet in propertySets)
            {
                if (propertySet == null || propertySet.Count == 0)
                    continue;
                ImportPropertySet(propertySet, isStyle);
            }
        }

        /// <summary>
        /// Fills the attribute property set of an object with the IFC attributes of its node of the ATF cache
        /// </summary>
        public static void ImportProperties(ObjectId idPPsetDef, DBObject aecObject, AecIfcCacheNode cacheNode)
        {
            if (aecObject == null || aecObject.Database == null || cacheNode == null || !OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database db = aecObject.Database;
            string guid = AecIfcCacheUtils.GetAttributeValueOrDefault(cacheNode, AEC_IFC_STR.ATTR_GLOBALID, string.Empty);
            string objectType = AecIfcCacheUtils.GetAttributeValueOrDefault(cacheNode, "ObjectType", string.Empty);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpObjectBase.s_propDefGUID, guid);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpObjectBase.s_propDefName, cacheNode.Name ?? string.Empty);
            OpPropertySetUtils.SetPropertyData(db, aecObject, idPPsetDef, OpObjectBase.s_propDefObjectType, objectType);
        }

        /// <summary>
        /// Attaches to the object a property set of the definition of that name, found or made (applying to the class
        /// of the object, or to its style) and completed with the properties of those names and data types that it lacks
        /// </summary>
        /// <returns>The id of the definition, null where it could not be made</returns>
        public static ObjectId AttachPropertySet(DBObject dbObject, string name, bool isStyle, IEnumerable<KeyValuePair<string, DataType>> properties)
        {
            Database db = dbObject.Database;
            StringCollection filters = new StringCollection();
            filters.Add(dbObject.GetRXClass().Name);
            ObjectId setDefId = OpPropertySetUtils.GetOrCreatePropertySetDef(db, name, filters, isStyle);
            if (!OpUtils.IsValidObjectId(setDefId))
                return ObjectId.Null;

            foreach (KeyValuePair<string, DataType> property in properties)
            {
                DataType dataType;
                if (string.IsNullOrEmpty(property.Key) || OpPropertySetUtils.HasPropertyInPSetDefinition(setDefId, property.Key, out dataType))
                    continue;

                PropertyDefinition propDef = new PropertyDefinition();
                propDef.SetToStandard(db);
                propDef.SubSetDatabaseDefaults(db);
                propDef.Name = property.Key;
                propDef.DataType = property.Value;
                OpPropertySetUtils.CreatePropertyDefinition(db, setDefId, propDef);
            }

            OpPropertySetUtils.CreatePropertySet(db, dbObject, setDefId);
            return setDefId;
        }
        #endregion

        #region Private Methods
        private void ImportPropertySet(OpPropertySet propertySet, bool isStyle)
        {
            Database db = m_dbObject.Database;
            ObjectId setDefId = AttachPropertySet(m_dbObject, propertySet.FingerPrint.Name, isStyle,
                propertySet.Cast<OpPropertySetData>().Select(data => new KeyValuePair<string, DataType>(data.Name, data.DataType)));
            if (!OpUtils.IsValidObjectId(setDefId))
                return;

            foreach (OpPropertySetData data in propertySet)
            {
                if (!string.IsNullOrEmpty(data.Name) && data.Value != null)
                {
                    OpPropertySetUtils.SetPropertyData(db, m_dbObject, setDefId, data.Name, data.Value);
                }
            }
        }
        #endregion
    }
}
