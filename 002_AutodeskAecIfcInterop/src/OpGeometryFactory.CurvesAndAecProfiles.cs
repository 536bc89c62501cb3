/*
 * Converts IFC framework geometry (circles, ellipses, polylines, composite curves, profiles,
 * extruded and curve-swept solids, mapped items) into AutoCAD database curves, AEC profiles and
 * modeler bodies. Curves come through CreateAecProfilefromCurve, which picks a builder by geometry
 * type, and the resulting profiles feed the two CreateBody overloads. Those build bodies in local
 * space and then place them with a matrix built from the IFC position. Swept solids go through a
 * temporary mass element in model space, which must be erased after its body is read. Mapped
 * geometry is flattened into plain extruded solids before any body is built.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Customized;

namespace Autodesk.Aec.Ifc.Interop
{
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
        private Circle CreateCircleFromFwCircle(FwCircle fwCircle)
        {
            // Only the placement's location and Z direction are read; its X direction plays no
            // part because a circle is symmetric about its normal.
            FwPoint   location = fwCircle.Position.Location;
            FwVector  zDir     = fwCircle.Position.ZDir;

            Point3d   centerpoint = OpUtils.FwPointToADTPoint(location);
            Vector3d  normal;
            // A placement without a Z direction is treated as lying in the world XY plane, so the
            // circle gets the world Z axis as its normal.
            if(zDir == null)
            {
                normal = new Vector3d(0.0, 0.0, 1.0);
            }
            else
            {
                normal = OpUtils.FwVectorToADTVector(zDir);
            }
            double    radius      = fwCircle.Radius;
            
            Circle    acadCircle  = new Circle(centerpoint, normal, radius);

            return acadCircle;
        }

        private Ellipse CreateEllipseFromFwEllipse(FwEllipse fwEllipse)
        {
            FwPoint    location           = fwEllipse.Position.Location;
            FwVector   zDir               = fwEllipse.Position.ZDir;

            Point3d    centerpoint        = OpUtils.FwPointToADTPoint(location);
            Vector3d   normal;
            if(zDir == null)
            {
                normal = new Vector3d(0.0, 0.0, 1.0);
            }
            else
            {
                normal = OpUtils.FwVectorToADTVector(zDir);
            }
            double     semiAxis1          = fwEllipse.SemiAxis1;
            double     semiAxis2          = fwEllipse.SemiAxis2;

            // AutoCAD ellipses need a radius ratio of at most 1, so the major axis is taken along
            // whichever placement direction carries the larger semi-axis. For example, semi-axes 2
            // and 5 give a major axis along YDir of length 5 and a ratio of 0.4.
            Vector3d   majorAxis;
            double     radiusRatio        = 1.0;
            if(semiAxis1 >= semiAxis2)
            {
                majorAxis = OpUtils.FwVectorToADTVector(fwEllipse.Position.XDir).GetNormal().MultiplyBy(semiAxis1);
                radiusRatio = semiAxis2 / semiAxis1;
            }
            else
            {
                majorAxis = OpUtils.FwVectorToADTVector(fwEllipse.Position.YDir).GetNormal().MultiplyBy(semiAxis2);
                radiusRatio = semiAxis1 / semiAxis2;
            }

            // A start angle of 0 and an end angle of 2π produce a closed, full ellipse rather than
            // an arc.
            Ellipse    acadEllipse        = new Ellipse(centerpoint, normal, majorAxis, radiusRatio, 0.0, 2.0 * System.Math.PI);

            return acadEllipse;
        }

         private Polyline3d CreatePolyline3dFromFwPolyline(FwPolyline fwPolyline)
         {
            Polyline3d    acadPolyline = new Polyline3d();
            // Defaults from the working database (layer, color and so on) are applied before the
            // vertices are appended.
            acadPolyline.SetDatabaseDefaults();

            // Each IFC point becomes one vertex in list order, with no check for duplicates or
            // closure, so the polyline is closed only if the first and last points coincide.
            foreach(FwPoint bimPoint in fwPolyline.PointList)
            {
                Point3d              point    = OpUtils.FwPointToADTPoint(bimPoint);
                PolylineVertex3d     vertex   = new PolylineVertex3d(point);
                acadPolyline.AppendVertex(vertex);
            }

            return acadPolyline;
         }
         
        /// <summary>
        /// A 3D polyline through the points of a composite curve that does not lie on a plane
        /// </summary>
        private Polyline3d CreatePolyLineFromCompositeCurve(CompositeCurve3d curve)
        {
            Polyline3d acadPolyline = new Polyline3d();
            acadPolyline.SetDatabaseDefaults();

            Curve3d[] pieces = curve.GetCurves();
            for (int i = 0; i < pieces.Length; i++)
            {
                // Straight pieces need only their two end points, while curved pieces are
                // approximated by 17 sample points each. For example, a line followed by an arc
                // yields 2 + 16 = 18 vertices once the shared point is skipped.
                Point3d[] points = pieces[i].GetSamplePoints(pieces[i] is LineSegment3d ? 2 : 17);
                // a piece starts where the one before ends
                for (int j = (i == 0 ? 0 : 1); j < points.Length; j++)
                {
                    acadPolyline.AppendVertex(new PolylineVertex3d(points[j]));
                }
            }

            return acadPolyline;
        }

        /// <summary>
        /// Converts a composite curve that lies on a plane to a database curve, and gives that plane
        /// </summary>
        private Curve GeCurveToDbCurve(CompositeCurve3d curve, out Plane plane)
        {
            // The result of IsPlanar is ignored; the call is made only to fill the out plane, so
            // callers should pass curves already known to be planar.
            curve.IsPlanar(out plane);
            return InteropUtils.GeCurveToDbCurve(curve);
        }

        /// <summary>
        /// Sweeps the profile along the curve into a mass element of the model space placed by the matrix;
        /// the caller reads the body of the element, then erases it
        /// </summary>
        private ObjectId ConvertAecProfileToRegion(Profile profile, Curve sweepcurve, Matrix3d matrix)
        {
            // The sweep runs against the working database, and the mass element lands in that
            // database's model space.
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            // The same profile is passed as both the start and the end section, so the sweep has a
            // constant cross-section. A null profile or an empty sweep result yields
            // ObjectId.Null, and no entity is created.
            Body body = profile == null ? null : Utility.GetBodyFromProfilesCurveSweep(db, sweepcurve.GetGeCurve(), matrix, profile, profile, ProfileExtrusionDirection.Forward);
            if (body == null || body.IsNull)
            {
                return ObjectId.Null;
            }

            // The entity must be appended and registered within a committed transaction so that
            // its id is valid when the caller reads its body afterwards.
            using (Transaction trans = tm.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)tm.GetObject(db.BlockTableId, OpenMode.ForRead, false);
                BlockTableRecord modelSpace = (BlockTableRecord)tm.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
                Entity massElement = CreateMassElement(body);
                ObjectId massElementId = modelSpace.AppendEntity(massElement);
                tm.AddNewlyCreatedDBObject(massElement, true);
                trans.Commit();
                return massElementId;
            }
        }

        /// <summary>
        /// Builds the body of an IFC surface-curve swept solid. The directrix is turned into a
        /// database curve, a placement matrix is derived from the IFC position and the curve's
        /// start point, and the profile is swept into a temporary mass element whose body is read
        /// back and then erased. The result is the union of all bodies read back, or an empty body
        /// if none could be read.
        /// </summary>
        private Body CreateBody(FwSurfaceCurveSweptAreaSolid surfCrvSweptSolid)
        {
            // Each required part of the solid is checked first, so later steps can dereference
            // them without null checks.
            if(surfCrvSweptSolid == null)
            {
                throw new System.ArgumentNullException();
            }

            if(surfCrvSweptSolid.ExtrusionCurve == null)
            {
                throw new FwException("IfcSurfaceCurveSweptAreaSolid without extrusion curve.");
            }

            if(surfCrvSweptSolid.Profile == null)
            {
                throw new FwException("IfcSurfaceCurveSweptAreaSolid without profile.");
            }

            if(surfCrvSweptSolid.ReferenceSurface == null)
            {
                throw new FwException("IfcSurfaceCurveSweptAreaSolid without reference surface.");
            }

            Database             db      = HostApplicationServices.WorkingDatabase;
            TransactionManager   tm      = db.TransactionManager;
            
            FwVector             normal  = surfCrvSweptSolid.ReferenceSurface.GetNormal();
            // The reference surface is reduced to an infinite plane through its location with its
            // normal; the directrix is later tested against this plane.
            Plane                plane   = new Plane(new Point3d(surfCrvSweptSolid.ReferenceSurface.GetLocation().X, surfCrvSweptSolid.ReferenceSurface.GetLocation().Y, surfCrvSweptSolid.ReferenceSurface.GetLocation().Z), new Vector3d(surfCrvSweptSolid.ReferenceSurface.GetNormal().X, surfCrvSweptSolid.ReferenceSurface.GetNormal().Y, surfCrvSweptSolid.ReferenceSurface.GetNormal().Z));

            CompositeCurve3d     directrix         = CreateCompositeCurve3d(surfCrvSweptSolid.ExtrusionCurve);
            Plane                dirtriciPlane     = null;
            Curve                sweepcurve        = null;
            Matrix3d             matrix;

            // A directrix that is not planar cannot become a planar database curve, so it is
            // approximated by a sampled 3D polyline and skips the reference-surface checks below.
            if (!directrix.IsPlanar(out dirtriciPlane))
            {
                sweepcurve = CreatePolyLineFromCompositeCurve(directrix);
            }
            else
            {
                sweepcurve = GeCurveToDbCurve(directrix, out dirtriciPlane);
                // A planar directrix must lie in the reference surface's plane; otherwise the
                // solid is rejected with an exception.
                if(!dirtriciPlane.IsCoplanarTo(plane))
                {
                    throw new System.ApplicationException("IfcSurfaceCurveSweptAreaSolid directrix does not lie on the reference surface.");
                }

                // When the directrix plane's normal points against the reference surface normal,
                // the curve is mirrored with the matrix built from its own plane before sweeping,
                // so the curve is reflected within that plane.
                if(!dirtriciPlane.Normal.IsCodirectionalTo(plane.Normal))
                {
                    Matrix3d mirrorMatrix = OpUtils.CreateMirrorMatrix(dirtriciPlane);
                    sweepcurve.TransformBy(mirrorMatrix);
                }
            }

            matrix = OpUtils.FwCoordToAcadMatrix3d(surfCrvSweptSolid.Position);
            // Matrix3d takes its 16 values row by row, so indices 3, 7 and 11 form the translation
            // column. Starting from the identity, this builds a pure translation to the sweep
            // curve's start point: a start point of (2, 3, 0) gives a shift of (2, 3, 0).
            double[]  coords    = new double[16] {1.0, 0.0, 0.0, 0.0, 
                                                    0.0, 1.0, 0.0, 0.0, 
                                                    0.0, 0.0, 1.0, 0.0,
                                                    0.0, 0.0, 0.0, 1.0};
            coords[3]           = sweepcurve.StartPoint.X;
            coords[7]           = sweepcurve.StartPoint.Y;
            coords[11]          = sweepcurve.StartPoint.Z;
            
            Matrix3d localMatrix = new Matrix3d(coords);
            // The IFC position is applied after the translation to the start point, since the
            // translation comes first in the product.
            matrix = matrix.PostMultiplyBy(localMatrix);

            
            Profile              profile   = CreateProfile(surfCrvSweptSolid.Profile);

            ObjectId             solidRegionId   = ConvertAecProfileToRegion(profile, sweepcurve, matrix);

            IList<Body>          tempBody  = null;
            // The temporary mass element exists only to obtain its body through the display
            // representation set; no body is read when the sweep produced nothing.
            if(OpUtils.IsValidObjectId(solidRegionId))
            {
                try
                {
                    tempBody  = CmStream.GetBody(solidRegionId, OpObjectConfigManager.GetInstance().DispRepSetId);
                }
                catch(Autodesk.AutoCAD.Runtime.Exception e)
                {
                    // Only AutoCAD runtime exceptions are logged and swallowed here. Other
                    // exceptions propagate, though the finally block still erases the temporary
                    // element.
                    AppLogger.LogException(e);
                }
                finally
                {
                    // The temporary entity is erased whether or not reading its body succeeded, so
                    // nothing from the conversion stays in model space.
                    using(Transaction trans = tm.StartTransaction())
                    {   
                        DBObject   tempObject   = tm.GetObject(solidRegionId, OpenMode.ForWrite);
                        tempObject.Erase();
                        trans.Commit();
                    }
                }
            }

            Body                 body      = new Body();
            if(tempBody != null)
            {
                foreach(Body aBody in tempBody)
                {
                    // Each body returned is merged into one; starting from an empty Body, a single
                    // result is simply combined with nothing.
                    body = body.Combine(aBody);
                }
            }

            return body;
        }

        /// <summary>
        /// Builds the body of an IFC extruded area solid. The profile is swept along a straight
        /// line in local space, and the body is then moved into place by the solid's position. If
        /// the profile cannot be built or the sweep throws, an empty body is still placed and
        /// returned.
        /// </summary>
        private Body CreateBody(FwExtrudedAreaSolid extrudedsolid)
        {
            FwVector                 extrusion   = extrudedsolid.Extrusion;
            Vector3d                 zVector     = new Vector3d(extrusion.X, extrusion.Y, extrusion.Z);
            // A zero-length extrusion direction is left unnormalized, which avoids dividing by
            // zero; the resulting extrusion vector is then zero.
            if (zVector.Length > 0.0)
            {
                zVector = zVector.DivideBy(zVector.Length); //normalization
            }

            double                   depth       = extrudedsolid.GetExtrusionDepth();
            // The unit direction scaled by the depth gives the full extrusion vector. For example,
            // direction (3, 0, 4), which normalizes to (0.6, 0, 0.8), with depth 5 gives (3, 0,
            // 4).
            zVector = zVector.MultiplyBy(depth);

            Body                     body        = new Body();
            FwCoordinate             position    = extrudedsolid.Position;
            FwPoint                  location    = position.Location;

            FwProfile                fwProfile   = extrudedsolid.Profile;
            Profile                  profile     = CreateProfile(fwProfile);

            Profile                  clone       = null;
            if(profile != null)
            {
                // A second copy of the profile is made so that the end section can be shifted
                // independently of the start section.
                clone   = profile.Clone() as Profile;
            }

            if(profile != null && clone != null)
            {
                // The end section is offset by the extrusion's X and Y components, which yields an
                // oblique extrusion. In the example above, the end profile moves 3 units in X
                // while the path rises 4 units in Z.
                clone.TranslateBy(new Vector2d(zVector.X, zVector.Y));

                Point3d  startpoint = new Point3d(0.0, 0.0, 0.0);
                Point3d  endpoint   = new Point3d(0.0, 0.0, zVector.Z);

                // The sweep path is a vertical line from the origin to the extrusion's Z height;
                // any horizontal part of the extrusion is carried by the shifted end profile
                // instead.
                LineSegment3d   lineSegment3d    = new LineSegment3d(startpoint, endpoint);

                try
                {
                    Database db = HostApplicationServices.WorkingDatabase;
                    Matrix3d  matrix = Matrix3d.Identity;
                    // Global tolerances are set from the database units before the sweep so that
                    // the modeler compares geometry at the drawing's scale.
                    CmStream.setGlobalTolerancesBasedOnDatabaseUnits(db);

                    body = Utility.GetBodyFromProfilesCurveSweep(db, lineSegment3d, matrix, profile, clone, ProfileExtrusionDirection.Forward);
                    if (zVector.Z < 0)
                    {                        
                        Plane mirrorPlane = new Plane(new Point3d(0, 0, 0), new Vector3d(1, 0, 0));
                        body.Mirror(mirrorPlane);
                    }
                }
                catch(System.Exception e)
                {
                    // Any failure during the sweep is logged, and the body falls back to empty so
                    // that placement below still runs.
                    AppLogger.LogError(e.Message);
                    body = new Body();
                }

            }
            else
            {
                AppLogger.LogWarning(string.Format("Unable to create body for extrusion [{0}].", extrudedsolid.GetOdIfcLineNumber()));
            }
            FwVector xdir = position.XDir;
            xdir.Normalize();
            FwVector ydir = position.YDir;
            ydir.Normalize();
            FwVector zdir = position.ZDir;
            zdir.Normalize();

            // The columns hold the normalized X, Y and Z axes of the position, and the last column
            // holds its location, so the matrix maps local solid coordinates into the IFC parent
            // space.
            double[] coords = new double[16] {
                xdir.X, ydir.X, zdir.X, location.X, 
                xdir.Y, ydir.Y, zdir.Y, location.Y, 
                xdir.Z, ydir.Z, zdir.Z, location.Z,
                0.0,    0.0,    0.0,    1.0
            };
            Matrix3d m = new Matrix3d(coords);
                
            body           = body.Transform(m);
            return body;
        }

        /// <summary>
        /// Builds an AEC profile from an arbitrary closed profile, using its outer boundary as the
        /// solid ring and each inner boundary as holes. The argument must be an
        /// FwArbitaryClosedProfile; otherwise the cast yields null and reading its outer boundary
        /// throws.
        /// </summary>
        private Profile CreateAecProfilefromArbitaryProfile(FwProfile prof )
        {
            FwArbitaryClosedProfile arbitaryClosedProfile = prof as FwArbitaryClosedProfile;

            FwCurve outerCurve = arbitaryClosedProfile.OuterBoundary;

            Autodesk.Aec.Geometry.Profile innerProfile = CreateAecProfilefromCurve(outerCurve);

            // Each inner boundary is handled on its own, so a bad hole is logged and skipped
            // without losing the outer profile or the other holes.
            foreach (FwCurve innerCurve in arbitaryClosedProfile.InnerBoundary)
            {
                try
                {
                    Autodesk.Aec.Geometry.Profile holeProfile = CreateAecProfilefromCurve(innerCurve);

                    // An invalid hole profile is rejected by throwing, which the catch below turns
                    // into a warning for that boundary.
                    if (!holeProfile.IsValidProfile(true))
                    {
                        throw new System.ApplicationException("Void profile created is not Valid. #" + innerCurve.GetOdIfcLineNumber());
                    }

                    for (int i = 0; i < holeProfile.RingCount; i++)
                    {
                        // Rings are cloned before being marked void, so the hole profile's own
                        // rings are left unchanged.
                        Autodesk.Aec.Geometry.Ring holeRing = (Autodesk.Aec.Geometry.Ring) holeProfile.Ring(i).Clone();
                        holeRing.IsVoid = true;

                        // A ring that becomes invalid once marked void is skipped with a warning,
                        // while the other rings of the same hole are still added.
                        if (!holeRing.IsValidRing)
                        {
                            string errorMessage = string.Format("Void Ring created is not Valid. #{0}", innerCurve.GetOdIfcLineNumber());

                            AppLogger.LogWarning(errorMessage);
                            continue;
                        }

                        innerProfile.AddRing(holeRing);
                    }
                }
                catch (System.Exception e)
                {
                    string errorMessage = string.Format("Fail to add Void Ring. #{0}{1}\t\t{2}", innerCurve.GetOdIfcLineNumber(), System.Environment.NewLine, e.Message);
                    AppLogger.LogWarning(errorMessage);
                    continue;
                }
            }

            return innerProfile;
        }

        /// <summary>
        /// Dispatches on the curve's geometry type. Only circles, composite curves, ellipses and
        /// polylines produce a profile; every other type, listed or not, returns null, which
        /// callers must handle.
        /// </summary>
        public Autodesk.Aec.Geometry.Profile CreateAecProfilefromCurve(FwCurve curve)
        {
            Autodesk.Aec.Geometry.Profile profile = null;
            switch (curve.GeometryType)
            {
                case enumGeoType.geoCircle:
                    profile = CreateCircleProfile(curve);
                    break;
                case enumGeoType.geoCompositeCurve:
                    profile = CreateCompositeProfile(curve);
                    break;
                case enumGeoType.geoEllipse:
                    profile = CreateEllipseProfile(curve);
                    break;
                case enumGeoType.geoPolyline:
                    profile = CreatePolylineProfile(curve);
                    break;
                case enumGeoType.geoCartesianPoint:
                    break;
                case enumGeoType.geoCartesianTransformationOperator2D:
                    break;
                case enumGeoType.geoCartesianTransformationOperator3D:
                    break;
                case enumGeoType.geoTrimmedCurve:
                    break;
                case enumGeoType.geoVertexPoint:
                    break;
                default:
                    break;
            }

            return profile;
        }

        private Autodesk.Aec.Geometry.Profile CreateCircleProfile(FwCurve curve)
        {
            Autodesk.Aec.Geometry.Profile profile = null;
            try
            {
                // A curve that is not an FwCircle makes the cast null; the resulting exception is
                // logged and null is returned.
                FwCircle circle = curve as FwCircle;
                double Radius = circle.Radius;
                FwCoordinate coord = circle.Position;
                // Only the X and Y of the placement location are used; its Z and its axis
                // directions are ignored, so the profile is an unrotated circle in the local XY
                // plane.
                Autodesk.AutoCAD.Geometry.Vector2d cen = new Autodesk.AutoCAD.Geometry.Vector2d(coord.Location.X, coord.Location.Y);//中心点
                profile = Autodesk.Aec.Geometry.Profile.CreateCircle(Radius, cen); 
            }
            catch (System.Exception e)
            {
                AppLogger.LogException(e);
            }

            return profile;
        }
        private Autodesk.Aec.Geometry.Profile CreateEllipseProfile(FwCurve curve)
        {
            Autodesk.Aec.Geometry.Profile profile = null;
            try
            {
                FwEllipse ellipse = curve as FwEllipse;
                double SemiAxis1 = ellipse.SemiAxis1;
                double SemiAxis2 = ellipse.SemiAxis2;
                // As with circles, only the XY location is taken, and the placement's directions
                // are not applied to the profile.
                FwCoordinate coord = ellipse.Position;
                Autodesk.AutoCAD.Geometry.Vector2d cen = new Autodesk.AutoCAD.Geometry.Vector2d(coord.Location.X, coord.Location.Y);//中心点
                profile = Autodesk.Aec.Geometry.Profile.CreateCircle(SemiAxis1, SemiAxis2, cen); 
            }
            catch (System.Exception e)
            {
                AppLogger.LogException(e);
            }

            return profile;
        }
        private Autodesk.Aec.Geometry.Profile CreatePolylineProfile(FwCurve curve)
        {
            // Unlike the circle and ellipse builders, this method starts from an empty profile, so
            // on failure or an invalid ring an empty profile is returned, never null.
            Autodesk.Aec.Geometry.Profile profile = new Autodesk.Aec.Geometry.Profile();
            try
            {
                FwPolyline poly = curve as FwPolyline;
                int index = poly.PointList.Count;
                Autodesk.AutoCAD.Geometry.Point2d[] points = new Autodesk.AutoCAD.Geometry.Point2d[index];

                int n = 0;
                foreach (FwPoint pt in poly.PointList)
                {
                    // Points are projected onto the XY plane by dropping Z.
                    points[n] = new Autodesk.AutoCAD.Geometry.Point2d(pt.X, pt.Y);
                    n++;
                }

                Autodesk.Aec.Geometry.Ring aec_ring = new Autodesk.Aec.Geometry.Ring();
                // Consecutive points are joined, so n points give n − 1 segments. A closed square
                // given as five points, with the first repeated at the end, yields four segments.
                for (n = 0; n < index - 1; n++)
                {
                    aec_ring.AddSegment(new Autodesk.Aec.Geometry.Segment2d(points[n], points[n + 1]), true);
                }
               
                aec_ring.IsVoid = false;
                // The ring is added only when isValidRing accepts it; otherwise the profile stays
                // empty.
                if (isValidRing(aec_ring))
                {
                    profile.AddRing((Autodesk.Aec.Geometry.Ring) aec_ring.Clone());
                }
            }
            catch (System.Exception e)
            {
                AppLogger.LogException(e);
            }

            return profile;
        }
        private Autodesk.Aec.Geometry.Profile CreateCompositeProfile(FwCurve curve)
        {
            Autodesk.Aec.Geometry.Profile aec_profile = new Autodesk.Aec.Geometry.Profile();
            // The profile gets the database's standard settings before any ring is added.
            aec_profile.SetToStandard(HostApplicationServices.WorkingDatabase);
            try
            {
                FwCompositeCurve compositeCurve = curve as FwCompositeCurve;
                List<Segment2d> aec_seglist = CreateSegment2D(compositeCurve);

                Autodesk.Aec.Geometry.Ring aec_ring = new Autodesk.Aec.Geometry.Ring();
                for (int i = 0; i < aec_seglist.Count; i++)
                {
                    // The first segment is compared with the last one, wrapping around. With three
                    // segments, segment 0 is checked against segment 2's end, which also closes
                    // the ring.
                    int previous = (i == 0) ? (aec_seglist.Count - 1) : (i - 1);
                    
                    if (!aec_seglist[i].StartPoint.IsEqualTo(aec_seglist[previous].EndPoint))
                    {
                        string errormsg = string.Format("StartPoint {0} is not same as Previous EndPoint {1}", aec_seglist[i].StartPoint.ToString(), aec_seglist[previous].EndPoint.ToString());
                        AppLogger.LogWarning(errormsg);
                        // Gaps are closed by moving the segment's start onto the previous end
                        // rather than by inserting a joining segment; a warning records the
                        // mismatch.
                        aec_seglist[i].StartPoint = aec_seglist[previous].EndPoint;
                    }

                    if (aec_seglist[i].Curve is EllipticalArc2d)
                    {
                        // Elliptical arcs are replaced by a chain of straight segments from
                        // InteropUtils.EllipseToLineSegments, so the ring holds only lines and
                        // circular arcs.
                        System.Collections.Generic.IList<Autodesk.AutoCAD.Geometry.LineSegment2d> lines = InteropUtils.EllipseToLineSegments(aec_seglist[i].Curve as EllipticalArc2d);
                        for (int j = 0; j < lines.Count; j++)
                        {
                            aec_ring.AddSegment(new Autodesk.Aec.Geometry.Segment2d(lines[j]), true);
                        }
                    }
                    else
                    {
                        Autodesk.Aec.Geometry.Segment2d seg = null;
                        if (aec_seglist[i].IsCurveCircularArc2d)
                        {
                            // Arcs are rebuilt through start, mid and end points so that a start
                            // point snapped above is used by the new segment.
                            seg = new Autodesk.Aec.Geometry.Segment2d(new Autodesk.AutoCAD.Geometry.CircularArc2d(aec_seglist[i].StartPoint, aec_seglist[i].MidPoint, aec_seglist[i].EndPoint));
                        }
                        else
                        {
                            seg = new Autodesk.Aec.Geometry.Segment2d(new Autodesk.AutoCAD.Geometry.LineSegment2d(aec_seglist[i].StartPoint, aec_seglist[i].EndPoint));
                        }

                        aec_ring.AddSegment(seg, true);
                    }
                }

                
                aec_ring.IsVoid = false;
                // Collinear neighbors are merged before the self-intersection test, which reduces
                // the number of segments checked below.
                aec_ring.JoinColinearSegments();
                if (aec_ring.IsSelfIntersecting)
                {
                    AppLogger.LogError("Ring created is self intersected!");
                    aec_ring.CleanupVertices(true);
                    IList<Segment2d> adjustsegmentlist = new List<Segment2d>();
                    Autodesk.Aec.Geometry.Ring  adjustaec_ring = new Autodesk.Aec.Geometry.Ring();
                    // Each segment is trimmed where it crosses its neighbors: its end moves to the
                    // first intersection with the next segment and its start to the first
                    // intersection with the previous one, wrapping at both ends. With three
                    // segments, segment 2 is trimmed against segment 0 and segment 1.
                    for (int i = 0; i < aec_ring.SegmentCount; i++)
                    {
                        int nextsegmentIndex = (i <= aec_ring.SegmentCount - 2) ? (i + 1) : (0);
                        int previoussegmentIndex = (i == 0) ? (aec_ring.SegmentCount - 1) : (i - 1);

                        Point2d currentEndPoint;
                        Point2d currentStartPoint;

                        int numIntOut = 0;
                        Point2d out1 = new Point2d();
                        Point2d out2 = new Point2d();
                        // numIntOut, out1 and out2 are reused between the two tests; each call
                        // refills them, and only out1 is used.
                        if (aec_ring.Segments[i].IntersectSegments(aec_ring.Segments[nextsegmentIndex], ref numIntOut, ref out1, ref out2)
                                && numIntOut > 0)
                        {
                            currentEndPoint = out1;
                        }
                        else
                        {
                            currentEndPoint = aec_ring.Segments[i].EndPoint;
                        }

                        if (aec_ring.Segments[i].IntersectSegments(aec_ring.Segments[previoussegmentIndex], ref numIntOut, ref out1, ref out2)
                            && numIntOut > 0)
                        {
                            currentStartPoint = out1;
                        }
                        else
                        {
                            currentStartPoint = aec_ring.Segments[i].StartPoint;
                        }

                        // Arcs keep their original midpoint with trimmed ends; all other segments
                        // become straight lines between the trimmed points.
                        if (aec_ring.Segments[i].IsCurveCircularArc2d)
                        {
                            adjustsegmentlist.Add(new Autodesk.Aec.Geometry.Segment2d(new Autodesk.AutoCAD.Geometry.CircularArc2d(currentStartPoint, aec_ring.Segments[i].MidPoint, currentEndPoint)));
                        }
                        else
                        {
                            adjustsegmentlist.Add(new Autodesk.Aec.Geometry.Segment2d(new Autodesk.AutoCAD.Geometry.LineSegment2d(currentStartPoint, currentEndPoint)));
                        }
                        adjustaec_ring.AddSegment(adjustsegmentlist[i], true);
                    }
                    // These checks only log; the adjusted ring is added and returned even if it is
                    // not closed or not valid.
                    if (adjustaec_ring.IsClosed)
                    {
                        AppLogger.LogInfo("Closed");
                    }
                    if (adjustaec_ring.IsValidRing)
                    {
                        AppLogger.LogInfo("IsValid");
                    }
                    aec_profile.AddRing((Autodesk.Aec.Geometry.Ring)adjustaec_ring.Clone());
                    return aec_profile;
                }
                else
                {
                    // On the non-intersecting path, closure and validity problems are logged but
                    // do not stop the ring from being added.
                    if (!aec_ring.IsClosed)
                    {
                        AppLogger.LogError("Ring created is not closed!");
                    }
                    if (!aec_ring.IsValidRing)
                    {
                        AppLogger.LogError("Ring created is not valid!");
                    }
                    aec_profile.AddRing((Autodesk.Aec.Geometry.Ring)aec_ring.Clone());
                    // Nesting and profile validity are checked after the ring is added, and here
                    // too failures are only logged.
                    if (!aec_profile.IsValidRingNesting(2))
                    {
                        AppLogger.LogError("OpGeometryFactory.CreateCompositeProfile() - Profile created is not valid nesting!");
                    }
                    if (!aec_profile.IsValidProfile(true))
                    {
                        AppLogger.LogError("OpGeometryFactory.CreateCompositeProfile() - Profile created is not valid!");
                    }
                }
            }
            catch (System.Exception e)
            {
                // On any exception the profile is returned as it stands, possibly with no ring.
                AppLogger.LogException(e);
                return aec_profile;
            }

            return aec_profile;
        }

        /// <summary>
        /// Expands a mapped item into standalone extruded solids by folding the mapping transform
        /// into each solid's position. Missing mapping data gives an empty list, and unsupported
        /// scaling, geometry types or axes throw before any solid is converted.
        /// </summary>
        public  List<FwGeometry>    ConvertMappedGeometryToNormalGeometry(FwMappedGeometry mappedGeometry)
        {
            List<FwGeometry>    normalGeometries = new List<FwGeometry>();

            if(mappedGeometry == null || mappedGeometry.MappingSource == null || mappedGeometry.MappingSource.MappedRepresentation == null)
            {
                return normalGeometries;
            }

            // Only the first scale factor may differ from 1; it is applied below to the
            // extrusion's Z component.
            if(mappedGeometry.Scale3 != 1.0 || mappedGeometry.Scale2 != 1.0)
            {
                throw new System.ArgumentException("OpGeometryFactory::ConvertMappedGeometryToNormalGeometry(): Only support mapped geometry with the scale equal to 1 on both X and Y.");
            }
            
            IList<FwExtrudedAreaSolid> extrudedAreaSolids = new List<FwExtrudedAreaSolid>();

            // Every item of the mapped representation is checked before conversion begins, so a
            // single non-extruded item rejects the whole mapping with no partial output.
            foreach (FwGeometry geometry in mappedGeometry.MappingSource.MappedRepresentation.GeometryList)
            {
                FwExtrudedAreaSolid extrudeSolid = geometry as FwExtrudedAreaSolid;
                if(extrudeSolid == null)
                {
                    throw new System.ArgumentException("OpGeometryFactory::ConvertMappedGeometryToNormalGeometry(): Only support mapped geometry with extruded area solid geometry.");
                }
                extrudedAreaSolids.Add(extrudeSolid);
            }

            Vector3d   xAxis = new Vector3d(mappedGeometry.Axis1.X, mappedGeometry.Axis1.Y, mappedGeometry.Axis1.Z);    
            Vector3d   yAxis = new Vector3d(mappedGeometry.Axis2.X, mappedGeometry.Axis2.Y, mappedGeometry.Axis2.Z);    
            Vector3d   zAxis = new Vector3d(mappedGeometry.Axis3.X, mappedGeometry.Axis3.Y, mappedGeometry.Axis3.Z);    

            // The axes must form an exact right-handed frame: X × Y must equal Z under exact
            // Equals, with no tolerance.
            if(!(xAxis.CrossProduct(yAxis).Equals(zAxis)))
            {
                throw new System.ArgumentException("OpGeometryFactory::ConvertMappedGeometryToNormalGeometry(): Only support mapped geometry with transformation can be converted to well formed right handed coordinate system.");
            }

            // As with the other placement matrices, the axes fill the columns and the local origin
            // fills the translation column.
            double[]  coords    = new double[16] { xAxis.X, yAxis.X, zAxis.X, mappedGeometry.LocalOrigin.X,
                                                   xAxis.Y, yAxis.Y, zAxis.Y, mappedGeometry.LocalOrigin.Y,
                                                   xAxis.Z, yAxis.Z, zAxis.Z, mappedGeometry.LocalOrigin.Z,
                                                   0.0,     0.0,     0.0,     1.0 };
            Matrix3d   matrixForMappedGeom = new Matrix3d(coords);

            foreach (FwExtrudedAreaSolid extrudeSolid in extrudedAreaSolids)
            {
                Matrix3d    coordMatrix  = OpUtils.FwCoordToAcadMatrix3d(extrudeSolid.Position);
                // The mapping transform is applied on top of each solid's own position, giving the
                // solid's placement in the mapped item's parent space.
                coordMatrix   =  matrixForMappedGeom.PostMultiplyBy(coordMatrix);

                // The first scale factor stretches only the extrusion's Z component. For example,
                // Scale1 of 2 turns an extrusion of (0, 0, 3) into (0, 0, 6).
                FwVector    extrusion             = new FwVector(extrudeSolid.Extrusion.X, extrudeSolid.Extrusion.Y, extrudeSolid.Extrusion.Z * mappedGeometry.Scale1);
                // Each converted solid gets a cloned profile and a new position read from the
                // combined matrix's coordinate system, so the source solids are not modified.
                FwExtrudedAreaSolid convertedSolid = new FwExtrudedAreaSolid(extrusion, OpUtils.AcadCoord3dToFwCoord(coordMatrix.CoordinateSystem3d), extrudeSolid.Profile.Clone());
              
                normalGeometries.Add(convertedSolid);
            }

            return normalGeometries;
        }
    }
}
