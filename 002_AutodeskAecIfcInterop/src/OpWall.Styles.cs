/*
 * Builds and compares AutoCAD Architecture wall styles for IFC walls. On import, CreateAcadStyle
 * and CreateAcadStdStyle clone the drawing's standard wall style under a free name and strip it to
 * its first component. They then rebuild one component per IFC material layer, giving each a
 * width, edge offset, name and material. UseATF chooses the source: either ATF cache node data or
 * the framework's FwMaterialSelect. On export, CreateFwStyle turns a wall's style into an
 * FwWallStyle. The fingerprint methods reduce an IFC style or an existing AutoCAD style to
 * material names, thicknesses, an offset line and property sets, so that validateStyle and
 * SimilarStyle can reuse a matching style; m_sLastCreatedStyle carries the last chosen name
 * between calls.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;

using AecArchDB = Autodesk.Aec.Arch.DatabaseServices;
using AecArchPropDB = Autodesk.Aec.PropertyData.DatabaseServices;

using AecIfcCoreFwk = Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.Geometry;
using AcadOpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;
using AcadOpenCloseTransaction = Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction;
using AecArchDBStyles = Autodesk.Aec.Arch.DatabaseServices;
using AecArchDBContent = Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.Controllers;
using System.Linq;
namespace Autodesk.Aec.Ifc.Interop
{
    using AutoCAD = Autodesk.AutoCAD.DatabaseServices;

    // Handles IfcWall->AutoCAD Wall Object logic
    internal partial class OpWall
       : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
        #region Properties


        #region StyleCreation

        /// <summary>
        /// Rebuilds the components of wallStyle from ATF material layer set data. The caller must
        /// pass the style open for write and already trimmed to its single first component: layer 0
        /// overwrites Components[0] and every later layer is appended. With N layers the style ends
        /// with N components; with none, Components[0] is left as the standard style had it.
        /// </summary>
        private void CreateAcadWallComponentsATF(ref AecArchDBStyles.WallStyle wallStyle,
                        Autodesk.Aec.Ifc.FrameWork.AecIfcMaterialLayerSetData matLayerData)
        {
            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;

            // Running edge offset of the current layer; it stays at 0.0 unless the instance has a
            // layer set usage, whose offset then becomes the starting point.
            double baseUOffset = 0.0;

            // The cast assumes the node's kInstanceData entry is an AecIfcInstanceData; its
            // DirectionSense is read for every layer below, not only when HasLayerSetUsage is
            // true.
            AecIfcCoreFwk.AecIfcInstanceData pInstanceData =
                (AecIfcCoreFwk.AecIfcInstanceData)ATFCacheNode.GetCustomData(AecIfcCoreFwk.CustomCacheNodeType.kInstanceData);
            if (pInstanceData.HasLayerSetUsage)
            {
                // A non-Y layer set axis is only logged; the offsets below are computed the same
                // way regardless of the axis.
                if (pInstanceData.LayerSetDirection != AecIfcCoreFwk.enumMaterialLayerSetAxis.Y)
                {
                    // It means the Layer set Axis is not Y axis. We suspect the Vertical Alignment not set to Top.
                    String attr = String.Format("Material layer set axis is Not Y, Wall #{0}", FwObject.GetOdIfcLineNumber().ToString());
                    OpLogger.LogAppWarning(this, attr);
                }
                baseUOffset = pInstanceData.Offset;
            }
            double prevThickness = 0.0;
            bool firstLayer = true;
            for (int i = 0; i < matLayerData.MaterialLayers.Count; i++)
            {
                AecIfcCoreFwk.AecIfcMaterialLayerData matLayer = matLayerData.MaterialLayers[i];
                // Worked example with start offset 0 and thicknesses 100 then 200. With a positive
                // sense, layer 0 gets 0+0=0 and layer 1 gets 0+100=100, so layers stack outward.
                // With a negative sense, layer 0 gets 0-100=-100 and layer 1 gets -100-200=-300,
                // so each edge sits one thickness further down.
                baseUOffset = pInstanceData.DirectionSense ? (baseUOffset + prevThickness) : (baseUOffset - matLayer.Thickness);

                AecArchDBStyles.WallStyleComponent styleComponent;
                // The first layer reuses the retained component so the component count matches the
                // layer count instead of keeping a leftover standard component.
                if (firstLayer)
                {
                    styleComponent = wallStyle.Components[0];
                    firstLayer = false;
                }
                else
                {
                    styleComponent = new AecArchDBStyles.WallStyleComponent();
                    // A new component is first given standard and database defaults; the width,
                    // edge offset, name and material set below then overwrite the relevant parts.
                    styleComponent.SetToStandard(db);
                    styleComponent.SubSetDatabaseDefaults(db);
                    wallStyle.Components.Add(styleComponent);

                }

                String matName = Autodesk.Aec.Ifc.FrameWork.AecIfcCacheUtils.GetMaterialName(matLayer);
                // An empty material name keeps whatever name the component already has, either
                // from the standard style or from the defaults just applied.
                if (!String.IsNullOrEmpty(matName))
                {
                    styleComponent.Name = matName;
                }
                // Width and edge offset are set as fixed values, so the component does not follow
                // the wall instance width; GenerateFingerPrint(ObjectId) treats such components as
                // not instance-dependent.
                styleComponent.Position.SetFixedWidth(matLayer.Thickness);
                styleComponent.Position.SetFixedEdgeOffset(baseUOffset);
                // A null ObjectId from the material controller leaves the component's current
                // material untouched.
                AutoCAD.ObjectId matId = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(matLayer);
                if (!matId.IsNull)
                {
                    styleComponent.MaterialId = matId;
                }
                // Remembered so that, with a positive direction sense, the next layer's edge
                // starts right after this one.
                prevThickness = matLayer.Thickness;

            }
        }

        /// <summary>
        /// Framework counterpart of CreateAcadWallComponentsATF, with the same precondition on
        /// wallStyle. It handles three shapes of FwMaterialSelect. A layer set or layer set usage
        /// gives one component per layer. A single material only renames and re-materials the first
        /// component. Any other type is logged and leaves the style as cloned.
        /// </summary>
        private void CreateAcadWallComponentsQUALENIX(ref AecArchDBStyles.WallStyle wallStyle,
                        Autodesk.Aec.Ifc.FrameWork.FwMaterialSelect matComps)
        {
            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;

            double baseUOffset = 0.0;

            if (matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage ||
            matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSet)
            {
                if (matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage)
                {
                    if (matComps.Axis != AecIfcCoreFwk.enumMaterialLayerSetAxis.Y)
                    {
                        // It means the Layer set Axis is not Y axis. We suspect the Vertical Alignment not set to Top.
                        String attr = String.Format("Material layer set axis is Not Y, Wall #{0}", FwObject.GetOdIfcLineNumber().ToString());
                        OpLogger.LogAppWarning(this, attr);
                    }
                    // Only a layer set usage carries an offset; a plain layer set starts its
                    // layers at 0.0.
                    baseUOffset = matComps.Offset;
                }
                double prevThickness = 0.0;
                bool firstLayer = true;
                // Every DirectionSense value other than POSITIVE is treated as negative, so layers
                // stack downward from the offset.
                bool directionSense = matComps.DirectionSense == AecIfcCoreFwk.enumDirectionSense.POSITIVE ? true : false;
                for (int p = 0; p < matComps.ComponentList.Count; p++)
                {
                    AecIfcCoreFwk.FwMaterialSelect.Material matLayer = matComps.ComponentList[p];
                    baseUOffset = directionSense ? (baseUOffset + prevThickness) : (baseUOffset - matLayer.m_thickness);

                    AecArchDBStyles.WallStyleComponent styleComponent;
                    if (firstLayer)
                    {
                        styleComponent = wallStyle.Components[0];
                        firstLayer = false;
                    }
                    else
                    {
                        styleComponent = new AecArchDBStyles.WallStyleComponent();
                        styleComponent.SetToStandard(db);
                        styleComponent.SubSetDatabaseDefaults(db);
                        wallStyle.Components.Add(styleComponent);

                    }

                    if (!String.IsNullOrEmpty(matLayer.m_materialName))
                    {
                        styleComponent.Name = matLayer.m_materialName;
                    }
                    styleComponent.Position.SetFixedWidth(matLayer.m_thickness);
                    styleComponent.Position.SetFixedEdgeOffset(baseUOffset);
                    // MaterialList is indexed in parallel with ComponentList by p; a null entry
                    // leaves the component's material as it was.
                    if (matComps.MaterialList[p] != null)
                    {
                        AecIfcCoreFwk.FwMaterial mat = matComps.MaterialList[p];
                        AutoCAD.ObjectId matId = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(mat);
                        if (!matId.IsNull)
                        {
                            styleComponent.MaterialId = matId;
                        }
                    }
                    prevThickness = matLayer.m_thickness;

                } // for

            } // if (matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage || ...
            else if (matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterial)
            {
                // For a single material only component 0 changes; its width and edge offset stay
                // those of the standard style. A null or unnamed first entry leaves the style
                // completely unchanged.
                if (matComps.ComponentList[0] != null && !String.IsNullOrEmpty(matComps.ComponentList[0].m_materialName))
                {
                    wallStyle.Components[0].Name = matComps.ComponentList[0].m_materialName;

                    AecIfcCoreFwk.FwMaterial mat = matComps.MaterialList[0];
                    AutoCAD.ObjectId matId = OpMaterialDefinitionController.GetInstance().GetMaterialDefinition(mat);
                    if (!matId.IsNull)
                    {
                        wallStyle.Components[0].MaterialId = matId;
                    }
                }
            }
            else
            {
                // The style keeps its one standard component, so the wall is still created, just
                // without IFC material layers.
                String attrMissing = String.Format("Unsupported material type [{0}] , Wall #{1}",
                    matComps.MaterialType.ToString(),
                    FwObject.GetOdIfcLineNumber().ToString());
                OpLogger.LogAppWarning(this, attrMissing);
            }
        }

        /// <summary>
        /// Dispatches on UseATF; both branches return either the standard style id or a newly
        /// cloned style id.
        /// </summary>
        public AutoCAD.ObjectId CreateAcadStdStyle()
        {
            if (UseATF)
            {
                return CreateAcadStdStyleATF();
            }
            else
            {
                return CreateAcadStdStyleQUALENIX();
            }
        }

        /// <summary>
        /// Returns the standard wall style id unless the framework wall is a standard case with
        /// material components. In that case it returns a new clone carrying those layers. All work
        /// happens in one transaction committed before returning.
        /// </summary>
        public AutoCAD.ObjectId CreateAcadStdStyleQUALENIX()
        {
            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;
            AutoCAD.TransactionManager tranMgr = db.TransactionManager;
            AutoCAD.ObjectId ret;
            AecIfcCoreFwk.FwWall pWall = this.FwObject as AecIfcCoreFwk.FwWall;
            using (AutoCAD.Transaction tran = tranMgr.StartTransaction())
            {
                AutoCAD.BlockTable b = (AutoCAD.BlockTable)tranMgr.GetObject(db.BlockTableId, AcadOpenMode.ForRead, false);
                AutoCAD.ObjectId defWallSty = AecArchDBStyles.DictionaryWallStyle.GetStandardStyle(db);
                ret = defWallSty;
                AecArchDBStyles.WallStyle pStyle = tranMgr.GetObject(ret, AcadOpenMode.ForRead) as AecArchDBStyles.WallStyle;
                // For any other wall, nothing is cloned and ret stays the standard style id.
                if (pWall.IsWallStandardCase() && pWall.MaterialComponents != null)
                {
                    AecArchDBStyles.DictionaryWallStyle dictStyle = new AecArchDBStyles.DictionaryWallStyle(db);
                    String strName = String.Empty;
                    // The do-while bumps the counter before each test, so every call consumes at
                    // least one counter value. It loops until the generated name is absent from
                    // the wall style dictionary as seen in this transaction.
                    do
                    {
                        OpStaticCounters.Increment(kCounterType.OpWallStyle);
                        strName = OpStaticCounters.GetIncrementedName(kCounterType.OpWallStyle);
                    } while (dictStyle.Has(strName, tran));
                    // CloneEntry copies the standard style under strName; the clone is then opened
                    // for write so its components can be replaced.
                    ret = dictStyle.CloneEntry(pStyle, strName);
                    AecArchDBStyles.WallStyle clnStyle = tranMgr.GetObject(ret, AcadOpenMode.ForWrite) as AecArchDBStyles.WallStyle;
                    if (clnStyle.Components.Count > 1)
                    {
                        // Removing from the last index down to 1 keeps the remaining indices valid
                        // and leaves only Components[0], which the component builders overwrite
                        // with layer 0.
                        for (int i = clnStyle.Components.Count - 1; i > 0; i--)
                        {
                            clnStyle.Components.RemoveAt(i);
                        }
                    }
                    CreateAcadWallComponentsQUALENIX(ref clnStyle, pWall.MaterialComponents);
                }
                tran.Commit();
            }

            return ret;
        }

        /// <summary>
        /// ATF counterpart of CreateAcadStdStyleQUALENIX. It tests this.IsWallStandardCase and
        /// ATFMatLayerSetData instead of the framework wall, and naming and trimming work the same
        /// way.
        /// </summary>
        public AutoCAD.ObjectId CreateAcadStdStyleATF()
        {
            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;
            AutoCAD.TransactionManager tranMgr = db.TransactionManager;
            AutoCAD.ObjectId ret;
            using (AutoCAD.Transaction tran = tranMgr.StartTransaction())
            {
                AutoCAD.BlockTable b = (AutoCAD.BlockTable)tranMgr.GetObject(db.BlockTableId, AcadOpenMode.ForRead, false);
                AutoCAD.ObjectId defWallSty = AecArchDBStyles.DictionaryWallStyle.GetStandardStyle(db);
                ret = defWallSty;
                AecArchDBStyles.WallStyle pStyle = tranMgr.GetObject(ret, AcadOpenMode.ForRead) as AecArchDBStyles.WallStyle;
                if (this.IsWallStandardCase() && ATFMatLayerSetData != null)
                {
                    AecArchDBStyles.DictionaryWallStyle dictStyle = new AecArchDBStyles.DictionaryWallStyle(db);
                    String strName = String.Empty;
                    do
                    {
                        OpStaticCounters.Increment(kCounterType.OpWallStyle);
                        strName = OpStaticCounters.GetIncrementedName(kCounterType.OpWallStyle);
                    } while (dictStyle.Has(strName, tran));
                    ret = dictStyle.CloneEntry(pStyle, strName);
                    AecArchDBStyles.WallStyle clnStyle = tranMgr.GetObject(ret, AcadOpenMode.ForWrite) as AecArchDBStyles.WallStyle;
                    if (clnStyle.Components.Count > 1)
                    {
                        for (int i = clnStyle.Components.Count - 1; i > 0; i--)
                        {
                            clnStyle.Components.RemoveAt(i);
                        }
                    }
                    CreateAcadWallComponentsATF(ref clnStyle, ATFMatLayerSetData);
                }
                tran.Commit();
            }
            return ret;
        }

        /// <summary>
        /// Creates the wall style of the IfcWallType of the wall, named after it, with its material layers;
        /// the standard wall style when the wall has no IfcWallType
        /// </summary>
        public AutoCAD.ObjectId CreateAcadStyle()
        {
            // With UseATF set, or when the wall has no FwWallStyle, it falls back to
            // CreateAcadStdStyle, which itself chooses the ATF or framework branch.
            AecIfcCoreFwk.FwWallStyle fwWallStyle = FwObject.Style as AecIfcCoreFwk.FwWallStyle;
            if (UseATF || fwWallStyle == null)
            {
                return CreateAcadStdStyle();
            }

            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;
            AutoCAD.TransactionManager tranMgr = db.TransactionManager;
            AutoCAD.ObjectId ret;
            using (AutoCAD.Transaction tran = tranMgr.StartTransaction())
            {
                AutoCAD.ObjectId defWallSty = AecArchDBStyles.DictionaryWallStyle.GetStandardStyle(db);
                AecArchDBStyles.WallStyle pStyle = tranMgr.GetObject(defWallSty, AcadOpenMode.ForRead) as AecArchDBStyles.WallStyle;
                // This runs on the standard style before it is cloned, so whatever it changes on
                // that style is already in place when CloneEntry copies it.
                this.RemovePropSetInStyleCreation(defWallSty);
                AecArchDBStyles.DictionaryWallStyle dictStyle = new AecArchDBStyles.DictionaryWallStyle(db);
                // The IFC type name is preferred. Only an empty name draws from the counter, and
                // here without incrementing it first, unlike the standard-style path.
                String strName = String.IsNullOrEmpty(fwWallStyle.Name) ? OpStaticCounters.GetIncrementedName(kCounterType.OpWallStyle) : fwWallStyle.Name;
                // On a clash the name is passed through OpUtils.GetIncrementedName repeatedly
                // until the dictionary no longer contains it.
                while (dictStyle.Has(strName, tran))
                {
                    strName = OpUtils.GetIncrementedName(strName);
                }
                ret = dictStyle.CloneEntry(pStyle, strName);
                AecArchDBStyles.WallStyle clnStyle = tranMgr.GetObject(ret, AcadOpenMode.ForWrite) as AecArchDBStyles.WallStyle;
                // The loop runs zero times for a style with one or no components, so no count
                // check is needed before it.
                for (int i = clnStyle.Components.Count - 1; i > 0; i--)
                {
                    clnStyle.Components.RemoveAt(i);
                }
                SetGeneralStyleInfo<AecArchDBStyles.WallStyle>(clnStyle, fwWallStyle);
                // The type's own layered components win; the wall instance's material components
                // are the fallback. When both are null, the clone keeps its single standard
                // component.
                AecIfcCoreFwk.FwMaterialSelect matComps = fwWallStyle.LayeredComponents ?? FwObject.MaterialComponents;
                if (matComps != null)
                {
                    CreateAcadWallComponentsQUALENIX(ref clnStyle, matComps);
                }
                // Attributes are imported after the components are built and before the commit, so
                // they land on the finished clone.
                ImportStyleAttributes(s_propIfcWallType, clnStyle, fwWallStyle);
                tran.Commit();
            }
            return ret;
        }

        /// <summary>
        /// Creates the IfcWallType of the style of the wall, with its material layers and property sets
        /// </summary>
        public AecIfcCoreFwk.FwStyleBase CreateFwStyle()
        {
            // No transaction is started here; ObjectId.GetObject opens the wall and its style
            // through the caller's top transaction, which must already be open.
            AecArchDB.Wall aecWall = AcadObjectId.GetObject(AcadOpenMode.ForRead) as AecArchDB.Wall;
            AecArchDBStyles.WallStyle wallStyle = aecWall.StyleId.GetObject(AcadOpenMode.ForRead) as AecArchDBStyles.WallStyle;
            OpGeneralStyleInfo info = GetGeneralStyleInfo<AecArchDBStyles.WallStyle>(wallStyle);
            String name = info.Name;
            AecIfcCoreFwk.FwWallStyle fwWallStyle = new AecIfcCoreFwk.FwWallStyle(ref name);
            fwWallStyle.Description = info.Description;
            // The layers come from the wall instance via CreateWallComponents, not from the style
            // components read above.
            fwWallStyle.LayeredComponents = CreateWallComponents(aecWall);

            ExportStyleAttributes(s_propIfcWallType, wallStyle, fwWallStyle);
            // Property sets are exported after the style attributes, using both the wall and the
            // new FwWallStyle.
            OpStylePropertySetsExporter psetExporter = new OpStylePropertySetsExporter(aecWall, fwWallStyle);
            psetExporter.Export();
            return fwWallStyle;
        }

        /// <summary>
        /// Always returns null; the standard style has no separate IfcWallType.
        /// </summary>
        public AecIfcCoreFwk.FwStyleBase CreateStandardFwStyle()
        {
            // not applicable: every wall style is exported by CreateFwStyle
            return null;
        }

        #endregion StyleCreation


        ///<summary>
        /// Get a baseline representation
        /// of the wall by getting the
        /// baseline curve of the wall
        /// </summary>
        private Curve3d GetBaseLineCurve()
        {
            // Returns the wall's base curve as given by BaseCurve(false), without transforming it.
            AecArchDB.Wall pAecWall = this.AcadObjectId.GetObject(AcadOpenMode.ForWrite) as AecArchDB.Wall;

            Matrix3d ecs = pAecWall.Ecs;

            Curve3d baseLine = pAecWall.BaseCurve(false);

            return baseLine;
        }

        ///<summary>
        /// Get the justification
        /// offset of a wall.
        /// 
        /// calculate this based 
        /// on the total thickness
        /// of the wall. We compare
        /// the total thickness to the
        /// the first wall's edge offset.
        /// This gives us the justification
        /// offset whether this wall is
        /// Justified Left, Center Or Right.
        ///
        /// Wall Justification types:
        /// *Left
        /// *Right
        /// *Center
        /// *Baseline
        /// </summary>
        private Double GetJustificationOffset()
        {
            // Reads the first and last entries of GetSortedAecWallComponent. The first entry's
            // edge offset is the near edge; the last entry's edge offset plus its width is the far
            // edge. The justification type then picks a value from these. For example, with edge
            // offsets -150 and -50 and widths 100, the near edge is -150 and the far edge is 50.
            // Center then gives (50-150)/2=-50, Left gives 50, Right gives -150 and Baseline gives
            // 0.
            AecArchDB.Wall pAecWall = this.AcadObjectId.GetObject(AcadOpenMode.ForWrite) as AecArchDB.Wall;

            double overAllWidth = 0.0d;
            double firstCompOffset = 0.0;
            AutoCAD.Database acdb = this.AcadObjectId.Database;
            AutoCAD.TransactionManager tranMgr = acdb.TransactionManager;
           
            AecArchDBStyles.WallStyle wallStyle = tranMgr.GetObject(pAecWall.StyleId, AcadOpenMode.ForRead) as AecArchDBStyles.WallStyle;

            IList<WallCompEdgeOffset> sortedComponents = GetSortedAecWallComponent(pAecWall);

            // With no components, both values stay 0.0, so every justification type returns 0
            // after the warning.
            if (sortedComponents.Count != 0)
            {
                double startEdgeOffset = sortedComponents[0].EdgeOffset;

                double endEdgeOffset = sortedComponents[sortedComponents.Count - 1].EdgeOffset;

                double compWidth = sortedComponents[sortedComponents.Count - 1].ComponentWidth;

                endEdgeOffset = endEdgeOffset + compWidth;

                overAllWidth = endEdgeOffset;
                firstCompOffset = startEdgeOffset;
            }
            else
            {
                OpLogger.LogAppWarning(this, "Wall should have at least a single component");
            }

            double offset = 0.0d;
            switch (pAecWall.JustificationType)
            {
                case AecArchDBContent.WallJustificationType.Center:
                    // The midpoint of the near and far edges, not half the total width; the two
                    // agree only when the near edge is at 0.
                    offset = (overAllWidth + firstCompOffset) / 2.0;
                    break;

                case AecArchDBContent.WallJustificationType.Left:
                    offset = overAllWidth;
                    break;

                case AecArchDBContent.WallJustificationType.Right:
                    offset = firstCompOffset;
                    break;

                // Baseline leaves the offset at 0.0, as does any justification type not listed in
                // the switch.
                case AecArchDBContent.WallJustificationType.Baseline:
                    break;
            }

            return (offset);
        }

        /// <summary>
        /// Calculates the Distance from the Origin Point to theplacement of the wall
        /// </summary>
        /// <param name="geo"></param>
        /// <param name="aecWall"></param>
        /// <returns>Double</returns>
        private double GetDistFromRefPt2Wall(AecIfcCoreFwk.FwGeometry geo, AecArchDB.Wall aecWall)
        {
            // Only half-space solids give a distance; any other geometry returns 0.0. The result
            // is the distance from the origin to the half-space base surface location, plus the
            // diagonal of the wall's local extents. For example, a base at (3,4,0) gives 5, and
            // extents from (0,0,0) to (2,0,0) add 2, for a total of 7.
            if (geo.IsIfcHalfSpaceSolid())
            {
                AecIfcCoreFwk.FwHalfSpaceSolid hsSolid = (AecIfcCoreFwk.FwHalfSpaceSolid)geo;
                AecIfcCoreFwk.FwPoint baseOrigin = hsSolid.BaseSurface.GetLocation();

                Autodesk.AutoCAD.Geometry.Point3d basePoint3d = OpUtils.FwPointToADTPoint(baseOrigin);

                Autodesk.AutoCAD.Geometry.Point3d origin = new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0);

                double dist2Wall = basePoint3d.DistanceTo(origin);

                Autodesk.AutoCAD.Geometry.BoundBlock3d bbox = new Autodesk.AutoCAD.Geometry.BoundBlock3d();

                aecWall.GetLocalExtents(ref bbox);

                Autodesk.AutoCAD.Geometry.Point3d minPt = bbox.GetMinimumPoint();

                Autodesk.AutoCAD.Geometry.Point3d maxPt = bbox.GetMaximumPoint();

                double dist2Support = minPt.DistanceTo(maxPt);

                double dist2Refpt = dist2Wall + dist2Support;

                return dist2Refpt;
            }
            return 0.0;
        }

        #endregion Properties

        #region Style FingerPrinting

        /// <summary>
        /// Works from the ATF cache node. The style's step id is used, or 0 without a style,
        /// together with the last unique name stored on the node. GetSimilarStyleOrUniqueStyleName
        /// returns a matching style id and a unique name. That name is written back to the node and
        /// onto FwObject.Style so later calls and style creation use it.
        /// </summary>
        public override AutoCAD.ObjectId validateStyleATF()
        {
            ulong currStyleId = ATFCacheNode.Style != null ? ATFCacheNode.Style.StepId : 0;

            String styleName = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, WALLDICTIONARYKEY);
            ValueTuple<AutoCAD.ObjectId, String, String> resCreateStyle = OpStyleUtils.GetSimilarStyleOrUniqueStyleName(styleName,
                                                            currStyleId,
                                                            WALLDICTIONARYKEY,
                                                            kCounterType.OpWallStyle,
                                                            this);
            AutoCAD.ObjectId createdStyle = resCreateStyle.Item1;
            String uniqueName = resCreateStyle.Item2;
            String dictionaryName = resCreateStyle.Item3;
            OpStyleUtils.StoreNewUniqueStyleName(ATFCacheNode, WALLDICTIONARYKEY, uniqueName);
            if (FwObject.Style != null)
            {
                FwObject.Style.Name = uniqueName;
            }
            return createdStyle;
        }

        /// <summary>
        /// A style that is not an FwWallStyle is logged and yields a null ObjectId. Otherwise
        /// style.Name is rewritten in place before the lookup: an existing name is converted by
        /// OpACANameHelper, and an empty one is replaced by the next counter name. UseFirstStyle
        /// matches by name alone; otherwise SimilarStyle compares fingerprints.
        /// </summary>
        public override AutoCAD.ObjectId validateStyle(AecIfcCoreFwk.FwStyleBase style)
        {
            if (!(style is AecIfcCoreFwk.FwWallStyle))
            {
                OpLogger.LogAppError(this, "Wrong style passed into Validator");
                return AutoCAD.ObjectId.Null;
            }

            AecIfcCoreFwk.FwWallStyle pWallStyle = style as AecIfcCoreFwk.FwWallStyle;

            if (!String.IsNullOrEmpty(style.Name))
            {
                style.Name = OpACANameHelper.GetInstance().convertToACAvalidString(this.GetType(), style.Name);
            }
            else
            {
                style.Name = OpStaticCounters.GetIncrementedName(kCounterType.OpWallStyle);
            }

            /* N.B: if there is no similar style a empty ObjectId will be returned
             * if there IS a similar style in the DictioneryName string the similarid style ObjectId will be returned! */
            AutoCAD.ObjectId wallStyleId = AutoCAD.ObjectId.Null;
            if (OpValidator.GetInstance().UseFirstStyle)
            {
                wallStyleId = OpStyleUtils.GetStyleFromDictionaryIfExists(pWallStyle.Name, WALLDICTIONARYKEY);
            }
            else
            {
                wallStyleId = SimilarStyle(pWallStyle);
            }

            return wallStyleId;
        }

        #region StyleFingerprintComparison

        /// <summary>
        /// Looks for an existing wall style matching the IFC style and returns its id, or
        /// ObjectId.Null. It also records in m_sLastCreatedStyle the name a new style should get.
        /// When the wall style dictionary is missing, it returns Null and leaves that field
        /// unchanged. Everything runs in one transaction committed at the end.
        /// </summary>
        private AutoCAD.ObjectId SimilarStyle(AecIfcCoreFwk.FwWallStyle style)
        {
            AutoCAD.Database db = AutoCAD.HostApplicationServices.WorkingDatabase;
            AutoCAD.TransactionManager tranMgr = db.TransactionManager;
            AutoCAD.ObjectId vid = AutoCAD.ObjectId.Null;
            using (AutoCAD.Transaction tran = tranMgr.StartTransaction())
            {
                AutoCAD.DBDictionary stylesDict = (AutoCAD.DBDictionary)tranMgr.GetObject(db.NamedObjectsDictionaryId, AcadOpenMode.ForRead, false);
                if (stylesDict.Contains(WALLDICTIONARYKEY))
                {
                    AutoCAD.DBDictionary wallDict = (AutoCAD.DBDictionary)tranMgr.GetObject(stylesDict.GetAt(WALLDICTIONARYKEY), AcadOpenMode.ForRead, false);
                    if (wallDict.Count == 0)
                    {
                        AutoCAD.ObjectId advid = AecArchDB.DictionaryWallStyle.GetStandardStyle(db);
                    }
                    // The style created after the previous call is fingerprinted now, so it can
                    // take part in matching even though it did not exist before.
                    if (!String.IsNullOrEmpty(m_sLastCreatedStyle) && wallDict.Contains(m_sLastCreatedStyle))
                    {
                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(wallDict.GetAt(m_sLastCreatedStyle), this);
                    }
                    // A name clash triggers a fingerprint comparison; a new name is simply
                    // remembered as the one to create.
                    if (wallDict.Contains(style.Name))
                    {
                        AecArchDBStyles.WallStyle stadWall = (AecArchDBStyles.WallStyle)tranMgr.GetObject(wallDict.GetAt(style.Name), AcadOpenMode.ForRead);
                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(wallDict.GetAt(style.Name), this);
                        OpStyleFingerprintBase finger = OpFingerprintStyleController.GetInstance().GenerateStyleFingerPrint(style, this);
                        if (finger != null)
                        {
                            // Matching is restricted to the runtime class name of the existing
                            // style found under the same name.
                            vid = OpFingerprintStyleController.GetInstance().MatchingFingerPrintStyle(finger, stadWall.GetRXClass().Name);
                            if (!OpUtils.IsValidObjectId(vid))
                            {
                                // With no match, the name is passed through
                                // OpUtils.GetIncrementedName until it is free in the dictionary.
                                // It is stored both on the style and in m_sLastCreatedStyle, so
                                // the next call fingerprints the style created under it.
                                do
                                {
                                    style.Name = OpUtils.GetIncrementedName(style.Name);
                                } while (wallDict.Contains(style.Name));
                                style.Name = style.Name;
                                m_sLastCreatedStyle = style.Name;
                            }
                            else
                            {
                                // A match means no new style will be created, so there is nothing
                                // to refresh on the next call.
                                m_sLastCreatedStyle = String.Empty;
                            }
                        }
                    }
                    else
                    {
                        m_sLastCreatedStyle = style.Name;
                    }
                }
                tran.Commit();
            }
            return vid;
        }

        /// <summary>
        /// Starts from a one-layer default of default material, default thickness and default
        /// offset, kept when no layer data is found. The style's layer set is preferred, but the
        /// instance's layer set replaces it when the instance set is not justified or the style has
        /// none. Property set fingerprints come from the style on the cache node.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrintATF()
        {
            OpWallStyleFingerprint pWallFinger = new OpWallStyleFingerprint(OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, WALLDICTIONARYKEY));
            pWallFinger.MaterialLayer = new String[] { DEFAULTMATERIALNAME };
            pWallFinger.OffsetMaterialLayer = new Double[] { DEFAULTTHICKNESS };
            pWallFinger.OffsetLine = DEFAULTOFFSET;
            pWallFinger.DependsOnInstance = false;
            AecIfcCoreFwk.AecIfcInstanceData pInstanceData =
                (AecIfcCoreFwk.AecIfcInstanceData)ATFCacheNode.GetCustomData(AecIfcCoreFwk.CustomCacheNodeType.kInstanceData);
            AecIfcCoreFwk.AecIfcMaterialLayerSetData pMatLayerData =
                Autodesk.Aec.Ifc.FrameWork.AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode.Style);
            if (ATFMatLayerSetData != null)
            {
                // OpUtils.GetJustified judges the instance layer set from its offset, total
                // thickness and direction sense; pInstanceData is read here without a null check.
                Boolean isJustified = OpUtils.GetJustified(pInstanceData.Offset, ATFMatLayerSetData.TotalThickness, pInstanceData.DirectionSense);
                if (!isJustified || pMatLayerData == null)
                {
                    // This is where to set instance is justified otherwise to style is justified layer set
                    pMatLayerData = ATFMatLayerSetData;
                }
            }
            if (pMatLayerData != null)
            {
                String[] materialName = new String[pMatLayerData.MaterialLayers.Count];
                Double[] thickness = new Double[pMatLayerData.MaterialLayers.Count];

                for (Int32 kk = 0; kk < pMatLayerData.MaterialLayers.Count; kk++)
                {
                    String pname = Autodesk.Aec.Ifc.FrameWork.AecIfcCacheUtils.GetMaterialName(pMatLayerData.MaterialLayers[kk]);
                    materialName.SetValue(pname, kk);
                    thickness.SetValue(pMatLayerData.MaterialLayers[kk].Thickness, kk);
                }
                pWallFinger.MaterialLayer = materialName;
                pWallFinger.OffsetMaterialLayer = thickness;
                // The offset line is the instance offset only with a layer set usage; otherwise
                // DEFAULTFORINVALIDOFFSET marks it as having no usable offset.
                if (pInstanceData.HasLayerSetUsage)
                {
                    pWallFinger.OffsetLine = pInstanceData.Offset;
                }
                else
                {
                    pWallFinger.OffsetLine = DEFAULTFORINVALIDOFFSET;
                }
            }

            IList<OpPropertySet> propertyset = Autodesk.Aec.Ifc.Interop.OpPropertySetUtils.ConvertPSet(ATFCacheNode.Style, true);

            foreach (OpPropertySet set in propertyset)
            {
                OpPSetFingerPrint psetfing = set.FingerPrint;
                pWallFinger.PropertSetFingerprint.Add(psetfing);
            }
            return pWallFinger;
        }

        /// <summary>
        /// Framework counterpart of GenerateFingerPrintATF; any style that is not an FwWallStyle
        /// gives null. Layers come from the style's layered components, or from the wall instance's
        /// when those are not justified or the style has none. The offset line is taken only for
        /// layer set types.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(AecIfcCoreFwk.FwStyleBase fwstyle)
        {
            if (!(fwstyle is AecIfcCoreFwk.FwWallStyle))
                return null;
            OpWallStyleFingerprint pWallFinger = new OpWallStyleFingerprint(fwstyle.Name);
            pWallFinger.MaterialLayer = new String[] { DEFAULTMATERIALNAME };
            pWallFinger.OffsetMaterialLayer = new Double[] { DEFAULTTHICKNESS };
            pWallFinger.OffsetLine = DEFAULTOFFSET;
            pWallFinger.DependsOnInstance = false;
            AecIfcCoreFwk.FwWallStyle pWallStyle = fwstyle as AecIfcCoreFwk.FwWallStyle;
            AecIfcCoreFwk.FwMaterialSelect matComps = pWallStyle.LayeredComponents;
            AecIfcCoreFwk.FwWall pWall = this.FwObject as AecIfcCoreFwk.FwWall;
            if (pWall != null && pWall.MaterialComponents != null)
            {
                Boolean isJustified = OpUtils.GetJustified(pWall.MaterialComponents);
                if (!isJustified || pWallStyle.LayeredComponents == null)
                {
                    // This is where to set instance is justified otherwise to style is justified layer set
                    matComps = pWall.MaterialComponents;
                }
            }
            if (matComps != null)
            {
                String[] materialName = new String[matComps.ComponentList.Count];
                Double[] thickness = new Double[matComps.ComponentList.Count];

                for (Int32 kk = 0; kk < matComps.ComponentList.Count; kk++)
                {
                    materialName.SetValue(matComps.ComponentList[kk].m_materialName, kk);
                    thickness.SetValue(matComps.ComponentList[kk].m_thickness, kk);
                }
                pWallFinger.MaterialLayer = materialName;
                pWallFinger.OffsetMaterialLayer = thickness;
                if (matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSet ||
                    matComps.MaterialType == AecIfcCoreFwk.FwMaterialSelect.enumHoldingHandle.kMaterialLayerSetUsage)
                {
                    pWallFinger.OffsetLine = matComps.Offset;
                }
                else
                {
                    // A single material or any other type has no layer offset, so the
                    // invalid-offset marker is stored instead.
                    pWallFinger.OffsetLine = DEFAULTFORINVALIDOFFSET;
                }
            }

            IList<OpPropertySet> propertyset = Autodesk.Aec.Ifc.Interop.OpPropertySetUtils.ConvertPSet(pWallStyle.PropertySets, true);

            foreach (OpPropertySet set in propertyset)
            {
                OpPSetFingerPrint psetfing = set.FingerPrint;
                pWallFinger.PropertSetFingerprint.Add(psetfing);
            }
            return pWallFinger;
        }

        /// <summary>
        /// Fingerprints an existing AutoCAD wall style so it can be compared with fingerprints of
        /// IFC styles. An invalid id gives null. A null style also gives null, returning inside the
        /// using block so the transaction is disposed without a commit.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(AutoCAD.ObjectId objid)
        {
            if (!OpUtils.IsValidObjectId(objid))
                return null;
            AecArchDBStyles.WallStyle pStyle = null;
            AutoCAD.Database db = objid.Database;
            AutoCAD.TransactionManager tranMgr = db.TransactionManager;
            OpWallStyleFingerprint pWallFinger;

            using (AutoCAD.Transaction tran = tranMgr.StartTransaction())
            {
                pStyle = (AecArchDBStyles.WallStyle)tran.GetObject(objid, AcadOpenMode.ForRead);
                if (pStyle == null)
                    return null;
                pWallFinger = new OpWallStyleFingerprint(pStyle.Name);
                Boolean isDependingOnInstance = false;
                // The loop stops at the first component whose width depends on the wall instance
                // width or uses the instance value.
                for (int i = 0; i < pStyle.Components.Count; i++)
                {
                    if (!isDependingOnInstance)
                    {
                        if (pStyle.Components[i].Position.DependsOnWallInstanceWidth || pStyle.Components[i].Position.InstanceWidth.UseInstanceValue)
                        {
                            isDependingOnInstance = true;
                            break;
                        }
                    }
                }
                pWallFinger.DependsOnInstance = isDependingOnInstance;
                // A single instance-width component is reduced to its name and the default
                // thickness. Its offset is the default when the edge offset also comes from the
                // instance, and otherwise its value at width 0.0. An instance-dependent style with
                // several components keeps the layer and offset values the fingerprint constructor
                // gives it.
                if (pWallFinger.DependsOnInstance && pStyle.Components.Count == 1 && pStyle.Components[0].Position.InstanceWidth.UseInstanceValue)
                {
                    pWallFinger.MaterialLayer = new String[1] { pStyle.Components[0].Name };
                    pWallFinger.OffsetMaterialLayer = new Double[1] { DEFAULTTHICKNESS };
                    if (pStyle.Components[0].Position.InstanceEdgeOffset.UseInstanceValue)
                    {
                        pWallFinger.OffsetLine = DEFAULTOFFSET;
                    }
                    else
                    {
                        pWallFinger.OffsetLine = pStyle.Components[0].Position.InstanceEdgeOffset.CalculateActualValue(0.0);
                    }
                }

                // A style that does not depend on the instance is described by its components
                // ordered by edge offset, with the smallest edge offset as the offset line.
                if (!isDependingOnInstance)
                {
                    String[] materialNames;
                    Double[] thickness;
                    Double offset;
                    SortWallStyleComponents(pStyle.Components, out materialNames, out thickness, out offset);
                    pWallFinger.MaterialLayer = materialNames;
                    pWallFinger.OffsetMaterialLayer = thickness;
                    pWallFinger.OffsetLine = offset;
                }

                // Each property set attached to the style adds a fingerprint built from its
                // property set definition.
                AutoCAD.ObjectIdCollection idsPfaPSet = AecArchPropDB.PropertyDataServices.GetPropertySets(pStyle);

                foreach (AutoCAD.ObjectId pfaObjId in idsPfaPSet)
                {
                    AecArchPropDB.PropertySet curPSet = tranMgr.GetObject(pfaObjId, AcadOpenMode.ForRead) as AecArchPropDB.PropertySet;
                    OpPSetFingerPrint psetfiger = new OpPSetFingerPrint(curPSet.PropertySetDefinition);
                    pWallFinger.PropertSetFingerprint.Add(psetfiger);
                }
                tran.Commit();
            } // tran

            return pWallFinger;
        }

      
        /// <summary>
        /// Returns names and widths ordered by InstanceEdgeOffset.BaseValue. The offset is the
        /// smallest GetEdgeOffset(0.0), starting from Double.MaxValue, which is what an empty
        /// collection returns alongside empty arrays. Each key pairs the offset with the index
        /// because SortedList rejects duplicate keys; equal offsets then keep collection order. For
        /// example, A at base 100 with width 50 and B at base 0 with width 100 give names [B, A]
        /// and thicknesses [100, 50].
        /// </summary>
        private void SortWallStyleComponents(AecArchDBStyles.WallStyleComponentCollection wsCollection, out String[] materialNames, out Double[] thickness, out Double offset)
        {
            SortedList<ValueTuple<Double, Int32>, String> sortedList = new SortedList<ValueTuple<Double, Int32>, String>();
            SortedList<ValueTuple<Double, Int32>, Double> dimList = new SortedList<ValueTuple<Double, Int32>, Double>();
            materialNames = new String[wsCollection.Count];
            thickness = new Double[wsCollection.Count];
            offset = Double.MaxValue;
            for (Int32 kk = 0; kk < wsCollection.Count; kk++)
            {
                Double edgeOffsetValue = wsCollection[kk].Position.GetEdgeOffset(0.0);
                if (edgeOffsetValue < offset)
                {
                    offset = edgeOffsetValue;
                }
                sortedList.Add(ValueTuple.Create(wsCollection[kk].Position.InstanceEdgeOffset.BaseValue, kk), wsCollection[kk].Name);
                dimList.Add(ValueTuple.Create(wsCollection[kk].Position.InstanceEdgeOffset.BaseValue, kk), wsCollection[kk].Position.InstanceWidth.BaseValue);
            }
            for (Int32 ii = 0; ii < sortedList.Count; ii++)
            {
                materialNames.SetValue(sortedList.Values[ii], ii);
                thickness.SetValue(dimList.Values[ii], ii);
            }
        }

        #endregion StyleFingerprintComparison

        #endregion Style Fingerprinting
    }
}
