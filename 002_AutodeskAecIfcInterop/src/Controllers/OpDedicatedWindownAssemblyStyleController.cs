/*
 * Builds and caches window assembly styles for IFC window operation types, keyed by operation
 * type, width and height. GetWindowAssemblyStyle clones the database's standard window assembly
 * style under a counter-generated name and then rewrites its nested grid layout. The horizontal
 * and vertical triple types get three equal divisions, and the bottom, top, left and right types
 * go through UpdateAssemblyStyleHelper, which places a manual edge at one third of the height or
 * width and assigns a nested grid to one side. The key converts IFC operation strings through
 * GetFwWindowOperation, validateStyle renames a style whose name clashes, and m_styleMap is
 * cleared whenever Initialize or Cleanup runs.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;


namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    // key : type$width$height --> WindowAssemblyStyle
    public class OpDedicatedWindownAssemblyStyleController : IRegistable, ICleanable, IInitializable, IValidateStyle
    {
        /// <summary>
        /// Dictionary name handed to OpStyleUtils so that a renamed style gets a name that is
        /// unique within window assembly styles.
        /// </summary>
        private readonly string DICTIONARYWINDOWASSEMBLY = "AEC_WINDOW_ASSEMBLY_STYLES";
        private static OpDedicatedWindownAssemblyStyleController m_instance = new OpDedicatedWindownAssemblyStyleController();
        /// <summary>
        /// Maps each key to the style created for it, so windows with the same type and size share
        /// one style until the map is cleared.
        /// </summary>
        private IDictionary<OpDedicatedWindownAssemblyStyleKey, ObjectId> m_styleMap = new Dictionary<OpDedicatedWindownAssemblyStyleKey, ObjectId>();

        /// <summary>
        /// Fraction used for the manual edge offset in the odd-shaped cases; for example, a height
        /// of 1.5 gives an offset of 0.5.
        /// </summary>
        private static readonly double SPLITRATIO = 1.0 / 3.0;

        /// <summary>
        /// Keys are equal only when type, width and height all match exactly. Sizes are compared
        /// with ==, so 1.0 and 1.0000001 are different keys and produce separate styles.
        /// </summary>
        public class OpDedicatedWindownAssemblyStyleKey
        {
            private enumWindowOperationType m_type;
            private double m_width;
            private double m_height;

            public OpDedicatedWindownAssemblyStyleKey(enumWindowOperationType type, double width, double height)
            {
                m_type = type;
                m_width = width;
                m_height = height;
            }

            public OpDedicatedWindownAssemblyStyleKey(string winOperationType, double width, double height)
            {
                // Strings pass through GetFwWindowOperation: null or empty becomes UNKNOWN, and
                // any unrecognised string becomes USERDEFINED.
                m_type = OpDedicatedWindownAssemblyStyleController.GetFwWindowOperation(winOperationType);
                m_width = width;
                m_height = height;
            }

            public override bool Equals(object obj)
            {
                // An exact runtime type check rejects other types before the cast, so objKey below
                // is non-null.
                if (obj.GetType() != this.GetType())
                    return false;

                OpDedicatedWindownAssemblyStyleKey objKey = obj as OpDedicatedWindownAssemblyStyleKey;
                return (m_type == objKey.m_type &&
                        m_width == objKey.m_width &&
                        m_height == objKey.m_height);
            }

            public override int GetHashCode()
            {
                // XOR of the three field hashes; equal keys give equal hashes, which the
                // dictionary lookups in GetWindowAssemblyStyle rely on.
                return m_type.GetHashCode() ^ m_width.GetHashCode() ^ m_height.GetHashCode();
            }

            public enumWindowOperationType Type { get { return m_type; } }
            public double Width { get { return m_width; } }
            public double Height { get { return m_height; } }
        }

        public static OpDedicatedWindownAssemblyStyleController GetInstance()
        {
            return m_instance;
        }

        private OpDedicatedWindownAssemblyStyleController()
        {
            Initialize();
        }

        /// <summary>
        /// Returns the cached style for the key, or creates one in a new transaction. The created
        /// style is cached only when the method reaches the end normally.
        /// </summary>
        public ObjectId GetWindowAssemblyStyle(OpDedicatedWindownAssemblyStyleKey key)
        {
            ObjectId styleObjId = ObjectId.Null;
            if (m_styleMap.ContainsKey(key))
            {
                styleObjId = m_styleMap[key];
            }
            else
            {
                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;
                using (Transaction trans = tm.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                    BlockTableRecord btr = (BlockTableRecord)tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);

                    // styleObjId starts as the standard style's id and is replaced by the clone's
                    // id below.
                    ObjectId assemblyStyleId = DictionaryWindowAssemblyStyle.GetStandardStyle(db);
                    styleObjId = assemblyStyleId;
                    WindowAssemblyStyle assemblyStyle = tm.GetObject(assemblyStyleId, OpenMode.ForRead) as WindowAssemblyStyle;

                    DictionaryWindowAssemblyStyle nestedAssemblyStyleDictionary = new DictionaryWindowAssemblyStyle(db);

                    // The counter is advanced before the name is read, so every uncached call uses
                    // up one counter value, even when an existing style is returned below.
                    OpStaticCounters.Increment(kCounterType.OpWindowAssemblyStyle);
                    string strAssemblyStyleName = OpStaticCounters.GetIncrementedName(kCounterType.OpWindowAssemblyStyle);

                    FwWindowStyle fwStyle = new FwWindowStyle(ref strAssemblyStyleName);
                    // When the validator finds a matching style in the database, its id is
                    // returned at once. The using block then disposes the transaction without
                    // Commit, and nothing is added to m_styleMap, so the same key repeats this
                    // lookup on the next call.
                    ObjectId objId = OpValidator.GetInstance().ExistInDatabase(this, fwStyle);
                    if (OpUtils.IsValidObjectId(objId))
                        return objId;

                    // Copies the standard assembly style under fwStyle.Name; every later change is
                    // made to this copy, not to the standard style.
                    styleObjId = nestedAssemblyStyleDictionary.CloneEntry(assemblyStyle, fwStyle.Name); 

                    // Opened ForWrite because the Create helpers change its component set and grid
                    // definition.
                    WindowAssemblyStyle cloned = tm.GetObject(styleObjId, OpenMode.ForWrite) as WindowAssemblyStyle;
                    // Only the six triple-panel types are handled. SINGLE_PANEL, the double types,
                    // USERDEFINED and UNKNOWN keep an unmodified copy of the standard style.
                    switch (key.Type)
                    {
                        case enumWindowOperationType.TRIPLE_PANEL_HORIZONTAL:
                            {
                                CreateTriplePanelHorizontalAssemblyStyle(ref cloned);
                                break;
                            }
                        case enumWindowOperationType.TRIPLE_PANEL_VERTICAL:
                            {
                                CreateTriplePanelVerticalAssemblyStyle(ref cloned);
                                break;
                            }
                        case enumWindowOperationType.TRIPLE_PANEL_BOTTOM:
                            {
                                CreateTriplePanelBottomAssemblyStyle(key, ref cloned);
                                break;
                            }
                        case enumWindowOperationType.TRIPLE_PANEL_LEFT:
                            {
                                CreateTriplePanelLeftAssemblyStyle(key, ref cloned);
                                break;
                            }
                        case enumWindowOperationType.TRIPLE_PANEL_RIGHT:
                            {
                                CreateTriplePanelRightAssemblyStyle(key, ref cloned);
                                break;
                            }
                        case enumWindowOperationType.TRIPLE_PANEL_TOP:
                            {
                                CreateTriplePanelTopAssemblyStyle(key, ref cloned);
                                break;
                            }
                    }
                    // Committing saves the clone together with its grid changes; the map is
                    // updated only after this.
                    trans.Commit();
                }
                // The id is cached only when it is not Null.
                if (styleObjId != ObjectId.Null)
                {
                    m_styleMap.Add(key, styleObjId);
                }
            }
            return styleObjId;
        }

        /// <summary>
        /// Replaces the clone's divisions with a single divide-by-3 division along West_East and
        /// makes it the main grid's division.
        /// </summary>
        private void CreateTriplePanelHorizontalAssemblyStyle(ref WindowAssemblyStyle style)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // update the main Assembly Style (Grid Layout) e.g. Cell Group
            NestedGridDefinition nestedGridDef = style.GridAssemblyDefinition as NestedGridDefinition;
            if (nestedGridDef != null)
            {
                // add division
                NestedGridDivisionDivideBy horizontalDefinition = new NestedGridDivisionDivideBy();
                horizontalDefinition.SetToStandard(db);
                horizontalDefinition.SubSetDatabaseDefaults(db);
                horizontalDefinition.Name = "Horizontal Division";
                horizontalDefinition.DivisionDirection = DivisionDirection.West_East;
                horizontalDefinition.DivideByCount = 3;
                // Existing divisions copied from the standard style are removed, so the new
                // division is the only one in the set.
                style.ComponentSet.DivisionComponents.Clear();
                style.ComponentSet.DivisionComponents.Add(horizontalDefinition);

                // updated the main assembly's grid layout
                nestedGridDef.GridDivisionId = horizontalDefinition.Id;
            }
        }

        /// <summary>
        /// Same as the horizontal case, but the three-way division runs South_North.
        /// </summary>
        private void CreateTriplePanelVerticalAssemblyStyle(ref WindowAssemblyStyle style)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // update the main Assembly Style (Grid Layout) e.g. Cell Group
            NestedGridDefinition nestedGridDef = style.GridAssemblyDefinition as NestedGridDefinition;
            if (nestedGridDef != null)
            {
                // add division
                NestedGridDivisionDivideBy verticalDefinition = new NestedGridDivisionDivideBy();
                verticalDefinition.SetToStandard(db);
                verticalDefinition.SubSetDatabaseDefaults(db);
                verticalDefinition.Name = "Vertical Division";
                verticalDefinition.DivisionDirection = DivisionDirection.South_North;
                verticalDefinition.DivideByCount = 3;
                style.ComponentSet.DivisionComponents.Clear();
                style.ComponentSet.DivisionComponents.Add(verticalDefinition);

                // updated the main assembly's grid layout
                nestedGridDef.GridDivisionId = verticalDefinition.Id;
            }
        }

        /// <summary>
        /// Bottom case: the vertical-named edge is at West_End offset by one third of the height,
        /// and the other edge is at South_End with no offset. The nested grid goes into the
        /// end-index cell, with the vertical-named division as the primary one. For example, a
        /// height of 0.9 gives an edge offset of 0.3.
        /// </summary>
        private void CreateTriplePanelBottomAssemblyStyle(OpDedicatedWindownAssemblyStyleKey key, ref WindowAssemblyStyle style)
        {
            UpdateAssemblyStyleHelper(ref style,
                                        AxisReference.West_End,
                                        (key.Height * SPLITRATIO),
                                        AxisReference.South_End,
                                        0.0,
                                        false,
                                        false,
                                        true,
                                        true);
        }

        /// <summary>
        /// Top case: differs from the bottom case only in using West_Begin for the first edge and
        /// placing the nested grid in the start-index cell.
        /// </summary>
        private void CreateTriplePanelTopAssemblyStyle(OpDedicatedWindownAssemblyStyleKey key, ref WindowAssemblyStyle style)
        {
            UpdateAssemblyStyleHelper(ref style,
                                        AxisReference.West_Begin,
                                        (key.Height*SPLITRATIO),
                                        AxisReference.South_End,
                                        0.0,
                                        true,
                                        false,
                                        false,
                                        true);
        }

        /// <summary>
        /// Left case: the first edge sits at South_End with no offset, and the second at West_End
        /// offset by one third of the width. The nested grid goes into the end-index cell, with the
        /// horizontal-named division as primary; a width of 1.2 gives an offset of 0.4.
        /// </summary>
        private void CreateTriplePanelLeftAssemblyStyle(OpDedicatedWindownAssemblyStyleKey key, ref WindowAssemblyStyle style)
        {
            UpdateAssemblyStyleHelper(ref style,
                                        AxisReference.South_End,
                                        0.0,
                                        AxisReference.West_End,
                                        (key.Width*SPLITRATIO),
                                        false,
                                        false,
                                        true,
                                        false);

        }

        /// <summary>
        /// Right case: like the left case, but the second edge uses West_Begin and the nested grid
        /// goes into the start-index cell.
        /// </summary>
        private void CreateTriplePanelRightAssemblyStyle(OpDedicatedWindownAssemblyStyleKey key, ref WindowAssemblyStyle style)
        {
            UpdateAssemblyStyleHelper(ref style,
                                        AxisReference.South_End,
                                        0.0,
                                        AxisReference.West_Begin,
                                        (key.Width*SPLITRATIO),
                                        true,
                                        false,
                                        false,
                                        false);

        }

        /// <summary>
        /// The match is exact and case-sensitive: "triple_panel_top" falls to the default and
        /// becomes USERDEFINED, and only null or empty gives UNKNOWN.
        /// </summary>
        private static enumWindowOperationType GetFwWindowOperation(string ifcOperationType)
        {
            if (string.IsNullOrEmpty(ifcOperationType))
                return enumWindowOperationType.UNKNOWN;

            switch(ifcOperationType)
            {
                case "SINGLE_PANEL": return enumWindowOperationType.SINGLE_PANEL;
                case "DOUBLE_PANEL_VERTICAL" : return enumWindowOperationType.DOUBLE_PANEL_VERTICAL;
                case "DOUBLE_PANEL_HORIZONTAL": return enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
                case "TRIPLE_PANEL_VERTICAL": return enumWindowOperationType.TRIPLE_PANEL_VERTICAL;
                case "TRIPLE_PANEL_BOTTOM": return enumWindowOperationType.TRIPLE_PANEL_BOTTOM;
                case "TRIPLE_PANEL_TOP": return enumWindowOperationType.TRIPLE_PANEL_TOP;
                case "TRIPLE_PANEL_LEFT": return enumWindowOperationType.TRIPLE_PANEL_LEFT;
                case "TRIPLE_PANEL_RIGHT": return enumWindowOperationType.TRIPLE_PANEL_RIGHT;
                case "TRIPLE_PANEL_HORIZONTAL" : return enumWindowOperationType.TRIPLE_PANEL_HORIZONTAL;
                case "USERDEFINED":
                default: 
                    return enumWindowOperationType.USERDEFINED;
            }       
        }

        /* Helper Functions for creating Odd Shaped Windows */
        private void UpdateAssemblyStyleHelper( ref WindowAssemblyStyle style,
                                                AxisReference vGridAxisRef,
                                                double vGridOffset,
                                                AxisReference hGridAxisRef,
                                                double hGridOffset,
                                                bool nestedCellAppliedToStart,
                                                bool nestedCellAppliedToMiddle,
                                                bool nestedCellAppliedToEnd,
                                                bool vGridAsPrimary)
        {
            // Builds two manual divisions, each with one edge set by axis reference and offset.
            // One division lays out the main grid and the other a nested copy of that grid, which
            // is assigned to the cell or cells chosen by the three flags.
            Database db = HostApplicationServices.WorkingDatabase;
            // update the main Assembly Style (Grid Layout) e.g. Cell Group
            NestedGridDefinition nestedGridDef = style.GridAssemblyDefinition as NestedGridDefinition;
            if (nestedGridDef != null)
            {
                // add computation for indivisual cells of each cell group - manual edge definition
                NestedGridDivisionManual vGridDefinition = new NestedGridDivisionManual();
                vGridDefinition.SetToStandard(db);
                vGridDefinition.SubSetDatabaseDefaults(db);
                vGridDefinition.Name = "Vertical Division";
                vGridDefinition.DivisionDirection = DivisionDirection.West_East;

                NestedGridDivisionManualEdgeDefinition vEdgeDefinition = new NestedGridDivisionManualEdgeDefinition();
                vEdgeDefinition.SetToStandard(db);
                vEdgeDefinition.SubSetDatabaseDefaults(db);
                vEdgeDefinition.AxisReference = vGridAxisRef;
                vEdgeDefinition.Offset = vGridOffset;

                // Each manual division gets exactly one edge definition.
                vGridDefinition.AddManualEdgeDefinition(vEdgeDefinition);

                // add division
                NestedGridDivisionManual hGridDefinition = new NestedGridDivisionManual();
                hGridDefinition.SetToStandard(db);
                hGridDefinition.SubSetDatabaseDefaults(db);
                hGridDefinition.Name = "Horizontal Division";
                hGridDefinition.DivisionDirection = DivisionDirection.South_North;

                NestedGridDivisionManualEdgeDefinition hEdgeDefinition = new NestedGridDivisionManualEdgeDefinition();
                hEdgeDefinition.SetToStandard(db);
                hEdgeDefinition.SubSetDatabaseDefaults(db);
                hEdgeDefinition.AxisReference = hGridAxisRef;
                hEdgeDefinition.Offset = hGridOffset;

                hGridDefinition.AddManualEdgeDefinition(hEdgeDefinition);

                // After this the style's component set holds exactly these two divisions; anything
                // copied from the standard style is gone.
                style.ComponentSet.DivisionComponents.Clear();
                style.ComponentSet.DivisionComponents.Add(vGridDefinition);
                style.ComponentSet.DivisionComponents.Add(hGridDefinition);

                // create new nested grid
                IndexSpecifierLocation cellSpecifier = new IndexSpecifierLocation();
                cellSpecifier.SetToStandard(db);
                cellSpecifier.SubSetDatabaseDefaults(db);
                cellSpecifier.AppliesToStartIndex = nestedCellAppliedToStart;
                cellSpecifier.AppliesToMiddleIndex = nestedCellAppliedToMiddle;
                cellSpecifier.AppliesToEndIndex = nestedCellAppliedToEnd;

                // The main grid is cloned before its division and cell assignments are changed
                // below, so the copy is taken from the grid as it stood before this method changed
                // it.
                NestedGridDefinition areaFourNestedGridDef = nestedGridDef.Clone() as NestedGridDefinition;
                NestedGridCellAssignment areaFourCellAssignment = new NestedGridCellAssignment();
                areaFourCellAssignment.SetToStandard(db);
                areaFourCellAssignment.SubSetDatabaseDefaults(db);
                areaFourCellAssignment.Name = "Nested Grid";
                areaFourCellAssignment.CellSpecifier = cellSpecifier;
                areaFourCellAssignment.NestedGridDefinition = areaFourNestedGridDef;

                // updated the main assembly's grid layout
                if (vGridAsPrimary)
                {
                    // The primary division lays out the main grid, and the other division lays out
                    // the nested grid inside the selected cell. Bottom and top pass true here;
                    // left and right pass false.
                    nestedGridDef.GridDivisionId = vGridDefinition.Id;
                    areaFourNestedGridDef.GridDivisionId = hGridDefinition.Id;
                }
                else
                {
                    nestedGridDef.GridDivisionId = hGridDefinition.Id;
                    areaFourNestedGridDef.GridDivisionId = vGridDefinition.Id;
                }
                // Adding the assignment attaches the nested grid to the main grid's selected cell.
                nestedGridDef.SpecificCellAssignments.Add(areaFourCellAssignment);
            }
        }

        public void RegisterMe()
        {
            // Registered for initialize and storey cleanup; both callbacks only clear m_styleMap.
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }

        public void Initialize()
        {
            // Drops all cached key-to-style entries. Styles already created stay in the database
            // but are no longer reused through the map.
            m_styleMap.Clear();
        }

        public void Cleanup()
        {
            // Same reset as Initialize.
            m_styleMap.Clear();
        }

        public ObjectId validateStyleATF() // called by ATF
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Always returns ObjectId.Null. Its only effect is to rename the passed style to a unique
        /// incremented name based on the window assembly dictionary and the window assembly style
        /// counter.
        /// </summary>
        public ObjectId validateStyle(FwStyleBase style)
        {
            // no need to update the style for case - overwrite new with other has already taken place
            style.Name = OpStyleUtils.GetUniqueIncrementedStyleName(style.Name, DICTIONARYWINDOWASSEMBLY, kCounterType.OpWindowAssemblyStyle, GetType());
            return ObjectId.Null;
        }
    }
}
