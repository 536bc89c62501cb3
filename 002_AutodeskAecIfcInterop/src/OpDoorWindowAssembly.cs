/*
 * Converts an AEC window/door assembly into an IFC framework door or window and fills in that
 * object's geometry, style, attributes, property sets, layer and presentation. The constructor
 * reads the assembly's anchored objects and picks the framework type: a door if any live anchored
 * object is a door, otherwise a window. That object must exist before Export runs. Export merges
 * the assembly's body with the bodies of its anchored doors, windows and nested assemblies, and
 * creates a separate export object for each of them. Two small cache classes at the end pair a key
 * with a representation map and hand cache creation on to an export factory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Arch.DatabaseServices;


namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Acts both as the product exporter and as the style adapter for the assembly. The IFC door or
    /// window type it produces is fixed once, when the constructor builds FwObject.
    /// </summary>
    internal class OpDoorWindowAssembly : OpProductBase, IStyleFactoryAdapter, IValidateStyle, IStdStyleFactoryAdapter
    {
        static IncrementingString sStyleCounter = new IncrementingString(AecIfcInteropCommon.IFCSTYLE);

        /// <summary>
        /// The three display component names that GetMaterialInformation accepts. Any other name
        /// yields no material; Infill is also the dominant component used as the presentation
        /// fallback.
        /// </summary>
        static string ComponentNameInfill = "Default Infill";
        static string ComponentNameFrame = "Default Frame";
        static string ComponentNameMullion = "Default Mullion";

        #region Implementation
        /// <summary>
        /// Selects the property set that holds IFC instance attributes from the runtime type of
        /// FwObject: the door set for FwDoor, the window set for FwWindow. It defers to the base
        /// class before FwObject exists or for any other type.
        /// </summary>
        protected override string IfcAttributePPSetString()
        {
            if (null == base.FwObject)
                return base.IfcAttributePPSetString();

            if (base.FwObject is Ifc.FrameWork.FwDoor)
            {
                return OpDoor.s_propIfcDoor;
            }
            if (base.FwObject is Ifc.FrameWork.FwWindow)
            {
                return OpWindow.s_propIfcWindow;
            }

            return base.IfcAttributePPSetString();
        }
        /// <summary>
        /// Same dispatch as IfcAttributePPSetString, but for type (style) attributes. CreateFwStyle
        /// passes its result to ExportStyleAttributes.
        /// </summary>
        protected override string IfcTypeAttributePPSetString()
        {
            if (null == base.FwObject)
                return base.IfcTypeAttributePPSetString();

            if (base.FwObject is Ifc.FrameWork.FwDoor)
            {
                return OpDoor.s_propIfcDoorStyle;
            }
            if (base.FwObject is Ifc.FrameWork.FwWindow)
            {
                return OpWindow.s_propIfcWindowStyle;
            }

            return base.IfcTypeAttributePPSetString();
        }
        #endregion Implementation


        #region Constructor
        /// <summary>
        /// Reads the name and GUID, then opens the assembly read-only in its own transaction so its
        /// anchored objects can decide whether FwObject becomes a door or a window. Export later
        /// casts FwObject to FwBuildingElementBase, so this constructor must have run first.
        /// </summary>
        public OpDoorWindowAssembly(AcDb.ObjectId id, AcGe.Matrix3d transformation): base(id, transformation)
        {
            String name = GetNameFromAECObject(AecIfcInteropCommon.DOORWINDOWASSEMBLY);
            String guid = GetGUIDFromAECObject();

            AcDb.Database db = this.AcadObjectId.Database;
            AcDb.TransactionManager myTm = db.TransactionManager;
            using (AcDb.Transaction tr = myTm.StartTransaction())
            {
                Autodesk.Aec.Arch.DatabaseServices.WindowAssembly assembly = myTm.GetObject(
                    this.AcadObjectId, AcDb.OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.WindowAssembly;

                AcDb.ObjectIdCollection anchoredObjects = assembly.GetAnchoredObjectsFor(true);

                Ifc.FrameWork.FwBuildingElementBase ifcFrameWorkObject = this.CreateFwObject(myTm, anchoredObjects, guid, name);
                this.FwObject = ifcFrameWorkObject;

                tr.Commit();
            }
        }
        /// <summary>
        /// Wraps an existing framework product by passing it to the base constructor; nothing is
        /// read from the drawing here.
        /// </summary>
        public OpDoorWindowAssembly(Ifc.FrameWork.FwProductBase obj): base(obj)
        {
        }
        #endregion Constructor


        #region Override OpBase
        /// <summary>
        /// Fills the prepared FwObject in one transaction and calls Generate on it only when
        /// generateFwObject is true. Failures are logged per exception type; only IO, out-of-memory
        /// and external exceptions abort the operation.
        /// </summary>
        public override void Export(bool generateFwObject)
        {
            if (Controllers.OpDefaultStateController.GetInstance().GetControllerState() == Autodesk.Aec.Ifc.Interop.Controllers.ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Snapshot of the warning count; the finally block compares against it to report
            // whether this export added any warnings.
            int count = AppLogger.GetMessageStackWarningCount();

            try
            {
                AcDb.Database db = this.AcadObjectId.Database;
                AcDb.TransactionManager myTm = db.TransactionManager;
                using (AcDb.Transaction tr = myTm.StartTransaction())
                {
                    WindowAssembly assembly = myTm.GetObject(
                        this.AcadObjectId, AcDb.OpenMode.ForRead) as WindowAssembly;

                    AcDb.ObjectIdCollection anchoredObjects = assembly.GetAnchoredObjectsFor(true);

                    Ifc.FrameWork.FwBuildingElementBase fwObject = this.FwObject as Ifc.FrameWork.FwBuildingElementBase;
                    fwObject.Description = GetDescriptionFromAECObject();
                    fwObject.ObjectType = GetIfcObjectTypeFromAECObject();

                    // With no container the assembly is treated as anchored on a curtain wall (see
                    // IsAnchoredOnCurtainWall), and the body is placed differently below.
                    if (null != this.Container)
                        fwObject.Container = this.Container.FwObject as Ifc.FrameWork.FwSpatialElementBase;

                    // Placement is computed only once. It is the outer transformation times the
                    // assembly position from GetPosition, placed relative to the container (which
                    // may be null).
                    if (null == FwObject.Placement)
                    {
                        AcGe.Matrix3d cm = this.m_transformation.PostMultiplyBy(this.GetPosition(assembly));

                        Ifc.FrameWork.FwCoordinate c = OpUtils.AcadCoord3dToFwCoord(cm.CoordinateSystem3d);
                        Ifc.FrameWork.FwProductBase p = fwObject.Container;
                        FwObject.Placement = new Ifc.FrameWork.FwPlacement(ref c, ref p);
                    }

                    // Coordinate system in which CmStream returns the body geometry of the
                    // assembly and of every anchored object, so that all of them share one frame.
                    Ifc.FrameWork.FwCoordinate local = null;
                    if (this.IsAnchoredOnCurtainWall())
                    {
                        // assembly is anchored into the curtainwall
                        // We want to export the body relative to the global cooridnate system
                        AcGe.Matrix3d gCurtainWall = AcGe.Matrix3d.Identity, gParent = AcGe.Matrix3d.Identity;
                        // Built as inverse(m_transformation) * parent placement * own placement.
                        // If FwObject has no placement, both placements stay identity and the
                        // frame is just the inverse of the outer transformation.
                        AcGe.Matrix3d local2Global = AcGe.Matrix3d.Identity;
                        if (FwObject.Placement != null)
                        {
                            gCurtainWall = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.RelativePlacement);
                            if (FwObject.Placement.PlacementRelTo != null)
                                gParent = OpUtils.FwCoordToAcadMatrix3d(FwObject.Placement.PlacementRelTo.RelativePlacement);
                        }
                        local2Global = m_transformation.Inverse();
                        local2Global = local2Global.PostMultiplyBy(gParent.PostMultiplyBy(gCurtainWall));
                        local = OpUtils.AcadCoord3dToFwCoord(local2Global.CoordinateSystem3d);
                    }
                    else
                    {
                        // Outside a curtain wall the body is expressed in the assembly's own
                        // corrected position, without the outer transformation.
                        AcGe.Matrix3d position = this.GetPosition(assembly);
                        local = OpUtils.AcadCoord3dToFwCoord(position.CoordinateSystem3d);
                    }

                    // The geometry need to be computed for the container
                    IList<Ifc.FrameWork.FwGeometry> geo = Customized.CmStream.GetBody(this.AcadObjectId,
                        OpObjectConfigManager.GetInstance().DispRepSetId,
                        local);
                    // An assembly without its own geometry is an error. The FwException is caught
                    // below, so no geometry, style, attributes or layer are set on FwObject.
                    if (geo.Count == 0)
                    {
                        String msg = String.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, this.AcadObjectId);
                        throw new Ifc.FrameWork.FwException(msg);
                    }
                    // Each live anchored door, window or nested assembly adds its geometry to this
                    // body and also gets its own export object through the factory, with the same
                    // transformation and container. Types outside these three are warned about and
                    // skipped. An anchored object with no geometry only raises a warning, and its
                    // export object is still created.
                    foreach (AcDb.ObjectId id in anchoredObjects)
                    {
                        if (id.IsErased)
                            continue;

                        AcDb.Entity entity = myTm.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.Entity;
                        if (!(entity is Door || entity is Window || entity is Autodesk.Aec.Arch.DatabaseServices.WindowAssembly))
                        {
                            OpLogger.LogAppWarning(this, String.Format("An object ({0}) of unknown type is anchored to door/window assembly ({1})", id, this.AcadObjectId));
                            continue;
                        }

                        IList<Ifc.FrameWork.FwGeometry> anchored = Customized.CmStream.GetBody(id,
                            OpObjectConfigManager.GetInstance().DispRepSetId,
                            local);
                        if (anchored.Count == 0)
                        {
                            String msg = String.Format(AecIfcInteropCommon.MSG_ERR_NO_GEOMETRY_FROM_STREAM, id);
                            OpLogger.LogAppWarning(this, msg);
                        }

                        foreach (Ifc.FrameWork.FwGeometry g in anchored)
                        {
                            geo.Add(g);
                        }

                        OpObjectFactory.GetInstance().CreateObject(id, this.m_transformation, db.TransactionManager, this.Container);
                    }

                    // All merged geometry goes into a single representation named "Body".
                    Ifc.FrameWork.FwRepresentation fwGeometry = new Ifc.FrameWork.FwRepresentation("Body");
                    fwGeometry.GeometryList = geo;

                    List<Ifc.FrameWork.FwRepresentation> fwGeometryCollection = new List<Ifc.FrameWork.FwRepresentation>();
                    fwGeometryCollection.Add(fwGeometry);

                    FwObject.GeoRep = fwGeometryCollection;

                    // Overall size comes from the assembly's opening shape. The style is resolved
                    // through a controller keyed by whether the assembly is exported as a door or
                    // as a window.
                    if (this.FwObject is Ifc.FrameWork.FwDoor)
                    {
                        Ifc.FrameWork.FwDoor fwDoor = this.FwObject as Ifc.FrameWork.FwDoor;
                        fwDoor.OverallHeight = assembly.OpenShape.Height;
                        fwDoor.OverallWidth = assembly.OpenShape.Width;
                        FwObject.Style = Controllers.OpStyleController.GetController("AssemblyAsDoor").GetFwStyle(assembly.StyleId, this);
                    }
                    else if (this.FwObject is Ifc.FrameWork.FwWindow)
                    {
                        Ifc.FrameWork.FwWindow fwWindow = this.FwObject as Ifc.FrameWork.FwWindow;
                        fwWindow.OverallHeight = assembly.OpenShape.Height;
                        fwWindow.OverallWidth = assembly.OpenShape.Width;
                        FwObject.Style = Controllers.OpStyleController.GetController("AssemblyAsWindow").GetFwStyle(assembly.StyleId, this);
                    }

                    // Attributes, property sets and layer read the open assembly, so they run
                    // before the transaction commits.
                    ExportAttributes(IfcAttributePPSetString(), assembly, this.FwObject);

                    OpPropertySetsExporter exp = new OpPropertySetsExporter(assembly, FwObject);
                    exp.Export();

                    FwObject.Layer = Controllers.OpLayerController.GetInstance().GetFwLayer(assembly.LayerId, this);

                    tr.Commit();
                }

                // Presentation is set after the transaction has committed.
                FwObject.ObjectPresentation = GetPresentation();
                if (generateFwObject)
                    FwObject.Generate();
            }
            catch (IOException e)
            {
                // Resource and interop failures put the controller into an error state, with a
                // sub-state per exception type.
                OpLogger.LogAppException(this, e);
                AbortOperation(Controllers.ControllerState.Error, Controllers.ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException e)
            {
                OpLogger.LogAppException(this, e);
                AbortOperation(Controllers.ControllerState.Error, Controllers.ControllerSubState.ErrorOOM);
            }
            catch (ExternalException e)
            {
                OpLogger.LogAppException(this, e);
                AbortOperation(Controllers.ControllerState.Error, Controllers.ControllerSubState.Undefined);
            }
            catch (Ifc.FrameWork.FwException e)
            {
                // Framework and other exceptions are only logged as export errors for this object;
                // the controller state is left unchanged.
                OpLogger.LogAppException(this, e);
                String msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION,
                    "OpDoorWindowAssembly", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            catch (Exception e)
            {
                OpLogger.LogAppException(this, e);
                String msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                    "OpDoorWindowAssembly", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            finally
            {
                // Runs on success and on failure, so added warnings are summarised even when an
                // exception was logged.
                if (count != AppLogger.GetMessageStackWarningCount())
                {
                    String warnMsg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING,
                        "OpDoorWindowAssembly", AcadObjectId);
                    warnMsg += Environment.NewLine;
                    OpLogger.LogAppWarning(this, warnMsg);
                }
            }
        }
        #endregion // Override OpBase

        /// <summary>
        /// Used by GetPresentation when no anchored door or window gives a presentation.
        /// </summary>
        protected override string DominantComponentName
        {
            get
            {
                return ComponentNameInfill;
            }
        }

        /// <summary>
        /// Opens the object through the working database rather than the object's own database.
        /// Returns ObjectId.Null when the id is not a WindowAssembly.
        /// </summary>
        public override AcDb.ObjectId GetStyleId()
        {
            AcDb.ObjectId id = AcDb.ObjectId.Null;
            AcDb.Database db = AcDb.HostApplicationServices.WorkingDatabase;
            AcDb.TransactionManager myTm = db.TransactionManager;
            using (AcDb.Transaction tr = myTm.StartTransaction())
            {
                Autodesk.Aec.Arch.DatabaseServices.WindowAssembly assembly = myTm.GetObject(
                    this.AcadObjectId, AcDb.OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.WindowAssembly;

                if (assembly != null)
                    id = assembly.StyleId;

                tr.Commit();
            }
            return id;
        }

        /// <summary>
        /// Maps a display component name to a grid assembly component type and resolves its
        /// material. The first material-assignment override on the assembly whose ComponentId
        /// belongs to that type wins; otherwise the first style material is used; otherwise the
        /// result is null. Example: the style reports component ids {3, 5} for Mullion and the
        /// assembly has an override with ComponentId 5, so that override's material is returned.
        /// </summary>
        protected override Customized.MaterialInformation GetMaterialInformation(string displayComponentName)
        {
            Customized.MaterialInformation materialInfo = null;

            // This initial value is overwritten by every matching branch; an unknown name returns
            // null before any transaction is started.
            GridAssemblyComponentType componentType = GridAssemblyComponentType.Infill;
            if (displayComponentName == ComponentNameInfill)
                componentType = GridAssemblyComponentType.Infill;
            else if (displayComponentName == ComponentNameFrame)
                componentType = GridAssemblyComponentType.Frame;
            else if (displayComponentName == ComponentNameMullion)
                componentType = GridAssemblyComponentType.Mullion;
            else
                return null;
    
            AcDb.Database db = AcDb.HostApplicationServices.WorkingDatabase;
            AcDb.TransactionManager myTm = db.TransactionManager;
            using (AcDb.Transaction tr = myTm.StartTransaction())
            {
                WindowAssembly assembly = myTm.GetObject(
                    this.AcadObjectId, AcDb.OpenMode.ForRead) as WindowAssembly;

                if (null != assembly)
                {
                    WindowAssemblyStyle style = myTm.GetObject(
                        assembly.StyleId, AcDb.OpenMode.ForRead) as WindowAssemblyStyle;

                    AcGe.IntegerCollection componrntIds = new AcGe.IntegerCollection();
                    AcDb.ObjectIdCollection styleIds = new AcDb.ObjectIdCollection();
                    // Fills the component ids of the requested type and the style-level material
                    // ids, which serve as the fallback below.
                    style.GetMaterialIds(componentType, ref componrntIds, ref styleIds);

                    AcDb.ObjectId materialId = AcDb.ObjectId.Null;

                    foreach (Override ov in assembly.Overrides)
                    {
                        if (!(ov is OverrideMaterialAssignment))
                            continue;
                        OverrideMaterialAssignment over = ov as OverrideMaterialAssignment;
                        if (over != null && componrntIds.Contains(over.ComponentId))
                        {
                            materialId = over.MaterialId;
                            break;
                        }
                    }

                    if (materialId == AcDb.ObjectId.Null && styleIds.Count > 0)
                    {
                        materialId = styleIds[0];
                    }

                    if (materialId != AcDb.ObjectId.Null)
                    {
                        MaterialDefinition mtl = myTm.GetObject(
                            materialId, AcDb.OpenMode.ForRead) as MaterialDefinition;
                        materialInfo = Customized.InteropUtils.GetMaterialInformation(mtl);
                    }
                }
                tr.Commit();
            }

            return materialInfo;
        }

        /// <summary>
        /// Borrows the presentation of an anchored door, or else of a window, by building a
        /// temporary OpDoor or OpWindow with identity transformation. Any door takes precedence;
        /// among windows the first live one is kept. Example: anchored [Window A, Window B, Door C]
        /// gives C; [Window A, Window B] gives A.
        /// </summary>
        public override Ifc.FrameWork.FwGeneralPresentation GetPresentation(out bool colorByMaterial)
        {
            Ifc.FrameWork.FwGeneralPresentation fwMat = null;
            colorByMaterial = false;

            AcDb.ObjectId foundId = AcDb.ObjectId.Null;
            AcDb.Database db = AcDb.HostApplicationServices.WorkingDatabase;
            AcDb.TransactionManager myTm = db.TransactionManager;
            using (AcDb.Transaction tr = myTm.StartTransaction())
            {
                Autodesk.Aec.Arch.DatabaseServices.WindowAssembly assembly = myTm.GetObject(
                    this.AcadObjectId, AcDb.OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.WindowAssembly;

                AcDb.ObjectIdCollection anchoredObjects = assembly.GetAnchoredObjectsFor(true);
                bool foundDoor = false;
                foreach(AcDb.ObjectId id in anchoredObjects)
                {
                    if (id.IsErased)
                        continue;

                    AcDb.Entity entity = myTm.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.Entity;
                    if(entity is Autodesk.Aec.Arch.DatabaseServices.Door)
                    {
                        foundId = id;
                        foundDoor = true;
                        break;
                    }
                    else if(entity is Autodesk.Aec.Arch.DatabaseServices.Window)
                    {
                        if(foundId == AcDb.ObjectId.Null)
                            foundId = id;
                    }
                }

                if (foundId != AcDb.ObjectId.Null)
                {
                    OpProductBase ifcOpObject = null;
                    if (foundDoor)
                        ifcOpObject = new OpDoor(foundId, AcGe.Matrix3d.Identity);
                    else
                        ifcOpObject = new OpWindow(foundId, AcGe.Matrix3d.Identity);

                    if (ifcOpObject != null)
                    {
                        fwMat = ifcOpObject.GetPresentation(out colorByMaterial);
                    }
                }

                tr.Commit();
            }

            // Falls back to the presentation of the Infill component when no anchored door or
            // window supplied one.
            if (fwMat == null)
                fwMat = GetPresentation(this.DominantComponentName, out colorByMaterial);

            return fwMat;
        }

        /// <summary>
        /// Returns identity for a null id. Otherwise it opens the assembly through
        /// ObjectId.GetObject without starting its own transaction.
        /// </summary>
        public AcGe.Matrix3d GetPosition()
        {
            if (this.AcadObjectId.IsNull)
                return AcGe.Matrix3d.Identity;
            WindowAssembly assembly = this.AcadObjectId.GetObject(AcDb.OpenMode.ForRead) as WindowAssembly;
            return this.GetPosition(assembly);
        }

        /// <summary>
        /// Builds a matrix with the normalized ECS axes as columns and the origin as the
        /// translation column. In a left-handed system the X axis is reversed and the origin moved
        /// to the far end of the assembly. Example: origin (0,0,0), X (1,0,0), length 900 gives X
        /// (-1,0,0) and origin (900,0,0).
        /// </summary>
        AcGe.Matrix3d GetPosition(WindowAssembly assembly)
        {
            // We have to compute the position for an assembly.
            // The reason is that AEC call the Geometry attribute of the base property set differently.
            // It uses the upper left corner, while should use GeoEcs of the assembly
            AcGe.Matrix3d mat = AcGe.Matrix3d.Identity;

            AcGe.Matrix3d geoEcs = assembly.GeoEcs;

            double length = assembly.Length;
            double height = assembly.Height;

            AcGe.Vector3d xAxis = geoEcs.CoordinateSystem3d.Xaxis;
            AcGe.Vector3d yAxis = geoEcs.CoordinateSystem3d.Yaxis;
            AcGe.Vector3d zAxis = geoEcs.CoordinateSystem3d.Zaxis;
            AcGe.Point3d origin = geoEcs.CoordinateSystem3d.Origin;

            // Zero-length axes are left as they are, to avoid a division by zero.
            if (xAxis.Length > 0)
                xAxis = xAxis.DivideBy(xAxis.Length);
            if (yAxis.Length > 0)
                yAxis = yAxis.DivideBy(yAxis.Length);
            if (zAxis.Length > 0)
                zAxis = zAxis.DivideBy(zAxis.Length);

            bool fLeftHanded = false;
            // If X cross Y does not equal Z after normalizing, the system is treated as
            // left-handed.
            if (!xAxis.CrossProduct(yAxis).Equals(zAxis))
                fLeftHanded = true;

            if (fLeftHanded)
            {
                xAxis = new AcGe.Vector3d(-xAxis.X, -xAxis.Y, -xAxis.Z);
                // xAxis is already negated here, so multiplying by -length moves the origin by
                // +length along the original X axis.
                origin = origin.Add(xAxis.MultiplyBy(-length));
            }

            // The matrix is laid out row by row: each row takes one component of X, Y and Z,
            // followed by the origin.
            double[] matrix3d = { xAxis.X, yAxis.X, zAxis.X, origin.X,
                                 xAxis.Y, yAxis.Y, zAxis.Y, origin.Y,
                                 xAxis.Z, yAxis.Z, zAxis.Z, origin.Z,
                                 0,       0,       0,       1};

            mat = new AcGe.Matrix3d(matrix3d);

            return mat;
        }


        /// <summary>
        /// No container is the only test: any assembly exported without a container takes the
        /// curtain wall placement path in Export.
        /// </summary>
        bool IsAnchoredOnCurtainWall()
        {
            return (null == this.Container);
        }

        /// <summary>
        /// Scans the anchored objects for the first live Door, skipping erased ids. Windows and
        /// nested assemblies do not affect the choice, and an empty collection yields FwWindow.
        /// </summary>
        private Ifc.FrameWork.FwBuildingElementBase CreateFwObject(AcDb.TransactionManager tm,
            AcDb.ObjectIdCollection idCollection, String guid, String name)
        {
            bool containsDoor = false;
            foreach (AcDb.ObjectId id in idCollection)
            {
                if (id.IsErased)
                    continue;
                AcDb.Entity entity = tm.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.Entity;
                if (entity is Door)
                {
                    containsDoor = true;
                    break;
                }
            }

            Ifc.FrameWork.FwBuildingElementBase buildingElement = null;

            if (containsDoor)
            {
                buildingElement = new Ifc.FrameWork.FwDoor(ref guid, ref name);
            }
            else
            {
                buildingElement = new Ifc.FrameWork.FwWindow(ref guid, ref name);
            }

            return buildingElement;
        }
        #region IStyleFactoryAdapter Members

        /// <summary>
        /// Only checks for cancellation; assemblies do no import work here.
        /// </summary>
        public override void Import()
        {
            if (Controllers.OpDefaultStateController.GetInstance().GetControllerState() == Autodesk.Aec.Ifc.Interop.Controllers.ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
        }
        /// <summary>
        /// Builds the IFC type from the assembly's style and names it from the general style info,
        /// with operation type NOTDEFINED. Returns null if FwObject is neither a door nor a window,
        /// and in that case skips the style property sets. Objects are opened with
        /// ObjectId.GetObject; no transaction is started here.
        /// </summary>
        public Ifc.FrameWork.FwStyleBase CreateFwStyle()
        {
            // Create the IFC style object
            WindowAssembly assembly = AcadObjectId.GetObject(AcDb.OpenMode.ForRead) as WindowAssembly;
            AcDb.ObjectId styleId = assembly.StyleId;
            AcDb.DBObject style = assembly.StyleId.GetObject(AcDb.OpenMode.ForRead);
            WindowAssemblyStyle windowStyle = style as WindowAssemblyStyle;
            OpGeneralStyleInfo genericStyle = this.GetGeneralStyleInfo<WindowAssemblyStyle>(windowStyle);
            Ifc.FrameWork.FwStyleBase fwStyle = null;
            if (this.FwObject is Ifc.FrameWork.FwDoor)
            {
                String name = genericStyle.Name;
                Ifc.FrameWork.FwDoorStyle doorStyle = new Ifc.FrameWork.FwDoorStyle(ref name);
                doorStyle.OperationType = Ifc.FrameWork.enumDoorOperationType.NOTDEFINED;
                base.ExportStyleAttributes(IfcTypeAttributePPSetString(), windowStyle, doorStyle);
                fwStyle = doorStyle;
            }
            else if (this.FwObject is Ifc.FrameWork.FwWindow)
            {
                String name = genericStyle.Name;
                Ifc.FrameWork.FwWindowStyle windowIfcStyle = new Ifc.FrameWork.FwWindowStyle(ref name);
                windowIfcStyle.OperationType = Ifc.FrameWork.enumWindowOperationType.NOTDEFINED;
                base.ExportStyleAttributes(IfcTypeAttributePPSetString(), windowStyle, windowIfcStyle);
                fwStyle = windowIfcStyle;
            }

            if (fwStyle != null)
            {
                OpStylePropertySetsExporter exp = new OpStylePropertySetsExporter(assembly, fwStyle);
                exp.Export();
            }

            return fwStyle;
        }

        /// <summary>
        /// Assemblies supply no standard IFC style; callers receive null.
        /// </summary>
        public Ifc.FrameWork.FwStyleBase CreateStandardFwStyle()
        {
            return null;
        }

        /// <summary>
        /// No AutoCAD style is created from IFC for assemblies; both creation methods return
        /// ObjectId.Null.
        /// </summary>
        public AcDb.ObjectId CreateAcadStyle()
        {
            return AcDb.ObjectId.Null;
        }

        public AcDb.ObjectId CreateAcadStdStyle()
        {
            return AcDb.ObjectId.Null;
        }
        #endregion
        /// <summary>
        /// Returns early unless the record, its database, a valid definition id and a style are all
        /// present. It then lets the door or window helper fill the type-specific attributes, and
        /// the base handles the common ones.
        /// </summary>
        protected override void setStyleAttributes(AcDb.ObjectId idPPsetDef,
            Aec.DatabaseServices.DictionaryRecord dictRec, Ifc.FrameWork.FwStyleBase fwStyle)
        {
            if (dictRec == null)
                return;
            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;
            AcDb.Database db = dictRec.Database;
            if (db == null)
                return;
            if (null == fwStyle)
                return;

            if (fwStyle is Ifc.FrameWork.FwDoorStyle)
            {
                Ifc.FrameWork.FwDoorStyle doorStyle = fwStyle as Ifc.FrameWork.FwDoorStyle;
                if (null != doorStyle)
                {
                    OpDoor.setDoorStyleAttribute(idPPsetDef, dictRec, doorStyle);
                }
            }
            else if (fwStyle is Ifc.FrameWork.FwWindowStyle)
            {
                Ifc.FrameWork.FwWindowStyle windowStyle = fwStyle as Ifc.FrameWork.FwWindowStyle;
                if (null != windowStyle)
                {
                    OpWindow.setWindowStyleAttribute(idPPsetDef, dictRec, windowStyle);
                }
            }
            base.setStyleAttributes(idPPsetDef, dictRec, fwStyle);
        }
    }

    /// <summary>
    /// Cache factory that hands every CreateObject call to the export factory given to its
    /// constructor, which is the only place m_factory is set.
    /// </summary>
    public class OpCachedDoorExportFactory : Ifc.Interop.CacheManagement.ICacheableFactory
    {
        CacheManagement.ICacheableExportFactory m_factory;
        #region ICacheableFactory Members

        public CacheManagement.ICacheable CreateObject(CacheManagement.IKey key)
        {
            return m_factory.CreateCachedObjectForExport(key);
        }

        #endregion
        public OpCachedDoorExportFactory(CacheManagement.ICacheableExportFactory exportFactory)
        {
            m_factory = exportFactory;
        }

    }

    /// <summary>
    /// Immutable cache entry pairing a key with a representation map. GetKey and GetValue expose
    /// them through the ICacheable interface, with the value typed as object.
    /// </summary>
    public class OpCachedDoorExport : Ifc.Interop.CacheManagement.ICacheable
    {
        #region Implementation
        Ifc.Interop.CacheManagement.IKey m_key;
        Ifc.FrameWork.FwRepresentationMap m_value;

        public Ifc.Interop.CacheManagement.IKey Key
        {
            get
            {
                return m_key;
            }
        }
        public Ifc.FrameWork.FwRepresentationMap Value
        {
            get
            {
                return m_value;
            }
        }
        #endregion
        #region constructor
        public OpCachedDoorExport(Ifc.Interop.CacheManagement.IKey key, Ifc.FrameWork.FwRepresentationMap value)
        {
            m_key = key;
            m_value = value;
        }
        #endregion
        #region ICacheable Members

        public CacheManagement.IKey GetKey()
        {
            return this.Key;
        }

        public object GetValue()
        {
            return this.Value;
        }
        #endregion
    }
}
