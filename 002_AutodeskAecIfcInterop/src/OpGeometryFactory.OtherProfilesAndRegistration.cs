using System;
using System.Collections.Generic;
#if ARCHITECTURE
using Autodesk.Aec.Arch;
#elif STRUCTURE
using Autodesk.Aec.Structure;
#else
using Autodesk.Aec;
#endif
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Geometry factory to create graphics from IFC profiles
    /// </summary>
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
        private static OpGeometryFactory m_instance = new OpGeometryFactory();

        public enum Mirror
        {
            X,
            Y,
            Z
        }

        #region helper function

        #region geometry create

        private Profile CreateAecProfilefromRectangleHollowProfile(FwProfile prof)
        {
            try
            {
                Profile retProfile = null;

                var rectHollowProfile = prof as FwRectangleHollowProfile;

                var lengthX = rectHollowProfile.XDim;
                var lengthY = rectHollowProfile.YDim;

                if (lengthX == 0 || lengthY == 0)
                {
                    var msg = string.Format("Rectangle profile with zero width or height [#{0}]",
                    prof.GetOdIfcLineNumber().ToString());
                    throw new FwGeometryException(msg);
                }

                if (rectHollowProfile.RoundingRadius == 0)
                {
                    var origin = new Vector2d(0, 0);
                    retProfile = Profile.CreateRectangle(lengthX, lengthY, 0, origin);
                }
                else
                {
                    IList<FwPoint> points = new List<FwPoint>();
                    IList<double> fillets = new List<double>();

                    points.Add(new FwPoint(-lengthX / 2.0, -lengthY / 2.0));
                    fillets.Add(rectHollowProfile.RoundingRadius);

                    points.Add(new FwPoint(lengthX / 2.0, -lengthY / 2.0));
                    fillets.Add(rectHollowProfile.RoundingRadius);

                    points.Add(new FwPoint(lengthX / 2.0, lengthY / 2.0));
                    fillets.Add(rectHollowProfile.RoundingRadius);

                    points.Add(new FwPoint(-lengthX / 2.0, lengthY / 2.0));
                    fillets.Add(rectHollowProfile.RoundingRadius);

                    var pline = ConvertPointsWithFilletsToPolyline(points, fillets);

                    pline.Closed = true;
                    var ring = ConvertPolylineToRing(pline);
                    if (ring.IsValidRing && !ring.IsSelfIntersecting)
                    {
                        retProfile = new Profile();
                        retProfile.AddRing((Ring)ring.Clone());
                    }
                    else
                    {
                        AppLogger.LogError("CreateAecProfilefromRectangleHollowProfile cannot create rectangular profile skipping void");
                        return null;
                    }

                }

                var wt = rectHollowProfile.WallThickness;
                if (wt > 0)
                {
                    IList<FwPoint> outerpoints = new List<FwPoint>();
                    IList<double> outerfillets = new List<double>();

                    outerpoints.Add(new FwPoint(-lengthX / 2.0 + wt, -lengthY / 2.0 + wt));
                    outerfillets.Add(rectHollowProfile.InnerFilletRadius);

                    outerpoints.Add(new FwPoint(lengthX / 2.0 - wt, -lengthY / 2.0 + wt));
                    outerfillets.Add(rectHollowProfile.InnerFilletRadius);

                    outerpoints.Add(new FwPoint(lengthX / 2.0 - wt, lengthY / 2.0 - wt));
                    outerfillets.Add(rectHollowProfile.InnerFilletRadius);

                    outerpoints.Add(new FwPoint(-lengthX / 2.0 + wt, lengthY / 2.0 - wt));
                    outerfillets.Add(rectHollowProfile.InnerFilletRadius);

                    var outerPline = ConvertPointsWithFilletsToPolyline(outerpoints, outerfillets);

                    outerPline.Closed = true;
                    var outerRing = ConvertPolylineToRing(outerPline);
                    outerRing.IsVoid = true;
                    if (outerRing.IsValidRing && !outerRing.IsSelfIntersecting)
                    {
                        retProfile.AddRing((Ring)outerRing.Clone());
                    }

                }

                var pos = rectHollowProfile.Position;
                var origin2 = pos.Location;
                var xDir = pos.XDir;
                var yDir = pos.YDir;

                // create transformation matrix
                var arr = new double[] {
                                        xDir.X, yDir.X, 0.0, origin2.X,
                                        xDir.Y, yDir.Y, 0.0, origin2.Y,
                                        xDir.Z, yDir.Z, 1.0, origin2.Z,
                                        0.0 ,0.0 ,0.0 ,1.0
                                    };

                var trans = new Matrix3d(arr);
                retProfile.TransformBy(trans);
                return retProfile;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                return null;
            }

        }

        public Polyline ConvertPointsWithFilletsToPolyline(IList<FwPoint> pointList, IList<double> filletRadiusList)
        {
            var pline = new Polyline();
            pline.SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            var count = pointList.Count;
            int segNum = 0;

            var erroredFillet = false;

            for (var i = 0; i < count; i++)
            {
                var pt = new Point2d(pointList[i].X, pointList[i].Y);
                var pointFilleted = false;

                if (filletRadiusList[i] > 0)
                {
                    // rad0 is radius of last fillet , rad1 radius of current fillet
                    var rad0 = (i == 0) ? filletRadiusList[count - 1] : filletRadiusList[i - 1];
                    var rad1 = filletRadiusList[i];

                    var last = (i == 0) ? pointList[count - 1] : pointList[i - 1];
                    var lastPoint = new Point2d(last.X, last.Y);

                    var next = (i == count - 1) ? pointList[0] : pointList[i + 1];
                    var nextPoint = new Point2d(next.X, next.Y);

                    var lastVector = pt.GetVectorTo(lastPoint);
                    var nextVector = pt.GetVectorTo(nextPoint);

                    if (lastVector.Length < rad0 + rad1)
                    {
                        erroredFillet = true;
                    }
                    else
                    {
                        var currentVector = new Vector3d(lastVector.X, lastVector.Y, 0);
                        var newVector = new Vector3d(nextVector.X, nextVector.Y, 0);
                        var normalVector = new Vector3d(0, 0, 1);    // counter-clocking rotation

                        var rotAngle = currentVector.GetAngleTo(newVector, normalVector);

                        var startPt = pt.Add(lastVector.GetNormal().MultiplyBy(rad1));
                        var endPt = pt.Add(nextVector.GetNormal().MultiplyBy(rad1));

                        var angle = lastVector.GetAngleTo(nextVector);

                        var bulgeValue = Math.Tan(angle / 4);
                        if (rotAngle < Math.PI)
                        {
                            bulgeValue = -bulgeValue;
                        }
                        pline.AddVertexAt(segNum++, startPt, bulgeValue, pline.ConstantWidth, pline.ConstantWidth);
                        pline.AddVertexAt(segNum++, endPt, 0, pline.ConstantWidth, pline.ConstantWidth);

                        pointFilleted = true;
                    }
                }

                if (!pointFilleted)
                {
                    pline.AddVertexAt(segNum++, pt, 0, pline.ConstantWidth, pline.ConstantWidth);
                }
            }

            if (erroredFillet)
            {
                var msg = string.Format("Invalid fillet radius detected, fillet will be ignored");
                AppLogger.LogWarning(msg);
            }

            pline.MinimizeMemory();
            return pline;
        }

        public Ring ConvertPolylineToRing(Polyline pline)
        {
            var ring = new Ring();
            if (!pline.Closed)
            {
                AppLogger.LogError("Can't create Ring from polyline which is not closed");
                return ring;
            }

            for (var i = 0; i < pline.NumberOfVertices; i++)
            {
                var st = pline.GetSegmentType(i);
                if (st == SegmentType.Arc)
                {
                    var curve = pline.GetArcSegment2dAt(i);
                    ring.AddSegment(new Segment2d(curve), true);
                    continue;
                }

                if (st == SegmentType.Line)
                {
                    var curve = pline.GetLineSegment2dAt(i);
                    ring.AddSegment(new Segment2d(curve), true);
                    continue;
                }

                var msg = string.Format("Polyline contains unsupported segment type: {0}",
                    st.ToString());
                AppLogger.LogWarning(msg);
            }
            ring.JoinColinearSegments();
            if (ring.IsSelfIntersecting || !ring.IsValidRing)
            {
                AppLogger.LogWarning("Polyline created self intersecting or invalid ring");
                return new Ring();
            }
            return ring;
        }

        public bool ConvertPolylineToRing(Polyline pline, out Ring ringz)
        {
            ringz = null;
            if (!pline.Closed)
            {
                AppLogger.LogError("Can't create Ring from polyline which is not closed");
                return false;
            }

            ringz = new Ring();
            for (var i = 0; i < pline.NumberOfVertices; i++)
            {
                var st = pline.GetSegmentType(i);
                if (st == SegmentType.Arc)
                {
                    var curve = pline.GetArcSegment2dAt(i);
                    ringz.AddSegment(new Segment2d(curve), true);
                    continue;
                }

                if (st == SegmentType.Line)
                {
                    var curve = pline.GetLineSegment2dAt(i);
                    ringz.AddSegment(new Segment2d(curve), true);
                    continue;
                }

                var msg = string.Format("Polyline contains unsupported segment type: {0}",
                    st.ToString());
                AppLogger.LogWarning(msg);
            }
            ringz.JoinColinearSegments();
            if (ringz.IsSelfIntersecting || !ringz.IsValidRing)
            {
                AppLogger.LogWarning("Polyline created self intersecting or invalid ring");
                ringz = null;
                return false;
            }
            return true;
        }

        public bool IsCircleProfile(Profile profile)
        {
            var refProfile = Profile.CreateCircle(10, new Vector2d(0, 0));
            IntegerCollection map;
            if (profile.IsTopologicallyEquivalent(refProfile, out map))
            {
                if (profile.RingCount != 1)
                {
                    return false;
                }
                var ring = profile.Rings[0];
                if (ring.SegmentCount < 2)
                {
                    return false;
                }
                var res = true;
                var singleArcRing = true;
                var angleSum = 0.0;
                for (int i = 0; i < ring.SegmentCount && res; i++)
                {
                    if (ring.Segments[i].Curve is CircularArc2d)
                    {
                        CircularArc2d arc = ring.Segments[i].Curve as CircularArc2d;
                        angleSum += Math.Abs(arc.EndAngle - arc.StartAngle);
                        if (i < ring.SegmentCount - 1)
                        {
                            if (ring.Segments[i + 1].Curve is CircularArc2d)
                            {
                                CircularArc2d nextArc = ring.Segments[i + 1].Curve as CircularArc2d;
                                res = Math.Abs(arc.Radius - nextArc.Radius) < FwConfigurator.GetInstance().Precision;
                            }
                            else
                            {
                                singleArcRing = false;
                                break;
                            }
                        }

                    }
                    else
                    {
                        singleArcRing = false;
                        break;
                    }
                }

                if (res && singleArcRing && Math.Abs(angleSum - 2.0 * Math.PI) < FwConfigurator.GetInstance().Precision)
                {
                    return true;
                }
            }

            return false;
        }



        public double HalfSpaceExtend
        {
            get { return m_HalfSpaceExtend; }
            set { m_HalfSpaceExtend = value; }
        }

        public void ResetHalfSpaceExtend()
        {
            m_HalfSpaceExtend = 1e6;
        }

        private Profile CreateAecProfilefromDerivedProfile(FwProfile prof)
        {
            try
            {
                var derivedProf = prof as FwDerivedProfile;
                var profile = CreateProfile(derivedProf.BaseProfile);
                var xDir = new Vector2d(derivedProf.Axis1.X * derivedProf.Scale, derivedProf.Axis1.Y * derivedProf.Scale);
                var yDir = new Vector2d(derivedProf.Axis2.X * derivedProf.Scale2, derivedProf.Axis2.Y * derivedProf.Scale2);
                var origin2 = new Point2d(derivedProf.LocalOrigin.X, derivedProf.LocalOrigin.Y);
                var arr = new double[] { xDir.X, yDir.X, origin2.X, xDir.Y, yDir.Y, origin2.Y, 0.0, 0.0, 1.0 };

                var trans = new Matrix2d(arr);
                profile.TransformBy(trans);

                if (profile.Area(Tolerance.Global.EqualPoint) < 0)
                {
                    foreach (Ring item in profile.Rings)
                    {
                        item.Reverse(true);
                    }
                }

                return profile;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                return null;
            }
        }

        private Profile CreateAecProfilefromCompositeProfile(FwProfile prof)
        {
            try
            {
                var compositeProf = prof as FwCompositeProfile;
                Profile retProfile = null;

                IList<Profile> profiles = new List<Profile>();
                foreach (var profile in compositeProf.ProfileList)
                {
                    var profile2 = CreateProfile(profile);
                    if (retProfile == null)
                    {
                        retProfile = profile2;
                    }
                    else
                    {
                        retProfile = retProfile.UnionWith(profile2, Tolerance.Global);
                    }
                }

                retProfile.ConsistentlyOrientRings();
                return retProfile;
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
                return null;
            }
        }

        private Profile CreateAecProfilefromCenterLineProfile(FwProfile prof)
        {
            try
            {
                var centerLineProf = prof as FwCenterLineProfile;
                var curve = centerLineProf.CenterLine;
                var curve2 = this.CreateCompositeCurve2d(curve);

                var segs = curve2.GetTrimmedOffset(centerLineProf.Thickness / 2, OffsetCurveExtensionType.Extend, Tolerance.Global);

                var outerCurve = segs[0];
                segs = curve2.GetTrimmedOffset(-centerLineProf.Thickness / 2, OffsetCurveExtensionType.Extend, Tolerance.Global);
                var innerCurve = segs[0];
                innerCurve.GetReverseParameterCurve();

                var CurvesPlus = new Curve2d[4];
                CurvesPlus[0] = outerCurve;
                CurvesPlus[1] = new LineSegment2d(outerCurve.EndPoint, innerCurve.StartPoint);
                CurvesPlus[2] = innerCurve;
                CurvesPlus[3] = new LineSegment2d(innerCurve.EndPoint, outerCurve.StartPoint);

                var composite = new CompositeCurve2d(CurvesPlus);

                var ring = CmStream.CurveToRing(composite);
                if (ring.IsVoid)
                {
                    ring.Reverse(true);
                }
                var profile = new Profile();
                profile.AddRing(ring);

                return profile;
            }
            catch (Exception ex)
            {

                AppLogger.LogException(ex);
                return null;
            }
        }

        #region Interface Methods
        // ICleanable / IInitializable / IRegistable
        public void Initialize()
        {
            Cleanup();
        }

        public void Cleanup()
        {
            ResetHalfSpaceExtend();
            m_DictBlockToRepMap.Clear();
            m_DictBlockToRepMapATF.Clear();
        }

        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
        #endregion

        #endregion
        #endregion
    }
}
