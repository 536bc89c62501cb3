/*
 * Maps an IFC window style onto an AEC WindowType, and holds the IFC property set names, property
 * names and enumeration strings that window code refers to. Two overloads of
 * DetermineAcadWindowType apply the same decision table to different inputs. One reads an
 * FwWindowStyle, whose panels and operation types are enums. The other reads an AecIfcCacheNode,
 * whose panel data sits in special attribute dictionaries keyed by the IfcWindowPanelProperties
 * set name and is compared as strings. In both, zero panels or three or more panels give
 * WindowType.Undefined, one panel is decided mainly by its operation type, and two panels are
 * decided by the style operation type together with the pair of panel operation types.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Aec.Arch.DatabaseServices;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Holds only constants and static methods, so no instance state is shared between callers.
    /// </summary>
    internal class OpWindowUtils
    {
        /// <summary>
        /// Empty public constructor; both mapping methods are static, so callers need no instance
        /// to use them.
        /// </summary>
        public OpWindowUtils()
        {
        }

        /// <summary>
        /// Names of the IFC property sets holding window panel and window lining data
        /// </summary>
        public const String s_customPset_WindowPanel = "IfcWindowPanelProperties";
        public const String s_customPset_WindowFrame = "IfcWindowLiningProperties";

        /// <summary>
        /// Attribute names used in the Property Data API
        /// </summary>
        public const String s_winAttr_OperationType = "OperationType";

        /// <summary>
        /// Hardcoded properties used to customize corner window geometry
        /// </summary>
        public const String s_winProp_CornerWindowFlag = "CornerWindowFlag";
        public const String s_winProp_CornerWindowMeasureType = "CornerWindowMeasureType";
        public const String s_winProp_CornerWindowWidth1 = "CornerWindowWidth1";
        public const String s_winProp_CornerWindowWidth2 = "CornerWindowWidth2";
        public const String s_winProp_CornerWindowAngle = "CornerWindowAngle";
        public const String s_winProp_CornerWindowIsAtStart = "CornerWindowIsAtStart";

        /// <summary>
        /// Hardcoded ADT window style properties
        /// </summary>
        public const String s_winStyleADTProp_AdjustToWallWidth = "AdjustToWallWidth";
        public const String s_winStyleADTProp_SashDepth = "SashDepth";
        public const String s_winStyleADTProp_SashWidth = "SashWidth";
        public const String s_winStyleADTProp_GlassThickness = "GlassThickness";


        /// <summary>
        /// IFC default for OperationType of IfcWindowType Entity of pyhsical window
        /// This is the IFC PSET properties we hardcoded as strings
        /// </summary>
        public const String s_windowOT_SinglePanel = "SINGLE_PANEL";
        public const String s_windowOT_DoublePanelVertical = "DOUBLE_PANEL_VERTICAL";
        public const String s_windowOT_DoublePanelHorizontal = "DOUBLE_PANEL_HORIZONTAL";
        public const String s_windowOT_TriplePanelVertical = "TRIPLE_PANEL_VERTICAL";
        public const String s_windowOT_TriplePanelBottom = "TRIPLE_PANEL_BOTTOM";
        public const String s_windowOT_TriplePanelTop = "TRIPLE_PANEL_TOP";
        public const String s_windowOT_TriplePanelLeft = "TRIPLE_PANEL_LEFT";
        public const String s_windowOT_TriplePanelRight = "TRIPLE_PANEL_RIGHT";
        public const String s_windowOT_TriplePanelHorizontal = "TRIPLE_PANEL_HORIZONTAL";
        /// <summary>
        /// With USERDEFINED or NOTDEFINED as the style operation type, a two-panel style passes
        /// neither the vertical nor the horizontal test and maps to Undefined. One-panel styles
        /// still map by panel type, except FIXEDCASEMENT, which needs SINGLE_PANEL.
        /// </summary>
        public const String s_windowOT_UserDefined = "USERDEFINED";
        public const String s_windowOT_Undefined = "NOTDEFINED";

        /// <summary>
        /// IFC default for OperationType of IfcWindowPanelProperties Entity of pyhsical window
        /// This is the IFC PSET properties and hardcoded as strings
        /// </summary>
        public const String s_winPanelProp_OperationType = "OperationType";
        /// <summary>
        /// The cache overload's switch and pair tests compare against these panel strings exactly
        /// and case-sensitively, so a value in other casing maps to Undefined.
        /// </summary>
        public const String s_winPanelOT_SideHungRightHand = "SIDEHUNGRIGHTHAND";
        public const String s_winPanelOT_SideHungLeftHand = "SIDEHUNGLEFTHAND";
        public const String s_winPanelOT_TiltAndTurnRightHand = "TILTANDTURNRIGHTHAND";
        public const String s_winPanelOT_TiltAndTurnLeftHand = "TILTANDTURNLEFTHAND";
        public const String s_winPanelOT_TopHung = "TOPHUNG";
        public const String s_winPanelOT_BottomHung = "BOTTOMHUNG";
        public const String s_winPanelOT_PivotHorizontal = "PIVOTHORIZONTAL";
        public const String s_winPanelOT_PivotVertical = "PIVOTVERTICAL";
        public const String s_winPanelOT_SlidingHorizontal = "SLIDINGHORIZONTAL";
        public const String s_winPanelOT_SlidingVertical = "SLIDINGVERTICAL";
        public const String s_winPanelOT_RemovableCasement = "REMOVABLECASEMENT";
        public const String s_winPanelOT_FixedCasement = "FIXEDCASEMENT";
        public const String s_winPanelOT_Other = "Other";
        public const String s_winPanelOT_Undefined = "NOTDEFINED";

        /// <summary>
        /// IFC default for IfcWindowFrameProperties Entity of pyhsical window
        /// This is the IFC PSET properties and hardcoded as strings
        /// </summary>
        public const String s_winFrameProp_LiningThickness = "LiningThickness";
        public const String s_winFrameProp_LiningDepth = "LiningDepth";

       
        /// <summary>
        /// Converts a physical IFC window style with one or two panels into AEC WindowType
        /// </summary>
        /// <param name="fwStyle"></param>
        public static WindowType DetermineAcadWindowType(ref FwWindowStyle fwStyle)
        {
            // Undefined is the result for every input that the tests below do not match, including
            // styles with three or more panels.
            WindowType acadWindowType = WindowType.Undefined;

            IList<FwWindowPanel> panels = fwStyle.WindowPanels;

            // An empty panel list returns Undefined before panels[0] is read, so the index below
            // never runs on an empty list.
            if (panels.Count == 0)
            {
                return acadWindowType;
            }

            FwWindowPanel panel1 = panels[0];

            // With one panel, its operation type decides the result; the style operation type
            // matters only for FIXEDCASEMENT.
            if (panels.Count == 1)
            {
                switch (panel1.OperationType)
                {
                    // A fixed panel maps to Fixed only when the style is SINGLE_PANEL. Otherwise
                    // the break leaves Undefined, e.g. FIXEDCASEMENT under DOUBLE_PANEL_VERTICAL
                    // returns Undefined.
                    case enumWindowPanelOperationType.FIXEDCASEMENT:
                        if (fwStyle.OperationType == enumWindowOperationType.SINGLE_PANEL)
                        {
                            acadWindowType = WindowType.Fixed;
                        }
                        break;
                    // Left-hand and right-hand side-hung panels both map to Casement, so
                    // handedness is not carried into the result.
                    case enumWindowPanelOperationType.SIDEHUNGLEFTHAND:
                        acadWindowType = WindowType.Casement;
                        break;
                    case enumWindowPanelOperationType.SIDEHUNGRIGHTHAND:
                        acadWindowType = WindowType.Casement;
                        break;
                    case enumWindowPanelOperationType.TOPHUNG:
                        acadWindowType = WindowType.Awning;
                        break;
                    case enumWindowPanelOperationType.BOTTOMHUNG:
                        acadWindowType = WindowType.Hopper;
                        break;
                    case enumWindowPanelOperationType.PIVOTVERTICAL:
                        acadWindowType = WindowType.PivotVertical;
                        break;
                    case enumWindowPanelOperationType.PIVOTHORIZONTAL:
                        acadWindowType = WindowType.PivotHorizontal;
                        break;
                    // Remaining panel types, such as SLIDINGHORIZONTAL or SLIDINGVERTICAL on a
                    // single panel, have no one-panel AEC type here.
                    default:
                        acadWindowType = WindowType.Undefined;
                        break;
                }

                return acadWindowType;
            }

            // Two panels: the tests run in a fixed order and the first match returns, so a pair
            // matching two tests gets the earlier type.
            if (panels.Count == 2)
            {
                FwWindowPanel panel2 = panels[1];

                // For DOUBLE_PANEL_VERTICAL, a side-hung pair of opposite hands in either order
                // gives DoubleLeaf, e.g. SIDEHUNGLEFTHAND then SIDEHUNGRIGHTHAND. Two panels of
                // the same hand do not match.
                if (fwStyle.OperationType == enumWindowOperationType.DOUBLE_PANEL_VERTICAL)
                {
                    if ((panel1.OperationType == enumWindowPanelOperationType.SIDEHUNGRIGHTHAND &&
                         panel2.OperationType == enumWindowPanelOperationType.SIDEHUNGLEFTHAND) ||
                        (panel1.OperationType == enumWindowPanelOperationType.SIDEHUNGLEFTHAND &&
                         panel2.OperationType == enumWindowPanelOperationType.SIDEHUNGRIGHTHAND))
                    {
                        acadWindowType = WindowType.DoubleLeaf;
                        return acadWindowType;
                    }

                    // A single SLIDINGHORIZONTAL panel is enough for SlidingV; the other panel's
                    // type is not checked.
                    if (panel1.OperationType == enumWindowPanelOperationType.SLIDINGHORIZONTAL ||
                        panel2.OperationType == enumWindowPanelOperationType.SLIDINGHORIZONTAL)
                    {
                        acadWindowType = WindowType.SlidingV;
                        return acadWindowType;
                    }
                }

                // A vertical style that matched neither test above also fails this test, because
                // the style operation type cannot be both values, so it ends as Undefined.
                if (fwStyle.OperationType == enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL)
                {
                    if ((panel1.OperationType == enumWindowPanelOperationType.SLIDINGVERTICAL ||
                         panel2.OperationType == enumWindowPanelOperationType.SLIDINGVERTICAL))
                    {
                        acadWindowType = WindowType.Sliding;
                        return acadWindowType;
                    }

                    if (panel1.OperationType == enumWindowPanelOperationType.FIXEDCASEMENT &&
                        panel2.OperationType == enumWindowPanelOperationType.SLIDINGVERTICAL ||
                        panel1.OperationType == enumWindowPanelOperationType.SLIDINGVERTICAL &&
                        panel2.OperationType == enumWindowPanelOperationType.FIXEDCASEMENT)
                    {
                        acadWindowType = WindowType.DoubleHung;
                        return acadWindowType;
                    }

                    // && binds tighter than ||, so this reads as (TOPHUNG and FIXEDCASEMENT) or
                    // (FIXEDCASEMENT and TOPHUNG): a top-hung panel with a fixed one, in either
                    // order, gives ModernAwning.
                    if (panel1.OperationType == enumWindowPanelOperationType.TOPHUNG &&
                        panel2.OperationType == enumWindowPanelOperationType.FIXEDCASEMENT ||
                        panel1.OperationType == enumWindowPanelOperationType.FIXEDCASEMENT &&
                        panel2.OperationType == enumWindowPanelOperationType.TOPHUNG)
                    {
                        acadWindowType = WindowType.ModernAwning;
                        return acadWindowType;
                    }

                    // Any pair containing a BOTTOMHUNG panel gives ModernHopper, whatever the
                    // other panel is.
                    if (panel1.OperationType == enumWindowPanelOperationType.BOTTOMHUNG ||
                        panel2.OperationType == enumWindowPanelOperationType.BOTTOMHUNG)
                    {
                        acadWindowType = WindowType.ModernHopper;
                        return acadWindowType;
                    }

                    // We don't have a proper mapping from IFC to AEC window type
                    // we simply do it hardcoded
                    if ( (panel1.PositionType == enumWindowPanelPositionType.BOTTOM &&
                          panel2.PositionType == enumWindowPanelPositionType.TOP) ||
                          panel1.PositionType == enumWindowPanelPositionType.TOP &&
                          panel2.PositionType == enumWindowPanelPositionType.BOTTOM)
                    {
                        // This fallback is keyed on panel positions rather than operation types. A
                        // BOTTOM and a TOP panel in either order log a warning that carries the
                        // style's IFC line number, so the defaulted window can be traced to its
                        // source entity.
                        String warningMsg = String.Format(
                            "No proper window type can be mapped from IFC to ADT " +
                            "for this double panel window " +
                            "({0}), defaulting to \"Double Hung\"\n",
                            fwStyle.GetOdIfcLineNumber().ToString()
                        );

                        AppLogger.LogWarning(warningMsg);

                        acadWindowType = WindowType.DoubleHung;
                        return acadWindowType;
                    }
                }
            }

            return acadWindowType;
        }

        /// <summary>
        /// Applies the same decision table as the FwWindowStyle overload, but reads from a cache
        /// node. Panel data comes from the IfcWindowPanelProperties special attribute dictionaries,
        /// and every operation type is a string, so a missing attribute becomes String.Empty and
        /// ends as Undefined. A null node returns Undefined.
        /// </summary>
        public static WindowType DetermineAcadWindowType(AecIfcCacheNode styleNode)
        {
            WindowType acadWindowType = WindowType.Undefined;

            if (styleNode == null)
            {
                return acadWindowType;
            }

            // IFC window style has to have at least one window panel
            Int32 panelCount = styleNode.GetSpecialAttributes(
                OpWindowUtils.s_customPset_WindowPanel
            ).Count();

            // The count of panel dictionaries stands in for the panel count; with none there is no
            // panel data, so the result is Undefined.
            if (panelCount == 0)
            {
                return acadWindowType;
            }

            // panel1OpType is read through the node-level helper with String.Empty as the default,
            // so a missing value matches no case below.
            String panel1OpType = styleNode.GetSpecialAttrValueOrDefault<String>(
                OpWindowUtils.s_customPset_WindowPanel,
                OpWindowUtils.s_winPanelProp_OperationType,
                String.Empty
                );
                
            // We are working on window style level, this is not affected
            // by window panel
            String styleOperationType = styleNode.GetAttributeValueOrDefault<String>(
                "OperationType",
                String.Empty
            );

            // One panel: the same mapping as the enum overload, done as a string switch. For
            // example "TOPHUNG" gives Awning, while "tophung" gives Undefined.
            if (panelCount == 1)
            {
                switch (panel1OpType)
                {
                    // FIXEDCASEMENT maps to Fixed only when the style string is exactly
                    // SINGLE_PANEL; under any other style it stays Undefined.
                    case OpWindowUtils.s_winPanelOT_FixedCasement:
                        if (styleOperationType == OpWindowUtils.s_windowOT_SinglePanel)
                        {
                            acadWindowType = WindowType.Fixed;
                        }
                        break;
                    case OpWindowUtils.s_winPanelOT_SideHungRightHand: // single panel
                        acadWindowType = WindowType.Casement;
                        break;
                    case OpWindowUtils.s_winPanelOT_SideHungLeftHand:
                        acadWindowType = WindowType.Casement;
                        break;
                    case OpWindowUtils.s_winPanelOT_BottomHung: // hopper with one panel
                        acadWindowType = WindowType.Hopper;
                        break;
                    case OpWindowUtils.s_winPanelOT_TopHung:
                        acadWindowType = WindowType.Awning;
                        break;
                    case OpWindowUtils.s_winPanelOT_PivotVertical:
                        acadWindowType = WindowType.PivotVertical;
                        break;
                    case OpWindowUtils.s_winPanelOT_PivotHorizontal:
                        acadWindowType = WindowType.PivotHorizontal;
                        break;
                    default:
                        acadWindowType = WindowType.Undefined;
                        break;
                }

                return acadWindowType;
            }

            if (panelCount == 2)
            {
                // Last() walks the panel dictionary sequence again; with exactly two dictionaries
                // it returns the second, which supplies panel2OpType.
                AecIfcSpecialAttrDictionary panelPset = styleNode.GetSpecialAttributes(
                                                        OpWindowUtils.s_customPset_WindowPanel
                                                        ).Last();
                String panel2OpType = panelPset.GetAttributeValueOrDefault<String>(
                    OpWindowUtils.s_winPanelProp_OperationType,
                    String.Empty
                    );

                // Vertical double panel: an opposite-hand side-hung pair gives DoubleLeaf, and any
                // SLIDINGHORIZONTAL panel gives SlidingV, in the same order as the enum overload.
                if (styleOperationType == OpWindowUtils.s_windowOT_DoublePanelVertical)
                {
                    if ((panel1OpType == OpWindowUtils.s_winPanelOT_SideHungRightHand &&
                         panel2OpType == OpWindowUtils.s_winPanelOT_SideHungLeftHand) ||
                        (panel1OpType == OpWindowUtils.s_winPanelOT_SideHungLeftHand &&
                         panel2OpType == OpWindowUtils.s_winPanelOT_SideHungRightHand))
                    {
                        acadWindowType = WindowType.DoubleLeaf;
                        return acadWindowType;
                    }

                    if (panel1OpType == OpWindowUtils.s_winPanelOT_SlidingHorizontal ||
                        panel2OpType == OpWindowUtils.s_winPanelOT_SlidingHorizontal)
                    {
                        acadWindowType = WindowType.SlidingV;
                        return acadWindowType;
                    }
                }

                // Horizontal double panel: the tests run in the same order as the enum overload,
                // and the first match returns.
                if (styleOperationType == OpWindowUtils.s_windowOT_DoublePanelHorizontal)
                {
                    if ((panel1OpType == OpWindowUtils.s_winPanelOT_SlidingVertical ||
                         panel2OpType == OpWindowUtils.s_winPanelOT_SlidingVertical))
                    {
                        acadWindowType = WindowType.Sliding;
                        return acadWindowType;
                    }

                    if (panel1OpType == OpWindowUtils.s_winPanelOT_FixedCasement &&
                        panel2OpType == OpWindowUtils.s_winPanelOT_SlidingVertical ||
                        panel1OpType == OpWindowUtils.s_winPanelOT_SlidingVertical &&
                        panel2OpType == OpWindowUtils.s_winPanelOT_FixedCasement)
                    {
                        acadWindowType = WindowType.DoubleHung;
                        return acadWindowType;
                    }

                    if (panel1OpType == OpWindowUtils.s_winPanelOT_TopHung &&
                        panel2OpType == OpWindowUtils.s_winPanelOT_FixedCasement ||
                        panel1OpType == OpWindowUtils.s_winPanelOT_FixedCasement &&
                        panel2OpType == OpWindowUtils.s_winPanelOT_TopHung)
                    {
                        acadWindowType = WindowType.ModernAwning;
                        return acadWindowType;
                    }

                    if (panel1OpType == OpWindowUtils.s_winPanelOT_BottomHung ||
                        panel2OpType == OpWindowUtils.s_winPanelOT_BottomHung)
                    {
                        acadWindowType = WindowType.ModernHopper;
                        return acadWindowType;
                    }

                    // We don't have a proper mapping from IFC to AEC window type
                    // we simply do it hardcoded
                    if ((panel1OpType == OpWindowUtils.s_winPanelOT_TopHung &&
                          panel2OpType == OpWindowUtils.s_winPanelOT_BottomHung) ||
                          panel1OpType == OpWindowUtils.s_winPanelOT_BottomHung &&
                          panel2OpType == OpWindowUtils.s_winPanelOT_TopHung)
                    {
                        // The warning names the node's StepId, and the result is DoubleHung.
                        String warningMsg = String.Format(
                            "No proper window type can be mapped from IFC to ADT " +
                            "for this double panel window " +
                            "({0}), defaulting to \"Double Hung\"\n",
                            styleNode.StepId
                        );

                        AppLogger.LogWarning(warningMsg);

                        acadWindowType = WindowType.DoubleHung;
                        return acadWindowType;
                    }
                }
            }

            // Three or more panels, and two-panel styles whose operation type is neither
            // double-panel value, end here as Undefined.
            return acadWindowType;
        }
    }
}
