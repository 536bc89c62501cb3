/*
 * Holds the common building properties as typed fields and converts them to and from lists of
 * FwProperty. SetPropList walks an incoming list, matches each single-value property by name
 * against resource strings, and overwrites the matching field when the value can be read.
 * GetPropList does the reverse, emitting one entry per field in a fixed order. IfcBuildingProperty
 * calls SetPropList when loading a property set and GetPropList when writing it back, and the
 * public properties let a user edit the fields in between.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    [TypeConverterAttribute(typeof(ObjectConverter))]
    public class PPSetBuilidingCommon
    {
        #region  private member
        /// <summary>
        /// Every field starts at an empty string, false or zero, and those defaults are what
        /// GetPropList emits for anything never loaded or set.
        /// </summary>
        private string sBuildingID = "";
        private bool bPermentId = false;
        private string sMainFireUse = "";
        private string sAncillaryFireUse = "";
        private bool bSprinklerProtection = false;
        private bool bSprinklerProptectionAutomatic = false;
        private string sOccupancyType = "";
        private double dGrossPlannedArea = 0.0;
        private int iNumberOfStoreys = 0;
        private string  sYearOfconstruction = "";
        private bool bIsLandedmarked = false;
        #endregion

        public string BuildingID
        {
            get { return sBuildingID; }
            set { sBuildingID = value; }
        }
        public bool IsPermanentID
        {
            get { return bPermentId; }
            set { bPermentId = value; }
        }
        public string MainFireUse
        {
            get { return sMainFireUse; }
            set{sMainFireUse = value; }
        }
        public string AncillaryFireUse
        {
            get { return sAncillaryFireUse; }
            set { sAncillaryFireUse = value; }
        }
        public bool SprinklerProtection
        {
            get { return bSprinklerProtection; }
            set { bSprinklerProtection = value; }
        }
        public bool SprinklerProtectionAutomatic
        {
            get { return bSprinklerProptectionAutomatic; }
            set { bSprinklerProptectionAutomatic = value; }
        }
        public string OccupancyType
        {
            get { return sOccupancyType; }
            set { sOccupancyType = value; }
        }
        public double GrossPlannedArea
        {
            get { return dGrossPlannedArea; }
            set { dGrossPlannedArea = value; }
        }
        public int NumberOfStoreys
        {
            get { return iNumberOfStoreys; }
            set { iNumberOfStoreys = value; }
        }
        public string YearOfConstruction
        {
            get { return sYearOfconstruction; }
            set { sYearOfconstruction = value; }
        }
        public bool IsLandmarked
        {
            get { return bIsLandedmarked; }
            set { bIsLandedmarked = value; }
        }

        #region public method

        /// <summary>
        /// Fields named in the list are overwritten; fields with no matching entry keep their
        /// current values, and names that match none of the eleven resource strings are ignored. A
        /// null list changes nothing.
        /// </summary>
        public void SetPropList(ref IList<FwProperty> propList)
        {
            if (propList == null)
            {
                return;
            }

            for (int i = 0; i < propList.Count; i++)
            {
                FwProperty item = propList[i];
                // Entries that are null, are not FwPropertySingleValue, or carry no value are
                // skipped without error.
                if (item == null) continue;
                FwPropertySingleValue? sValue = item as FwPropertySingleValue;
                if (sValue == null) continue;
                FwValue? value = sValue.Value;
                if (value == null) continue;

                // Names compare case-insensitively, so a property named in any letter case still
                // maps to its field. If the list holds the same name twice, the later readable
                // entry wins.
                if (string.Compare(item.Name, AecIfcDNTResource.BuildingID, true) == 0)
                {
                    // Text fields are replaced with whatever OpUtils.GetStringFromFwValue returns,
                    // without a success check.
                    string str = OpUtils.GetStringFromFwValue(value);
                    sBuildingID = str;
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.IsPermanentID, true) == 0)
                {
                    bool isPerm = false;
                    // Typed fields change only when GetValue returns true. For example, if
                    // GetValue(ref isPerm) returns false, bPermentId keeps its earlier value.
                    if (value.GetValue(ref isPerm))
                    {
                        bPermentId = isPerm;
                    }
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.MainFireUse, true) == 0)
                {
                    string str = OpUtils.GetStringFromFwValue(value);
                    sMainFireUse = str;
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.AncillaryFireUse, true) == 0)
                {
                    string str = OpUtils.GetStringFromFwValue(value);
                    sAncillaryFireUse = str;
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.SprinklerProtection, true) == 0)
                {
                    bool isPerm = false;
                    if (value.GetValue(ref isPerm))
                    {
                        bSprinklerProtection = isPerm;
                    }
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.SprinklerProtectionAutomatic, true) == 0)
                {
                    bool isPerm = false;
                    if (value.GetValue(ref isPerm))
                    {
                        bSprinklerProptectionAutomatic = isPerm;
                    }
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.OccupancyType, true) == 0)
                {
                    string str = OpUtils.GetStringFromFwValue(value);
                    sOccupancyType = str;
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.GrossPlannedArea, true) == 0)
                {
                    double area = 0.0;
                    // GrossPlannedArea is read as a double and NumberOfStoreys as an int, the same
                    // types GetPropList places in their object arrays.
                    if (value.GetValue(ref area))
                    {
                        dGrossPlannedArea = area;
                    }
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.NumberOfStoreys, true) == 0)
                {
                    int storey = 0;
                    if (value.GetValue(ref storey))
                    {
                        iNumberOfStoreys = storey;
                    }
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.YearOfConstruction, true) == 0)
                {
                    string str = OpUtils.GetStringFromFwValue(value);
                    sYearOfconstruction = str;
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.IsLandmarked, true) == 0)
                {
                    bool isPerm = false;
                    if (value.GetValue(ref isPerm))
                    {
                        bIsLandedmarked = isPerm;
                    }
                }
            }

            return;
        }
        /// <summary>
        /// Returns eleven entries in the order of the fields, so callers see every common property
        /// even when a field is still at its default.
        /// </summary>
        public IList<FwProperty> GetPropList()
        {
            IList<FwProperty> propList = new List<FwProperty>();

            FwPropertySingleValue value = null;
            string strPropName = string.Empty;
            strPropName = AecIfcDNTResource.BuildingID;
            value = new FwPropertySingleValue(ref strPropName);
            // A null or empty string leaves the entry without an assigned Value rather than
            // writing an empty string, but the entry itself is still added. BuildingID is written
            // as STRING, while the other text fields use TEXT.
            if (!string.IsNullOrEmpty(sBuildingID))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.STRING, ref sBuildingID);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.IsPermanentID;
            value = new FwPropertySingleValue(ref strPropName);
            // Boolean fields are always given a value, so false is emitted explicitly rather than
            // omitted.
            value.Value = new FwValue(FwValue.enumSimpleValue.BOOLEAN, bPermentId);
            propList.Add(value);

            strPropName = AecIfcDNTResource.MainFireUse;
            value = new FwPropertySingleValue(ref strPropName);
            if (!string.IsNullOrEmpty(sMainFireUse))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref sMainFireUse);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.AncillaryFireUse;
            value = new FwPropertySingleValue(ref strPropName);
            if (!string.IsNullOrEmpty(sAncillaryFireUse))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref sAncillaryFireUse);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.SprinklerProtection;
            value = new FwPropertySingleValue(ref strPropName);
            value.Value = new FwValue(FwValue.enumSimpleValue.BOOLEAN, bSprinklerProtection);
            propList.Add(value);

            strPropName = AecIfcDNTResource.SprinklerProtectionAutomatic;
            value = new FwPropertySingleValue(ref strPropName);
            value.Value = new FwValue(FwValue.enumSimpleValue.BOOLEAN, bSprinklerProptectionAutomatic);
            propList.Add(value);

            strPropName = AecIfcDNTResource.OccupancyType;
            value = new FwPropertySingleValue(ref strPropName);
            if (!string.IsNullOrEmpty(sOccupancyType))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref sOccupancyType);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.GrossPlannedArea;
            value = new FwPropertySingleValue(ref strPropName);
            // The area is built from a SingleValue tagged AreaMeasureValue with a one-element
            // object array holding the double; for example, a dGrossPlannedArea of 1250.5 gives
            // m_objvalue { 1250.5 }. A zero area is still written.
            FwValue.SingleValue objAreaValue = new FwValue.SingleValue();
            objAreaValue.m_objvaluetype = enumValueType.AreaMeasureValue;
            objAreaValue.m_objvalue = new object[] { dGrossPlannedArea };
            value.Value = new FwValue(objAreaValue);
            propList.Add(value);

            strPropName = AecIfcDNTResource.NumberOfStoreys;
            value = new FwPropertySingleValue(ref strPropName);
            // NumberOfStoreys follows the same pattern tagged INTEGER, so 0 storeys is written as
            // { 0 } rather than left empty.
            FwValue.SingleValue objStoreyValue = new FwValue.SingleValue();
            objStoreyValue.m_objvaluetype = enumValueType.INTEGER;
            objStoreyValue.m_objvalue = new object[] { iNumberOfStoreys };
            value.Value = new FwValue(objStoreyValue);
            propList.Add(value);

            strPropName = AecIfcDNTResource.YearOfConstruction;
            value = new FwPropertySingleValue(ref strPropName);
            if (!string.IsNullOrEmpty(sYearOfconstruction))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref sYearOfconstruction);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.IsLandmarked;
            value = new FwPropertySingleValue(ref strPropName);
            // IsLandmarked is written as LOGICAL rather than BOOLEAN, with true mapped to 2 and
            // false to 0.
            value.Value = new FwValue(FwValue.enumSimpleValue.LOGICAL, bIsLandedmarked ? 2 : 0);
            propList.Add(value);


            return propList;
        }

        #endregion
    }
}
