/*
 * Names one counter kind per operation object or style type, with Undefined as the final member.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// List of all operational counters
    /// </summary>
    public enum kCounterType
    {
        /// <summary>
        /// Values are implicit, so they start at 0 and rise by one in declaration order: OpStorey
        /// is 0, OpOpening is 1, and OpAlignment is 62.
        /// </summary>
        OpStorey,
        OpOpening,
        OpProxy,
        OpStair,
        OpRamp,
        OpRailing,
        OpBeam,
        OpColumn,
        OpBrace,
        OpSlab,
        OpRoof,
        OpMemberNodeShape,
        OpWallStyle,
        OpDoorStyle,
        OpWindowStyle,
        OpBeamStyle,
        OpColumnStyle,
        OpBraceStyle,
        OpStructuralMemberStyle,
        OpRoofSlabStyle,
        OpSlabStyle,
        OpWindowAssemblyStyle,
        OpLayerCounter,
        OpMaterialCounter,
        OpDuctStyle,
        OpBuildingElementProxy,
        OpCovering,
        OpDistributionElement,
        OpElementAssembly,
        OpFurnishingElement,
        OpProjectionElement,
        OpTransportElement,
        OpZone,
        OpRampFlight,
        OpStairFlight,
        OpDistributionChamberElement,
        OpDistributionControlElement,
        OpDistributionFlowElement,
        OpElectricDistributionPoint,
        OpEnergyConversionDevice,
        OpFlowController,
        OpFlowFitting,
        OpFlowMovingDevice,
        OpFlowSegment,
        OpFlowStorageDevice,
        OpFlowTerminal,
        OpFlowTreatmentDevice,
        OpChamferEdgeFeature,
        OpRoundedEdgeFeature,
        OpDiscreteAccessory,
        OpFastener,
        OpMechanicalFastener,
        OpBuildingElementPart,
        OpFooting,
        OpPile,
        OpReinforcingBar,
        OpReinforcingMesh,
        OpTendon,
        OpTendonAnchor,
        OpPlate,
        OpBlock,
        OpSiteGeometry,
        OpAlignment,

        /// <summary>
        /// Undefined gets 63, one past the 63 counters before it; inserting or moving any member
        /// above it renumbers every later member, Undefined included.
        /// </summary>
        Undefined
    }
}
