/*
 * Holds a fixed set of string names that the interop code uses for IFC data: view definition
 * names, property set and property names, quantity type tags, and the file names of drawings that
 * hold property set definitions. Every member is a public static readonly string, and the class
 * has no methods or changing state, so callers read the values directly and the order of use does
 * not matter. Each group starts with a set name and then lists the property names inside that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Aec.Ifc.Interop.res
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Because the fields are
    /// static readonly rather than const, their values are read at run time instead of being copied
    /// into calling code, and they cannot be used as switch case labels or attribute arguments.
    /// </summary>
    class AecIfcDNTResource
    {
        // View Definition
        public static readonly string VIEW_DEFINITION = "ViewDefinition";

        // Option Type
        public static readonly string OPTION = "Option";

        // Comment
        public static readonly string COMMENT = "Comment";

        // ExcludedObjects
        public static readonly string EXCLUDED_OBJECTS = "ExcludedObjects";

        // Description
        public static readonly string USER_DESCRIPTION = "Description";

        //[ 3.0 ]** Dictioanry page says DDE141D8-08B7-3B19-B3A2-170609443063. IDC says 2B86CDC7-47B3-3297-8BA0-80E02C67BFD5 ***
        //[ 3.0 ] NOTE: Certificate file says version number is 2.0
        public static readonly string IFC_COORDINATION_VIEW = "CoordinationView_V2.0";

        /// <summary>
        /// Unlike the coordination view value above, these two view names have no version suffix.
        /// </summary>
        public static readonly string IFC_PRESENTATION_VIEW = "PresentationView";
        public static readonly string IFC_STRUCTURAL_ANALYSIS_VIEW = "StructuralAnalysisView";

        //[ 3.0 ] Setting it as per Dictionary value
        public static readonly string IFC_FM_HANDOVER_VIEW = "FMHandOverAddonView";

        // [ 3.0 ]** Not listed in the dictionary, but appeared in the help wiki for COBIE.
        public static readonly string IFC_QUANTITY_TAKEOFF_ADDON_VIEW = "QuantityTakeOffAddOnView";

        /// <summary>
        /// These two names differ only in 1st and 2nd, so a prefix match on "SpaceBoundary" alone
        /// would match both.
        /// </summary>
        public static readonly string IFC_SPACE_BOUNDARY_1ST_ADDON_VIEW = "SpaceBoundary1stLevelAddOnView";
        public static readonly string IFC_SPACE_BOUNDARY_2ND_ADDON_VIEW = "SpaceBoundary2ndLevelAddOnView";

        /// <summary>
        /// The year is part of the stored name, so a comparison must include the "_2010" suffix.
        /// </summary>
        public static readonly string IFC_ConceptDesignBIM_2010 = "ConceptDesignBIM_2010";

        /// <summary>
        /// The field name says exchange requirement, but the stored value is "Architecture", and
        /// that word is what comparisons against this field match.
        /// </summary>
        public static readonly string IFC_EXCHANGEREQUIREMENT = "Architecture";
        
        // [ 3.0 ] Prop Set names
        public static readonly string SpaceObjectsPropSetDefName = "SpaceObjects";
        /// <summary>
        /// These three are property names inside the SpaceObjects set declared just above, so a set
        /// name and a property name are needed together to address one value.
        /// </summary>
        public static readonly string SpaceObjectsNumberPropName = "Number";
        public static readonly string SpaceObjectsRemarksPropName = "Remarks";
        public static readonly string SpaceObjectsIDPropName = "ObjectID";

        /// <summary>
        /// This set also pairs a space's ID and number, like SpaceObjects, but under the property
        /// names SpaceID and SpaceNumber instead of ObjectID and Number.
        /// </summary>
        public static readonly string IfcSpaceContainmentPropSetName = "IfcSpaceContainment";
        public static readonly string IfcSpaceContainmentIDPropName = "SpaceID";
        public static readonly string IfcSpaceContainmentNumberPropName = "SpaceNumber";

        //[ Begin: 3.0 ] Update: Added these values as specified by dictionary GUIDs and files
        public static readonly string IFC_ELEMENT_QUANTITY = "[IfcElementQuantity]";
        /// <summary>
        /// Unlike the quantity tags around it, this value has no square brackets and is all upper
        /// case, so it will not match a bracketed form.
        /// </summary>
        public static readonly string IFC_METHOD_OF_MEASUREMENT = "IFCMETHODOFMEASUREMENT";
        /// <summary>
        /// Each quantity tag wraps its entity name in square brackets, and the brackets are part of
        /// the string, so they must be kept when comparing.
        /// </summary>
        public static readonly string IFC_QUANTITY_AREA = "[IfcQuantityArea]";
        public static readonly string IFC_QUANTITY_COUNT = "[IfcQuantityCount]";
        public static readonly string IFC_QUANTITY_LENGTH = "[IfcQuantityLength]";
        public static readonly string IFC_QUANTITY_TIME = "[IfcQuantityTime]";
        public static readonly string IFC_QUANTITY_VOLUME = "[IfcQuantityVolume]";
        public static readonly string IFC_QUANTITY_WEIGHT = "[IfcQuantityWeight]";


        public static readonly string IFC_CONTENT_ROOT = "IfcContentRoot";
        /// <summary>
        /// These four values are bare drawing file names with the .dwg extension and no folder, and
        /// two of them include a space and "(MEP)".
        /// </summary>
        public static readonly string IFC_PPSET_DWG = "IfcPropertySet_Definitions.dwg";
        public static readonly string IFC_MEP_PPSET_DWG = "IfcPropertySet_Definitions (MEP).dwg";
        public static readonly string IFC_ATTRIBUTE_PPSET_DWG = "IFC_Object_Attribute_Pset_definition.dwg";
        public static readonly string IFC_ATTRIBUTE_MEP_PPSET_DWG = "IFC_Object_Attribute_Pset_definitions (MEP).dwg";
        //[ End: 3.0 ] Update

        // [ 3.0 ] Begin ** Base Quantities ***
        public static readonly string BaseQuantities = "BaseQuantities";

        /// <summary>
        /// The six base quantity names below belong under the BaseQuantities set name declared just
        /// above.
        /// </summary>
        public static readonly string Height = "Height";
        public static readonly string NetFloorArea = "NetFloorArea";
        public static readonly string GrossFloorArea = "GrossFloorArea";
        public static readonly string NetFootprintArea = "NetFootprintArea";
        public static readonly string GrossFootprintArea = "GrossFootprintArea";
        public static readonly string GrossVolume = "GrossVolume";
        // [ 3.0 ] End ** Base Quantities ***

        // [ 3.0 ] Following to support Uniclass, Classifications and more...
        // Pset Names, property names and values come straight from dictionary
        public static readonly string Pset_BuildingCommon = "Pset_BuildingCommon";
        /// <summary>
        /// The property names of Pset_BuildingCommon follow; for example, BuildingID together with
        /// the set name above identifies one property.
        /// </summary>
        public static readonly string BuildingID = "BuildingID";
        public static readonly string IsPermanentID = "IsPermanentID";
        public static readonly string MainFireUse = "MainFireUse";
        public static readonly string AncillaryFireUse = "AncillaryFireUse";
        public static readonly string SprinklerProtection = "SprinklerProtection";
        public static readonly string SprinklerProtectionAutomatic = "SprinklerProtectionAutomatic";
        public static readonly string OccupancyType = "OccupancyType";
        public static readonly string GrossPlannedArea = "GrossPlannedArea";
        public static readonly string NumberOfStoreys = "NumberOfStoreys";
        public static readonly string YearOfConstruction = "YearOfConstruction";
        public static readonly string IsLandmarked = "IsLandmarked";

        public static readonly string Pset_BuildingUse = "Pset_BuildingUse";
        /// <summary>
        /// Each property from VacancyRateInCategoryNow through RentalRatesInCategoryNow has a
        /// Future counterpart with the same stem further down.
        /// </summary>
        public static readonly string MarketCategory = "MarketCategory";
        public static readonly string MarketSubCategory = "MarketSubCategory";
        public static readonly string PlanningControlStatus = "PlanningControlStatus";
        public static readonly string NarrativeText = "NarrativeText";
        public static readonly string VacancyRateInCategoryNow = "VacancyRateInCategoryNow";
        public static readonly string TenureModesAvailableNow = "TenureModesAvailableNow";
        public static readonly string MarketSubCategoriesAvailableNow = "MarketSubCategoriesAvailableNow";
        public static readonly string RentalRatesInCategoryNow = "RentalRatesInCategoryNow";
        public static readonly string VacancyRateInCategoryFuture = "VacancyRateInCategoryFuture";
        public static readonly string TenureModesAvailableFuture = "TenureModesAvailableFuture";
        public static readonly string MarketSubCategoriesAvailableFuture = "MarketSubCategoriesAvailableFuture";
        public static readonly string RentalRatesInCategoryFuture = "RentalRatesInCategoryFuture";
        /// <summary>
        /// Its value begins with "Pset_" like the set names, not like the property names listed
        /// above it.
        /// </summary>
        public static readonly string Pset_BuildingUseAdjacent = "Pset_BuildingUseAdjacent";

        public static readonly string Pset_BuildingWaterStorage = "Pset_BuildingWaterStorage";
        public static readonly string WaterStorageRatePerPerson = "WaterStorageRatePerPerson";
        public static readonly string OneDayPotableWater = "OneDayPotableWater";
        public static readonly string OneDayEssentialWater = "OneDayEssentialWater";
        public static readonly string OneDayCoolingTowerMakeupWater = "OneDayCoolingTowerMakeupWater";
        public static readonly string OneDayProcessOrProductionWater = "OneDayProcessOrProductionWater";

        /// <summary>
        /// The stored value begins with "ePset_" while the field name begins with "Pset_";
        /// comparisons use the value, so text spelled like the field name will not match.
        /// </summary>
        public static readonly string Pset_BuildingEnergyTarget = "ePset_BuildingEnergyTarget";
        public static readonly string BuildingEnergyTargetUnits = "BuildingEnergyTargetUnits";
        public static readonly string BuildingEnergyTargetValue = "BuildingEnergyTargetValue";
    }
}
