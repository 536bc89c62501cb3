/*
 * Translates a curtain wall layout between the drawing database and an IFC framework object, in
 * both directions. Export reads the layout inside a transaction and computes its placement
 * relative to the spatial container. It then exports each anchored grid member through the object
 * factory and gathers stream geometry, materials, style, attributes, property sets and layer onto
 * a framework curtain wall. Import creates a new layout in model space with a style and builds its
 * representation either from ATF cache nodes or by combining aggregated bodies into a mass element
 * inside a new block definition, attached as an override; placement, attributes, properties, layer
 * and presentation follow. The style adapter methods clone the database standard layout style
 * under a unique name, flatten its edges, divisions and infills, and map the PredefinedType
 * property between property-set data and the framework style.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Modeler;
using RuntimeException = Autodesk.AutoCAD.Runtime.Exception;
using Body = Autodesk.Aec.Modeler.Body;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Operation object for one curtain wall layout. It also serves as the style adapter and
  /// validator: Export and Import pass this object to the style controller, whose callbacks land in
  /// CreateFwStyle, CreateAcadStyle, validateStyle and validateStyleATF.
  /// </summary>
  class OpCurtainWall : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter
  {
    /// <summary>
    /// Property-set name for instance attributes; returned by IfcAttributePPSetString and passed to
    /// ExportAttributes and ImportAttributes.
    /// </summary>
    public static readonly string s_propIfcCurtainWall = "IfcCurtainWall";
    /// <summary>
    /// Property-set name for type attributes, used by CreateFwStyle and CreateAcadStdStyle when
    /// style attributes are exported or imported.
    /// </summary>
    public static readonly string s_propIfcCurtainWallType = "IfcCurtainWallType";

    /// <summary>
    /// Property name that setStyleAttributes reads and getStyleAttributes writes; its value is
    /// NOTDEFINED or USERDEFINED.
    /// </summary>
    public static readonly string s_typePropDefPredefinedType = "PredefinedType";

    /// <summary>
    /// Display component names accepted by GetMaterialInformation; any other name yields null. The
    /// infill name is also reported as the dominant component.
    /// </summary>
    private static string ComponentNameInfill = "Default Infill";
    private static string ComponentNameFrame = "Default Frame";
    private static string ComponentNameMullion = "Default Mullion";

    /// <summary>
    /// Dictionary name handed to the OpStyleUtils naming helpers in CreateAcadStdStyle,
    /// validateStyleATF and validateStyle.
    /// </summary>
    readonly string DICTAECCURTAINWALL = "AEC_CURTAIN_WALL_LAYOUT_STYLES";
    public OpCurtainWall(ObjectId id, Matrix3d transformation) : base(id, transformation) { }
    public OpCurtainWall(FwProductBase obj) : base(obj) { }

    #region IAttribute virtual function
    protected override string IfcAttributePPSetString()
    {
      return OpCurtainWall.s_propIfcCurtainWall;
    }

    protected override string IfcTypeAttributePPSetString()
    {
      return OpCurtainWall.s_propIfcCurtainWallType;
    }
    #endregion

    #region IExport
    /// <summary>
    /// Builds the FwCurtainWall and assigns it to FwObject before the transaction opens, so the
    /// grid members exported below can be placed relative to it and aggregated under it. IO,
    /// out-of-memory and external exceptions abort the whole operation with an error state.
    /// FwException and any other exception are only logged, so the run continues with the next
    /// object.
    /// </summary>
    public override void Export(bool generateFwObject)
    {
      // A stopped controller returns before anything is built, leaving FwObject untouched.
      if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
      {
        AppLogger.LogDebug("Import/Export cancelled");
        return;
      }

      // Snapshot of the warning count. The finally block compares against it to report that this
      // object, or the members it exported, pushed new warnings.
      int warningCount = AppLogger.GetMessageStackWarningCount();
      try
      {
        string name = GetNameFromAECObject(AecIfcInteropCommon.CURTAINWALL);

        string guid = GetGUIDFromAECObject();
        FwCurtainWall fwCurtainWall = new FwCurtainWall(ref guid, ref name);
        fwCurtainWall.Description = GetDescriptionFromAECObject();
        fwCurtainWall.ObjectType = GetIfcObjectTypeFromAECObject();
        fwCurtainWall.Container = Container.FwObject as FwSpatialElementBase;
        FwObject = fwCurtainWall;

        // The transaction belongs to the database that owns the layout id, not to the working
        // database that the other methods use.
        Database acadDb = AcadObjectId.Database;
        TransactionManager tm = acadDb.TransactionManager;
        using (Transaction trans = tm.StartTransaction())
        {
          CurtainWallLayout curWallLayout = tm.GetObject(AcadObjectId, OpenMode.ForRead) as CurtainWallLayout;

          //get location info of this curtainwall
          Matrix3d matrix = curWallLayout.Ecs;
          // Reflection that negates the Y axis. It is applied only when IsRightHandRule reports
          // false. Post-multiplying scales the matrix columns, so an ECS Y axis of (0,-1,0)
          // becomes (0,1,0).
          double[] mirrorMatrix = { 1, 0, 0, 0,
                                      0, -1, 0, 0,
                                      0, 0 , 1, 0,
                                      0, 0 , 0, 1 };
          Matrix3d mirrorMatrixOnY = new Matrix3d(mirrorMatrix);
          bool rightHand = IsRightHandRule();
          if (rightHand == false)
          {
            matrix = matrix.PostMultiplyBy(mirrorMatrixOnY);
          }

          // This placement holds the layout's own ECS. Its RelativePlacement is also the frame
          // passed to CmStream.GetBody below, even when FwObject already had a placement.
          FwCoordinate coordinate = OpUtils.AcadCoord3dToFwCoord(matrix.CoordinateSystem3d);
          FwPlacement placement = new FwPlacement(ref coordinate);

          // relative placement to the spatial container.
          if (FwObject.Placement == null)
          {
            // Runs only when no placement exists yet. The ECS is mapped into model coordinates as
            // m_transformation * ECS, and the result is placed relative to the container's
            // framework object.
            FwObject.Placement = placement;
            FwCoordinate relPosition = FwObject.Placement.RelativePlacement;
            Matrix3d localGCS = OpUtils.FwCoordToAcadMatrix3d(relPosition);
            localGCS = m_transformation.PostMultiplyBy(localGCS);
            FwCoordinate modelCoordinate = OpUtils.AcadCoord3dToFwCoord(localGCS.CoordinateSystem3d);
            FwProductBase fwContainer = Container.FwObject as FwProductBase;

            FwObject.Placement = new FwPlacement(ref modelCoordinate, ref fwContainer);
          }

          //representation of the curtainwall
          IList<FwGeometry> outer = CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, placement.RelativePlacement);
          // A layout whose stream yields no geometry throws. The FwException is caught below and
          // logged, and FwObject stays assigned without a representation, style or layer.
          if (outer.Count == 0)
          {
            string sMsg = String.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
            throw new FwException(sMsg);
          }

          // With no anchored grid members, the stream geometry becomes the curtain wall's own
          // Body. Otherwise the members are exported as separate objects and the geometry goes
          // onto a child curtain wall created after the loop.
          ObjectIdCollection IdGridBodies = curWallLayout.GetAnchoredObjectsFor(false);
          if (0 == IdGridBodies.Count)
          {
            FwRepresentation body = new FwRepresentation("Body");
            body.GeometryList = outer;
            List<FwRepresentation> reps = new List<FwRepresentation>();
            reps.Add(body);

            FwObject.GeoRep = reps;
          }
          else
          {
            foreach (ObjectId id in IdGridBodies)
            {
              if (!id.IsErased)
              {
                // Each member gets its own operation object, built with the same transformation
                // and container as this wall.
                OpObjectBase obj = OpObjectFactory.GetInstance().CreateObject(id, m_transformation, tm, Container);
                if (obj is OpProxy)
                {
                  OpProxy prox = obj as OpProxy;
                  prox.DisposeWhenDone = false;
                }

                // A null result from the factory skips the member entirely.
                if (obj != null)
                {
                  // Calculate the relative placement of the FW component object to the curtain wall.
                  Matrix3d localWorldGlobal;
                  // Member world matrix: openings and door/window assemblies provide their own
                  // GetPosition. Other members use their Geo ECS, mirrored on Y when it is
                  // left-handed, as was done for the layout.
                  if (obj is OpOpeningBase)
                  {
                    // if door or window among gridassembly they are exported as opaques so no agregated data is available.
                    localWorldGlobal = (obj as OpOpeningBase).GetPosition();
                  }
                  else if (obj is OpDoorWindowAssembly)
                  {
                    localWorldGlobal = (obj as OpDoorWindowAssembly).GetPosition();
                  }
                  else
                  {
                    Geo geo = tm.GetObject(id, OpenMode.ForRead) as Geo;
                    localWorldGlobal = geo.GeoEcs;
                    if (!OpUtils.IsRightHand(localWorldGlobal))
                    {
                      localWorldGlobal = OpUtils.MirrorMatrixOnY(localWorldGlobal);
                    }
                  }

                  // The member frame is expressed in the wall's frame: modelGCS = T * memberWorld
                  // and localModelGCS = localGCS⁻¹ * modelGCS. Example: if the wall's relative
                  // placement is a translation of (10,0,0) and the member lands at (12,0,0), the
                  // member is placed at (2,0,0).
                  Matrix3d modelGCS = m_transformation.PostMultiplyBy(localWorldGlobal);
                  Matrix3d localGCS = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);
                  Matrix3d localModelGCS = localGCS.Inverse().PostMultiplyBy(modelGCS);
                  FwCoordinate modelCoordinate = OpUtils.AcadCoord3dToFwCoord(localModelGCS.CoordinateSystem3d);

                  // Members whose framework object is not an FwProductBase are neither placed nor
                  // exported here.
                  FwProductBase fwMember = obj.FwObject as FwProductBase;
                  if (fwMember != null)
                  {
                    FwProductBase fwContainer = fwCurtainWall;

                    fwMember.Placement = new FwPlacement(ref modelCoordinate, ref fwContainer);
                    OpProductBase opMember = obj as OpProductBase;
                    //allways doors, windows or curtain walls can be nested attaching them to body is not possible
                    bool isOpAssembly = OpIfcObjectClassification.GetClassificationType(id) != enumIfcObjectClassification.kUnspecified;
                    if (isOpAssembly)
                    {
                      opMember.Container = Container;
                    }
                    if (opMember != null)
                    {
                      // The member is exported only after its placement, relative to the wall, has
                      // been assigned.
                      opMember.Export(generateFwObject);
                    }

                    if (!isOpAssembly)
                    {
                      fwCurtainWall.AggregationChildren.Add(obj.FwObject as FwProductBase);
                    }
                    // Records the mapping from drawing id to IFC line number, but only when the
                    // exported member has a positive line number.
                    if (opMember != null && opMember.FwObject != null && opMember.FwObject.GetOdIfcLineNumber() > 0)
                    {
                      OpMapAcDbObjectIdToIfcLineNumber.GetInstance().Add(id, opMember.FwObject.GetOdIfcLineNumber());
                    }
                  }
                }
              }
            }

            // Finally, create a proxy to hold the representations of the grid bodies (optional) and curtainwall accessories
            name = GetNameFromAECObject(AecIfcInteropCommon.CURTAINWALL);
            // Second FwCurtainWall with the same name and description but a GUID from
            // OpGuidGenerator. Its identity placement is chained to the outer wall's placement, it
            // carries the stream geometry as Body, and it is aggregated as a child of the outer
            // wall.
            guid = OpGuidGenerator.GenerateGUID(AcadObjectId);
            FwCurtainWall proxCurtainWall = new FwCurtainWall(ref guid, ref name);
            proxCurtainWall.Description = GetDescriptionFromAECObject();
            proxCurtainWall.ObjectType = GetIfcObjectTypeFromAECObject();
            FwCoordinate identityCoordinate = OpUtils.AcadCoord3dToFwCoord(Matrix3d.Identity.CoordinateSystem3d);
            proxCurtainWall.Placement = new FwPlacement(ref identityCoordinate);//set relative to global
            proxCurtainWall.Placement.PlacementRelTo = fwCurtainWall.Placement;//set relative to parent placement

            FwRepresentation outBody = new FwRepresentation("Body");
            outBody.GeometryList = outer;
            List<FwRepresentation> reps = new List<FwRepresentation>();
            reps.Add(outBody);

            proxCurtainWall.GeoRep = reps;

            fwCurtainWall.AggregationChildren.Add(proxCurtainWall);
          }
          // GetMaterialComponents fills parallel collections, and materialIds is read with the
          // same index as toolMaterialIds. Each material id is collected once, in first-seen
          // order.
          CurtainWallLayoutStyle curtainLayoutStyle = tm.GetObject(curWallLayout.StyleId, OpenMode.ForRead) as CurtainWallLayoutStyle;
          // getting material from layout style
          IntegerCollection toolMaterialIds = new IntegerCollection();
          StringCollection toolNames = new StringCollection();
          ObjectIdCollection materialIds = new ObjectIdCollection();
          curtainLayoutStyle.GetMaterialComponents(ref toolMaterialIds, ref toolNames, ref materialIds);

          IList<FwMaterial> materialList = new List<FwMaterial>();
          ObjectIdCollection processedMaterialIds = new ObjectIdCollection();
          for (int index = 0; index < toolMaterialIds.Count; index++)
          {
            if (!processedMaterialIds.Contains(materialIds[index]))
            {
              MaterialDefinition matDef = tm.GetObject(materialIds[index], OpenMode.ForRead) as MaterialDefinition;
              FwMaterial fwMat = OpMaterialDefinitionController.GetInstance().GetMaterial(materialIds[index], matDef.Name);
              materialList.Add(fwMat);
              processedMaterialIds.Add(materialIds[index]);
            }
          }
          // Zero materials leave MaterialComponents null, one gives a single-material select, and
          // several give a material list. Example: ids [A,B,A] give the list [A,B], wrapped in an
          // FwMaterialList.
          FwMaterialSelect fwMaterialComponents = null;
          if (materialList.Count == 1)
          {
            fwMaterialComponents = new FwMaterialSelect(materialList[0]);
          }
          else if (materialList.Count > 1)
          {
            fwMaterialComponents = new FwMaterialSelect(new FwMaterialList(materialList));
          }
          FwObject.MaterialComponents = fwMaterialComponents;

          // The style is resolved through the style controller, which is given this object as its
          // adapter.
          FwStyleBase fwStyle = OpStyleController.GetInstance().GetFwStyle(curWallLayout.StyleId, this);
          fwCurtainWall.Style = fwStyle;

          ExportAttributes(s_propIfcCurtainWall, curWallLayout, FwObject);

          OpPropertySetsExporter opPropertySetsExporter = new OpPropertySetsExporter(curWallLayout, FwObject);
          opPropertySetsExporter.Export();

          FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(curWallLayout.LayerId, this);

          // The transaction commits after all database reads. Presentation and Generate run
          // outside it.
          trans.Commit();
        }

        FwObject.ObjectPresentation = GetPresentation();

        if (generateFwObject)
        {
          // Generation is skipped when generateFwObject is false; in that case the object is built
          // but not generated here.
          FwObject.Generate();
        }
      }
      catch (System.IO.IOException ioEx)
      {
        OpLogger.LogAppException(this, ioEx);
        // These three failure kinds abort the whole import/export. The FwException and general
        // handlers below only log an error for this object.
        this.AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
      }
      catch (System.OutOfMemoryException oomEx)
      {
        OpLogger.LogAppException(this, oomEx);
        this.AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
      }
      catch (System.Runtime.InteropServices.ExternalException externEx)
      {
        OpLogger.LogAppException(this, externEx);
        this.AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
      }
      catch (FwException fwEx)
      {
        OpLogger.LogAppException(this, fwEx);

        string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpCurtainWall", AcadObjectId);
        appMsg = appMsg + Environment.NewLine + fwEx.Message;
        OpLogger.LogAppError(this, appMsg);
      }
      catch (System.Exception ex)
      {
        OpLogger.LogAppException(this, ex);

        string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpCurtainWall", AcadObjectId);
        appMsg = appMsg + Environment.NewLine + ex.ToString();
        OpLogger.LogAppError(this, appMsg);
      }
      finally
      {
        // Logged only when warnings were pushed during this export, including those raised while
        // exporting grid members.
        if (warningCount != AppLogger.GetMessageStackWarningCount())
        {
          string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpCurtainWall", AcadObjectId);
          appMsg = appMsg + Environment.NewLine;

          OpLogger.LogAppWarning(this, appMsg);
        }
      }
    }

    protected override string DominantComponentName
    {
      get { return OpCurtainWall.ComponentNameInfill; }
    }
    /// <summary>
    /// Reads the layout from the working database. Returns ObjectId.Null when the id does not open
    /// as a CurtainWallLayout.
    /// </summary>
    public override ObjectId GetStyleId()
    {
      ObjectId styleId = ObjectId.Null;
      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;
      using (Transaction trans = tm.StartTransaction())
      {
        CurtainWallLayout curWallLayout = tm.GetObject(AcadObjectId, OpenMode.ForRead) as CurtainWallLayout;
        if (curWallLayout != null)
        {
          styleId = curWallLayout.StyleId;
        }
        trans.Commit();
      }
      return styleId;
    }

    /// <summary>
    /// Maps the display component name to a grid component type: infill to Infill, frame to Cell,
    /// mullion to Tool. Unknown names return null without opening a transaction.
    /// </summary>
    protected override Customized.MaterialInformation GetMaterialInformation(string displayComponentName)
    {
      Customized.MaterialInformation materialInformation = null;
      GridAssemblyComponentType toolComponentType;
      if (displayComponentName == OpCurtainWall.ComponentNameInfill)
      {
        toolComponentType = GridAssemblyComponentType.Infill;
      }
      else if (displayComponentName == OpCurtainWall.ComponentNameFrame)
      {
        toolComponentType = GridAssemblyComponentType.Cell;
      }
      else if (displayComponentName == OpCurtainWall.ComponentNameMullion)
      {
        toolComponentType = GridAssemblyComponentType.Tool;
      }
      else
      {
        return materialInformation;
      }

      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;
      using (Transaction trans = tm.StartTransaction())
      {
        CurtainWallLayout curWallLayout = tm.GetObject(AcadObjectId, OpenMode.ForRead) as CurtainWallLayout;
        if (curWallLayout != null)
        {
          CurtainWallLayoutStyle curWallLayoutStyle = tm.GetObject(curWallLayout.StyleId, OpenMode.ForRead) as CurtainWallLayoutStyle;
          IntegerCollection materialIndices = new IntegerCollection();
          ObjectIdCollection materialIds = new ObjectIdCollection();
          // Style material indices and ids for the chosen component type, used both to match
          // overrides and as the fallback.
          curWallLayoutStyle.GetMaterialIds(toolComponentType, ref materialIndices, ref materialIds);

          ObjectId matDefId = ObjectId.Null;
          // A material override on the instance wins when its ComponentId is among the style's
          // indices for this component type; the first match is used. Otherwise the first style
          // material id is used, and with neither the result stays null.
          foreach (Override ov in curWallLayout.Overrides)
          {
            if (ov is OverrideMaterialAssignment)
            {
              OverrideMaterialAssignment materialOverRide = ov as OverrideMaterialAssignment;
              if (materialOverRide == null)
              {
                continue;
              }
              if (materialIndices.Contains(materialOverRide.ComponentId))
              {
                matDefId = materialOverRide.MaterialId;
                break;
              }
            }
          }
          if (matDefId == ObjectId.Null && materialIds.Count > 0)
          {
            matDefId = materialIds[0];
          }
          if (matDefId != ObjectId.Null)
          {
            MaterialDefinition matDef = tm.GetObject(matDefId, OpenMode.ForRead) as MaterialDefinition;
            materialInformation = InteropUtils.GetMaterialInformation(matDef);
          }
        }
        trans.Commit();
      }

      return materialInformation;
    }
    #endregion IExport
    #region IImport

    /// <summary>
    /// Retrieves the framework data, validates it and resolves the style, then creates the layout
    /// in its own nested transaction so it has an id. Next it builds the representation, imports
    /// door and window children, applies placement and attributes, and commits; properties, layer
    /// and presentation follow. If an FwException or any other exception is caught, bSucceeded
    /// becomes false and the finally block erases the new layout. IO, out-of-memory and external
    /// errors abort instead and leave the layout in place.
    /// </summary>
    public override void Import()
    {
      if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
      {
        AppLogger.LogDebug("Import/Export cancelled");
        return;
      }
      int warningCount = AppLogger.GetMessageStackWarningCount();
      bool bSucceeded = true;

      try
      {
        //retrieve all relevant data for importing
        FwObject.Retrieve();

        PreImportValidation();

        // The style is resolved before the layout exists. ObjectId.Null leaves the default style
        // set by SetToStandard.
        ObjectId styleId = CreateCurtainWallStyle();

        Database acadDb = HostApplicationServices.WorkingDatabase;
        TransactionManager tm = acadDb.TransactionManager;

        using (Transaction trans = tm.StartTransaction())
        {
          BlockTable bt = (BlockTable)tm.GetObject(acadDb.BlockTableId, OpenMode.ForRead);
          BlockTableRecord ms = (BlockTableRecord)tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

          // create curtain wall
          using (Transaction trans2 = tm.StartTransaction())
          {
            // The inner transaction commits the new layout to model space, so AcadObjectId is
            // valid when the representation helpers attach overrides to it.
            CurtainWallLayout curWallLayout = new CurtainWallLayout();
            curWallLayout.SetDatabaseDefaults(acadDb);
            curWallLayout.SetToStandard(acadDb);
            curWallLayout.Description = GetImportDescription();
            if (styleId != ObjectId.Null)
            {
              curWallLayout.StyleId = styleId;
            }
            AcadObjectId = ms.AppendEntity(curWallLayout);
            tm.AddNewlyCreatedDBObject(curWallLayout, true);

            trans2.Commit();
          }

          CurtainWallLayout curWallLayoutDef = AcadObjectId.GetObject(OpenMode.ForWrite) as CurtainWallLayout;
          // Set the base curve
          curWallLayoutDef.SetLinearBaseCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Vector3d(0, 0, 1));

          Matrix3d matrix = GetImportPlacement();

          //we filter out Door/Window from here. They will be imported as IfcAssembly and aggregated to Wall
          //anyway door/window will not have correct geometry when using ATF. With previous implementation
          //using a spatialelement proivides straight placement in xy plane.
          var typesFilterOut = new List<string>
            { 
              OpDoor.s_propIfcDoor, 
              OpWindow.s_propIfcWindow,
            };

          // UseATF is captured before the representation import because the fallback below clears
          // it. The captured value still decides the child import. Example: ATF on, the
          // representation fails and a cache node exists, so UseATF becomes false and the QUALENIX
          // body is built, yet ImportAggregationsATF still runs.
          var useATF = UseATF;
          if (ImportRepresentationATF(typesFilterOut))
          {
            // ignore both BODY and AggregationChildren == no need for the latter, and we get the QUALENIX bodies
            OpAtfUtils.LogSuccessAtfTranslation(FwObject);
          }
          else
          {
            // The fallback error is logged only when an ATF cache node exists.
            if (ATFCacheNode != null)
            {
              UseATF = false;
              AecAtfLogger.LogError("CurtainWall processing ERROR. Fall back to QUALENIX. {0}", OpAtfUtils.ObjectAsString(FwObject));
            }
            ImportRepresentationQUALENIX();
          }

          bool bATFWallPartsImport = useATF;
          if (bATFWallPartsImport)
          {
            ImportAggregationsATF(typesFilterOut);
          }
          else
          {
            // import Aggregated children on a per-case basis
            foreach (FwObjectBase child in FwObject.AggregationChildren)
            {
              // Without ATF, only door and window children are imported as separate objects; they
              // receive the curtain wall's container when they have none and are marked imported.
              // Other children were already folded into the body by GetAllBodiesInList.
              if ((child is FwDoor) || (child is FwWindow))
              {
                FwElementBase fwMember = (child as FwElementBase);
                FwCurtainWall fwCurtainWall = FwObject as FwCurtainWall;
                FwSpatialElementBase fwContainer = fwCurtainWall.Container;
                if (fwMember.Container == null)
                {
                  fwMember.Container = fwContainer;
                }
                OpObjectBase opMember = OpObjectFactory.GetInstance().CreateObject(fwMember);
                opMember.Import();
                OpImportController.SetObjectImported(child);
              }
            }
          }

          curWallLayoutDef.TransformBy(matrix);

          ImportAttributes(s_propIfcCurtainWall, curWallLayoutDef, FwObject);

          trans.Commit();
        }

        // These run after the outer commit and use the layout id rather than an open object.
        ImportProperties(FwObject, AcadObjectId);
        ImportLayer();
        SetPresentation();
      }
      catch (System.IO.IOException ioEx)
      {
        OpLogger.LogAppException(this, ioEx);
        this.AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
      }
      catch (System.OutOfMemoryException oomEx)
      {
        OpLogger.LogAppException(this, oomEx);
        this.AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
      }
      catch (System.Runtime.InteropServices.ExternalException externEx)
      {
        OpLogger.LogAppException(this, externEx);
        this.AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
      }
      catch (FwException fwEx)
      {
        OpLogger.LogAppException(this, fwEx);

        string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpCurtainWall", FwObject.GetOdIfcLineNumber());
        appMsg = appMsg + Environment.NewLine;

        OpLogger.LogAppError(this, appMsg);
        bSucceeded = false;
      }
      catch (System.Exception ex)
      {
        OpLogger.LogAppException(this, ex);

        string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpCurtainWall", FwObject.GetOdIfcLineNumber());
        appMsg = appMsg + Environment.NewLine;

        OpLogger.LogAppError(this, appMsg);
        bSucceeded = false;
      }
      finally
      {
        if (warningCount != AppLogger.GetMessageStackWarningCount())
        {
          string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "OpCurtainWall", FwObject.GetOdIfcLineNumber());
          appMsg = appMsg + Environment.NewLine;

          OpLogger.LogAppWarning(this, appMsg);
        }

        // Cleanup runs only for the FwException and general exception cases. The id is passed to
        // Purge, and the layout is then opened for write and erased in a new transaction.
        if (bSucceeded == false)
        {
          // erase the imported object if it has not yet been erased
          if (AcadObjectId.IsValid)
          {
            Database acadDb = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = acadDb.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
              ObjectIdCollection ids = new ObjectIdCollection();
              ids.Add(AcadObjectId);
              acadDb.Purge(ids);
              Autodesk.AutoCAD.DatabaseServices.DBObject dbObj = AcadObjectId.GetObject(OpenMode.ForWrite);
              dbObj.Erase();
              dbObj.Dispose();
              trans.Commit();
            }
          }
        }
      }
    }
    /// <summary>
    /// Creates an empty block definition at the origin and returns its committed id. It is named
    /// from the incremented block counter, or from existingName when ExistInDatabase returns a
    /// non-empty name.
    /// </summary>
    private ObjectId CreateBlockTableRecord()
    {
      ObjectId btrId;
      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;
      using (Transaction trans = tm.StartTransaction())
      {
        BlockTable bt = (BlockTable)tm.GetObject(acadDb.BlockTableId, OpenMode.ForWrite);
        BlockTableRecord btr = new BlockTableRecord();

        OpStaticCounters.Increment(kCounterType.OpBlock);
        string strCounterName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
        string existingName = string.Empty;
        OpValidator.GetInstance().ExistInDatabase(OpValidator.kType.kBlockDef, strCounterName, out existingName);

        if (string.IsNullOrEmpty(existingName))
        {
          btr.Name = strCounterName;
        }
        else
        {
          btr.Name = existingName;
        }


        Point3d blockOrigin = new Point3d(0, 0, 0);
        btr.Origin = blockOrigin;
        btrId = bt.Add(btr);
        tm.AddNewlyCreatedDBObject(btr, true);
        trans.Commit();
      }

      return btrId;

    }
    /// <summary>
    /// Builds one Body from the aggregation children when there are any, otherwise from the wall's
    /// own Body representation. The body goes into a polyhedron mass element in a new block
    /// definition, and the block is attached to the layout as an override after the commit.
    /// </summary>
    private void ImportRepresentationQUALENIX()
    {
      ObjectId btrId = CreateBlockTableRecord();

      // import representation of curtain wall
      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;
      using (Transaction trans = tm.StartTransaction())
      {
        Body body = null;
        if (FwObject.AggregationChildren.Count != 0)
        {
          body = GetAllBodiesInList(FwObject.AggregationChildren, FwObject.Placement);
        }
        else
        {
          FwRepresentation rep = FwObject.BodyRepresentation;
          if (rep != null)
          {
            body = OpGeometryFactory.GetInstance().CreateBodyFromRepresentation(rep);
          }
        }

        //CAUTION
        //MassElement creation will assert in debug mode if the body is empty or NULL
        //BodyReconstructor.Reconstruct function will crash the process if FwBody is empty or NULL
        if ((null == body) || body.IsNull)
        {
          // Thrown as a general exception, so Import logs it, marks the import failed and erases
          // the layout.
          throw new ApplicationException("NULL or Empty body detected");
        }

        MassElement gridAssembly = new MassElement();
        gridAssembly.SetToStandard(acadDb);
        gridAssembly.SetDatabaseDefaults(acadDb);
        Customized.InteropUtils.SetColorToByBlock(gridAssembly);

        gridAssembly.ChangeTo(ShapeType.Polyhedron);

        gridAssembly.SetBody(body, false);

        BlockTableRecord blockTableRecord = (BlockTableRecord)tm.GetObject(btrId, OpenMode.ForWrite);
        blockTableRecord.AppendEntity(gridAssembly);
        tm.AddNewlyCreatedDBObject(gridAssembly, true);

        trans.Commit();
      }

      // attach the blockTableRecord to curtain wall as an ovserride
      Customized.CmOverride.attachBlockAsOverride(btrId, AcadObjectId);
    }

    /// <summary>
    /// Returns false when UseATF is off, or when any step inside the transaction throws; in that
    /// case the transaction is aborted and the exception logged. Otherwise the block is attached as
    /// an override and the method returns true, even when no bodies were added.
    /// </summary>
    private bool ImportRepresentationATF(IList<string> typesFilterOut)
    {
      if (!UseATF)
      {
        return false;
      }

      // import representation of curtain wall
      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;

      ObjectId btrId = CreateBlockTableRecord();

      // The block record is opened before this method's transaction starts, so it is owned by the
      // transaction already active; in Import that is the outer one.
      var blockTableRecord = (BlockTableRecord)tm.GetObject(btrId, OpenMode.ForWrite);
      List<AecIfcCacheNode> aggregatedChildren = ATFCacheNode.AggregatedChildren;
      using (Transaction trans = tm.StartTransaction())
      {

        try
        {
          if (aggregatedChildren != null && aggregatedChildren.Any())
          {
            var typesFilterOutSet = new HashSet<string>(
                                              typesFilterOut,
                                              StringComparer.OrdinalIgnoreCase
                                            );
            // Openings are always filtered in addition to the caller's types. The match is
            // case-insensitive on IfcType.
            typesFilterOutSet.Add(OpOpening.s_propIfcOpeningElement);

            foreach (var child in aggregatedChildren)
            {
              // filter the bodies
              if (!typesFilterOutSet.Contains(child.IfcType))
              {
                //AppendBodiesToMassElement does not work as expected.
                //In fact blank body is gracefully added as a dummy body, which look bad :) Preferable would be to not add the body
                //That's why appending bodies manually
                Matrix3d identity = Matrix3d.Identity;
                // Each unfiltered child's bodies are appended straight into the block definition
                // with an identity transform.
                OpGeometryFactory.GetInstance().AppendBodiesToBlockDef(in child, in identity, ref blockTableRecord, ref tm);
                AecAtfLogger.LogMessage("    *AggregatedChildren body created with {0}", child);
              }
            }
          }
          else
          {
            // Used when there are no aggregated children. A null or empty list adds nothing, but
            // the block is still attached.
            List<AecIfcCacheNode> bodies = ATFCacheNode.GetBodies();
            if (bodies?.Count > 0)
            {
              foreach (AecIfcCacheNode node in bodies)
              {
                MassElement massElement = OpGeometryFactory.GetInstance()
                  .CreateMassElement(node, Matrix3d.Identity);

                blockTableRecord.AppendEntity(massElement);
                tm.AddNewlyCreatedDBObject(massElement, true);
              }
            }
          }
          Customized.CmOverride.attachBlockAsOverride(btrId, AcadObjectId);
        }
        catch (System.Exception ex)
        {
          trans.Abort();
          AecAtfLogger.LogException(ex, "MvBlock import Error");
          return false;
        }
        trans.Commit();
      }

      return true;
    }

    /// <summary>
    /// Recursively combines child bodies into one Body, each expressed relative to the top-level
    /// placement. Doors and windows are skipped and not marked imported. Children without a
    /// representation or a placement are skipped and not marked imported either. A null body is
    /// only warned about and is still marked imported.
    /// </summary>
    private Body GetAllBodiesInList(IList<FwObjectBase> importedlist, FwObjectPlacement placement)
    {
      Body blocksAddedBody = new Body();

      // import window first except the mulltions and frames
      foreach (FwObjectBase obj in importedlist)
      {
        if (!((obj is FwDoor) || (obj is FwWindow)))
        {
          FwProductBase bodyObject = obj as FwProductBase;
          // the aggregated door and window import as assemblies they don't have geometry but their children do
          if (bodyObject.AggregationChildren.Count == 0)
          {
            FwRepresentation rep = bodyObject.BodyRepresentation;
            if (rep == null)
            {
              continue;
            }

            Body aBody = OpGeometryFactory.GetInstance().CreateBodyFromRepresentation(rep);

            // Returned body can be null or empty if there is no appropriate Body item in the representation.
            if ((null == aBody) || aBody.IsNull)
            {
              string msg = String.Format("NULL body was created from {0} #{1}", bodyObject.GetOdIfcClassName(), bodyObject.GetOdIfcLineNumber());
              AppLogger.LogWarning(msg);
            }
            else
            {
              FwObjectPlacement objectPlacement = bodyObject.Placement;
              if (objectPlacement == null)
              {
                string sMsg = String.Format(AecIfcInteropCommon.MSG_ERR_OBJECT_WITHOUT_PLACEMENT, bodyObject.GetOdIfcLineNumber());
                OpLogger.LogAppWarning(this, sMsg);
                continue;
              }
              // The transform uses the normalized X, Y and Z directions as columns and the
              // location as translation. Example: XDir (2,0,0) becomes (1,0,0) and location
              // (3,4,0) fills the last column.
              FwCoordinate coordinate = OpUtils.GetRelativePlacement(objectPlacement, placement);

              FwPoint location = coordinate.Location;
              FwVector coor = coordinate.XDir;
              coor.Normalize();
              FwVector coor1 = coordinate.YDir;
              coor1.Normalize();
              FwVector coor2 = coordinate.ZDir;
              coor2.Normalize();


              double[] matrix = { coor.X, coor1.X, coor2.X, location.X,
                                    coor.Y, coor1.Y, coor2.Y, location.Y,
                                    coor.Z, coor1.Z, coor2.Z, location.Z,
                                    0     , 0      , 0      , 1      , };
              Matrix3d transform = new Matrix3d(matrix);
              aBody.Transform(transform);
              blocksAddedBody = blocksAddedBody.Combine(aBody);
            }
          }
          else
          {
            // Nested children are resolved against the same top-level placement, not against their
            // parent's placement.
            Body childrenResult = GetAllBodiesInList(bodyObject.AggregationChildren, placement);
            if ((childrenResult != null) && (!childrenResult.IsNull))
            {
              blocksAddedBody = blocksAddedBody.Combine(childrenResult);
            }
          }

          OpImportController.SetObjectImported(obj);
        }
      }
      return blocksAddedBody;
    }
    #endregion IImport

    #region IStyleFactoryAdapter
    /// <summary>
    /// Builds the framework style from the layout style's general info, then exports its type
    /// attributes and style property sets. Drawing runtime exceptions are logged, and whatever was
    /// built is returned; that is null if the failure happened before construction.
    /// </summary>
    public FwStyleBase CreateFwStyle()
    {
      FwCurtainWallStyle fwCurtainWallStyle = null;
      try
      {
        CurtainWallLayout curWallLayout = AcadObjectId.GetObject(OpenMode.ForRead) as CurtainWallLayout;
        ObjectId id = curWallLayout.StyleId;
        CurtainWallLayoutStyle curWallStyle = id.GetObject(OpenMode.ForRead) as CurtainWallLayoutStyle;
        OpGeneralStyleInfo generalStyleInfo = this.GetGeneralStyleInfo<CurtainWallLayoutStyle>(curWallStyle);
        string name = generalStyleInfo.Name;
        fwCurtainWallStyle = new FwCurtainWallStyle(ref name);
        fwCurtainWallStyle.Description = generalStyleInfo.Description;

        this.ExportStyleAttributes(OpCurtainWall.s_propIfcCurtainWallType, curWallStyle, fwCurtainWallStyle);
        OpStylePropertySetsExporter opStylePropertySetsExporter = new OpStylePropertySetsExporter(curWallLayout, fwCurtainWallStyle);
        opStylePropertySetsExporter.Export();
      }
      catch (RuntimeException rex)
      {
        OpLogger.LogAppException(this, rex);
      }
      return fwCurtainWallStyle;
    }

    /// <summary>
    /// This object offers no standard framework style, so the result is null.
    /// </summary>
    public FwStyleBase CreateStandardFwStyle()
    {
      // not applicable.
      return null;
    }

    /// <summary>
    /// Acad style creation always goes through the standard-style path.
    /// </summary>
    public ObjectId CreateAcadStyle()
    {
      return CreateAcadStdStyle();
    }
    #endregion IStyleFactoryAdapter

    /// <summary>
    /// Clones the database standard layout style under a unique name and flattens it for import.
    /// The default boundary and interior edges get zero depth and width, the division components
    /// are replaced by single divisions, and the infills are trimmed to one aligned at the bottom.
    /// Type attributes from the framework style are then applied.
    /// </summary>
    public ObjectId CreateAcadStdStyle()
    {
      Database acadDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acadDb.TransactionManager;

      ObjectId styleId;
      FwCurtainWall fwCurtainWall = FwObject as FwCurtainWall;
      FwStyleBase fwStyle = fwCurtainWall.Style;
      using (Transaction trans = tm.StartTransaction())
      {
        BlockTable bt = (BlockTable)tm.GetObject(acadDb.BlockTableId, OpenMode.ForRead);

        styleId = DictionaryCurtainWallLayoutStyle.GetStandardStyle(acadDb);

        CurtainWallLayoutStyle baseCVLayoutStyle = tm.GetObject(styleId, OpenMode.ForRead) as CurtainWallLayoutStyle;
        string styleName = string.Empty;
        // With ATF, the name is derived from the last unique name stored for the cache node and
        // written back to FwObject.Style. Otherwise validateStyle renames fwStyle in place and
        // that name is used.
        if (UseATF)
        {
          // here we need to setup the style name
          styleName = OpStyleUtils.GetUniqueIncrementedStyleName(OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, this.DICTAECCURTAINWALL), this.DICTAECCURTAINWALL, AEC_IFC_STR.STANDARDSTYLENAME, this.GetType());
          FwObject.Style.Name = styleName;
        }
        else
        {
          validateStyle(fwStyle);
          styleName = fwStyle.Name;
        }

        DictionaryCurtainWallLayoutStyle styleDict = new DictionaryCurtainWallLayoutStyle(acadDb);
        styleId = styleDict.CloneEntry(baseCVLayoutStyle, styleName);
        CurtainWallLayoutStyle curtainWallLayoutStyle = tm.GetObject(styleId, OpenMode.ForWrite) as CurtainWallLayoutStyle;

        // as we are are generatting the curtain wall style modify 4 properties that might not be accurate for the moment
        // the 2 issues are the infill not the same as the original curtain wall and the divisions not providing the same
        // number of divisions than the original curtain wall. also grid edges might hinder the space and some other.
        NestedGridEdgeDefinition eDef = curtainWallLayoutStyle.ComponentSet.BoundaryEdgeComponents.GetId(
            curtainWallLayoutStyle.GridAssemblyDefinition.SpecificBoundaryEdgeAssignments.Default.EdgeDefinitionId);
        eDef.EdgeDepth = 0.0;
        eDef.EdgeWidth = 0;

        NestedGridEdgeDefinition intEdge = curtainWallLayoutStyle.ComponentSet.InteriorEdgeComponents.GetId(
            curtainWallLayoutStyle.GridAssemblyDefinition.SpecificInteriorEdgeAssignments.Default.EdgeDefinitionId);
        intEdge.EdgeDepth = 0.0;
        intEdge.EdgeWidth = 0;

        // The loop keeps the last vertical and last horizontal positions. Example: components
        // [vertical, horizontal] give vdivPos 0 and hdivPos 1, and both are replaced by a DivideBy
        // component with count 1 and zero end offset.
        int vdivPos = 0, hdivPos = 0;
        NestedGridDivisionDivideBy agDivV = new NestedGridDivisionDivideBy();
        agDivV.SetToStandard(acadDb);
        agDivV.EndOffset = 0;
        agDivV.DivisionDirection = DivisionDirection.Vertical;

        NestedGridDivisionDivideBy agDivH = new NestedGridDivisionDivideBy();
        agDivH.SetToStandard(acadDb);
        agDivH.EndOffset = 0;
        agDivH.DivisionDirection = DivisionDirection.Horizontal;

        for (int i = 0; i < curtainWallLayoutStyle.ComponentSet.DivisionComponents.Count; ++i)
        {
          if (curtainWallLayoutStyle.ComponentSet.DivisionComponents[i].DivisionDirection == DivisionDirection.Vertical)
          {
            vdivPos = i;
            agDivV.DivideByCount = 1;
          }
          else if (curtainWallLayoutStyle.ComponentSet.DivisionComponents[i].DivisionDirection == DivisionDirection.Horizontal)
          {
            hdivPos = i;
            agDivH.DivideByCount = 1;
          }

        }
        curtainWallLayoutStyle.ComponentSet.DivisionComponents.ReplaceAt(vdivPos, agDivV);
        curtainWallLayoutStyle.ComponentSet.DivisionComponents.ReplaceAt(hdivPos, agDivH);

        // only one is needed as the rest are ignored by cad
        if (curtainWallLayoutStyle.ComponentSet.InfillComponents.Count > 1)
        {
          // Removes from the end down to index 1, keeping index 0. Example: with three infills,
          // indices 2 and then 1 are removed.
          for (int i = curtainWallLayoutStyle.ComponentSet.InfillComponents.Count - 1; i > 0; i--)
          {
            curtainWallLayoutStyle.ComponentSet.InfillComponents.RemoveAt(i);
          }
        }

        for (int i = 0; i < curtainWallLayoutStyle.ComponentSet.InfillComponents.Count; i++)
        {
          NestedGridInfillDefinition ingridInfill = curtainWallLayoutStyle.ComponentSet.InfillComponents[i];
          ingridInfill.YAlignment = YAlignment.Bottom;
          ingridInfill.YOffset = 0.0;
        }

        // import changes to CurtainWallLayoutStyle
        this.ImportStyleAttributes(OpCurtainWall.s_propIfcCurtainWallType, curtainWallLayoutStyle, fwStyle);

        trans.Commit();
      }

      return styleId;
    }

    /// <summary>
    /// Chooses the ATF or QUALENIX style path from the current UseATF flag.
    /// </summary>
    private ObjectId CreateCurtainWallStyle()
    {
      if (UseATF)
      {
        return CreateCurtainWallStyleATF();
      }
      return CreateCurtainWallStyleQUALENIX();
    }

    private ObjectId CreateCurtainWallStyleATF()
    {
      bool isNull = ATFCacheNode.Style == null;
      ulong stepId = isNull ? 0ul : ATFCacheNode.Style.StepId;
      // The key carries whether the cache node has a style and its StepId, which is 0 when there
      // is no style.
      OpKeyCurtainWallStyleImport key = new OpKeyCurtainWallStyleImport(isNull, stepId);
      return OpStyleController.GetInstance().GetAcadStyle(key, this);
    }

    /// <summary>
    /// Returns ObjectId.Null and logs a warning when the framework object has no style, so the
    /// layout keeps its default style. An FwStyleNull is renamed to the standard style name before
    /// lookup.
    /// </summary>
    private ObjectId CreateCurtainWallStyleQUALENIX()
    {
      FwStyleBase fwStyle = FwObject.Style;
      ObjectId styleId = ObjectId.Null;
      if (fwStyle == null)
      {
        string idWarning = string.Format("No CurtainWall is attached to the curtainwall: #{0}", FwObject.GetOdIfcLineNumber());
        string appMsg = string.Format(AecIfcInteropCommon.MSG_ERR_STYLE_CREATION, "OpCurtainWall", AcadObjectId);
        appMsg = appMsg + Environment.NewLine + idWarning;
        OpLogger.LogAppWarning(this, appMsg);
      }
      else
      {
        if (fwStyle is FwStyleNull)
        {
          // keep the name of the deafult profile that will be returned by atf
          fwStyle.Name = AEC_IFC_STR.STANDARDSTYLENAME;
        }
        styleId = OpStyleController.GetInstance().GetAcadStyle(FwObject.Style, this);
      }
      return styleId;
    }

    /// <summary>
    /// Reads PredefinedType into the framework style, matching NOTDEFINED or USERDEFINED
    /// case-insensitively. Other strings, or non-string values, leave CurtainWallType unchanged.
    /// Any null or invalid input returns early without calling the base method.
    /// </summary>
    protected override void setStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
    {
      if (dictRec == null)
      {
        return;
      }
      if (!OpUtils.IsValidObjectId(idPPsetDef))
      {
        return;
      }
      Database acadDatabase = dictRec.Database;
      if (acadDatabase == null)
      {
        return;
      }

      if (fwStyle == null)
      {
        return;
      }
      FwCurtainWallStyle fwCWStyle = fwStyle as FwCurtainWallStyle;
      if (fwCWStyle != null)
      {
        object value = OpPropertySetUtils.GetPropertyData(acadDatabase, dictRec, idPPsetDef, OpCurtainWall.s_typePropDefPredefinedType);

        if (value != null)
        {
          string typeStr = value as string;
          if (typeStr != null)
          {
            if (String.Compare(typeStr, "NOTDEFINED", StringComparison.OrdinalIgnoreCase) == 0)
            {
              fwCWStyle.CurtainWallType = enumCurtainWallType.kNotDefined;
            }
            else if (String.Compare(typeStr, "USERDEFINED", StringComparison.OrdinalIgnoreCase) == 0)
            {
              fwCWStyle.CurtainWallType = enumCurtainWallType.kUserDefined;
            }
          }
        }
      }
      base.setStyleAttributes(idPPsetDef, dictRec, fwStyle);
    }

    /// <summary>
    /// Writes PredefinedType from the framework style: kUserDefined writes USERDEFINED, and any
    /// other value writes NOTDEFINED. The same guards as setStyleAttributes return early and skip
    /// the base method.
    /// </summary>
    protected override void getStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
    {
      if (dictRec == null)
      {
        return;
      }
      if (!OpUtils.IsValidObjectId(idPPsetDef))
      {
        return;
      }
      Database acadDatabase = dictRec.Database;
      if (acadDatabase == null)
      {
        return;
      }

      if (fwStyle == null)
      {
        return;
      }

      FwCurtainWallStyle fwCWStyle = fwStyle as FwCurtainWallStyle;
      if (fwCWStyle != null)
      {
        switch (fwCWStyle.CurtainWallType)
        {
          case enumCurtainWallType.kUserDefined:
            OpPropertySetUtils.SetPropertyData(acadDatabase, dictRec, idPPsetDef, OpCurtainWall.s_typePropDefPredefinedType, "USERDEFINED");
            break;
          case enumCurtainWallType.kNotDefined:
          default:
            OpPropertySetUtils.SetPropertyData(acadDatabase, dictRec, idPPsetDef, OpCurtainWall.s_typePropDefPredefinedType, "NOTDEFINED");
            break;
        }
      }

      base.getStyleAttributes(idPPsetDef, dictRec, fwStyle);      
    }

    public override ObjectId validateStyleATF()
    {
      // The name increments from the last unique name stored for this cache node. It is stored
      // back, so the next call continues from it.
      string newName = OpStyleUtils.GetUniqueIncrementedStyleName(OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, this.DICTAECCURTAINWALL), this.DICTAECCURTAINWALL, AEC_IFC_STR.STANDARDSTYLENAME, this.GetType());
      OpStyleUtils.StoreNewUniqueStyleName(ATFCacheNode, this.DICTAECCURTAINWALL, newName);
      if (FwObject.Style != null)
      {
          FwObject.Style.Name = newName;
      }

      return ObjectId.Null;
    }

    /// <summary>
    /// Renames the style in place to a unique incremented name and always returns ObjectId.Null.
    /// </summary>
    public override ObjectId validateStyle(FwStyleBase style)
    {
      style.Name = OpStyleUtils.GetUniqueIncrementedStyleName(style.Name, this.DICTAECCURTAINWALL, AEC_IFC_STR.STANDARDSTYLENAME, this.GetType());
      return ObjectId.Null;
    }
  }
}
