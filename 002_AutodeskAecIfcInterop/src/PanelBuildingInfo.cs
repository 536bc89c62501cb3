/*
 * Holds three groups of building property-set values as plain typed fields and converts them to
 * and from lists of framework properties (FwProperty). Each class's SetPropList walks an incoming
 * list, matches property names case-insensitively against AecIfcDNTResource strings, and copies
 * the matching values into its fields. GetPropList builds a new list from those fields in a fixed
 * order. PPsetBuildingUse also flattens list properties into semicolon-separated text and bounded
 * properties into bracketed text, and parses that text back when it builds its list. Callers can
 * load a class with SetPropList, edit it through its properties, and read the result with
 * GetPropList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Carries twelve building-use values. The string fields start empty, so GetPropList leaves
    /// their properties valueless until something sets them. The two vacancy rates start at 0.0 and
    /// are always written out.
    /// </summary>
    [TypeConverter(typeof(ObjectConverter))]
    public class PPsetBuildingUse
    {
        private string sMarketCategory = "";
        private string sMarketSubCategory = "";
        private string sPlanningControlStatus = "";
        private string sNarrativeText = "";
        /// <summary>
        /// Filled by SetPropList only when the incoming value converts to a double, so a failed
        /// conversion keeps the earlier number.
        /// </summary>
        private double dVacancyRateNow;
        private string sTenureModesNow = "";
        /// <summary>
        /// Holds the "item;item;" text made by MergeListValue. GetPropList splits it back on ';'.
        /// </summary>
        private string sMarketSubCategoriesNow = "";
        /// <summary>
        /// Holds bracketed bound text such as "[1200,800]". ExtractBoundValue parses it back into
        /// upper and lower values.
        /// </summary>
        private string sRentalRatesNow = "";
        private double dVancancyRateFuture;
        private string sTenureModesFuture = "";
        private string sMarketSubCategoriesFuture = "";
        private string sRentalRatesFuture = "";
        // Category 
        public string MarketCategory
        {
            set
            {
                sMarketCategory = value;
            }
            get
            {
                return sMarketCategory;
            }
        }
        public string MarketSubCategory
        {
            set
            {
                sMarketSubCategory = value;
            }
            get
            {
                return sMarketSubCategory;
            }
        }
        public string PlanningControlStatus
        {
            set
            {
                sPlanningControlStatus = value;
            }
            get
            {
                return sPlanningControlStatus;
            }
        }
        public string NarrativeText
        {
            set
            {
                sNarrativeText = value;
            }
            get
            {
                return sNarrativeText;
            }
        }
        // now
        public double VacancyRateInCategoryNow
        {
            set
            {
                dVacancyRateNow = value;
            }
            get
            {
                return dVacancyRateNow;
            }
        }
        public string TenureModesAvailableNow
        {
            set
            {
                sTenureModesNow = value;
            }
            get
            {
                return sTenureModesNow;
            }
        }
        public string MarketSubCategoriesAvailableNow
        {
            set
            {
                sMarketSubCategoriesNow = value;
            }
            get
            {
                return sMarketSubCategoriesNow;
            }
        }
        public string RentalRatesInCategoryNow
        {
            set
            {
                sRentalRatesNow = value;
            }
            get
            {
                return sRentalRatesNow;
            }
        }
        // future
        public double VacancyRateInCategoryFuture
        {
            set
            {
                dVancancyRateFuture = value;
            }
            get
            {
                return dVancancyRateFuture;
            }
        }
        public string TenureModesAvailableFuture
        {
            set
            {
                sTenureModesFuture = value;
            }
            get
            {
                return sTenureModesFuture;
            }
        }
        public string MarketSubCategoriesAvailableFuture
        {
            set
            {
                sMarketSubCategoriesFuture = value;
            }
            get
            {
                return sMarketSubCategoriesFuture;
            }
        }
        public string RentalRatesInCategoryFuture
        {
            set
            {
                sRentalRatesFuture = value;
            }
            get
            {
                return sRentalRatesFuture;
            }
        }

        /// <summary>
        /// Flattens a list property into one string by appending each non-null item's text and then
        /// ";". For example, items "Lease" and "Sale" give "Lease;Sale;". The trailing separator
        /// does no harm, because ExtractListValue drops empty pieces when splitting. Returns empty
        /// when the property is not a list property or the list has no items. The ref parameter is
        /// only read.
        /// </summary>
        private string MergeListValue(ref FwProperty prop)
        {
            FwPropertyListValue newprop = prop as FwPropertyListValue;
            if (newprop == null)
                return string.Empty;

            string sValue = string.Empty;

            IList<FwValue> valueList = newprop.Value;
            int iCount = valueList.Count;
            if (iCount <= 0)
                return string.Empty;

            for (int i = 0; i < iCount; i++)
            {
                FwValue val = valueList[i];
                // Null items are skipped entirely, so they leave no empty slot in the joined text.
                if (val == null)
                    continue;

                string stemp = OpUtils.GetStringFromFwValue(val);
                sValue += stemp;
                sValue += ";";
            }

            return sValue;
        }
        /// <summary>
        /// Renders a bounded property as bracketed text whose shape depends on the active schema:
        /// "[upper,lower]" under 2xx, and "[upper,lower,setpoint]" under 4xx. Numbers use the
        /// invariant culture, so the decimal point is always '.'. A component that is missing or
        /// not numeric becomes an empty slot. For example, upper 1200 with no lower gives "[1200,]"
        /// under 2xx.
        /// </summary>
        private string MergeBoundValue(ref FwProperty prop)
        {
            FwPropertyBoundedValue newprop = prop as FwPropertyBoundedValue;
            if (newprop == null)
                return string.Empty;

            string sValue = string.Empty;

            FwValue valUpper = newprop.UpperValue;
            FwValue valLower = newprop.LowerValue;
            FwValue valSetPoint = newprop.SetPointValue;

            // With no bound at all the result is empty rather than "[,]", so the field reads as
            // unset.
            if (null == valUpper && null == valLower && null == valSetPoint)
                return string.Empty;

            double dVal = 0.0;
            string sUpper = string.Empty;
            // GetValue reports success, and only then is the number formatted. Otherwise sUpper
            // stays empty.
            if (valUpper != null && valUpper.GetValue(ref dVal))
                sUpper = dVal.ToString(CultureInfo.InvariantCulture);

            double dLow = 0.0;
            string sLower = string.Empty;
            if (valLower != null && valLower.GetValue(ref dLow))
                sLower = dLow.ToString(CultureInfo.InvariantCulture);

            double dSetPoint = 0.0;
            string sSetPoint = string.Empty;
            if (valSetPoint != null && valSetPoint.GetValue(ref dSetPoint))
                sSetPoint = dSetPoint.ToString(CultureInfo.InvariantCulture);

            // When neither schema check holds, sValue stays empty and the bound is effectively
            // dropped.
            if (OpUtils.IsSchema2xx())
            {
                sValue += "[";
                sValue += sUpper;
                sValue += ",";
                sValue += sLower;
                sValue += "]";
            }
            else if (OpUtils.IsSchema4xx())
            {
                sValue += "[";
                sValue += sUpper;
                sValue += ",";
                sValue += sLower;
                sValue += ",";
                sValue += sSetPoint;
                sValue += "]";
            }
                
            return sValue;
        }
        /// <summary>
        /// Parses bracket text from MergeBoundValue back into a bounded property with REAL upper
        /// and lower values. For "[1200.5, 800]", sfirst is "1200.5" and ssecond is "800". For the
        /// 4xx shape "[1,2,3]", only "1" and "2" are used and the set point is not restored. A
        /// string without both brackets or without a comma yields a named property with no bounds.
        /// </summary>
        private FwPropertyBoundedValue ExtractBoundValue(ref string propName, ref string propString)
        {
            FwPropertyBoundedValue newprop = new FwPropertyBoundedValue(ref propName);
            // Trimming first lets leading or trailing spaces pass the bracket check.
            string s = propString.Trim();
            if (s.StartsWith("[", StringComparison.Ordinal) && s.EndsWith("]", StringComparison.Ordinal))
            {
                // TrimStart and TrimEnd remove every leading '[' and trailing ']', not just one of
                // each.
                s = s.TrimStart('[');
                s = s.TrimEnd(']');
                int index = s.IndexOf(',');
                if (index >= 0)
                {
                    string sfirst = s.Substring(0, index);
                    sfirst = sfirst.Trim();
                    // The part after the first comma is split again and only its first field is
                    // kept, which discards any set point.
                    string ssecond = s.Substring(index + 1, s.Length - index - 1).Split(',')[0];
                    ssecond = ssecond.Trim();
                    double upper = 0.0;
                    double lower = 0.0;
                    // A failed parse leaves that bound unset instead of writing zero. For example,
                    // "[,800]" sets only the lower value.
                    if (double.TryParse(sfirst, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out upper))
                    {
                        FwValue.SingleValue _UpperValue = new FwValue.SingleValue();                        
                        _UpperValue.m_objvaluetype = enumValueType.REAL;
                        _UpperValue.m_objvalue = new object[] { upper };
                        newprop.UpperValue = new FwValue(_UpperValue);
                    }
                    if (double.TryParse(ssecond, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out lower))
                    {
                        FwValue.SingleValue _value = new FwValue.SingleValue();                        
                        _value.m_objvaluetype = enumValueType.REAL;
                        _value.m_objvalue = new object[] { lower };
                        newprop.LowerValue = new FwValue(_value);
                    }
                }
            }
            return newprop;
        }

        /// <summary>
        /// Rebuilds a list property from text by splitting on ';' and wrapping each non-empty piece
        /// as a string value. For example, "a;;b;" yields the two items "a" and "b". Pieces are not
        /// trimmed, so " b" keeps its space.
        /// </summary>
        private FwPropertyListValue ExtractListValue(ref string propName, ref string propString)
        {
            FwPropertyListValue newprop = new FwPropertyListValue(ref propName);
            string[] items = propString.Split(new char[] { ';' });
            if (items.Length > 0)
            {
                foreach (string item in items)
                {
                    FwValue val = null;
                    if (!string.IsNullOrEmpty(item))
                    {
                        string temp = item;
                        val = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref temp);
                        newprop.Value.Add(val);
                    }

                }
            }
            return newprop;
        }
        /// <summary>
        /// Copies known properties from the list into the fields. There is one branch per resource
        /// name, compared case-insensitively, and names that match no branch are ignored. A field
        /// whose name does not appear keeps its current value. String and rate branches change a
        /// field only when the property is a single value with a usable value. The list and bounded
        /// branches assign the helper's result directly, so a property of the wrong kind sets that
        /// field to empty.
        /// </summary>
        public void SetPropList(ref IList<FwProperty> propList)
        {
            if (propList == null)
                return;

            for(int i=0; i<propList.Count; i++)
            {
                FwProperty fw = propList[i];
                if(string.Compare(fw.Name, AecIfcDNTResource.MarketCategory, StringComparison.OrdinalIgnoreCase)==0)
                {
                    // If the cast fails or the value is null, the field stays untouched, unlike
                    // the list and bounded branches below.
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            string sVal = OpUtils.GetStringFromFwValue(val);
                            sMarketCategory = sVal;
                        }

                    }
                    
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.MarketSubCategory, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            string sVal = OpUtils.GetStringFromFwValue(val);
                            sMarketSubCategory = sVal;
                        }

                    }
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.PlanningControlStatus, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            string sVal = OpUtils.GetStringFromFwValue(val);
                            sPlanningControlStatus = sVal;
                        }

                    }
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.NarrativeText, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            string sVal = OpUtils.GetStringFromFwValue(val);
                            sNarrativeText = sVal;
                        }

                    }
                }

                
                else if (string.Compare(fw.Name, AecIfcDNTResource.VacancyRateInCategoryNow, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            double dVal = 0.0;
                            // A value that does not convert to double keeps the previous rate.
                            if (val.GetValue(ref dVal))
                                dVacancyRateNow = dVal;
                        }

                    }
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.TenureModesAvailableNow, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // MergeListValue returns empty for a non-list property, so the field is
                    // cleared rather than left alone.
                    sTenureModesNow = MergeListValue(ref fw);
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.MarketSubCategoriesAvailableNow, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sMarketSubCategoriesNow = MergeListValue(ref fw);
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.RentalRatesInCategoryNow, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Stored as bracket text whose shape follows the schema in use when the list
                    // was read.
                    sRentalRatesNow = MergeBoundValue(ref fw);
                }


                else if (string.Compare(fw.Name, AecIfcDNTResource.VacancyRateInCategoryFuture, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FwPropertySingleValue prop = fw as FwPropertySingleValue;
                    if (prop != null)
                    {
                        FwValue val = prop.Value;
                        if (val != null)
                        {
                            double dVal = 0.0;
                            if (val.GetValue(ref dVal))
                                dVancancyRateFuture = dVal;
                        }

                    }
                    
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.TenureModesAvailableFuture, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sTenureModesFuture = MergeListValue(ref fw);
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.MarketSubCategoriesAvailableFuture, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sMarketSubCategoriesFuture = MergeListValue(ref fw);
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.RentalRatesInCategoryFuture, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sRentalRatesFuture = MergeBoundValue(ref fw);
                }

                
            }

        }

        /// <summary>
        /// Builds a new property list in a fixed order from the current fields. The four text
        /// properties are always added but get a value only when their field is non-empty. The
        /// vacancy rates are always added, including 0. List properties are added only if splitting
        /// yields at least one item. Rental-rate bounded properties are always added, even with no
        /// bounds.
        /// </summary>
        public IList<FwProperty> GetPropList()
        {
            IList<FwProperty> retList = new List<FwProperty>();

            // category
            FwPropertySingleValue fwSingle = null;
            FwPropertyListValue fwListVal = null;
            FwPropertyBoundedValue fwBounded = null;
            
            string name = string.Empty;
            name = AecIfcDNTResource.MarketCategory;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sMarketCategory))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sMarketCategory);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.MarketSubCategory;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sMarketSubCategory))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sMarketSubCategory);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.PlanningControlStatus;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sPlanningControlStatus))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sPlanningControlStatus);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.NarrativeText;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sNarrativeText))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_TEXT, ref sNarrativeText);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.VacancyRateInCategoryNow;
            FwValue.SingleValue _single = new FwValue.SingleValue();
            // The vacancy rate goes out as a COUNTERREAL value holding the boxed double.
            _single.m_objvaluetype = enumValueType.COUNTERREAL;
            _single.m_objvalue = new object[] { dVacancyRateNow };
            fwSingle = new FwPropertySingleValue(ref name);
            fwSingle.Value = new FwValue(_single);
            retList.Add(fwSingle);
            
            name = AecIfcDNTResource.TenureModesAvailableNow;
            fwListVal = ExtractListValue(ref name, ref sTenureModesNow);
            // An empty or all-separator string produces no items, so the property is left out
            // instead of being sent as an empty list.
            if (fwListVal.Value.Count > 0)
                retList.Add(fwListVal);

            name = AecIfcDNTResource.MarketSubCategoriesAvailableNow;
            fwListVal = ExtractListValue(ref name, ref sMarketSubCategoriesNow);
            if (fwListVal.Value.Count > 0)
                retList.Add(fwListVal);

            name = AecIfcDNTResource.RentalRatesInCategoryNow;
            // Parses the "[upper,lower]" text stored by SetPropList or set through
            // RentalRatesInCategoryNow.
            fwBounded = ExtractBoundValue(ref name, ref sRentalRatesNow);
            // Added unconditionally, so unparsable or empty text still yields the property, just
            // without upper or lower values.
            retList.Add(fwBounded);

            name = AecIfcDNTResource.VacancyRateInCategoryFuture;
            // Uses a separate SingleValue object so the future rate does not share the instance
            // already wrapped for the current rate.
            FwValue.SingleValue _single2 = new FwValue.SingleValue();
            _single2.m_objvaluetype = enumValueType.COUNTERREAL;
            _single2.m_objvalue = new object[] { dVancancyRateFuture };
            fwSingle = new FwPropertySingleValue(ref name);
            fwSingle.Value = new FwValue(_single2);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.TenureModesAvailableFuture;
            fwListVal = ExtractListValue(ref name, ref sTenureModesFuture);
            if (fwListVal.Value.Count > 0)
                retList.Add(fwListVal);

            name = AecIfcDNTResource.MarketSubCategoriesAvailableFuture;
            fwListVal = ExtractListValue(ref name, ref sMarketSubCategoriesFuture);
            if (fwListVal.Value.Count > 0)
                retList.Add(fwListVal);
            
            name = AecIfcDNTResource.RentalRatesInCategoryFuture;
            fwBounded = ExtractBoundValue(ref name, ref sRentalRatesFuture);
            retList.Add(fwBounded);

            return retList;
        }
    }

    /// <summary>
    /// Carries only the four category and narrative strings, read and written under the same
    /// resource names and value types as the matching part of PPsetBuildingUse.
    /// </summary>
    [TypeConverter(typeof(ObjectConverter))]
    public class PPsetBuildingUseAdjacent
    {
        /// <summary>
        /// Starts empty, so GetPropList emits the property without a value until it is set.
        /// </summary>
        private string sMarketCategory = "";
        private string sMarketSubCategory = "";
        private string sPlanningControlStatus = "";
        private string sNarrativeText = "";
        // Category 
        public string MarketCategory
        {
            set
            {
                sMarketCategory = value;
            }
            get
            {
                return sMarketCategory;
            }
        }
        public string MarketSubCategory
        {
            set
            {
                sMarketSubCategory = value;
            }
            get
            {
                return sMarketSubCategory;
            }
        }
        public string PlanningControlStatus
        {
            set
            {
                sPlanningControlStatus = value;
            }
            get
            {
                return sPlanningControlStatus;
            }
        }
        public string NarrativeText
        {
            set
            {
                sNarrativeText = value;
            }
            get
            {
                return sNarrativeText;
            }
        }

        /// <summary>
        /// Filters each entry before matching names: null entries, properties that are not single
        /// values, and null values are all skipped. A field therefore changes only when a real
        /// value arrives, and unknown names are ignored.
        /// </summary>
        public void SetPropList(ref IList<FwProperty> propList)
        {
            if (propList == null)
                return;

            for (int i = 0; i < propList.Count; i++)
            {
                FwProperty fw = propList[i];
                if (fw == null)
                    continue;
                
                FwPropertySingleValue prop = fw as FwPropertySingleValue;
                if (prop == null)
                    continue;

                FwValue val = prop.Value;
                if (val == null)
                    continue;

                
                if (string.Compare(fw.Name, AecIfcDNTResource.MarketCategory, StringComparison.OrdinalIgnoreCase) == 0)
                {                   

                    // GetStringFromFwValue turns the stored value into text for the string field.
                    string sVal = OpUtils.GetStringFromFwValue(val);
                    sMarketCategory = sVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.MarketSubCategory, StringComparison.OrdinalIgnoreCase) == 0)
                {                    

                    string sVal = OpUtils.GetStringFromFwValue(val);
                    sMarketSubCategory = sVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.PlanningControlStatus, StringComparison.OrdinalIgnoreCase) == 0)
                {                    

                    string sVal = OpUtils.GetStringFromFwValue(val);
                    sPlanningControlStatus = sVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.NarrativeText, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    

                    string sVal = OpUtils.GetStringFromFwValue(val);
                    sNarrativeText = sVal;
                }                
            }

        }

        /// <summary>
        /// Always returns the four properties in fixed order. Each gets a value only when its field
        /// is non-empty, and the narrative is tagged as text rather than string.
        /// </summary>
        public IList<FwProperty> GetPropList()
        {
            IList<FwProperty> retList = new List<FwProperty>();

            // category
            FwPropertySingleValue fwSingle = null;
            
            string name = string.Empty;
            name = AecIfcDNTResource.MarketCategory;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sMarketCategory))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sMarketCategory);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.MarketSubCategory;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sMarketSubCategory))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sMarketSubCategory);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.PlanningControlStatus;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sPlanningControlStatus))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_STRING, ref sPlanningControlStatus);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.NarrativeText;
            fwSingle = new FwPropertySingleValue(ref name);
            if (!string.IsNullOrEmpty(sNarrativeText))
                fwSingle.Value = new FwValue(FwValue.enumSimpleValue.VALUE_TYPE_WITH_TEXT, ref sNarrativeText);
            retList.Add(fwSingle);
           
            return retList;
        }

    }

    /// <summary>
    /// Carries five water storage quantities as doubles that default to 0.0. All five are always
    /// written out by GetPropList.
    /// </summary>
    [TypeConverter(typeof(ObjectConverter))]
    public class PPsetBuildingWaterStorage
    {
        private double dWaterStorageRate = 0.0;
        private double dOneDayPotable = 0.0;
        private double dOneDayEssential = 0.0;
        private double dOneDatyCoolingTower = 0.0;
        private double dOneDayProcessProduction = 0.0;
        public double WaterStorageRatePerPerson
        {
            set
            {
                dWaterStorageRate = value;
            }
            get
            {
                return dWaterStorageRate;
            }
        }
        public double OneDayPotableWater
        {
            set
            {
                dOneDayPotable = value;
            }
            get
            {
                return dOneDayPotable;
            }
        }
        public double OneDayEssentialWater
        {
            set
            {
                dOneDayEssential = value;
            }
            get
            {
                return dOneDayEssential;
            }
        }
        public double OneDayCoolingTowerMakeupWater
        {
            set
            {
                dOneDatyCoolingTower = value;
            }
            get
            {
                return dOneDatyCoolingTower;
            }
        }
        public double OneDayProcessOrProductionWater
        {
            set
            {
                dOneDayProcessProduction = value;
            }
            get
            {
                return dOneDayProcessProduction;
            }
        }
        /// <summary>
        /// Wraps one double as a single-value property of type VOLUMERATIOREAL under the given
        /// name. GetPropList uses it for all five quantities, including the per-person storage
        /// rate.
        /// </summary>
        private FwPropertySingleValue getVolumnValue(ref string strName, double dVal)
        {
            FwPropertySingleValue fwSingle = new FwPropertySingleValue(ref strName);
            FwValue.SingleValue _single = new FwValue.SingleValue();
            _single.m_objvaluetype = enumValueType.VOLUMERATIOREAL;
            _single.m_objvalue = new object[] { dVal };
            fwSingle.Value = new FwValue(_single);
            return fwSingle;
        }
        /// <summary>
        /// Reads matching single-value properties into the doubles. Null entries, other property
        /// kinds and null values are skipped before name matching. A value that fails to convert to
        /// double leaves its field unchanged.
        /// </summary>
        public void SetPropList(ref IList<FwProperty> propList)
        {
            if (propList == null)
                return;

            for (int i = 0; i < propList.Count; i++)
            {
                FwProperty fw = propList[i];
                if (fw == null)
                    continue;
                
                FwPropertySingleValue prop = fw as FwPropertySingleValue;
                if (prop == null)
                    continue;

                FwValue val = prop.Value;
                if (val == null)
                    continue;

                if (string.Compare(fw.Name, AecIfcDNTResource.WaterStorageRatePerPerson, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    double dVal = 0.0;
                    // GetValue returns false when the value cannot give a double, and then the
                    // earlier rate is kept.
                    if (val.GetValue(ref dVal))
                        dWaterStorageRate = dVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.OneDayPotableWater, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    double dVal = 0.0;
                    if (val.GetValue(ref dVal))
                        dOneDayPotable = dVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.OneDayEssentialWater, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    double dVal = 0.0;
                    if (val.GetValue(ref dVal))
                        dOneDayEssential = dVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.OneDayCoolingTowerMakeupWater, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    double dVal = 0.0;
                    if (val.GetValue(ref dVal))
                        dOneDatyCoolingTower = dVal;
                }
                else if (string.Compare(fw.Name, AecIfcDNTResource.OneDayProcessOrProductionWater, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    double dVal = 0.0;
                    if (val.GetValue(ref dVal))
                        dOneDayProcessProduction = dVal;
                }              

            }

        }

        /// <summary>
        /// Emits all five quantities in fixed order, each built by getVolumnValue. Zero values are
        /// included rather than omitted, unlike the empty-string checks in the building-use
        /// classes.
        /// </summary>
        public IList<FwProperty> GetPropList()
        {
            IList<FwProperty> retList = new List<FwProperty>();

            FwPropertySingleValue fwSingle = null;
                        
            string name = string.Empty;
            name = AecIfcDNTResource.WaterStorageRatePerPerson;
            fwSingle = getVolumnValue(ref name, dWaterStorageRate);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.OneDayPotableWater;
            fwSingle = getVolumnValue(ref name, dOneDayPotable);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.OneDayEssentialWater;
            fwSingle = getVolumnValue(ref name, dOneDayEssential);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.OneDayCoolingTowerMakeupWater;
            fwSingle = getVolumnValue(ref name, dOneDatyCoolingTower);
            retList.Add(fwSingle);

            name = AecIfcDNTResource.OneDayProcessOrProductionWater;
            fwSingle = getVolumnValue(ref name, dOneDayProcessProduction);
            retList.Add(fwSingle);
                                 
            return retList;
        }
    }
}
