/*
 * Opens a host drawing, walks its model space for block references whose definitions come from
 * external or overlay references, and copies the "IfcBaseProperty" GUID property set of each
 * supported architectural object inside them onto the host, attached through that reference.
 * OpGuidController.Takeover drives the walk and hands each xref's entity ids to ProcessObjectIds,
 * which filters by runtime class name and calls GuidTakeoverHelper.TakeoverGuid. TakeoverGuid runs
 * three transactions in order: ensure a matching set definition exists, attach a property set
 * through the reference path, then copy the source values. Every loop pumps Windows messages and
 * checks a shared controller state, so a Stopped state cancels the work. The host is saved only
 * when the largest xref file size does not predict running out of memory.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Autodesk.Aec.Ifc.Common;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.PropertyData.DatabaseServices;
using System.Diagnostics;


namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    internal class OpGuidController
    {
        /// <summary>
        /// Largest byte length seen among the xref files that exist on disk during a Takeover pass.
        /// It starts at zero, only grows, and is passed to
        /// OpImportController.IsExpectingOutOfMemory. Example: xrefs of 2 MB and 5 MB leave it at 5
        /// MB.
        /// </summary>
        long m_largestKnownMemSizeRequired;  // count the file sizes to make sure optimize threshold is set conservatively
        /// <summary>
        /// Path of the drawing that Takeover opens and later saves back to. It is empty until a
        /// constructor sets it.
        /// </summary>
        string m_dwgHost = string.Empty;
        
        /// <summary>
        /// Takes the host path from the repository's first xref file name, at index 0. The ref
        /// parameter is never reassigned here.
        /// </summary>
        public OpGuidController(ref OpDwgRepository dwgRep)
        {
            DwgHost = dwgRep.GetXrefFileName(0);
            Initialize();
        }

        public OpGuidController(string dwgHost)
        {
            DwgHost = dwgHost;
            Initialize();
        }

        private void Initialize()
        {
            // Nothing to do here at this time
        }

        public string DwgHost
        {
            get
            {
                return m_dwgHost;
            }
            set
            {
                m_dwgHost = value;
            }
        }

        /// <summary>
        /// Returns true only when the host drawing was processed, saved under DwgHost and closed
        /// with save. The early returns before the try block leave no document open and the
        /// controller state unchanged. After that point, any false result is handled in the finally
        /// block.
        /// </summary>
        public bool Takeover()
        {
            bool bRetVal = false;

            // Pumping messages first lets a pending cancel request reach the controller state
            // before the check reads it.
            Application.DoEvents();
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return false;
            }

            if (!System.IO.File.Exists(DwgHost))
            {
                string msg = string.Format("Ignoring GUID takeover processing because {0} does not exist",
                    DwgHost);
                AppLogger.LogWarning(msg);
                return false;
            }

            Autodesk.AutoCAD.ApplicationServices.Document dwgXrefDoc = null;
            // The last argument opens the host for editing rather than read-only, since the walk
            // below opens objects for write and the drawing is saved afterwards.
            dwgXrefDoc = Autodesk.AutoCAD.ApplicationServices.DocumentCollectionExtension.Open(
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager, DwgHost, false);
            Database dbXref = dwgXrefDoc.Database;

            // The original suppress setting is captured so the finally block can restore it. The
            // check that follows confirms the new value took effect; if it did not, the method
            // returns false before entering the try block.
            bool origSuppressSetting = Autodesk.Aec.Ifc.Customized.InteropDwgUtils.GetSuppressReferencedObjects();
            Autodesk.Aec.Ifc.Customized.InteropDwgUtils.SetSuppressReferencedObjects(true); //workaround to make sure Aec Objects get ObjectIds from their xref'd property sets
            if (!Autodesk.Aec.Ifc.Customized.InteropDwgUtils.GetSuppressReferencedObjects())
            {
                AppLogger.LogError("Property set optimization failed, GUID takeover is aborted.");
                return false;
            }

            try
            {
                using (dwgXrefDoc.LockDocument())
                {
                    // Switching the working database matters because ProcessObjectIds and
                    // TakeoverGuid read HostApplicationServices.WorkingDatabase for their target
                    // database and transaction manager. They therefore act on the host drawing
                    // opened here.
                    HostApplicationServices.WorkingDatabase = dbXref;

                    ObjectId xrefId = new ObjectId();
                    ObjectId btrId = new ObjectId();
                    BlockReference br = null;

                    TransactionManager tm = dbXref.TransactionManager;
                    // TakeoverGuid starts and commits its own transactions on this same manager
                    // while this one is still open. Those nested commits only become permanent
                    // when this outer transaction commits.
                    using (Transaction trans = tm.StartTransaction())
                    {
                        // Loop through entities in the model space to find xrefs
                        // Once we find an xref we can take over the GUIDs from the xref'd entities
                        ObjectId msId = dbXref.BlockTableId;
                        BlockTable bt = tm.GetObject(dbXref.BlockTableId,
                                           OpenMode.ForRead) as BlockTable;
                        // Only model space is searched. Block references in paper space layouts,
                        // or nested inside other blocks, are not visited by this loop.
                        ObjectId contSpaceId = bt[BlockTableRecord.ModelSpace];
                        BlockTableRecord contSpace = tm.GetObject(contSpaceId,
                                          OpenMode.ForWrite) as BlockTableRecord;

                        using (BlockTableRecordEnumerator it = contSpace.GetEnumerator())
                        {
                            it.Reset();
                            while (it.MoveNext())
                            {
                                Application.DoEvents();
                                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                                {
                                    AppLogger.LogDebug("Import/Export cancelled in GUID takeover");
                                    return false;
                                }

                                // Entities that are not block references give null through the
                                // 'as' cast and are skipped.
                                br = tm.GetObject(it.Current,
                                   OpenMode.ForWrite) as BlockReference;

                                if (br != null)
                                {
                                    btrId = br.BlockTableRecord;
                                    BlockTableRecord btrFound = tm.GetObject(btrId,
                                        OpenMode.ForWrite) as BlockTableRecord;

                                    ObjectId xrefBtrId = btrFound.ObjectId;
                                    // Only a non-empty path naming an existing file adds to the
                                    // size maximum. The measure is the file's byte length on disk.
                                    string xrefPath = btrFound.PathName;
                                    if (!string.IsNullOrEmpty(xrefPath) && System.IO.File.Exists(xrefPath))
                                    {
                                        long xrefFileSizeBytes = new System.IO.FileInfo(xrefPath).Length;
                                        if (xrefFileSizeBytes > m_largestKnownMemSizeRequired)
                                        {
                                            m_largestKnownMemSizeRequired = xrefFileSizeBytes;
                                        }
                                    }

                                    if (btrFound != null)
                                    {
                                        // Only external and overlay references qualify; ordinary
                                        // block definitions fall through without processing.
                                        if (btrFound.IsFromExternalReference ||
                                                btrFound.IsFromOverlayReference)
                                        {
                                            xrefId = btrFound.ObjectId;
                                            if (xrefId.IsValid && btrId.IsValid)
                                            {
                                                ObjectIdCollection idsInRecord = GetObjectIdsInRecord(btrFound);
                                                // The block reference id is passed both as xrefId
                                                // and as btrId. ProcessObjectIds therefore builds an
                                                // empty insert path, and the reference becomes the
                                                // only container used to reach each object.
                                                ProcessObjectIds(idsInRecord, br.ObjectId,
                                                   br.ObjectId, xrefPath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A cancel inside the loop returns before this commit. The transaction is
                        // then disposed uncommitted, so changes made through it and its nested
                        // transactions are rolled back.
                        trans.Commit();
                    }

                    try
                    {
                        // Runs after the outer commit and before the memory check and save.
                        Autodesk.Aec.Ifc.Customized.InteropDwgUtils.ForcePropSetContainersToUpdateReferences(dbXref);
                        // When the largest xref size predicts running out of memory, the host is
                        // not saved. bRetVal stays false, which leads the finally block to discard
                        // the document.
                        if (OpImportController.IsExpectingOutOfMemory(m_largestKnownMemSizeRequired))
                        {
                            bRetVal = false; // Don't save
                            AppLogger.LogError("Out of memory expected.");
                        }
                        else
                        {
                            // Writes the database back to the same path it was opened from.
                            dbXref.SaveAs(DwgHost, (SecurityParameters)null);
                            Trace.WriteLine("Save DWG in GUID Takeover to main host");
                            bRetVal = true;
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception acadEx)
                    {
                        bRetVal = false;
                        AppLogger.LogException(acadEx);
                    }
                    catch (System.Exception ex)
                    {
                        bRetVal = false;
                        AppLogger.LogException(ex);
                    }                    
                }

                // CloseAndSave runs only after SaveAs succeeded. It sits outside the lock block,
                // so the document lock has already been released.
                if (bRetVal)
                {
                    Autodesk.AutoCAD.ApplicationServices.DocumentExtension.CloseAndSave(dwgXrefDoc, DwgHost); // buf #10383
                }
            }
            catch (System.Exception ex)
            {
                bRetVal = false;
                AppLogger.LogException(ex);
            }
            finally
            {
                // Any false result reached inside the try, including a cancel in the loop, closes
                // the document without saving and puts the active controller, if one exists, into
                // Error state. On every path through the try, the suppress setting is restored and
                // the database disposed.
                if (!bRetVal)
                {
                    AppLogger.LogError("System Error - Exiting GUID takeover operation");
                    Autodesk.AutoCAD.ApplicationServices.DocumentExtension.CloseAndDiscard(dwgXrefDoc);
                    IStatefulContoller statefulControler = OpDefaultStateController.GetInstance().GetActiveController();
                    if (statefulControler != null)
                    {
                        statefulControler.SetState(ControllerState.Error);
                    }
                }
                Autodesk.Aec.Ifc.Customized.InteropDwgUtils.SetSuppressReferencedObjects(origSuppressSetting);
                dbXref.Dispose();
            }

            return bRetVal;
        }

        /// <summary>
        /// Copies every entity id of the block definition into a new collection. A cancel midway
        /// returns an empty collection, so callers process nothing rather than a partial list.
        /// </summary>
        private ObjectIdCollection GetObjectIdsInRecord(BlockTableRecord xrefRecord)
        {
            ObjectIdCollection retObjectIds = new ObjectIdCollection();
            foreach (ObjectId objectId in xrefRecord)
            {
                Application.DoEvents();
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                {
                    AppLogger.LogDebug("Import/Export cancelled");
                    retObjectIds.Clear();
                    return retObjectIds;
                }
                retObjectIds.Add(objectId);
            }
            return retObjectIds;
        }

        /// <summary>
        /// For each id that opens as a block reference, collects the ids inside its definition.
        /// Each match replaces the earlier result, so ids [line, refA, refB] return only the
        /// contents of refB's definition. A cancel returns an empty collection.
        /// </summary>
        private ObjectIdCollection GetObjectsIdXrefs(ObjectIdCollection objectIds, TransactionManager tm)
        {
            ObjectIdCollection retObjectIds = new ObjectIdCollection();
            foreach (ObjectId objId in objectIds)
            {
                Application.DoEvents();
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                {
                    AppLogger.LogDebug("Import/Export cancelled");
                    retObjectIds.Clear();
                    return retObjectIds;
                }
                DBObject aecObjectOrRef = tm.GetObject(objId, OpenMode.ForRead);

                string rxclass = aecObjectOrRef.GetRXClass().Name;
                // The exact runtime class name is compared, so classes with any other name are not
                // matched even if they derive from block reference.
                if (rxclass.Equals("AcDbBlockReference"))
                {
                    BlockReference br = aecObjectOrRef as BlockReference;
                    if (br != null)
                    {
                        BlockTableRecord btrFound = tm.GetObject(br.BlockTableRecord,
                            OpenMode.ForRead) as BlockTableRecord;

                        retObjectIds = GetObjectIdsInRecord(btrFound);
                    }
                }
            }
            return retObjectIds;
        }

        /// <summary>
        /// Opens each id for write through the working database's transaction manager, which joins
        /// the caller's open transaction. It reads the object's GUID and sends supported class
        /// names to ProcessThisObject. btrIds receives btrId only when it differs from xrefId; with
        /// Takeover passing the same id twice, it stays empty. A cancel returns at once without the
        /// trace line.
        /// </summary>
        private void ProcessObjectIds(ObjectIdCollection objectIds, ObjectId xrefId,
           ObjectId btrId, string xrefDwg)
        {
            Autodesk.AutoCAD.DatabaseServices.Database localDb = HostApplicationServices.WorkingDatabase;
            ObjectIdCollection btrIds = new ObjectIdCollection();
            if (!btrId.Equals(xrefId))
            {
                btrIds.Add(btrId);
            }

            TransactionManager tmLocal = localDb.TransactionManager;

            string retGUID = string.Empty;
            string objType = string.Empty;
            foreach (ObjectId objId in objectIds)
            {
                Application.DoEvents();
                if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
                {
                    AppLogger.LogDebug("Import/Export cancelled");
                    return;
                }
                DBObject aecObject = tmLocal.GetObject(objId, OpenMode.ForWrite);

                objType = aecObject.GetRXClass().Name;
                retGUID = GuidTakeoverHelper.GetGUID(aecObject);

                // Objects without a GUID are logged and skipped before they are counted.
                if (string.IsNullOrEmpty(retGUID))
                {
                    AppLogger.LogError(string.Format("{0} {1} has no GUID", objType, objId.ToString()));
                    continue;
                }

                // Counts every object that has a GUID by class name, including classes that the
                // default branch later rejects.
                OpObjectCount.GetInstance().AddObject(objType);

                // Each listed class name takes the same path. Any other class only logs a warning
                // and keeps its existing data.
                switch (objType)
                {
                    case "AecDbWall":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbDoor":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbWindow":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbOpening":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecsDbMember":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbSlab":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbSpace":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbMvBlockRef":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbCurtainWallLayout":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    case "AecDbRoofSlab":
                        ProcessThisObject(aecObject, xrefId, btrIds, retGUID, xrefDwg);
                        break;
                    default:
                        AppLogger.LogWarning("Not taking over GUID for " + objType + " in this release.");
                        break;
                }
            }
            Trace.WriteLine(string.Format("Processed objects = {0}", objectIds.Count));
        }

        /// <summary>
        /// The property set name is fixed to "IfcBaseProperty". A failure is logged with the
        /// object's GUID and is not reported back to ProcessObjectIds.
        /// </summary>
        private void ProcessThisObject(DBObject obj, ObjectId xrefId,
           ObjectIdCollection btrIds, string strGUID, string xrefDwg)
        {
            Application.DoEvents();
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            if (!GuidTakeoverHelper.TakeoverGuid(obj, xrefId, btrIds, "IfcBaseProperty"))
            {
                AppLogger.LogError(string.Format("Error encountered taking over GUID {0}", strGUID));
            }
        }
    }

    internal class GuidTakeoverHelper
    {
        /// <summary>
        /// Three transactions run in sequence on the working database's manager, and each success
        /// flag is set only after its commit. Definitions are read from the database that owns
        /// objSource, while the new definition and the attached set go to the working database.
        /// Returns false on cancel, on an empty source definition dictionary, when no source set is
        /// found, or on an AutoCAD runtime exception. Other exception types are not caught here and
        /// reach the caller.
        /// </summary>
        public static bool TakeoverGuid(DBObject objSource, ObjectId blkRefId,
                   ObjectIdCollection insertPathIds, String propsetName)
        {

            Application.DoEvents();
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return false;
            }

            try
            {
                Autodesk.AutoCAD.DatabaseServices.Database localDb = HostApplicationServices.WorkingDatabase;
                Autodesk.AutoCAD.DatabaseServices.Database searchDb = objSource.Database;

                TransactionManager tmLocal = localDb.TransactionManager;

                PropertySet propSourceCopy = null;
                bool bCloneOk = false;
                bool bTakeoverOk = false;
                bool bCloneDataOk = false;

                using (Transaction tr = tmLocal.StartTransaction())
                {
                    using (DictionaryPropertySetDefinitions dictPropSetDefs = new DictionaryPropertySetDefinitions(searchDb))
                    {
                        Autodesk.AutoCAD.DatabaseServices.ObjectId pSetRecord = new Autodesk.AutoCAD.DatabaseServices.ObjectId();
                        // Returning here leaves the transaction uncommitted, so it is rolled back
                        // when the using block disposes it.
                        if (dictPropSetDefs.Records.Count == 0)
                        {
                            AppLogger.LogError("GuidTakeoverHelper.TakeoverGuid detected no property set definition records in database.");
                            return false;
                        }
                        else
                        {
                            pSetRecord = dictPropSetDefs.GetAt(propsetName);
                        }

                        // A null or invalid id skips cloning, but the transaction still commits
                        // and bCloneOk becomes true. propSourceCopy then stays null, so the data
                        // copy step never runs and the method returns false.
                        if ((!pSetRecord.IsNull) && (pSetRecord.IsValid))
                        {
                            // The object's own property set is opened through the working manager.
                            // propSourceCopy keeps it for the data copy in the third transaction.
                            ObjectId objIdPset = PropertyDataServices.GetPropertySet(objSource, pSetRecord);
                            propSourceCopy =
                               tmLocal.GetObject(objIdPset,
                                                 OpenMode.ForWrite) as PropertySet;
                            if (propSourceCopy != null)
                            {
                                ObjectId pSetDefId =
                                    propSourceCopy.PropertySetDefinition;
                                PropertySetDefinition propSetDef =
                                    tmLocal.GetObject(pSetDefId,
                                                      OpenMode.ForWrite) as PropertySetDefinition;

                                if (propSetDef != null)
                                {
                                    PropertyDefinitionCollection propDefCol = propSetDef.Definitions;
                                    // Only the first property definition is examined. Cloning
                                    // proceeds only when it is named "GUID", and that single
                                    // definition is the only one copied into the new set
                                    // definition.
                                    PropertyDefinition propDef = propDefCol[0];
                                    if (propDef.Name.Equals("GUID"))
                                    {
                                        // The applies-to filter is copied so the new definition
                                        // targets the same object classes as the source.
                                        StringCollection appliesToColl = new StringCollection();
                                        foreach (string strAppliesTo in propSetDef.AppliesToFilter)
                                        {
                                            appliesToColl.Add(strAppliesTo);
                                        }
                                        // The new definition is built from the working database's
                                        // standard defaults. It then takes name, description, data
                                        // type, visibility and read-only flag from the source GUID
                                        // property.
                                        using (PropertySetDefinition newPropSetDef =
                                               new PropertySetDefinition())
                                        {
                                            newPropSetDef.SetToStandard(localDb);
                                            newPropSetDef.SubSetDatabaseDefaults(localDb);
                                            newPropSetDef.SetAppliesToFilter(appliesToColl, false);

                                            PropertyDefinition newPropDef =
                                            new PropertyDefinition();
                                            newPropDef.SetToStandard(localDb);
                                            newPropDef.SubSetDatabaseDefaults(localDb);

                                            newPropDef.Name = propDef.Name;
                                            newPropDef.Description = propDef.Description;
                                            newPropDef.DataType = propDef.DataType;

                                            newPropDef.IsVisible = propDef.IsVisible;
                                            newPropDef.IsReadOnly = propDef.IsReadOnly;

                                            newPropSetDef.Definitions.Add(newPropDef);

                                            DictionaryPropertySetDefinitions localDictPropSetDefs =
                                                       new DictionaryPropertySetDefinitions(localDb);
                                            // An existing definition with the same name in the
                                            // working database is kept unchanged. When none
                                            // exists, the new record is added and handed to the
                                            // transaction.
                                            if (!localDictPropSetDefs.Has(propsetName, tr))
                                            {
                                                localDictPropSetDefs.AddNewRecord(propsetName, newPropSetDef);
                                                tmLocal.AddNewlyCreatedDBObject(newPropSetDef, true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        tr.Commit();
                        bCloneOk = true;
                    }
                }

                if (!bCloneOk)
                {
                    AppLogger.LogError("Transaction to clone GUID property set definition failed.");
                    return false;
                }

                Autodesk.AutoCAD.DatabaseServices.ObjectId propRecObjId = new Autodesk.AutoCAD.DatabaseServices.ObjectId();
                using (Transaction tr = tmLocal.StartTransaction())
                {
                    DictionaryPropertySetDefinitions dictPropSetDefs =
                           new DictionaryPropertySetDefinitions(localDb);

                    if (dictPropSetDefs.Records.Count > 0)
                    {
                        // Looks up the definition by name in the working database. The first
                        // transaction ensured it exists there whenever the source had a GUID
                        // definition.
                        propRecObjId = dictPropSetDefs.GetAt(propsetName); //"IfcBaseProperty"
                        if (!propRecObjId.IsNull)
                        {
                            //fix defect #961-100411: c3d/map: export ifcwallstandardcase doesnt have propset for 'construction type'
                            //the onus is on the caller to strip off root block reference line, not here
                            //which helper function does depends on how the caller sets the arguments
                            if (insertPathIds.Count > 0 && insertPathIds.Count == 1)
                            {
                                if (insertPathIds[0].Equals(blkRefId)) 
                                {
                                    insertPathIds.RemoveAt(0);
                                }
                            }
                            // Attaches a set of this definition to the object as reached through
                            // blkRefId and the insert path, rather than to the object directly.
                            PropertyDataServices.AddPropertySet(objSource.ObjectId,
                                     blkRefId, insertPathIds, propRecObjId);
                        }
                    }
                    tr.Commit();
                    bTakeoverOk = true;
                }

                if (!bTakeoverOk)
                {
                    AppLogger.LogError("Transaction to takeover GUID property failed.");
                    return false;
                }

                // start clone data
                if (!propRecObjId.IsNull && propRecObjId.IsValid &&
                    propSourceCopy != null)
                {
                    // Runs only when a definition id was found and the source set was opened.
                    // Otherwise bCloneDataOk stays false and the method returns false.
                    using (Transaction tr = tmLocal.StartTransaction())
                    {
                        // Reads back every property set reachable through the same reference path,
                        // including the one just attached. Source values are then written into
                        // each of them.
                        ObjectIdCollection objIdProps = PropertyDataServices.GetPropertySets(
                                                          objSource.ObjectId,
                                                          blkRefId,
                                                          insertPathIds);
                        foreach (ObjectId objIdPropRec in objIdProps)
                        {
                            PropertySet propCln = tmLocal.GetObject(objIdPropRec, OpenMode.ForWrite) as PropertySet;
                            if (propCln != null)
                            {
                                // Values are copied position by position, up to the shorter of the
                                // two data lists. Example: a source with 3 entries and a target
                                // with 1 copies only index 0.
                                int lenOfPropSetData = Math.Min(propCln.PropertySetData.Count, propSourceCopy.PropertySetData.Count);
                                if (lenOfPropSetData > 0)
                                {
                                    for (int i = 0; i < lenOfPropSetData; i++)
                                    {
                                        PropertySetData propSetData = propSourceCopy.PropertySetData[i];
                                        object objValue = propSetData.GetData();
                                        propCln.PropertySetData[i].SetData(objValue);
                                    }
                                }
                            }
                        }
                        tr.Commit();
                        bCloneDataOk = true;
                    }
                }

                if (!bCloneDataOk)
                {
                    AppLogger.LogError("Transaction to clone GUID property data failed.");
                    return false;
                }

                propSourceCopy = null;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception acadEx)
            {
                AppLogger.LogException(acadEx);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the IFC base property definition in the object's own database and reads the
        /// GUID through OpIfcPropertyGUID. It returns an empty string when the definition id is
        /// null or invalid, or when an exception is caught and logged. ProcessObjectIds treats that
        /// empty result as an object without a GUID.
        /// </summary>
        public static string GetGUID(DBObject aecObject)
        {
            string retGuid = string.Empty;
            try
            {
                OpIfcBasePropertyDef ifcBasePropDef = new OpIfcBasePropertyDef(aecObject.Database);
                ObjectId propRec = ifcBasePropDef.Id;
                if (propRec.IsNull || !propRec.IsValid)
                {
                    return retGuid;
                }

                OpIfcPropertyGUID property = new OpIfcPropertyGUID(propRec, aecObject);
                retGuid = property.GetData();

            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return retGuid;
        }
    }
}
