/*
 * IFC element kinds as an enum with fixed integer values, from distribution and flow elements
 * through structural and building parts to kUnspecified.
 */
namespace Autodesk.Aec.Ifc.Interop.Utils
{
    /// <summary>
    /// types of IfcObject that can be compatible with child-object
    /// </summary>
    public enum enumIfcObjectClassification
    {
        /// <summary>
        /// Every value is explicit and they run from 0 to 31 with no gaps, so a new kind needs the
        /// next free number rather than relying on its position; blank lines only group members and
        /// change no values.
        /// </summary>
        kIfcDistributionChamberElement = 0,
        kIfcDistributionControlElement = 1,
        kIfcDistributionFlowElement = 2,
        kIfcEnergyConversionDevice = 3,
        kIfcElectricDistributionPoint = 4,
        kIfcFlowController = 5,
        kIfcFlowFitting = 6,
        kIfcFlowMovingDevice = 7,
        kIfcFlowSegment = 8,
        kIfcFlowStorageDevice = 9,
        kIfcFlowTerminal = 10,
        kIfcFlowTreatmentDevice = 11,

        kIfcDiscreteAccessory = 12,
        kIfcFastener = 13,
        kIfcMechanicalFastener = 14,

        kIfcPlate = 15,
        kIfcRailing = 16,
        kIfcRamp = 17,
        kIfcRoof = 18,
        kIfcStair = 19,

        kIfcBuildingElementPart = 20,
        kIfcFooting = 21,
        kIfcPile = 22,

        kIfcBuildingElementProxy = 23,
        kIfcCovering = 24,
        kIfcDistributionElement = 25,
        kIfcElementAssembly = 26,
        kIfcFurnishingElement = 27,
        kIfcTransportElement = 28,

        kIfcSiteGeometry = 29,
        kIfcOccupant = 30,
        kUnspecified = 31
    }
}
