/*
 * Maps eight IFC quantity kinds to name strings held in the AecIfcDNTResource resource class and
 * finds those names inside property names. One instance is created when the type is initialised
 * and returned by GetInstance. GetPropertyName checks its dictionary first, then resolves the name
 * through a switch and caches non-empty results. IsTaggedWithIfcPhysicalSimpleQuantity and
 * LastIndexOfPhysicalSimpleQuantityTag test only the six simple quantity names (area, count,
 * length, time, volume and weight), ignoring letter case.
 */
using System;
using System.Collections.Generic;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpSpecialProperty
    {
        public static readonly String s_PsetADTPrefix = "Pset_ADT:";
        /// <summary>
        /// Values run consecutively from 0 (kIfcElementQuantity) to 7 (kIfcMethodOfMeasurement).
        /// </summary>
        public enum enumProperty
        {
            kIfcElementQuantity = 0,
            kIfcQuantityArea,
            kIfcQuantityCount,
            kIfcQuantityLength,
            kIfcQuantityTime,
            kIfcQuantityVolume,
            kIfcQuantityWeight,
            kIfcMethodOfMeasurement
        }

        /// <summary>
        /// Each named member maps to one resource string. Any other value, such as (enumProperty)8,
        /// falls to the default branch and gives an empty string.
        /// </summary>
        private String GetPropertyResourceName(enumProperty enProp)
        {
            switch (enProp)
            {
                case enumProperty.kIfcElementQuantity:
                    {
                        return AecIfcDNTResource.IFC_ELEMENT_QUANTITY;
                    }
                case enumProperty.kIfcQuantityArea:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_AREA;
                    }
                case enumProperty.kIfcQuantityCount:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_COUNT;
                    }
                case enumProperty.kIfcQuantityLength:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_LENGTH;
                    }
                case enumProperty.kIfcQuantityTime:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_TIME;
                    }
                case enumProperty.kIfcQuantityVolume:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_VOLUME;
                    }
                case enumProperty.kIfcQuantityWeight:
                    {
                        return AecIfcDNTResource.IFC_QUANTITY_WEIGHT;
                    }
                case enumProperty.kIfcMethodOfMeasurement:
                    {
                        return AecIfcDNTResource.IFC_METHOD_OF_MEASUREMENT;
                    }
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Entries are only ever added, never removed or replaced, so each kind is resolved from
        /// the resource at most once after a successful lookup.
        /// </summary>
        private Dictionary<enumProperty, String> m_propertyNameDict;

        /// <summary>
        /// The field initializer creates the instance during type initialisation, so the null check
        /// in GetInstance finds it already set.
        /// </summary>
        private static OpSpecialProperty m_instance = new OpSpecialProperty();
        public static OpSpecialProperty GetInstance()
        {
            if (m_instance == null)
                m_instance = new OpSpecialProperty();

            return m_instance;
        }

        private OpSpecialProperty()
        {
            m_propertyNameDict = new Dictionary<enumProperty, string>();
        }

        /// <summary>
        /// The first call for a kind reads the resource and caches the result, and later calls
        /// return the cached string. An empty or null resource value is returned as empty and not
        /// cached, so it is looked up again next time. If anything throws, including Add on a key
        /// already present, the exception is logged and empty is returned.
        /// </summary>
        public String GetPropertyName(enumProperty enProp)
        {
            try
            {
                String propName = String.Empty;

                if (m_propertyNameDict.TryGetValue(enProp, out propName))
                    return propName;

                propName = GetPropertyResourceName(enProp);

                if (String.IsNullOrEmpty(propName))
                    return String.Empty;

                m_propertyNameDict.Add(enProp, propName);

                return propName;
            }
            catch(Exception ex)
            {
                AppLogger.LogException(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Matches only at the end of the name, ignoring letter case, and only for the six simple
        /// quantity names. Element quantity and method of measurement are not checked. Null or
        /// empty input returns false.
        /// </summary>
        public Boolean IsTaggedWithIfcPhysicalSimpleQuantity(String sPropertyName)
        {
            if (String.IsNullOrEmpty(sPropertyName))
                return false;

            if (sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_AREA, StringComparison.OrdinalIgnoreCase) ||
                sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_COUNT, StringComparison.OrdinalIgnoreCase) ||
                sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_LENGTH, StringComparison.OrdinalIgnoreCase) ||
                sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_TIME, StringComparison.OrdinalIgnoreCase) ||
                sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_VOLUME, StringComparison.OrdinalIgnoreCase) ||
                sPropertyName.EndsWith(AecIfcDNTResource.IFC_QUANTITY_WEIGHT, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Same search as the overload below, with the matched quantity kind discarded.
        /// </summary>
        public Int32 LastIndexOfPhysicalSimpleQuantityTag(String sPropertyName)
        {
            enumPhysicalSimpleQuantityType enQtyType = 
                enumPhysicalSimpleQuantityType.kIfcQuantityUndefined;

            return LastIndexOfPhysicalSimpleQuantityTag( sPropertyName,
                                                         out enQtyType);
        }

        /// <summary>
        /// Unlike IsTaggedWithIfcPhysicalSimpleQuantity, a match may occur anywhere in the name.
        /// Kinds are tried in a fixed order: area, count, length, time, volume, weight. The first
        /// kind found anywhere wins, and its last occurrence is returned. So a name containing both
        /// the count and the area strings returns the area index even if count appears later. Null,
        /// empty or unmatched input returns -1 with enQtyType left Undefined.
        /// </summary>
        public Int32 LastIndexOfPhysicalSimpleQuantityTag(  String sPropertyName,
                                                            out enumPhysicalSimpleQuantityType enQtyType)
        {
            enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityUndefined;

            if (String.IsNullOrEmpty(sPropertyName))
                return -1;

            int iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_AREA, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityArea;
                return iIndex;
            }
            iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_COUNT, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityCount;
                return iIndex;
            }
            iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_LENGTH, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityLength;
                return iIndex;
            }
            iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_TIME, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityTime;
                return iIndex;
            }

            iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_VOLUME, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityVolume;
                return iIndex;
            }
            iIndex = sPropertyName.LastIndexOf(AecIfcDNTResource.IFC_QUANTITY_WEIGHT, StringComparison.OrdinalIgnoreCase);
            if (iIndex >= 0)
            {
                enQtyType = enumPhysicalSimpleQuantityType.kIfcQuantityWeight;
                return iIndex;
            }

            return -1;
        }
    }
}
