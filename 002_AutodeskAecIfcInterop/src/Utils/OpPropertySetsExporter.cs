/*
 * Copies the property data of one AutoCAD object onto its framework object. Export opens one
 * transaction on the object's database and passes two id lists through ExportPropertySets: first
 * the sets attached to the object, then the sets reached through its style. A set name already
 * present in the framework object's dictionary is skipped, so a set met first keeps its name. Each
 * remaining property definition passes the export filter, keyed by the object's RX class name, and
 * is then turned into a single value property by CreateProperty.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Exports the property sets of an AutoCAD object into the property sets of its framework object: the
    /// sets attached to the object, then those of its style (a set of the object wins over the style's set of
    /// the same name). Properties excluded by OpPropertyExportFilter are left out, and the names get
    /// their IFC spelling back (OpPropertySetProcessorUtils).
    /// </summary>
    public class OpPropertySetsExporter
    {
        #region Data Members
        /// <summary>
        /// Both are fixed at construction: the object whose sets are read and the framework object
        /// that receives them.
        /// </summary>
        private readonly DBObject m_dbObject;
        private readonly FwObjectBase m_fwObject;
        #endregion

        #region Constructors
        public OpPropertySetsExporter(DBObject dbObject, FwObjectBase fwObject)
        {
            m_dbObject = dbObject;
            m_fwObject = fwObject;
        }
        #endregion

        #region Public Methods
        public void Export()
        {
            // Without either object, or without an owning database to open a transaction on,
            // Export does nothing.
            if (m_dbObject == null || m_fwObject == null || m_dbObject.Database == null)
                return;

            // Only AutoCAD runtime exceptions are caught and logged; the transaction is then
            // disposed without a commit, but sets already added to the framework object stay
            // there.
            try
            {
                TransactionManager tm = m_dbObject.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    // The filter is keyed by the RX class name, not the .NET type, so it is read
                    // once and used for both passes.
                    string sRxClassName = m_dbObject.GetRXClass().Name;
                    ExportPropertySets(tm, PropertyDataServices.GetPropertySets(m_dbObject), sRxClassName);

                    // The object's own sets are passed before the style's, so the name check in
                    // ExportPropertySets drops a style set whose name is already taken.
                    ObjectIdCollection styleSetIds;
                    OpPropertySetUtils.GetPropertySetsFromStyle(m_dbObject, out styleSetIds);
                    ExportPropertySets(tm, styleSetIds, sRxClassName);
                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }
        #endregion

        #region Private Methods
        private void ExportPropertySets(TransactionManager tm, ObjectIdCollection setIds, string sRxClassName)
        {
            // A null collection from either source means there is nothing to export.
            if (setIds == null)
                return;

            foreach (ObjectId setId in setIds)
            {
                // An id that doesn't open as a PropertySet is skipped.
                PropertySet set = tm.GetObject(setId, OpenMode.ForRead) as PropertySet;
                if (set == null)
                    continue;
                string sPsetName = set.PropertySetDefinitionName;
                PropertySetDefinition setDef = tm.GetObject(set.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                // Without a name there is no dictionary key, and without the definition the
                // properties can't be walked.
                if (string.IsNullOrEmpty(sPsetName) || setDef == null)
                    continue;
                // A name that is already present, whether from an earlier set or from before
                // Export was called, keeps its existing entry.
                if (m_fwObject.PropertySets != null && m_fwObject.PropertySets.PropertyDictionary.ContainsKey(sPsetName))
                    continue;

                IList<FwProperty> propList = new List<FwProperty>();
                foreach (PropertyDefinition propDef in setDef.Definitions)
                {
                    // The filter decides by RX class, definition id and property name; each value
                    // is then fetched by name through its id in this set.
                    if (OpPropertyExportFilter.GetInstance().IsPropertyExcludedFromExport(sRxClassName, set.PropertySetDefinition, propDef.Name))
                        continue;
                    FwProperty property = CreateProperty(propDef.Name, set.GetAt(set.PropertyNameToId(propDef.Name)));
                    if (property == null)
                        continue;
                    // PostProcess receives the property by reference, so the instance that is
                    // added is whatever PostProcess leaves there.
                    OpPropertySetProcessorUtils.PostProcess(ref property);
                    propList.Add(property);
                }

                // If every property was filtered out or had no value, the set adds no entry, and
                // the container is not created for it.
                if (propList.Count == 0)
                    continue;
                if (m_fwObject.PropertySets == null)
                    m_fwObject.PropertySets = new FwPropertySet();
                m_fwObject.PropertySets.AddList(ref sPsetName, propList);
            }
        }

        /// <summary>
        /// The framework's single value property of a property value: a boolean, an integer, a real or else a label.
        /// </summary>
        private static FwProperty CreateProperty(string sPropertyName, object value)
        {
            // A null result tells the caller to leave the property out.
            if (string.IsNullOrEmpty(sPropertyName) || value == null)
                return null;

            FwValue fwValue;
            // bool is tested first. double and float become IfcReal and int, short and long become
            // IfcInteger; a long of 42 is stored as the int 42, while a long outside the int range
            // makes Convert.ToInt32 throw an OverflowException.
            if (value is bool)
            {
                fwValue = new FwValue(FwValue.enumSimpleValue.BOOLEAN, (bool)value);
            }
            else if (value is int || value is short || value is long || value is double || value is float)
            {
                FwValue.SingleValue singleValue = new FwValue.SingleValue();
                singleValue.m_objvaluetype = value is double || value is float ? enumValueType.IfcReal : enumValueType.IfcInteger;
                singleValue.m_objvalue = new object[] { value is double || value is float ? System.Convert.ToDouble(value) : (object)System.Convert.ToInt32(value) };
                fwValue = new FwValue(singleValue);
            }
            else
            {
                // Strings and every other type, such as decimal or byte, are written as a label of
                // their ToString text.
                string sValue = value.ToString();
                fwValue = new FwValue(FwValue.enumSimpleValue.LABEL, ref sValue);
            }

            FwPropertySingleValue property = new FwPropertySingleValue(ref sPropertyName);
            property.Value = fwValue;
            return property;
        }
        #endregion
    }
}
