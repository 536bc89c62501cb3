/*
 * Exports a Zone from the drawing as an IFC occupant. Export reads the GUID and name from the
 * source object and opens it as a Zone. It fills an FwOccupant with name, organization name,
 * description and object type, passes it to the attribute and property-set exporters, and then
 * calls Generate. The setAttributes override reads Description and PredefinedType from a property
 * set, maps the type text onto enumOccupantType and then defers to the base class. I/O, memory and
 * external errors abort the shared controller, while other failures are only logged.
 * SetClassification tags the source entity with the occupant classification inside its own
 * transaction.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.Interop.res;
using Autodesk.Aec.Arch.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// OpOccupant class deals with translating an Architectural zone to an IFC Occupant
    /// </summary>
    internal class OpOccupant : OpObjectBase
    {
        #region Internal Static Constant fields




        /// <summary>
        /// Serves two roles: it is the property set name returned by IfcAttributePPSetString, and
        /// it is the name Export passes to ExportAttributes.
        /// </summary>
        public static readonly string s_propIfcOccupant = "IfcOccupant";
        /// <summary>
        /// Property names that setAttributes looks up in that property set.
        /// </summary>
        public static readonly string s_propDefPredefinedType = "PredefinedType";
        public static readonly string s_propDesc = "Description";





        #endregion

        #region Private Virtual methods
        /// <summary>
        /// Return base property set name for this occupant
        /// </summary>
        protected override string IfcAttributePPSetString()
        {
            // The base class uses this name to locate the property set definition for occupant
            // attributes.
            return s_propIfcOccupant;
        }

        #endregion

        #region Internal Virtual Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public OpOccupant(ObjectId id, Matrix3d transformation)
            : base(id, string.Empty, transformation)
        {     
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OpOccupant(FwObjectBase obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Export method
        /// </summary>
        public override void Export()
        {
            // Checked before any work, so a stopped controller means nothing is read, no warning
            // baseline is taken, and the finally block below never runs.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            // Baseline for the finally block, which reports one summary warning if any warnings
            // were logged during this export, even when an exception was caught.
            int beforeCount = AppLogger.GetMessageStackWarningCount();
            try
            {
                string guid = GetGUIDFromAECObject();
                string name = GetNameFromAECObject(AecIfcInteropCommon.OCCUPANT);

                FwOccupant fwOccupant = new FwOccupant(ref guid, ref name);


                // The cast yields null for any object that is not a Zone. That case is logged as
                // an export error and the method returns without assigning FwObject.
                Zone zone = AcadObjectId.GetObject(OpenMode.ForRead) as Zone;

                if (zone == null)
                {
                    string msg = string.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpOccupant", AcadObjectId);
                    OpLogger.LogAppError(this, msg);
                    return;
                }

                // Falls back to the zone's own name only when GetNameFromAECObject produced
                // nothing. OrgnizationName below is always set to the zone name, whatever Name
                // ended up as.
                if (string.IsNullOrEmpty(fwOccupant.Name))
                {
                    fwOccupant.Name = zone.Name;
                }
                fwOccupant.OrgnizationName = zone.Name;
                fwOccupant.Description = GetDescriptionFromAECObject();
                fwOccupant.ObjectType = GetIfcObjectTypeFromAECObject();


                // The occupant is stored as FwObject before the exporters run, because
                // ExportAttributes and OpPropertySetsExporter both receive FwObject and write into
                // it.
                FwObject = fwOccupant;

                ExportAttributes(s_propIfcOccupant, zone, FwObject);

                OpPropertySetsExporter occPropSetExporter = new OpPropertySetsExporter(zone, FwObject);
                occPropSetExporter.Export();

                // Generate runs last, after the attributes and property sets have filled the
                // object. If an earlier step throws, it is skipped.
                FwObject.Generate();
                
            }
            catch (System.IO.IOException ex)
            {
                // I/O, out-of-memory and external (COM/interop) failures put the shared controller
                // into the Error state with a matching sub-state, which ends the whole operation
                // rather than just this object.
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorIO);
            }
            catch (System.OutOfMemoryException ex)
            {
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.ErrorOOM);
            }
            catch (ExternalException ex)
            {
                OpLogger.LogAppException(this, ex);
                AbortOperation(ControllerState.Error, ControllerSubState.Undefined);
            }
            catch (FwException ex)
            {
                // Framework and other exceptions are logged with an export error message, but
                // AbortOperation is not called, so the controller state is left unchanged.
                OpLogger.LogAppException(this, ex);
                String msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_EXCEPTION, "OpOccupant", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            catch (System.Exception ex)
            {
                OpLogger.LogAppException(this, ex);
                String msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_SYSTEM_EXCEPTION, "OpOccupant", AcadObjectId);
                msg += Environment.NewLine;
                OpLogger.LogAppError(this, msg);
            }
            finally
            {
                // Any difference from the baseline means at least one warning was added since the
                // count was taken, whether by the try body or by a catch handler.
                if (beforeCount != AppLogger.GetMessageStackWarningCount())
                {
                    string msg = String.Format(AecIfcInteropCommon.MSG_ERR_EXPORT_WITH_WARNING, "OpOccupant", AcadObjectId);
                    msg += Environment.NewLine;
                    OpLogger.LogAppWarning(this, msg);
                }
            }
        }

        /// <summary>
        /// Set attributes
        /// </summary>
        protected override void setAttributes(ObjectId idPPsetDef, DBObject aecObject, FwObjectBase fwObject)
        {
            // These guards return without calling base.setAttributes, so an invalid definition id
            // or an object with no database gets no attributes at all.
            if (aecObject == null)
                return;

            if (!OpUtils.IsValidObjectId(idPPsetDef))
                return;

            Database db = aecObject.Database;
            if (db == null)
                return;

            // Only FwOccupant targets receive the occupant-specific fields. Any other framework
            // object falls straight through to the base class's general attributes.
            if (fwObject is FwOccupant)
            {
                FwOccupant fwOccupant = fwObject as FwOccupant;
                if (fwOccupant == null)
                    return;

                //Description
                object attrData = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, OpOccupant.s_propDesc);
                // Only a non-empty string overrides the Description already on the occupant, for
                // example the value Export took from the object. A non-string value or an empty
                // string keeps the existing one.
                if (attrData != null)
                {
                    string attrString = string.Empty;
                    if (attrData is string)
                        attrString = attrData as string;
                    if (attrString != string.Empty)
                    {
                        fwOccupant.Description = attrString;
                    }
                }

                // The same attrData variable is reused for the PredefinedType value.
                attrData = OpPropertySetUtils.GetPropertyData(db, aecObject, idPPsetDef, OpOccupant.s_propDefPredefinedType);
                if (attrData != null)
                {
                    // A non-string value leaves attrString empty, so OccupantType is not touched.
                    string attrString = string.Empty;
                    if (attrData is string)
                        attrString = attrData as string;

                    if (attrString != null)
                    {
                        if (attrString != string.Empty)
                        {
                            // Each enum member's name, with any leading 'k' characters trimmed, is
                            // compared to the text ignoring case. For example, "owner", "Owner"
                            // and "OWNER" all match OWNER.
                            if (string.Compare(attrString, enumOccupantType.OWNER.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fwOccupant.OccupantType = enumOccupantType.OWNER;
                            }
                            else
                            {
                                if (string.Compare(attrString, enumOccupantType.TENANT.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    fwOccupant.OccupantType = enumOccupantType.TENANT;
                                }
                                else
                                {
                                    if (string.Compare(attrString, enumOccupantType.CLEANING.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        fwOccupant.OccupantType = enumOccupantType.CLEANING;
                                    }
                                    else
                                    {
                                        if (string.Compare(attrString, enumOccupantType.DRIVING.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            fwOccupant.OccupantType = enumOccupantType.DRIVING;
                                        }
                                        else
                                        {
                                            if (string.Compare(attrString, enumOccupantType.MAINTENANCE.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                            {
                                                fwOccupant.OccupantType = enumOccupantType.MAINTENANCE;
                                            }
                                            else
                                            {
                                                if (string.Compare(attrString, enumOccupantType.MAINTENANCEWORKER.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                                {
                                                    fwOccupant.OccupantType = enumOccupantType.MAINTENANCEWORKER;
                                                }
                                                else
                                                {
                                                    if (string.Compare(attrString, enumOccupantType.NOTDEFINED.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                                    {
                                                        fwOccupant.OccupantType = enumOccupantType.NOTDEFINED;
                                                    }
                                                    else
                                                    {
                                                        // The last recognized name. After it, any other
                                                        // non-empty text falls through to NULL.
                                                        if (string.Compare(attrString, enumOccupantType.USERDEFINE.ToString().TrimStart('k'), StringComparison.OrdinalIgnoreCase) == 0)
                                                        {
                                                            fwOccupant.OccupantType = enumOccupantType.USERDEFINE;
                                                        }
                                                        else
                                                        {
                                                            // Unrecognized text such as "Visitor" sets
                                                            // OccupantType to NULL, unlike empty or non-string
                                                            // data, which leaves the previous value in place.
                                                            fwOccupant.OccupantType = enumOccupantType.NULL;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // general attributes

            base.setAttributes(idPPsetDef, aecObject, fwObject);
        }


        /// <summary>
        /// Import method
        /// </summary>
        public override void Import()
        {
        }

        /// <summary>
        /// Classify all the exported occupant
        /// </summary>
        protected void SetClassification()
        {
            // The working database is used here, not the entity's own database. This assumes
            // AcadObjectId belongs to the drawing currently being worked on.
            enumIfcObjectClassification classification = enumIfcObjectClassification.kIfcOccupant;
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            if (OpUtils.IsValidObjectId(this.AcadObjectId))
            {
                // Nothing is classified until an occupant has been exported and stored in
                // FwObject. An Export that returned before assigning it leaves the entity
                // untouched.
                if (this.FwObject != null)
                {
                    using (Transaction tr = tm.StartTransaction())
                    {
                        // The object is opened for write because its Classifications collection
                        // may be changed below.
                        DBObject dbo = tm.GetObject(this.AcadObjectId, OpenMode.ForWrite);
                        if (dbo is Autodesk.Aec.DatabaseServices.Entity)
                        {
                            Autodesk.Aec.DatabaseServices.Entity entity = dbo as Autodesk.Aec.DatabaseServices.Entity;

                            ObjectId classObjId = ObjectId.Null;
                            // Create reports through its return value and the out id whether a
                            // classification object for kIfcOccupant is available. The entity is
                            // changed only when both checks pass.
                            bool created = OpIfcObjectClassification.Create(classification, out classObjId);
                            if (created && OpUtils.IsValidObjectId(classObjId))
                            {
                                // The Contains check keeps repeated calls from adding the same
                                // classification twice.
                                if (!entity.Classifications.Contains(classObjId))
                                {
                                    entity.Classifications.Add(classObjId);
                                }
                            }
                        }
                        // The commit runs even when the object is not an AEC entity or nothing was
                        // added, so the transaction always ends committed rather than disposed
                        // uncommitted.
                        tr.Commit();
                    }
                }
            }
        }

        #endregion
    }
}
