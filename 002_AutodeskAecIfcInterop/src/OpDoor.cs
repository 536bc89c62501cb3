/*
 * Translates architectural door entities between the drawing database and IFC door objects, in
 * both directions. Export reads a door and gives it a provisional placement. It then gets the
 * tessellated body from the export cache, or builds it directly when a display override exists,
 * and wraps it as mapped geometry. Next it picks an IFC door style by swing and flip, and adds
 * attributes, property sets, layer and a final placement relative to the container. Import
 * retrieves the IFC door, resolves or clones a door style and appends a new door to model space;
 * the custom block, flipping, attribute, property and layer steps then all work through the
 * AcadObjectId this sets. Style helpers map door types to IFC panel layouts and compare styles by
 * fingerprint, and every instance shares one static name that tracks the last style reserved.
 */
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System;
using System.Collections.Generic;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Arch.DatabaseServices;

using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Ifc.Common;
using System.Linq;

using static Autodesk.Aec.Ifc.Interop.Controllers.OpDefaultStateController;

using ACAD = Autodesk.Aec.Arch.DatabaseServices;
using DictionaryRecord = Autodesk.Aec.DatabaseServices.DictionaryRecord;
using ProfileDefinition = Autodesk.Aec.DatabaseServices.ProfileDefinition;
using DictionaryProfileDefinition = Autodesk.Aec.DatabaseServices.DictionaryProfileDefinition;
using MaterialDefinition = Autodesk.Aec.DatabaseServices.MaterialDefinition;


namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Implements the cache factory, style factory, validation and fingerprint interfaces. The
    /// cache managers, the style controller and the fingerprint controller are each handed this
    /// instance, so they can reach CreateCachedObjectForExport, CreateCachedObjectForImport,
    /// CreateFwStyle, CreateAcadStyle, validateStyle and the GenerateFingerPrint overloads.
    /// </summary>
    class OpDoor : OpOpeningBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter, ICacheableExportFactory, ICacheableFactory, ICacheableImportFactory, IStyleFingerprintAdapter
    {
        /// <summary>
        /// Static, so every OpDoor instance shares it. SimilarStyle sets it to the name reserved
        /// for a new style, or to an empty string when an existing style matched. On the next
        /// SimilarStyle call, if the door style dictionary now holds that name, the fingerprint of
        /// the stored style is refreshed before any comparison.
        /// </summary>
        static string m_sLastCreatedStyle = null;

        /// <summary>
        /// Property set names. The first is the instance-level set passed to ExportAttributes and
        /// ImportAttributes. The second is the style-level set passed to ExportStyleAttributes and
        /// ImportStyleAttributes.
        /// </summary>
        public static readonly string s_propIfcDoor = "IfcDoor";
        public static readonly string s_propIfcDoorStyle = "IfcDoorStyle";

        /// <summary>
        /// Property names inside the style property set. setDoorStyleAttribute reads them into an
        /// FwDoorStyle, and getStyleAttributes writes them from one.
        /// </summary>
        public static readonly string s_typePropDefConstructionType = "ConstructionType";
        public static readonly string s_typePropDefParameterTakesPrecedence = "ParameterTakesPrecedence";
        public static readonly string s_typePropDefSizeable = "Sizeable";

        /// <summary>
        /// Display component names. GetMaterialInformation maps them, in this order, to component
        /// ids 1 to 5, and Panel is reported as the dominant component.
        /// </summary>
        static string ComponentNameFrame = "Frame";
        static string ComponentNameStop = "Stop";
        static string ComponentNamePanel = "Panel";
        static string ComponentNameGlass = "Glass";
        static string ComponentNameMuntins = "Muntins";

        /// <summary>
        /// Key of the door style dictionary in the named-objects dictionary. SimilarStyle uses it
        /// for its lookup, and it is handed to the unique-name helpers for ATF nodes.
        /// </summary>
        readonly string DOORDICTIONARYKEY = "AEC_DOOR_STYLES";

        #region "AddOn Members Controlling & Helpers"

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcDoor;
        }

        protected override string IfcTypeAttributePPSetString()
        {
            return s_propIfcDoorStyle;
        }

        /// <summary>
        /// Export-side constructor. The base receives the id and the transformation, and an FwDoor
        /// is created at once with the name and GUID read from the entity.
        /// </summary>
        public OpDoor(ObjectId id, Matrix3d transformation)
            :base(id, transformation)
        {
            string strName = base.GetNameFromAECObject(res.AecIfcInteropCommon.DOOR);
            string strGuid = GetGUIDFromAECObject();
            FwObject = new FwDoor(ref strGuid, ref strName);
        }

        /// <summary>
        /// Import-side constructor. No FwDoor is created here, yet Import relies on FwObject
        /// already being an FwDoor when it casts it and calls Retrieve.
        /// </summary>
        public OpDoor(FwProductBase obj)
            :base(obj)
        { }

        /// <summary>
        /// Builds the IFC door for the entity at AcadObjectId, returning at once if the controller
        /// was stopped. Placement is handled in two stages: a provisional one from GetPosition
        /// before the geometry is fetched, then, only if FwObject had no placement on entry, a
        /// final one relative to the container once styles and properties are done.
        /// </summary>
        public override void Export(bool generateFwObject)
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Snapshot of the logger's warning count. The finally block compares against it and
            // appends one summary warning naming this door whenever any step logged a warning,
            // even when an exception was caught.
            int uMessageStackWarningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                FwObject.Description = GetDescriptionFromAECObject();
                FwObject.ObjectType = GetIfcObjectTypeFromAECObject();
                // Captured before the provisional placement below is assigned, so it still tells
                // later code whether a placement already existed. Only when it was false is the
                // placement replaced at the end.
                bool hasPlacement = (FwObject.Placement != null);

                // An entity that is not a door yields null here, and the first member access on it
                // throws. The general catch then logs that as a system exception for this
                // ObjectId.
                Autodesk.Aec.Arch.DatabaseServices.Door theDoor = AcadObjectId.GetObject(OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.Door;

                Matrix3d doorEcs = theDoor.GeoEcs;
                FwCoordinate placementCoord;
                {
                    // The provisional placement is copied component by component from the full
                    // door transform, and its origin and three axes go into a new FwPlacement.
                    Matrix3d fullDoorTransform = GetPosition();
                    FwPoint origin = new FwPoint(fullDoorTransform.CoordinateSystem3d.Origin.X, fullDoorTransform.CoordinateSystem3d.Origin.Y, fullDoorTransform.CoordinateSystem3d.Origin.Z);
                    FwVector vx = new FwVector(fullDoorTransform.CoordinateSystem3d.Xaxis.X, fullDoorTransform.CoordinateSystem3d.Xaxis.Y, fullDoorTransform.CoordinateSystem3d.Xaxis.Z);
                    FwVector vy = new FwVector(fullDoorTransform.CoordinateSystem3d.Yaxis.X, fullDoorTransform.CoordinateSystem3d.Yaxis.Y, fullDoorTransform.CoordinateSystem3d.Yaxis.Z);
                    FwVector vz = new FwVector(fullDoorTransform.CoordinateSystem3d.Zaxis.X, fullDoorTransform.CoordinateSystem3d.Zaxis.Y, fullDoorTransform.CoordinateSystem3d.Zaxis.Z);
                    FwPlacement doorPlacement = new FwPlacement(ref origin, ref vx, ref vy, ref vz);
                    placementCoord = doorPlacement.RelativePlacement;
                    if (!hasPlacement)
                        FwObject.Placement = doorPlacement;
                }

                // The body representation holds a single mapped geometry that points at a
                // representation map. This lets doors whose cache lookups return the same entry
                // reuse one tessellated body.
                FwRepresentation tmpRepresentation = new FwRepresentation("Body");
                IList<FwGeometry> lFwGeometryList = new List<FwGeometry>();

                //Door style
                ICacheManager cacheManagerExportDoor = OpExportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpDoor>());
                bool isMirrored = IsMirrored();
                // Cache key for the tessellated body, built from the style id, rough width, rough
                // height, open percent and the mirror flag. The cache manager is asked with this
                // key unless the door has a display override.
                IKey exportDoorKey = new OpKeyStyleExportDoor(theDoor.StyleId, theDoor.RoughWidth, theDoor.RoughHeight, theDoor.OpenPercent, isMirrored);

                // In the follunig the code use CacheManagement to produce the "Tesselation" Data of a Door
                // Problem is that AEC Dev has a work in progress on its Display-Override tech. 
                // While creating these Display-Override, the CacheManagement tech is cofusing,
                // causing faulty Tesselation -> like for a Door.
                // Workaround:
                // Do NOT use CacheManagement as long a Display-Override exisits for a given Door.
                bool IsDoorOverriden = Autodesk.Aec.Ifc.Customized.CmOverride.hasDoorDisplayOverrideModel(AcadObjectId);
                
                ICacheable iExportDoor = null;

                // Both branches yield an ICacheable. The override branch calls the export factory
                // method directly, so the body is built for this door alone. The other branch
                // passes this instance as the factory to the cache manager.
                if (IsDoorOverriden)
                {
                    // if the door has a override then 
                    // do no use CacheManger -> just tesselate and store it
                    iExportDoor = CreateCachedObjectForExport(exportDoorKey);
                }
                else
                {
                    // normale case -> use CacheManger
                     iExportDoor = cacheManagerExportDoor.GetCachedObject(exportDoorKey, this);
                }
                
                // Any entry that is not an OpCachedDoorExport stops the export with an
                // FwException. Its catch logs an export error for this door but does not call
                // AbortOperation.
                if (!(iExportDoor is OpCachedDoorExport))
                    throw new FwException($"ObjectId: {AcadObjectId} - Invalid cache type '{iExportDoor.GetType().ToString()}' return by cache manager or instance.");

                OpCachedDoorExport goDoor = iExportDoor as OpCachedDoorExport;
                FwRepresentationMap representationMap = goDoor.GetValue() as FwRepresentationMap;
                // The map is placed at the origin with unit axes and unit scales. The body
                // therefore keeps exactly the coordinates stored in the representation map, and
                // only the door's own placement positions it.
                FwPoint mappedOrigin = new FwPoint(0, 0, 0);
                FwMappedGeometry mappedGeometry = new FwMappedGeometry(representationMap, mappedOrigin);
                mappedGeometry.Scale1 = 1.0;
                mappedGeometry.Scale2 = 1.0;
                mappedGeometry.Scale3 = 1.0;
                mappedGeometry.Axis1 = new FwVector(1, 0, 0);
                mappedGeometry.Axis2 = new FwVector(0, 1, 0);
                mappedGeometry.Axis3 = new FwVector(0, 0, 1);
                mappedGeometry.Axis1.VectorType = enumVectorType.Array;
                mappedGeometry.Axis2.VectorType = enumVectorType.Array;
                mappedGeometry.Axis3.VectorType = enumVectorType.Array;

                lFwGeometryList.Add(mappedGeometry);

                tmpRepresentation.GeometryList = lFwGeometryList;

                // To be able to store many other informations we need a collection object and so we use a List.
                List<FwRepresentation> lstLRepresentation = new List<FwRepresentation>();
                lstLRepresentation.Add(tmpRepresentation);

                // The object that we will finaly export is FwObject of type FwDoor
                // and so we call its GeoRep method to Set it with the lstLRepresentation
                FwObject.GeoRep = lstLRepresentation;

                // The cast is used below for the container, dimensions and open percent. With a
                // null Container the door gets no container, which is also the condition
                // IsAnchoredOnCurtainWall tests.
                FwDoor doorObject = FwObject as FwDoor;

                // Here the Door gets its FwContainer
                // which is actualy the ExportOp from its container
                if (Container != null)
                    doorObject.Container = Container.FwObject as FwSpatialElementBase;

                {
                    // Rough width and height are exported as the overall dimensions. On import,
                    // CreateDoor checks these same values against the style frame width before
                    // accepting them.
                    doorObject.OverallWidth = theDoor.RoughWidth;
                    doorObject.OverallHeight = theDoor.RoughHeight;
                    // A negative open percent is not exported, so the FwDoor keeps its own value.
                    // On import, CreateDoor likewise skips a negative value.
                    if (theDoor.OpenPercent >= 0)
                        doorObject.OpenPercent = theDoor.OpenPercent;

                    ObjectId styleId = theDoor.StyleId;
                    DoorStyle doorStyle = styleId.GetObject(OpenMode.ForRead) as DoorStyle;
                    ACAD.DoorType itype = doorStyle.DoorType;
                    // Only these three types count as folding for the style controllers, even
                    // though types such as Bifold and Accordion map to folding panels in
                    // CreateFwStyle.
                    bool bIsDoorTypeFolding = itype == ACAD.DoorType.ThreePanelFolding
                                            || itype == ACAD.DoorType.TwoPanelFolding
                                            || itype == ACAD.DoorType.FoldingToLeft
                                            ;

                    bool dooHasSwingToLeft = IsSwingToLeft();
                    bool hasToBeFlipped = IsFlipZ();

                    // The two flags pick one of four controllers by name: a left-swinging door
                    // that must be flipped uses SWINGTOLEFTFLIPZ, and a right-swinging unflipped
                    // one uses SWINGTORIGHT. Each controller receives the style id, this instance
                    // and the folding flag.
                    FwStyleBase IFCDoorStyle;
                    if (hasToBeFlipped)
                    {
                        if (dooHasSwingToLeft)
                            IFCDoorStyle = OpStyleController.GetController("SWINGTOLEFTFLIPZ").GetFwStyle(theDoor.StyleId, this, bIsDoorTypeFolding);
                        else
                            IFCDoorStyle = OpStyleController.GetController("SWINGTORIGHTFLIPZ").GetFwStyle(theDoor.StyleId, this, bIsDoorTypeFolding);
                    }
                    else
                    {
                        if (dooHasSwingToLeft)
                            IFCDoorStyle = OpStyleController.GetController("SWINGTOLEFT").GetFwStyle(theDoor.StyleId, this, bIsDoorTypeFolding);
                        else
                            IFCDoorStyle = OpStyleController.GetController("SWINGTORIGHT").GetFwStyle(theDoor.StyleId, this, bIsDoorTypeFolding);
                    }

                    // Mirrored doors do not add their body map to the style. Unmirrored doors
                    // attach the shared representation map to the IFC style as well as referencing
                    // it through the mapped geometry.
                    if (!isMirrored)
                    {
                        IFCDoorStyle.AddRepresentationMap(representationMap);
                    }

                    FwObject.Style = IFCDoorStyle;
                }

                // Attributes, property sets and layer are exported only after the style has been
                // set on FwObject.
                ExportAttributes(s_propIfcDoor, theDoor, FwObject);

                OpPropertySetsExporter op2 = new OpPropertySetsExporter(theDoor, FwObject);
                op2.Export();

                FwObject.Layer = OpLayerController.GetInstance().GetFwLayer(theDoor.LayerId, this);

                // Final placement. The provisional coordinate goes into a row-major 4x4 matrix
                // whose columns are XDir, YDir, ZDir and Location, which is premultiplied by
                // m_transformation and placed relative to the container's FwObject (null without a
                // container). With unit axes, location (1,0,0) and a pure translation by (10,0,0),
                // the final location is (11,0,0).
                if (!hasPlacement)
                {
                    FwCoordinate c = FwObject.Placement.RelativePlacement;
                    double[] m = new double[16] { c.XDir.X, c.YDir.X, c.ZDir.X, c.Location.X, c.XDir.Y, c.YDir.Y, c.ZDir.Y, c.Location.Y, c.XDir.Z, c.YDir.Z, c.ZDir.Z, c.Location.Z, 0, 0, 0, 1 };
                    Matrix3d doorMatrix = new Matrix3d(m);
                    doorMatrix = m_transformation * doorMatrix;
                    FwCoordinate thefinalPlacemment = OpUtils.AcadCoord3dToFwCoord(doorMatrix.CoordinateSystem3d);
                    FwPoint l = thefinalPlacemment.Location;
                    FwVector vx = thefinalPlacemment.XDir;
                    FwVector vy = thefinalPlacemment.YDir;
                    FwVector vz = thefinalPlacemment.ZDir;
                    FwProductBase c1 = (Container != null) ? Container.FwObject as FwProductBase : null;
                    FwPlacement finalPlacement = new FwPlacement(ref l, ref vx, ref vy, ref vz, ref c1);
                    FwObject.Placement = finalPlacement;
                }

                FwObject.ObjectPresentation = GetPresentation();

                // Generate is called only when requested; otherwise the object is filled but not
                // generated.
                if (generateFwObject)
                    FwObject.Generate();
            }
            catch (System.IO.IOException ioe)
            {
                // IO, out-of-memory and external exceptions call AbortOperation with an Error
                // state and a matching substate. The FwException and general catches below only
                // log an error naming the door's ObjectId.
                OpLogger.LogAppException(this, ioe);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException oom)
            {
                OpLogger.LogAppException(this, oom);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ee)
            {
                OpLogger.LogAppException(this, ee);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException e)
            {
                OpLogger.LogAppException(this, e);
                // This message names the door's ObjectId. The general catch below builds a similar
                // message from the system-exception format.
                string strexception = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, nameof(OpDoor), AcadObjectId);
                strexception += Environment.NewLine;
                OpLogger.LogAppError(this, strexception);
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(this, ex);
                string strSystemException = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, nameof(OpDoor), AcadObjectId);
                strSystemException += Environment.NewLine;
                OpLogger.LogAppError(this, strSystemException);
            }
            finally
            {
                if(uMessageStackWarningCount != AppLogger.GetMessageStackWarningCount())
                {
                    string strWarning = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, nameof(OpDoor), AcadObjectId);
                    strWarning += Environment.NewLine;
                    OpLogger.LogAppWarning(this, strWarning);
                }
            }
        }

        /// <summary>
        /// The order of steps matters. Retrieve fills the FwDoor before validation reads it, and
        /// the style must exist before CreateDoor reads its frame width. CreateDoor sets
        /// AcadObjectId, which the custom block, attribute, property and layer steps then open.
        /// Error handling follows Export but reports the IFC line number instead of an ObjectId.
        /// </summary>
        public override void Import()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            int uMessageStackWarningCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                //Door object
                FwDoor door = FwObject as FwDoor;
                door.Retrieve();

                //Validations
                //from the main validator: type, aec object, and layer
                PreImportValidation();

                //Ecs
                Matrix3d doorEcs = GetImportPlacement();

                //Style
                ObjectId doorStyleId = CreateDoorStyle();

                //Door attributes
                double overallWidth = 0.0;
                double overallHeight = 0.0;
                double openPercent = 0.0;
                double doorPanelWidth = 0.0;
                ulong ncadhandle = 0;
                // Both sources give the same four values. In the ATF branch, a missing width or
                // height defaults to 0, which CreateDoor rejects with an FwException unless the
                // style frame width is negative. A missing open percent defaults to -1, so the
                // door's own value is kept. The step id or line number appears only in
                // CreateDoor's error messages.
                if (UseATF)
                {
                    overallWidth = ATFCacheNode.GetAttributeValueOrDefault<double>("OverallWidth", 0);
                    overallHeight = ATFCacheNode.GetAttributeValueOrDefault<double>("OverallHeight", 0);
                    openPercent = ATFCacheNode.GetADTPropValueOrDefault<double>("OpenPercent", -1);
                    ncadhandle = ATFCacheNode.StepId;
                }
                else
                {
                    overallWidth = door.OverallWidth;
                    overallHeight = door.OverallHeight;
                    openPercent = door.OpenPercent;
                    ncadhandle = door.GetOdIfcLineNumber();
                }

                // This is a fraction of the inner width, or -1 when unknown; CreateDoor ignores
                // -1.
                doorPanelWidth = GetDoorPanelWidth();

                //Creation of the door
                CreateDoor(overallWidth,
                            overallHeight,
                            openPercent,
                            doorPanelWidth,
                            ncadhandle,
                            doorEcs,
                            doorStyleId);

                //Custom block: body overrides and flipping
                bool hasToBeFlipped = HasToBeFlipped();
                // ATF nodes report their own body directly; otherwise a non-null body
                // representation counts. CreateCustomBlock builds the override block only from
                // this flag and handles flipping separately.
                bool hasBodyRep = UseATF ? ATFCacheNode.HasOwnBody() : door.BodyRepresentation != null;
                CreateCustomBlock(hasBodyRep, hasToBeFlipped, doorEcs);

                //Attributes
                Database acDB = HostApplicationServices.WorkingDatabase;
                TransactionManager acDBTransMan = acDB.TransactionManager;

                // Attributes need the new entity opened for write, so they run in their own
                // transaction after CreateDoor has committed.
                using (Transaction tr = acDBTransMan.StartTransaction())
                {
                    Entity item = AcadObjectId.GetObject(OpenMode.ForWrite) as Entity;
                    ImportAttributes(s_propIfcDoor, item, FwObject);
                    tr.Commit();
                }

                ImportProperties(FwObject, AcadObjectId);

                //Layer
                ImportLayer();

                //Presenter
                SetPresentation();
            }
            catch (System.IO.IOException ioe)
            {
                OpLogger.LogAppException(this, ioe);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException oom)
            {
                OpLogger.LogAppException(this, oom);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException ee)
            {
                OpLogger.LogAppException(this, ee);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException e)
            {
                OpLogger.LogAppException(this, e);
                string strexception = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_EXCEPTION, nameof(OpDoor), FwObject.GetOdIfcLineNumber());
                strexception += Environment.NewLine;
                OpLogger.LogAppError(this, strexception);
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(this, ex);
                string strSystemException = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, nameof(OpDoor), FwObject.GetOdIfcLineNumber());
                strSystemException += Environment.NewLine;
                OpLogger.LogAppError(this, strSystemException);
            }
            finally
            {
                if (uMessageStackWarningCount != AppLogger.GetMessageStackWarningCount())
                {
                    string strWarning = string.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_WARNING, nameof(OpDoor), FwObject.GetOdIfcLineNumber());
                    strWarning += Environment.NewLine;
                    OpLogger.LogAppWarning(this, strWarning);
                }
            }
        }

        /// <summary>
        /// Creates the door, appends it to model space in one transaction and stores its id in
        /// AcadObjectId. Width and height are checked against the style frame width before
        /// appending. A failed check throws FwException, and the transaction is disposed without a
        /// commit, so no door is added. With a frame width of 0.05, a width of 0.09 fails because
        /// it is not above 0.1, and a height of 0.04 fails because it is not above 0.05.
        /// </summary>
        private void CreateDoor(
                double overallWidth,
                double overallHeight,
                double openPercent,
                double doorPanelWidth,
                ulong stepID,
                Matrix3d doorEcs,
                ObjectId doorStyleId)
        {
            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;

            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                BlockTable bt = acDBTransMan.GetObject(acDB.BlockTableId, OpenMode.ForRead) as BlockTable;
                using (BlockTableRecord btr = acDBTransMan.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord)
                {
                    Autodesk.Aec.Arch.DatabaseServices.Door adskDoor = new Autodesk.Aec.Arch.DatabaseServices.Door();
                    adskDoor.SetToStandard(acDB);
                    adskDoor.SetDatabaseDefaults(acDB);

                    // A null style id keeps the style set by the database defaults and reads it
                    // back, so the frame width checks below still have a style to read.
                    if (doorStyleId != ObjectId.Null)
                        adskDoor.StyleId = doorStyleId;
                    else
                        doorStyleId = adskDoor.StyleId;

                    DoorStyle doorStyle = acDBTransMan.GetObject(doorStyleId, OpenMode.ForRead) as DoorStyle;

                    adskDoor.Description = GetImportDescription();

                    adskDoor.GeoEcs = doorEcs;

                    // check minmal values and adjust, 
                    // because we have exceptions on open
                    
                    if (overallWidth > (2 * doorStyle.FrameWidth))
                        adskDoor.Width = overallWidth;
                    else
                    {
                        string msg = $"The door (#{stepID}) width is smaller than twice of the frame width! The door will not be created!";
                        throw new FwException(msg);
                    }

                    if (overallHeight > doorStyle.FrameWidth)
                        adskDoor.Height = overallHeight;
                    else
                    {
                        string msg = $"The door (#{stepID}) height is smaller than the frame width! The door will not be created!";
                        throw new FwException(msg);
                    }

                    adskDoor.StoringRoughDimensions = true;

                    {
                        // Open percent is applied only when it is zero or more.
                        if (openPercent >= 0)
                            adskDoor.OpenPercent = openPercent;
                        // The panel fraction is the first IFC panel's share of the inner width,
                        // and the leaf takes the remainder: an inner width of 1.0 with a fraction
                        // of 0.4 gives a leaf of 0.6. CreateFwStyle writes the first panel of the
                        // folding types as one minus leaf over inner width, so that value comes
                        // back here. Values outside 0 to 1, including -1, are skipped.
                        if (doorPanelWidth >= 0 && doorPanelWidth <= 1.0 && (adskDoor.InnerWidth > 0))
                            adskDoor.LeafWidth = adskDoor.InnerWidth * (1.0 - doorPanelWidth);
                    }

                    Profile makerProf = GetOpeningProfile();

                    // Profile extents replace width and height only when they pass the same
                    // frame-width tests and the frame width is positive. Unlike the checks above,
                    // a failure here silently keeps the earlier values. Extents from (0,0) to
                    // (1.2,2.1) with a frame width of 0.05 give a width of 1.2 and a height of
                    // 2.1.
                    if(makerProf != null)
                    {
                        // Overwrite width and height with the profile bounding box,
                        // because FwPickedPoints is more safe and returns always
                        // meaningfull values. BUT on the otherhand, if the IFC file
                        // has wrong values for the profile, then the creeted doors
                        // may have a smaller dimensions.
                        Point2d mpMin;
                        Point2d mpMax;
                        makerProf.Extent(out mpMin, out mpMax);
                        
                        double width = Math.Abs(mpMax.X - mpMin.X);
                        double height = Math.Abs(mpMax.Y - mpMin.Y);
                        if (width > (2 * doorStyle.FrameWidth) && doorStyle.FrameWidth > 0)
                            adskDoor.Width = width;

                        if (height > doorStyle.FrameWidth && doorStyle.FrameWidth > 0)
                            adskDoor.Height = height;
                    }
                    
                    // From here on AcadObjectId refers to the new door, and every later import
                    // step opens it through this id.
                    AcadObjectId = btr.AppendEntity(adskDoor);
                    acDBTransMan.AddNewlyCreatedDBObject(adskDoor, true);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the first panel's width fraction from either source. It returns -1 when the ATF
        /// node has no style or no PanelWidth, or when the FwDoor style is missing, not an
        /// FwDoorStyle, or has no panels.
        /// </summary>
        private double GetDoorPanelWidth()
        {
            if (UseATF)
            {
                if (ATFCacheNode.Style != null)
                {
                    return ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcDoorPanelProperties", "PanelWidth", -1);
                }
            }
            else
            {
                FwDoorStyle doorStyle = FwObject.Style as FwDoorStyle;
                if (doorStyle != null && doorStyle.DoorPanels != null)
                {
                    IList<FwDoorPanel> lfwdoorpanels = doorStyle.DoorPanels;
                    if (lfwdoorpanels.Count > 0)
                        return lfwdoorpanels[0].Width;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs two independent steps, each in its own committed transaction. If the IFC door has
        /// its own body, a block built from it is attached as a display override and, when flipping
        /// is needed, mirrored inside the block. Then, when flipping is needed, the door entity
        /// itself is taken back to its local frame and re-placed with a reversed x axis.
        /// </summary>
        private void CreateCustomBlock(bool hasBodyRep, bool hasToBeFlipped, Matrix3d doorEcs)
        {
            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;

            if (hasBodyRep)
            {
                using (Transaction tr = acDBTransMan.StartTransaction())
                {
                    Autodesk.Aec.Arch.DatabaseServices.Door theDoor = AcadObjectId.GetObject(OpenMode.ForWrite) as Autodesk.Aec.Arch.DatabaseServices.Door;
                    ObjectId blockTableId = CreateBlockTableForDisplayOverride();
                    
                    if (IsDoorTypeUserDefined())
                    {
                        // Use Type -> DOOR_STYLE_COMPONENTS
                        // read from resource-file: Name and materials to be overriden
                        Autodesk.Aec.Ifc.Customized.CmOverride.attachBlockAsOverride(blockTableId, this.AcadObjectId);
                    }
                    else
                    {
                        // Use Type -> GlassComponentType.None
                        // in order to overwrite the Glass-Override to be overriden 
                        // when exporting to IFC.
                        // read from resource-file: Name and materials to be overriden
                        Autodesk.Aec.Ifc.Customized.CmOverride.attachBlockAsOverride(blockTableId, this.AcadObjectId, 1);
                    }
                    // This mirrors the block content; the door entity is flipped separately in the
                    // next transaction.
                    if (hasToBeFlipped)
                        FlipCustomBlockAroundX(blockTableId);
                    tr.Commit();
                }
            }

            /*
            * 
            * Why I use this FlipCustomBlockAroundX _AFTER_ the creation of object ?
            * 
            * The xDir is an interpretation of the swing of the door inside the viewer (from the await object)
            * we must constate that the AEC always creates a door with a swing to right.
            * So we need to mirror it only at the point that the xDir is mirrored in the viewer (hasToBeFlipped == true)
            * 
            * 
             */

            if (hasToBeFlipped)
            {
                // first, go back to 0,0 in XY
                using (Transaction tr = acDBTransMan.StartTransaction())
                {
                    Autodesk.Aec.Arch.DatabaseServices.Door theDoor = AcadObjectId.GetObject(OpenMode.ForWrite) as Autodesk.Aec.Arch.DatabaseServices.Door;
                    // The flip keeps the door's span but mirrors the door across it. The x axis is
                    // normalized, the origin moves along it by the rough width, and the x axis is
                    // reversed while y and z stay, which makes the matrix a reflection. With
                    // origin (5,0,0), x axis (2,0,0) and width 0.9, the new origin is (5.9,0,0)
                    // and the new x axis is (-1,0,0). A zero-length x axis is not normalized.
                    Point3d Origin = doorEcs.CoordinateSystem3d.Origin;
                    Vector3d xAxis = doorEcs.CoordinateSystem3d.Xaxis;
                    Vector3d yAxis = doorEcs.CoordinateSystem3d.Yaxis;
                    Vector3d zAxis = doorEcs.CoordinateSystem3d.Zaxis;

                    double dWidth = theDoor.RoughWidth;

                    if (xAxis.Length > 0)
                    {
                        xAxis = xAxis.DivideBy(xAxis.Length);
                    }

                    Origin = Origin.Add(xAxis.MultiplyBy(dWidth));

                    xAxis = new Vector3d(-xAxis.X, -xAxis.Y, -xAxis.Z);

                    double[] flipM = new double[16] { xAxis.X, yAxis.X, zAxis.X, Origin.X,
                                                      xAxis.Y, yAxis.Y, zAxis.Y, Origin.Y,
                                                      xAxis.Z, yAxis.Z, zAxis.Z, Origin.Z,
                                                      0, 0, 0, 1 };
                    Matrix3d flipMat = new Matrix3d(flipM);

                    // Flip the Door
                    theDoor.TransformBy(doorEcs.Inverse());
                    // The preceding inverse transform brings the door from doorEcs back to the
                    // world origin, so flipMat alone defines its final placement. Without that
                    // step, flipMat would be compounded with the placement CreateDoor already set.
                    theDoor.TransformBy(flipMat);

                    tr.Commit();
                }
            }

        }

        #endregion

        #region "Style Construction"

        /// <summary>
        /// Builds the IFC door style from the door's current style. The door type selects the IFC
        /// operation type and a panel list, with widths given as fractions of the opening. Every
        /// panel then gets the style's door thickness as its depth. The frame gets frame depth and
        /// frame width, and the construction type starts as Undefined before style attributes and
        /// property sets are exported onto the result.
        /// </summary>
        public FwStyleBase CreateFwStyle()
        {
            Autodesk.Aec.Arch.DatabaseServices.Door theDoor = AcadObjectId.GetObject(OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.Door;
            
            ObjectId styleId = theDoor.StyleId;

            DoorStyle doorStyle = styleId.GetObject(OpenMode.ForRead) as DoorStyle;
            
            ObjectId customShapeId = doorStyle.CustomShapeId;
            ACAD.OpenShapeType shape = doorStyle.DoorShape;
            double thickness = doorStyle.DoorThickness;
            


            ACAD.DoorType type = doorStyle.DoorType;
            double fdWidth = doorStyle.FrameDepth;
            double fwWidth = doorStyle.FrameWidth;
            double glaThk = doorStyle.GlassThickness;
            Int32 nLeaves = doorStyle.NumberOfLeaves;
            double stopD = doorStyle.StopDepth;
            double stopW = doorStyle.StopWidth;
            bool useDepth = doorStyle.UseDepthOfWall;

            //GeneralInfo
            var info = this.GetGeneralStyleInfo<Autodesk.Aec.Arch.DatabaseServices.DoorStyle>(doorStyle);

            ObjectId extensionDictionary = doorStyle.ExtensionDictionary;
            
            // Swing direction decides both the left or right variant of the operation type and
            // which position is listed first. A right-swinging Double door lists RIGHT then LEFT;
            // a left-swinging one lists LEFT then RIGHT.
            bool requiresTranslation = IsSwingToLeft();

            enumDoorPanelOperationType operationPanel = enumDoorPanelOperationType.NOTDEFINED;
            enumDoorOperationType itypePanel = enumDoorOperationType.NOTDEFINED;
            enumDoorPanelPositionType placePanel = enumDoorPanelPositionType.NOTDEFINED;
            
            IList<FwDoorPanel> panels = new List<FwDoorPanel>();
            // Each case sets the panel operation, the door operation type and one to three panels.
            // NoDoor leaves an empty list and a NOTDEFINED operation type.
            switch (type)
            {
                case ACAD.DoorType.Accordion:
                    operationPanel = enumDoorPanelOperationType.FOLDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.FOLDING_TO_LEFT : enumDoorOperationType.FOLDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.PanelFolding:
                    operationPanel = enumDoorPanelOperationType.FOLDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.FOLDING_TO_LEFT : enumDoorOperationType.FOLDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.LPanelFolding:
                    operationPanel = enumDoorPanelOperationType.FOLDING;
                    itypePanel = enumDoorOperationType.DOUBLE_DOOR_FOLDING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                case ACAD.DoorType.Dutch:
                    operationPanel = enumDoorPanelOperationType.NOTDEFINED;
                    itypePanel = enumDoorOperationType.NOTDEFINED;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.Double:
                    operationPanel = enumDoorPanelOperationType.SWINGING;
                    itypePanel = enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                case ACAD.DoorType.SwivelDouble:
                    operationPanel = enumDoorPanelOperationType.DOUBLE_ACTING;
                    itypePanel = enumDoorOperationType.DOUBLE_SWING_LEFT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                case ACAD.DoorType.SwingingFoldingDouble:
                    operationPanel = enumDoorPanelOperationType.SWINGING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.DOUBLE_SWING_RIGHT : enumDoorOperationType.DOUBLE_DOOR_DOUBLE_SWING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                case ACAD.DoorType.Sliding_Double:
                    operationPanel = enumDoorPanelOperationType.SLIDING;
                    itypePanel = enumDoorOperationType.DOUBLE_DOOR_SLIDING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                // Overhead panels keep a NOTDEFINED position. Overhead and Revolving are the only
                // cases whose panel positions do not depend on the swing direction.
                case ACAD.DoorType.Overhead:
                    operationPanel = enumDoorPanelOperationType.ROLLINGUP;
                    itypePanel = enumDoorOperationType.ROLLINGUP;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.Bifold:
                    operationPanel = enumDoorPanelOperationType.FOLDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.FOLDING_TO_LEFT : enumDoorOperationType.FOLDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.Sliding_Single:
                    operationPanel = enumDoorPanelOperationType.SLIDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.SLIDING_TO_LEFT : enumDoorOperationType.SLIDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.Revolving:
                    operationPanel = enumDoorPanelOperationType.REVOLVING;
                    itypePanel = enumDoorOperationType.REVOLVING;
                    placePanel = enumDoorPanelPositionType.MIDDLE;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.Single:
                    operationPanel = enumDoorPanelOperationType.SWINGING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.SINGLE_SWING_LEFT : enumDoorOperationType.SINGLE_SWING_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.SwivelSingle:
                    operationPanel = enumDoorPanelOperationType.DOUBLE_ACTING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_LEFT : enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING_OPPOSITE_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1 });
                    break;
                case ACAD.DoorType.BypassSliding:
                    operationPanel = enumDoorPanelOperationType.SLIDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.SLIDING_TO_LEFT : enumDoorOperationType.SLIDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0.5 });
                    break;
                case ACAD.DoorType.Sliding_DoubleSided:
                    operationPanel = enumDoorPanelOperationType.SLIDING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.SLIDING_TO_LEFT : enumDoorOperationType.SLIDING_TO_RIGHT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0 });
                    placePanel = enumDoorPanelPositionType.MIDDLE;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0 });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 0 });
                    break;
                // For these three folding types, the panel widths come from the door instance: the
                // first is one minus leaf over inner width, the second is leaf over inner width. A
                // leaf of 0.6 in an inner width of 1.0 gives 0.4 and 0.6, and CreateDoor rebuilds
                // the leaf from the first value on import.
                case ACAD.DoorType.ThreePanelFolding:
                    operationPanel = enumDoorPanelOperationType.SWINGING;
                    itypePanel = enumDoorOperationType.DOUBLE_DOOR_SINGLE_SWING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1.0 - theDoor.LeafWidth / theDoor.InnerWidth });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = theDoor.LeafWidth / theDoor.InnerWidth });
                    break;
                case ACAD.DoorType.TwoPanelFolding:
                    operationPanel = enumDoorPanelOperationType.DOUBLE_ACTING;
                    itypePanel = enumDoorOperationType.DOUBLE_SWING_LEFT;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1.0 - theDoor.LeafWidth / theDoor.InnerWidth });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = theDoor.LeafWidth / theDoor.InnerWidth });
                    break;
                case ACAD.DoorType.FoldingToLeft:
                    operationPanel = enumDoorPanelOperationType.SWINGING;
                    itypePanel = requiresTranslation ? enumDoorOperationType.DOUBLE_SWING_RIGHT : enumDoorOperationType.DOUBLE_DOOR_DOUBLE_SWING;
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.LEFT : enumDoorPanelPositionType.RIGHT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = 1.0 - theDoor.LeafWidth / theDoor.InnerWidth });
                    placePanel = requiresTranslation ? enumDoorPanelPositionType.RIGHT : enumDoorPanelPositionType.LEFT;
                    panels.Add(new FwDoorPanel(ref operationPanel, ref placePanel) { Width = theDoor.LeafWidth / theDoor.InnerWidth });
                    break;
                case ACAD.DoorType.NoDoor: break;
            }

            foreach (FwDoorPanel fwpanel in panels)
                fwpanel.Depth = thickness;
            
            FwFrameDoor fwFrame = new FwFrameDoor();
            fwFrame.Depth = fdWidth;
            fwFrame.Width = fwWidth;

            enumDoorConstructionType constructionType = enumDoorConstructionType.Undefined;
            string strName = info.Name;
            FwDoorStyle doorStyle1 = new FwDoorStyle(ref strName, ref itypePanel, ref constructionType, ref fwFrame, ref panels);
            doorStyle1.AdjustToWallWidth = useDepth;
            doorStyle1.KeyNote = info.Keynote;
            doorStyle1.GlassThickness = glaThk;
            doorStyle1.Description = info.Description;
            doorStyle1.IsBoundaryForAutomaticSpaces = info.IsBoundaryForAutomaticSpaces;
            doorStyle1.DoorFrame = fwFrame;
            doorStyle1.DoorPanels = panels;
            doorStyle1.DoorThickness = doorStyle.DoorThickness;
            doorStyle1.StopDepth = stopD;
            doorStyle1.StopWidth = stopW;
            ExportStyleAttributes(s_propIfcDoorStyle, doorStyle, doorStyle1);

            OpStylePropertySetsExporter styleExport = new OpStylePropertySetsExporter(theDoor, doorStyle1);
            styleExport.Export();

            return doorStyle1;
        }

        /// <summary>
        /// Returns null, so this class produces no standard IFC style.
        /// </summary>
        public FwStyleBase CreateStandardFwStyle()
        {
            return null;
        }

        /// <summary>
        /// Returns the drawing style for an imported door. When CanBeOptimized allows it, the
        /// import cache is asked with a key built from the style parameters (from the ATF style
        /// node or the FwDoorStyle), with this instance as the factory. Otherwise a new style is
        /// cloned directly. Exceptions are only logged and leave Null. A valid result then has the
        /// IFC style attributes written into it in a separate transaction.
        /// </summary>
        public ObjectId CreateAcadStyle()
        {
            ObjectId res = ObjectId.Null;
            try
            {
                if (CanBeOptimized())
                {
                    OpImportCacheServices imcs = OpImportCacheServices.GetInstance();
                    ICacheManager cm = imcs.GetCacheManager(OpCacheServices.GetTypeName<OpDoor>());

                    OpDoorStyleParamsKey cachkey;

                    if (UseATF)
                    {
                        cachkey = new OpDoorStyleParamsKey(ATFCacheNode.Style);
                    }
                    else
                    {
                        FwDoor fwDoor = FwObject as FwDoor;
                        FwDoorStyle fwDoorStyle = fwDoor.Style as FwDoorStyle;
                        cachkey = new OpDoorStyleParamsKey(fwDoorStyle);
                    }

                    

                    ICacheable cacheable = cm.GetCachedObject(cachkey, this);
                    // The cached value is cast to ObjectId, so an entry holding another type
                    // throws InvalidCastException, which the catch logs.
                    res = (ObjectId)cacheable.GetValue();
                }
                else
                {
                    res = CreateAcadDoorStyle();
                }
            }
            catch (Exception e)
            {
                OpLogger.LogAppException(this, e);
            }


            if(OpUtils.IsValidObjectId(res))
            {
                Database DB = res.Database;
                if (DB != null)
                {
                    TransactionManager TransMgr = DB.TransactionManager;
                    using (Transaction Tr = TransMgr.StartTransaction())
                    {
                        FwDoor doorObject = FwObject as FwDoor;
                        FwDoorStyle fwStyle = doorObject.Style as FwDoorStyle;

                        DictionaryRecord Dict = res.GetObject(OpenMode.ForWrite) as DictionaryRecord;
                        ImportStyleAttributes(s_propIfcDoorStyle, Dict, fwStyle);

                        Tr.Commit();
                    }
                }

            }

            return res;
        }
        /// <summary>
        /// ATF nodes resolve their style through a key built from the style node; other imports
        /// pass the FwStyle itself. Both go to OpStyleController along with this instance.
        /// </summary>
        private ObjectId CreateDoorStyle()
        {
            if (UseATF)
                return CreateDoorStyleATF();
            return CreateDoorStyleQUALENIX();
        }
        private ObjectId CreateDoorStyleATF()
        {
            // A door without a style node is marked custom with a handle of 0; otherwise the style
            // node's step id identifies it.
            bool custom = (ATFCacheNode.Style == null);
            ulong ncadhandle = custom ? 0 : ATFCacheNode.Style.StepId;
            OpKeyDoorStyleImport niKey = new OpKeyDoorStyleImport(custom, ncadhandle);
            return OpStyleController.GetInstance().GetAcadStyle(niKey, this);
        }
        /// <summary>
        /// A missing style is only a warning: Null is returned, and CreateDoor then falls back to
        /// the database default style.
        /// </summary>
        private ObjectId CreateDoorStyleQUALENIX()
        {
            FwStyleBase fwStyle = FwObject.Style;
            if (fwStyle == null)
            {
                string strexception = string.Format(AecIfcInteropCommon.MSG_ERR_STYLE_CREATION, nameof(OpDoor), FwObject.GetOdIfcLineNumber());
                OpLogger.LogAppWarning(this, strexception);
                return ObjectId.Null;
            }

            return OpStyleController.GetInstance().GetAcadStyle(fwStyle, this);
        }

        /// <summary>
        /// Clones the standard door style under a new name and calls RemovePropSetInStyleCreation
        /// on the clone. It then sets the shape from the mirrored opening profile and copies frame,
        /// stop, glass and door thickness values and the door type from the IFC style. Everything
        /// runs in one transaction, and the id of the clone is returned.
        /// </summary>
        private ObjectId CreateAcadDoorStyle()
        {
            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;
            ObjectId res;
            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                string strname = string.Empty;
                // For ATF nodes, the name is the last unique name stored on the node, or else a
                // freshly incremented counter name. It is written back to FwObject.Style so later
                // steps see the same name. Other imports use the style name as it stands.
                if (UseATF)
                {
                    strname = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, DOORDICTIONARYKEY);
                    if (string.IsNullOrEmpty(strname))
                    {
                        OpStaticCounters.Increment(kCounterType.OpDoorStyle);
                        strname = OpStaticCounters.GetIncrementedName(kCounterType.OpDoorStyle);
                    }
                    FwObject.Style.Name = strname;
                }
                else
                {
                    strname = FwObject.Style.Name;
                }
                
                ObjectId parentStyleId = Autodesk.Aec.Arch.DatabaseServices.DictionaryDoorStyle.GetStandardStyle(acDB);

                DoorStyle parentStyle = parentStyleId.GetObject(OpenMode.ForRead) as DoorStyle;

                Autodesk.Aec.Arch.DatabaseServices.DictionaryDoorStyle doorStyleDictionary = new Autodesk.Aec.Arch.DatabaseServices.DictionaryDoorStyle(acDB);
                ObjectId idStyle = doorStyleDictionary.CloneEntry(parentStyle, strname);
                DoorStyle doorCloneStyle = (idStyle.GetObject(OpenMode.ForWrite)) as DoorStyle;
                RemovePropSetInStyleCreation(idStyle);

                // The mirrored opening profile decides the shape. A rectangular profile gives
                // RectangularOpen. Any other becomes a new profile definition whose insertion
                // point is the profile's centre of gravity. With no profile, the standard style's
                // shape is kept.
                Profile makerProf = GetMirroredOpeningProfile();

                if(makerProf != null)
                {
                    if (OpGeometryFactory.GetInstance().IsRectangularProfile(makerProf))
                    {
                        doorCloneStyle.DoorShape = Autodesk.Aec.Arch.DatabaseServices.OpenShapeType.RectangularOpen;
                    }
                    else
                    {
                        ProfileDefinition profDef = new ProfileDefinition();
                        profDef.SetToStandard(acDB);
                        profDef.SubSetDatabaseDefaults(acDB);

                        profDef.SetProfile(makerProf, false, new Point2d(makerProf.CenterOfGravity.X, makerProf.CenterOfGravity.Y));

                        DictionaryProfileDefinition profilesDictionary = new DictionaryProfileDefinition(acDB);
                        
                        // The profile name comes from the opening counter unless the validator
                        // reports an existing name for this profile. In that case the new record
                        // is added under that name.
                        OpStaticCounters.Increment(kCounterType.OpOpening);
                        string strProfName = OpStaticCounters.GetIncrementedName(kCounterType.OpOpening);
                        string strOutputName;
                        OpValidator.GetInstance().ExistInDatabase(OpValidator.kType.kProfile, strProfName, out strOutputName, makerProf);

                        if (string.IsNullOrEmpty(strOutputName) == false)
                        {
                            strProfName = strOutputName;
                        }

                        profilesDictionary.AddNewRecord(strProfName, profDef);
                        ObjectId idProfDef = profilesDictionary.GetAt(strProfName);
                        doorCloneStyle.CustomShapeId = idProfDef;
                        acDBTransMan.AddNewlyCreatedDBObject(profDef, true);
                    }
                }

                if (UseATF)
                {
                    this.SetGeneralStyleInfoATF<DoorStyle>(doorCloneStyle);

                    if (ATFCacheNode.Style != null)
                    {
                        // Lining values override the frame only when the style has
                        // IfcDoorLiningProperties attributes. LiningDepth becomes frame depth and
                        // LiningThickness becomes frame width, the same pairing
                        // GenerateFingerPrintATF reads.
                        var adts = ATFCacheNode.Style.GetSpecialAttributes("IfcDoorLiningProperties");
                        if (adts.Any())
                        {
                            doorCloneStyle.FrameDepth = ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningDepth", 0);
                            doorCloneStyle.FrameWidth = ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningThickness", 0);
                        }
                        doorCloneStyle.UseDepthOfWall = ATFCacheNode.Style.GetADTPropValueOrDefault<bool>("AdjustToWallWidth", false);
                        double stopDepth = ATFCacheNode.Style.GetADTPropValueOrDefault<double>("StopDepth", 0);
                        // A positive stop depth is copied; otherwise stop width and depth are both
                        // set to 0. Neither branch reads a stop width from the IFC style, so with
                        // a positive depth the width stays as cloned from the standard style.
                        if (stopDepth > 0)
                        {
                            doorCloneStyle.StopDepth = stopDepth;
                        }
                        else
                        {
                            doorCloneStyle.StopWidth = 0;
                            doorCloneStyle.StopDepth = 0;
                        }
                        // A zero or missing glass or door thickness keeps the value cloned from
                        // the standard style.
                        double glassThk = ATFCacheNode.Style.GetADTPropValueOrDefault<double>("GlassThickness", 0);
                        if (glassThk > 0)
                            doorCloneStyle.GlassThickness = glassThk;
                        double doorThk = ATFCacheNode.Style.GetADTPropValueOrDefault<double>("DoorThickness", 0);
                        if (doorThk > 0)
                            doorCloneStyle.DoorThickness = doorThk;
                        doorCloneStyle.DoorType = OpDoorUtils.GetAcadDoorType(ATFCacheNode.Style);
                    }
                }
                else
                {
                    FwDoor doorObject = FwObject as FwDoor;
                    FwDoorStyle fwStyle = doorObject.Style as FwDoorStyle;
                    // The FwStyle branch follows the ATF branch field by field, copying the frame
                    // only when DoorFrame is present.
                    this.SetGeneralStyleInfo<DoorStyle>(doorCloneStyle, fwStyle);
                    if (fwStyle.DoorFrame != null)
                    {
                        doorCloneStyle.FrameDepth = fwStyle.DoorFrame.Depth;
                        doorCloneStyle.FrameWidth = fwStyle.DoorFrame.Width;
                    }
                    doorCloneStyle.UseDepthOfWall = fwStyle.AdjustToWallWidth;
                    if (fwStyle.StopDepth > 0)
                    {
                        doorCloneStyle.StopDepth = fwStyle.StopDepth;
                    }
                    else
                    {
                        doorCloneStyle.StopWidth = 0;
                        doorCloneStyle.StopDepth = 0;
                    }
                    if (fwStyle.GlassThickness > 0)
                        doorCloneStyle.GlassThickness = fwStyle.GlassThickness;
                    if (fwStyle.DoorThickness > 0)
                        doorCloneStyle.DoorThickness = fwStyle.DoorThickness;
                    doorCloneStyle.DoorType = OpDoorUtils.GetAcadDoorType(ref fwStyle);
                }
                
                res = doorCloneStyle.ObjectId;

                tr.Commit();
            }

            return res;
        }

        /// <summary>
        /// Returns the database's standard door style id, read inside a transaction.
        /// </summary>
        public ObjectId CreateAcadStdStyle()
        {
            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;
            ObjectId res;
            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                res = Autodesk.Aec.Arch.DatabaseServices.DictionaryDoorStyle.GetStandardStyle(acDB);
                tr.Commit();
            }


            return res;
        }

        #endregion

        #region IFC/ACAD Property Sets
        protected override String DominantComponentName
        {
            get { return ComponentNamePanel; }
        }

        /// <summary>
        /// Returns Null when AcadObjectId does not open as a door.
        /// </summary>
        public override ObjectId GetStyleId()
        {
            ObjectId sId = ObjectId.Null;

            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;

            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                Autodesk.Aec.Arch.DatabaseServices.Door theDoor = acDBTransMan.GetObject(AcadObjectId, OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.Door;
                if (theDoor != null)
                {
                    sId = theDoor.StyleId;
                }

                tr.Commit();
            }
            return sId;
        }

        /// <summary>
        /// Finds the material of a display component. The name maps to an id from 1 (Frame) to 5
        /// (Muntins), and unknown names return null at once. A material override on the door for
        /// that id takes precedence; otherwise the style's material for the id is used. Null at
        /// both levels returns null. For Glass the id is 4, so an OverrideMaterialAssignment with
        /// ComponentId 4 on the door supplies the material.
        /// </summary>
        protected override MaterialInformation GetMaterialInformation(string displayComponentName)
        {
            MaterialInformation res = null;

            Int32 iComponentId = 0;
            if (displayComponentName == ComponentNameFrame)
                iComponentId = 1; //Frame

            else if (displayComponentName == ComponentNameStop)
                iComponentId = 2; //Stop

            else if (displayComponentName == ComponentNamePanel)
                iComponentId = 3; //Panel

            else if (displayComponentName == ComponentNameGlass)
                iComponentId = 4; //Glass

            else if (displayComponentName == ComponentNameMuntins)
                iComponentId = 5; //Muntins

            else
                return res;

            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;

            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                Autodesk.Aec.Arch.DatabaseServices.Door door = acDBTransMan.GetObject(AcadObjectId, OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.Door;

                if (door != null)
                {
                    ObjectId materialId = ObjectId.Null;
                    
                    // The first matching override wins, and overrides of other kinds are skipped.
                    foreach (Autodesk.Aec.DatabaseServices.Override o in door.Overrides)
                    {
                        if(o is Autodesk.Aec.DatabaseServices.OverrideMaterialAssignment)
                        {
                            Autodesk.Aec.DatabaseServices.OverrideMaterialAssignment oRmat = o as Autodesk.Aec.DatabaseServices.OverrideMaterialAssignment;
                            if (oRmat == null)
                                continue;

                            if (oRmat.ComponentId == iComponentId)
                            {
                                materialId = oRmat.MaterialId;
                                break;
                            }
                        }
                    }

                    if (materialId == ObjectId.Null)
                    {
                        DoorStyle theDoorStyle = acDBTransMan.GetObject(door.StyleId, OpenMode.ForRead) as DoorStyle;
                        materialId = theDoorStyle.GetMaterialId(iComponentId);
                    }

                    if (materialId != ObjectId.Null)
                    {
                        MaterialDefinition materialDefinition = acDBTransMan.GetObject(materialId, OpenMode.ForRead) as MaterialDefinition;

                        res = Autodesk.Aec.Ifc.Customized.InteropUtils.GetMaterialInformation(materialDefinition);
                    }

                }

                tr.Commit();
            }

            return res;
        }

        override protected Autodesk.Aec.Ifc.FrameWork.FwOpening GetFwOpening()
        {
            FwDoor fwDoor = FwObject as FwDoor;
            return fwDoor.Opening;

        }


        #endregion

        /// <summary>
        /// The flip decision comes from the IFC style, read from the ATF style node or from
        /// FwObject.Style.
        /// </summary>
        protected override bool HasToBeFlipped()
        {
            if (UseATF)
                return OpDoorUtils.HasToBeFlipped(ATFCacheNode.Style);
            return OpDoorUtils.HasToBeFlipped(FwObject.Style);
        }

        /// <summary>
        /// Returns true only for an IFC operation type of USERDEFINED. A missing style, a style
        /// that is not a door style, or a missing attribute gives false. The ATF comparison is an
        /// exact, case-sensitive string match.
        /// </summary>
        public bool IsDoorTypeUserDefined()
        {
            if (UseATF)
            {
                if (ATFCacheNode.Style == null)
                    return false;

                string operationType = ATFCacheNode.Style.GetAttributeValueOrDefault<string>("OperationType", "NOTDEFINED");
                return operationType == "USERDEFINED";
            }

            FwDoor fwDoor = FwObject as FwDoor;
            if (fwDoor.Style == null)
                return false;

            FwDoorStyle fwDoorStyle = fwDoor.Style as FwDoorStyle;
            if (fwDoorStyle == null)
                return false;

            return fwDoorStyle.OperationType == enumDoorOperationType.USERDEFINED;
        }

        /// <summary>
        /// Treats any door without a container as anchored on a curtain wall.
        /// </summary>
        private bool IsAnchoredOnCurtainWall()
        {
            return Container == null;
        }

        /// <summary>
        /// Builds the export cache entry. The body is streamed for the current display
        /// representation set using a normalized placement, and an empty body throws FwException.
        /// The geometry is wrapped as a Body representation in a representation map at the origin
        /// with unit axes, and returned together with the key as an OpCachedDoorExport.
        /// </summary>
        public ICacheable CreateCachedObjectForExport(IKey key)
        {
            FwCoordinate normalizedPlacement = null;

            // Without a container, the placement comes from the FwObject placement chain: host
            // matrix times door matrix, with identity for any missing part, then premultiplied by
            // the inverse of m_transformation. With identity axes, a door location of (11,0,0) and
            // a transformation that translates by (10,0,0), the normalized location is (1,0,0).
            if (IsAnchoredOnCurtainWall())
            {
                Matrix3d doorMatrix;
                Matrix3d hostMatrix;
                Matrix3d finalMatrix;


                doorMatrix = Matrix3d.Identity;
                hostMatrix = Matrix3d.Identity;

                if (FwObject.Placement != null)
                {
                    doorMatrix = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);

                    if (FwObject.Placement.PlacementRelTo != null)
                    {
                        hostMatrix = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.PlacementRelTo.RelativePlacement);
                    }
                }

                finalMatrix = m_transformation.Inverse();
                finalMatrix = finalMatrix.PostMultiplyBy(hostMatrix.PostMultiplyBy(doorMatrix));
                normalizedPlacement = OpUtils.AcadCoord3dToFwCoord(finalMatrix.CoordinateSystem3d);

            }
            else
            {
                // With a container, GetPosition is used as it is.
                Matrix3d matrix = GetPosition();
                normalizedPlacement = OpUtils.AcadCoord3dToFwCoord(matrix.CoordinateSystem3d);
            }

            IList<FwGeometry> body = Autodesk.Aec.Ifc.Customized.CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId, normalizedPlacement);
            if (body.Count == 0)
            {
                string msg = string.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, AcadObjectId);
                throw new FwException(msg);
            }

            FwCoordinate normalizedCoordinate = new FwCoordinate(
                new FwPoint(0, 0, 0),
                       new FwVector(1, 0, 0),
                       new FwVector(0, 1, 0),
                       new FwVector(0, 0, 1));

            FwRepresentation bodyRepresentation = new FwRepresentation("Body");

            bodyRepresentation.GeometryList = body;

            FwRepresentationMap representationMap = new FwRepresentationMap(normalizedCoordinate, bodyRepresentation);

            ICacheable res = new OpCachedDoorExport(key, representationMap);
            return res;
        }

        /// <summary>
        /// Import cache factory: clones a new door style and pairs its id with the key.
        /// </summary>
        public ICacheable CreateCachedObjectForImport(IKey key)
        {
            ObjectId id = CreateAcadDoorStyle();
            ICacheable res = new OpDoorStyleCacheImport(key, id);
            return res;
        }

        /// <summary>
        /// Resolves the style for an ATF node from the last unique name stored on it and the style
        /// step id, which is 0 without a style node. The helper returns an existing similar style
        /// id, the name to store and a further unique name. The stored name is saved back on the
        /// node and copied to FwObject.Style when one is present.
        /// </summary>
        public override ObjectId validateStyleATF()
        {
            ulong idStep = (ulong)(ATFCacheNode.Style != null ? ATFCacheNode.Style.StepId : 0);

            string strname = OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, DOORDICTIONARYKEY);

            var tpl = OpStyleUtils.GetSimilarStyleOrUniqueStyleName(strname, idStep, DOORDICTIONARYKEY, kCounterType.OpDoorStyle, this);
            ObjectId res = tpl.Item1;
            string StoredUniqueStyleName = tpl.Item2;
            string UniqueStyleName = tpl.Item3;

            OpStyleUtils.StoreNewUniqueStyleName(ATFCacheNode, DOORDICTIONARYKEY, StoredUniqueStyleName);
            if (FwObject.Style != null)
            {
                FwObject.Style.Name = StoredUniqueStyleName;
            }

            return res;
        }

        /// <summary>
        /// Normalizes the style name and looks for an existing drawing style. A style that is not a
        /// door style logs an error and returns Null. A non-empty name is converted by
        /// OpACANameHelper, and an empty one is replaced by a counter name. With UseFirstStyle, the
        /// dictionary entry with that name is returned if present; otherwise SimilarStyle compares
        /// fingerprints and may rename the style.
        /// </summary>
        public override ObjectId validateStyle(FwStyleBase style)
        {
            if (!(style is FwDoorStyle))
            {
                OpLogger.LogAppError(this, "Wrong style passed into Validator");
                return ObjectId.Null;
            }

            FwDoorStyle s = style as FwDoorStyle;
            FwDoor doorObject = FwObject as FwDoor;

            string strname = null;
            
            if (!string.IsNullOrEmpty(style.Name))
            {
                strname = OpACANameHelper.GetInstance().convertToACAvalidString(GetType(), style.Name);
            }
            else
            {
                strname = OpStaticCounters.GetIncrementedName(kCounterType.OpDoorStyle);
                style.Name = strname;
            }
            
            style.Name = strname;

            ObjectId res = ObjectId.Null;
            if (OpValidator.GetInstance().UseFirstStyle)
            {
                res = OpStyleUtils.GetStyleFromDictionaryIfExists(style.Name, DOORDICTIONARYKEY);
            }
            else
            {
                res = SimilarStyle(s);
            }

            return res;
        }

        /// <summary>
        /// Looks for a stored door style that matches by fingerprint. If a style with the incoming
        /// name exists, fingerprints of both are generated and matched within the stored style's
        /// class. A match returns its id. No match renames the incoming style until its name is
        /// free and records that name in m_sLastCreatedStyle. A name not yet present is recorded as
        /// it is, and Null is returned; Null also comes back when the dictionary is absent.
        /// </summary>
        private ObjectId SimilarStyle(FwDoorStyle style)
        {
            Database acDB = HostApplicationServices.WorkingDatabase;
            TransactionManager acDBTransMan = acDB.TransactionManager;

            ObjectId idStyle = ObjectId.Null;

            using (Transaction tr = acDBTransMan.StartTransaction())
            {
                DBDictionary pDictionary = acDBTransMan.GetObject(acDB.NamedObjectsDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                if (pDictionary.Contains(DOORDICTIONARYKEY))
                {
                    DBDictionary subDict = acDBTransMan.GetObject(pDictionary.GetAt(DOORDICTIONARYKEY), OpenMode.ForRead, false) as DBDictionary;

                    if (subDict.Count == 0)
                    {
                        ObjectId a = Autodesk.Aec.Arch.DatabaseServices.DictionaryDoorStyle.GetStandardStyle(acDB);
                    }

                    if (!string.IsNullOrEmpty(m_sLastCreatedStyle) && subDict.Contains(m_sLastCreatedStyle))
                    {
                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(subDict.GetAt(m_sLastCreatedStyle), this);
                    }

                    if (subDict.Contains(style.Name))
                    {
                        DoorStyle similarStyle = (DoorStyle)acDBTransMan.GetObject(subDict.GetAt(style.Name), OpenMode.ForRead);

                        OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(subDict.GetAt(style.Name), this);

                        OpStyleFingerprintBase fingerprint = OpFingerprintStyleController.GetInstance().GenerateStyleFingerPrint(style, this);
                        if (fingerprint != null)
                        {
                            idStyle = OpFingerprintStyleController.GetInstance().MatchingFingerPrintStyle(fingerprint, similarStyle.GetRXClass().Name);

                            if (!OpUtils.IsValidObjectId(idStyle))
                            {
                                // The loop repeats until the dictionary holds no entry with that
                                // name, so the reserved name does not collide with a stored style.
                                do
                                {
                                    style.Name = OpUtils.GetIncrementedName(style.Name);
                                } while (subDict.Contains(style.Name));
                                m_sLastCreatedStyle = style.Name;
                            }
                            else
                            {
                                m_sLastCreatedStyle = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        m_sLastCreatedStyle = style.Name;
                    }
                }
            }
            return idStyle;
        }

        /// <summary>
        /// Builds the fingerprint of an ATF style node from the same attributes CreateAcadDoorStyle
        /// copies into a new style. Every value is 0 or false when the node has no style. The
        /// fingerprints of the node's property sets are then added.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrintATF()
        {
            ACAD.DoorType doorType = OpDoorUtils.GetAcadDoorType(ATFCacheNode.Style);

            double doorThickness = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetADTPropValueOrDefault<double>("DoorThickness", 0) : 0;
            double glassThickness = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetADTPropValueOrDefault<double>("GlassThickness", 0) : 0;
            
            double frameDepth = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningDepth", 0) : 0;
            double frameWidth = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetSpecialAttrValueOrDefault<double>("IfcDoorLiningProperties", "LiningThickness", 0) : 0;
            bool adjustToWallWidth = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetADTPropValueOrDefault<bool>("AdjustToWallWidth", false) : false;
            double stopDepth = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetADTPropValueOrDefault<double>("StopDepth", 0) : 0;
            double stopWidth = (ATFCacheNode.Style != null) ? ATFCacheNode.Style.GetADTPropValueOrDefault<double>("StopWidth", 0) : 0;
            OpDoorStyleFingerprint res = GenerateDoorFingerPrint(OpStyleUtils.GetLastUniqueStyleName(ATFCacheNode, DOORDICTIONARYKEY), doorType, doorThickness, glassThickness, frameDepth, frameWidth, adjustToWallWidth, stopDepth, stopWidth);

            IList<OpPropertySet> propSets = GetPropertySetsAtf(ATFCacheNode.Style, true);
            foreach (OpPropertySet prop in propSets)
            {
                OpPSetFingerPrint psetFp = prop.FingerPrint;
                res.PropertSetFingerprint.Add(psetFp);
            }

            return res;
        }

        /// <summary>
        /// Builds the fingerprint of an FwDoorStyle and returns null for any other style. A missing
        /// frame counts as 0 depth and 0 width. One property set fingerprint is added per entry in
        /// the style's property dictionary.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(FwStyleBase fwstyle)
        {
            if (!(fwstyle is FwDoorStyle))
                return null;

            FwDoorStyle fwDoorStyle = fwstyle as FwDoorStyle;
            Autodesk.Aec.Arch.DatabaseServices.DoorType doorType = OpDoorUtils.GetAcadDoorType(ref fwDoorStyle);

            OpDoorStyleFingerprint res = GenerateDoorFingerPrint(fwstyle.Name, doorType, fwDoorStyle.DoorThickness, fwDoorStyle.GlassThickness
                , fwDoorStyle.DoorFrame != null ? fwDoorStyle.DoorFrame.Depth : 0, fwDoorStyle.DoorFrame != null ? fwDoorStyle.DoorFrame.Width : 0,
                fwDoorStyle.AdjustToWallWidth, fwDoorStyle.StopDepth, fwDoorStyle.StopWidth);

            if (fwDoorStyle.PropertySets != null)
            {
                foreach(KeyValuePair<string, IList<FwProperty>> kvpPropSet in fwDoorStyle.PropertySets.PropertyDictionary)
                {
                    OpPSetFingerPrint tmpPSetFp = new OpPSetFingerPrint(kvpPropSet.Key, kvpPropSet.Value);
                    res.PropertSetFingerprint.Add(tmpPSetFp);
                }
            }

            return res;
        }

        /// <summary>
        /// Fills the shared fingerprint fields. Rectangularity comes from this door's opening
        /// profile, not from the style: no profile counts as non-rectangular; otherwise the same
        /// IsRectangularProfile test that CreateAcadDoorStyle uses decides.
        /// </summary>
        private OpDoorStyleFingerprint GenerateDoorFingerPrint(string name, ACAD.DoorType doorType, double doorThickness, double glassThickness, double frameDepth, double frameWidth,
            bool adjustToWallWidth, double stopDepth, double stopWidth)
        {
            OpDoorStyleFingerprint res = new OpDoorStyleFingerprint(name);
            res.DoorType = doorType;
            res.DoorThickness = doorThickness;
            res.GlassThickness = glassThickness;
            res.FrameDepth = frameDepth;
            res.FrameWidth = frameWidth;
            res.AdjustToWallWidth = adjustToWallWidth;
            res.StopSashDepth = stopDepth;
            res.StopSashWidth = stopWidth;
            
            Profile prof = GetOpeningProfile();
            if(prof == null)
            {
                res.IsRectangular = false;
            }
            else
            {
                res.IsRectangular = OpGeometryFactory.GetInstance().IsRectangularProfile(prof);
            }

            return res;
        }

        /// <summary>
        /// Builds the fingerprint of a stored door style. Rectangular means its shape is
        /// RectangularOpen, the stop values fill the stop sash fields, and each attached property
        /// set adds a fingerprint of its definition. Returns null for an invalid id or an object
        /// that is not a door style.
        /// </summary>
        public OpStyleFingerprintBase GenerateFingerPrint(ObjectId objid)
        {
            if (!OpUtils.IsValidObjectId(objid))
                return null;

            OpDoorStyleFingerprint res;

            Database db = objid.Database;
            TransactionManager myTM = db.TransactionManager;
            using (Transaction myT = myTM.StartTransaction())
            {
                DoorStyle style = myTM.GetObject(objid, OpenMode.ForRead) as DoorStyle;
                if (style == null)
                    return null;

                res = new OpDoorStyleFingerprint(style.Name);
                res.DoorType = style.DoorType;
                res.FrameDepth = style.FrameDepth;
                res.FrameWidth = style.FrameWidth;
                res.AdjustToWallWidth = style.UseDepthOfWall;
                res.DoorThickness = style.DoorThickness;
                res.GlassThickness = style.GlassThickness;
                res.IsRectangular = (style.DoorShape == Autodesk.Aec.Arch.DatabaseServices.OpenShapeType.RectangularOpen);
                res.StopSashDepth = style.StopDepth;
                res.StopSashWidth = style.StopWidth;


                ObjectIdCollection ids = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(style);
                foreach(ObjectId id in ids)
                {
                    PropertySet pSet = myTM.GetObject(id, OpenMode.ForRead) as PropertySet;

                    OpPSetFingerPrint pSetFp = new OpPSetFingerPrint(pSet.PropertySetDefinition);

                    res.PropertSetFingerprint.Add(pSetFp);
                }
            }
            return res;
        }

        /// <summary>
        /// Reads the style property set of a stored door style into an FwDoorStyle; a null
        /// argument, an invalid definition id or a record without a database ends it early.
        /// ConstructionType is matched case-insensitively, so aluminium_wood becomes Aluminum_Wood.
        /// Any other string, including the NOTDEFINED that getStyleAttributes writes, becomes
        /// Undefined, and a missing or non-string value leaves the field unchanged.
        /// </summary>
        public static void setDoorStyleAttribute(ObjectId idPPsetDef, DictionaryRecord dictRec, FwDoorStyle fwDoorStyle)
        {
            if (dictRec == null)
                return;

            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database acDB = dictRec.Database;
            if (acDB == null)
                return;

            if (fwDoorStyle == null)
                return;

            object value = OpPropertySetUtils.GetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType);

            if (value != null)
            {
                string strValue = value as string;
                if (strValue != null)
                {
                    if (string.Compare(strValue, "ALUMINIUM", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Aluminum;
                    }
                    else if (string.Compare(strValue, "ALUMINIUM_PLASTIC", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Aluminum_Plastic;
                    }
                    else if (string.Compare(strValue, "ALUMINIUM_WOOD", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Aluminum_Wood;
                    }
                    else if (string.Compare(strValue, "HIGH_GRADE_STEEL", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.High_Grade_Steel;
                    }
                    else if (string.Compare(strValue, "PLASTIC", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Plastic;
                    }
                    else if (string.Compare(strValue, "STEEL", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Steel;
                    }
                    else if (string.Compare(strValue, "OTHER_CONSTRUCTION", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Other;
                    }
                    else if (string.Compare(strValue, "WOOD", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Wood;
                    }
                    else
                    {
                        fwDoorStyle.ConstructionType = enumDoorConstructionType.Undefined;
                    }
                }
            }

            // Missing boolean values default to false. A non-null value must be a boxed bool,
            // otherwise the unboxing cast throws.
            value = OpPropertySetUtils.GetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefParameterTakesPrecedence);

            bool bValue = false;
            if (value != null)
            {
                bValue = (bool)value;
            }

            fwDoorStyle.ParameterTakesPrecedence = bValue;

            value = OpPropertySetUtils.GetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefSizeable);
            bValue = false;
            if (value != null)
            {
                bValue = (bool)value;
            }

            fwDoorStyle.Sizeable = bValue;
        }

        /// <summary>
        /// Door-specific reading runs before the base class. An early return on a null or invalid
        /// argument skips the base call as well.
        /// </summary>
        override protected void setStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
        {
            if (dictRec == null)
                return;

            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database acDB = dictRec.Database;
            if (acDB == null)
                return;

            if (fwStyle == null)
                return;
            FwDoorStyle fwDoorStyle = fwStyle as FwDoorStyle;
            if (fwDoorStyle != null)
            {
                setDoorStyleAttribute(idPPsetDef, dictRec, fwDoorStyle);
            }
            base.setStyleAttributes(idPPsetDef, dictRec, fwStyle);
        }

        /// <summary>
        /// Inverse of setDoorStyleAttribute. It writes the construction type as the uppercase names
        /// that method parses, with Undefined and any unlisted value written as NOTDEFINED, then
        /// writes both flags before the base class writes its own attributes. The same early
        /// returns skip the base call.
        /// </summary>
        override protected void getStyleAttributes(ObjectId idPPsetDef, DictionaryRecord dictRec, FwStyleBase fwStyle)
        {
            if (dictRec == null)
                return;

            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database acDB = dictRec.Database;
            if (acDB == null)
                return;

            if (fwStyle == null)
                return;

            FwDoorStyle fwDoorStyle = fwStyle as FwDoorStyle;
            if (fwDoorStyle != null)
            {
                switch (fwDoorStyle.ConstructionType)
                {
                    case enumDoorConstructionType.Aluminum:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "ALUMINIUM");
                        break;
                    case enumDoorConstructionType.Aluminum_Plastic:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "ALUMINIUM_PLASTIC");
                        break;
                    case enumDoorConstructionType.Aluminum_Wood:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "ALUMINIUM_WOOD");
                        break;
                    case enumDoorConstructionType.High_Grade_Steel:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "HIGH_GRADE_STEEL");
                        break;
                    case enumDoorConstructionType.Plastic:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "PLASTIC");
                        break;
                    case enumDoorConstructionType.Steel:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "STEEL");
                        break;
                    case enumDoorConstructionType.Other:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "OTHER_CONSTRUCTION");
                        break;
                    case enumDoorConstructionType.Wood:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "WOOD");
                        break;
                    case enumDoorConstructionType.Undefined:
                    default:
                        OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefConstructionType, "NOTDEFINED");
                        break;
                }

                OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefParameterTakesPrecedence, fwDoorStyle.ParameterTakesPrecedence);
                OpPropertySetUtils.SetPropertyData(acDB, dictRec, idPPsetDef, s_typePropDefSizeable, fwDoorStyle.Sizeable);
            }
            base.getStyleAttributes(idPPsetDef, dictRec, fwStyle);
        }
    }
}
