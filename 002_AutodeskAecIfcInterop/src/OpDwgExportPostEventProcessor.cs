/*
 * Finishes an IFC export after its main pass, in two event handlers. After xref export it writes a
 * connection record for each pair of connected walls. After the main export it writes space
 * boundaries, zone and occupant assignments, space containment and classification associations.
 * Every step reads shared singleton maps, filled during export, that link AutoCAD object ids to
 * IFC line numbers. The list of processed wall connections lives as long as the instance, so a
 * connection is written only once across all xref events that one processor handles.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Common;
using RXClass = Autodesk.AutoCAD.Runtime.RXClass;
using RXObject = Autodesk.AutoCAD.Runtime.RXObject;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Post Export Event Handler handles Post Export Event's which are 
    /// Post XRef Export Event and Post Export Event.
    /// </summary>
    class OpDwgExportPostEventProcessor
    {
        /// <summary>
        /// Whether the wall connection geometry parameters have been set
        /// </summary>
        private bool m_WCGParamSet = false;

        /// <summary>
        /// Map of objectId to line number for processing Wall Connection Geometry
        /// </summary>
        private IDictionary<ObjectId, ulong> m_wallIdToLineNumber = null;

        /// <summary>
        /// Connections already written. ProcessWall checks each new connection against this list
        /// with IsSameConnection, so a connection found again from the other wall's side is not
        /// written a second time. The constructor creates the list and nothing here resets it.
        /// </summary>
        private IList<FwWallConnection> m_processedWallConnections = null;

        /// <summary>
        /// Helper for managing SpaceBoundary
        /// </summary>
        private OpSpaceBoundaryHelper m_spaceBoundaryHelper = null;

        /// <summary>
        /// Default constructor for a Post Export Event
        /// </summary>
        public OpDwgExportPostEventProcessor()
        {
            m_WCGParamSet = false;
            m_wallIdToLineNumber = null;
            m_spaceBoundaryHelper = null;
            // The list is created here and never set to null, so ProcessWall can loop over it
            // without a null check.
            m_processedWallConnections = new List<FwWallConnection>();
        }
        /// <summary>
        /// PostXrefExport event executer 
        /// </summary>
        /// <param name="sender">calling object</param>
        /// <param name="e">Event argument</param>
        public void PostExportXrefExecute(object sender, EventArgs e)
        {
            // A stopped controller means the user cancelled, so the handler logs and returns
            // before touching any map.
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            var args = e as PostExportXrefEventArgs;
            RXClass wallClass = RXObject.GetClass(typeof(Wall));
            // Copies the map of wall ids to IFC line numbers and sets the flag that lets
            // GenerateWallConnectionGeometry run.
            SetWallConnectionGeometryParameters(OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(wallClass));
            // Exceptions are logged rather than passed back to the code that raised the event.
            try
            {
                GenerateWallConnectionGeometry();
            }
            catch (Exception exp)
            {
                AppLogger.LogException(exp);
            }            
        }

        /// <summary>
        /// Post Export event executer 
        /// </summary>
        /// <param name="sender">calling object</param>
        /// <param name="e">Event argument</param>
        public void PostExportExecute(object sender, EventArgs e)
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            var args = e as PostExportEventArgs;
            // A new helper is built from the event's container on each call and replaces any
            // helper given through SetSpaceBoundaryHelper.
            m_spaceBoundaryHelper = new OpSpaceBoundaryHelper(args.m_container);
            // The steps run in this order inside one try. The zone and occupant steps catch their
            // own exceptions, but an exception from space boundary or space containment skips
            // every step after it. For example, a failure in GenerateSpaceContainment means
            // GenerateRelClasification never runs.
            try
            {
                GenerateSpaceBoundary();
                GenerateZoneAssignments();
                GenerateOccupantAssignments();
                GenerateSpaceContainment();
                GenerateRelClasification();
            }
            catch (Exception exp)
            {
                AppLogger.LogException(exp);
            }
        }

        /// <summary>
        /// WallConnecctionGeometry helper is executed here.
        /// </summary>
        private void GenerateWallConnectionGeometry()
        {
            // The flag is false until SetWallConnectionGeometryParameters has run, and
            // m_wallIdToLineNumber is null until then.
            if (!m_WCGParamSet)
            {
                return;
            }
            IDictionary<ObjectId, Geometry.Profile> wallProfiles = new Dictionary<ObjectId, Geometry.Profile>();
            // Each mapped wall is visited once. A connection between two mapped walls is found
            // from both ends, and m_processedWallConnections removes the second sighting.
            foreach (KeyValuePair<ObjectId, ulong> keyValue in m_wallIdToLineNumber)
            {
                ProcessWall(keyValue.Key, ref wallProfiles);
            }
        }

        /// <summary>
        /// Process the wall connection component. for each wall Connection create the solid geometry required for connection.
        /// </summary>
        /// <param name="id">object id of the wall</param>
        /// <param name="wallProfiles">profiles of the walls by object id</param>
        private void ProcessWall(ObjectId id, ref IDictionary<ObjectId, Geometry.Profile> wallProfiles)
        {
            // The object is opened read-only. The "as" cast gives null for an object that is not a
            // Wall, and that id is skipped.
            Wall wall1 = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.GetObject(id, OpenMode.ForRead, false) as Wall;
            if (wall1 == null)
            {
                return;
            }
            IList<FwWallConnection> connections = InteropUtils.GetConnectedWalls(id);
            foreach (FwWallConnection connection in connections)
            {
                // bSkip ends true only if some processed connection matches. The inner loop stops
                // at the first match.
                bool bSkip = false;
                foreach( FwWallConnection procCon in m_processedWallConnections)
                {
                    bSkip = procCon.IsSameConnection(connection);
                    if(bSkip == true)
                    {
                        break;
                    }
                }

                if(bSkip == true)
                {
                    continue;
                }

                Wall wall2 = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.GetObject(connection.referedWallId, OpenMode.ForRead, false) as Wall;
                FwCompositeCurve commonEdge = null;
                if (wallProfiles.ContainsKey(wall1.Id) && wallProfiles.ContainsKey(wall2.Id))
                {
                    commonEdge = GetProfileCommonEdge(wallProfiles[wall1.Id], wallProfiles[wall2.Id]);
                }
                // A record is written only when both walls have IFC line numbers. For example,
                // wall 120 connected to wall 135 gives createOdConnection(120, 135, referingType,
                // referedType, commonEdge). A connection to a wall outside the map is skipped and
                // is not marked as processed.
                if (m_wallIdToLineNumber.ContainsKey(id) && m_wallIdToLineNumber.ContainsKey(connection.referedWallId))
                {
                    FwWallConnectionGeometryHelper.GetInstance().createOdConnection(m_wallIdToLineNumber[id], m_wallIdToLineNumber[connection.referedWallId], connection.referingType,connection.referedType,commonEdge);
                    // The connection is marked only after its record is written, so the same pair
                    // reached from the other wall is skipped.
                    m_processedWallConnections.Add(connection);
                }
            }
        }

        /// <summary>
        /// returns the common curve between two profile.
        /// </summary>
        /// <param name="p1">profile of the first wall</param>
        /// <param name="p2">profile of the second wall</param>
        /// <returns>the composite curve that represents the common edge.</returns>
        private FwCompositeCurve GetProfileCommonEdge(Geometry.Profile p1, Geometry.Profile p2)
        {
            return null;
        }

        /// <summary>
        /// Initializes WallConnectionGeometry parameters with map of acdbObjectIds and IFC objects line number.
        /// </summary>
        public void SetWallConnectionGeometryParameters(IDictionary<ObjectId, ulong> wallIdToLineNumber)
        {
            // Every call replaces the stored map with a fresh copy, so later changes to the source
            // map do not reach this processor. Keys from the source dictionary are unique, so Add
            // cannot fail on a duplicate.
            m_WCGParamSet = true;
            m_wallIdToLineNumber = new Dictionary<ObjectId, ulong>();
            foreach (KeyValuePair<ObjectId, ulong> keyVal in wallIdToLineNumber)
            {
                m_wallIdToLineNumber.Add(keyVal);
            }
        }

        /// <summary>
        /// Initializes SpaceBoundaryHelper.
        /// </summary>
        public void SetSpaceBoundaryHelper(OpSpaceBoundaryHelper spaceBoundaryHelper)
        {
            // PostExportExecute replaces this helper with one built from its event container.
            m_spaceBoundaryHelper = spaceBoundaryHelper;
        }

        /// <summary>
        /// Call the spaceboundary helper method as the part of this post export event handler.
        /// </summary>
        private void GenerateSpaceBoundary()
        {
            // A configured level of 0 turns off space boundary output altogether.
            if (OpConfiguration.SpaceBoundaryLevel == 0)
            {
                return;
            }

            if (m_spaceBoundaryHelper == null)
            {
                return;
            }

            m_spaceBoundaryHelper.GenerateIfcSpaceBoundary();
        }

        /// <summary>
        /// Method for  ZoneAssignment Generation
        /// </summary>
        public void GenerateZoneAssignments()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            try
            {
                // Both maps come from the shared singleton. If no zones were mapped there is
                // nothing to assign, whatever the space map holds.
                IDictionary<ObjectId, ulong> zoneMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Zone)));
                IDictionary<ObjectId, ulong> spaceMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Space)));
                if (zoneMap.Count == 0)
                {
                    return;
                }
                foreach (KeyValuePair<ObjectId, ulong> zoneKeyValue in zoneMap)
                {
                    var zoneId = zoneKeyValue.Key;
                    // Zones classified as occupants are left to GenerateOccupantAssignments. The
                    // two tests are exact opposites, so each zone is handled by exactly one of the
                    // two methods.
                    if (OpIfcObjectClassification.GetClassificationType(zoneId) != Utils.enumIfcObjectClassification.kIfcOccupant)
                    {
                        // Each zone gets its own read-only transaction, which is committed even
                        // when nothing was read.
                        using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            Zone zone = transaction.GetObject(zoneId, OpenMode.ForRead, false) as Zone;
                            if (zone != null)
                            {
                                ulong zoneIfcLine = zoneMap[zoneId];
                                IList<ulong> zoneOrSpaceIfcLineObjectIdList = new List<ulong>();
                                // Child zones come first, then child spaces, and children without
                                // an IFC line number are dropped. For example, zone 200 with child
                                // zone 210 and spaces 300 and 301 gives
                                // CreateOdZoneAssignment(200, [210, 300, 301]).
                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId childZoneId in zone.Zones)
                                {
                                    if (zoneMap.ContainsKey(childZoneId.Id))
                                    {
                                        zoneOrSpaceIfcLineObjectIdList.Add(zoneMap[childZoneId.Id]);
                                    }
                                }
                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId childSpaceId in zone.Spaces)
                                {
                                    if (spaceMap.ContainsKey(childSpaceId.Id))
                                    {
                                        zoneOrSpaceIfcLineObjectIdList.Add(spaceMap[childSpaceId.Id]);
                                    }
                                }
                                // A zone with no mapped children gets no assignment record.
                                if (zoneOrSpaceIfcLineObjectIdList.Count > 0)
                                {
                                    FwZoneHelper.GetInstance().CreateOdZoneAssignment(zoneIfcLine, zoneOrSpaceIfcLineObjectIdList);
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining zones. It is logged, and the caller goes on to
                // its next step.
                AppLogger.LogException(exception);
            }
        }

        /// <summary>
        /// method for  occupant assignment generation
        /// </summary>
        public void GenerateOccupantAssignments()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            try
            {
                IDictionary<ObjectId, ulong> zoneMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Zone)));
                IDictionary<ObjectId, ulong> spaceMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Space)));
                if (zoneMap.Count == 0)
                {
                    return;
                }
                foreach (KeyValuePair<ObjectId, ulong> zoneKeyValue in zoneMap)
                {
                    var zoneId = zoneKeyValue.Key;
                    // An occupant assignment uses only the zone's spaces. Nested zones are not
                    // included.
                    if (OpIfcObjectClassification.GetClassificationType(zoneId) == Utils.enumIfcObjectClassification.kIfcOccupant)
                    {
                        using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                        {
                            Zone zone = transaction.GetObject(zoneId, OpenMode.ForRead, false) as Zone;
                            if (zone != null)
                            {
                                ulong zoneIfcLine = zoneMap[zoneId];                                
                                IList<ulong> zoneOrSpaceIfcLineObjectIdList = new List<ulong>();                               
                                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId childSpaceId in zone.Spaces)
                                {
                                    if (spaceMap.ContainsKey(childSpaceId.Id))
                                    {
                                        zoneOrSpaceIfcLineObjectIdList.Add(spaceMap[childSpaceId.Id]);
                                    }
                                }
                                if (zoneOrSpaceIfcLineObjectIdList.Count > 0)
                                {
                                    FwOccupantHelper.GetInstance().CreateOdOccupantAssignment(zoneIfcLine, zoneOrSpaceIfcLineObjectIdList);
                                }
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                AppLogger.LogException(exception);
            }
        }

        /// <summary>
        /// SpaceContainment generation method  
        /// </summary>
        public void GenerateSpaceContainment()
        {
            if (OpDefaultStateController.GetInstance().GetControllerState() == ControllerState.Stopped)
            {
                AppLogger.LogDebug("Import/Export cancelled");
                return;
            }
            IDictionary<ObjectId, ulong> spaceMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(RXObject.GetClass(typeof(Space)));
            IDictionary<ObjectId, IList<ulong>> spaceObjIdTospaceIfcLineListMap = new Dictionary<ObjectId, IList<ulong>>();

            // Each temporary container maps object line numbers to the space each object belongs
            // to. This loop regroups those objects by space.
            foreach (ulong tmpContObjId in OpMapObjIfcLineNumberToSpaceObjId.GetInstance().TmpContainerList)            
            {
                IDictionary<ulong, ObjectId> objToSpaceMap = OpMapObjIfcLineNumberToSpaceObjId.GetInstance().GetMap(tmpContObjId);
                IList<ulong> spaceIfcLineNumberList = new List<ulong>();
                // Each object is added both to the container's removal list and to the list of its
                // space. For example, container 50 with objects 400→S1, 401→S1 and 402→S2 removes
                // [400, 401, 402] from 50 and gives S1 [400, 401] and S2 [402].
                foreach (KeyValuePair<ulong, ObjectId> keyValuePair in objToSpaceMap)
                {
                    ulong objectIfcLineNumber = keyValuePair.Key;
                    spaceIfcLineNumberList.Add(objectIfcLineNumber);
                    ObjectId spaceObjId = keyValuePair.Value;
                    if (spaceObjIdTospaceIfcLineListMap.ContainsKey(spaceObjId))
                    {
                        spaceObjIdTospaceIfcLineListMap[spaceObjId].Add(objectIfcLineNumber);
                    }
                    else
                    {
                        IList<ulong> spaceIfcLineNumbers = new List<ulong>();
                        spaceIfcLineNumbers.Add(objectIfcLineNumber);
                        spaceObjIdTospaceIfcLineListMap.Add(spaceObjId, spaceIfcLineNumbers);
                    }
                }
                // The temporary containment of this container is removed before any real space
                // containment is created below.
                FwSpaceContainmentHelper.GetInstance().RemoveOdTempContainment(tmpContObjId, spaceIfcLineNumberList);
            }

            foreach (KeyValuePair<ObjectId, IList<ulong>> odSpaceObjIdTospaceIfcLineListMapPair in spaceObjIdTospaceIfcLineListMap)
            {
                // Every space id gathered above must be in spaceMap, or the lookup throws. This
                // method has no catch of its own, so PostExportExecute logs the exception and
                // skips classification.
                ulong spaceIfcLineNumber = spaceMap[odSpaceObjIdTospaceIfcLineListMapPair.Key];
                FwSpaceContainmentHelper.GetInstance().CreateOdSpaceContainment(spaceIfcLineNumber, odSpaceObjIdTospaceIfcLineListMapPair.Value);
            }
        }

        /// <summary>
        /// Rel Associates generation method
        /// </summary>
        public void GenerateRelClasification()
        {
            IDictionary<ulong,IList<ulong>> mapObjWithClassification = OpClassificationExportController.GetInstance().MapObjWithClassification;
            // The shared map links each object's IFC line to the IFC lines of its classification
            // references.
            foreach (KeyValuePair<ulong, IList<ulong>> objLineClassPair in mapObjWithClassification)
            {
                ulong objIfcNum = objLineClassPair.Key;
                IList<ulong> classIfcLines = objLineClassPair.Value;
                // Objects with an empty classification list are skipped. Otherwise each object
                // gets one association call covering all its classification lines.
                if (classIfcLines.Count > 0)
                {
                    FwClassificationReferenceHelper.GetInstance().CreateOdRelAssociates(objIfcNum, classIfcLines);
                }
            }
        }
    }
}
