/*
 * Holds the building energy target units and value of a property set. SetPropList reads them from
 * IFC properties, and GetPropList writes both back as single values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    [TypeConverterAttribute(typeof(ObjectConverter))]
    public class PPsetBuildingEnergyTarget
    {
        #region  private member
        private string sBuildingEnergyTargetUnits = "";
        private double dBuildingEnergyTargetValue = 0.0;
        #endregion

        public string BuildingEnergyTargetUnits
        {
            get { return sBuildingEnergyTargetUnits; }
            set { sBuildingEnergyTargetUnits = value; }
        }
        public double BuildingEnergyTargetValue
        {
            get { return dBuildingEnergyTargetValue; }
            set { dBuildingEnergyTargetValue = value; }
        }

        #region public method

        /// <summary>
        /// A null list leaves both fields unchanged. The list is taken by ref but never reassigned.
        /// </summary>
        public void SetPropList(ref IList<FwProperty> propList)
        {
            if (propList == null)
            {
                return;
            }

            foreach (FwProperty item in propList)
            {
                FwPropertySingleValue sValue = item as FwPropertySingleValue;
                if (sValue == null || sValue.Value == null) continue;

                // Names are compared case-insensitively with the resource names. Unknown names and
                // non-single or null values are skipped, and a later duplicate overwrites an
                // earlier one.
                if (string.Compare(item.Name, AecIfcDNTResource.BuildingEnergyTargetUnits, true) == 0)
                {
                    sBuildingEnergyTargetUnits = OpUtils.GetStringFromFwValue(sValue.Value);
                }
                else if (string.Compare(item.Name, AecIfcDNTResource.BuildingEnergyTargetValue, true) == 0)
                {
                    double target = 0.0;
                    // The value changes only when GetValue succeeds; otherwise the previous target
                    // stays.
                    if (sValue.Value.GetValue(ref target))
                    {
                        dBuildingEnergyTargetValue = target;
                    }
                }
            }
        }

        public IList<FwProperty> GetPropList()
        {
            IList<FwProperty> propList = new List<FwProperty>();

            string strPropName = AecIfcDNTResource.BuildingEnergyTargetUnits;
            FwPropertySingleValue value = new FwPropertySingleValue(ref strPropName);
            // The units property is always added, but empty units leave its value unset.
            if (!string.IsNullOrEmpty(sBuildingEnergyTargetUnits))
            {
                value.Value = new FwValue(FwValue.enumSimpleValue.TEXT, ref sBuildingEnergyTargetUnits);
            }
            propList.Add(value);

            strPropName = AecIfcDNTResource.BuildingEnergyTargetValue;
            value = new FwPropertySingleValue(ref strPropName);
            // The target is always written as a REAL, so the default 0.0 is exported too.
            FwValue.SingleValue objTargetValue = new FwValue.SingleValue();
            objTargetValue.m_objvaluetype = enumValueType.REAL;
            objTargetValue.m_objvalue = new object[] { dBuildingEnergyTargetValue };
            value.Value = new FwValue(objTargetValue);
            propList.Add(value);

            return propList;
        }

        #endregion
    }
}
