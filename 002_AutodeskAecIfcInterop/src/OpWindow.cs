/*
 * Converts architectural windows between the drawing database and IFC framework objects, in both
 * directions. Export reads a Window and computes its placement relative to its container. It takes
 * the body geometry from a per-key cache as a shared representation map and picks an IFC style
 * through one of four orientation-specific style controllers; for corner windows it also adds
 * openings to the exported host walls. Import reads the framework window, or the ATF cache node
 * when UseATF is set, and resolves or creates a window or window-assembly style. It then appends a
 * Window or WindowAssembly to model space, flips it, attaches a custom display block and imports
 * attributes, properties and layer. Style reuse is decided through fingerprints built from
 * framework styles, ATF cache nodes or existing drawing styles, with a static last-created style
 * name carried between SimilarStyle calls.
 */
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Interop.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Wraps one window for IFC exchange. Besides export and import it is the style factory, the
  /// export and import cache factory, the style validator and the fingerprint source, so style,
  /// cache and fingerprint controllers are handed 'this' and call back into the matching interface
  /// methods below.
  /// </summary>
  internal class OpWindow : OpOpeningBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, ICacheableExportFactory, ICacheableFactory, ICacheableImportFactory, IStyleFingerprintAdapter
  {
    /// <summary>
    /// Key passed to ExportAttributes and ImportAttributes for window instance attributes;
    /// IfcAttributePPSetString returns the same value so the base class uses the same key.
    /// </summary>
    public static readonly string s_propIfcWindow = "IfcWindow";
    /// <summary>
    /// Key for style-level attributes, used by ExportStyleAttributes, ImportStyleAttributes and
    /// IfcTypeAttributePPSetString, so a style written on export is found again under the same name
    /// on import.
    /// </summary>
    public static readonly string s_propIfcWindowStyle = "IfcWindowStyle";
    /// <summary>
    /// Property names read by setWindowStyleAttribute and written by getStyleAttributes; both sides
    /// use these same fields, which is what lets the values round-trip between property data and
    /// the framework style.
    /// </summary>
    public static readonly string s_typePropDefConstructionType = "ConstructionType";
    public static readonly string s_typePropDefParameterTakesPrecedence = "ParameterTakesPrecedence";
    public static readonly string s_typePropDefSizeable = "Sizeable";
    /// <summary>
    /// Name of the style that SimilarStyle last decided to create new. It is static, so it is
    /// shared by every OpWindow instance, and it lets the following SimilarStyle call refresh that
    /// style's fingerprint once the style has been added to the dictionary.
    /// </summary>
    private static string m_sLastCreatedStyle;
    /// <summary>
    /// Display component names compared in GetMaterialInformation, where Frame, Sash, Glass and
    /// Muntins map to component ids 1 to 4; DominantComponentName returns the Glass entry.
    /// </summary>
    private static string ComponentNameFrame = "Frame";
    private static string ComponentNameSash = "Sash";
    private static string ComponentNameGlass = "Glass";
    private static string ComponentNameMuntins = "Muntins";

    protected override string IfcAttributePPSetString()
    {
      return s_propIfcWindow;
    }

    protected override string IfcTypeAttributePPSetString()
    {
      return s_propIfcWindowStyle;
    }

    /// <summary>
    /// Export constructor: it builds a fresh FwWindow from the drawing object's name (obtained with
    /// the window resource text), its GUID, description and IFC object type, and installs it as
    /// FwObject so Export can fill it in.
    /// </summary>
    public OpWindow(ObjectId id, Matrix3d transformation) : base(id, transformation)
    {
      string name = GetNameFromAECObject(res.AecIfcInteropCommon.WINDOW);
      string guid = GetGUIDFromAECObject();
      FwWindow fwObject = new(ref guid, ref name)
      {
        Description = GetDescriptionFromAECObject(),
        ObjectType = GetIfcObjectTypeFromAECObject()
      };
      FwObject = fwObject;
    }
    /// <summary>
    /// Import constructor: wraps a framework product read from the IFC data; Import,
    /// GetWindowExtend and other import steps cast FwObject to FwWindow, so they rely on this
    /// product being a window.
    /// </summary>
    public OpWindow(Autodesk.Aec.Ifc.FrameWork.FwProductBase obj) : base(obj)
    {
    }
    private IList<ObjectId> massIds = [];

    /// <summary>
    /// Named-objects dictionary key for window styles; it is used for unique-name storage and
    /// dictionary lookups, and SimilarStyle uses the same literal directly.
    /// </summary>
    private readonly string WINDOWDICTIONARYKEY = "AEC_WINDOW_STYLES";
    /// <summary>
    /// Extra transform exposed through MassTransformation; it starts as identity and is only stored
    /// and returned here.
    /// </summary>
    private Matrix3d m_massTransformation = Matrix3d.Identity;
    public Matrix3d MassTransformation
    {
      get
      {
        return m_massTransformation;
      }

      set
      {
        m_massTransformation = value;
      }
    }

    /// <summary>
    /// Export fills the framework window with placement, a mapped body, size, style, attributes,
    /// property sets, layer, presentation and corner-window data, optionally generates it, and for
    /// corner windows attaches openings with this window as fill-in to the host walls.
    /// </summary>
    public override void Export(bool generateFwObject)
    {
      // When the shared controller is in the Stopped state the object is skipped with only a debug
      // message, so cancelling stops further objects from doing any work.
      if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
      {
        AppLogger.LogDebug("Import/Export cancelled");
        return;
      }

      // Snapshot of the warning count; the finally block compares against it and, if anything in
      // between logged a warning, adds one summary warning that names this object's id.
      int prevWarningCount = AppLogger.GetMessageStackWarningCount();

      try
      {
        // Records whether a wrapper already supplied a placement; when it did, both placement
        // assignments further down are skipped and the existing placement is kept.
        bool hasPlacementDefinedAtBeginning = FwObject.Placement != null;

        var fwObject = FwObject as FwWindow;

        var window = AcadObjectId.GetObject(OpenMode.ForRead) as Window;

        Matrix3d windowEcs = window.GeoEcs;

        // Getting the window position in world coordinates.
        Matrix3d matrix = GetPosition();

        FwPoint location = new(matrix.CoordinateSystem3d.Origin.X, matrix.CoordinateSystem3d.Origin.Y, matrix.CoordinateSystem3d.Origin.Z);
        FwVector xaxis = new(matrix.CoordinateSystem3d.Xaxis.X, matrix.CoordinateSystem3d.Xaxis.Y, matrix.CoordinateSystem3d.Xaxis.Z);
        FwVector yaxis = new(matrix.CoordinateSystem3d.Yaxis.X, matrix.CoordinateSystem3d.Yaxis.Y, matrix.CoordinateSystem3d.Yaxis.Z);
        FwVector zaxis = new(matrix.CoordinateSystem3d.Zaxis.X, matrix.CoordinateSystem3d.Zaxis.Y, matrix.CoordinateSystem3d.Zaxis.Z);

        FwPlacement fwPlacement = new(ref location, ref xaxis, ref yaxis, ref zaxis);
        FwCoordinate relativePlacement = fwPlacement.RelativePlacement;

        // Setting the window placement (setting in fwObject is done in object wrappers)
        if (!hasPlacementDefinedAtBeginning)
        {
          FwObject.Placement = fwPlacement;
        }

        // Generating all representation in FwObject

        // BodyRepresentation
        FwRepresentation fwRepresentation = new("Body");
        IList<FwGeometry> fwGeometries = [];
        // Cache manager for OpWindow export entries. The key combines style id, rough width, rough
        // height, open percent and mirroring, so two ordinary windows that agree on all five share
        // one representation map instead of streaming the body twice.
        ICacheManager cacheManager = OpExportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpWindow>());

        bool isMirroered = IsMirrored();
        IKey key = new OpKeyStyleExportWindow(window.StyleId, window.RoughWidth, window.RoughHeight, window.OpenPercent, isMirroered);

        bool hasDisplayOverride = CmOverride.hasWindowDisplayOverrideModel(AcadObjectId);
        ICacheable cachedObject = null;
        // A window with a display override or the corner-window flag gets its own entry from
        // CreateCachedObjectForExport and bypasses the shared cache, since the key holds neither
        // override nor corner data and sharing would give such windows another window's body.
        if (hasDisplayOverride || window.CornerWindowFlag)
        {
          cachedObject = CreateCachedObjectForExport(key);
        }
        else
        {
          // This object is passed as the ICacheableExportFactory, which is how
          // CreateCachedObjectForExport can be reached to build an entry for this key.
          cachedObject = cacheManager.GetCachedObject(key, this);
        }
        // Any other cached type is turned into a framework exception; the FwException handler
        // below logs it and this window is left without body and style, while the overall run
        // continues.
        if (!(cachedObject is OpCachedWindowExport))
        {
          string msg = $"ObjectId: {AcadObjectId} - Invalid cache type '{cachedObject.GetType()}' return by cache manager or instance.";
          throw new FrameWork.FwException(msg);
        }

        var cachedExportObject = cachedObject as OpCachedWindowExport;

        // Setting representation 
        FwRepresentationMap fwRepresentationMap = cachedExportObject.GetValue() as FwRepresentationMap;

        var fwOrigin = new FwPoint(0, 0, 0);
        // The shared map is instanced with an identity mapping: origin at zero, unit scale on all
        // three axes and the world axes marked orthogonal, so the geometry appears exactly as
        // stored in the map, relative to the window's own placement.
        FwMappedGeometry fwMappedGeometry = new(fwRepresentationMap, fwOrigin);
        fwMappedGeometry.Scale1 = 1;
        fwMappedGeometry.Scale2 = 1;
        fwMappedGeometry.Scale3 = 1;

        fwMappedGeometry.Axis1 = new FwVector(1, 0, 0);
        fwMappedGeometry.Axis2 = new FwVector(0, 1, 0);
        fwMappedGeometry.Axis3 = new FwVector(0, 0, 1);
        fwMappedGeometry.Axis1.VectorType = FrameWork.enumVectorType.ORTHOGONAL;
        fwMappedGeometry.Axis2.VectorType = FrameWork.enumVectorType.ORTHOGONAL;
        fwMappedGeometry.Axis3.VectorType = FrameWork.enumVectorType.ORTHOGONAL;

        fwGeometries.Add(fwMappedGeometry);

        fwRepresentation.GeometryList = fwGeometries;
        IList<FwRepresentation> fwRepresentations = [
          fwRepresentation
        ];

        // Body is the only representation set on the window, and the new list replaces any
        // representation list already attached.
        FwObject.GeoRep = fwRepresentations;

        // Setting all further parameters
        if (Container != null)
        {
          // The container's framework object is cast to a spatial element; if it is of another
          // kind the cast yields null and the window gets no container.
          fwObject.Container = Container.FwObject as FwSpatialElementBase;
        }
        // Overall width and height are the rough dimensions, the same two values that enter the
        // export cache key.
        fwObject.OverallWidth = window.RoughWidth;
        fwObject.OverallHeight = window.RoughHeight;
        // Setting style in FwObject

        FwStyleBase style;

        bool isSwingToLeft = IsSwingToLeft();
        bool isFlipZ = IsFlipZ();

        // Four controller names cover the combinations of flipped in Z and swinging to the left;
        // each controller returns the IFC style for the same drawing style id, so the handedness
        // is reflected in which controller answers.
        if (isFlipZ)
        {
          if (isSwingToLeft)
          {
            style = OpStyleController.GetController("SWINGTOLEFTFLIPZ").GetFwStyle(window.StyleId, this);
          }
          else
          {
            style = OpStyleController.GetController("SWINGTORIGHTFLIPZ").GetFwStyle(window.StyleId, this);
          }
        }
        else
        {
          if (isSwingToLeft)
          {
            style = OpStyleController.GetController("SWINGTOLEFT").GetFwStyle(window.StyleId, this);
          }
          else
          {
            style = OpStyleController.GetController("SWINGTORIGHT").GetFwStyle(window.StyleId, this);
          }
        }

        // With a display override the representation map belongs to this window alone, so it is
        // not added to the style, which other windows of the same drawing style may also use.
        if (!hasDisplayOverride)
        {
          style.AddRepresentationMap(fwRepresentationMap);
        }
        FwObject.Style = style;

        // Setting additional properties
        ExportAttributes(s_propIfcWindow, window, FwObject);

        OpPropertySetsExporter psetsExp = new OpPropertySetsExporter(window, FwObject);
        psetsExp.Export();

        FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(window.LayerId, this);
        // Rebuilds the placement relative to the container. The current relative placement becomes
        // a 4x4 matrix with its axes as columns and its location as the last column, is
        // premultiplied by m_transformation, and is stored as a new placement relative to the
        // container product. Example: location (1,2,0), identity axes and m_transformation a
        // translation by (10,0,0) give location (11,2,0).
        if (!hasPlacementDefinedAtBeginning)
        {
          // Calculate the relative position to the container - in object wrapper, the first call is to FwObject in "Generate"-function
          FwCoordinate placement = FwObject.Placement.RelativePlacement;

          double[] tmpMat4x4 = new double[]
          {
          placement.XDir.X, placement.YDir.X, placement.ZDir.X, placement.Location.X,
          placement.XDir.Y, placement.YDir.Y, placement.ZDir.Y, placement.Location.Y,
          placement.XDir.Z, placement.YDir.Z, placement.ZDir.Z, placement.Location.Z,
          0,0,0,1
          };

          Matrix3d mat = new Matrix3d(tmpMat4x4);
          mat = m_transformation * mat;
          FwCoordinate coord = OpUtils.AcadCoord3dToFwCoord(mat.CoordinateSystem3d);
          FwPoint loc = coord.Location;
          FwVector xDir = coord.XDir;
          FwVector yDir = coord.YDir;
          FwVector zDir = coord.ZDir;

          // Without a container, tmpRelaticveToObj is null and the placement is created with a
          // null reference object.
          FrameWork.FwProductBase tmpRelaticveToObj = Container?.FwObject as FrameWork.FwProductBase;
          FrameWork.FwPlacement fwPln = new FrameWork.FwPlacement(ref loc, ref xDir, ref yDir, ref zDir, ref tmpRelaticveToObj);

          FwObject.Placement = fwPln;
        }

        // Generating FwObject (i.e. exporting it)

        FwObject.ObjectPresentation = GetPresentation();

        fwObject.CornerWindowFlag = window.CornerWindowFlag;
        // Maps the three drawing measure types onto the framework enum; a value outside these
        // three leaves the framework value as it was.
        switch (window.CornerWindowMeasureType)
        {
          case CornerWindowMeasureType.Diagonal:
            fwObject.CornerWindowMeasureType = FrameWork.enumCornerWindowMeasureType.DIAGONAL;
            break;
          case CornerWindowMeasureType.Segments:
            fwObject.CornerWindowMeasureType = FrameWork.enumCornerWindowMeasureType.SEGMENTS;
            break;
          case CornerWindowMeasureType.SideLength:
            fwObject.CornerWindowMeasureType = FrameWork.enumCornerWindowMeasureType.SIDE_LENGTH;
            break;
        }
        fwObject.CornerWindowWidth1 = window.CornerWindowWidth1;
        fwObject.CornerWindowWidth2 = window.CornerWindowWidth2;
        fwObject.CornerWindowAngle = window.CornerWindowAngle;
        fwObject.CornerWindowIsAtStart = window.CornerWindowIsAtStart;

        // The window is generated only when generateFwObject is true; the corner openings below
        // follow the same flag, so both are generated together or not at all.
        if (generateFwObject)
        {
          FwObject.Generate();
        }

        // now create fill in, if its an cornerwindow
        if (window.CornerWindowFlag)
        {
          ObjectId wallIdA = default, wallIdB = default;
          InteropUtils.GetWallIdForCW(window, ref wallIdA, ref wallIdB);

          Database acDb = HostApplicationServices.WorkingDatabase;
          TransactionManager tm = acDb.TransactionManager;

          bool RectangularOpening = false;
          FrameWork.FwPlacement fwPlaceOpening = null;

          // Map from wall object ids to IFC line numbers for walls exported so far; GetOdProduct
          // turns a line number back into the existing FwWall.
          var gather = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Wall)));
          if (OpUtils.IsValidObjectId(wallIdA) && gather.ContainsKey(wallIdA))
          {
            Wall wall = (Wall)wallIdA.GetObject(OpenMode.ForRead);
            FrameWork.FwWall fwWall = (FrameWork.FwWall)FrameWork.FwProductFactory.GetOdProduct(gather[wallIdA]);
            // A wall wrapper is created only so OpOpening.CreatePlacement has an OpWall to work
            // with; its FwObject is replaced by the already exported wall so both refer to the
            // same product.
            OpWall opWall = OpObjectFactory.GetInstance().CreateObject(wall.ObjectId, m_transformation, tm, true, Container) as OpWall;
            opWall.FwObject = fwWall;
            string className = res.AecIfcInteropCommon.OPENING;

            //use the window wallId to create the Opening GUID
            //this will yield to the same GUID for all cornerwindow case when running export.
            string guid = OpGuidGenerator.GenerateGUID(wall.ObjectId);
            // create opening to axle off the window
            FrameWork.FwOpening opening = new FrameWork.FwOpening(ref guid, ref className);

            // RectangularOpening goes in by reference and is read afterwards, so
            // CreateRepresentation reports through it whether a rectangular opening resulted; both
            // the placement call and the check below depend on that value.
            FrameWork.FwRepresentation reprecentation = OpOpening.CreateRepresentation(window, ref RectangularOpening);
            if (reprecentation != null)
            {
              opening.GeoRep.Add(reprecentation);
            }

            opening.Placement = OpOpening.CreatePlacement(window, fwWall, Matrix3d.Identity, opWall, RectangularOpening);

            // store the placement to use it to transform afterwards the placement of the second opening
            if (!RectangularOpening)
            {
              // A non-rectangular first opening keeps its placement here so the opening in the
              // second wall can be derived from it further down.
              fwPlaceOpening = opening.Placement as FrameWork.FwPlacement;
            }

            if (generateFwObject)
            {
              opening.Generate();
            }

            // The window is set as the opening's fill-in before the opening is added to the wall,
            // which links wall, opening and window.
            opening.AddFillin(fwObject);
            fwWall.AddOpening(opening);
          }
          // Second host wall: handled like the first, with its GUID also derived from the wall id,
          // but its placement depends on the first opening.
          if (!wallIdB.IsNull && gather.ContainsKey(wallIdB))
          {
            Wall wall = wallIdB.GetObject(OpenMode.ForRead) as Wall;
            FrameWork.FwWall fwWall = (FrameWork.FwWall)FrameWork.FwProductFactory.GetOdProduct(gather[wallIdB]);
            OpWall opWall = OpObjectFactory.GetInstance().CreateObject(wall.ObjectId, m_transformation, tm, true, Container) as OpWall;
            opWall.FwObject = fwWall;
            string className = res.AecIfcInteropCommon.OPENING;

            // use the window wallId to create the Opening GUID
            // this will yield to the same GUID for all cornerwindow case when running export.
            string guid = OpGuidGenerator.GenerateGUID(wall.ObjectId);
            // create opening for 2nd wall to axle off the window
            FrameWork.FwOpening opening = new FrameWork.FwOpening(ref guid, ref className);

            // transform the 2nd wall opening, if the first wall was not rectangular (and the profile was used for the representation)
            RectangularOpening = true;
            // The flag is reset to true before this call so the branch below reflects only what
            // this call reports for the second wall, not the result from the first wall.
            FrameWork.FwRepresentation reprecentation = OpOpening.CreateRepresentation(window, wall, ref RectangularOpening);
            if (reprecentation != null)
            {
              opening.GeoRep.Add(reprecentation);
            }

            // Rectangular case: identity placement relative to the second wall. Otherwise the
            // first opening's absolute placement P1 becomes a matrix, is premultiplied by the
            // corner rotation R (R·P1) and then by the inverse of the second wall's ECS
            // (inv(ECS)·R·P1), which expresses the rotated opening in the second wall's
            // coordinates.
            if (RectangularOpening)
            {
              FrameWork.FwCoordinate relPlc = new FrameWork.FwCoordinate(new FrameWork.FwPoint(0, 0, 0), new FrameWork.FwVector(1, 0, 0), new FrameWork.FwVector(0, 1, 0), new FrameWork.FwVector(0, 0, 1));
              FrameWork.FwProductBase opWall2 = fwWall;
              opening.Placement = new FrameWork.FwPlacement(ref relPlc, ref opWall2);
            }
            else
            {
              Matrix3d p1Transformation = OpUtils.FwCoordToAcadMatrix3d(OpUtils.GetAbsolutePlacement(fwPlaceOpening));

              Matrix3d tansform = InteropUtils.GetRotateMatForCW(window, true);
              p1Transformation = p1Transformation.PreMultiplyBy(tansform);

              Matrix3d ecs = wall.GeoEcs;
              ecs = ecs.Inverse();
              p1Transformation = ecs.PostMultiplyBy(p1Transformation);
              var p1aWallCoordinate = OpUtils.AcadCoord3dToFwCoord(p1Transformation.CoordinateSystem3d);
              FrameWork.FwProductBase opWall2 = fwWall;
              opening.Placement = new FrameWork.FwPlacement(ref p1aWallCoordinate, ref opWall2);
            }


            if (generateFwObject)
            {
              opening.Generate();
            }

            // Unlike the first wall, no fill-in is added here, so the window is a fill-in only of
            // the opening in the first wall.
            fwWall.AddOpening(opening);
          }
        }
      }
      catch (IOException e)
      {
        // IO, out-of-memory and external errors abort the whole operation by putting the
        // controller into Error; framework and other exceptions below are only logged, so later
        // objects still export. The specific handlers must stay ahead of System.Exception, which
        // would otherwise catch everything.
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
      }
      catch (OutOfMemoryException e)
      {
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
      }
      catch (ExternalException e)
      {
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
      }
      catch (FrameWork.FwException e)
      {
        OpLogger.LogAppException(this, e);
        // The message names the class and the drawing object id so the failing window can be found
        // in the log.
        string errorMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpWindow", AcadObjectId);
        errorMsg += Environment.NewLine;
        OpLogger.LogAppError(this, errorMsg);
      }
      catch (System.Exception e)
      {
        OpLogger.LogAppException(this, e);
        string errorMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpWindow", AcadObjectId);
        errorMsg += Environment.NewLine;
        OpLogger.LogAppError(this, errorMsg);
      }
      finally
      {
        // Runs whether or not an exception occurred, so a window that both warned and failed still
        // gets its summary warning.
        if (prevWarningCount != AppLogger.GetMessageStackWarningCount())
        {
          string msg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpWindow", AcadObjectId);
          msg += Environment.NewLine;
          OpLogger.LogAppWarning(this, msg);
        }
      }
    }


    /// <summary>
    /// Import runs in a fixed order: retrieve, validate, compute placement, resolve style, create
    /// the entity, flip and attach a custom block, then attributes, properties, layer and
    /// presentation.
    /// </summary>
    public override void Import()
    {
      // As in Export, a stopped controller makes the object a no-op apart from a debug message.
      if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
      {
        AppLogger.LogDebug("Import/Export cancelled");
        return;
      }

      int prevWarningCount = AppLogger.GetMessageStackWarningCount();

      try
      {
        // Retrieve loads the framework window's data and has to come before any of its properties
        // are read below.
        FwWindow fwWindow = FwObject as FwWindow;

        // Load the fwObject
        fwWindow.Retrieve();

        PreImportValidation();

        // The placement is computed once; it places the new entity and is used again in
        // CreateCustomBlock to undo and redo the placement when the window is flipped.
        Matrix3d windowEcs = GetImportPlacement();

        // The style is resolved before the entity exists; a null id here makes the entity keep the
        // default style it was given.
        ObjectId windowStyleId = CreateWindowStyle();

        bool hasCornerWindowInformationFromCache = false;
        CornerWindowMeasureType cornerWinMeasureType = CornerWindowMeasureType.Segments;
        double cornerWindowWidth1 = 0;
        double cornerWindowWidth2 = 0;
        double CornerWindowAngle = 0;
        bool cornerWindowIsAtStart = false;
        // Identifies the IFC record; CreateWindowOrWindowAssembly includes it in the message when
        // a size check rejects the window.
        ulong windowStepID;

        // Corner-window data come either from the ATF cache node, with defaults for missing values
        // (flag false, measure type SEGMENTS, widths and angle 0, not at start), or from the
        // framework window.
        if (UseATF)
        {
          //read from cache
          hasCornerWindowInformationFromCache = AecIfcCacheUtils.GetADTPropValueOrDefault<bool>(ATFCacheNode, "CornerWindowFlag", false);

          // The cache stores the measure type as an integer; it is cast to the framework enum and
          // then converted, so an unknown value ends up as Segments.
          FrameWork.enumCornerWindowMeasureType type = (FrameWork.enumCornerWindowMeasureType)(AecIfcCacheUtils.GetADTPropValueOrDefault<int>(ATFCacheNode, "CornerWindowMeasureType", (int)FrameWork.enumCornerWindowMeasureType.SEGMENTS));
          cornerWinMeasureType = GetCornerWindowMeasureType(type);

          cornerWindowWidth1 = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode, "CornerWindowWidth1", 0);
          cornerWindowWidth2 = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode, "CornerWindowWidth2", 0);
          CornerWindowAngle = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode, "CornerWindowAngle", 0);
          cornerWindowIsAtStart = AecIfcCacheUtils.GetADTPropValueOrDefault<bool>(ATFCacheNode, "CornerWindowIsAtStart", false);

          windowStepID = ATFCacheNode.StepId;
        }
        else
        {
          //read from FwObject
          hasCornerWindowInformationFromCache = fwWindow.CornerWindowFlag;
          cornerWinMeasureType = GetCornerWindowMeasureType(fwWindow.CornerWindowMeasureType);
          cornerWindowWidth1 = fwWindow.CornerWindowWidth1;
          cornerWindowWidth2 = fwWindow.CornerWindowWidth2;
          CornerWindowAngle = fwWindow.CornerWindowAngle;
          cornerWindowIsAtStart = fwWindow.CornerWindowIsAtStart;

          windowStepID = fwWindow.GetOdIfcLineNumber();
        }

        //the core function to create a window or a assembly of a window
        CreateWindowOrWindowAssembly(
                    hasCornerWindowInformationFromCache,
                    cornerWinMeasureType,
                    cornerWindowWidth1,
                    cornerWindowWidth2,
                    CornerWindowAngle,
                    cornerWindowIsAtStart,
                    windowStepID,
                    windowEcs,
                    windowStyleId);

        // AcadObjectId now refers to the entity appended by the call above; every step from here
        // on opens that id, so none of them can run before it.
        bool hasToBeFlipped = HasToBeFlipped();

        bool bodyRepExists;
        // Whether the window carries its own body decides below if a custom block is built as a
        // display override.
        if (UseATF)
        {
          bodyRepExists = ATFCacheNode.HasOwnBody();
        }
        else
        {
          bodyRepExists = fwWindow.BodyRepresentation != null;
        }

        // Attaches the imported body as a custom block when there is one, and flips block and
        // window when the first panel is right-handed.
        CreateCustomBlock(
                 bodyRepExists,
                 hasToBeFlipped,
                 windowEcs);

        //attach property sets
        Database acDb = HostApplicationServices.WorkingDatabase;
        TransactionManager tm = acDb.TransactionManager;
        // Attributes are written to the entity opened for write in its own transaction and
        // committed before the property import begins.
        using (Transaction tr = tm.StartTransaction())
        {
          var dbObject = AcadObjectId.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Entity;
          ImportAttributes(s_propIfcWindow, dbObject, FwObject);
          tr.Commit();
        }

        ImportProperties(FwObject, AcadObjectId);
        ImportLayer();

        // Presentation is applied last, after the entity has its style, attributes, properties and
        // layer.
        SetPresentation();
      }
      catch (IOException e)
      {
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
      }
      catch (OutOfMemoryException e)
      {
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
      }
      catch (ExternalException e)
      {
        OpLogger.LogAppException(this, e);
        AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
      }
      catch (FrameWork.FwException e)
      {
        OpLogger.LogAppException(this, e);
        // Import messages give the IFC line number rather than a drawing id, because the drawing
        // object may not exist if creation failed.
        string errorMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, "OpWindow", FwObject.GetOdIfcLineNumber());
        errorMsg += Environment.NewLine;
        OpLogger.LogAppError(this, errorMsg);
      }
      catch (System.Exception e)
      {
        OpLogger.LogAppException(this, e);
        string errorMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpWindow", FwObject.GetOdIfcLineNumber());
        errorMsg += Environment.NewLine;
        OpLogger.LogAppError(this, errorMsg);
      }
      finally
      {
        if (prevWarningCount != AppLogger.GetMessageStackWarningCount())
        {
          // Same summary-warning scheme as Export, keyed on the IFC line number.
          string msg = string.Format(res.AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, "OpWindow", FwObject.GetOdIfcLineNumber());
          msg += Environment.NewLine;
          OpLogger.LogAppWarning(this, msg);
        }
      }
    }

    /**
     *  create a window in the working drawing
     *
     *  @param hasCornerWindowInformationFromCache
     *      if if it is a corner window
     *  @param cornerWinMeasureType
     *      cover angle-segments; or diagonal
     *  @param cornerWindowWidth1
     *      the main panal width
     *  @param cornerWindowWidth2
     *      the second panal width
     *  @param CornerWindowAngle
     *      the angle between the to panals
     *  @param cornerWindowIsAtStart
     *      flag whether the corner window is placed at the start
     *  @param stepID
     *      the unique step number from the cache, which will be used to mark the window if something goes wrong
     *  @param windowEcs
     *      the matrix to transform the window in the position requested
     *  @param windowStyleId
     *      the style involved to create the window
     *
     */
    private void CreateWindowOrWindowAssembly(
        bool hasCornerWindowInformationFromCache,
        CornerWindowMeasureType cornerWinMeasureType,
        double cornerWindowWidth1,
        double cornerWindowWidth2,
        double CornerWindowAngle,
        bool cornerWindowIsAtStart,
        ulong stepID,
        Matrix3d windowEcs,
        ObjectId windowStyleId)
    {
      // Uses the working database; the new entity is created, set up and appended inside one
      // transaction, so a size failure throws before anything is added to the drawing.
      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;

      using (Transaction tr = tm.StartTransaction())
      {
        // Open the Block table record Model space for write
        BlockTable bt = (BlockTable)tm.GetObject(acDb.BlockTableId, OpenMode.ForRead);
        // Model space is opened for write because the new entity is appended to it at the end of
        // this transaction.
        BlockTableRecord msBtr = (BlockTableRecord)tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

        Autodesk.AutoCAD.DatabaseServices.Entity aecWindowEntity;

        // CreateAsAssembly decides between a WindowAssembly (triple-panel styles without an own
        // body) and a plain Window.
        if (CreateAsAssembly())
        {
          WindowAssembly windowAssembly = new WindowAssembly();
          // Standard and database defaults are applied first; the style, description, placement
          // and size assigned afterwards take the place of those defaults.
          windowAssembly.SetToStandard(acDb);
          windowAssembly.SetDatabaseDefaults(acDb);


          // Setting the style of window
          if (windowStyleId != ObjectId.Null)
          {
            // A null style id leaves the assembly with its default style, and windowStyleId is set
            // to that default.
            windowAssembly.StyleId = windowStyleId;
          }
          else
          {
            windowStyleId = windowAssembly.StyleId;
          }

          windowAssembly.Description = GetImportDescription();

          //Set the placement
          windowAssembly.GeoEcs = windowEcs;

          //get the extend of the window
          GetWindowExtend(out double width, out double height);
          // GetWindowExtend returns -1 for an unknown extent, so length and height are set only
          // when positive and otherwise keep the assembly's defaults.
          if (width > 0)
          {
            windowAssembly.Length = width;
          }
          if (height > 0)
          {
            windowAssembly.Height = height;
          }

          aecWindowEntity = windowAssembly;
        }
        else
        {
          // Create a new AEC object from the data read in from the STEP file
          Window aecWindow = new Window();
          aecWindow.SetToStandard(acDb);
          aecWindow.SetDatabaseDefaults(acDb);

          // Setting the style of window
          if (windowStyleId != ObjectId.Null)
          {
            aecWindow.StyleId = windowStyleId;
          }
          else
          {
            // As in the assembly branch, a null id means the default style is kept; winStyle below
            // is then read from that default, so the frame checks still have a style.
            windowStyleId = aecWindow.StyleId;
          }

          // The style's frame width sets the lower bounds that the imported size must exceed.
          WindowStyle winStyle = tm.GetObject(windowStyleId, OpenMode.ForRead) as WindowStyle;
          aecWindow.Description = GetImportDescription();
          //because of the window style settings might be irritating the final style use the
          // variable to remind of the imported window
          aecWindow.StoringRoughDimensions = true;
          //Set the placement
          aecWindow.GeoEcs = windowEcs;

          //get the extend of the window
          GetWindowExtend(out double width, out double height);
          // Width must exceed twice the frame width (one frame on each side) and height must
          // exceed one frame width. Example: with frame width 50, a width of 101 is accepted and
          // 100 is rejected; an unknown width of -1 always fails. Failure throws FwException
          // before anything is appended, and Import logs it.
          if (width > 2 * winStyle.FrameWidth)
          {
            aecWindow.Width = width;
          }
          else
          {
            string msg = $"The window (#{stepID}) width is smaller than twice of the frame width! The window will not be created!";
            throw new FrameWork.FwException(msg);
          }

          if (height > winStyle.FrameWidth)
          {
            aecWindow.Height = height;
          }
          else
          {
            string msg = $"The window (#{stepID}) height is smaller than the frame width! The window will not be created!";
            throw new FrameWork.FwException(msg);
          }


          // Corner-window data are applied only to a plain Window; an assembly gets none of them.
          aecWindow.CornerWindowFlag = hasCornerWindowInformationFromCache;
          aecWindow.CornerWindowMeasureType = cornerWinMeasureType;
          aecWindow.CornerWindowWidth1 = cornerWindowWidth1;
          aecWindow.CornerWindowWidth2 = cornerWindowWidth2;
          aecWindow.CornerWindowAngle = CornerWindowAngle;
          aecWindow.CornerWindowIsAtStart = cornerWindowIsAtStart;

          aecWindowEntity = aecWindow;
        }

        // Adding the window to model space

        AcadObjectId = msBtr.AppendEntity(aecWindowEntity);
        // The entity is registered with the transaction right after being appended; the commit
        // makes it permanent and makes AcadObjectId usable in the later transactions of Import.
        tm.AddNewlyCreatedDBObject(aecWindowEntity, true);

        tr.Commit();
      }
    }

    /// <summary>
    /// Maps framework corner measure types to drawing types; any value other than the three known
    /// ones falls back to Segments, the same default used when the ATF cache has no value.
    /// </summary>
    private CornerWindowMeasureType GetCornerWindowMeasureType(Ifc.FrameWork.enumCornerWindowMeasureType cornerWindowMeasureType)
    {
      switch (cornerWindowMeasureType)
      {
        case Ifc.FrameWork.enumCornerWindowMeasureType.SIDE_LENGTH:
          return CornerWindowMeasureType.SideLength;
        case Ifc.FrameWork.enumCornerWindowMeasureType.SEGMENTS:
          return CornerWindowMeasureType.Segments;
        case Ifc.FrameWork.enumCornerWindowMeasureType.DIAGONAL:
          return CornerWindowMeasureType.Diagonal;
        default:
          return CornerWindowMeasureType.Segments;
      }
    }

    /// <summary>
    /// Two separate transactions: the first builds the custom block from the imported body and
    /// attaches it as a display override, and the second flips the window entity itself; each runs
    /// only if its flag is set.
    /// </summary>
    private void CreateCustomBlock(
        bool hasBodyRep,
        bool hasToBeFlipped,
        Matrix3d windowEcs)
    {
      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;

      // create individual block
      if (hasBodyRep)
      {
        using (Transaction tr = tm.StartTransaction())
        {
          var aecObject = tm.GetObject(AcadObjectId, OpenMode.ForWrite) as Window;
          // The block created for the display override is attached to this window; when the window
          // is flipped, the block's content is flipped around X as well so it stays consistent
          // with the flipped entity.
          ObjectId btrcrId = CreateBlockTableForDisplayOverride();

          CmOverride.attachBlockAsOverride(btrcrId, AcadObjectId);

          if (hasToBeFlipped)
          {
            FlipCustomBlockAroundX(btrcrId);
          }
          tr.Commit();
        }
      }

      // Flips the window by moving its origin one rough width along its X axis and reversing that
      // axis, so the former far edge becomes the new origin.
      if (hasToBeFlipped)
      {
        using (Transaction tr = tm.StartTransaction())
        {
          Window window = AcadObjectId.GetObject(OpenMode.ForWrite) as Window;
          // Flip window by 180 deg around it's x axis:

          // Move origin to the other side
          Point3d origin = windowEcs.CoordinateSystem3d.Origin;
          Vector3d xaxis = windowEcs.CoordinateSystem3d.Xaxis;
          Vector3d yaxis = windowEcs.CoordinateSystem3d.Yaxis;
          Vector3d zaxis = windowEcs.CoordinateSystem3d.Zaxis;

          double openingWidth = window.RoughWidth;

          // X is normalised so that the shift below equals exactly the rough width; a zero-length
          // axis is left as it is to avoid dividing by zero.
          if (xaxis.Length > 0)
          {
            xaxis = xaxis.DivideBy(xaxis.Length);
          }

          // Example: origin (0,0,0), X axis (2,0,0) normalised to (1,0,0) and rough width 900 give
          // a new origin (900,0,0), and X then becomes (-1,0,0), while Y and Z keep their
          // directions.
          origin = origin.Add(xaxis.MultiplyBy(openingWidth));

          // Rotate around y axis

          xaxis = new Vector3d(-xaxis.X, -xaxis.Y, -xaxis.Z);
          double[] tMat180 = new double[]
          {
                       xaxis.X, yaxis.X, zaxis.X, origin.X,
                       xaxis.Y, yaxis.Y, zaxis.Y, origin.Y,
                       xaxis.Z, yaxis.Z, zaxis.Z, origin.Z,
                       0, 0, 0, 1
          };

          Matrix3d transformation = new Matrix3d(tMat180);

          // Undoing windowEcs first and then applying the new frame moves the window from the
          // placement given at creation to the flipped frame.
          window.TransformBy(windowEcs.Inverse());
          window.TransformBy(transformation);

          tr.Commit();
        }
      }
    }

    /// <summary>
    /// Builds the IFC window style from this window's drawing style: frame and sash sizes, glass
    /// thickness, wall-depth flag, general info and an operation type with its panels derived from
    /// the window type, then exports style attributes and property sets.
    /// </summary>
    public FrameWork.FwStyleBase CreateFwStyle()
    {
      Window aecWindow = AcadObjectId.GetObject(OpenMode.ForRead) as Window;
      ObjectId windowStyleId = aecWindow.StyleId;
      WindowStyle aecWindowStyle = windowStyleId.GetObject(OpenMode.ForRead) as WindowStyle;

      ObjectId frameCustomShapeId = aecWindowStyle.CustomShapeId;
      OpenShapeType windowShape = aecWindowStyle.WindowShape;
      WindowType windowType = aecWindowStyle.WindowType;
      double frameDepth = aecWindowStyle.FrameDepth;
      double frameWidth = aecWindowStyle.FrameWidth;
      double glassThickness = aecWindowStyle.GlassThickness;
      double sashDepth = aecWindowStyle.SashDepth;
      double sashWidth = aecWindowStyle.SashWidth;
      bool useDepthOfWall = aecWindowStyle.UseDepthOfWall;
      OpGeneralStyleInfo generalStyleInf = GetGeneralStyleInfo(aecWindowStyle);

      ObjectId windowStyleExtensionDict = aecWindowStyle.ExtensionDictionary;

      Matrix3d windowEcs = aecWindow.GeoEcs;

      // Calculate the extension "direction" determined through the position of the opening
      FwVector xDir = new FwVector(windowEcs.CoordinateSystem3d.Xaxis.X, windowEcs.CoordinateSystem3d.Xaxis.Y, windowEcs.CoordinateSystem3d.Xaxis.Z);
      FwVector yDir = new FwVector(windowEcs.CoordinateSystem3d.Yaxis.X, windowEcs.CoordinateSystem3d.Yaxis.Y, windowEcs.CoordinateSystem3d.Yaxis.Z);
      FwVector zDir = new FwVector(windowEcs.CoordinateSystem3d.Zaxis.X, windowEcs.CoordinateSystem3d.Zaxis.Y, windowEcs.CoordinateSystem3d.Zaxis.Z);
      // True when the ECS is right-handed (Z equals X cross Y); side-dependent panels use it to
      // pick right or left. Example: X (1,0,0), Y (0,1,0), Z (0,0,1) gives true, while Z (0,0,-1)
      // gives false.
      bool useZDirection = zDir.Equals(xDir.CrossProduct(yDir));

      // These NOTDEFINED defaults remain for WindowType.Null and for any type not listed in the
      // switch, which then produces no panels.
      Ifc.FrameWork.enumWindowPanelOperationType windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.NOTDEFINED;
      Ifc.FrameWork.enumWindowOperationType windowOperationType = Ifc.FrameWork.enumWindowOperationType.NOTDEFINED;
      Ifc.FrameWork.enumWindowPanelPositionType windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.NOTDEFINED;
      IList<FrameWork.FwWindowPanel> windowPanels = new List<FrameWork.FwWindowPanel>();
      FrameWork.FwWindowPanel tmpPanel;
      // Each window type maps to an IFC operation type and one or two panels, added in order (top
      // before bottom, first side before second); DoubleCasement, Glider and Casement swap right
      // and left when the ECS is not right-handed.
      switch (windowType)
      {
        case WindowType.AwningTransom:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.FIXED_CASEMENT;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.TOP_HUNG;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        // Example: with a right-handed ECS a double casement yields a right-hand side-hung panel
        // at RIGHT followed by a left-hand one at LEFT; with a left-handed ECS both hands and
        // positions are swapped.
        case WindowType.DoubleCasement:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_VERTICAL;
          windowPanelOperationType = useZDirection ? Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_RIGHT_HAND : Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_LEFT_HAND;
          windowPositionType = useZDirection ? Ifc.FrameWork.enumWindowPanelPositionType.RIGHT : Ifc.FrameWork.enumWindowPanelPositionType.LEFT;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = useZDirection ? Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_LEFT_HAND : Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_RIGHT_HAND;
          windowPositionType = useZDirection ? Ifc.FrameWork.enumWindowPanelPositionType.LEFT : Ifc.FrameWork.enumWindowPanelPositionType.RIGHT;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.DoubleHung:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Glider:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_VERTICAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_HORIZONTAL;
          windowPositionType = (useZDirection ? Ifc.FrameWork.enumWindowPanelPositionType.RIGHT : Ifc.FrameWork.enumWindowPanelPositionType.LEFT);
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPositionType = (useZDirection ? Ifc.FrameWork.enumWindowPanelPositionType.LEFT : Ifc.FrameWork.enumWindowPanelPositionType.RIGHT);
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.PivotHorizontal:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.PIVOT_HORIZONTAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.MIDDLE;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Picture:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.FIXED_CASEMENT;
          // Picture never sets a position, so its single fixed panel keeps the NOTDEFINED
          // position.
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Awning:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.TOP_HUNG;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Casement:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = (useZDirection ? Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_RIGHT_HAND : Ifc.FrameWork.enumWindowPanelOperationType.SIDE_HUNG_LEFT_HAND);
          windowPositionType = (useZDirection ? Ifc.FrameWork.enumWindowPanelPositionType.RIGHT : Ifc.FrameWork.enumWindowPanelPositionType.LEFT);
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Hopper:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.BOTTOM_HUNG;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.SingleHung:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.FIXED_CASEMENT;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.HopperTransom:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.FIXED_CASEMENT;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.BOTTOM_HUNG;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.UnevenDoubleHung:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.UnevenSingleHung:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.DOUBLE_PANEL_HORIZONTAL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.FIXED_CASEMENT;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.TOP;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.SLIDING_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.BOTTOM;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.PivotVertical:
          windowOperationType = Ifc.FrameWork.enumWindowOperationType.SINGLE_PANEL;
          windowPanelOperationType = Ifc.FrameWork.enumWindowPanelOperationType.PIVOT_VERTICAL;
          windowPositionType = Ifc.FrameWork.enumWindowPanelPositionType.MIDDLE;
          tmpPanel = new FrameWork.FwWindowPanel(ref windowPanelOperationType, ref windowPositionType);
          windowPanels.Add(tmpPanel);
          break;
        case WindowType.Null:
          break;
      }

      // Every panel gets the same sash width and depth from the drawing style.
      foreach (FrameWork.FwWindowPanel wP in windowPanels)
      {
        wP.Width = sashWidth;
        wP.Depth = sashDepth;
      }

      FrameWork.FwFrameWindow fwFrame = new FrameWork.FwFrameWindow();
      fwFrame.Depth = frameDepth;
      fwFrame.Width = frameWidth;

      FrameWork.enumWindowConstructionType constructionType = FrameWork.enumWindowConstructionType.NOTDEFINED;
      String name = generalStyleInf.Name;
      // The construction type starts as NOTDEFINED; setWindowStyleAttribute can later set it from
      // property data.
      FrameWork.FwWindowStyle fwWindowStyle = new FrameWork.FwWindowStyle(ref name, ref windowOperationType, ref constructionType, ref fwFrame, ref windowPanels);
      fwWindowStyle.AdjustToWallWidth = useDepthOfWall;
      fwWindowStyle.KeyNote = generalStyleInf.Keynote;
      fwWindowStyle.GlassThickness = glassThickness;
      fwWindowStyle.Description = generalStyleInf.Description;
      fwWindowStyle.IsBoundaryForAutomaticSpaces = generalStyleInf.IsBoundaryForAutomaticSpaces;
      // Frame and panels are assigned again through the properties after construction, together
      // with the sash sizes of the style itself.
      fwWindowStyle.WindowFrame = fwFrame;
      fwWindowStyle.WindowPanels = windowPanels;
      fwWindowStyle.SashWidth = sashWidth;
      fwWindowStyle.SashDepth = sashDepth;

      ExportStyleAttributes(s_propIfcWindowStyle, aecWindowStyle, fwWindowStyle);

      // creating 3x st:props
      OpStylePropertySetsExporter propsExporter = new OpStylePropertySetsExporter(aecWindow, fwWindowStyle);
      // Exports the style's property sets into the framework style, after the style attributes
      // have been set above.
      propsExporter.Export();

      return fwWindowStyle;
    }
    public FrameWork.FwStyleBase CreateStandardFwStyle()
    {
      return null;
    }
    /// <summary>
    /// Resolves the drawing style for the imported window by one of three routes, then imports the
    /// IFC style attributes into whichever style results.
    /// </summary>
    public ObjectId CreateAcadStyle()
    {
      ObjectId windowStyleId; ;

      // Triple-panel styles without an own body get a dedicated assembly style; optimisable ones
      // go through the import cache; all others get a freshly cloned style.
      if (CreateAsAssembly())
      {
        windowStyleId = CreateACADWindowAssemblyStyle();
      }
      else if (CanBeOptimized())
      {
        // The cache is keyed by the style's parameters, and its entries hold ObjectIds; entries
        // come from CreateCachedObjectForImport, which calls CreateACADWindowStyle, so windows
        // whose styles have equal parameters can end up with one drawing style.
        OpImportCacheServices importCacheServices = OpImportCacheServices.GetInstance();
        ICacheManager cacheManager = importCacheServices.GetCacheManager(OpCacheServices.GetTypeName<OpWindow>());

        OpWindowStyleParamsKey key;
        if (UseATF)
        {
          // Missing style data raise ApplicationException, which Import reports through its
          // general exception handler.
          if (ATFCacheNode.Style == null)
          {
            throw new ApplicationException("ATFCacheNode.Style is null");
          }
          key = new OpWindowStyleParamsKey(ATFCacheNode.Style);
        }
        else
        {
          var fwWindow = FwObject as FwWindow;
          if (fwWindow == null)
          {
            throw new ApplicationException("FwObject is not a FwWindow");
          }
          if (fwWindow.Style == null)
          {
            throw new ApplicationException("FwWindow has no style");
          }

          var style = fwWindow.Style as FwWindowStyle;
          if (style == null)
          {
            throw new ApplicationException("FwWindow has no FwWindowStyle");
          }
          key = new OpWindowStyleParamsKey(style);
        }
        ICacheable entry = cacheManager.GetCachedObject(key, this);
        windowStyleId = (ObjectId)entry.GetValue();
      }
      else
      {
        windowStyleId = CreateACADWindowStyle();
      }

      // import the IFC style attributes into the created style
      Database acDb = windowStyleId.Database;
      // Attribute import runs only when the id belongs to a database.
      if (acDb != null)
      {
        TransactionManager tm = acDb.TransactionManager;
        using (Transaction tr = tm.StartTransaction())
        {
          var fwWindow = FwObject as FwWindow;
          var style = fwWindow.Style as FwWindowStyle;

          // The style is opened for write so ImportStyleAttributes can store the IFC style
          // attributes on it.
          DictionaryRecord styleRecord = (DictionaryRecord)tm.GetObject(windowStyleId, OpenMode.ForWrite, false);
          ImportStyleAttributes(s_propIfcWindowStyle, styleRecord, style);

          tr.Commit();
        }
      }

      return windowStyleId;
    }

    /**
      Creates a window style from the current FwObject (the style itself is provided by CreateAcadStyle, i.e. IStyleFactoryAdapter).
    */
    private ObjectId CreateWindowStyle()
    {
      // Dispatches on the data source: the ATF cache node, or the framework style of FwObject.
      if (UseATF)
      {
        return CreateWindowStyleATF();
      }
      else
      {
        return CreateWindowStyleQUALENIX();
      }
    }
    private ObjectId CreateWindowStyleATF()
    {
      // Key example: a node without a style gives (true, 0), while a style with step id 57 gives
      // (false, 57), so windows pointing at the same style record share the key.
      bool isUnknown = ATFCacheNode.Style == null;
      ulong styleStepId = isUnknown ? 0 : ATFCacheNode.Style.StepId;
      Controllers.OpKeyWindowStyleImport key = new Controllers.OpKeyWindowStyleImport(isUnknown, styleStepId);

      ObjectId windowStyleId = ObjectId.Null;
      bool isRectangular = true;
      // The opening profile decides whether the style needs a custom shape; when there is no
      // profile the opening counts as rectangular.
      Aec.Geometry.Profile profile = GetMirroredOpeningProfile();

      // As the window opening can be rectangular or not, the style has
      // to be adapted if the opening has changed, therefore the profile is needed

      if (profile != null)
      {
        isRectangular = OpGeometryFactory.GetInstance().IsRectangularProfile(profile);
      }

      windowStyleId = OpStyleController.GetInstance().GetAcadStyle(key, this);

      // A rectangular opening returns the keyed style as it is; for a non-rectangular one the
      // found style's custom shape is compared with the new profile.
      if (!isRectangular)
      {
        Database acDb = windowStyleId.Database;
        TransactionManager tm = acDb.TransactionManager;
        using (Transaction tr = tm.StartTransaction())
        {
          WindowStyle windowStyle = (WindowStyle)tm.GetObject(windowStyleId, OpenMode.ForRead, false);

          ObjectId customShapeIdOld = windowStyle.CustomShapeId;
          if (OpUtils.IsValidObjectId(customShapeIdOld))
          {
            ProfileDefinition profileDefOld = customShapeIdOld.GetObject(OpenMode.ForRead) as ProfileDefinition;
            ProfileDefinition profileDefNew = new ProfileDefinition();
            // The new profile is anchored at its centre of gravity, the same way
            // CreateACADWindowStyle stores custom shapes, so both definitions use the same
            // reference point.
            profileDefNew.SetProfile(profile, false, new Point2d(profile.CenterOfGravity.X, profile.CenterOfGravity.Y));

            // If the new profile is not identical to the one found in the style dictionary
            // we have to generate a new style.

            if (profileDefNew.Profile != profileDefOld.Profile)
            {
              // The controller is asked again with the extra argument true when the profiles
              // differ.
              windowStyleId = OpStyleController.GetInstance().GetAcadStyle(key, this, true);
            }
          }
        }
      }
      return windowStyleId;
    }
    /// <summary>
    /// Framework-object counterpart of CreateWindowStyleATF, keyed by the framework style itself
    /// instead of a step id.
    /// </summary>
    private ObjectId CreateWindowStyleQUALENIX()
    {
      FwStyleBase fwStyle = FwObject.Style;
      ObjectId windowStyleId = ObjectId.Null;

      ulong stepID = FwObject.GetOdIfcLineNumber();

      // A window without a style only gets a warning, and the null id makes
      // CreateWindowOrWindowAssembly keep the entity's default style.
      if (fwStyle == null)
      {
        string tmp = string.Format(res.AecIfcInteropCommon.MSG_ERR_STYLE_CREATION, "OpWindow", stepID);
        OpLogger.LogAppWarning(this, tmp);
      }
      else
      {
        bool isRectangular = true;
        Aec.Geometry.Profile profile = GetMirroredOpeningProfile();

        // As the window opening can be rectangular or not, the style has
        // to be adapted if the opening has changed, therefore the profile is needed

        if (profile != null)
        {
          isRectangular = OpGeometryFactory.GetInstance().IsRectangularProfile(profile);
        }

        // A rectangular opening needs no shape check; otherwise an already cached style is looked
        // up first so its custom shape can be compared.
        if (isRectangular)
        {
          windowStyleId = OpStyleController.GetInstance().GetAcadStyle(fwStyle, this);
        }
        else
        {
          windowStyleId = OpStyleController.GetInstance().FindInCache(fwStyle);
          // Nothing cached yet: the style is requested with the extra argument true.
          if (windowStyleId == ObjectId.Null)
          {
            windowStyleId = OpStyleController.GetInstance().GetAcadStyle(fwStyle, this, true);
          }
          else
          {
            WindowStyle windowStyle = windowStyleId.GetObject(OpenMode.ForRead) as WindowStyle;

            ObjectId customShapeIdOld = windowStyle.CustomShapeId;
            // A cached style without a custom shape is returned unchanged.
            if (customShapeIdOld != ObjectId.Null)
            {
              ProfileDefinition profileDefOld = customShapeIdOld.GetObject(OpenMode.ForRead) as ProfileDefinition;
              ProfileDefinition profileDefNew = new ProfileDefinition();
              profileDefNew.SetProfile(profile, false, new Point2d(profile.CenterOfGravity.X, profile.CenterOfGravity.Y));

              // If the new profile is not identical to the one found in the style dictionary
              // we have to generate a new style.

              if (profileDefNew.Profile != profileDefOld.Profile)
              {
                windowStyleId = OpStyleController.GetInstance().GetAcadStyle(fwStyle, this, true);
              }
            }
          }
        }
      }
      return windowStyleId;
    }
    protected override string DominantComponentName
    {
      get { return ComponentNameGlass; }
    }

    /// <summary>
    /// Opens the window in a read transaction; if the id is not a Window, ObjectId.Null is
    /// returned.
    /// </summary>
    public override ObjectId GetStyleId()
    {
      ObjectId styleId = ObjectId.Null;

      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;
      using (Transaction tr = tm.StartTransaction())
      {
        Window aecObject = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Window;
        if (aecObject != null)
        {
          styleId = aecObject.StyleId;
        }

        tr.Commit();
      }

      return styleId;
    }

    /// <summary>
    /// Resolves the material of one display component: an override on the window for that component
    /// first, then the style's material; unknown component names return null.
    /// </summary>
    protected override Ifc.Customized.MaterialInformation GetMaterialInformation(string displayComponentName)
    {
      Ifc.Customized.MaterialInformation materialInfo = null;

      // Example: "Sash" becomes id 2; a name matching none of the four returns null before any
      // transaction is opened.
      int musketComponentId = 0;
      if (displayComponentName == ComponentNameFrame)
      {
        musketComponentId = 1;
      }
      else if (displayComponentName == ComponentNameSash)
      {
        musketComponentId = 2;
      }
      else if (displayComponentName == ComponentNameGlass)
      {
        musketComponentId = 3;
      }
      else if (displayComponentName == ComponentNameMuntins)
      {
        musketComponentId = 4;
      }
      else
      {
        return materialInfo;
      }

      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;
      using (Transaction tr = tm.StartTransaction())
      {
        Window window = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Window;
        if (window != null)
        {
          ObjectId materialId = ObjectId.Null;

          // The first material-assignment override whose component id matches wins, and the loop
          // stops there.
          foreach (Autodesk.Aec.DatabaseServices.Override ovr in window.Overrides)
          {
            if (ovr is OverrideMaterialAssignment)
            {
              OverrideMaterialAssignment overrideMatRecord = ovr as OverrideMaterialAssignment;
              if (overrideMatRecord == null)
                continue;
              if (overrideMatRecord.ComponentId == musketComponentId)
              {
                materialId = overrideMatRecord.MaterialId;
                break;
              }
            }
          }

          // No matching override: the material assigned to that component in the window's style is
          // used.
          if (materialId == ObjectId.Null)
          {
            WindowStyle windowStyle = tm.GetObject(window.StyleId, OpenMode.ForRead) as WindowStyle;
            materialId = windowStyle.GetMaterialId(musketComponentId);
          }

          // Material information is returned only when a material id was found; otherwise the
          // result stays null.
          if (materialId != ObjectId.Null)
          {
            MaterialDefinition matDef = tm.GetObject(materialId, OpenMode.ForRead) as MaterialDefinition;
            materialInfo = InteropUtils.GetMaterialInformation(matDef);
          }

        }
        tr.Commit();
      }
      return materialInfo;
    }

    /// <summary>
    /// Creates a new drawing window style by cloning the document's standard style and filling it
    /// from the ATF cache node or the framework style, including a custom shape for non-rectangular
    /// openings.
    /// </summary>
    private ObjectId CreateACADWindowStyle()
    {
      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;
      ObjectId windowStyleId;
      using (Transaction tr = tm.StartTransaction())
      {
        string baseName = string.Empty;
        if (UseATF)
        {
          // With ATF the name comes from the stored unique style name, or from a counter when none
          // is stored; it is written back into the framework style name so later steps see the
          // same name.
          baseName = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, WINDOWDICTIONARYKEY);
          if (string.IsNullOrEmpty(baseName))
          {
            OpStaticCounters.Increment(kCounterType.OpDoorStyle);
            baseName = OpStaticCounters.GetIncrementedName(kCounterType.OpDoorStyle);
          }
          FwObject.Style.Name = baseName;
        }
        else
        {
          baseName = FwObject.Style.Name;
        }

        // Getting the standard style of the document
        ObjectId standardStyleId = DictionaryWindowStyle.GetStandardStyle(acDb);

        WindowStyle windowStyle = standardStyleId.GetObject(OpenMode.ForRead) as WindowStyle;

        // Clone window style (as content of dictionary is 'read only')
        DictionaryWindowStyle windowStyleDict = new DictionaryWindowStyle(acDb);
        // Content of the dictionary is read-only, so the standard style is cloned under baseName
        // and the clone is opened for write and edited.
        ObjectId clonedWindowStyleId = windowStyleDict.CloneEntry(windowStyle, baseName);
        WindowStyle windowStyleClone = clonedWindowStyleId.GetObject(OpenMode.ForWrite) as WindowStyle;

        // Updating properties of window
        RemovePropSetInStyleCreation(clonedWindowStyleId);

        // A rectangular profile only sets the shape type; any other profile becomes a named
        // profile definition used as the style's custom shape.
        Aec.Geometry.Profile profile = GetMirroredOpeningProfile();
        if (profile != null)
        {
          if (OpGeometryFactory.GetInstance().IsRectangularProfile(profile))
          {
            windowStyleClone.WindowShape = OpenShapeType.Rectangular;
          }
          else
          {
            ProfileDefinition profileDef = new ProfileDefinition();
            profileDef.SetToStandard(acDb);
            profileDef.SubSetDatabaseDefaults(acDb);
            profileDef.SetProfile(profile, false, new Point2d(profile.CenterOfGravity.X, profile.CenterOfGravity.Y));

            DictionaryProfileDefinition profileDict = new DictionaryProfileDefinition(acDb);
            OpStaticCounters.Increment(kCounterType.OpOpening);
            // A counter-based name is drawn first; when ExistInDatabase reports an existing name
            // for this profile, that name is used instead.
            string profileName = OpStaticCounters.GetIncrementedName(kCounterType.OpOpening);
            OpValidator.GetInstance().ExistInDatabase(OpValidator.kType.kProfile, profileName, out string existingName, profile);
            if (!string.IsNullOrEmpty(existingName))
            {
              profileName = existingName;
            }
            // The record is added to the profile dictionary and its id becomes the custom shape,
            // and only then is the definition registered with the transaction.
            profileDict.AddNewRecord(profileName, profileDef);
            ObjectId profileId = profileDict.GetAt(profileName);
            windowStyleClone.CustomShapeId = profileId;
            tm.AddNewlyCreatedDBObject(profileDef, true);
          }
        }

        if (UseATF)
        {
          SetGeneralStyleInfoATF(windowStyleClone);

          if (ATFCacheNode.Style != null)
          {
            // Lining depth and thickness use the clone's current values as defaults, so the
            // standard style's frame survives when the cache has none; glass thickness is applied
            // only when positive, and sash sizes default to 0.
            windowStyleClone.FrameDepth = ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcWindowLiningProperties", "LiningDepth", windowStyleClone.FrameDepth);
            windowStyleClone.FrameWidth = ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcWindowLiningProperties", "LiningThickness", windowStyleClone.FrameWidth);

            double glassThickness = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "GlassThickness", 0.0);
            if (glassThickness > 0)
            {
              windowStyleClone.GlassThickness = glassThickness;
            }

            windowStyleClone.UseDepthOfWall = AecIfcCacheUtils.GetADTPropValueOrDefault<bool>(ATFCacheNode.Style, "AdjustToWallWidth", false);

            windowStyleClone.SashDepth = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "SashDepth", 0.0);
            windowStyleClone.SashWidth = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "SashWidth", 0.0);

            windowStyleClone.WindowType = OpWindowUtils.DetermineAcadWindowType(ATFCacheNode.Style);
          }
        }
        else
        {
          var fwWindow = FwObject as FwWindow;
          var fwWindowStyle = fwWindow.Style as FwWindowStyle;

          SetGeneralStyleInfo(windowStyleClone, fwWindowStyle);

          // Frame sizes are copied only when the framework style has a frame, and glass thickness
          // only when positive; the wall-depth flag, sash sizes and window type are always set.
          if (fwWindowStyle.WindowFrame != null)
          {
            windowStyleClone.FrameDepth = fwWindowStyle.WindowFrame.Depth;
            windowStyleClone.FrameWidth = fwWindowStyle.WindowFrame.Width;
          }

          if (fwWindowStyle.GlassThickness > 0)
          {
            windowStyleClone.GlassThickness = fwWindowStyle.GlassThickness;
          }

          windowStyleClone.UseDepthOfWall = fwWindowStyle.AdjustToWallWidth;
          windowStyleClone.SashDepth = fwWindowStyle.SashDepth;
          windowStyleClone.SashWidth = fwWindowStyle.SashWidth;

          windowStyleClone.WindowType = OpWindowUtils.DetermineAcadWindowType(ref fwWindowStyle);
        }

        windowStyleId = windowStyleClone.ObjectId;
        tr.Commit();
      }

      return windowStyleId;
    }
    /// <summary>
    /// Finds or creates an assembly style from the operation type and overall size; a framework
    /// object without a window style returns ObjectId.Null.
    /// </summary>
    private ObjectId CreateACADWindowAssemblyStyle()
    {
      ObjectId windowStyleId = ObjectId.Null;
      var fwWindowStyle = FwObject.Style as FwWindowStyle;
      if (fwWindowStyle != null)
      {
        GetWindowExtend(out var width, out var height);
        // The -1 sentinel for unknown extents is clamped to 0, so (-1, 1500) becomes width 0 and
        // height 1500 in the key.
        width = Math.Max(0, width);
        height = Math.Max(0, height);

        OpDedicatedWindownAssemblyStyleController.OpDedicatedWindownAssemblyStyleKey key;
        if (UseATF)
        {
          //get all information from cache
          string operationAttribute = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode.Style, "OperationType", "NOTDEFINED");
          // With ATF the operation type is read from the style's attributes, defaulting to
          // "NOTDEFINED" when absent.
          key = new OpDedicatedWindownAssemblyStyleController.OpDedicatedWindownAssemblyStyleKey(operationAttribute, width, height);
        }
        else
        {

          key = new OpDedicatedWindownAssemblyStyleController.OpDedicatedWindownAssemblyStyleKey(fwWindowStyle.OperationType, width, height);
        }
        windowStyleId = OpDedicatedWindownAssemblyStyleController.GetInstance().GetWindowAssemblyStyle(key);

      }
      return windowStyleId;
    }
    /// <summary>
    /// Returns the working database's standard window style inside a read transaction.
    /// </summary>
    public ObjectId CreateAcadStdStyle()
    {
      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;
      using (Transaction tr = tm.StartTransaction())
      {
        ObjectId windowStyleId = DictionaryWindowStyle.GetStandardStyle(acDb);
        tr.Commit();

        return windowStyleId;
      }
    }

    /// <summary>
    /// The opening comes from the framework window; the cast assumes FwObject is an FwWindow.
    /// </summary>
    protected override FrameWork.FwOpening GetFwOpening()
    {
      FwWindow fwWindow = FwObject as FwWindow;
      return fwWindow.Opening;
    }



    /// <summary>
    /// An element with its own body is never built as an assembly; otherwise only the six
    /// triple-panel operation types produce an assembly. Example: "TRIPLE_PANEL_TOP" gives true and
    /// "DOUBLE_PANEL_VERTICAL" gives false.
    /// </summary>
    public bool CreateAsAssembly()
    {
      if (UseATF)
      {
        if (ATFCacheNode.HasOwnBody())
        {
          return false;
        }

        string operationAttribute = AecIfcCacheUtils.GetAttributeValueOrDefault<string>(ATFCacheNode.Style, "OperationType", "NOTDEFINED");

        // The ATF branch compares attribute strings, while the framework branch below compares the
        // enum; both check the same six triple-panel types.
        if (operationAttribute == "TRIPLE_PANEL_BOTTOM" ||
            operationAttribute == "TRIPLE_PANEL_HORIZONTAL" ||
            operationAttribute == "TRIPLE_PANEL_LEFT" ||
            operationAttribute == "TRIPLE_PANEL_RIGHT" ||
            operationAttribute == "TRIPLE_PANEL_TOP" ||
            operationAttribute == "TRIPLE_PANEL_VERTICAL")
        {
          return true;
        }

        return false;
      }
      else
      {
        // assembly of style IfcWindow:standard
        FrameWork.FwRepresentation brep = FwObject.BodyRepresentation;
        if (brep != null)
        {
          return false;
        }

        FrameWork.FwWindowStyle fwWindowStyle = FwObject.Style as FrameWork.FwWindowStyle;
        // Without a framework window style there is no operation type to check, so no assembly is
        // built.
        if (fwWindowStyle == null)
        {
          return false;
        }

        if (fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_BOTTOM ||
            fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_LEFT ||
            fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_RIGHT ||
            fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_TOP ||
            fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_VERTICAL ||
            fwWindowStyle.OperationType == FrameWork.enumWindowOperationType.TRIPLE_PANEL_HORIZONTAL)
        {
          return true;
        }
      }
      return false;
    }

    // get the overall width and height of the window
    private void GetWindowExtend(out double width, out double height)
    {
      // -1 marks an unknown extent; callers test for positive values.
      width = -1.0;
      height = -1.0;
      var fwWindow = (FwWindow)FwObject;
      // Overall width and height are taken only when positive, so a stored 0 stays at -1.
      if (fwWindow.OverallWidth > 0)
      {
        width = fwWindow.OverallWidth;
      }
      if (fwWindow.OverallHeight > 0)
      {
        height = fwWindow.OverallHeight;
      }

      // An opening profile, when present, replaces both overall values with its bounding box.
      // Example: overall 1200 by 0 first gives width 1200 and height -1; a profile spanning
      // (-600,0) to (600,1500) then gives 1200 by 1500.
      FrameWork.FwOpening fwOpening = fwWindow.Opening;
      if (fwOpening != null)
      {
        Aec.Geometry.Profile opProf = GetOpeningProfile();
        if (opProf != null)
        {
          opProf.Extent(out Point2d low, out Point2d high);
          width = Math.Abs(high.X - low.X);
          height = Math.Abs(high.Y - low.Y);
        }
      }
    }


    /// <summary>
    /// Decides whether an imported window is flipped: with ATF, by the panel operation type
    /// property; otherwise by the operation type of the style's single panel.
    /// </summary>
    protected override bool HasToBeFlipped()
    {
      if (UseATF)
      {
        // A missing style yields a null string, which matches neither value, so the result is
        // false.
        string operationAttribute = ATFCacheNode.Style?.GetSpecialAttrValueOrDefault<string>("IfcWindowPanelProperties", "OperationType", string.Empty);
        if (operationAttribute == "SideHungRightHand" ||
            operationAttribute == "TiltAndTurnRightHand")
        {
          return true;
        }
      }
      else
      {
        var fwWindow = (FwWindow)FwObject;
        if (fwWindow.Style == null)
        {
          return false;
        }

        if (fwWindow.Style is FrameWork.FwStyleNull)
        {
          return false;
        }

        FrameWork.FwWindowStyle fwWindowStyle = fwWindow.Style as FrameWork.FwWindowStyle;

        // get first panel of ifcwindow:standard
        IList<FrameWork.FwWindowPanel> windowPanels = fwWindowStyle.WindowPanels;

        // Only a style with exactly one panel can cause a flip: an empty list returns false here,
        // and styles with two or more panels fall through to false.
        if (windowPanels.Count == 0)
        {
          return false;
        }

        FrameWork.FwWindowPanel winPanel = windowPanels[0];

        if (windowPanels.Count == 1)
        {
          switch (winPanel.OperationType)
          {
            case FrameWork.enumWindowPanelOperationType.SIDE_HUNG_RIGHT_HAND:
              return true;
            case FrameWork.enumWindowPanelOperationType.TILT_AND_TURN_RIGHT_HAND:
              return true;
          }
        }
      }
      return false;
    }

    private bool IsAnchoredOnCurtainWall()
    {
      // A window without a container is treated as anchored on a curtain wall.
      return Container == null;
    }

    /// <summary>
    /// Builds an export cache entry holding a representation map whose body is streamed at this
    /// window's placement; the map's own origin is the identity, matching the identity mapping
    /// Export applies.
    /// </summary>
    public ICacheable CreateCachedObjectForExport(IKey key)
    {
      FrameWork.FwCoordinate placement = null;
      if (IsAnchoredOnCurtainWall())
      {
        // When anchoring happens to a curtainwall (i.e. AecObject->ParentEntityId points outside of transientManager), then
        // we can not use the placement of the FwObject, because the transformation, which exists to bring the object from its
        // origin into the relativePlacement (hosted in ObjectWrapper) can not be used - because its absolutePlacement is
        // something completly different after anchoring to curtainwall.
        Matrix3d tansform = Matrix3d.Identity;
        Matrix3d parentTransform = Matrix3d.Identity;
        // Without a placement both the relative and the parent transform stay at identity.
        if (FwObject.Placement != null)
        {
          tansform = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);
          if (FwObject.Placement.PlacementRelTo != null)
          {
            parentTransform = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.PlacementRelTo.RelativePlacement);
          }
        }
        // transform = inv(m_transformation) · parent · relative: it removes the wrapper
        // transformation from the placement chain, since after anchoring to a curtain wall the
        // absolute placement no longer matches it.
        Matrix3d transform = m_transformation.Inverse();
        transform = transform.PostMultiplyBy(parentTransform.PostMultiplyBy(tansform));

        placement = OpUtils.AcadCoord3dToFwCoord(transform.CoordinateSystem3d);
      }
      else
      {
        // For hosted windows the world matrix from GetPosition is used directly.
        Matrix3d matrix = GetPosition();
        placement = OpUtils.AcadCoord3dToFwCoord(matrix.CoordinateSystem3d);
      }

      // The body is streamed for the configured display representation set at the chosen
      // placement.
      IList<FrameWork.FwGeometry> geometryList = Customized.CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, placement);

      // An empty geometry list is raised as a framework exception, which Export reports through
      // its FwException handler.
      if (geometryList.Count == 0)
      {
        string msg = string.Format(res.AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
        throw new Ifc.FrameWork.FwException(msg);
      }

      FwCoordinate originPlacement = new FwCoordinate(
        new FwPoint(0, 0, 0),
        new FwVector(1, 0, 0),
        new FwVector(0, 1, 0),
        new FwVector(0, 0, 1));

      FwRepresentation reprentation = new FwRepresentation("Body")
      {
        GeometryList = geometryList
      };

      FrameWork.FwRepresentationMap repMap = new FrameWork.FwRepresentationMap(originPlacement, reprentation);

      ICacheable entry = new OpCachedWindowExport(key, repMap);
      return entry;
    }

    /// <summary>
    /// Import cache factory: each call creates a new drawing style through CreateACADWindowStyle
    /// and wraps its id with the key.
    /// </summary>
    public ICacheable CreateCachedObjectForImport(IKey key)
    {
      ObjectId windowStyleId = CreateACADWindowStyle();

      ICacheable entry = new OpWindowStyleCacheImport(key, windowStyleId);
      return entry;
    }
    
    // - The method 'validateStyle' is called from 'FwElement::generateObjectStyle (called in FwObject::generate)
    // - Shall check if there exists a style that is equal/similar to the style in 'fwStyle','
    public override ObjectId validateStyleATF()
    {
      // ATF style validation: 0 stands for a node without a style.
      ulong stepID = ATFCacheNode.Style != null ? ATFCacheNode.Style.StepId : 0;

      string windowStyleName = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, WINDOWDICTIONARYKEY);
      // Returns a similar existing style if found, along with the name to use; that name is stored
      // back as the node's unique name and copied into the framework style.
      var (windowStyleId, name, lastName) = OpStyleUtils.GetSimilarStyleOrUniqueStyleName(windowStyleName, stepID, WINDOWDICTIONARYKEY, kCounterType.OpWindowStyle, this);
      OpStyleUtils.StoreNewUniqueStyleName(ATFCacheNode, WINDOWDICTIONARYKEY, name);
      if (FwObject.Style != null)
      {
          FwObject.Style.Name = name;
      }
      
      return windowStyleId;
    }
    /// <summary>
    /// Framework style validation: non-window styles are logged as errors and give ObjectId.Null;
    /// otherwise the name is made valid and a matching style is searched for.
    /// </summary>
    public override ObjectId validateStyle(FwStyleBase style)
    {
      if (style is not FwWindowStyle)
      {
        OpLogger.LogAppError(this, "Wrong style passed into Validator");
        return ObjectId.Null;
      }

      var theStyle = style as FwWindowStyle;

      var fwObject = FwObject as FwWindow;
      // get the ACA valid name

      string tStyleName;
      // A named style gets a name converted to a valid drawing name; an unnamed one gets a
      // counter-based name.
      if (!String.IsNullOrEmpty(style.Name))
      {
        tStyleName = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), style.Name);
      }
      else
      {
        tStyleName = OpStaticCounters.GetIncrementedName(kCounterType.OpWindowStyle);
        style.Name = tStyleName;
      }

      style.Name = tStyleName;

      ObjectId styleId = ObjectId.Null;

      // In UseFirstStyle mode only an exact name match in the dictionary counts; otherwise
      // SimilarStyle compares fingerprints.
      if (OpValidator.GetInstance().UseFirstStyle)
      {
        styleId = OpStyleUtils.GetStyleFromDictionaryIfExists(theStyle.Name, WINDOWDICTIONARYKEY);
      }
      else
      {
        styleId = SimilarStyle(theStyle);
      }

      return styleId;
    }
    /// <summary>
    /// Looks for an existing style equivalent to the given one by fingerprint; if a style with the
    /// same name differs, the framework style is renamed to a free name so a new style can be
    /// created.
    /// </summary>
    private ObjectId SimilarStyle(FwWindowStyle style)
    {
      Database acDb = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = acDb.TransactionManager;
      ObjectId styleId = ObjectId.Null;
      using (Transaction tr = tm.StartTransaction())
      {
        DBDictionary nameDictMain = (DBDictionary)tm.GetObject(acDb.NamedObjectsDictionaryId, OpenMode.ForRead, false);
        // When the window style dictionary does not exist, nothing is searched and ObjectId.Null
        // is returned, leaving the remembered name unchanged.
        if (nameDictMain.Contains("AEC_WINDOW_STYLES"))
        {
          DBDictionary windowDict = (DBDictionary)tm.GetObject(nameDictMain.GetAt("AEC_WINDOW_STYLES"), OpenMode.ForRead, false);
          if (windowDict.Count == 0)
          {
            ObjectId stdStyle = DictionaryRoofSlabStyle.GetStandardStyle(acDb);
          }

          // in the case of a new style which is similar to the just last created one, generate a fingerprint
          if (!string.IsNullOrEmpty(m_sLastCreatedStyle) && windowDict.Contains(m_sLastCreatedStyle))
          {
            // The style chosen as new by the previous call may exist by now, so its fingerprint is
            // refreshed and later comparisons can match it.
            OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(windowDict.GetAt(m_sLastCreatedStyle), this);
          }

          // The name is already taken: the existing style's fingerprint is refreshed and compared
          // with one generated from the framework style, looking for any style of the same class
          // with a matching fingerprint.
          if (windowDict.Contains(style.Name))
          {
            WindowStyle dictStyle = (WindowStyle)tm.GetObject(windowDict.GetAt(style.Name), OpenMode.ForRead);

            // The style name is already used in the style dictionary, now check for style characteristics
            // also update the styles fingerprint in the fingerprint dictionary
            OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(windowDict.GetAt(style.Name), this);
            OpStyleFingerprintBase fingerprint = OpFingerprintStyleController.GetInstance().GenerateStyleFingerPrint(style, this);
            if (fingerprint != null)
            {
              styleId = OpFingerprintStyleController.GetInstance().MatchingFingerPrintStyle(fingerprint, dictStyle.GetRXClass().Name);
              // No match found: the name is incremented until the dictionary no longer contains
              // it, and that name is remembered for the next call.
              if (!OpUtils.IsValidObjectId(styleId))
              {
                // If there is no suitable style found in the drawing, generate a new one
                // change the window name, until it does not exists in the style dictionary
                do
                {
                  style.Name = OpUtils.GetIncrementedName(style.Name);
                } while (windowDict.Contains(style.Name));

                // store the newly created style name therefore the fingerprint can be generated for it, when it is used the next time
                m_sLastCreatedStyle = style.Name;
              }
              else
              {
                // A match means no new style is created, so nothing is remembered.
                m_sLastCreatedStyle = string.Empty;
              }
            }
          }
          else
          {
            // The name is free, so the style will be created under it and its name is remembered
            // for the next call.
            m_sLastCreatedStyle = style.Name;
          }
        }

        tr.Commit();
      }
      return styleId;
    }

    /// <summary>
    /// Builds a window style fingerprint from the ATF cache node's style, using 0, 0.0 or false for
    /// missing values, plus fingerprints of the style's property sets.
    /// </summary>
    public OpStyleFingerprintBase GenerateFingerPrintATF()
    {
      WindowType windowType = OpWindowUtils.DetermineAcadWindowType(ATFCacheNode.Style);

      double glassThickness = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "GlassThickness", 0.0);
      // A null style gives 0.0 through the null-conditional and coalescing operators.
      double frameDepth = ATFCacheNode.Style?.GetSpecialAttrValueOrDefault<double>("IfcWindowLiningProperties", "LiningDepth", 0.0) ?? 0.0;
      double frameWidth = ATFCacheNode.Style?.GetSpecialAttrValueOrDefault<double>("IfcWindowLiningProperties", "LiningThickness", 0.0) ?? 0.0;
      bool adjustToWallWidth = AecIfcCacheUtils.GetADTPropValueOrDefault<bool>(ATFCacheNode.Style, "AdjustToWallWidth", false);
      double stopSashDepth = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "SashDepth", 0.0);
      double stopSashWidth = AecIfcCacheUtils.GetADTPropValueOrDefault<double>(ATFCacheNode.Style, "SashWidth", 0.0);

      OpWindowStyleFingerprint styleFingerprint = GenerateWindowFingerPrint(
        OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, WINDOWDICTIONARYKEY),
        windowType,
        glassThickness,
        frameDepth,
        frameWidth,
        adjustToWallWidth,
        stopSashDepth,
        stopSashWidth);

      // Each converted property set contributes its own fingerprint, so property data take part in
      // the match as well.
      IList<OpPropertySet> fwPsets = OpPropertySetUtils.ConvertPSet(ATFCacheNode.Style, true);
      foreach (OpPropertySet pset in fwPsets)
      {
        OpPSetFingerPrint fingerPrintPset = pset.FingerPrint;
        styleFingerprint.PropertSetFingerprint.Add(fingerPrintPset);
      }

      return styleFingerprint;
    }
    /// <summary>
    /// Framework-style fingerprint: non-window styles give null; frame sizes are 0 when the style
    /// has no frame, and each property set entry adds a property set fingerprint.
    /// </summary>
    public OpStyleFingerprintBase GenerateFingerPrint(FrameWork.FwStyleBase fwstyle)
    {
      if (fwstyle is not FwWindowStyle)
        return null;

      var style = fwstyle as FwWindowStyle;

      WindowType windowType = OpWindowUtils.DetermineAcadWindowType(ref style);

      OpWindowStyleFingerprint styleFingerprint = GenerateWindowFingerPrint(
        fwstyle.Name,
        windowType,
        style.GlassThickness,
        style.WindowFrame != null ? style.WindowFrame.Depth : 0,
        style.WindowFrame != null ? style.WindowFrame.Width : 0,
        style.AdjustToWallWidth,
        style.SashDepth,
        style.SashWidth);

      if (style.PropertySets != null)
      {
        foreach (KeyValuePair<string, IList<FrameWork.FwProperty>> kvPair in style.PropertySets.PropertyDictionary)
        {
          OpPSetFingerPrint psetFingerPrint = new OpPSetFingerPrint(kvPair.Key, kvPair.Value);
          styleFingerprint.PropertSetFingerprint.Add(psetFingerPrint);
        }
      }

      return styleFingerprint;
    }
    /// <summary>
    /// Fills the common fingerprint fields; the rectangular flag comes from this window's current
    /// opening profile, not from the style.
    /// </summary>
    private OpWindowStyleFingerprint GenerateWindowFingerPrint(
        string name,
        WindowType windowType,
        double glassThickness,
        double frameDepth,
        double frameWidth,
        bool adjustToWallWidth,
        double stopDepth,
        double stopWidth)
    {
      OpWindowStyleFingerprint fingerPrint = new OpWindowStyleFingerprint(name);
      fingerPrint.WindowType = windowType;
      fingerPrint.GlassThickness = glassThickness;
      fingerPrint.FrameDepth = frameDepth;
      fingerPrint.FrameWidth = frameWidth;
      fingerPrint.AdjustToWallWidth = adjustToWallWidth;
      fingerPrint.StopSashDepth = stopDepth;
      fingerPrint.StopSashWidth = stopWidth;

      Aec.Geometry.Profile profile = GetOpeningProfile();
      // Without an opening profile the fingerprint counts as not rectangular, whereas
      // CreateWindowStyleATF and CreateWindowStyleQUALENIX treat a missing profile as rectangular.
      if (profile == null)
      {
        fingerPrint.IsRectangular = false;
      }
      else
      {
        fingerPrint.IsRectangular = OpGeometryFactory.GetInstance().IsRectangularProfile(profile);
      }

      return fingerPrint;
    }
    /// <summary>
    /// Drawing-style fingerprint with the same fields, read from an existing WindowStyle; invalid
    /// ids give null, and the rectangular flag comes from the style's shape type.
    /// </summary>
    public OpStyleFingerprintBase GenerateFingerPrint(ObjectId objid)
    {
      if (!OpUtils.IsValidObjectId(objid))
        return null;

      OpWindowStyleFingerprint fingerPrint = null;

      Database acDb = objid.Database;
      TransactionManager tm = acDb.TransactionManager;
      using (Transaction tr = tm.StartTransaction())
      {
        WindowStyle windowStyle = (WindowStyle)tr.GetObject(objid, OpenMode.ForRead);
        if (windowStyle == null)
        {
          return null;
        }
        fingerPrint = new OpWindowStyleFingerprint(windowStyle.Name);
        fingerPrint.WindowType = windowStyle.WindowType;
        fingerPrint.FrameDepth = windowStyle.FrameDepth;
        fingerPrint.FrameWidth = windowStyle.FrameWidth;
        fingerPrint.AdjustToWallWidth = windowStyle.UseDepthOfWall;
        fingerPrint.GlassThickness = windowStyle.GlassThickness;
        fingerPrint.IsRectangular = (windowStyle.WindowShape == OpenShapeType.Rectangular);
        fingerPrint.StopSashDepth = windowStyle.SashDepth;
        fingerPrint.StopSashWidth = windowStyle.SashWidth;

        // Property sets attached to the style are fingerprinted by their definitions so they can
        // be compared with those from the framework style.
        ObjectIdCollection psetIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(windowStyle);

        foreach (ObjectId psetId in psetIds)
        {
          Autodesk.Aec.PropertyData.DatabaseServices.PropertySet pset = tm.GetObject(psetId, OpenMode.ForRead) as Autodesk.Aec.PropertyData.DatabaseServices.PropertySet;

          OpPSetFingerPrint psetFingerPrint = new OpPSetFingerPrint(pset.PropertySetDefinition);
          fingerPrint.PropertSetFingerprint.Add(psetFingerPrint);
        }

        tr.Commit();
      }

      return fingerPrint;
    }

    // set the additional window style attributes from the property set data
    public static void setWindowStyleAttribute(ObjectId idPPsetDef, DictionaryRecord dictRec, Ifc.FrameWork.FwWindowStyle fwWindowStyle)
    {
      // Copies construction type, ParameterTakesPrecedence and Sizeable from property data into
      // the framework style; any null input or an invalid definition id makes it return without
      // changes.
      if (dictRec == null)
        return;

      if (!OpUtils.IsValidObjectId(idPPsetDef))
        return;

      Database db = dictRec.Database;
      if (db == null)
      {
        return;
      }

      if (fwWindowStyle == null)
      {
        return;
      }

      object propertyData;

      // Matching is case-insensitive: "wood" gives WOOD, and any other string gives NOTDEFINED.
      propertyData = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType);
      if (propertyData != null)
      {
        // for some reason this function can be called
        // with object storing a double
        string data = propertyData as string;
        // The property can hold a non-string value; then the cast yields null and the construction
        // type is left unchanged.
        if (data != null)
        {
          if (string.Compare(data, "ALUMINIUM", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.ALUMINIUM;
          }
          else if (string.Compare(data, "ALUMINIUM_WOOD", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.ALUMINIUM_WOOD;
          }
          else if (string.Compare(data, "HIGH_GRADE_STEEL", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.HIGH_GRADE_STEEL;
          }
          else if (string.Compare(data, "PLASTIC", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.PLASTIC;
          }
          else if (string.Compare(data, "STEEL", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.STEEL;
          }
          else if (string.Compare(data, "OTHER_CONSTRUCTION", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.OTHER_CONSTRUCTION;
          }
          else if (string.Compare(data, "WOOD", StringComparison.OrdinalIgnoreCase) == 0)
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.WOOD;
          }
          else
          {
            fwWindowStyle.ConstructionType = Ifc.FrameWork.enumWindowConstructionType.NOTDEFINED;
          }
        }
      }

      // A missing flag property sets the value to false rather than leaving it unchanged.
      propertyData = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_typePropDefParameterTakesPrecedence);
      bool bData = false;
      if (propertyData != null)
      {
        bData = (bool)propertyData;
      }
      fwWindowStyle.ParameterTakesPrecedence = bData;

      propertyData = OpPropertySetUtils.GetPropertyData(db, dictRec, idPPsetDef, s_typePropDefSizeable);
      bData = false;
      if (propertyData != null)
      {
        bData = (bool)propertyData;
      }
      fwWindowStyle.Sizeable = bData;
    }

    /// <summary>
    /// Reads window-specific values for window styles and then hands the style to the base class;
    /// the guards return early, so the base class is also skipped on invalid input.
    /// </summary>
    protected override void setStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, Ifc.FrameWork.FwStyleBase fwStyle)
    {
      if (dictRec == null)
        return;

      if (!OpUtils.IsValidObjectId(idPPsetDef))
        return;

      Database db = dictRec.Database;
      if (db == null)
      {
        return;
      }

      if (fwStyle == null)
      {
        return;
      }

      var fwWindowStyle = fwStyle as FwWindowStyle;
      if (fwWindowStyle != null)
      {
        setWindowStyleAttribute(idPPsetDef, dictRec, fwWindowStyle);
      }
      base.setStyleAttributes(idPPsetDef, dictRec, fwStyle);
    }

    /// <summary>
    /// Writes the framework style's window values into property data, the reverse of
    /// setWindowStyleAttribute, before calling the base class; invalid input skips both.
    /// </summary>
    protected override void getStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, Ifc.FrameWork.FwStyleBase fwStyle)
    {
      if (dictRec == null)
        return;

      if (!OpUtils.IsValidObjectId(idPPsetDef))
        return;

      Database db = dictRec.Database;
      if (db == null)
      {
        return;
      }

      if (fwStyle == null)
      {
        return;
      }

      var fwWindowStyle = fwStyle as FwWindowStyle;
      if (fwWindowStyle != null)
      {
        // Each enum value is written under the same string that setWindowStyleAttribute accepts,
        // and values outside the list are written as "NOTDEFINED", so the value reads back
        // unchanged.
        switch (fwWindowStyle.ConstructionType)
        {
          case Ifc.FrameWork.enumWindowConstructionType.ALUMINIUM:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "ALUMINIUM");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.ALUMINIUM_WOOD:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "ALUMINIUM_WOOD");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.HIGH_GRADE_STEEL:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "HIGH_GRADE_STEEL");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.PLASTIC:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "PLASTIC");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.STEEL:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "STEEL");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.OTHER_CONSTRUCTION:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "OTHER_CONSTRUCTION");
            break;
          case Ifc.FrameWork.enumWindowConstructionType.WOOD:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "WOOD");
            break;
          default:
            OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefConstructionType, "NOTDEFINED");
            break;
        }
        // Both flags are written as they are, so reading them back restores them exactly.
        OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefParameterTakesPrecedence, fwWindowStyle.ParameterTakesPrecedence);
        OpPropertySetUtils.SetPropertyData(db, dictRec, idPPsetDef, s_typePropDefSizeable, fwWindowStyle.Sizeable);
      }
      // The base class runs after the window-specific values for window styles, and on its own for
      // other styles.
      base.getStyleAttributes(idPPsetDef, dictRec, fwStyle);
    }
  }
}
