/*
 * Exports an AutoCAD Architecture wall to an IFC framework wall (FwWall) and decides whether it is
 * written as IfcWall or IfcWallStandardCase. Export runs one read transaction that fills in the
 * name, GUID, thickness, placement, body, axis, optional base curve, style, layer-set usage,
 * property sets and layer. After that commit it sets the presentation, optionally generates the
 * object, and handles openings in a second, write transaction. GenerateRepresentation_Updated
 * either falls back to a B-rep or builds extrusions from component profiles, keyed by component
 * index or -1 for one whole-wall extrusion, then trims them with cut-plane half spaces and
 * interference solids. m_sExportIfcType is shared state: the name and object-type lookups set it,
 * and IfcAttributePPSetString reads it until FwObject exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using WallProfile = Autodesk.Aec.Arch.DatabaseServices.WallPlanSectionProfile;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.Ifc.Interop
{
   internal partial class OpWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, IStyleFingerprintAdapter
   {
      #region static members
      private const string str_ADT_Extended_BaseCurve = "ADT_Extended_BaseCurve";
      static public readonly string s_propIfcWall = "IfcWallStandardCase";
      /// <summary>
      /// Both fields hold the same string, so every branch that picks one of them passes the same
      /// property-set name.
      /// </summary>
      static public readonly string s_propIfcWallStandardCase = s_propIfcWall;
      static public readonly string s_propIfcWallType = "IfcWallType";

      /// <summary>
      /// Until Export assigns FwObject, this returns whatever type GetIfcNameProperty or
      /// GetIfcObjectTypeProperty last stored in m_sExportIfcType. After that it asks the FwWall,
      /// and returns an empty string if FwObject is some other kind of object.
      /// </summary>
      protected override string IfcAttributePPSetString()
      {
         if (null == FwObject) return m_sExportIfcType;
         FwWall w = FwObject as FwWall;
         if (w == null) return String.Empty;
         if (w.IsExportedAsWallStandardCase())
            return s_propIfcWallStandardCase;
         return s_propIfcWall;
      }
      protected override string IfcTypeAttributePPSetString()
      {
         // FwObject may not be ready in this case
         return s_propIfcWallType;
      }

      #endregion

      #region Non-Static Definitions

      /// <summary>
      /// GenerateRepresentation_Updated sets this to true only when no wall component has a nonzero
      /// horizontal offset.
      /// </summary>
      private bool m_bUseWallComponents = false;

      // This is important since both ExportToIFCStandard and NormalExport will use the same m_sLastCreatedStyle static variable
      static string m_sLastCreatedStyle = null;

      /// <summary>
      /// Starts empty; GetIfcNameProperty and GetIfcObjectTypeProperty overwrite it with the IFC
      /// type they tried last.
      /// </summary>
      private String m_sExportIfcType = String.Empty;//WALL or STANDARDCASE 

      private readonly double DEFAULTTHICKNESS;
      private readonly string WALLDICTIONARYKEY = "AEC_WALL_STYLES";
      private readonly string DEFAULTMATERIALNAME = "Unnamed";
      private readonly double DEFAULTOFFSET = 0.0;
      private readonly double DEFAULTFORINVALIDOFFSET = -9999.99;

      /// <summary>
      /// Filled only by the FwProductBase constructor and only when UseATF is set; the ObjectId
      /// constructor leaves it null.
      /// </summary>
      private AecIfcWallData ATFWallData = null;

      #endregion

      #region Constructors and Destructors

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="id">Object id of the wall</param>
      /// <param name="transformation">Transformation</param>
      /// <returns>No return value.</returns>
      public OpWall(ObjectId id, Matrix3d transformation)
        : base(id, transformation)
      {

      }

      public OpWall(FwProductBase obj)
        : base(obj)
      {
         if (UseATF)
         {
            ATFWallData = AecIfcCacheUtils.GetWallData(ATFCacheNode);
         }
      }

      #endregion

      #region Methods and Functions

      /// <summary>
      /// Measures width from the lowest component edge offset to the far side of the last component
      /// in offset order. Example: components at offsets 0 (width 0.1) and 0.15 (width 0.2) give
      /// (0.15 - 0) + 0.2 = 0.35. A style with no components makes the [0] index throw.
      /// </summary>
      public static double Width(Wall aecWall)
      {
         double value = 0.0;

         System.Collections.Generic.List<WallCompEdgeOffset> aecWallCompList = GetSortedAecWallComponent(aecWall);

         // get the offset from first component
         double dFirstCompOffset = aecWallCompList[0].EdgeOffset;
         // get the offset from last component
         double dLastCompOffset = aecWallCompList[aecWallCompList.Count - 1].EdgeOffset;
         double dLastCompWidth = aecWallCompList[aecWallCompList.Count - 1].ComponentWidth;
         value = (dLastCompOffset - dFirstCompOffset) + dLastCompWidth;

         // Custom geometry, merges or modifiers can make the shape differ from the style layers,
         // so the Y extent of the shrink-wrap body replaces the component-based width when it can
         // be measured.
         if (HasModifier(aecWall))
         {
            // Because of the Exception alias at the top, only Autodesk.AutoCAD.Runtime.Exception
            // is caught here; other exception types still leave Width.
            try
            {
               // Compute with a better approximation over the whole shrink wrap body
               // instead of just using the first profile.

               Body aecWallBody;
               // Get the shrink wrap body of the wall, do not clean up, but use the surfaces for the shrink wrap as well.
               aecWall.GetShrinkWrapBody(out aecWallBody, true, true, false, false, true);
               // The extremes make the first point set both bounds. The value is replaced only
               // when the points span a positive Y range, so a flat or empty interval keeps the
               // component width.
               double minY = double.MaxValue;
               double maxY = double.MinValue;
               if (aecWallBody.Interval.Count > 0)
               {
                  foreach (Point3d pt in aecWallBody.Interval)
                  {
                     minY = System.Math.Min(minY, pt.Y);
                     maxY = System.Math.Max(maxY, pt.Y);
                  }
                  if (maxY > minY)
                  {
                     value = maxY - minY;
                  }
               }
            }
            catch (Exception)
            {
               // do not abort, just log a warning message
               AppLogger.LogWarning("Unable to compute proper width of a wall with modifier.");
            }
         }

         return value;
      }

      /// <summary>
      /// Makes one entry per style component, numbered in style order. Offset and width are
      /// resolved against the wall's InstanceWidth when the component depends on it, otherwise
      /// against 0. The list is then sorted by ascending EdgeOffset, so index keeps the style
      /// position and list order is spatial.
      /// </summary>
      private static System.Collections.Generic.List<WallCompEdgeOffset> GetSortedAecWallComponent(Wall aecWall)
      {
         ObjectId styleId = aecWall.StyleId;
         var wallStyle = styleId.GetObject(OpenMode.ForRead) as WallStyle;

         var listWallCompEdgeOffset = new System.Collections.Generic.List<WallCompEdgeOffset>();
         int index = 0;
         foreach (WallStyleComponent wallStyleComp in wallStyle.Components)
         {
            var wallStyleComponentPosition = wallStyleComp.Position;
            double dEdgeOffset = wallStyleComponentPosition.DependsOnWallInstanceWidth ? wallStyleComponentPosition.GetEdgeOffset(aecWall.InstanceWidth) : wallStyleComponentPosition.GetEdgeOffset(0.0);
            double dComponentWidth = wallStyleComponentPosition.DependsOnWallInstanceWidth ? wallStyleComponentPosition.GetWidth(aecWall.InstanceWidth) : wallStyleComponentPosition.GetWidth(0.0);

            // a negative width flips the component around its edge offset
            if (dComponentWidth < 0)
            {
               // Example: offset 0.3 with width -0.1 becomes offset 0.2 with width 0.1, so each
               // entry always spans from EdgeOffset to EdgeOffset + ComponentWidth.
               dEdgeOffset += dComponentWidth;
               dComponentWidth = -dComponentWidth;
            }

            WallCompEdgeOffset wallCompEdgeOffset = new WallCompEdgeOffset(index++, dEdgeOffset, dComponentWidth);
            listWallCompEdgeOffset.Add(wallCompEdgeOffset);
         }

         // Sorts by the property named "EdgeOffset". Width and Export depend on element 0 being
         // the lowest edge.
         listWallCompEdgeOffset.Sort(new PropertyComparer<WallCompEdgeOffset>("EdgeOffset"));

         return listWallCompEdgeOffset;
      }

      // Static so it can be used by other exporters as well.
      // fixInvalidProfile is set to false when recursively calling GetWallProfile.
      public static Profile GetWallProfile(Wall aecWall, bool fixInvalidProfile)
      {
         // Get the wall section of the selected wall 
         WallPlanSection aecWallSection = aecWall.GetWallPlanSection(48.0, 48.0, false, false, true, false, false, true, true, true, true, true);

         // Union the profiles of all components
         Profile aecArchProfile = new Profile();
         // Every plan-section profile is unioned into one outline, so components that touch merge
         // into a single region.
         foreach (WallProfile aecWallProfile in aecWallSection.WallPlanSectionProfiles)
         {
            aecArchProfile = aecArchProfile.UnionWith(aecWallProfile.Profile, Tolerance.Global);
         }

         // Repair runs in two steps. First invisible segments are removed. If the profile is still
         // invalid, it is rebuilt from a clone with cleanup turned off and repair disabled, so
         // recursion goes at most one level and that result is returned even if it is invalid.
         if (fixInvalidProfile)
         {
            if (!aecArchProfile.IsValidProfile(true))
            {
               aecArchProfile = InteropUtils.RemoveInvisibleSegments(aecArchProfile);
            }

            if (!aecArchProfile.IsValidProfile(true))
            {
               Wall clonedWall = aecWall.Clone() as Wall;
               clonedWall.DontCleanup = true;
               aecArchProfile = GetWallProfile(clonedWall, false);
            }
         }

         return aecArchProfile;
      }
      // This method determines wether a wall has a modifier
      private static bool HasModifier(Wall aecWall)
      {
         // Any custom geometry, merge or modifier entry sends the wall to the body-based path in
         // Width and GenerateRepresentation_Updated.
         int nCustomGeomCount = aecWall.WallCustomGeometry.Count;
         int nWallMergesCount = aecWall.WallMerges.Count;
         int nWallModifiersCount = aecWall.WallModifiers.Count;
         int nWallStyleOverridesCount = aecWall.WallStyleOverrides.Count;
         nWallStyleOverridesCount = 0;
         return nCustomGeomCount != 0 ||
         nWallMergesCount != 0 ||
         nWallModifiersCount != 0 ||
         nWallStyleOverridesCount != 0;
      }

      /// <summary>
      /// Three-way comparison in which values closer than Tolerance.Global.EqualPoint count as
      /// equal and return 0; otherwise returns -1 or 1 by ordinary ordering.
      /// </summary>
      private static int CompareValues(double d1, double d2)
      {
         if (System.Math.Abs(d1 - d2) <= Tolerance.Global.EqualPoint)
         {
            return 0;
         }
         else if (d1 < d2)
         {
            return -1;
         }
         else
         {
            return 1;
         }
      }

      /// <summary>
      /// export ADT wall objects into Fw object 
      /// </summary>
      /// <param name="generateFwObject">whether want to generate IFC object (.ifc)</param>      
      public override void Export(bool generateFwObject)
      {
         // A stopped controller ends Export before any FwWall is made, so FwObject stays unset for
         // this wall.
         if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
         {
            AppLogger.LogDebug("Import/Export cancelled");
            return;
         }

         // The count is taken here and compared in finally, so exactly one summary warning is
         // logged if any later step added warnings.
         int warningCount = AppLogger.GetMessageStackWarningCount();

         try
         {
            // First initialize the Name
            // Second initialize the GUID
            // Then allocate the wall also passing these 2 parameters

            string name = GetNameFromAECObject(AecIfcInteropCommon.WALL);
            string guid = GetGUIDFromAECObject();
            FwWall fwWall = new FwWall(ref guid, ref name);
            fwWall.Description = GetDescriptionFromAECObject();
            fwWall.ObjectType = GetIfcObjectTypeFromAECObject();

            // The container must already be exported; its FwObject is cast to a spatial element to
            // become this wall's parent.
            fwWall.Container = Container.FwObject as FwSpatialElementBase;

            // Assigned before the geometry calls because they write into FwObject. From here on
            // IfcAttributePPSetString asks the FwWall instead of using m_sExportIfcType.
            FwObject = fwWall;

            Database aecDatabase = AcadObjectId.Database;

            // handle the object model information
            TransactionManager tm = aecDatabase.TransactionManager;

            // Start the transaction
            using (Transaction transaction = tm.StartTransaction())
            {
               Wall aecWall = tm.GetObject(this.AcadObjectId, OpenMode.ForRead) as Wall;

               // Set the thickness of the wall using InstanceWidth
               fwWall.WallThickness = aecWall.InstanceWidth;

               // Placement comes first because CalculateInterference, reached from
               // GenerateRepresentation_Updated, reads FwObject.Placement.RelativePlacement.
               GeneratePlacement(aecWall);
               GenerateRepresentation_Updated(aecWall);
               GenerateAxis(aecWall);

               if (!OpConfiguration.ExportToStandard)//do not export base curve if isExportToIFCStandard is true 
               {
                  GenerateBaseCurve(aecWall);
               }

               // Style and layer-set usage are attached here only when the wall has no aggregation
               // children; other walls get their style from the null-style fallback further down.
               if (0 == FwObject.AggregationChildren.Count)
               {
                  var key = new OpKeyWallStyleExport(aecWall.StyleId, aecWall);
                  FwStyleBase Fw_style = OpStyleController.GetInstance().GetFwStyle(key, this);
                  FwObject.Style = Fw_style;

                  FwWallStyle fwWallStyle = Fw_style as FwWallStyle;
                  // The layer set is generated only when the style has layered components with a
                  // material layer set; otherwise no layer-set usage is attached to the wall.
                  if (null != fwWallStyle.LayeredComponents && null != fwWallStyle.LayeredComponents.MaterialLayerSet)
                  {
                     {
                        fwWallStyle.LayeredComponents.Generate(); //generate Material Component to IFC file!!
                        FwMaterialSelect matSelectComponent = fwWallStyle.LayeredComponents; //reference.

                        if (fwWall.IsExportedAsWallStandardCase())
                        {
                           //Determine reference curve
                           FwMaterialLayerSet layerSet = matSelectComponent.MaterialLayerSet;
                           var listWallCompEdgeOffset = GetSortedAecWallComponent(aecWall);
                           // After sorting, element 0 is the component with the lowest edge
                           // offset.
                           double dFirstCompOffset = listWallCompEdgeOffset[0].EdgeOffset;

                           double dJustifyOffset = GetJustificationOffset();
                           // The layer set offset is the first component edge measured from the
                           // justification line. Example: a first edge at 0.1 and a justification
                           // offset of 0.05 give 0.05. The axis and sense are fixed to MIDDLE and
                           // POSITIVE.
                           dJustifyOffset = dFirstCompOffset - dJustifyOffset;

                           //----We only know the offset to the wall base line.
                           enumMaterialLayerSetAxis referenceLine = enumMaterialLayerSetAxis.Axis1_MIDDLE;
                           enumDirectionSense directionSense = enumDirectionSense.POSITIVE;
                           matSelectComponent = new FwMaterialSelect(ref layerSet, ref referenceLine, ref directionSense, dJustifyOffset);
                           fwWall.MaterialComponents = matSelectComponent;
                        }
                     }
                  }
               }
               //Export all the common object properties
               var propertySetsExporter = new OpPropertySetsExporter(aecWall, this.FwObject);
               // Property sets are exported after the body and style, while the wall is still open
               // in this transaction.
               propertySetsExporter.Export();
               bool bIsWallStandardCase = fwWall.IsExportedAsWallStandardCase();
               if (bIsWallStandardCase)
               {
                  ExportAttributes(s_propIfcWallStandardCase, aecWall, fwWall);
               }
               else
               {
                  ExportAttributes(s_propIfcWall, aecWall, fwWall);
               }
               FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(aecWall.LayerId, this);
               fwWall.CleanUpRadius = aecWall.CleanupRadius;
               // Walls with aggregation children skipped the style block above, so they get their
               // style here.
               if (null == FwObject.Style)
               {
                  OpKeyStyleExport key = new OpKeyWallStyleExport(aecWall.StyleId, aecWall);
                  FwObject.Style = OpStyleController.GetInstance().GetFwStyle(key, this);
               }
               transaction.Commit();
            }


            // Check whether this wall contains children
            // If contain children, skip ObjectPresentation
            if (0 == FwObject.AggregationChildren.Count)
            {
               bool bMaterialSet;
               FwGeneralPresentation objPresentation = GetPresentation(out bMaterialSet);
               //- March 4, 2005
               //In case if we have a material layer set with a material in the wall
               //we do not want to write a constant presentation. CR 884652
               bool bHasMaterial = FwObject.HasMaterial();
               var bIsWallStandardCase = fwWall.IsExportedAsWallStandardCase();
               // The presentation is assigned unless the wall is a standard case that has a
               // material and GetPresentation reported the material as set.
               if (!bIsWallStandardCase || !bHasMaterial || (bHasMaterial && !bMaterialSet))
               {
                  //Allow to overwrite the material
                  {
                     FwObject.ObjectPresentation = objPresentation;
                  }
               }
            }

            // Generation comes after the presentation so the written object includes it, and
            // before openings are handled.
            if (generateFwObject)
            {
               FwObject.Generate();
            }

            // Openings need the wall opened ForWrite, so they use a separate transaction after the
            // first one has committed.
            using (Transaction transaction = tm.StartTransaction())
            {
               Wall aecWall = tm.GetObject(this.AcadObjectId, OpenMode.ForWrite) as Wall;
               GenerateOpeningObjects(aecWall, tm, generateFwObject);
               transaction.Commit();
            }
         }
         catch (IOException e)
         {
            OpLogger.LogAppException(this, e);
            // I/O and out-of-memory failures abort the whole operation with an error state. The
            // later handlers only log, and Export returns normally.
            AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
         }
         catch (System.OutOfMemoryException ex)
         {
            OpLogger.LogAppException(this, ex);
            AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
         }
         catch (ExternalException e)
         {
            OpLogger.LogAppException(this, e);
            AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
         }
         catch (FwException fe)
         {
            OpLogger.LogAppException(this, fe);
            string msg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpWall", AcadObjectId);
            msg += Environment.NewLine;
            OpLogger.LogAppError(this, msg);
         }
         catch (System.Exception ex)
         {
            OpLogger.LogAppException(this, ex);
            string msg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpWall", AcadObjectId);
            msg += Environment.NewLine;
            OpLogger.LogAppError(this, msg);
         }
         finally
         {
            // Runs after an abort too, so added warnings are still reported against this wall's
            // id.
            if (warningCount != AppLogger.GetMessageStackWarningCount())
            {
               string msg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpWall", AcadObjectId);
               msg += Environment.NewLine;
               OpLogger.LogAppWarning(this, msg);
            }
         }
      }

      /// <summary>
      /// Tries the plain wall type first and the standard case only if that lookup returns empty.
      /// m_sExportIfcType keeps the last type tried, which IfcAttributePPSetString returns while
      /// FwObject is null.
      /// </summary>
      public override string GetIfcNameProperty(DBObject aecObject)
      {
         string toReturn = String.Empty;

         m_sExportIfcType = s_propIfcWall;
         toReturn = base.GetIfcNameProperty(aecObject);

         if (toReturn == String.Empty)
         {
            m_sExportIfcType = s_propIfcWallStandardCase;
            toReturn = base.GetIfcNameProperty(aecObject);
         }

         return toReturn;
      }

      /// <summary>
      /// Same two-step lookup as GetIfcNameProperty, applied to the object-type property, with the
      /// same side effect on m_sExportIfcType.
      /// </summary>
      public override String GetIfcObjectTypeProperty(DBObject aecObject)
      {
         String toReturn = String.Empty;

         m_sExportIfcType = s_propIfcWall;
         toReturn = base.GetIfcObjectTypeProperty(aecObject);

         if (toReturn == String.Empty)
         {
            m_sExportIfcType = s_propIfcWallStandardCase;
            toReturn = base.GetIfcObjectTypeProperty(aecObject);
         }

         return toReturn;
      }

      /// <summary>
      /// function provides way to distinguish whether to export wall object as IfcWall or IfcWallStandardCase, 
      /// NOTE: for large/complicated wall, it will be a bit slow since multiple Brep operations used here!!
      /// </summary>
      private void GenerateRepresentation_Updated(Wall aecWall)
      {

         // A null wall adds no representation. The body comes from GenerateBrep when the wall has
         // modifiers, standard export meets interferences, a curved wall has non-vertical cut
         // segments, or any component has no profile; otherwise it is built from extrusions.
         if (aecWall == null)
         {
            return;
         }

         bool isHorizontalCompOffset, isNonZeroCompOffset;
         GetHorizontalComponentOffset(aecWall, out isHorizontalCompOffset, out isNonZeroCompOffset);
         // Records whether component layers can be used, based on whether any component has a
         // nonzero horizontal offset.
         m_bUseWallComponents = !isNonZeroCompOffset;

         WallInterferenceCollection interferenceCollection = aecWall.WallInterferences;
         bool bHasInterference = interferenceCollection.Count > 0;

         // The non-short-circuit & evaluates both operands, which makes no difference for two
         // bools.
         if (HasModifier(aecWall) || (OpConfiguration.ExportToStandard & bHasInterference))
         {
            GenerateBrep(aecWall);
            return;
         }

         IList<Point3d> onCutPlanePointList, offCutPlanePointList;
         IList<WallComponent> wallComponentList;
         // Fills the on-cut-plane and off-cut-plane point lists used for half spaces below, and
         // the component list with profiles, elevations and heights.
         AnalyseWallComponents(aecWall, out onCutPlanePointList, out offCutPlanePointList, out wallComponentList);

         if (wallComponentList.Count == 0)
         {
            OpLogger.LogAppError(this, "ADT wall must have at least one component, it is impossible for wall " + this.AcadObjectId + " to have no component");
            return;
         }

         bool hasComponentWithoutProfile = false;
         foreach (WallComponent comp in wallComponentList)
         {
            if (comp.ProfileList.Count == 0)
            {
               hasComponentWithoutProfile = true;
               break;
            }
         }

         if (aecWall.WallGeometryType == WallType.Curved)
         {
            if (HasNonVerticalSegments(onCutPlanePointList) || HasNonVerticalSegments(offCutPlanePointList))
            {
               GenerateBrep(aecWall);
               return;
            }
         }

         if (hasComponentWithoutProfile)
         {
            GenerateBrep(aecWall);
            return;
         }
         // One extrusion is possible only if every component has exactly the same elevation and
         // height as the first (exact == comparison).
         bool isSinlgeExtrusion = true;

         // check if all the components have the same elevation and height
         for (int i = 1; i < wallComponentList.Count; i++)
         {
            if (wallComponentList[0].Elevation == wallComponentList[i].Elevation
            && wallComponentList[0].Height == wallComponentList[i].Height)
            {
               continue;
            }
            isSinlgeExtrusion = false;
            break;
         }

         // Keys are component indexes, or -1 for the single extrusion of the whole wall.
         IDictionary<int, IList<FwGeometry>> componentGeometryDict = new Dictionary<int, IList<FwGeometry>>();

         bool exportedAsWallStandardCase = false;

         Profile unionProfile = new Profile();
         foreach (WallComponent comp in wallComponentList)
         {
            foreach (Profile p in comp.ProfileList)
            {
               if (p != null)
               {
                  unionProfile = unionProfile.UnionWith(p, Tolerance.Global);
               }
            }
         }

         // Needs a valid union profile, equal component heights and exactly one resulting
         // framework profile. Example: two layers that touch union into one outline and qualify;
         // layers separated by a gap give two profiles and do not.
         if (unionProfile.IsValidProfile(true) & isSinlgeExtrusion)
         {
            IList<FwProfile> fwProfileList = OpGeometryFactory.GetInstance().CreateProfile(unionProfile);
            if (fwProfileList.Count == 1)
            {
               exportedAsWallStandardCase = true;
               FwProfile fwProfile = fwProfileList[0];
               FwExtrudedAreaSolid extrusion = CreateFwExtrusion(fwProfile, wallComponentList[0].Elevation, wallComponentList[0].Height);
               if (null != extrusion)
               {
                  IList<FwGeometry> geometryList = new List<FwGeometry>();
                  geometryList.Add(extrusion);
                  componentGeometryDict.Add(-1, geometryList);
               }
            }
         }
         // Fallback: each component profile is extruded on its own. If a component has several
         // profiles, its earlier list is taken out, appended to and added back, so extrusions
         // gather under one key.
         if (!exportedAsWallStandardCase)
         {
            foreach (WallComponent comp in wallComponentList)
            {
               foreach (Profile adtComboProfile in comp.ProfileList)
               {
                  if (adtComboProfile != null)
                  {
                     IList<FwProfile> fwProfileList = OpGeometryFactory.GetInstance().CreateProfile(adtComboProfile);
                     IList<FwGeometry> geometryList;
                     if (componentGeometryDict.ContainsKey(comp.Index))
                     {
                        geometryList = componentGeometryDict[comp.Index];
                        componentGeometryDict.Remove(comp.Index);
                     }
                     else
                     {
                        geometryList = new List<FwGeometry>();
                     }
                     foreach (FwProfile fwProfile in fwProfileList)
                     {
                        FwExtrudedAreaSolid extrusion = CreateFwExtrusion(fwProfile, comp.Elevation, comp.Height);
                        if (null != extrusion)
                        {
                           geometryList.Add(extrusion);
                        }
                     }
                     // A component with no usable extrusion gets no entry.
                     if (geometryList.Count > 0)
                     {
                        componentGeometryDict.Add(comp.Index, geometryList);
                     }
                  }
               }
            }
         }

         // Half spaces are keyed like the geometry. Those under -1 apply to every entry; those
         // under a component index apply to that component and to the -1 entry if there is one.
         IDictionary<int, IList<FwHalfSpaceSolid>> cuttingPlaneDict = new Dictionary<int, IList<FwHalfSpaceSolid>>();
         CreateHalfSpaceForCutLinePointList(aecWall, unionProfile, onCutPlanePointList, true, ref cuttingPlaneDict);
         CreateHalfSpaceForCutLinePointList(aecWall, unionProfile, offCutPlanePointList, false, ref cuttingPlaneDict);

         foreach (KeyValuePair<int, IList<FwHalfSpaceSolid>> item in cuttingPlaneDict)
         {
            if (item.Key == -1)
            {
               // A new dictionary is filled so componentGeometryDict is not written while it is
               // being enumerated.
               IDictionary<int, IList<FwGeometry>> newComponentGeometryDict = new Dictionary<int, IList<FwGeometry>>();
               foreach (KeyValuePair<int, IList<FwGeometry>> componentGeometry in componentGeometryDict)
               {
                  IList<FwGeometry> geometryList = componentGeometry.Value;
                  ApplyHalfSpace(item.Value, ref geometryList);
                  newComponentGeometryDict.Add(componentGeometry.Key, geometryList);
               }
               componentGeometryDict = newComponentGeometryDict;
            }
            else
            {
               if (componentGeometryDict.ContainsKey(-1))
               {
                  IList<FwGeometry> geometryList = componentGeometryDict[-1];
                  ApplyHalfSpace(item.Value, ref geometryList);
                  componentGeometryDict[-1] = geometryList;
               }
               if (componentGeometryDict.ContainsKey(item.Key))
               {
                  IList<FwGeometry> geometryList = componentGeometryDict[item.Key];
                  ApplyHalfSpace(item.Value, ref geometryList);
                  componentGeometryDict[item.Key] = geometryList;
               }
            }
         }

         // Interference bodies are subtracted only after half-space trimming.
         componentGeometryDict = CalculateInterference(aecWall, componentGeometryDict);

         if (componentGeometryDict.Count > 0)
         {
            // A -1 entry becomes a single "Body" representation on the wall. Otherwise each
            // component's geometry goes to AddBuildingElementPart together with the wall style.
            if (componentGeometryDict.ContainsKey(-1))
            {
               FwRepresentation fwTempRep = new FwRepresentation("Body");
               foreach (FwGeometry geometry in componentGeometryDict[-1])
               {
                  fwTempRep.GeometryList.Add(geometry);
               }
               FwObject.GeoRep.Add(fwTempRep);
            }
            else
            {
               FwWall fwWall = FwObject as FwWall;
               WallStyle wallStyle = aecWall.StyleId.GetObject(OpenMode.ForRead) as WallStyle;
               foreach (KeyValuePair<int, IList<FwGeometry>> item in componentGeometryDict)
               {
                  AddBuildingElementPart(aecWall, wallStyle, item.Key, fwWall, item.Value);
               }
            }
         }
      }

      /// <summary>
      /// Returns the input unchanged for a null wall, no interferences, or interferences with no
      /// body geometry. Otherwise it returns a new dictionary with each component solid reduced by
      /// every interference solid.
      /// </summary>
      private IDictionary<int, IList<FwGeometry>> CalculateInterference(Wall aecWall, IDictionary<int, IList<FwGeometry>> componentGeometryDict)
      {
         if (aecWall == null)
         {
            return componentGeometryDict;
         }

         WallInterferenceCollection interferenceCollection = aecWall.WallInterferences;
         if (interferenceCollection.Count == 0)
         {
            return componentGeometryDict;
         }

         // Matrix built from the wall placement and passed to GetBodyRepresentation for the
         // interference bodies, so they match the wall's component solids.
         Matrix3d wallInverseMatrix = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);

         IList<FwGeometry> geometryList = new List<FwGeometry>();

         foreach (WallInterference interference in interferenceCollection)
         {
            FwRepresentation bodyRep = GetBodyRepresentation(interference.EntityId,
               wallInverseMatrix,
               HostApplicationServices.WorkingDatabase,
               Container);
            if (null != bodyRep)
            {
               foreach (FwGeometry geometry in bodyRep.GeometryList)
               {
                  geometryList.Add(geometry);
               }
            }
         }

         if (geometryList.Count == 0)
         {
            return componentGeometryDict;
         }

         IDictionary<int, IList<FwGeometry>> newComponentGeometryDict = new Dictionary<int, IList<FwGeometry>>();

         foreach (KeyValuePair<int, IList<FwGeometry>> item in componentGeometryDict)
         {
            IList<FwGeometry> newGeometryList = new List<FwGeometry>();
            foreach (FwGeometry geometry in item.Value)
            {
               FwSolid compBody = geometry as FwSolid;
               if (null != geometry)
               {
                  foreach (FwGeometry interferenceGeometry in geometryList)
                  {
                     FwSolid interferenceBody = interferenceGeometry as FwSolid;
                     if (null != interferenceBody)
                     {
                        // Differences nest in interference order. Example: with bodies A and B, a
                        // component becomes (comp - A) - B.
                        compBody = new FwCSGSolid(compBody, interferenceBody, enumCSGOperator.Difference);
                     }
                  }
                  newGeometryList.Add(compBody);
               }
            }
            // Components whose list ends up empty are left out of the result.
            if (newGeometryList.Count > 0)
            {
               newComponentGeometryDict.Add(item.Key, newGeometryList);
            }
         }
         return newComponentGeometryDict;
      }
      #endregion
   }
}
