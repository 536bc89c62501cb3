/*
 * Records imported walls by IFC line number and, once the whole model is in, joins connected walls
 * and then trims each joined wall's body against its IFC shape. The singleton is filled through
 * OdAddEntry during import; OdExecute then reads that map. Its first pass classifies each
 * connection and calls InteropUtils.WallCleanup for wall pairs. Its second pass runs
 * OdPostWallCleanup on every wall that had a connection, adding subtractive custom geometry inside
 * its own transaction. Cleanup and Initialize both empty the maps, and RegisterMe puts the
 * controller into OpCleanupController's initialize and storey cycles.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Modeler;


namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpWallCleanupController : ICleanable, IInitializable, IRegistable
    {
        // http://en.wikipedia.org/wiki/Singleton_pattern

        private static OpWallCleanupController m_instance = new OpWallCleanupController();

        /// <summary>
        /// Constructor already called Initialize, so the maps are empty but usable before any
        /// RegisterMe.
        /// </summary>
        public static OpWallCleanupController GetInstance() { return m_instance; }

        private OpWallCleanupController()
        {
            Initialize();
        }

        /// <summary>
        /// Filled by AddEntry; Dictionary.Add throws if a line number is added twice.
        /// </summary>
        private IDictionary<UInt64, ObjectId> m_wallIdMap = new Dictionary<UInt64, ObjectId>();
        /// <summary>
        /// Wall IFC line number to created AEC wall; the only input OdExecute reads. Duplicate line
        /// numbers throw from Add.
        /// </summary>
        private IDictionary<UInt64, ObjectId> m_OdwallIdMap = new Dictionary<UInt64, ObjectId>();

        public void AddEntry(UInt64 lineNumber, ObjectId id)
        {
            m_wallIdMap.Add(lineNumber, id);
        }

        public void OdAddEntry(UInt64 lineNumber, ObjectId id)
        {
            m_OdwallIdMap.Add(lineNumber, id);
        }

        /// <summary>
        /// Builds the AEC wall body as the union of its component bodies and subtracts the IFC wall
        /// body, both in the wall's coordinate frame, then splits the remainder into lumps. For
        /// each half-space clip on the IFC wall, it takes the lumps that overlap the offset
        /// half-space and subtracts the un-offset half-space from them. If any lump yields a valid
        /// body, the union of those pieces is added as Subtract custom geometry to every component
        /// in the wall style.
        /// </summary>
        private void OdPostWallCleanup(UInt64 odWallIfcLine, ObjectId wallId)
        {
            // The transaction is started on the wall's own database, so wallId must be a live id.
            Database db = wallId.Database;
            TransactionManager manager = db.TransactionManager;
            using (Transaction trans = manager.StartTransaction())
            {
                try
                {
                    //get geometry list
                    FwWall odWall = (FwWall)FwProductFactory.CreateOdProduct(odWallIfcLine);
                    odWall.Retrieve();
                    var fwGeoList = odWall.IdentifyBodyModifierGeometry();

                    OpWall odWallProduct = OpObjectFactory.GetInstance().CreateObject(odWall) as OpWall;
                    odWallProduct.AcadObjectId = wallId;

                    if (fwGeoList.Count > 0)
                    {
                        Autodesk.Aec.Arch.DatabaseServices.Wall wall = manager.GetObject(wallId, OpenMode.ForWrite, false) as Autodesk.Aec.Arch.DatabaseServices.Wall;
                        Arch.DatabaseServices.WallStyle wallStyle = (Arch.DatabaseServices.WallStyle)manager.GetObject(wall.StyleId, OpenMode.ForRead);

                        BodyCollection geoBodyCollection = new BodyCollection();
                        wall.GetComponentBodies(ref geoBodyCollection, false, false, false, false, false, false, false);
                        if (geoBodyCollection == null || geoBodyCollection.Count == 0) 
                        {
                            throw new Exception("Wall better cleanup - Failed to get wall component bodies");
                        }

                        Body geoBody = new Body();
                        foreach (var theGeoBody in geoBodyCollection)
                        {
                            // Starts from an empty Body and unites each component in turn, giving
                            // one solid for the whole wall.
                            geoBody = geoBody.BooleanOperation(theGeoBody, BooleanOperatorType.BoolUnite);
                        }

                        // II. Create ifc wall geoBody
                        IList<FwGeometry> fwIfcList = odWallProduct.IdentifyWallGeometry();
                        if (fwIfcList.Count == 0)
                        {
                            throw new Exception("Wall better cleanup - Failed to get wall's IFC geometry body");
                        }

                        Body fwIfcBody = OpGeometryFactory.GetInstance().CreateBodyFromGeometryList(fwIfcList);
                        if (fwIfcBody == null || fwIfcBody.IsNull || !fwIfcBody.IsValid)
                        {
                            throw new Exception("Wall better cleanup - Failed to create wall's IFC geometry body");
                        }
                        // IFC geometry is first placed by the product's object transformation and
                        // then brought into the wall's local frame through the inverse of GeoEcs,
                        // matching the frame of the component bodies.
                        fwIfcBody.Transform(odWallProduct.ObjectTransformation());
                        fwIfcBody.Transform(wall.GeoEcs.Inverse());
          
                        try
                        {
                            //Body cut the fwIfcBody with half space
                            Body geoNormalBody = geoBody.BooleanOperation(fwIfcBody, BooleanOperatorType.BoolSubtract);
                            if (geoNormalBody != null && !geoNormalBody.IsNull && geoNormalBody.IsValid)
                            {
                                BodyCollection geoBodyCollectionCleanup = geoNormalBody.DecomposeIntoLumps();

                                foreach(FwGeometry geoIn in  fwGeoList)
                                {
                                    if (geoIn is FwHalfSpaceBoundingPoint)
                                    {
                                        FwHalfSpaceBoundingPoint fwHalfSpaceIn = geoIn as FwHalfSpaceBoundingPoint;

                                        Body fwHalfSpaceBodyIn = OpGeometryFactory.GetInstance().CreateBodyFromGeometry(fwHalfSpaceIn);
                                        fwHalfSpaceBodyIn.Transform(odWallProduct.ObjectTransformation());
                                        fwHalfSpaceBodyIn.Transform(wall.GeoEcs.Inverse());

                                        // The offset copy is used only to test which lumps touch
                                        // the clip plane; the un-offset body built next is the one
                                        // actually subtracted.
                                        fwHalfSpaceBodyIn = OpGeometryFactory.GetInstance().OffsetBody(fwHalfSpaceBodyIn);
                                        
                                        Body fwHalfSpaceCenterBody = OpGeometryFactory.GetInstance().CreateBodyFromGeometry(new FwHalfSpaceBoundingPoint(fwHalfSpaceIn.BasePoint, fwHalfSpaceIn.Agreement));
                                        fwHalfSpaceCenterBody.Transform(odWallProduct.ObjectTransformation());
                                        fwHalfSpaceCenterBody.Transform(wall.GeoEcs.Inverse());

                                        Body geoNormalBodyCleanup = new Body();
                                        bool cleanup = false;
                                        foreach (var geoBodyCol in geoBodyCollectionCleanup)
                                        {
                                            // Works on copies of the half-space body and the lump,
                                            // since both are reused for later lumps and later
                                            // half-spaces.
                                            Body halfSpacebodyTemp = fwHalfSpaceBodyIn.Copy().BooleanOperation(geoBodyCol.Copy(), BooleanOperatorType.BoolIntersect);
                                            if (halfSpacebodyTemp != null && !halfSpacebodyTemp.IsNull && halfSpacebodyTemp.IsValid)
                                            {
                                                geoNormalBody = geoBodyCol.Copy().BooleanOperation(fwHalfSpaceCenterBody.Copy(), BooleanOperatorType.BoolSubtract);
                                                if (geoNormalBody != null && !geoNormalBody.IsNull && geoNormalBody.IsValid)
                                                {
                                                    // Pieces from every overlapping lump accumulate into
                                                    // one body.
                                                    geoNormalBodyCleanup = geoNormalBodyCleanup.BooleanOperation(geoNormalBody, BooleanOperatorType.BoolUnite);
                                                    cleanup = true;
                                                }
                                            }
                                        }

                                        if (cleanup)
                                        {
                                            // Adds the same body once per style component, so all
                                            // component layers lose that volume.
                                            foreach(Arch.DatabaseServices.WallStyleComponent wallComponent in wallStyle.Components)
                                            {
                                                Arch.DatabaseServices.WallCustomGeometryBody okWallCleanupGeo = new Arch.DatabaseServices.WallCustomGeometryBody();
                                                okWallCleanupGeo.SetToStandard(db);
                                                okWallCleanupGeo.SubSetDatabaseDefaults(db);
                                                okWallCleanupGeo.ComponentId = wallComponent.ComponentId;
                                                okWallCleanupGeo.OperationType = Arch.DatabaseServices.WallCustomGeometryOperationType.Subtract;
                                                okWallCleanupGeo.Body = geoNormalBodyCleanup;
                                                wall.WallCustomGeometry.Add(okWallCleanupGeo);
                                            }
                                        }

                                        fwHalfSpaceBodyIn.Dispose();
                                        fwHalfSpaceCenterBody.Dispose();
                                    }
                                }

                                foreach (var geoBodyCol in geoBodyCollectionCleanup)
                                {
                                    geoBodyCol.Dispose();
                                }
                            }

                        }
                        catch (System.Exception ex)
                        {
                            // Failures in the boolean stage are logged, and the disposal of odWall
                            // and odWallProduct below still runs.
                            AppLogger.LogException(ex);
                        }

                    }

                    fwGeoList.Clear();
                    odWall.Dispose();
                    odWallProduct.Dispose();
                    
                }
                catch (System.Exception ex)
                {
                    AppLogger.LogException(ex);
                }
                // Commits even when an exception was logged, so any custom geometry added before
                // the failure is kept.
                trans.Commit();
            }
        }

        /// <summary>
        /// For each recorded wall, walks its connections by line number and picks a cleanup type.
        /// NONE on either side gives None, END on both sides gives None, END only on this wall
        /// gives Normal, END only on the connected wall gives Radical, and anything else gives
        /// Free. WallCleanup runs only when the connected wall was also recorded.
        /// </summary>
        public void OdExecute()
        {
            IDictionary<UInt64, ObjectId> odWallIdA = new Dictionary<UInt64, ObjectId>();
            foreach (KeyValuePair<UInt64, ObjectId> pair in m_OdwallIdMap)
            {
                IList<WallConnection> list = FwWallConnectionGeometryHelper.GetInstance().wallOdConnectionQuery(pair.Key);
                foreach (WallConnection li in list)
                {
                    if (!odWallIdA.ContainsKey(li.odConnectedWallLineNumber))
                    {
                        enumWallCleanupType m_cleanupType = enumWallCleanupType.None;
                        if (li.type == enumWallConnectionType.NONE || li.connectedWallType == enumWallConnectionType.NONE)
                        {
                            m_cleanupType = enumWallCleanupType.None;
						}
						else if (li.type == enumWallConnectionType.END && li.connectedWallType == enumWallConnectionType.END)
						{
							m_cleanupType = enumWallCleanupType.None;
						}
                        else if (li.type == enumWallConnectionType.END)
                        {
                            m_cleanupType = enumWallCleanupType.Normal;
                        }
                        else if(li.connectedWallType == enumWallConnectionType.END)
                        {
                            m_cleanupType = enumWallCleanupType.Radical;
                        }

                        else
                        {
                            m_cleanupType = enumWallCleanupType.Free;
                        }

                        if (m_OdwallIdMap.ContainsKey(li.odConnectedWallLineNumber))
                        {
                            InteropUtils.WallCleanup(pair.Value, m_OdwallIdMap[li.odConnectedWallLineNumber], m_cleanupType);
                        }
                    }
                }
                // Only walls with at least one connection go on to post cleanup.
                if (list .Count >0)
				{
					odWallIdA[pair.Key] = pair.Value;
				}
            }
            // Runs after every join is done, so the trimming sees walls that have already been
            // cleaned up with each other.
            foreach (KeyValuePair<UInt64, ObjectId> pair in odWallIdA)
            {
                OdPostWallCleanup(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Matches Initialize exactly; both leave the controller ready for the next import.
        /// </summary>
        public void Cleanup()
        {
            m_wallIdMap.Clear();
            m_OdwallIdMap.Clear();
        }

        public void Initialize()
        {
            m_wallIdMap.Clear();
            m_OdwallIdMap.Clear();
        }

        /// <summary>
        /// Registers for both cycles, so the maps are emptied at initialization and again at storey
        /// cleanup.
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
    }
}
