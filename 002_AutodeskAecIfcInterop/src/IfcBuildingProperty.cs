/*
 * Holds the editable attributes of a building together with five property-set objects and a
 * base-quantities object, and moves their values between those objects and framework property
 * sets. setSpecialPropertySets reads an incoming FwPropertySet and FwElementQuantity, loads each
 * property set that is present into its object, and records in
 * OpConfiguration.BuildingPSetsToBeSet which ones were found. updatePropertySet later reads those
 * same flags and writes back only the sets that were found, so setSpecialPropertySets has to run
 * first. Quantities go back out through getQuantity rather than through updatePropertySet.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    //IfcBuildingProperty
    [TypeConverterAttribute(typeof(ObjectConverter))]
    public class IfcBuildingProperty
    {
        #region private member
        private string sDesc = "";
        private string sObjectType = "";
        private string sLongName = "";
        private string sName = "";
        /// <summary>
        /// Defaults to ELEMENT (value 1 in enumCompositionTypeDisplay), not the zero member
        /// COMPLEX.
        /// </summary>
        private enumCompositionTypeDisplay eCompositionType = enumCompositionTypeDisplay.ELEMENT;
        /// <summary>
        /// The two elevations start at 0.0, and setSpecialPropertySets never touches them, nor the
        /// name, long name, object type or description strings.
        /// </summary>
        private double dRefHeight = 0.0;
        private double dTerrain = 0.0;//terrain height

        /// <summary>
        /// Each property-set object is created up front, so the Pset_ getters return an object
        /// unless a caller assigns null through a setter; setSpecialPropertySets and
        /// updatePropertySet call into these objects without null checks.
        /// </summary>
        private PPSetBuilidingCommon pBuildingCommon = new PPSetBuilidingCommon();
        private PPsetBuildingUse pBuildingUse = new PPsetBuildingUse();
        private PPsetBuildingUseAdjacent pBuildingUseAdjacent = new PPsetBuildingUseAdjacent();
        private PPsetBuildingWaterStorage pBuildingWaterStor = new PPsetBuildingWaterStorage();
        private PPsetBuildingEnergyTarget pBuildingEngergy = new PPsetBuildingEnergyTarget();
        private BaseQuantities pQuantities = new BaseQuantities();
        private string guid = string.Empty;
        #endregion

        public static IDictionary<string, bool> psetsToBeSet = new Dictionary<string, bool>();

        /// <summary>
        /// COMPLEX is pinned to 0, so ELEMENT and PARTIAL take 1 and 2.
        /// </summary>
        public enum enumCompositionTypeDisplay
        {
            COMPLEX = 0,
            ELEMENT,
            PARTIAL,
        };

        /// <summary>
        /// Browsable(false) hides the property from a property grid; the same attribute hides Name
        /// and the property-set and quantity objects, leaving the plain attributes visible for
        /// editing.
        /// </summary>
        [Browsable(false)]
        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public string Description
        {
            get { return sDesc; }
            set { sDesc = value; }
        }
        
        public string ObjectType
        {
            get { return sObjectType;}
            set{sObjectType = value; }
        }
        public string LongName
        {
            get { return sLongName; }
            set { sLongName = value; }
        }

        [Browsable(false)]
        public string Name
        {
            get { return sName; }
            set { sName = value; }
        }
        public enumCompositionTypeDisplay CompositionType
        {
            get { return eCompositionType;}
            set{ eCompositionType = value; }
        }
        public double ElevationOfRefHeight
        {
            get { return dRefHeight; }
            set{ dRefHeight =value; }
        }
        public double ElevationOfTerrain
        {
            get { return dTerrain; }
            set{ dTerrain= value; }
        }

        [Browsable(false)]
        public PPSetBuilidingCommon Pset_BuildingCommon
        {
            get { return pBuildingCommon; }
            set { pBuildingCommon = value; }
        }
        [Browsable(false)]
        public PPsetBuildingUse Pset_BuildingUse
        {
            get { return pBuildingUse; }
            set{pBuildingUse = value; }
        }
        [Browsable(false)]
        public PPsetBuildingUseAdjacent Pset_BuildingUseAdjacent
        {
            get { return pBuildingUseAdjacent; }
            set { pBuildingUseAdjacent = value; }
        }
        [Browsable(false)]
        public PPsetBuildingWaterStorage Pset_BuildingWaterStorage
        {
            get { return pBuildingWaterStor; }
            set { pBuildingWaterStor = value; }
        }
        [Browsable(false)]
        public PPsetBuildingEnergyTarget ePset_BuildingEnergyTarget
        {
            get { return pBuildingEngergy; }
            set { pBuildingEngergy = value; }
        }
        [Browsable(false)]
        public BaseQuantities BaseQuantities
        {
            get { return pQuantities; }
            set { pQuantities = value; }
        }

        #region public method
        /// <summary>
        /// set building property
        /// </summary>
        public void setSpecialPropertySets(FwPropertySet propSet, FwElementQuantity quantity)
        {
            // With no property set, the flags are reset and the method returns at once. The
            // property-set objects and quantities keep whatever values they already held, and
            // quantity is ignored even when it is not null.
            if (propSet == null)
            {
                OpConfiguration.ResetBuildingPSetsToBeSet();
                return;
            }

            // add Property Set Common
            if (propSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingCommon))
            {
                // A set present in the dictionary is copied into its object and its flag is set
                // true. An absent set clears its flag, so a later updatePropertySet skips it. The
                // same pattern repeats for each of the five sets.
                IList<FwProperty> lstProperty = propSet.PropertyDictionary[AecIfcDNTResource.Pset_BuildingCommon];
                Pset_BuildingCommon.SetPropList(ref lstProperty);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingCommon] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingCommon] = false;
            }

            // add Property Set use
            if (propSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingUse))
            {
                IList<FwProperty> lstProperty = propSet.PropertyDictionary[AecIfcDNTResource.Pset_BuildingUse];
                Pset_BuildingUse.SetPropList(ref lstProperty);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingUse] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingUse] = false;
            }

            // add Property Set useadjacent
            if (propSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingUseAdjacent))
            {
                IList<FwProperty> lstProperty = propSet.PropertyDictionary[AecIfcDNTResource.Pset_BuildingUseAdjacent];
                Pset_BuildingUseAdjacent.SetPropList(ref lstProperty);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingUseAdjacent] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingUseAdjacent] = false;
            }

            // add Property Set BuildingWaterStorage
            if (propSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingWaterStorage))
            {
                IList<FwProperty> lstProperty = propSet.PropertyDictionary[AecIfcDNTResource.Pset_BuildingWaterStorage];
                Pset_BuildingWaterStorage.SetPropList(ref lstProperty);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingWaterStorage] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingWaterStorage] = false;
            }

            // add Property Set EnergyTarget
            if (propSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingEnergyTarget))
            {
                IList<FwProperty> lstProperty = propSet.PropertyDictionary[AecIfcDNTResource.Pset_BuildingEnergyTarget];
                ePset_BuildingEnergyTarget.SetPropList(ref lstProperty);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingEnergyTarget] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.Pset_BuildingEnergyTarget] = false;
            }

            //add BaseQuantities
            if (quantity != null)
            {
                // Quantities are flagged under BaseQuantities like the property sets, but
                // updatePropertySet reads only the five property-set flags; the quantity values
                // leave through getQuantity.
                this.BaseQuantities.SetQuantity(ref quantity);
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.BaseQuantities] = true;
            }
            else
            {
                OpConfiguration.BuildingPSetsToBeSet[AecIfcDNTResource.BaseQuantities] = false;
            }

        }

        /// <summary>
        /// Writes the current field values of each flagged set into ppSet, in the order Common,
        /// Use, UseAdjacent, WaterStorage, EnergyTarget. A set whose flag is false is left in ppSet
        /// as it was, including any entry it already holds. ppSet must not be null.
        /// </summary>
        public void updatePropertySet(ref FwPropertySet ppSet)
        {
            string psetName = AecIfcDNTResource.Pset_BuildingCommon;

            // The flag is read by indexer for each of the five names; setSpecialPropertySets
            // writes an entry under each of these names whenever it gets a non-null property set.
            if (OpConfiguration.BuildingPSetsToBeSet[psetName])
            {
                if (ppSet.PropertyDictionary.ContainsKey(psetName))
                {
                    // The old entry is removed before AddList, so the dictionary ends up with the
                    // list built from this object's fields rather than the one read in.
                    ppSet.PropertyDictionary.Remove(psetName);
                }
                // GetPropList builds a fresh list from the object's fields on every call, so edits
                // made through the property setters after loading are what get written.
                IList<FwProperty> lstProperty = Pset_BuildingCommon.GetPropList();
                ppSet.AddList(ref psetName, lstProperty);
            }

            psetName = AecIfcDNTResource.Pset_BuildingUse;
            if(OpConfiguration.BuildingPSetsToBeSet[psetName])
            {
                if (ppSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingUse))
                {
                    ppSet.PropertyDictionary.Remove(psetName);
                }
                IList<FwProperty> lstProperty = Pset_BuildingUse.GetPropList();
                ppSet.AddList(ref psetName, lstProperty);
            }
            
            psetName = AecIfcDNTResource.Pset_BuildingUseAdjacent;
            if(OpConfiguration.BuildingPSetsToBeSet[psetName])
            {
                if (ppSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingUseAdjacent))
                {
                    ppSet.PropertyDictionary.Remove(psetName);
                }
                IList<FwProperty> lstProperty = Pset_BuildingUseAdjacent.GetPropList();
                ppSet.AddList(ref psetName, lstProperty);
            }
            
            psetName = AecIfcDNTResource.Pset_BuildingWaterStorage;
            if(OpConfiguration.BuildingPSetsToBeSet[psetName])
            {
                if (ppSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingWaterStorage))
                {
                    ppSet.PropertyDictionary.Remove(psetName);
                }
                IList<FwProperty> lstProperty = Pset_BuildingWaterStorage.GetPropList();
                ppSet.AddList(ref psetName, lstProperty);
            }
            
            psetName = AecIfcDNTResource.Pset_BuildingEnergyTarget;
            if(OpConfiguration.BuildingPSetsToBeSet[psetName])
            {
                if (ppSet.PropertyDictionary.ContainsKey(AecIfcDNTResource.Pset_BuildingEnergyTarget))
                {
                    ppSet.PropertyDictionary.Remove(psetName);
                }
                IList<FwProperty> lstProperty = ePset_BuildingEnergyTarget.GetPropList();
                ppSet.AddList(ref psetName, lstProperty);
            }
        }

        /// <summary>
        ///  get building quantity
        /// </summary>
        public FwElementQuantity getQuantity()
        {
            // get quantity of building
            FwElementQuantity eq = this.BaseQuantities.GetQuantity();
            // Returns whatever BaseQuantities.GetQuantity builds from the quantity object as it
            // now stands, which setSpecialPropertySets loads when given a non-null quantity.
            return eq;
        }
        #endregion
    }
}
