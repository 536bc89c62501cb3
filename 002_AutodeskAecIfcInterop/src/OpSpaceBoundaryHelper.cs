/*
 * Builds IFC space boundary relationships for every exported space, linking each space to the
 * elements, openings and neighbouring spaces that enclose it. The public GenerateIfcSpaceBoundary
 * reads the exported-space map and branches on the configured level. Level one runs the
 * first-level path for each space. Level two first fills a shared CmSpaceHelper model with every
 * space's surfaces and openings, then emits boundaries. First-level work records which surfaces of
 * a space received a boundary and warns when any stay unbounded. Bounding objects without their
 * own IFC line are exported on demand as virtual elements and cached per run. Plane geometry
 * becomes a bounded plane or a face-based surface model before FwSpaceBoundaryHelper writes the
 * boundary.
 */
using System;
using System.Collections.Generic;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.res;

using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using ObjectIdCollection = Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// OpSpaceBoundaryHelper class is designed to help generate IfcSpaceBoundary
    /// </summary>
    class OpSpaceBoundaryHelper
    {
        /// <summary>
        /// Writes the boundary entities themselves; it is created once per helper and reused across
        /// runs.
        /// </summary>
        private FwSpaceBoundaryHelper m_fwSpaceBoundaryHelper;
        /// <summary>
        /// Assigned as Container on every virtual element this helper exports.
        /// </summary>
        private OpSpatialContainerBase m_container;
        /// <summary>
        /// Maps a bounding object id, real or synthesized, to the IFC line of its exported virtual
        /// element, so each one is exported once per run. It is recreated at the start of every
        /// public GenerateIfcSpaceBoundary call, which must therefore run before AddVirtualElement
        /// is used.
        /// </summary>
        private IDictionary<ObjectId, ulong> m_dicVirtualElements;
        /// <summary>
        /// Never reassigned in this class, so virtual elements are exported with the identity
        /// transform.
        /// </summary>
        private Matrix3d m_containerTransformation = Matrix3d.Identity;
        public OpSpaceBoundaryHelper(OpSpatialContainerBase container)
        {
            m_container = container;
            m_fwSpaceBoundaryHelper = new FwSpaceBoundaryHelper();
        }

        /// <summary>
        /// Generate IfcSpaceBoundary[1stLevel]
        /// </summary>
        public void GenerateIfcSpaceBoundary()
        {
            try
            {
                m_dicVirtualElements = new Dictionary<ObjectId, ulong>();
                // Exported spaces keyed by database id, with their IFC line numbers; only spaces
                // in this map receive boundaries.
                IDictionary<ObjectId, ulong> dicSpaces = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Aec.Arch.DatabaseServices.Space)));
                // A configured level other than 1 or 2 produces no boundaries at all.
                if (OpConfiguration.SpaceBoundaryLevel == 1)
                {
                    foreach (KeyValuePair<ObjectId, ulong> item in dicSpaces)
                    {
                        GenerateIfcSpaceBoundary(item.Key, item.Value, 1);
                    }
                }
                else if (OpConfiguration.SpaceBoundaryLevel == 2)
                {
                    // Level two works on one shared model. Every space's surfaces go in first,
                    // then every space's openings, and only after that are boundaries read out.
                    // Each pass therefore runs over all spaces before the next pass starts.
                    CmSpaceHelper.InitSpaceBoundaryModel();
                    try
                    {
                        foreach (KeyValuePair<ObjectId, ulong> item in dicSpaces)
                        {
                            CmSpaceHelper.AddSurfaceToSpaceBoundaryModel(item.Key);
                        }
                        foreach (KeyValuePair<ObjectId, ulong> item in dicSpaces)
                        {
                            CmSpaceHelper.AddOpeningToSpaceBoundaryModel(item.Key);
                        }
                        foreach (KeyValuePair<ObjectId, ulong> item in dicSpaces)
                        {
                            GenerateIfcSpaceBoundary(item.Key, item.Value, 2);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        AppLogger.LogException(ex);
                    }
                    // Sits outside the inner try, so the model is released even when a pass
                    // throws; that exception is logged and not rethrown.
                    CmSpaceHelper.DisposeSpaceBoundaryModel();
                }
            }
            catch (System.Exception ex)
            {
                AppLogger.LogException(ex);
            }
        }


        /// <summary>
        /// Generate IfcSpaceBoundary entity
        /// </summary>
        private void GenerateIfcSpaceBoundary(ObjectId objectId, ulong nSpaceLineNumber, int level)
        {
            // Skips ids that fail validation and spaces whose line number is below 1, which the
            // code treats as not exported.
            if (!OpUtils.IsValidObjectId(objectId) || nSpaceLineNumber < 1)
            {
                return;
            }
            Database db = objectId.Database;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                // Objects that are not spaces come back null and are skipped; the transaction is
                // committed either way.
                Arch.DatabaseServices.Space space = tm.GetObject(objectId, OpenMode.ForRead) as Autodesk.Aec.Arch.DatabaseServices.Space;
                if (null != space)
                {
                    if(level==1)
                    {
                        GenerateIfcRelSpaceBoundary1stLevel(space);
                    }
                    else
                    {
                        GenerateIfcRelSpaceBoundary2ndLevel(space);
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Generate IfcSpaceBoundary from odBoundoffice
        /// <remarks>
        /// 1. Round Association between Space and SpaceBoundaing
        ///    Surface-based -- face
        ///    FreeForm Surface-based -- mesh
        /// </remarks> 
        /// </summary>
        private void GenerateIfcRelSpaceBoundary1stLevel(Autodesk.Aec.Arch.DatabaseServices.Space space)
        {
            // Holds one key per surface index, set to true once some boundary covers that surface;
            // any false entry left at the end triggers the air-tightness warning. For example, a
            // surface-based space with 4 lateral surfaces gets keys -2 through 3, six entries.
            // Other geometry types leave the dictionary empty, so no warning can occur for them.
            IDictionary<int, bool> boundedSurfaces = new Dictionary<int,bool>();
            //Round Association
            if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.SurfaceBased)
            {
                for (int i = -2; i < space.Surfaces.Count; i++)
                {//index = -2 : bottom; index = -1 : top; index >= 0 lateral
                    boundedSurfaces.Add(i, false);
                }
            }
            else if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.FreeFormSurface)
            {
                for (int i = 0; i < space.SurfacesFreeForm.Count; i++)
                {
                    boundedSurfaces.Add(i, false);
                }
            }
            // First pass: surfaces that are tied to mass elements through their attributes.
            GenerateSpaceBoundaryAssociation(space, ref boundedSurfaces);

            //Non-Round Association
            IDictionary<ObjectId, IDictionary<int, IList<CmBoundedPlane>>> dicBoundingObjectConnectionGeometry =
                CmSpaceHelper.GetBoundingObjectsWithConnectionGeometry(space.Id, boundedSurfaces);
            // Second pass: every other object that CmSpaceHelper finds touching the space, with
            // its planes grouped by surface index.
            foreach (KeyValuePair<ObjectId, IDictionary<int, IList<CmBoundedPlane>>> item in dicBoundingObjectConnectionGeometry)
            {
                GenerateFwRelSpaceBoundary(space, item.Key, item.Value, ref boundedSurfaces);
            }
            //SpaceBoundaries for openings
            GenerateSpaceBoundaryForOpening(space);

            // Warns at most once per space, naming its IFC line, and stops at the first unbounded
            // surface found.
            foreach (KeyValuePair<int, bool> item in boundedSurfaces)
            {
                if(!item.Value)
                {
                    ulong nSpaceLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[space.Id];
                    AppLogger.LogWarning(string.Format(AecIfcInteropCommon.MSG_WARNING_SPACEBOUNDARY_NOTAIRTIGHT,nSpaceLineNumber));
                    break;
                }
            }
        }

        /// <summary>
        /// Handles surface-based spaces only, and only lateral indices are marked here, never top
        /// or bottom (-2, -1). A lateral surface is marked only when its mass element, resolved to
        /// its parent when there is one, has an IFC line or can be exported as a virtual element.
        /// </summary>
        private void GenerateSpaceBoundaryAssociation(Arch.DatabaseServices.Space space, ref IDictionary<int, bool> boundedSurfaces)
        {
            ulong nSpaceLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[space.Id];            
            if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.SurfaceBased)
            {
                Arch.DatabaseServices.SpaceSurfaceCollection lstSpaceSurfaces = space.Surfaces;
                int nSpaceSurfacesCnt = lstSpaceSurfaces.Count;
                for (int i = 0; i < nSpaceSurfacesCnt; i++)
                {
                    Arch.DatabaseServices.SpaceSurface spaceSurface = lstSpaceSurfaces[i];
                    // Surfaces without an AttributeId attribute are left for the second pass.
                    AttributeId attribute = spaceSurface.Attribute as AttributeId;
                    if (null == attribute)
                    {
                        continue;
                    }
                    ObjectId massElementId = GetMassElementParent(attribute.Id.Id);
                    ulong nMassElementodLine = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[massElementId];
                    // The element is unmapped but supported, so it is exported now and the virtual
                    // element's line is used instead.
                    if (nMassElementodLine < 1 && OpVirtualElement.IsSupported(massElementId))
                    {
                        nMassElementodLine = AddVirtualElement(massElementId, true);
                    }

                    if (nMassElementodLine > 0)
                    {
                        // Each connection geometry produced becomes one boundary between the space
                        // and the element.
                        IList<FwConnectionGeometry> lstFwConnGeometry = GenerateFwConnectionGeometry(space, i);
                        foreach (FwConnectionGeometry item in lstFwConnGeometry)
                        {
                            m_fwSpaceBoundaryHelper.CreateOdSpaceBoundary(nSpaceLineNumber, nMassElementodLine, item);
                        }
                        boundedSurfaces[i] = true;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only for a surface-based space, a lateral index, and a surface whose
        /// attribute resolves through GetMassElementParent to boundingObjId. Top, bottom and
        /// free-form surfaces always give false. The second pass uses this to skip surfaces that
        /// the association pass already covered with the same object, so no boundary is written
        /// twice.
        /// </summary>
        private bool IsSpaceAssociation(Arch.DatabaseServices.Space space, ObjectId boundingObjId, int surfaceIdx)
        {
            bool bIsAssociate = false;
            if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.SurfaceBased && surfaceIdx >= 0)
            {
                
                Arch.DatabaseServices.SpaceSurface spaceSurface = space.Surfaces[surfaceIdx];
                AttributeId attribute = spaceSurface.Attribute as AttributeId;
                if (null == attribute)
                {
                    return bIsAssociate;
                }
                bIsAssociate = (boundingObjId == GetMassElementParent(attribute.Id.Id));
            }
            return bIsAssociate;
        }

        /// <summary>
        /// Looks up openings only for associative spaces. Each surface has its own try, so a
        /// failure on one surface is logged and the remaining surfaces are still processed. Both
        /// the surface index and the opening's position j in the found list are passed on, because
        /// CmSpaceHelper locates the opening planes by that pair.
        /// </summary>
        private void GenerateSpaceBoundaryForOpening(Arch.DatabaseServices.Space space)
        {
            if (space.Associative == false)
            {
                return;
            }
            //1. Opening Info

            //1.1 surface-based space
            if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.SurfaceBased)
            {
                for (int i = 0; i <space.Surfaces.Count; i++)
                {
                    Arch.DatabaseServices.SpaceSurface spaceSurface = space.Surfaces[i];

                    try
                    {
                        AttributeId attributeId = spaceSurface.Attribute as AttributeId;
                        // A surface-based surface needs an AttributeId before its openings are
                        // searched; the free-form branch below has no such check.
                        if (attributeId != null&&attributeId.Id!=null)
                        {
                            ObjectIdCollection lstOpeningIds = space.FindSurfaceBoundingOpenings(spaceSurface);
                            for (int j = 0; j < lstOpeningIds.Count; j++)
                            {
                                ObjectId openingId = lstOpeningIds[j].Id;
                                GenerateFwRelSpaceBoundaryOpening(space, openingId, i, j);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        AppLogger.LogException(ex);
                    }
                }
            }
            //1.2 FreeForm space
            else if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.FreeFormSurface)
            {
                for (int i = 0; i < space.SurfacesFreeForm.Count; i ++)
                {
                    Arch.DatabaseServices.SpaceSurfaceFreeForm surface = space.SurfacesFreeForm[i];
                    try
                    {
                        ObjectIdCollection lstOpenings = space.FindSurfaceFreeFormBoundingOpenings(surface);
                        for (int j = 0; j < lstOpenings.Count; j++)
                        {
                            ObjectId openingId = lstOpenings[j].Id;
                            GenerateFwRelSpaceBoundaryOpening(space, openingId, i, j);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        AppLogger.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes second-pass boundaries for one bounding object. If the object has no IFC line and
        /// is not supported as a virtual element, nothing is written and its surfaces stay
        /// unmarked. Otherwise each surviving plane index has its geometry converted and written,
        /// and is then marked bounded.
        /// </summary>
        private void GenerateFwRelSpaceBoundary(Arch.DatabaseServices.Space space, ObjectId boundingObjectId, IDictionary<int, IList<CmBoundedPlane>> connectionGeometry, ref IDictionary<int, bool> boundedSurfaces)
        {
            ulong nSpaceLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[space.Id];
            ulong virObjectLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[boundingObjectId];
            if (virObjectLineNumber < 1)
            {
                if (!OpVirtualElement.IsSupported(boundingObjectId))
                {
                    return ;
                }
                virObjectLineNumber = AddVirtualElement(boundingObjectId, true);
            }
            
            //-------------------------
            //Surface Association
            //-------------------------
            IDictionary<ObjectId, ulong> spaceLineNumberMap = OpMapAcDbObjectIdToIfcLineNumber.GetInstance().GetMap(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Aec.Arch.DatabaseServices.Space)));
            // A bounding object found in the space map is a neighbouring space. It is represented
            // by a synthesized virtual element rather than by the space itself.
            bool bIsSpace = spaceLineNumberMap.ContainsKey(boundingObjectId);
            foreach (KeyValuePair<int, IList<CmBoundedPlane>> item in connectionGeometry)
            {
                int nPlaneIndex = item.Key;

                if (bIsSpace)
                {
                    //1. Ignore Self Space
                    //   Bug#320040 [I2-IFC IE][IFC Exporter][SpaceBoundaries]
                    //   Space will never fully surrounded by the openings of other spaces or holes in surrounding complex walls.
                    //   Refer to Bug#320040 & Bug#319830: Refer to CLK cbPart 3.1.4 limiting complexity methods
                    if (space.GeometryType == Arch.DatabaseServices.SpaceGeometryType.SurfaceBased
                        && nPlaneIndex >= 0)
                    {//index = -2 : bottom; index = -1 : top; index >= 0 lateral
                        Arch.DatabaseServices.SpaceSurface spaceSurface = space.Surfaces[nPlaneIndex];
                        AttributeId attribute = spaceSurface.Attribute as AttributeId;
                        if (null != attribute)
                        {
                            ObjectId massElementId = GetMassElementParent(attribute.Id.Id);
                            if (OpVirtualElement.IsSupported(massElementId))
                            {
                                continue;
                            }
                        }
                    }
                    //2. Virtual Space
                    ObjectId virtObjId = new ObjectId(new IntPtr(space.Id.GetHashCode() + boundingObjectId.GetHashCode()));
                    // The key above is the sum of the two ids' hash codes, which is symmetric.
                    // Space A bounded by B and space B bounded by A therefore get the same key and
                    // share one virtual element through AddVirtualElement's cache. The result
                    // overrides the line number looked up at the top.
                    virObjectLineNumber = AddVirtualElement(virtObjId,false);
                }                

                //3. Ignore space-space association
                //3. Refer to SB-11 in <<Model View Definition Installation Guideline - AEC - SPACE BOUNDARY VIEW>>
                //   A space boundary has to be created for each space-space interface, as well as for each 
                //   space-building element interface.
                if (IsSpaceAssociation(space, boundingObjectId, nPlaneIndex))
                {
                    continue;
                }

                // GenerateFwConnectionGeometry disposes the planes in item.Value and clears that
                // list, so the lists in connectionGeometry are empty after this loop.
                IList<FwConnectionGeometry> lstFwConnGeometry = GenerateFwConnectionGeometry(space, item.Value);
                foreach (FwConnectionGeometry geom in lstFwConnGeometry)
                {
                    m_fwSpaceBoundaryHelper.CreateOdSpaceBoundary(nSpaceLineNumber, virObjectLineNumber, geom);
                }
                // The dictionary indexer adds the key if it is missing, so a plane index absent
                // when the dictionary was built still gets an entry here.
                boundedSurfaces[nPlaneIndex] = true;
            }
        }

        /// <summary>
        /// Exports a virtual element the first time an id is seen and caches its IFC line. Later
        /// calls with the same id return the cached line without exporting again. isRealObj is
        /// passed through to OpVirtualElement; it is false for the synthesized space-pair ids.
        /// </summary>
        private ulong AddVirtualElement(ObjectId virElemId, bool isRealObj)
        {
            ulong virElemLineNumber;
            if (!m_dicVirtualElements.ContainsKey(virElemId))
            {
                OpObjectBase virElem = new OpVirtualElement(virElemId, m_containerTransformation, isRealObj);
                virElem.Container = m_container;
                virElem.Export();
                virElemLineNumber = virElem.FwObject.GetOdIfcLineNumber();
                m_dicVirtualElements.Add(virElemId, virElemLineNumber);
            }
            else
            {
                virElemLineNumber = m_dicVirtualElements[virElemId];
            }
            return virElemLineNumber;
        }

        /// <summary>
        /// Openings get no virtual-element fallback: an invalid id, or a space or opening without
        /// an IFC line, writes nothing.
        /// </summary>
        private void GenerateFwRelSpaceBoundaryOpening(Arch.DatabaseServices.Space space, ObjectId openingId, int nSurfaceIndex, int nOpeningIndex)
        {
            if (!OpUtils.IsValidObjectId(openingId))
            {
                return ;
            }
            ulong nSpaceLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[space.Id];
            if (nSpaceLineNumber < 1)
            {
                return ;
            }
            ulong nOpeningLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[openingId];
            if (nOpeningLineNumber < 1)
            {
                return ;
            }
            IList<CmBoundedPlane> connectionGeometry = CmSpaceHelper.GetBoundedPlanesOpening(space.Id, nSurfaceIndex, nOpeningIndex, openingId);
            IList<FwConnectionGeometry> lstFwConnGeom = CreateFwConnectionGeometries(connectionGeometry);
            foreach (FwConnectionGeometry item in lstFwConnGeom)
            {
                m_fwSpaceBoundaryHelper.CreateOdSpaceBoundary(nSpaceLineNumber, nOpeningLineNumber, item);
            }
        }

        /// <summary>
        /// Fetches the planes for one surface index and converts them; the fetched planes are
        /// disposed after conversion.
        /// </summary>
        private IList<FwConnectionGeometry> GenerateFwConnectionGeometry(Arch.DatabaseServices.Space space, int nSurfaceIndex)
        {
            IList<CmBoundedPlane> connectionGeometry = CmSpaceHelper.GetBoundedPlanes(space.Id, nSurfaceIndex);
            return GenerateFwConnectionGeometry(space, connectionGeometry);
        }

        /// <summary>
        /// Converts first, then disposes every plane and empties the caller's list, so callers must
        /// not use the passed planes afterwards.
        /// </summary>
        private IList<FwConnectionGeometry> GenerateFwConnectionGeometry(Arch.DatabaseServices.Space space, IList<CmBoundedPlane> boundedPlanes)
        {
            IList<FwConnectionGeometry> lstFwConnGeom = CreateFwConnectionGeometries(boundedPlanes);
            foreach (CmBoundedPlane item in boundedPlanes)
            {
                item.Dispose();
            }
            boundedPlanes.Clear();
            return lstFwConnGeom;
        }

        /// <summary>
        /// Returns a list with at most one entry. It is empty for empty input or when conversion
        /// yields null. Otherwise it holds one connection geometry: a bounded plane for a single
        /// plane, or a face-based surface model for two or more. Null input throws
        /// ArgumentNullException.
        /// </summary>
        private IList<FwConnectionGeometry> CreateFwConnectionGeometries(IList<CmBoundedPlane> boundedPlanes)
        {
            if (boundedPlanes == null)
            {
                throw new ArgumentNullException();
            }
            IList<FwConnectionGeometry> lstFwConnGeom = new List<FwConnectionGeometry>();
            if (boundedPlanes.Count < 1)
            {
                return lstFwConnGeom;
            }
            FwGeometry fwGeometry = null;
            if (boundedPlanes.Count == 1)
            {
                fwGeometry = CreateFwBoundedPlane(boundedPlanes[0]);
            }
            else
            {
                fwGeometry = CreateFwFaceBasedSurfaceModel(boundedPlanes);
            }
            if(null!=fwGeometry)
            {
                FwConnectionGeometry fwConnGeom = new FwConnectionGeometry();
                fwConnGeom.GeometryOnRelatingElement = fwGeometry;
                lstFwConnGeom.Add(fwConnGeom);
            }
            return lstFwConnGeom;
        }

        /// <summary>
        /// Void rings become inner bounds, and a non-void ring becomes the outer bound; if several
        /// rings are non-void, the last one wins. Returns null when the plane or profile is
        /// missing, or when the outer bound ends up null.
        /// </summary>
        private FwBoundedPlane CreateFwBoundedPlane(CmBoundedPlane boundedPlane)
        {
            if (null==boundedPlane)
            {
                return null;
            }
            if (null == boundedPlane.Plane || null == boundedPlane.Profile)
            {
                return null;
            }
            FwCurve outerBound = null;
            IList<FwCurve> lstInnerBounds = new List<FwCurve>();
            foreach (Ring ring in boundedPlane.Profile.Rings)
            {
                if (ring.IsVoid)
                {
                    FwCurve fwRing = OpGeometryFactory.GetInstance().CreateCurve(ring);
                    if (null != fwRing)
                    {
                        lstInnerBounds.Add(fwRing);
                    }
                }
                else
                {
                    outerBound = OpGeometryFactory.GetInstance().CreateCurve(ring);
                }
            }
            if (null == outerBound)
            {
                return null;
            }
            CoordinateSystem3d plnCrd = boundedPlane.Plane.GetCoordinateSystem();
            // The plane's third axis is X cross Y; for example, X (1,0,0) and Y (0,1,0) give
            // (0,0,1).
            Vector3d cross = plnCrd.Xaxis.CrossProduct(plnCrd.Yaxis);
            FwPlane fwPlane = new FwPlane(
                new FwPoint(plnCrd.Origin.X, plnCrd.Origin.Y, plnCrd.Origin.Z),
                new FwVector(plnCrd.Xaxis.X, plnCrd.Xaxis.Y, plnCrd.Xaxis.Z),
                new FwVector(plnCrd.Yaxis.X, plnCrd.Yaxis.Y, plnCrd.Yaxis.Z),
                new FwVector(cross.X, cross.Y, cross.Z));

            FwBoundedPlane boundedPlane0 = new FwBoundedPlane(fwPlane, outerBound, lstInnerBounds);

            return boundedPlane0;
        }

        /// <summary>
        /// Builds one open-shell face set from all the planes. It skips planes whose profile or
        /// plane is missing, or whose profile fails IsValidProfile(true). Each kept ring becomes
        /// one face bound, and the method returns null when no face survives.
        /// </summary>
        private FwFaceBasedSurfaceModel CreateFwFaceBasedSurfaceModel(IList<CmBoundedPlane> boundedPlanes)
        {
            if (boundedPlanes == null || boundedPlanes.Count < 1)
            {
                return null;
            }
            FwFaceSet faceSet = new FwFaceSet();
            faceSet.FaceSetType = enumFaceSetType.OPEN_SHELL;
            foreach (CmBoundedPlane boundedPlane in boundedPlanes)
            {
                if (null == boundedPlane.Profile || null == boundedPlane.Plane||!boundedPlane.Profile.IsValidProfile(true))
                {
                    continue;
                }
                FwFace fwFace = new FwFace();
                foreach (Ring ring in boundedPlane.Profile.Rings)
                {
                    IList<FwPoint> fwVertices = new List<FwPoint>();
                    foreach (Segment2d segment in ring.Segments)
                    {
                        // Only straight segments contribute vertices; curved segments are skipped,
                        // so a ring made only of arcs yields no bound.
                        if (!segment.IsCurveLineSegment2d)
                        {
                            continue;
                        }
                        // Profile points are 2D within the plane; the Point3d(Plane, Point2d)
                        // constructor lifts them into world coordinates.
                        FwPoint pntStart = OpUtils.AcadPointToFwPoint(new Point3d(boundedPlane.Plane, segment.StartPoint));
                        FwPoint pntEnd = OpUtils.AcadPointToFwPoint(new Point3d(boundedPlane.Plane, segment.EndPoint));
                        // Consecutive segments share endpoints, so the Contains check, which
                        // relies on FwPoint equality, keeps each vertex once in first-seen order.
                        // A square of four segments gives four vertices, not eight.
                        if (!fwVertices.Contains(pntStart))
                        {
                            fwVertices.Add(pntStart);
                        }
                        if (!fwVertices.Contains(pntEnd))
                        {
                            fwVertices.Add(pntEnd);
                        }
                    }
                    //Issue: PLMU#29152---SB2-014: fail in checkmodel
                    //a space boundary can't be a line
                    if (fwVertices.Count < 3)
                    {
                        // For example, a ring whose segments run A to B and back to A leaves only
                        // A and B, so it is dropped.
                        fwVertices.Clear();
                        continue;
                    }
                    FwFaceBound faceBound = new FwFaceBound();
                    foreach (FwPoint vertex in fwVertices)
                    {
                        faceBound.AddVertex(vertex);
                    }
                    // Void rings are marked as inner bounds and all others as outer bounds.
                    faceBound.OuterBound = !ring.IsVoid;
                    fwFace.AddBound(faceBound);
                }
                // Faces whose rings were all dropped are left out of the set.
                if (fwFace.GetBounds().Count > 0)
                {
                    faceSet.AddFace(fwFace);
                }
            }
            FwFaceBasedSurfaceModel faceBased = null;
            if (faceSet.FaceCount()>0 )
            {
                faceBased = new FwFaceBasedSurfaceModel();
                faceBased.AddConnectedFaceSet(faceSet);
            }
            return faceBased;
        }

        /// <summary>
        /// Returns the mass element's parent when OpUtils finds a valid one, and the id unchanged
        /// otherwise. Callers therefore compare and look up the owning element where one exists.
        /// </summary>
        private ObjectId GetMassElementParent(ObjectId massElementId)
        {
            ObjectId parentId = OpUtils.GetMassElementParent(massElementId);
            return OpUtils.IsValidObjectId(parentId) ? parentId : massElementId;
        }

        /// <summary>
        /// Non-associative spaces get no second-level boundaries. Each second-level surface from
        /// the shared model produces its own boundaries, and no bounded-surface tracking or warning
        /// happens at this level.
        /// </summary>
        private void GenerateIfcRelSpaceBoundary2ndLevel(Autodesk.Aec.Arch.DatabaseServices.Space space)
        {
            if (space.Associative == false)
            {
                return;
            }
            IList<CmSpaceSurface2ndLevel> lst2ndLevelSpaceSurfaces = CmSpaceHelper.Get2ndLevelSpaceSurfaces(space.Id);
            foreach (CmSpaceSurface2ndLevel item in lst2ndLevelSpaceSurfaces)
            {
                GenerateFwRelSpaceBoundary(space, item);
            }
            //Opening ignored intentionally
        }

        /// <summary>
        /// Uses the same element lookup and virtual-element fallback as the first-level writer, but
        /// without neighbour-space or self-association handling. Boundaries are tagged level 2 and
        /// carry the surface's internal or external flag. The conversion disposes and clears the
        /// surface's plane list.
        /// </summary>
        private void GenerateFwRelSpaceBoundary(Autodesk.Aec.Arch.DatabaseServices.Space space, CmSpaceSurface2ndLevel surface)
        {
            ulong nSpaceLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[space.Id];
            ulong virObjectLineNumber = OpMapAcDbObjectIdToIfcLineNumber.GetInstance()[surface.BoundingObjectId];
            if (virObjectLineNumber < 1)
            {
                if (!OpVirtualElement.IsSupported(surface.BoundingObjectId))
                {
                    return;
                }
                virObjectLineNumber = AddVirtualElement(surface.BoundingObjectId, true);
            }
            IList<FwConnectionGeometry> lstFwConnGeometry = GenerateFwConnectionGeometry(space, surface.BoundedPlanes);

            foreach (FwConnectionGeometry item in lstFwConnGeometry)
            {
                m_fwSpaceBoundaryHelper.CreateOdSpaceBoundary(nSpaceLineNumber, virObjectLineNumber, item, 2, surface.InternalOrExternalBoundary);
            }
        }
    }
}
