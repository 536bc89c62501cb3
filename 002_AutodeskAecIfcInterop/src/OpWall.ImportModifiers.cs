/*
 * Builds the custom geometry modifiers for an imported wall (body, openings, half-space clipping
 * and building element parts) and then sets the wall's style, width, justification and cleanup
 * radius. Most stages have two paths: one reads the cached ATF node data while UseATF is set, and
 * the other reads the framework objects (the QUALENIX path). The body stage sets UseATF to false
 * when the ATF body fails, so any method called later that checks UseATF takes the QUALENIX path.
 * Geometries collect in a caller-owned list, and ApplyModifiers later attaches each one to the
 * wall's style components inside a transaction. The HalfSpaceExtend value on the OpGeometryFactory
 * singleton is shared and is written by several methods, so the order of calls decides its final
 * value.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;

using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
    internal partial class OpWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
    {
        #region ========== Body Modifier ==========

        // List<OpCustomGeometry>, Default is in Body
        void CreateWallBodyModifier(Wall aecWall, ref IList<OpCustomGeometry> customGeometries)
        {
            // Stays null when neither path yields a body; then nothing is added and
            // HalfSpaceExtend is left alone, but the base curve is still created below.
            OpCustomGeometry og = null;
            if (UseATF && ATFCacheNode.HasOwnBody())
            {
                // On failure UseATF is cleared, so the QUALENIX block below runs as a fallback in
                // this same call. The flag stays cleared for every later stage as well.
                if (!CreateCustomGeometryFromMergedBodyATF(out og, GetImportPlacement()))
                {
                    UseATF = false;
                    AecAtfLogger.LogError("Wall processing ERROR. Fall back to QUALENIX. {0}",
                        OpAtfUtils.ObjectAsString(FwObject));
                }
            }
            if (!UseATF)
            {
                IList<FwGeometry> geoms = OpGeometryFactory.GetBodyGeometry(FwObject);
                // An empty geometry list gives no body. Index -1 makes ApplyModifiers attach the
                // body to every style component, and Replace makes it stand in for the wall's own
                // body.
                if(geoms.Count>0)
                {
                    og = OpModifierHelper.CreateCustomGeometry(geoms, ObjectTransformation(), -1, OpCustomGeometryType.ActualBody, OpCustomGeometryOperationType.Replace);
                }
            }

            if (og != null)
            {
                customGeometries.Add(og);
                // The extent is recomputed over the whole list, including any entries the caller
                // added before this one.
                SetObjectExtend(customGeometries);
            }

            // Runs whether or not a body was produced.
            CreateBaseCurve(aecWall);
        }

        // adjust the half space size according to the whole object
        void SetObjectExtend(IList<OpCustomGeometry> cusGeoms)
        {
            // A null or empty list leaves HalfSpaceExtend unchanged.
            if (cusGeoms == null || cusGeoms.Count == 0)
                return;

            // Get the object extend firstly
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double maxZ = double.MinValue;
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double minZ = double.MaxValue;

            // Builds one axis-aligned box around the Interval points of all bodies and passes its
            // longest side on. For example, a body spanning 0..4 in X, 0..0.3 in Y and 0..3 in Z
            // gives 4, which the overload below turns into a HalfSpaceExtend of 24.
            foreach (OpCustomGeometry cusGeom in cusGeoms)
            {
                Point3dCollection Interval = cusGeom.MassElement.Body.Interval;
                foreach (Point3d pt in Interval)
                {
                    if (pt.X > maxX) maxX = pt.X;
                    if (pt.X < minX) minX = pt.X;
                    if (pt.Y > maxY) maxY = pt.Y;
                    if (pt.Y < minY) minY = pt.Y;
                    if (pt.Z > maxZ) maxZ = pt.Z;
                    if (pt.Z < minZ) minZ = pt.Z;
                }
            }

            // We update the extension of HalfSpace here, because at least, that will be no partial of cut,
            // the error cut will not occur anyway. But never mind, we simply double check it while 
            // handle the HalfSpace Modifier
            SetObjectExtend(System.Math.Max(System.Math.Max(maxX - minX, maxY - minY), maxZ - minZ));
        }

        void SetObjectExtend(double ext)
        {
            // Stores six times the given size, so the value is not the raw object extent.
            OpGeometryFactory.GetInstance().HalfSpaceExtend = ext * 6.0;
        }

        void SetObjectExtend(double ext, bool bExpandOnly)
        {
            // In expand-only mode the raw value is stored without the factor of six, and only when
            // it grows the current extent. With a current 24, an ext of 30 sets 30 and an ext of
            // 10 changes nothing. Without expand-only, this call defers to the scaled setter
            // above.
            if (bExpandOnly && (ext > OpGeometryFactory.GetInstance().HalfSpaceExtend))
            {
                OpGeometryFactory.GetInstance().HalfSpaceExtend = ext;
            }
            else if (!bExpandOnly)
            {
                SetObjectExtend(ext);
            }
        }

        void CreateOpeningModifiers(FwOpening opening, ref IList<OpCustomGeometry> customGeometries, OpCustomGeometryType type)
        {
            // Tracks whether at least one geometry reached the list. The finally block logs an
            // error when none did, whether the list was empty, every creation returned null, or an
            // exception was thrown.
            bool geomCreated = false;
            try
            {
                //Create the opening regions
                IList<FwGeometry> geoms = OpGeometryFactory.GetBodyGeometry(opening);

                foreach (FwGeometry geom in geoms)
                {
                    Matrix3d operandTransform = ObjectTransformation();
                    Matrix3d mRelativePlacement = Matrix3d.Identity;
                    // The opening is placed relative to the wall's placement. When the opening has
                    // no relative placement, identity is used and the opening sits at the wall's
                    // own transformation.
                    if (opening.Placement != null && opening.Placement.RelativePlacement != null)
                        mRelativePlacement = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetRelativePlacement(opening.Placement, FwObject.Placement));

                    // The opening is a subtractive modifier with index -1, so it cuts through
                    // every component.
                    OpCustomGeometry customGeom = OpModifierHelper.CreateCustomGeometry(geom, operandTransform * mRelativePlacement,
                        -1, type, OpCustomGeometryOperationType.Subtractive);
                    if (customGeom != null)
                    {
                        customGeometries.Add(customGeom);
                        geomCreated = true;
                    }

                    //Do not import opening as separate object since it will be handled when the object with the opening is imported.
                    Controllers.OpImportController.SetObjectImported(opening);
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are logged as warnings and not rethrown. Geometries added before the
                // failure stay in the list.
                OpLogger.LogAppWarning(this, e.Message);
            }
            finally
            {
                if (!geomCreated)
                {
                    string msg = string.Format("Fail to create opening custom geometry [#{0}]",
                            opening.GetOdIfcLineNumber().ToString());
                    OpLogger.LogAppError(this, msg);
                }
            }
        }
        #endregion

        #region ========== Half Space Modifier ==========

        void CreateClippingModifiersATF(ref IList<OpCustomGeometry> customGeometries)
        {
            // A null result adds nothing and leaves the extent unchanged.
            IList<AecIfcCacheNode> halfSpaceNodes = AecIfcCacheUtils.GetHalfSpaceNodes(ATFCacheNode);
            if (halfSpaceNodes != null)
            {
                foreach (AecIfcCacheNode node in halfSpaceNodes)
                {
                    // Each half-space node becomes a mass element at the import placement and is
                    // added as a subtractive clipping modifier on all components.
                    MassElement massElement = OpGeometryFactory.GetInstance().CreateMassElement(node, GetImportPlacement());
                    OpCustomGeometry customGeom = OpModifierHelper.CreateCustomGeometry(massElement,
                        OpCustomGeometryType.Clipping, OpCustomGeometryOperationType.Subtractive, -1);
                    if (customGeom != null)
                    {
                        customGeometries.Add(customGeom);
                    }
                    // Update the extend
                    SetObjectExtend(customGeometries);
                }
            }
        }

        void CreateClippingModifiersQUALENIX(ref IList<OpCustomGeometry> customGeometries, Wall aecWall)
        {
            // The half-space geometries are taken from the wall's body representation and share
            // the wall's object transformation.
            IList<FwGeometry> geoms = IdentifyBodyModifierGeometry();
            Matrix3d operandTransform = ObjectTransformation();

            foreach (FwGeometry geom in geoms)
            {
                // Expand-only with twice the distance from the reference point to the wall, set
                // before the geometry is created. For example, a distance of 5 gives 10, which is
                // stored only if it exceeds the current extent.
                SetObjectExtend(2*GetDistFromRefPt2Wall(geom, aecWall),true);
                OpCustomGeometry customGeom = OpModifierHelper.CreateCustomGeometry(geom, operandTransform,
                    -1, OpCustomGeometryType.Clipping, OpCustomGeometryOperationType.Subtractive);
                if (customGeom != null)
                {
                    customGeometries.Add(customGeom);
                }
            }
        }

        #endregion

        #region ========== Building Element Parts ==========

        // convert BuildingElementParts, Composition
        void ImportBuildingElementPartsATF(ref IList<OpCustomGeometry> customGeometries)
        {
            // A null child list adds nothing.
            IList<AecIfcCacheNode> aggChildren = ATFCacheNode.AggregatedChildren;
            if (aggChildren != null)
            {
                // The first part replaces the wall body and each later part is added with its
                // opening cut. The flag is cleared before creation, so even a part whose geometry
                // fails to build uses up the Replace slot.
                bool replace = true;
                foreach (AecIfcCacheNode elementPartNode in ATFCacheNode.AggregatedChildren)
                {
                    MassElement massElement = OpGeometryFactory.GetInstance().CreateMassElement(elementPartNode, GetImportPlacement());
                    if (elementPartNode.TransformationMatrix != null)
                    {
                        // The node's own matrix is applied on top of the import placement when
                        // present.
                        massElement.TransformBy(new Matrix3d(elementPartNode.TransformationMatrix));
                    }

                    OpCustomGeometryOperationType opType = replace ?
                        OpCustomGeometryOperationType.Replace : OpCustomGeometryOperationType.AdditiveCutOpening;
                    replace = false;
                    OpCustomGeometry customGeom = OpModifierHelper.CreateCustomGeometry(massElement,
                        OpCustomGeometryType.BuildingElementPart, opType, -1);
                    if (customGeom != null)
                    {
                        customGeometries.Add(customGeom);
                    }
                    // Update the extend
                    SetObjectExtend(customGeometries);
                }
            }
        }

        void ImportBuildingElementPartsQUALENIX(ref IList<OpCustomGeometry> customGeometries)
        {
            // Works in two passes over the aggregation children. The first adds the base solid of
            // each part; the second adds the half-spaces those parts subtract as clipping
            // modifiers.
            FwWall wall = FwObject as FwWall;
            Matrix3d operandTransform = ObjectTransformation();
            OpCustomGeometry customGeom = null;
            IList<ulong> halfSpaceSolids = new List<ulong>();
            bool replace = true;
            // Holds the largest single-axis span seen on a two-point interval and feeds the extent
            // set after the first pass.
            double maxDistXY = double.MinValue;
            foreach (FwObjectBase fwObj in wall.AggregationChildren)
            {
                FwBuildingElementPart buildingElementPart = fwObj as FwBuildingElementPart;
                if (buildingElementPart != null)
                {
                    // A part without placement is skipped here with a warning and is skipped
                    // silently in the second pass.
                    if(buildingElementPart.Placement == null)
                    {
                        OpLogger.LogAppWarning(this, string.Format("This BuildingElementPart (#{0}) does not have Placement.", buildingElementPart.GetOdIfcLineNumber()));
                        continue;
                    }
                    
                    // The part's placement is taken relative to the wall's placement and then
                    // combined with the wall's object transformation.
                    Matrix3d mRelativePlacement =  OpUtils.FwCoordToAcadMatrix3d (OpUtils.GetRelativePlacement(buildingElementPart.Placement, FwObject.Placement));
                    mRelativePlacement = operandTransform.PostMultiplyBy(mRelativePlacement);

                    IList<FwGeometry> geoms = OpGeometryFactory.GetBodyGeometry(buildingElementPart);
                    if(geoms.Count ==0)
                    {
                        OpLogger.LogAppWarning(this, string.Format("This BuildingElementPart (#{0}) does not have Geometry.", buildingElementPart.GetOdIfcLineNumber()));
                        continue;
                    }

                    foreach (FwGeometry geomObj in geoms)
                    {
                        FwGeometry geom = geomObj;
                        // Follows FirstOperand down through nested CSG solids to the base solid.
                        // The subtracted operands are handled in the clipping pass below.
                        while(geom is FwCSGSolid)
                        {
                            FwCSGSolid solidObj = geom as FwCSGSolid;
                            geom = solidObj.FirstOperand;
                        }
                        OpCustomGeometryOperationType opType = replace ?
                                OpCustomGeometryOperationType.Replace : OpCustomGeometryOperationType.AdditiveCutOpening;
                        customGeom = OpModifierHelper.CreateCustomGeometry(geom, mRelativePlacement,
                                -1, OpCustomGeometryType.BuildingElementPart, opType);
                        // A failed creation is skipped without clearing replace, so the next
                        // geometry that builds becomes the Replace body.
                        if (customGeom == null)
                            continue;

                        customGeometries.Add(customGeom);
                        replace = false;

                        // Record the max length of XYZ of a single geometry if the interval is only 2 point
                        // Check geometry scale
                        Point3dCollection interval = customGeom.MassElement.Body.Interval;
                        // For example, interval points (0,0,0) and (5,0.2,3) raise maxDistXY to 5.
                        // After both loops this gives a HalfSpaceExtend of 30.
                        if (interval.Count == 2)
                        {
                            maxDistXY = System.Math.Max(maxDistXY, System.Math.Abs(interval[0].X - interval[1].X));
                            maxDistXY = System.Math.Max(maxDistXY, System.Math.Abs(interval[0].Y - interval[1].Y));
                            maxDistXY = System.Math.Max(maxDistXY, System.Math.Abs(interval[0].Z - interval[1].Z));
                        }
                    }
                }

            }

            // We update the extension of HalfSpace here, because it will definitely clip the whole object, so
            // no issue anyway. And we can get a shorter extend here compared to the updating in CreateBaseCurve
            SetObjectExtend(maxDistXY);

            // Clipping
            foreach (FwObjectBase fwObj in wall.AggregationChildren)
            {
                FwBuildingElementPart buildingElementPart = fwObj as FwBuildingElementPart;
                // Same placement filter and transformation as the first pass, without warnings.
                if(buildingElementPart != null && buildingElementPart.Placement != null)
                {
                    Matrix3d mRelativePlacement =  OpUtils.FwCoordToAcadMatrix3d (OpUtils.GetRelativePlacement(buildingElementPart.Placement, FwObject.Placement));
                    mRelativePlacement = operandTransform.PostMultiplyBy(mRelativePlacement);

                    IList<FwGeometry> geoms = OpGeometryFactory.GetBodyGeometry(buildingElementPart);
                    if(geoms.Count == 0)
                        continue;
                    foreach (FwGeometry geom in geoms)
                    {
                        FwGeometry geomObj = geom;
                        // Each level of the CSG chain is checked. Only a difference whose second
                        // operand is a half-space solid becomes a clipping modifier.
                        while (geomObj is FwCSGSolid)
                        {
                            FwCSGSolid solidObj = geomObj as FwCSGSolid;
                            // Here why do we need the lineNumber instead of the object directly?
                            // Because the same object may be used in all different cases,
                            // like extrusion depth, multiple instances with difference location
                            // on layerset but shares the same profile
                            ulong halfSpaceSolidNumber = solidObj.SecondOperand.GetOdIfcLineNumber();
                            // Setup the second operand as Modifier
                            if ((solidObj.SecondOperand is FwHalfSpaceSolid)
                                && (solidObj.Operator == enumCSGOperator.enumCSGOperatorDifference)
                                && (!halfSpaceSolids.Contains(halfSpaceSolidNumber)))
                            {
                                // The line number is recorded before creation, so a half-space
                                // that fails to build is not tried again from another part.
                                halfSpaceSolids.Add(halfSpaceSolidNumber);
                                customGeom = OpModifierHelper.CreateCustomGeometry(solidObj.SecondOperand, mRelativePlacement,
                                        -1, OpCustomGeometryType.Clipping, OpCustomGeometryOperationType.Subtractive);
                                if (customGeom != null)
                                {
                                    customGeometries.Add(customGeom);
                                }
                            }
                            geomObj = solidObj.FirstOperand;
                        }
                    }
                }
            }
        }
        #endregion

        #region ========== Create and Assign Wall Style ==========

        void ApplyModifiers(Wall aecWall, ref IList<OpCustomGeometry> customGeometries)
        {
            // The style is opened read-only inside a transaction on the working database only to
            // enumerate its components. The transaction is committed after every geometry is
            // attached.
            Database database = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = database.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                ObjectId wallStyleId = aecWall.StyleId;
                WallStyle wallStyle = (WallStyle)tm.GetObject(wallStyleId, OpenMode.ForRead);
                // ====== Assign one by one ======
                foreach (OpCustomGeometry custGeom in customGeometries)
                {
                    // Subtractive modifiers have their body offset through the geometry factory
                    // and their mass element changed to a boolean clipping result. This changes
                    // the list entry itself.
                    if (custGeom.OperationType == OpCustomGeometryOperationType.Subtractive)
                    {
                        // Modify the HalfSpaceSolid
                        Body body = custGeom.MassElement.Body;
                        body = OpGeometryFactory.GetInstance().OffsetBody(body);
                        custGeom.MassElement.ChangeTo(ShapeType.IfcBooleanClippingResult);
                        custGeom.MassElement.SetBody(body, false);
                    }

                    // A negative index attaches a separate custom geometry to each component of
                    // the style.
                    if (custGeom.ComponenIndex < 0)
                    {
                        foreach (WallStyleComponent component in wallStyle.Components)
                        {
                            AttachCustomGeometry(aecWall, component.ComponentId, custGeom);
                        }
                    }
                    else
                    {
                        // An index at or past the component count attaches nothing and is not
                        // logged.
                        if (custGeom.ComponenIndex < wallStyle.Components.Count)
                        {
                            AttachCustomGeometry(aecWall,
                                wallStyle.Components[custGeom.ComponenIndex].ComponentId, custGeom);
                        }
                    }
                }

                trans.Commit();
            }
        }

        void CreateWallStyle(Wall aecWall, bool bIsWallStandard)
        {
            if (UseATF)
            {
                CreateWallStyleATF(aecWall, bIsWallStandard);
            }
            else
            {
                CreateWallStyleQUALENIX(aecWall, bIsWallStandard);
            }
        }

        /// <summary>
        /// Without a style a warning is logged and the wall keeps its current style.
        /// </summary>
        void CreateWallStyleQUALENIX(Wall aecWall, bool bIsWallStandard)
        {
            FwWall wall = FwObject as FwWall;
            FwStyleBase style = FwObject.Style;
            if (style == null)
            {
                string detailExp = string.Format("No WallType is attached to the wall: #{0}", FwObject.GetOdIfcLineNumber());
                string log = string.Format(AecIfcInteropCommon.MSG_ERR_STYLE_CREATION, "OpWall", AcadObjectId);
                log = log + System.Environment.NewLine + detailExp;
                OpLogger.LogAppWarning(this, log);
                return;
            }

            ObjectId StyleId;
            // A standard wall uses a key that also carries the material components. Otherwise the
            // framework style alone is used as the key.
            if (bIsWallStandard)
            {
                // Specific key for wall standard
                OpKeyWallStyleImport key = new OpKeyWallStyleImport(wall.MaterialComponents, FwObject.Style, bIsWallStandard);
                StyleId = OpStyleController.GetInstance().GetAcadStyle(key, this);
            }
            else
                StyleId = OpStyleController.GetInstance().GetAcadStyle(FwObject.Style, this);

            aecWall.StyleId = StyleId;
        }

        void CreateWallStyleATF(Wall aecWall, bool bIsWallStandard)
        {
            bool noStyle = ATFCacheNode.Style == null;
            // With no style the step id is 0, and the noStyle flag goes into the key alongside it.
            ulong styleStepId = noStyle ? 0 : ATFCacheNode.Style.StepId;
            string matSetId = string.Empty;
            double offset = 0;
            double totalThickness = 0;
            bool directionSense = true;

            // The instance's material layer set is preferred, and the style's is used only when
            // the instance has none.
            AecIfcMaterialLayerSetData matLayerSetData = ATFMatLayerSetData;
            if (matLayerSetData == null && !noStyle)
            {
                AecIfcMaterialLayerSetData styleMatLayerSetData = AecIfcCacheUtils.GetMaterialLayerData(ATFCacheNode.Style);
                if (styleMatLayerSetData != null)
                {
                    matLayerSetData = styleMatLayerSetData;
                }
            }

            if (matLayerSetData != null)
            {
                matSetId = matLayerSetData.MaterialSetNode == null ? string.Empty : matLayerSetData.MaterialSetNode.Id;
                totalThickness = matLayerSetData.TotalThickness;
                // Instance data is read only when a layer set exists. Without layer-set usage,
                // offset stays 0 and directionSense stays true.
                AecIfcInstanceData instData = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.AecIfcInstanceData);
                if (instData.HasLayerSetUsage)
                {
                    directionSense = instData.DirectionSense;
                    offset = instData.Offset;
                }
            }
            // The key is built from style presence, step id, material set id, offset, total
            // thickness, direction sense and the standard flag.
            OpKeyWallStyleImport key = new OpKeyWallStyleImport(noStyle, styleStepId,
                matSetId, offset, totalThickness, directionSense, bIsWallStandard);
            aecWall.StyleId = OpStyleController.GetInstance().GetAcadStyle(key, this);
        }

        void AssignWallDimentions(Arch.DatabaseServices.Wall aecWall)
        {
            FwWall wall = FwObject as FwWall;

            if (UseATF)
            {
                AecIfcWallData wallData = ATFWallData;
                // A thickness of zero or less keeps the existing width.
                if (wallData.Thickness > 0)
                {
                    aecWall.InstanceWidth = wallData.Thickness;
                }
                if (ATFMatLayerSetData != null)
                {
                    // When the layer set has no layers and the framework wall has a different
                    // positive thickness, that thickness is used instead and the mismatch is
                    // logged.
                    if (ATFMatLayerSetData.MaterialLayers.Count == 0
                        && wall.WallThickness > 0 && aecWall.InstanceWidth != wall.WallThickness)
                    {
                        AecAtfLogger.LogError("Wall thickness mismatch between ATF and QUALENIX. Fall back on QUALENIX for wall thickness. {0}",
                            FwObject);
                        aecWall.InstanceWidth = wall.WallThickness;
                    }

                    // We need to update the wall thickness here
                    if (ATFMatLayerSetData.MaterialLayers.Count == 1 && ATFMatLayerSetData.MaterialLayers[0].Thickness > 0)
                    {
                        // A single layer with positive thickness overrides both earlier widths.
                        // For example, a wall thickness of 0.3 with one layer of 0.25 ends at
                        // 0.25.
                        aecWall.InstanceWidth = ATFMatLayerSetData.MaterialLayers[0].Thickness;
                    }
                    AecIfcInstanceData instData = (AecIfcInstanceData)ATFCacheNode.GetCustomData(CustomCacheNodeType.AecIfcInstanceData);
                    // Justification comes from the layer-set offset, total thickness and direction
                    // sense. It is only set when a layer set exists.
                    aecWall.JustificationType = OpUtils.GetJustifiedType(instData.Offset, ATFMatLayerSetData.TotalThickness, instData.DirectionSense);
                }
                // A negative radius keeps the wall's existing cleanup radius.
                if (wallData.CleanupRadius >= 0)
                {
                    aecWall.CleanupRadius = wallData.CleanupRadius;
                }
            }
            else
            {
                // OD customized feature, it gets value from IfcWallStandardCase
                if (wall.WallThickness > 0)
                {
                    // The QUALENIX path follows the same order: positive wall thickness first,
                    // then a single positive component thickness overrides it.
                    aecWall.InstanceWidth = wall.WallThickness;
                }

                // for specific case, update the wall thickness    
                if ((wall.MaterialComponents != null) && (wall.MaterialComponents.ComponentList.Count == 1)
                    && (wall.MaterialComponents.ComponentList[0].m_thickness > 0))
                {
                    aecWall.InstanceWidth = wall.MaterialComponents.ComponentList[0].m_thickness;
                }

                if (wall.MaterialComponents != null)
                {
                    // Justification is set only when material components exist.
                    aecWall.JustificationType = OpUtils.GetJustifiedType(wall.MaterialComponents);
                }

                if (wall.CleanUpRadius >= 0)
                {
                    aecWall.CleanupRadius = wall.CleanUpRadius;
                }
            }
        }

        bool IsWallStandardCase()
        {
            if (UseATF)
            {
                // The ATF path decides from the wall data and layer set; the other path asks the
                // framework wall.
                return AecIfcCacheUtils.CanCreateACAStandardWall(ATFWallData, ATFMatLayerSetData);
            }
            FwWall wall = FwObject as FwWall;
            return wall.IsWallStandardCase();
        }

        // Return: Base Height
        double GetBaseHeight()
        {
            // Returns 0 when no height can be found on either path.
            double baseHeight = 0;
            bool useQualenix = !UseATF;
            if (UseATF)
            {
                // Always prefer the main body for single IfcExtrusion.
                AecIfcCacheNode mainNode = AecIfcCacheUtils.GetMainBodyNode(ATFCacheNode);
                // Don't make them two steps to avoid more data acccess.
                AecIfcBrepData brepData = mainNode == null ? null : (AecIfcBrepData)mainNode.GetCustomData(CustomCacheNodeType.AecIfcBrepData);
                if (brepData != null)
                {
                    // The height is the length of the main body's extrusion vector, so a ZDir of
                    // (0,0,3) gives 3.
                    baseHeight = brepData.ZDir.Length;
                }
                else
                {
                    AecAtfLogger.LogError("Error in getting extrusion vector from ATF. Fall back to QUALENIX. {0}", ATFCacheNode);
                    useQualenix = true;
                }
            }

            if (useQualenix)
            {
                IList<FwGeometry> geoms = IdentifyWallGeometry();
                // Any count other than one logs the second warning and returns 0. A CSG body
                // counts here as its innermost extruded solid.
                if (geoms.Count == 1)
                {
                    if (geoms[0] is FwExtrudedAreaSolid)
                    {
                        FwExtrudedAreaSolid extrudedSolid = geoms[0] as FwExtrudedAreaSolid;
                        // Only an extruded area solid gives a height, namely its extrusion depth.
                        baseHeight = extrudedSolid.GetExtrusionDepth();
                    }
                    else
                    {
                        OpLogger.LogAppWarning(this, string.Format("Wall {0}, IfcWallStandardcase shall only have IfcExtrudedAreaSolid or IfcBooleanResult as its geometry.", FwObject.GetOdIfcLineNumber()));
                    }
                }
                else
                {
                    OpLogger.LogAppWarning(this, string.Format("Wall {0}, object shall not have more than one \"Body\" representation.", FwObject.GetOdIfcLineNumber()));
                }
            }
            return baseHeight;
        }

        void AttachCustomGeometry(Arch.DatabaseServices.Wall aecWall, short compId, OpCustomGeometry modifier)
        {
            // The modeler tolerance is set from the configurator precision before the body is
            // built.
            double tolerance = FwConfigurator.GetInstance().Precision;
            CmStream.SetAModelerTolerance(tolerance);

            WallCustomGeometryBody wallCusGeometry = new WallCustomGeometryBody();
            // Each call creates a new custom geometry with database defaults, so attaching to
            // several components gives independent copies.
            wallCusGeometry.SetToStandard(HostApplicationServices.WorkingDatabase);
            wallCusGeometry.SubSetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            wallCusGeometry.ComponentId = compId;

            // AdditiveCutOpening maps to CutOpening; any operation type without its own case falls
            // back to Subtractive.
            switch (modifier.OperationType)
            {
                case OpCustomGeometryOperationType.AdditiveCutOpening:
                    wallCusGeometry.OperationType = WallCustomGeometryOperationType.CutOpening;
                    break;
                case OpCustomGeometryOperationType.Replace:
                    wallCusGeometry.OperationType = WallCustomGeometryOperationType.Replace;
                    break;
                case OpCustomGeometryOperationType.Subtractive:
                    wallCusGeometry.OperationType = WallCustomGeometryOperationType.Subtractive;
                    break;
                default:
                    wallCusGeometry.OperationType = WallCustomGeometryOperationType.Subtractive;
                    break;
            }

            wallCusGeometry.Description = modifier.Description;
            // The body is set from the mass element using the inverse of the wall's GeoEcs, which
            // expresses it in the wall's coordinate system.
            wallCusGeometry.SetBodyFromMassElement(modifier.MassElement, aecWall.GeoEcs.Inverse());

            aecWall.WallCustomGeometry.Add(wallCusGeometry);
        }
        #endregion

        #region ========== Identify Geometries for Modifiers ==========

        FwGeometry IdentifyWallSCAxis()
        {
            // We need refer to AutoCAD sample, use the ADT extension BaseCurve instead, this is a temporary solution
            foreach (FwRepresentation geoRep in FwObject.GeoRep)
            {
                // A representation matching str_ADT_Extended_BaseCurve, compared
                // case-insensitively through ToUpper, wins only when it holds exactly one
                // geometry.
                if (!string.IsNullOrEmpty(geoRep.RepresentationIdentifier)
                    && (geoRep.RepresentationIdentifier.ToUpper() == str_ADT_Extended_BaseCurve.ToUpper())
                    && (geoRep.GeometryList.Count == 1))
                {
                    return geoRep.GeometryList[0];
                }
            }

            FwWall wall = FwObject as FwWall;
            FwRepresentation baseCurve = wall.AxisRepresentation;
            // Returns null when the axis representation is missing or empty. Otherwise its first
            // geometry is used.
            if ((baseCurve == null) || (baseCurve.GeometryList.Count == 0))
            {
                return null;
            }
            else
            {
                return baseCurve.GeometryList[0];
            }
        }

        /// <summary>
        /// Return the geometries for Body Extrude
        /// </summary>
        public IList<FwGeometry> IdentifyWallGeometry()
        {
            IList<FwGeometry> geomList = new List<FwGeometry>();

            // Without a body representation an empty list is returned.
            if (FwObject.BodyRepresentation == null)
            {
                return geomList;
            }

            IList<FwGeometry> geoms = FwObject.BodyRepresentation.GeometryList;
            foreach (FwGeometry geom in geoms)
            {
                // A CSG solid is replaced by the extruded solid at the end of its first-operand
                // chain, and dropped when the chain does not reach one. Any other geometry passes
                // through unchanged.
                if (geom is FwCSGSolid)
                {
                    FwGeometry geomSelf = IdentifyExtrudedSolidInClipping(geom as FwCSGSolid);
                    if (geomSelf != null)
                    {
                        geomList.Add(geomSelf);
                    }
                    continue;
                }
                geomList.Add(geom);
            }

            return geomList;
        }

        FwGeometry IdentifyExtrudedSolidInClipping(FwCSGSolid clipping)
        {
            if (clipping == null)
            {
                return null;
            }
            else if (clipping.FirstOperand is FwExtrudedAreaSolid)
            {
                return clipping.FirstOperand;
            }
            // The cast yields null when the first operand is neither a CSG nor an extruded solid,
            // which ends the recursion with null.
            return IdentifyExtrudedSolidInClipping(clipping.FirstOperand as FwCSGSolid);
        }

        public IList<FwGeometry> IdentifyBodyModifierGeometry()
        {
            IList<FwGeometry> geomList = new List<FwGeometry>();

            IList<FwGeometry> geoms = OpGeometryFactory.GetBodyGeometry(FwObject);
            foreach (FwGeometry geom in geoms)
            {
                // Geometries that are not FwCSGSolid reach the helper as null through the cast.
                IdentifyHalfSpaceSolidInClipping(ref geomList, geom as FwCSGSolid);
            }
            return geomList;
        }
        #endregion
    }
}
