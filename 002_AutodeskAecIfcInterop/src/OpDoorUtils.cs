/*
 * Turns an IFC door style into an Aec DoorType and decides whether the door must be mirrored. It
 * does this along two parallel paths. One reads a framework FwDoorStyle object with a typed
 * DoorPanels list. The other reads a cached style node, where operation types are strings and each
 * panel is a special attribute of the IfcDoorPanelProperties set. On both paths the style-level
 * operation type is mapped first, a double-door check may settle the answer early, and otherwise
 * the first panel's operation type and the panel count refine it. Left- and right-handed styles
 * map to the same DoorType, and HasToBeFlipped separately reports the right-handed cases.
 */
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Has no instance state; every member is a constant or a static method, so the methods can be
    /// called in any order.
    /// </summary>
    internal class OpDoorUtils
    {
        /// <summary>
        /// Names of the two custom property sets. On the cache-node path, the number of special
        /// attributes in the panel set is taken as the panel count.
        /// </summary>
        public const string s_customPset_DoorPanel = "IfcDoorPanelProperties";
        public const string s_customPset_DoorFrame = "IfcDoorLiningProperties";

        /// <summary>
        /// Attribute and property names for a door occurrence.
        /// </summary>
        public const string s_doorAttr_OverallHeight = "OverallHeight";
        public const string s_doorAttr_OverallWidth = "OverallWidth";
        public const string s_doorAttr_UserDefinedOperationType = "UserDefinedOperationType";
        public const string s_doorADTProp_OpenPercent = "OpenPercent";

        /// <summary>
        /// Style-level names. OperationType is read by both cache-node methods, with NOTDEFINED as
        /// the fallback when the attribute is absent.
        /// </summary>
        public const string s_doorStyleAttr_OperationType = "OperationType";
        public const string s_doorStyleADTProp_AdjustToWallWidth = "AdjustToWallWidth";
        public const string s_doorStyleADTProp_StopDepth = "StopDepth";
        public const string s_doorStyleADTProp_StopWidth = "StopWidth";
        public const string s_doorStyleADTProp_GlassThickness = "GlassThickness";
        public const string s_doorStyleADTProp_DoorThickness = "DoorThickness";

        /// <summary>
        /// IFC door operation type values in string form. The string overloads compare against
        /// these with exact, case-sensitive equality, so incoming text must match them exactly.
        /// </summary>
        public const string s_doorOT_SingleSwingLeft = "SINGLE_SWING_LEFT";
        public const string s_doorOT_SingleSwingRight = "SINGLE_SWING_RIGHT";
        public const string s_doorOT_DoubleDoorSingleSwing = "DOUBLE_DOOR_SINGLE_SWING";
        public const string s_doorOT_DoubleSwingLeft = "DOUBLE_SWING_LEFT";
        public const string s_doorOT_DoubleSwingRight = "DOUBLE_SWING_RIGHT";
        public const string s_doorOT_DoubleDoorDoubleSwing = "DOUBLE_DOOR_DOUBLE_SWING";
        public const string s_doorOT_DoubleDoorSingleSwingOppositeLeft = "DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT";
        public const string s_doorOT_DoubleDoorSingleSwingOppositeRight = "DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT";
        public const string s_doorOT_SlidingToLeft = "SLIDING_TO_LEFT";
        public const string s_doorOT_SlidingToRight = "SLIDING_TO_RIGHT";
        public const string s_doorOT_DoubleDoorSliding = "DOUBLE_DOOR_SLIDING";
        public const string s_doorOT_FoldingToLeft = "FOLDING_TO_LEFT";
        public const string s_doorOT_FoldingToRight = "FOLDING_TO_RIGHT";
        public const string s_doorOT_DoubleDoorFolding = "DOUBLE_DOOR_FOLDING";
        public const string s_doorOT_Revolving = "REVOLVING";
        public const string s_doorOT_RollingUp = "ROLLINGUP";
        public const string s_doorOT_UserDefined = "USERDEFINED";
        public const string s_doorOT_Undefined = "NOTDEFINED";

        /// <summary>
        /// These two values have no case in the string GetAcadDoorType switch, so they fall to the
        /// default there and yield USERDEFINED.
        /// </summary>
        public const string s_doorOT_IFC4_SwingFixedLeft = "SWING_FIXED_LEFT";
        public const string s_doorOT_IFC4_SwingFixedRight = "SWING_FIXED_RIGHT";

        /// <summary>
        /// IFC door panel operation type values, compared against the PanelOperation value read
        /// from the panel property set. REVOLVING, ROLLINGUP, USERDEFINED and NOTDEFINED have the
        /// same text as the door-level values above.
        /// </summary>
        public const string s_doorPanelOT_Swinging = "SWINGING";
        public const string s_doorPanelOT_DoubleActing = "DOUBLE_ACTING";
        public const string s_doorPanelOT_Sliding = "SLIDING";
        public const string s_doorPanelOT_Folding = "FOLDING";
        public const string s_doorPanelOT_Revolving = "REVOLVING";
        public const string s_doorPanelOT_RollingUp = "ROLLINGUP";
        public const string s_doorPanelOT_UserDefined = "USERDEFINED";
        public const string s_doorPanelOT_Undefined = "NOTDEFINED";
        public const string s_doorPanelOT_FixedPanel = "FIXEDPANEL";

        /// <summary>
        /// Property names inside the panel property set. PanelOperation is the one the cache-node
        /// methods read.
        /// </summary>
        public const string s_doorPanelProp_PanelOperation = "PanelOperation";
        public const string s_doorPanelProp_PanelPosition = "PanelPosition";
        public const string s_doorPanelProp_Depth = "PanelDepth";
        public const string s_doorPanelProp_Width = "PanelWidth";

        /// <summary>
        /// Property names inside the lining (frame) property set.
        /// </summary>
        public const string s_doorFrameProp_LiningThickness = "LiningThickness";
        public const string s_doorFrameProp_LiningDepth = "LiningDepth";
        public const string s_doorFrameProp_ThresholdDepth = "ThresholdDepth";
        public const string s_doorFrameProp_ThresholdThickness = "ThresholdThickness";
        public const string s_doorFrameProp_TransomThickness = "TransomThickness";
        public const string s_doorFrameProp_TransomOffset = "TransomOffset";
        public const string s_doorFrameProp_LiningOffset = "LiningOffset";
        public const string s_doorFrameProp_ThresholdOffset = "ThresholdOffset";
        public const string s_doorFrameProp_CasingThickness = "CasingThickness";
        public const string s_doorFrameProp_CasingDepth = "CasingDepth";
        public const string s_doorFrameProp_LiningToPanelOffsetX = "LiningToPanelOffsetX";
        public const string s_doorFrameProp_LiningToPanelOffsetY = "LiningToPanelOffsetY";

        /// <summary>
        /// Resolves the DoorType for a framework style in three stages: the style operation type
        /// alone, then DoubleDoorHandled, then a refinement by the first panel's operation type and
        /// the panel count. Only panel 0 is inspected; later panels affect the result only through
        /// the count. The ref style is passed on to DoubleDoorHandled, which only reads it.
        /// </summary>
        public static DoorType GetAcadDoorType(ref FwDoorStyle fwStyle)
        {
            // check the operation type at style level
            DoorType doorType = GetAcadDoorType(fwStyle.OperationType);

            // operation type at panel level
            IList<FwDoorPanel> fwDoorPanels = fwStyle.DoorPanels;
            // With no panel data the style-level mapping stands. For example, SLIDING_TO_RIGHT
            // returns SliderSingleLeft.
            if (fwDoorPanels.Count == 0)
                return doorType;

            // Separated Double Doors are reading here as FW double doors and accollated panels
            if (DoubleDoorHandled(ref fwStyle, ref doorType))
                return doorType;

            // Reached only when DoubleDoorHandled declined the style. A swinging first panel on
            // DOUBLE_DOOR_SINGLE_SWING, for example, has already returned as
            // DoubleSwingLeftAcross. Index 0 is valid because the count is at least one here.
            FwDoorPanel thisPanel = fwDoorPanels[0];

            // many possibilities is they are just single doors
            if (fwDoorPanels.Count == 1 &&
                 (fwStyle.OperationType == enumDoorOperationType.FOLDING_TO_LEFT ||
                  fwStyle.OperationType == enumDoorOperationType.FOLDING_TO_RIGHT ||
                  fwStyle.OperationType == enumDoorOperationType.SINGLE_SWING_LEFT ||
                  fwStyle.OperationType == enumDoorOperationType.SINGLE_SWING_RIGHT ||
                  fwStyle.OperationType == enumDoorOperationType.SLIDING_TO_LEFT ||
                  fwStyle.OperationType == enumDoorOperationType.SLIDING_TO_RIGHT ||
                  fwStyle.OperationType == enumDoorOperationType.NOTDEFINED)
                )
                switch (thisPanel.OperationType)
                {
                    // Single-panel path: it applies when there is exactly one panel and the style
                    // type is a single-leaf value or NOTDEFINED. The panel's own type then
                    // decides, and the Left variant is chosen regardless of side. For example,
                    // FOLDING_TO_RIGHT with one SLIDING panel gives SliderSingleLeft, not
                    // FoldingLeft.
                    case enumDoorPanelOperationType.SWINGING:
                        doorType = DoorType.SingleSwingLeft;
                        break;
                    case enumDoorPanelOperationType.DOUBLE_ACTING:
                        doorType = DoorType.DoubleSwingLeft;
                        break;
                    case enumDoorPanelOperationType.SLIDING:
                        doorType = DoorType.SliderSingleLeft;
                        break;
                    case enumDoorPanelOperationType.FOLDING:
                        doorType = DoorType.FoldingLeft;
                        break;
                    case enumDoorPanelOperationType.REVOLVING:
                        doorType = DoorType.Revolving;
                        break;
                    case enumDoorPanelOperationType.ROLLINGUP:
                        doorType = DoorType.RollingUp;
                        break;
                    // Panel types without a case here, including USERDEFINED, give USERDEFINED.
                    default:
                        doorType = DoorType.USERDEFINED;
                        break;
                }
            else
            {
                // now let's evaluate the double doors
                // GetDoorType already evaluated some of the doubles 
                if (thisPanel.OperationType == enumDoorPanelOperationType.SWINGING &&
                    fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING)
                {
                    if (thisPanel.Width == .5 || thisPanel.Width < 0 || thisPanel.Width > 1)
                        doorType = DoorType.DoubleSwingLeftAcross;
                    else
                        doorType = DoorType.DoubleSwingLeft2Door;
                }
                else if (thisPanel.OperationType == enumDoorPanelOperationType.DOUBLE_ACTING &&
                    fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_DOUBLE_SWING)
                {
                    if (thisPanel.Width == .5 || thisPanel.Width < 0 || thisPanel.Width > 1)
                        doorType = DoorType.DoubleSwingAcross;
                    else
                        doorType = DoorType.DoubleSwing2Door;
                } // single doors on double doors
                else if (thisPanel.OperationType == enumDoorPanelOperationType.SWINGING)
                {
                    // Any other style with a swinging first panel ends as USERDEFINED. For
                    // example, two swinging panels on SINGLE_SWING_LEFT skip the single-panel path
                    // because the count is two, and land here.
                    if (fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT
                        || fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT)
                    {
                        if (thisPanel.Width == .5 || thisPanel.Width < 0 || thisPanel.Width > 1)
                            doorType = DoorType.DoubleSingleSwingSliderAcross;
                        else
                            doorType = DoorType.DoubleSingleSwingSlider2Door;
                    }
                    else
                        doorType = DoorType.USERDEFINED;
                }
                else if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING
                         && fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SLIDING
                         && fwDoorPanels.Count == 2)
                    doorType = DoorType.SliderDouble;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING
                        && fwDoorPanels.Count == 2) // remote check on doorType
                    doorType = DoorType.SliderDouble4_0;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING
                        && fwDoorPanels.Count == 3) // remote check on doorType
                    doorType = DoorType.SliderDouble6_0;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.FOLDING
                    && (fwStyle.OperationType == enumDoorOperationType.FOLDING_TO_LEFT
                        || fwStyle.OperationType == enumDoorOperationType.FOLDING_TO_RIGHT)
                    && fwDoorPanels.Count == 2)
                    doorType = DoorType.FoldingDouble;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.FOLDING
                    && fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_FOLDING)
                    doorType = DoorType.FoldingAcross;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.REVOLVING
                     && fwStyle.OperationType == enumDoorOperationType.REVOLVING)
                    doorType = DoorType.Revolving;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.ROLLINGUP
                     && fwStyle.OperationType == enumDoorOperationType.ROLLINGUP)
                    doorType = DoorType.RollingUp;
                else if (thisPanel.OperationType == enumDoorPanelOperationType.USERDEFINED
                     && fwStyle.OperationType == enumDoorOperationType.USERDEFINED
                     && fwDoorPanels.Count == 2)
                    doorType = DoorType.USERDEFINEDDouble2Door;
                else
                    doorType = DoorType.USERDEFINED;
            }

            // The else branch serves multi-panel styles and single-panel styles whose type is
            // outside the single-leaf list. Sliding panels are resolved by count: two give
            // SliderDouble4_0, except on DOUBLE_DOOR_SLIDING, which DoubleDoorHandled already
            // returned as SliderDouble. Three give SliderDouble6_0, and four or more give
            // USERDEFINED. Two folding panels on FOLDING_TO_LEFT or FOLDING_TO_RIGHT give
            // FoldingDouble. One REVOLVING panel on a REVOLVING style gives Revolving.
            return doorType;
        }

        /// <summary>
        /// Cache-node counterpart of the framework overload, with the same three stages. Here the
        /// types are strings, the panel count is the number of special attributes in the panel
        /// property set, and the panel operation type is one value read from that set. A null node
        /// gives USERDEFINED.
        /// </summary>
        public static DoorType GetAcadDoorType(AecIfcCacheNode styleNode)
        {
            if (styleNode == null)
                return DoorType.USERDEFINED;

            // check the operation type at style level
            string operationType = AecIfcCacheUtils.GetAttributeValueOrDefault(styleNode, s_doorStyleAttr_OperationType, s_doorOT_Undefined);
            // The NOTDEFINED fallback maps to USERDEFINED. This value is the result only when the
            // node has no panel records; every other path overwrites it.
            DoorType doorType = GetAcadDoorType(operationType);

            // Get a collection of panels from Special Attributes of the Style (AKA door style)
            int num = styleNode.GetSpecialAttributes(s_customPset_DoorPanel).Count();

            // no special attrs, use the operation type at style level
            if (num == 0)
                return doorType;

            // Read as one value even when several panel records exist. The empty default makes the
            // string DoubleDoorHandled return false at once and matches no panel case below.
            string panelOperationType = styleNode.GetSpecialAttrValueOrDefault(s_customPset_DoorPanel, s_doorPanelProp_PanelOperation, string.Empty);

            // Separated Double Doors are reading here as FW double doors and accollated panels
            if (DoubleDoorHandled(operationType, panelOperationType, ref doorType))
                return doorType;

            // Simple doors
            if (num == 1 &&
                (operationType == s_doorOT_FoldingToLeft ||
                 operationType == s_doorOT_FoldingToRight ||
                 operationType == s_doorOT_SingleSwingLeft ||
                 operationType == s_doorOT_SingleSwingRight ||
                 operationType == s_doorOT_SlidingToLeft ||
                 operationType == s_doorOT_SlidingToRight ||
                 operationType == s_doorOT_Undefined))
                switch (panelOperationType)
                {
                    // Same single-panel mapping as the framework overload. A missing
                    // PanelOperation, read as an empty string, lands in the default and gives
                    // USERDEFINED.
                    case s_doorPanelOT_Swinging:
                        doorType = DoorType.SingleSwingLeft;
                        break;
                    case s_doorPanelOT_DoubleActing:
                        doorType = DoorType.DoubleSwingLeft;
                        break;
                    case s_doorPanelOT_Sliding:
                        doorType = DoorType.SliderSingleLeft;
                        break;
                    case s_doorPanelOT_Folding:
                        doorType = DoorType.FoldingLeft;
                        break;
                    case s_doorPanelOT_Revolving:
                        doorType = DoorType.Revolving;
                        break;
                    case s_doorPanelOT_RollingUp:
                        doorType = DoorType.RollingUp;
                        break;
                    default:
                        doorType = DoorType.USERDEFINED;
                        break;
                }
            else
            { // now Double Doors
                // Reached for several panel records or for a style type outside the single-leaf
                // list. Two sliding records give SliderDouble4_0 and three give SliderDouble6_0.
                // The exception is DOUBLE_DOOR_SLIDING, which DoubleDoorHandled has already mapped
                // to SliderDouble for any count. The framework overload needs exactly two panels
                // for that pairing, so three sliding panels on that style differ between the two
                // paths.
                if (panelOperationType == s_doorPanelOT_Swinging &&
                    operationType == s_doorOT_DoubleDoorSingleSwing)
                {
                    if (num == 1)
                        doorType = DoorType.DoubleSwingLeftAcross;
                    else
                        doorType = DoorType.DoubleSwingLeft2Door;
                }
                else if (panelOperationType == s_doorPanelOT_DoubleActing &&
                    operationType == s_doorOT_DoubleDoorDoubleSwing)
                {
                    if (num == 1)
                        doorType = DoorType.DoubleSwingAcross;
                    else
                        doorType = DoorType.DoubleSwing2Door;
                }
                else if (panelOperationType == s_doorPanelOT_Swinging)
                {
                    // A swinging panel on any style other than these ends as USERDEFINED. For
                    // example, two swinging records on SINGLE_SWING_RIGHT give USERDEFINED.
                    if (operationType == s_doorOT_DoubleDoorSingleSwingOppositeLeft
                        || operationType == s_doorOT_DoubleDoorSingleSwingOppositeRight)
                    {
                        if (num == 1)
                            doorType = DoorType.DoubleSingleSwingSliderAcross;
                        else
                            doorType = DoorType.DoubleSingleSwingSlider2Door;
                    }
                    else
                        doorType = DoorType.USERDEFINED;
                }
                else if (panelOperationType == s_doorPanelOT_Sliding
                        && operationType == s_doorOT_DoubleDoorSliding
                        && num == 2)
                    doorType = DoorType.SliderDouble;
                else if (panelOperationType == s_doorPanelOT_Sliding
                        && num == 2) // remote check on doorType
                    doorType = DoorType.SliderDouble4_0;
                else if (panelOperationType == s_doorPanelOT_Sliding
                        && num == 3) // remote check on doorType
                    doorType = DoorType.SliderDouble6_0;
                else if (panelOperationType == s_doorPanelOT_Folding
                    && (operationType == s_doorOT_FoldingToLeft
                        || operationType == s_doorOT_FoldingToRight)
                    && num == 2)
                    doorType = DoorType.FoldingDouble;
                else if (panelOperationType == s_doorOT_DoubleDoorDoubleSwing
                    && operationType == s_doorOT_DoubleDoorFolding)
                    doorType = DoorType.FoldingAcross;
                else if (panelOperationType == s_doorOT_Revolving
                     && operationType == s_doorOT_Revolving)
                    doorType = DoorType.Revolving;
                else if (panelOperationType == s_doorOT_RollingUp
                     && operationType == s_doorOT_RollingUp)
                    doorType = DoorType.RollingUp;
                else if (panelOperationType == s_doorOT_UserDefined
                     && operationType == s_doorOT_UserDefined
                     && num == 2)
                    doorType = DoorType.USERDEFINEDDouble2Door;
                else
                    doorType = DoorType.USERDEFINED;
            }

            // Any pairing not matched above ends as USERDEFINED. For example, three folding
            // records on FOLDING_TO_LEFT give USERDEFINED, because FoldingDouble needs exactly
            // two.
            return doorType;
        }

        /// <summary>
        /// Maps the style-level enum alone, with no panel information. Both members of each
        /// left/right pair give the same DoorType. Values without a case, including USERDEFINED and
        /// NOTDEFINED, give USERDEFINED.
        /// </summary>
        public static DoorType GetAcadDoorType(enumDoorOperationType ifcDoorOperationType)
        {
            switch (ifcDoorOperationType)
            {
                // Double-door styles map to the Across variants here. The panel-aware overloads
                // keep this only when no panel data exists; otherwise they reassign it, for
                // example to SliderDouble4_0 for two sliding panels on this style.
                case enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING:
                    return DoorType.DoubleSwingLeftAcross;
                case enumDoorOperationType.DOUBLE_DOOR_DOUBLE_SWING:
                    return DoorType.DoubleSwingAcross;
                case enumDoorOperationType.SINGLE_SWING_LEFT:
                case enumDoorOperationType.SINGLE_SWING_RIGHT:
                    return DoorType.SingleSwingLeft;
                case enumDoorOperationType.DOUBLE_SWING_LEFT:
                case enumDoorOperationType.DOUBLE_SWING_RIGHT:
                    return DoorType.DoubleSwingLeft;
                // Both opposite-swing styles share one DoorType; HasToBeFlipped tells them apart,
                // but only for two swinging panels on the right-hand one.
                case enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT:
                case enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT:
                    return DoorType.DoubleSingleSwingSliderAcross;
                case enumDoorOperationType.SLIDING_TO_LEFT:
                case enumDoorOperationType.SLIDING_TO_RIGHT:
                    return DoorType.SliderSingleLeft;
                case enumDoorOperationType.DOUBLE_DOOR_SLIDING:
                    return DoorType.SliderDouble;
                case enumDoorOperationType.FOLDING_TO_LEFT:
                case enumDoorOperationType.FOLDING_TO_RIGHT:
                    return DoorType.FoldingLeft;
                case enumDoorOperationType.DOUBLE_DOOR_FOLDING:
                    return DoorType.FoldingAcross;
                case enumDoorOperationType.REVOLVING:
                    return DoorType.Revolving;
                case enumDoorOperationType.ROLLINGUP:
                    return DoorType.RollingUp;
                default:
                    return DoorType.USERDEFINED;
            }
        }
 
        /// <summary>
        /// String twin of the enum mapper, used on the cache-node path. It lists the same pairs as
        /// the enum overload. A null string matches no case and gives USERDEFINED.
        /// </summary>
        public static DoorType GetAcadDoorType(string ifcDoorOperationType)
        {
            switch (ifcDoorOperationType)
            {
                case s_doorOT_DoubleDoorSingleSwing:
                    return DoorType.DoubleSwingLeftAcross;
                case s_doorOT_DoubleDoorDoubleSwing:
                    return DoorType.DoubleSwingAcross;
                case s_doorOT_SingleSwingLeft:
                case s_doorOT_SingleSwingRight:
                    return DoorType.SingleSwingLeft;

                case s_doorOT_DoubleSwingLeft:
                case s_doorOT_DoubleSwingRight:
                    return DoorType.DoubleSwingLeft;

                case s_doorOT_DoubleDoorSingleSwingOppositeLeft:
                case s_doorOT_DoubleDoorSingleSwingOppositeRight:
                    return DoorType.DoubleSingleSwingSliderAcross;

                case s_doorOT_SlidingToLeft:
                case s_doorOT_SlidingToRight:
                    return DoorType.SliderSingleLeft;

                case s_doorOT_DoubleDoorSliding:
                    return DoorType.SliderDouble;

                case s_doorOT_FoldingToLeft:
                case s_doorOT_FoldingToRight:
                    return DoorType.FoldingLeft;

                case s_doorOT_DoubleDoorFolding:
                    return DoorType.FoldingAcross;
                case s_doorOT_Revolving:
                    return DoorType.Revolving;
                case s_doorOT_RollingUp:
                    return DoorType.RollingUp;
                // These sit beside default, so they give the same result as every unknown string,
                // including the IFC4 SWING_FIXED values.
                case s_doorOT_UserDefined:
                case s_doorOT_Undefined:
                default:
                    return DoorType.USERDEFINED;
            }
        }

        // This method handle Split Double Doors
        private static bool DoubleDoorHandled(ref FwDoorStyle fwStyle,
                                              ref DoorType acadDoorType)
        {
            // Catches double-door pairings of first-panel type and style type and writes the
            // result into acadDoorType. It returns true only when it wrote a value, so the caller
            // can return at once. On false, acadDoorType is left as the caller set it.
            IList<FwDoorPanel> fwDoorPanels = fwStyle.DoorPanels;
            // No panels means nothing to pair, so the caller keeps its style-level value.
            if (fwDoorPanels.Count == 0)
                return false;

            FwDoorPanel thisPanel = fwDoorPanels[0];

            if (thisPanel.OperationType == enumDoorPanelOperationType.SWINGING &&
                fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING)
            {
                acadDoorType = DoorType.DoubleSwingLeftAcross;
                return true;
            }
            else if (thisPanel.OperationType == enumDoorPanelOperationType.DOUBLE_ACTING &&
                fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_DOUBLE_SWING)
            {
                acadDoorType = DoorType.DoubleSwingAcross;
                return true;
            } // single doors on double doors
            else if (thisPanel.OperationType == enumDoorPanelOperationType.SWINGING
                && (fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT
                    || fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT))
            {
                acadDoorType = DoorType.DoubleSingleSwingSliderAcross;
                return true;
            }
            else if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING
                        && fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SLIDING
                        && fwDoorPanels.Count == 2)
            {
                // Only the sliding pairing checks the count. Three sliding panels on
                // DOUBLE_DOOR_SLIDING are not handled here and reach SliderDouble6_0 in the
                // caller.
                acadDoorType = DoorType.SliderDouble;
                return true;
            }
            else if (thisPanel.OperationType == enumDoorPanelOperationType.FOLDING
                        && fwStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_FOLDING)
            {
                acadDoorType = DoorType.FoldingAcross;
                return true;
            }
            return false;
        }

        // This method handle Split Double Doors
        private static bool DoubleDoorHandled(string ifcDoorOperationType, string ifcDoorPanelOperationType,
                                              ref DoorType acadDoorType)
        {
            // String version of the check. A null or empty value on either side returns false,
            // which covers a cache node with no PanelOperation value. The pairings mirror the
            // framework version, except that the sliding pairing needs no panel count.
            if (string.IsNullOrEmpty(ifcDoorOperationType) || string.IsNullOrEmpty(ifcDoorPanelOperationType))
                return false;

            if (ifcDoorPanelOperationType == s_doorPanelOT_Swinging &&
                ifcDoorOperationType == s_doorOT_DoubleDoorSingleSwing)
            {
                acadDoorType = DoorType.DoubleSwingLeftAcross;
                return true;
            }
            if (ifcDoorPanelOperationType == s_doorPanelOT_DoubleActing &&
                ifcDoorOperationType == s_doorOT_DoubleDoorDoubleSwing)
            {
                acadDoorType = DoorType.DoubleSwingAcross;
                return true;
            } // single doors on double doors
            if (ifcDoorPanelOperationType == s_doorPanelOT_Swinging
                        && (ifcDoorOperationType == s_doorOT_DoubleDoorSingleSwingOppositeLeft
                             || ifcDoorOperationType == s_doorOT_DoubleDoorSingleSwingOppositeRight))
            {
                acadDoorType = DoorType.DoubleSingleSwingSliderAcross;
                return true;
            }
            if (ifcDoorPanelOperationType == s_doorPanelOT_Sliding
                        && ifcDoorOperationType == s_doorOT_DoubleDoorSliding)
            {
                acadDoorType = DoorType.SliderDouble;
                return true;
            }
            if (ifcDoorPanelOperationType == s_doorPanelOT_Folding
                        && ifcDoorOperationType == s_doorOT_DoubleDoorFolding)
            {
                acadDoorType = DoorType.FoldingAcross;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Reports whether a framework door style is right-handed. This is needed because
        /// GetAcadDoorType maps left and right styles to the same Left DoorType. A null style or an
        /// FwStyleNull gives false.
        /// </summary>
        public static bool HasToBeFlipped(FwStyleBase fwStyle)
        {
            if (fwStyle == null)
                return false;

            if (fwStyle is FwStyleNull)
                return false;

            FwDoorStyle fwDoorStyle = fwStyle as FwDoorStyle;

            IList<FwDoorPanel> fwDoorPanels = fwDoorStyle.DoorPanels;

            // Without panels only the style type counts. Any of the four right-hand single-leaf
            // types returns true.
            if (fwDoorPanels.Count == 0)
            {
                if (fwDoorStyle.OperationType == enumDoorOperationType.SINGLE_SWING_RIGHT)
                    return true;
                else if (fwDoorStyle.OperationType == enumDoorOperationType.DOUBLE_SWING_RIGHT)
                    return true;
                else if (fwDoorStyle.OperationType == enumDoorOperationType.SLIDING_TO_RIGHT)
                    return true;
                else if (fwDoorStyle.OperationType == enumDoorOperationType.FOLDING_TO_RIGHT)
                    return true;
                else
                    return false;
            }

            FwDoorPanel thisPanel = fwDoorPanels[0];

            // With one panel, the result is true only when the panel type agrees with the
            // right-hand style, as a SWINGING panel does with SINGLE_SWING_RIGHT. A SLIDING panel
            // on SINGLE_SWING_RIGHT gives false, although the same style without panels would give
            // true.
            if (fwDoorPanels.Count == 1)
            {
                switch (thisPanel.OperationType)
                {
                    case enumDoorPanelOperationType.SWINGING:
                        if (fwDoorStyle.OperationType == enumDoorOperationType.SINGLE_SWING_RIGHT)
                            return true;
                        break;
                    case enumDoorPanelOperationType.DOUBLE_ACTING:
                        if (fwDoorStyle.OperationType == enumDoorOperationType.DOUBLE_SWING_RIGHT)
                            return true;
                        break;
                    case enumDoorPanelOperationType.SLIDING:
                        if (fwDoorStyle.OperationType == enumDoorOperationType.SLIDING_TO_RIGHT)
                            return true;
                        break;
                    case enumDoorPanelOperationType.FOLDING:
                        if (fwDoorStyle.OperationType == enumDoorOperationType.FOLDING_TO_RIGHT)
                            return true;
                        break;
                }
            }
            else if (fwDoorPanels.Count == 2)
            {
                // With two panels, only these three pairings flip. With three or more panels the
                // method skips both branches and returns false.
                if (thisPanel.OperationType == enumDoorPanelOperationType.SWINGING &&
                    fwDoorStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT)
                    return true;
                if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING && // remote check on doorType
                    fwDoorStyle.OperationType == enumDoorOperationType.SLIDING_TO_RIGHT)
                    return true;
                // DOUBLE_DOOR_SLIDING with two sliding panels flips even though the type names no
                // side. GetAcadDoorType maps the same pairing to SliderDouble.
                if (thisPanel.OperationType == enumDoorPanelOperationType.SLIDING && // remote check on doorType
                    fwDoorStyle.OperationType == enumDoorOperationType.DOUBLE_DOOR_SLIDING)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cache-node counterpart of the framework overload. It reads the same values as
        /// GetAcadDoorType: the OperationType string with the NOTDEFINED fallback, and the number
        /// of panel records. A null node gives false.
        /// </summary>
        public static bool HasToBeFlipped(AecIfcCacheNode styleNode)
        {
            if (styleNode == null)
                return false;

            string operationType = AecIfcCacheUtils.GetAttributeValueOrDefault(styleNode, s_doorStyleAttr_OperationType, s_doorOT_Undefined);
            int num = styleNode.GetSpecialAttributes(s_customPset_DoorPanel).Count();

            // Unlike the framework overload, a panel-less node whose type is not right-handed does
            // not return here. It falls through, and since the count is neither one nor two, the
            // method ends with false.
            if (num == 0)
            {
                if (operationType == s_doorOT_SingleSwingRight ||
                    operationType == s_doorOT_DoubleSwingRight ||
                    operationType == s_doorOT_SlidingToRight ||
                    operationType == s_doorOT_FoldingToRight)
                    return true;
            }

            // Empty when absent, which matches no comparison below, so the result is false.
            string panelOperationType = styleNode.GetSpecialAttrValueOrDefault(s_customPset_DoorPanel,
                                                                        s_doorPanelProp_PanelOperation, string.Empty);

            if (num == 1)
            {
                switch (panelOperationType)
                {
                    case s_doorPanelOT_Swinging:
                        if (operationType == s_doorOT_SingleSwingRight)
                            return true;
                        break;
                    case s_doorPanelOT_DoubleActing:
                        if (operationType == s_doorOT_DoubleSwingRight)
                            return true;
                        break;
                    case s_doorPanelOT_Sliding:
                        if (operationType == s_doorOT_SlidingToRight)
                            return true;
                        break;
                    case s_doorPanelOT_Folding:
                        if (operationType == s_doorOT_FoldingToRight)
                            return true;
                        break;
                }
            }
            else if (num == 2)
            {
                // The same three two-panel pairings as the framework overload. Other counts and
                // pairings fall through to false.
                if (panelOperationType == s_doorPanelOT_Swinging &&
                    operationType == s_doorOT_DoubleDoorSingleSwingOppositeRight)
                    return true;
                if (panelOperationType == s_doorPanelOT_Sliding && // remote check on doorType
                    operationType == s_doorOT_SlidingToRight)
                    return true;
                if (panelOperationType == s_doorPanelOT_Sliding && // remote check on doorType
                    operationType == s_doorOT_DoubleDoorSliding)
                    return true;
            }

            return false;
        }
    }
}
