using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Filtering properties of specific databse entity.
    /// </summary>
    internal class OpPropertyExportFilter : ICleanable, IInitializable, IRegistable
    {
        #region Data Members
        private static OpPropertyExportFilter m_instance = new OpPropertyExportFilter();
        private IDictionary<OpPropertyExportFilterKey, bool> m_filter = new Dictionary<OpPropertyExportFilterKey, bool>();

        /// <summary>
        /// This member keeps track of a list of RX class names for a given Key. This is useful for
        /// removing already existing keys.
        /// </summary>
        private IDictionary<OpPropertyExportFilterKey, IList<string>> m_rxClassesUsedInFilter =
            new Dictionary<OpPropertyExportFilterKey, IList<string>>();
        #endregion

        #region Private Logic
        private OpPropertyExportFilter()
        {
        }

        private class OpPropertyExportFilterKey
        {
            private string m_RXClassName;
            private Autodesk.AutoCAD.DatabaseServices.ObjectId m_propSetDefId;
            private string m_propName;

            public OpPropertyExportFilterKey(string rxClassName, Autodesk.AutoCAD.DatabaseServices.ObjectId propertySetDefinitionId, string propertyName)
            {
                this.m_RXClassName = String.IsNullOrEmpty(rxClassName) ? String.Empty : rxClassName;
                this.m_propSetDefId = propertySetDefinitionId;
                this.m_propName = String.IsNullOrEmpty(propertyName) ? String.Empty : propertyName;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                OpPropertyExportFilterKey key = obj as OpPropertyExportFilterKey;

                if (key == null)
                    return false;

                // Make sure all class variables match
                if (this.m_RXClassName == key.m_RXClassName
                    && this.m_propSetDefId == key.m_propSetDefId
                    && this.m_propName == key.m_propName)
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                return this.m_RXClassName.GetHashCode() ^ this.m_propSetDefId.GetHashCode() ^ this.m_propName.GetHashCode();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the single global instance of this class.
        /// </summary>
        /// <returns></returns>
        public static OpPropertyExportFilter GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Excludes the <see cref="Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition"/> from export
        /// for the given <see cref="Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition"/> and RX class.
        /// </summary>
        /// <param name="rxClassName">The rx class name to exclude the property from. Pass an empty string to exclude for entire project.</param>
        /// <param name="propertySetDefinitionId">The define ID of the property set for filtering.</param>
        /// <param name="propertyName">The property name to filter.</param>
        public void ExcludePropertyFromExport(string rxClassName, Autodesk.AutoCAD.DatabaseServices.ObjectId propertySetDefinitionId, string propertyName)
        {
            // Passing true, this need to excluded.
            UpdateFilter(rxClassName, propertySetDefinitionId, propertyName, true);
        }

        /// <summary>
        /// Includes the <see cref="Autodesk.Aec.PropertyData.DatabaseServices.PropertyDefinition"/> in export
        /// for the given <see cref="Autodesk.Aec.PropertyData.DatabaseServices.PropertySetDefinition"/> and RX class.
        /// </summary>
        /// <param name="rxClassName">The rx class name to include the property for. Pass an empty string to include for entire project.</param>
        /// <param name="propertySetDefinitionId">The define ID of the property set for filtering.</param>
        /// <param name="propertyName">The property name to filter.</param>
        public void IncludePropertyInExport(string rxClassName, Autodesk.AutoCAD.DatabaseServices.ObjectId propertySetDefinitionId, string propertyName)
        {
            // Passing false, this need to included.
            UpdateFilter(rxClassName, propertySetDefinitionId, propertyName, false);
        }

        /// <summary>
        /// Checks whether the PropertyDefinition is excluded from export or not for the given PropertySetDefinition and 
        /// database entity RXClass.
        /// </summary>
        /// <param name="rxClassName">The rx class name to check with.</param>
        /// <param name="propertySetDefinitionId">The define ID of the property set for filtering.</param>
        /// <param name="propertyName">The property name to check with.</param>
        public bool IsPropertyExcludedFromExport(string rxClassName, Autodesk.AutoCAD.DatabaseServices.ObjectId propertySetDefinitionId, string propertyName)
        {
            // Check the filter with a valid RX class name
            OpPropertyExportFilterKey key = new OpPropertyExportFilterKey(rxClassName, propertySetDefinitionId, propertyName);

            // Check the filter entry with an empty RX class name
            OpPropertyExportFilterKey emptyRxKey = new OpPropertyExportFilterKey(string.Empty, propertySetDefinitionId, propertyName);

            if (m_filter.ContainsKey(key))
                return m_filter[key];
            else if (m_filter.ContainsKey(emptyRxKey))
                return m_filter[emptyRxKey];
            else
                return false;
        }
        #endregion

        #region Private Methods
        private void UpdateFilter(string rxClassName, Autodesk.AutoCAD.DatabaseServices.ObjectId psetDefId, 
            string propName, bool isExclude)
        {
            if (String.IsNullOrEmpty(rxClassName))
            {
                // Remove all keys containing this psetDefId and propName and also having a valid rxClassName
                OpPropertyExportFilterKey key = new OpPropertyExportFilterKey(string.Empty, psetDefId, propName);

                if (m_rxClassesUsedInFilter.ContainsKey(key))
                {
                    foreach (string name in m_rxClassesUsedInFilter[key])
                    {
                        OpPropertyExportFilterKey rxKey = new OpPropertyExportFilterKey(name, psetDefId, propName);

                        if (m_filter.ContainsKey(rxKey))
                        {
                            m_filter.Remove(rxKey);
                        }
                    }

                    m_rxClassesUsedInFilter.Remove(key);
                }

                // Put the new value in m_rxClassesUsedInFilter
                IList<string> rxClasses = new List<string>();
                rxClasses.Add(string.Empty);
                m_rxClassesUsedInFilter.Add(key, rxClasses);

                // Add the new value in m_filter
                OpPropertyExportFilterKey newKey = new OpPropertyExportFilterKey(string.Empty, psetDefId, propName);
                m_filter.Add(newKey, isExclude);
            }
            else
            {
                OpPropertyExportFilterKey key = new OpPropertyExportFilterKey(rxClassName, psetDefId, propName);

                // Update value if key exists
                if (m_filter.ContainsKey(key))
                {
                    m_filter[key] = isExclude;
                }
                else
                {
                    m_filter.Add(key, isExclude);

                    // This RX class name is required in order to support real time export to IFC.
                    OpPropertyExportFilterKey emptyStringKey = new OpPropertyExportFilterKey(string.Empty, psetDefId, propName);

                    IList<string> rxClasses = null;
                    if (m_rxClassesUsedInFilter.ContainsKey(emptyStringKey))
                    {
                        rxClasses = m_rxClassesUsedInFilter[emptyStringKey];
                        m_rxClassesUsedInFilter.Remove(emptyStringKey);
                    }
                    else
                    {
                        rxClasses = new List<string>();
                    }

                    rxClasses.Add(rxClassName);
                    m_rxClassesUsedInFilter.Add(emptyStringKey, rxClasses);
                }
            }
        }
        #endregion

        #region IRegistable
        /// <summary>
        /// see <see cref="IRegistable"/> for more details
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
        #endregion

        #region ICleanable
        /// <summary>
        /// see <see cref="ICleanable"/> for more details
        /// </summary>
        public void Cleanup()
        {
            m_filter.Clear();
        }
        #endregion

        #region IInitializable
        /// <summary>
        /// see <see cref="IInitializable"/> for more details
        /// </summary>
        public void Initialize()
        {
            m_filter.Clear();
        }
        #endregion
    }
}
