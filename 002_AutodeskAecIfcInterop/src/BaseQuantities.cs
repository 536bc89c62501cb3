/*
 * Holds six building quantities as doubles and converts them to and from an FwElementQuantity.
 * SetQuantity walks the quantity list and copies each simple quantity whose name matches one of
 * the resource names, ignoring case, into its field. GetQuantity builds a new quantity set named
 * by the BaseQuantities resource that holds all six values, the height as a length, the four areas
 * as areas and the volume as a volume. Fields not found by SetQuantity keep their previous values,
 * 0.0 at first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The base quantities of the building: its height, floor and footprint areas and volume
    /// </summary>
    [TypeConverterAttribute(typeof(ObjectConverter))]
    public class BaseQuantities
    {
        #region  private member
        /// <summary>
        /// Every field starts at 0.0, so a quantity that SetQuantity never finds is written out by
        /// GetQuantity as 0.
        /// </summary>
        private double dHeight = 0.0;
        private double dNetFloorArea = 0.0;
        private double dGrossFloorArea = 0.0;
        private double dNetFootprintArea = 0.0;
        private double dGrossFootprintArea = 0.0;
        private double dGrossVolume = 0.0;
        #endregion

        public double Height
        {
            get { return dHeight; }
            set { dHeight = value; }
        }
        public double NetFloorArea
        {
            get { return dNetFloorArea; }
            set { dNetFloorArea = value; }
        }
        public double GrossFloorArea
        {
            get { return dGrossFloorArea; }
            set { dGrossFloorArea = value; }
        }
        public double NetFootprintArea
        {
            get { return dNetFootprintArea; }
            set { dNetFootprintArea = value; }
        }
        public double GrossFootprintArea
        {
            get { return dGrossFootprintArea; }
            set { dGrossFootprintArea = value; }
        }
        public double GrossVolume
        {
            get { return dGrossVolume; }
            set { dGrossVolume = value; }
        }

        #region public method

        /// <summary>
        /// A null quantity or quantity list leaves every field unchanged; the ref parameter is
        /// never reassigned, so the caller's reference stays the same.
        /// </summary>
        public void SetQuantity(ref FwElementQuantity quantity)
        {
            if (quantity == null || quantity.QuantityList == null)
            {
                return;
            }

            foreach (FwPhysicalQuantity item in quantity.QuantityList)
            {
                FwPhysicalSimpleQuantity simpleQuantity = item as FwPhysicalSimpleQuantity;
                // Quantities that are not simple ones, or that have no value, are passed over.
                if (simpleQuantity == null || simpleQuantity.Value == null) continue;

                double value = System.Convert.ToDouble(simpleQuantity.Value);
                // The names are compared ignoring case; if two items share a name, the later one
                // overwrites the field.
                if (string.Compare(item.Name, AecIfcDNTResource.Height, true) == 0)
                    dHeight = value;
                else if (string.Compare(item.Name, AecIfcDNTResource.NetFloorArea, true) == 0)
                    dNetFloorArea = value;
                else if (string.Compare(item.Name, AecIfcDNTResource.GrossFloorArea, true) == 0)
                    dGrossFloorArea = value;
                else if (string.Compare(item.Name, AecIfcDNTResource.NetFootprintArea, true) == 0)
                    dNetFootprintArea = value;
                else if (string.Compare(item.Name, AecIfcDNTResource.GrossFootprintArea, true) == 0)
                    dGrossFootprintArea = value;
                else if (string.Compare(item.Name, AecIfcDNTResource.GrossVolume, true) == 0)
                    dGrossVolume = value;
            }
        }

        /// <summary>
        /// The result always holds all six quantities in this fixed order, whatever SetQuantity
        /// found.
        /// </summary>
        public FwElementQuantity GetQuantity()
        {
            FwElementQuantity quantity = new FwElementQuantity(AecIfcDNTResource.BaseQuantities);
            AddQuantity(quantity, AecIfcDNTResource.Height, dHeight, enumPhysicalSimpleQuantityType.LENGTH);
            AddQuantity(quantity, AecIfcDNTResource.NetFloorArea, dNetFloorArea, enumPhysicalSimpleQuantityType.AREA);
            AddQuantity(quantity, AecIfcDNTResource.GrossFloorArea, dGrossFloorArea, enumPhysicalSimpleQuantityType.AREA);
            AddQuantity(quantity, AecIfcDNTResource.NetFootprintArea, dNetFootprintArea, enumPhysicalSimpleQuantityType.AREA);
            AddQuantity(quantity, AecIfcDNTResource.GrossFootprintArea, dGrossFootprintArea, enumPhysicalSimpleQuantityType.AREA);
            AddQuantity(quantity, AecIfcDNTResource.GrossVolume, dGrossVolume, enumPhysicalSimpleQuantityType.VOLUME);
            return quantity;
        }

        private static void AddQuantity(FwElementQuantity quantity, string name, double value, enumPhysicalSimpleQuantityType type)
        {
            // The name is a local copy, so passing it by ref to the constructor cannot change the
            // caller's string.
            quantity.Add(new FwPhysicalSimpleQuantity(ref name, value, type));
        }

        #endregion
    }
}
