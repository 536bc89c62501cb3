/*
 * Exports AutoCAD lines, arcs, 2D polylines and 3D polylines, or a bare transformation, as IFC
 * virtual elements through the framework layer. Import does nothing. Export checks the shared
 * controller state, records the logger's warning count, then builds an FwVirtualElement with a
 * GUID, name, description, container and placement, and generates it on request. For a real
 * object, the placement combines the stored transformation with the entity's ECS, read inside a
 * transaction. Otherwise the stored transformation is used alone. Exceptions are logged, and IO,
 * out-of-memory and external exceptions also abort the operation through the controller.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Autodesk.Aec.Ifc.Interop.Controllers;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Class of OpVirtualElement
    /// </summary>
    internal class OpVirtualElement : OpProductBase
    {
        /// <summary>
        /// Static readonly strings
        /// </summary>
        public readonly static string VIRTUALELEMENT = "VIRTUALELEMENT";

        /// <summary>
        /// Member variable to indicate whether this is real Autodesk AEC virtual element
        /// </summary>
        private bool m_isRealObj = true;

        /// <summary>
        /// Constructor for real Autodesk AEC virtual element
        /// </summary>
        /// <param name="id">id of the real element</param>
        /// <param name="transformation">transformation of the real element</param>
        /// <param name="isRealObj">whether it is real obj</param>
        public OpVirtualElement(ObjectId id, Matrix3d transformation, bool isRealObj)
            : base(id, transformation)
        {
            // Overrides the field default of true. The two-argument constructor leaves the element
            // marked as real.
            m_isRealObj = isRealObj;
        }

        /// <summary>
        /// Constructor for real Autodesk AEC virtual element
        /// </summary>
        /// <param name="id">id of the real element</param>
        /// <param name="transformation">transformation of the real element</param>
        public OpVirtualElement(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        /// <summary>
        /// Constructor from IFC
        /// </summary>
        /// <param name="obj">IFC object</param>
        public OpVirtualElement(FrameWork.FwProductBase obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Export method for OpVirtualElement class
        /// </summary>
        /// <param name="generateFwObject">whether to generate framework IFC entity in the framework</param>
        public override void Export(bool generateFwObject)
        {
            // When the controller is stopped, no framework object is built and FwObject is left
            // untouched.
            if (OpDefaultStateController.GetInstance().GetControllerState()== ControllerState.Stopped)
            {
                Common.AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // This baseline is compared in the finally block to detect warnings raised anywhere
            // during this export, including on the early return below.
            int errorCount = Common.AppLogger.GetMessageStackWarningCount();
            try
            {
                if (m_isRealObj)
                {
                    // Unsupported classes log an info message and return. The finally block still
                    // runs its warning comparison.
                    if (!IsSupported(AcadObjectId))
                    {
                        Common.AppLogger.LogInfo("OpVirtualElement does not support " + AcadObjectId.ObjectClass.Name);
                        return;
                    }
                    string name = GetNameFromAECObject(VIRTUALELEMENT);
                    // The GUID is derived from the AutoCAD object id, whereas the non-real branch
                    // generates a fresh GUID with no source.
                    string guid = OpGuidGenerator.GenerateGUID(AcadObjectId);
                    FrameWork.FwVirtualElement virtualElement = new FrameWork.FwVirtualElement(ref guid, ref name);
                    virtualElement.Description = GetDescriptionFromAECObject();
                    // The cast yields null when the container's framework object is not a spatial
                    // element. That null is then passed into the placement as its container.
                    virtualElement.Container = Container.FwObject as FrameWork.FwSpatialElementBase;
                    // FwObject must be assigned before the placement step, because the placement
                    // is set through this.FwObject.
                    this.FwObject = virtualElement;

                    // Create placement for the ifc virtual element
                    ObjectId id = AcadObjectId;
                    Database db = id.Database;
                    TransactionManager tm = db.TransactionManager;
                    using (Transaction tr = tm.StartTransaction())
                    {
                        // All four classes accepted by IsSupported derive from Entity, so the cast
                        // succeeds for any object that passed the check above.
                        Entity ent = tm.GetObject(AcadObjectId, OpenMode.ForRead) as Entity;
                        // The result is m_transformation times the entity ECS, so the ECS is
                        // applied first. With an identity ECS, the placement equals the stored
                        // transformation.
                        Matrix3d wcsMatrix = this.m_transformation.PostMultiplyBy(ent.Ecs);
                        FrameWork.FwCoordinate coord = OpUtils.AcadCoord3dToFwCoord(wcsMatrix.CoordinateSystem3d);
                        FrameWork.FwProductBase cont = virtualElement.Container;
                        this.FwObject.Placement = new FrameWork.FwPlacement(ref coord, ref cont);
                        // The transaction only reads. Committing ends it normally before the using
                        // block disposes it.
                        tr.Commit();
                    }
                }
                else
                {
                    // With no AEC source object, there is nothing to take a name or description
                    // from, so both stay empty.
                    string name = string.Empty;
                    string guid = OpGuidGenerator.GenerateGUID();
                    FrameWork.FwVirtualElement virtualElement = new FrameWork.FwVirtualElement(ref guid, ref name);
                    virtualElement.Description = string.Empty;
                    virtualElement.Container = Container.FwObject as FrameWork.FwSpatialElementBase;
                    this.FwObject = virtualElement;

                    // coordinate and placement
                    Matrix3d wcsMatrix = m_transformation;
                    FrameWork.FwCoordinate coord = OpUtils.AcadCoord3dToFwCoord(wcsMatrix.CoordinateSystem3d);
                    FrameWork.FwProductBase cont = virtualElement.Container;
                    this.FwObject.Placement = new FrameWork.FwPlacement(ref coord, ref cont);
                }

                // When false, the element is fully built with its placement, but Generate is not
                // called here.
                if (generateFwObject)
                {
                    ((FrameWork.FwObjectBase)this.FwObject).Generate();
                }
            }
            catch (System.IO.IOException ioex)
            {
                OpLogger.LogAppException(this, ioex);
                // IO, out-of-memory and external errors abort the whole operation with an error
                // substate. Framework and other exceptions only log an error message, and the
                // operation continues.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (OutOfMemoryException oom)
            {
                OpLogger.LogAppException(this, oom);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException eEx)
            {
                OpLogger.LogAppException(this, eEx);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FrameWork.FwException e)
            {
                OpLogger.LogAppException(this, e);
                // The message is formatted with the class name and the AutoCAD object id, and a
                // newline is appended.
                string errMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpVirtualElement",
                                              AcadObjectId) + Environment.NewLine;
                OpLogger.LogAppError(this, errMsg);
            }
            catch (Exception ex)
            {
                OpLogger.LogAppException(this, ex);
                string errMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                                              "OpVirtualElement", AcadObjectId) + Environment.NewLine;
                OpLogger.LogAppError(this, errMsg);
            }
            finally
            {
                // Any warning count different from the baseline, even from a path that also logged
                // an error, adds one summary warning for this element.
                if (errorCount != Common.AppLogger.GetMessageStackWarningCount())
                {
                    string errMsg = string.Format(res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpVirtualElement",
                                                  AcadObjectId) + Environment.NewLine;
                    OpLogger.LogAppWarning(this, errMsg);
                }
            }
        }

        /// <summary>
        /// Import method for OpVirtualElement class
        /// </summary>
        public override void Import()
        {
            //// No support for importing virtual element, ignore.
        }

        /// <summary>
        /// Check whether input obj is supported by the class
        /// </summary>
        /// <param name="objId">obj to check</param>
        /// <returns>true if support, false otherwise</returns>
        public static bool IsSupported(ObjectId objId)
        {
            // Invalid ids are rejected before ObjectClass is read from them.
            if (!OpUtils.IsValidObjectId(objId))
                return false;

            RXClass lineClass = RXObject.GetClass(typeof(Line));
            RXClass arcClass = RXObject.GetClass(typeof(Arc));
            RXClass poly2dClass = RXObject.GetClass(typeof(Polyline));
            RXClass poly3dClass = RXObject.GetClass(typeof(Polyline3d));
            // This is an exact class comparison. A subclass of these types has its own RXClass and
            // is rejected.
            if (objId.ObjectClass.Equals(lineClass) || 
                objId.ObjectClass.Equals(arcClass) ||
                objId.ObjectClass.Equals(poly2dClass) ||
                objId.ObjectClass.Equals(poly3dClass))
                return true;

            return false;
        }
    }

}
