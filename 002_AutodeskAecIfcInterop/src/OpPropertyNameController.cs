/*
 * Maps a requested property name and data type within a property set definition to a property name
 * that is valid and unique there, and caches each answer. GetPropertyNameMapping consults the
 * cache first. Otherwise it converts the name, skips names it has already handed out for that
 * definition, and probes the definition for existing properties, bumping the name until it is free
 * or reusable. Both dictionaries live on the one shared instance and persist across calls until
 * Initialize or Cleanup empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Aec;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpPropertyNameController : ICleanable, IInitializable, IRegistable
    {
        /// <summary>
        /// Dictionary key built from a definition id, a property name and a data type; type pairs
        /// treated as compatible compare equal.
        /// </summary>
        private class CombinedPropertyNameKey
        {
            private ObjectId m_psetDefId;

            private string m_propName;

            private PropertyData.DataType m_dataType;

            public CombinedPropertyNameKey(ObjectId psetDefId, string propName, PropertyData.DataType dataType)
            {
                m_psetDefId = psetDefId;
                m_propName = propName;
                m_dataType = dataType;
            }

            /// <summary>
            /// Ids and names must match exactly. Types match when they are equal or form the
            /// Logical/LogicalString or YesNo/Boolean pair in either order.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                CombinedPropertyNameKey combinedKey = obj as CombinedPropertyNameKey;
                if (combinedKey == null)
                {
                    return false;
                }

                if (this.m_psetDefId == combinedKey.m_psetDefId && this.m_propName == combinedKey.m_propName)
                {
                    if (this.m_dataType == combinedKey.m_dataType)
                    {
                        return true;
                    }
                    else
                    {
                        if (this.m_dataType == PropertyData.DataType.LogicalString && combinedKey.m_dataType == PropertyData.DataType.Logical)
                        {
                            return true;
                        }
                        else if (this.m_dataType == PropertyData.DataType.Logical && combinedKey.m_dataType == PropertyData.DataType.LogicalString)
                        {
                            return true;
                        }
                        else if (this.m_dataType == PropertyData.DataType.YesNo && combinedKey.m_dataType == PropertyData.DataType.Boolean)
                        {
                            return true;
                        }
                        else if (this.m_dataType == PropertyData.DataType.Boolean && combinedKey.m_dataType == PropertyData.DataType.YesNo)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// The data type is left out of the hash so that keys whose types are compatible, and
            /// therefore Equals, still land in the same bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return this.m_psetDefId.GetHashCode() ^ this.m_propName.GetHashCode();
            }
        }

        /// <summary>
        /// Eagerly created singleton; the constructor is private, so GetInstance is the only way to
        /// reach the instance.
        /// </summary>
        private static OpPropertyNameController m_instance = new OpPropertyNameController();

        /// <summary>
        /// Cache of answers, keyed both by requested names and by names found already present in a
        /// definition.
        /// </summary>
        IDictionary<CombinedPropertyNameKey, String> m_propNameDict = new Dictionary<CombinedPropertyNameKey, String>();
        /// <summary>
        /// Names already handed out or found per definition id; they are skipped when choosing a
        /// new candidate.
        /// </summary>
        IDictionary<ObjectId, IList<String>> m_usedPropNameInPSet = new Dictionary<ObjectId, IList<string>>();

        private OpPropertyNameController()
        {

        }

        public static  OpPropertyNameController GetInstance()
        {
            return m_instance;
        }

        public string GetPropertyNameMapping(ObjectId psetDefId, String propName, PropertyData.DataType dataType)
        {
            CombinedPropertyNameKey firstKey = new CombinedPropertyNameKey(psetDefId, propName, dataType);
            // A repeat request, or one with a compatible type, returns the stored name without
            // touching the definition.
            if (m_propNameDict.ContainsKey(firstKey))
            {
                return m_propNameDict[firstKey];
            }
            else
            {
                // Candidate starts from the converted form of the requested name.
                string candidatePropName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), propName);

                // Bump past names already used for this definition.
                if (m_usedPropNameInPSet.ContainsKey(psetDefId))
                {
                    while (m_usedPropNameInPSet[psetDefId].Contains(candidatePropName))
                    {
                        candidatePropName = OpUtils.GetIncrementedName(candidatePropName);
                    }
                }

                PropertyData.DataType dataTypeC;
                bool isTaken;
                // Probe the definition itself for the candidate. An existing property is cached
                // under its own type and marked used before deciding whether it can be reused.
                do
                {
                    isTaken = OpPropertySetUtils.HasPropertyInPSetDefinition(psetDefId, candidatePropName, out dataTypeC);
                    if (isTaken)
                    {
                        CombinedPropertyNameKey secondKey = new CombinedPropertyNameKey(psetDefId, candidatePropName, dataTypeC);
                        if (!m_propNameDict.ContainsKey(secondKey))
                        {
                            m_propNameDict.Add(secondKey, candidatePropName);
                        }
                        if (!m_usedPropNameInPSet.ContainsKey(psetDefId))
                        {
                            m_usedPropNameInPSet.Add(psetDefId, new List<string>());
                        }
                        m_usedPropNameInPSet[psetDefId].Add(candidatePropName);

                        // Reuse happens only when the existing name equals the converted requested
                        // name and its type is compatible. For example, if "Width" exists as Real
                        // and Integer is requested, the keys differ, so the name is incremented
                        // and probed again.
                        if (secondKey.Equals(new CombinedPropertyNameKey(psetDefId, OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), propName), dataType)))
                        {
                            return m_propNameDict[secondKey];
                        }
                        else
                        {
                            candidatePropName = OpUtils.GetIncrementedName(candidatePropName);
                        }
                    }
                } while (isTaken);

                // The final answer is cached under the raw requested name, not the converted one,
                // so the next identical request hits the check above.
                firstKey = new CombinedPropertyNameKey(psetDefId, propName, dataType);
                if (!m_propNameDict.ContainsKey(firstKey))
                {
                    m_propNameDict.Add(firstKey, candidatePropName);
                }
                if (!m_usedPropNameInPSet.ContainsKey(psetDefId))
                {
                    m_usedPropNameInPSet.Add(psetDefId, new List<string>());
                }
                m_usedPropNameInPSet[psetDefId].Add(candidatePropName);
                return m_propNameDict[firstKey];
            }

            
        }

        #region ICleanable, IInitializable and IRegistable methods

        /// <summary>
        /// Registers the singleton with the cleanup controller through both of its registration
        /// calls.
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterOverall(this);
        }

        /// <summary>
        /// Empties both maps, so later requests recompute names from the definitions.
        /// </summary>
        public void Cleanup()
        {
            m_propNameDict.Clear();
            m_usedPropNameInPSet.Clear();
        }

        /// <summary>
        /// Does the same clearing as Cleanup, so each run starts with no cached names.
        /// </summary>
        public void Initialize()
        {
            m_propNameDict.Clear();
            m_usedPropNameInPSet.Clear();
        }

        #endregion
    }
}
