/*
 * Exports an AEC zone to IFC by building an FwZone from the AEC object's GUID, name, description
 * and object type; importing a zone is not supported and throws. Export() always generates the
 * framework object, while Export(false) only builds it and stores it in FwObject. Each run first
 * checks the shared controller state and does nothing once it is Stopped. It also compares the
 * logger's warning count before and after, so that any warnings raised during the run are summed
 * up in one zone-level warning.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using adWin = Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.PropertyData.DatabaseServices;

using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using System.IO;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Aec.PropertyData;

using Autodesk.AutoCAD.ApplicationServices.Core;


using Autodesk.Aec.ApplicationServices;
using Autodesk.Aec.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// OpZone is temporarily stub as import zone in AEC is not yet supported.
    /// </summary>
    internal class OpZone : OpObjectBase
    {
        /// <summary>
        /// Property set name handed back by IfcAttributePPSetString below.
        /// </summary>
        public static readonly String s_propIfcZone = "IfcZone";

        protected override String IfcAttributePPSetString()
        {
            return s_propIfcZone;
        }

        /// <summary>
        /// Constructor for Acad object for Export. Separated from IFC object due to inconsistent
        /// IfcObjectDefinition (entity id, GUID, Name ...)
        /// </summary>
        public OpZone(ObjectId id, Matrix3d transformation)
            : base(id, String.Empty, transformation)
        {
        }
        
        /// <summary>
        /// Constructor for IFC object for Import IFC
        /// </summary>
        public OpZone(FwProductBase obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Generates a Fw object and stores it to FwObject. The Fw Object will call Export
        /// on each pset and py class to write out the actual IFC data
        /// </summary>
        public override void Export()
        {
            Export(true);
        }

        public void Export(bool generateFwObject)
        {
            // A Stopped controller means the run was cancelled, so no FwZone is built and FwObject
            // is left as it was; the finally block below is not reached on this path.
            if (OpDefaultStateController.GetInstance().GetControllerState() ==
                ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }

            // Snapshot of the warning count; the finally block compares against it to tell whether
            // this export added any warnings.
            Int32 warningCountBeforeGen = AppLogger.GetMessageStackWarningCount();
            try
            {
                String strGuid = GetGUIDFromAECObject();
                String strName = GetNameFromAECObject(
                    Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon.ZONE);
                FwZone fwObject = new FwZone(ref strGuid, ref strName);

                fwObject.Description = GetDescriptionFromAECObject();
                fwObject.ObjectType = GetIfcObjectTypeFromAECObject();
                // FwObject is set before Generate runs, so it already holds the zone even if
                // Generate throws.
                FwObject = fwObject;

                // With generateFwObject false, the zone is built and stored but Generate is not
                // called.
                if (generateFwObject)
                {
                    FwObject.Generate();
                }
            }
            catch (System.IO.IOException ioEx)
            {
                OpLogger.LogAppException(this, ioEx);
                // IO, out-of-memory and external errors abort the whole operation through the
                // controller state, each with its own sub-state.
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException oomEx)
            {
                OpLogger.LogAppException(this, oomEx);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (System.Runtime.InteropServices.ExternalException extEx)
            {
                OpLogger.LogAppException(this, extEx);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException fwex)
            {
                // Framework and other exceptions are logged with the zone's object id and an error
                // message, but AbortOperation is not called, unlike in the IO, memory and external
                // cases.
                OpLogger.LogAppException(this, fwex);
                String errorMsg = String.Format(
                                  res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION,
                                  "OpZone", AcadObjectId);
                errorMsg += System.Environment.NewLine;
                OpLogger.LogAppError(this, errorMsg);
            }
            catch (Exception sysex)
            {
                OpLogger.LogAppException(this, sysex);
                String errorMsg = String.Format(
                                  res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION,
                                  "OpZone", AcadObjectId);
                errorMsg += System.Environment.NewLine;
                OpLogger.LogAppError(this, errorMsg);
            }
            finally
            {
                // Runs after success and after every caught exception, so a zone that logged
                // warnings is reported even when its export also failed.
                if (warningCountBeforeGen != AppLogger.GetMessageStackWarningCount())
                {
                    String errorMsg = String.Format(
                                    res.AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING,
                                    "OpZone", AcadObjectId);
                    errorMsg += System.Environment.NewLine;
                    OpLogger.LogAppWarning(this, errorMsg);
                }
            }
        }

        /// <summary>
        /// No Import zone yet
        /// </summary>
        public override void Import()
        {
            // Zone import is not supported; any caller that imports an OpZone gets a
            // NotImplementedException.
            throw new NotImplementedException(
                "OpZone Import is not yet implemented"
                );
        }
    }
}
