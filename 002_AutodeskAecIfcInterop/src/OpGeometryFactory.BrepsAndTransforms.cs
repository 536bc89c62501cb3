/*
 * Converts framework boundary-representation solids, shells and loose geometry sets into new block
 * definitions in the working drawing, and repositions swept and CSG solids by a matrix. Brep faces
 * go through CreateProfileFromFwFace: its first bound picks a plane and builds a local-to-world
 * matrix, and every bound is projected into that plane's 2D coordinates as a ring. Each new block
 * takes its name from the shared OpStaticCounters block counter, which is incremented just before
 * the name is read. Faces, bounds or geometries that cannot be converted are logged and skipped,
 * so a returned block may hold fewer entities than the input, or none.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Helper class for creating ADT blockDef and other ADT geometry
    /// </summary>
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
 
        /// <summary>
        /// Convert an FwBrepSolid to a surface based solid
        /// </summary>
        /// <param name="fwBrep">The FwBrepSolid to be converted</param>
        /// <returns>ObjectId of the block definition of the converted solid</returns>
        public ObjectId CreateBlockDefFromBrepSolid(Autodesk.Aec.Ifc.FrameWork.FwBrepSolid fwBrep)
        {
            // Everything is written into whatever drawing is the working database at call time;
            // the new block is inserted with its base point at the world origin.
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            // Incrementing before reading the name gives each call a fresh counter value, so
            // consecutive conversions get distinct block names.
            OpStaticCounters.Increment(kCounterType.OpBlock);
            string blockName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
            ObjectId newBlockDef = OpMVBlockHelper.CreateNewBlock(db, blockName, new Point3d(0.0, 0.0, 0.0));
            BlockTableRecord btr = tm.GetObject(newBlockDef, OpenMode.ForWrite, false) as BlockTableRecord;

            using (Transaction trans = tm.StartTransaction())
            {
                IList<Polygon> newObjIDList = new List<Polygon>();

                IList<FwFaceSet> faceSets = new List<FwFaceSet>();

                // The outer face set is processed first and every void face set after it, so voids
                // become ordinary polygons in the same block rather than being subtracted.
                faceSets.Add(fwBrep.FaceSet);

                foreach (FwFaceSet faceSet in fwBrep.Voids)
                {
                    faceSets.Add(faceSet);
                }

                foreach (FwFaceSet faceSet in faceSets)
                {
                    IList<FwFace> faces = faceSet.GetFaces();

                    foreach (FwFace face in faces)
                    {
                        // One Polygon entity is made per face; a face whose profile fails never
                        // reaches the block, but its Polygon object is still constructed here.
                        Polygon profile = new Polygon();

                        profile.SetToStandard(db);
                        profile.SetDatabaseDefaults(db);

                        Matrix3d mat = Matrix3d.Identity;

                        try
                        {
                            // The profile comes back in the face's local XY plane, and mat carries
                            // it back to world space; both values are needed because the profile
                            // alone has lost the face's position and tilt.
                            Profile baseProfile = this.CreateProfileFromFwFace(face, out mat);

                            // A face whose rings were all skipped, or whose rings do not form a
                            // usable profile, fails this check and is only logged.
                            if (baseProfile.IsValidProfile(true))
                            {
                                Matrix3d matrix = Matrix3d.Identity;

                                profile.SetBaseProfile(baseProfile, mat);
                                // Setting GeoEcs to the same matrix places the polygon in the
                                // plane of the original face instead of the world XY plane.
                                profile.GeoEcs = mat;

                                // The description holds the source face's IFC line number, so a
                                // drawn polygon can be traced back to the record it came from.
                                profile.Description = face.GetOdIfcLineNumber().ToString();

                                Autodesk.Aec.Ifc.Customized.InteropUtils.SetColorToByBlock(profile);

                                // The entity must be appended to the block record before it is
                                // registered with the transaction manager as newly created.
                                btr.AppendEntity(profile);
                                tm.AddNewlyCreatedDBObject(profile, true);
                            }
                            else
                            {
                                string message = string.Format("FwFace #{0} cannot be converted to an valid Profile in ADT. It will be skipped.", face.GetOdIfcLineNumber());
                                Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(message);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception from building one face, for example a bound with fewer
                            // than 3 vertices or a face without bounds, is logged and only that
                            // face is dropped; the loop goes on with the next face.
                            Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(e.Message);
                            string message = string.Format("Cannot Create Profile from FwFace {0}. It will be skipped.", face.GetOdIfcLineNumber());
                            Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(message);
                        }
                    }
                }
                // Committing once after all faces means every successfully converted polygon is
                // saved together with the block.
                trans.Commit();
            }

            return newBlockDef;
        }

        /// <summary>
        /// Convert an FwBrepShell to a block definition: each face of its face sets becomes a polygon
        /// </summary>
        /// <param name="fwShell">The FwBrepShell to be converted</param>
        /// <returns>ObjectId of the block definition of the converted shell</returns>
        public ObjectId CreateBlockDefFromBrepShell(FwBrepShell fwShell)
        {
            // Same naming and block creation as the solid conversion, but the shell has no
            // separate voids and every face set in FaceSets is treated alike.
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            OpStaticCounters.Increment(kCounterType.OpBlock);
            string blockName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
            ObjectId newBlockDef = OpMVBlockHelper.CreateNewBlock(db, blockName, new Point3d(0.0, 0.0, 0.0));

            using (Transaction trans = tm.StartTransaction())
            {
                // Here the block record is opened inside the transaction, so it is released when
                // the transaction ends.
                BlockTableRecord btr = tm.GetObject(newBlockDef, OpenMode.ForWrite, false) as BlockTableRecord;
                foreach (FwFaceSet faceSet in fwShell.FaceSets)
                {
                    foreach (FwFace face in faceSet.GetFaces())
                    {
                        Matrix3d mat = Matrix3d.Identity;
                        Profile baseProfile = null;
                        try
                        {
                            // Errors while building the profile are logged and leave baseProfile
                            // null, which the check below then reports as an invalid face.
                            baseProfile = this.CreateProfileFromFwFace(face, out mat);
                        }
                        catch (Exception e)
                        {
                            Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(e.Message);
                        }
                        // Null and invalid profiles share one path: a warning with the face's line
                        // number, then the next face.
                        if (baseProfile == null || !baseProfile.IsValidProfile(true))
                        {
                            string message = string.Format("FwFace #{0} cannot be converted to an valid Profile in ADT. It will be skipped.", face.GetOdIfcLineNumber());
                            Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(message);
                            continue;
                        }

                        // From here the polygon is set up exactly as in
                        // CreateBlockDefFromBrepSolid: standard style, profile plus placement
                        // matrix, line number as description, ByBlock colour.
                        Polygon polygon = new Polygon();
                        polygon.SetToStandard(db);
                        polygon.SetDatabaseDefaults(db);
                        polygon.SetBaseProfile(baseProfile, mat);
                        polygon.GeoEcs = mat;
                        polygon.Description = face.GetOdIfcLineNumber().ToString();
                        Autodesk.Aec.Ifc.Customized.InteropUtils.SetColorToByBlock(polygon);
                        btr.AppendEntity(polygon);
                        tm.AddNewlyCreatedDBObject(polygon, true);
                    }
                }
                trans.Commit();
            }

            return newBlockDef;
        }

        /// <summary>
        /// Create a Profile object from the given FwFace
        /// </summary>
        /// <param name="fwFace">the face for convert</param>
        /// <param name="transformation">must be called in a transaction!</param>
        /// <returns></returns>
        private Profile CreateProfileFromFwFace(FwFace fwFace, out Matrix3d transformation)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            // The profile starts empty; RemoveAllRings clears anything the defaults may have
            // added, so only rings from this face's bounds end up in it.
            Profile profile = new Profile();

            profile.SubSetDatabaseDefaults(db);
            profile.SetToStandard(db);

            profile.RemoveAllRings();

            // Assigned before any throw because an out parameter must be set on every normal
            // return; the identity stays only if no bound exists, and then the method throws.
            transformation = Matrix3d.Identity;

            using (Transaction trans = tm.StartTransaction())
            {
                IList<FwFaceBound> fwFaceBounds = fwFace.GetBounds();

                // Only the first bound decides the plane for the whole face; inner bounds are
                // assumed to lie in the same plane and are projected onto it.
                if (fwFaceBounds.Count > 0)
                { 
                    FwFaceBound fwFaceBound = fwFaceBounds[0];

                    // Throws ApplicationException for fewer than 3 vertices or FwGeometryException
                    // if all vertices are collinear; neither is caught here, so the whole face
                    // fails.
                    Autodesk.AutoCAD.Geometry.Plane faceBoundPlane = this.CreatePlaneFromFwFaceBound(fwFaceBound);

                    Autodesk.AutoCAD.Geometry.Plane profilePlane = new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0));

                    Autodesk.AutoCAD.Geometry.CoordinateSystem3d csPlane = faceBoundPlane.GetCoordinateSystem();

                    Autodesk.AutoCAD.Geometry.Vector3d xAxis = csPlane.Xaxis;
                    Autodesk.AutoCAD.Geometry.Vector3d yAxis = csPlane.Yaxis;
                    Autodesk.AutoCAD.Geometry.Vector3d normal = faceBoundPlane.Normal;

                    // Each axis is scaled to unit length so the matrix below is a pure rotation
                    // plus translation; a zero-length vector is left as is to avoid dividing by
                    // zero.
                    if (xAxis.Length != 0.0)
                    {
                        xAxis = xAxis.DivideBy(xAxis.Length);
                    }
                    if (yAxis.Length != 0.0)
                    {
                        yAxis = yAxis.DivideBy(yAxis.Length);
                    }
                    if (normal.Length != 0.0)
                    {
                        normal = normal.DivideBy(normal.Length);
                    }

                    //Need to flip the matrix due to the column order.
                    double[] doubleMatrix = { xAxis.X, yAxis.X, normal.X, csPlane.Origin.X,
                                              xAxis.Y, yAxis.Y, normal.Y, csPlane.Origin.Y,
                                              xAxis.Z, yAxis.Z, normal.Z, csPlane.Origin.Z,
                                              0.0,      0.0,       0.0,      1.0 };

                    Matrix3d acadMatrix = new Matrix3d(doubleMatrix);
                    transformation = acadMatrix;
                }
                else
                {
                    string exceptionMessage = string.Format("Face {0} without any FaceBound.", fwFace.GetOdIfcLineNumber());
                    // A face with no bounds cannot give a plane; the exception reaches the caller,
                    // which logs and skips the face.
                    throw new FwGeometryException(exceptionMessage);
                }

                // Every bound, including the first, is turned into a ring in the plane's local 2D
                // coordinates using the matrix computed above.
                foreach (FwFaceBound fwFaceBound in fwFaceBounds)
                {
                    try
                    {
                        IList<FwPoint> fwPoints = fwFaceBound.GetVertices();

                        Autodesk.Aec.Geometry.Ring ring = CreateRingFromPointList(fwPoints, transformation);

                        if (ring.IsValidRing)
                        {
                            // Outer bounds become solid rings and all other bounds become void
                            // rings, i.e. holes in the profile.
                            if (fwFaceBound.OuterBound == false)
                            {
                                ring.IsVoid = true;
                            }
                            else
                            {
                                ring.IsVoid = false;
                            }

                            profile.AddRing(ring);
                        }
                        else
                        {
                            string message = string.Format("FaceBound #{0} cannot be converted to a valid ring. It will be skipped", fwFaceBound.GetOdIfcLineNumber());
                            Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(message);

                        }
                    }
                    catch (FwGeometryException)
                    {
                        string message = string.Format("FaceBound #{0} is not planar. It will be skipped.", fwFaceBound.GetOdIfcLineNumber());
                        Autodesk.Aec.Ifc.Common.AppLogger.LogWarning(message);
                    }
                }
                trans.Commit();
            }

            return profile;
        }

        /// <summary>
        /// Create a plane object from the given FwFaceBound 
        /// </summary>
        /// <param name="fwFaceBound">The FwFaceBound contains at least 3 unique points</param>
        /// <returns>The created plane</returns>
        private Plane CreatePlaneFromFwFaceBound(FwFaceBound fwFaceBound)
        {
            // The plane is built from the bound's vertex list in order; at least three points are
            // required to define one.
            IList<FwPoint> fwPoints = fwFaceBound.GetVertices();
            if (fwPoints.Count < 3)
            {
                string message = string.Format("FaceBound {0} contains less than 3 vertices.", fwFaceBound.GetOdIfcLineNumber());
                throw new ApplicationException(message);
            }


            Autodesk.AutoCAD.Geometry.Point3d point0 = OpUtils.FwPointToADTPoint(fwPoints[0]);
            Autodesk.AutoCAD.Geometry.Point3d point1 = OpUtils.FwPointToADTPoint(fwPoints[1]);
            Autodesk.AutoCAD.Geometry.Point3d point2 = OpUtils.FwPointToADTPoint(fwPoints[2]);

            //The first 3 points may not make a plane  if they are on the 
            //same line.  Have to find the 3 points that can make a plane.
            int counter = 3;
            while (IsPointsOnSameLine(point0, point1, point2))
            {
                if (fwPoints.Count > counter)
                {
                    // Advancing counter after the read means each remaining vertex is tried once
                    // before the bound is declared degenerate.
                    point2 = OpUtils.FwPointToADTPoint(fwPoints[counter]);
                    counter++;
                }
                else
                {
                    string message = string.Format("All points in the FaceBound {0} are on the same straight line, it will be skipped!", fwFaceBound.GetOdIfcLineNumber());
                    // Reached only when every vertex after the second is collinear with the first
                    // two; callers treat this as an unusable bound.
                    throw new FwGeometryException(message);
                }
            }

            Plane plane = CreatePlaneFromPoints(point0, point1, point2);

            return plane;
        }

        /// <summary>
        /// Check if a set of points are on the same straight line.
        /// Normal vector of vector(p1->p2) and vector(p2->p3) is used to detect 
        /// the condition. If the angle between these two vectors equals to zero
        /// then the points are on the same line.
        /// </summary>
        /// <param name="p1">Point 1</param>
        /// <param name="p2">Point 2</param>
        /// <param name="p3">Point 3</param>
        /// <returns>
        /// True - the points are on the same line
        /// False - otherwise
        /// </returns>
        private bool IsPointsOnSameLine(Point3d p1, Point3d p2, Point3d p3)
        {
            // The two IsOn tests catch exact collinearity, including p3 lying between p1 and p2 or
            // beyond p1, before the angle test handles near-collinear cases.
            Line3d line = new Line3d(p1, p2);
            if (line.IsOn(p3))
                return true;
            line = new Line3d(p1, p3);
            if (line.IsOn(p2))
                return true;

            // Direction from p2 to p1 and from p3 to p2, both normalised; for collinear points the
            // angle between them is 0 or pi.
            Vector3d vector1 = new Vector3d((p1.X - p2.X), (p1.Y - p2.Y), (p1.Z - p2.Z));
            vector1 = vector1.GetNormal();

            Vector3d vector2 = new Vector3d((p2.X - p3.X), (p2.Y - p3.Y), (p2.Z - p3.Z));
            vector2 = vector2.GetNormal();

            double angle = vector1.GetAngleTo(vector2);
            // The angle tolerance comes from the framework's configured precision; below 0.0001 it
            // is scaled up 100 times, e.g. 0.000001 becomes 0.0001, so tiny precisions still allow
            // slightly bent triples.
            double deltaPrecision = FwConfigurator.GetInstance().Precision;
            if (deltaPrecision < 0.0001)
            {
                deltaPrecision = deltaPrecision * 100;
            }
            // Using the tangent makes angles near 0 and near pi both count as collinear, since tan
            // is near zero at both.
            if (Math.Abs(Math.Tan(angle)) < deltaPrecision)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a ring object from the given list of FwPoint
        /// </summary>
        /// <param name="fwPointList">List of FwPoints with at least 3 unique points</param>
        /// <returns>The created ring</returns>
        private Autodesk.Aec.Geometry.Ring CreateRingFromPointList(IList<FwPoint> fwPointList, Matrix3d transformation)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            Autodesk.Aec.Geometry.Ring ring;

            Point2dCollection pts2DCol = new Point2dCollection();

            using (Transaction trans = tm.StartTransaction())
            {
                foreach (FwPoint fwPoint in fwPointList)
                {
                    Point3d point = OpUtils.FwPointToADTPoint(fwPoint);
                    // Each vertex is moved from world into the face's local frame with the inverse
                    // of the plane matrix; then the local Z, near zero for points on the plane, is
                    // dropped.
                    point = point.TransformBy(transformation.Inverse());

                    // Example: with the plane at origin (0,0,5) and normal +Z, world point (1,2,5)
                    // becomes local (1,2,0) and is stored as 2D point (1,2).
                    Autodesk.AutoCAD.Geometry.Point2d pt2D = new Autodesk.AutoCAD.Geometry.Point2d(point.X, point.Y);

                    pts2DCol.Add(pt2D);
                }

                // The ring keeps the vertex order of the input list; whether it is valid is left
                // to the caller to check with IsValidRing.
                ring = new Autodesk.Aec.Geometry.Ring(pts2DCol);

                trans.Commit();
            }

            return ring;
        }

        /// <summary>
        /// Create a AutoCAD Plane object from 3 3D AutoCAD Points
        /// </summary>
        /// <param name="p1">Point1</param>
        /// <param name="p2">Point2</param>
        /// <param name="p3">Point3</param>
        /// <returns>Created AutoCAD Plane object</returns>
        private Plane CreatePlaneFromPoints(Point3d p1, Point3d p2, Point3d p3)
        {
            // Offsets p1 by unit steps along the directions p2-to-p1 and then p3-to-p2; both
            // directions lie in the plane of the three input points, so the offset points do too.
            Vector3d vector1 = new Vector3d((p1.X - p2.X), (p1.Y - p2.Y), (p1.Z - p2.Z));
            vector1 = vector1.GetNormal();
            // Unit-length steps keep the three points used for the plane at comparable distances
            // regardless of how far apart the input vertices are.
            Point3d point1 = p1.Add(vector1);

            Vector3d vector2 = new Vector3d((p2.X - p3.X), (p2.Y - p3.Y), (p2.Z - p3.Z));
            vector2 = vector2.GetNormal();
            Point3d point2 = point1.Add(vector2);

            // The plane is built from p1 and the two offset points, which depends on the inputs
            // not being collinear, as CreatePlaneFromFwFaceBound ensures before calling.
            Plane plane = new Plane(p1, point1, point2);

            return plane;
        }

        /// <summary>
        /// Convert FwGeometrySet to a Block definition in ADT. The FwGeometrySet
        /// is always in Local Coordination System so the geometry returned is always 
        /// without transformation
        /// </summary>
        /// <param name="fwGeometrySet">The FwGeometrySet</param>
        /// <returns>Object id of the block definition</returns>
        public ObjectId CreateBlockDefFromGeometrySet(FwGeometrySet fwGeometrySet)
        {
            // As with breps, the block is named from the shared block counter and based at the
            // origin; the geometry is drawn in the set's own coordinates without any extra
            // transformation.
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            OpStaticCounters.Increment(kCounterType.OpBlock);
            string blockName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
            ObjectId newBlockDef = OpMVBlockHelper.CreateNewBlock(db, blockName, new Point3d(0.0, 0.0, 0.0)); 
            BlockTableRecord btr = tm.GetObject(newBlockDef, OpenMode.ForWrite, false) as BlockTableRecord;

            using (Transaction trans = tm.StartTransaction())
            {
                IList<Point3d> pointList = new List<Point3d>();
                // Each geometry is converted according to its type tag and appended to the block;
                // types without a case here add nothing.
                foreach (FwGeometry geo in fwGeometrySet.GeometryList)
                {
                    enumGeoType geoType = geo.GeometryType;
                    switch (geoType)
                    {
                        case enumGeoType.Point:
                             {
                                // 2D point is ignored now
                                if (geo.Dim != 3) break;
                                FwPoint fwPoint = geo as FwPoint;
                                Point3d point = OpUtils.FwPointToADTPoint(fwPoint);
                                DBPoint dbPoint = new DBPoint(point);

                                btr.AppendEntity(dbPoint);
                                tm.AddNewlyCreatedDBObject(dbPoint, true);
                            }
                            break;

                        case enumGeoType.Circle:
                            {
                                Circle arc = this.CreateCircleFromFwCircle(geo as FwCircle);

                                btr.AppendEntity(arc);
                                tm.AddNewlyCreatedDBObject(arc, true);
                            }
                            break;

                        case enumGeoType.CompoundCurve:
                            {
                                // 3D curves become a composite 3D curve converted to a database
                                // curve; any other dimension is built as 2D segments joined into a
                                // compound curve and drawn as a polyline.
                                if (geo.Dim == 3)
                                { 
                                    CompositeCurve3d compCurve = this.CreateSegment3D(geo as FwCompositeCurve);

                                    Curve curve = Autodesk.Aec.Ifc.Customized.InteropUtils.GeCurveToDbCurve(compCurve);
                                    
                                    btr.AppendEntity(curve);
                                    tm.AddNewlyCreatedDBObject(curve, true);
                                }
                                else
                                {
                                    IList<Autodesk.Aec.Geometry.Segment2d> seg2dList = CreateSegment2D(geo as FwCompositeCurve);

                                    Autodesk.Aec.Geometry.CompoundCurve2d compCurve2d = new Autodesk.Aec.Geometry.CompoundCurve2d();
                                    for (int i = 0; i < seg2dList.Count; i++)
                                    {
                                        // Segments are added in list order, so the polyline
                                        // follows the segment order of the source curve.
                                        compCurve2d.AddSegment(seg2dList[i], true);                                        
                                    }

                                    Polyline pline = Autodesk.Aec.Ifc.Customized.InteropUtils.Curve2dToDbPolyline(compCurve2d);

                                    btr.AppendEntity(pline);
                                    tm.AddNewlyCreatedDBObject(pline, true);
                                }
                            }
                            break;

                        case enumGeoType.Ellipse:
                            {
                                Autodesk.AutoCAD.DatabaseServices.Ellipse ellipse = CreateEllipseFromFwEllipse(geo as FwEllipse);

                                btr.AppendEntity(ellipse);
                                tm.AddNewlyCreatedDBObject(ellipse, true);

                            }
                            break;

                        case enumGeoType.Polyline:
                            {
                                Polyline3d pline = this.CreatePolyline3dFromFwPolyline(geo as FwPolyline); 

                                btr.AppendEntity(pline);
                                tm.AddNewlyCreatedDBObject(pline, true);

                            }
                            break;

                        case enumGeoType.TrimmedCurve:
                            {
                                // Trimmed curves use the same 3D and 2D paths as compound curves,
                                // only with the trimmed-curve overloads of the segment builders.
                                if (geo.Dim == 3)
                                {
                                    CompositeCurve3d compCurve = this.CreateSegment3D(geo as FwTrimmedCurve);

                                    Curve curve = Autodesk.Aec.Ifc.Customized.InteropUtils.GeCurveToDbCurve(compCurve);
                                    
                                    btr.AppendEntity(curve);
                                    tm.AddNewlyCreatedDBObject(curve, true);
                                }
                                else
                                {
                                    IList<Autodesk.Aec.Geometry.Segment2d> seg2dList = CreateSegment2D(geo as FwTrimmedCurve);

                                    Autodesk.Aec.Geometry.CompoundCurve2d compCurve2d = new Autodesk.Aec.Geometry.CompoundCurve2d();
                                    for (int i = 0; i < seg2dList.Count; i++)
                                    {
                                        compCurve2d.AddSegment(seg2dList[i], true);                                        
                                    }

                                    Polyline pline = Autodesk.Aec.Ifc.Customized.InteropUtils.Curve2dToDbPolyline(compCurve2d);

                                    btr.AppendEntity(pline);
                                    tm.AddNewlyCreatedDBObject(pline, true);
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }         
                
                // One commit saves every entity appended in the loop together with the block.
                trans.Commit();
            }

            return newBlockDef;
        }

        /// <summary>
        /// Transform the FwGeometry by the transformation
        /// </summary>
        /// <param name="geom">The FwGeometry to be transformed</param>
        /// <param name="transformation">The transformation applied</param>
        /// <returns>Translated FwGeometry</returns>
        public List<FwGeometry> Transform(FwGeometry geom, Matrix3d transformation)
        {
            // A list is returned because one mapped geometry can expand into several geometries,
            // each transformed on its own.
            List<FwGeometry> results = new List<FwGeometry>();

            switch (geom.GeometryType)
            {
                // The three swept kinds are all handled as FwSweptSolid by moving their placement
                // only, without touching the swept profile.
                case enumGeoType.SurfaceCurveSweptArea:
                case enumGeoType.SweptDiskSolid:
                case enumGeoType.SweptSurface:
                    {
                        FwSweptSolid originalFwSweptSolid = geom as FwSweptSolid;
                        FwSweptSolid movedFwGeo = this.TransformSweptSolid(originalFwSweptSolid, transformation);
                        results.Add(movedFwGeo);
                    }
                    break;

                case enumGeoType.MappedGeometry:
                    {
                        FwMappedGeometry fwMappedGeo = geom as FwMappedGeometry;

                        // A mapped geometry is first replaced by its underlying geometries, and
                        // each is transformed recursively, so nested mappings expand to any depth.
                        IList<FwGeometry> geometries = this.ConvertMappedGeometryToNormalGeometry(fwMappedGeo);

                        foreach (FwGeometry geo in geometries)
                        {
                            results.AddRange(this.Transform(geo, transformation));
                        }
                    }
                    break;

                case enumGeoType.CSGSolid:
                    {
                        FwCSGSolid csgSolid = geom as FwCSGSolid;
                        // CSG solids recurse into both operands; the result may be null if either
                        // operand yields no solid.
                        results.Add(this.TransformCSGSolid(csgSolid, transformation));
                    }
                    break;


                // Every other type, including breps and bounding boxes, is rejected with
                // ArgumentException, so callers must handle or avoid these types.
                case enumGeoType.NotInitialized:  
                    throw new ArgumentException("Geometry type not supported.");
                case enumGeoType.AdvancedSurface:
                    throw new ArgumentException("Geometry type not supported.");
                case enumGeoType.BoundingBox:
                    throw new ArgumentException("Geometry type not supported.");
                case enumGeoType.Brep:
                    throw new ArgumentException("Geometry type not supported.");
                case enumGeoType.CartesianPointList:
                    throw new ArgumentException("Geometry type not supported.");
                default:
                    throw new ArgumentException("Geometry type not supported.");
            }

            return results;
        }

        /// <summary>
        /// Transform a FwSweptSolid by the transformation, this function will be slow if the geometry part within the FwSweptSolid is complex.
        /// </summary>
        /// <param name="sweptSolid">The original FwSweptSolid</param>
        /// <param name="transformation">The transformation</param>
        /// <returns>Moved FwSweptSolid</returns>
        public FwSweptSolid TransformSweptSolid(FwSweptSolid sweptSolid, Matrix3d transformation)
        {
            FwSweptSolid sweptSolidTransformed = null;

            // A null input gives a null result and no exception.
            if (sweptSolid == null)
            {
                return sweptSolidTransformed;
            }

            // The clone is changed, so the caller's original solid keeps its old position.
            sweptSolidTransformed = sweptSolid.Clone() as FwSweptSolid;

            Matrix3d acdbMat = OpUtils.FwCoordToAcadMatrix3d(sweptSolidTransformed.Position);
            // Premultiplying applies transformation after the solid's existing placement: a
            // placement at (1,0,0) moved by a translation of (0,5,0) ends up at (1,5,0).
            acdbMat = acdbMat.PreMultiplyBy(transformation);
            // Only the placement coordinate system is written back; the swept area and sweep data
            // stay as cloned.
            sweptSolidTransformed.Position = OpUtils.AcadCoord3dToFwCoord(acdbMat.CoordinateSystem3d);

            return sweptSolidTransformed;
        }

        /// <summary>
        /// Move the CSG solid by the transformation
        /// !!!The Solid may not be well preserved
        /// </summary>
        /// <param name="csgSolid">The CSG solid to be moved</param>
        /// <param name="transformation">The transformation</param>
        /// <returns>Moved CSG solid</returns>
        public FwCSGSolid TransformCSGSolid(FwCSGSolid csgSolid, Matrix3d transformation)
        {
            FwCSGSolid csgSolidTransformed = null;

            // The first operand is transformed through the general Transform dispatcher, so it may
            // itself be swept, mapped or CSG, and may produce several geometries.
            IList<FwGeometry> operandOne = this.Transform(csgSolid.FirstOperand, transformation);

            IList<FwSolid> solidOne = new List<FwSolid>();
            // Results that are not FwSolid are dropped, because a CSG operand must be a solid.
            foreach (FwGeometry geo in operandOne)
            {
                FwSolid solid = geo as FwSolid;
                if (solid != null)
                {
                    solidOne.Add(solid);
                }
            }

            FwSolid onePart = null;
            if (solidOne.Count == 1)
            {
                onePart = solidOne[0];
            }
            else if (solidOne.Count > 1)
            {
                onePart = solidOne[0];
                // Several solids are folded left to right into nested unions: solids a, b, c give
                // Union(Union(a, b), c).
                for (int i = 1; i < solidOne.Count; i++)
                {
                    onePart = new FwCSGSolid(onePart, solidOne[i], enumCSGOperator.Union);
                }
            }

            // The second operand goes through the same transform, filter and union steps as the
            // first.
            IList<FwGeometry> operandTwo = this.Transform(csgSolid.SecondOperand, transformation);

            IList<FwSolid> solidTwo = new List<FwSolid>();
            foreach (FwGeometry geo in operandTwo)
            {
                FwSolid solid = geo as FwSolid;
                if (solid != null)
                {
                    solidTwo.Add(solid);
                }
            }

            FwSolid twoPart = null;
            if (solidTwo.Count == 1)
            {
                twoPart = solidTwo[0];
            }
            else if (solidTwo.Count > 1)
            {
                twoPart = solidTwo[0];
                for (int i = 1; i < solidTwo.Count; i++)
                {
                    twoPart = new FwCSGSolid(twoPart, solidTwo[i], enumCSGOperator.Union);
                }
            }

            // A new CSG solid is built only when both sides yield at least one solid, and it keeps
            // the original boolean operator; otherwise the method returns null.
            if (onePart != null && twoPart != null)
            {
                csgSolidTransformed = new FwCSGSolid(onePart, twoPart, csgSolid.Operator);
            }

            return csgSolidTransformed;
        }
    }
}
