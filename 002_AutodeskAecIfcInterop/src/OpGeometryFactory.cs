/*
 * Converts IFC framework geometry and ATF cache nodes into AEC modeler bodies, mass elements and
 * multi-view block definitions. CreateBodyFromGeometry is the hub: it switches on the geometry
 * type and either hands the geometry to CmStream when ImportUsingASM is set or builds the body
 * here. It recurses through mapped items and CSG operands, and the list and representation methods
 * merge its results. Half-space solids become finite bodies sized by the shared HalfSpaceExtend
 * value. The CSG path sets that value from its first operand before building the second operand
 * and resets it afterwards. The MassElement overloads wrap such bodies with working-database
 * defaults and a colour.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.Geometry;

using Autodesk.AutoCAD.DatabaseServices;


using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.Customized;


namespace Autodesk.Aec.Ifc.Interop
{
	public partial class OpGeometryFactory :  ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
	{
        IDictionary<UInt64, ObjectId> m_DictBlockToRepMap = new Dictionary<UInt64, ObjectId>();
        IDictionary<string, ObjectId> m_DictBlockToRepMapATF = new Dictionary<string, ObjectId>();

         double m_HalfSpaceExtend = 1000000;


        private OpGeometryFactory()
        {
        }

        static public OpGeometryFactory GetInstance()
        {
            // The constructor is private, so callers get the shared instance held in m_instance
            // from here.
            return OpGeometryFactory.m_instance;
        }



        public Body CreateBodyFromRepresentation(FwRepresentation rep)
        {
            // This empty body is the result only for a null representation; otherwise it is
            // replaced by the merged geometry list.
            Body bodyResult = new Body();
            if (rep == null)
                return bodyResult;
            IList<FwGeometry> geoList = rep.GeometryList;
            bodyResult = CreateBodyFromGeometryList(geoList);

            return bodyResult;
        }

        /// <summary>
        /// Merges with Combine rather than a boolean union, so overlapping pieces stay as separate
        /// lumps in one body and no boolean failure can occur here.
        /// </summary>
        public Body CreateBodyFromGeometryList(IList<FwGeometry> geoList)
        {
            Body bodyResult = new Body();
            if (geoList == null)
                return bodyResult;
            // An exception from any geometry is logged and ends the loop; bodies combined before
            // it stay in the returned result, and later geometries are dropped.
            try
            {
                foreach (FwGeometry geo in geoList)
                {
                    Body tmpBody = CreateBodyFromGeometry(geo);
                    // Null or empty bodies are skipped, so a geometry type with no handler adds
                    // nothing instead of failing.
                    if (null != tmpBody && !tmpBody.IsNull)
                        bodyResult = bodyResult.Combine(tmpBody);
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogException(ex);
            }
            return bodyResult;
        }

        public Modeler.Body CreateBodyFromGeometry(Autodesk.Aec.Ifc.FrameWork.FwGeometry geo)
        {
            Modeler.Body bodyResult = new Modeler.Body();
            // geo must not be null: its type is read before any check.
            enumGeoType geoType = geo.GeometryType;
            switch (geoType)
            {
                case enumGeoType.IFC_MappedItem:
                    {
                        // A mapped item is resolved by building its whole mapped representation
                        // recursively, then placing the result with the mapping origin and the
                        // item's own axes, scales and origin.
                        FwMappedGeometry mappedGeo = geo as FwMappedGeometry;
                        FwRepresentation mappedRep =
                            mappedGeo.MappingSource.MappedRepresentation;
                        bodyResult = this.CreateBodyFromRepresentation(mappedRep);
                        // An empty mapped representation yields a fresh empty body and skips every
                        // transform below.
                        if (null == bodyResult || bodyResult.IsNull)
                        {
                            bodyResult = new Modeler.Body();
                            break;
                        }
                        FwCoordinate opCoord = mappedGeo.MappingSource.MappingOrigin;
                        Matrix3d mdTransformTo = OpUtils.FwCoordToAcadMatrix3d(opCoord);
                        FwVector axis1 = mappedGeo.Axis1;
                        FwVector axis2 = mappedGeo.Axis2;
                        FwVector axis3 = mappedGeo.Axis3;
                        // A zero scale means "not given": Scale1 falls back to 1, while Scale2 and
                        // Scale3 fall back to Scale1. For example, scales (2, 0, 0.5) become (2,
                        // 2, 0.5), and (0, 0, 0) become (1, 1, 1).
                        double dScale1 = mappedGeo.Scale1 == 0 ? 1 : mappedGeo.Scale1;
                        double dScale2 = mappedGeo.Scale2 == 0 ? dScale1 : mappedGeo.Scale2;
                        double dScale3 = mappedGeo.Scale3 == 0 ? dScale1 : mappedGeo.Scale3;

                        // Missing axes default to the world X, Y and Z axes, so an item with no
                        // axes gets an identity rotation.
                        if (null == axis1)
                            axis1 = new FwVector(1, 0, 0);
                        if (null == axis2)
                            axis2 = new FwVector(0, 1, 0);
                        if (null == axis3)
                            axis3 = new FwVector(0, 0, 1);
                        FwPoint opOrigin = mappedGeo.LocalOrigin;
                        // The constructor reads the sixteen values row by row, so axis1, axis2 and
                        // axis3 form the columns of the rotation part. Local X is carried onto
                        // axis1, local Y onto axis2 and local Z onto axis3. The axes are used as
                        // given, without normalising.
                        double[] dCoords = {
                            axis1.X, axis2.X, axis3.X, 0,
                            axis1.Y, axis2.Y, axis3.Y, 0,
                            axis1.Z, axis2.Z, axis3.Z, 0,
                            0, 0, 0, 1
                        };
                        Matrix3d mdLocalOCSToWCS = new Matrix3d(dCoords);
                        // The steps run in this order: move into the mapping origin placement,
                        // then scale about the world origin, then rotate onto the item axes, then
                        // translate by the local origin. Because scaling comes before the
                        // rotation, the three factors act along the local axes rather than the
                        // final world axes.
                        bodyResult.Transform(mdTransformTo);
                        bodyResult.Scale(new Point3d(0, 0, 0), new Vector3d(dScale1, dScale2, dScale3));
                        bodyResult.Transform(mdLocalOCSToWCS);
                        bodyResult.Translate(new Vector3d(opOrigin.X, opOrigin.Y, opOrigin.Z));
                    }
                    break;
                case enumGeoType.IFC_FaceBasedSurfaceMode:
                case enumGeoType.IFC_SolidReplica:
                    // Both branches go through CmStream; the only difference is the extra false
                    // argument passed when ImportUsingASM is off.
                    if (OpConfiguration.ImportUsingASM)
                    {
                        bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo);
                    }
                    else
                    {
                        bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo, false);
                    }
                    // A null or empty result is normalised to a new empty body, so callers can
                    // test IsNull without a null check.
                    if (bodyResult == null || bodyResult.IsNull)
                        bodyResult = new Modeler.Body();
                    break;
                case enumGeoType.IFC_SweptAreaSolid:
                    if (OpConfiguration.ImportUsingASM)
                    {
                        bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo);
                    }
                    else
                    {
                        // Without ASM the solid is cast to FwExtrudedAreaSolid and built by
                        // CreateBody.
                        bodyResult = CreateBody(geo as FwExtrudedAreaSolid);
                    }
                    if (bodyResult == null || bodyResult.IsNull)
                        bodyResult = new Modeler.Body();
                    break;
                case enumGeoType.IFC_FacetedBREP:
                    // Faceted BREPs always go through CmStream, whatever ImportUsingASM is set to.
                    bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo);
                    break;
                case enumGeoType.IFC_CSGSolid:
                    if (OpConfiguration.ImportUsingASM)
                    {
                        bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo);
                    }
                    else
                    {
                        FwCSGSolid solid = geo as FwCSGSolid;
                        // Mapping of IFC operators: difference becomes subtract, intersection
                        // becomes intersect, and every other operator becomes unite.
                        Modeler.BooleanOperatorType newOperator = Modeler.BooleanOperatorType.BoolSubtract;
                        if (solid.Operator == enumCSGOperator.IFC_DIFFERENCE)
                            newOperator = Modeler.BooleanOperatorType.BoolSubtract;
                        else if (solid.Operator == enumCSGOperator.IFC_INTERSECTION)
                            newOperator = Modeler.BooleanOperatorType.BoolIntersect;
                        else
                            newOperator = Modeler.BooleanOperatorType.BoolUnite;

                        FwSolid opFirst = solid.FirstOperand;
                        Modeler.Body bodyFirst = CreateBodyFromGeometry(opFirst);
                        // The half-space size becomes ten times the largest extent of the first
                        // operand, so half-spaces in the second operand are built to that scale.
                        // For example, a 3 × 5 × 2 first body gives 50. An empty first body gives
                        // 0, which is replaced by the reset value.
                        HalfSpaceExtend = GetMaxBodyExtend(bodyFirst) * 10;
                        if (HalfSpaceExtend == 0)
                            ResetHalfSpaceExtend();
                        FwSolid opSecond = solid.SecondOperand;
                        Modeler.Body bodySecond = CreateBodyFromGeometry(opSecond);
                        // The reset comes straight after the second operand is built, so the
                        // scaled size does not carry over into geometry built later.
                        ResetHalfSpaceExtend();
                        try
                        {
                            // Invalid or empty operands are only logged; the boolean operation is
                            // still attempted with them.
                            bool bFirstBodyIsOk = (bodyFirst.GetIsValid(ValidityCheckingLevel.NECessary) && !bodyFirst.IsNull);
                            bool bSecondBodyIsOk = (bodySecond.GetIsValid(ValidityCheckingLevel.NECessary) && !bodySecond.IsNull);
                            if (bFirstBodyIsOk == false || bSecondBodyIsOk == false)
                            {
                                // Example: if both operands fail, the message reads "NULL or
                                // invalid body #<first line>[<first type>] and  #<second
                                // line>[<second type>]", with each number taken from
                                // GetOdIfcLineNumber.
                                var strBodyNull = "NULL or invalid body";
                                if (bFirstBodyIsOk == false)
                                    strBodyNull = $"{strBodyNull} #{opFirst.GetOdIfcLineNumber().ToString()}[{opFirst.GeometryType}]";
                                if (bFirstBodyIsOk == false && bSecondBodyIsOk == false)
                                    strBodyNull += " and ";
                                if (bSecondBodyIsOk == false)
                                    strBodyNull = $"{strBodyNull} #{opSecond.GetOdIfcLineNumber().ToString()}[{opSecond.GeometryType}]";
                                AppLogger.LogError(strBodyNull);
                            }

                            bool boolOpOkay = true;
                            try
                            {
                                // Both operands are copied so that the originals stay intact for
                                // the retry below.
                                bodyResult = bodyFirst.Copy().BooleanOperation(bodySecond.Copy(), newOperator);
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception ex)
                            {
                                boolOpOkay = false;
                                var strExceptionMessage = $"Boolean operation throw an exception, attempting to stretch the halfspace";
                                AppLogger.LogException(ex);
                            }
                            // If the first attempt threw, the operation is repeated once with a
                            // slightly enlarged copy of the second operand made by OffsetBody. An
                            // exception from the retry reaches the outer catch, which logs it, and
                            // bodyResult stays the empty body created at the start.
                            if (!boolOpOkay)
                            {
                                //Stretch halfspace body and performance boolean operations anyway
                                Body stretchedSecondBody = bodySecond.Copy();
                                stretchedSecondBody = OffsetBody(stretchedSecondBody);
                                bodyResult = bodyFirst.Copy().BooleanOperation(stretchedSecondBody.Copy(), newOperator);
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            AppLogger.LogException(ex);
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogException(ex);
                        }
                    }
                    if (bodyResult == null || bodyResult.IsNull)
                        bodyResult = new Modeler.Body();
                    break;
                case enumGeoType.IFC_SurfaceCurveSweptAreaSolid:
                    // This case always uses CreateBody, whatever ImportUsingASM is set to, and its
                    // result is not normalised when null.
                    bodyResult = CreateBody(geo as FwSurfaceCurveSweptAreaSolid);
                    break;
                case enumGeoType.IFC_HalfSpaceSolid:
                case enumGeoType.IFC_BoxedHalfSpace:
                case enumGeoType.IFC_PolygonalHalfSpace:
                    if (OpConfiguration.ImportUsingASM)
                    {
                        // Receives the current HalfSpaceExtend, which inside a CSG second operand
                        // is the value scaled from the first operand.
                        bodyResult = CmStream.CreateAModelerBodyFromFwGeometry(geo, HalfSpaceExtend);
                    }
                    else
                    {
                        FwHalfSpaceSolid halfSpace = geo as FwHalfSpaceSolid;
                        MassElement halfSpaceElement = CreateMassElementFromHalfSpace(halfSpace);
                        // The mass element holds its body in local coordinates, so a copy is moved
                        // by GeoEcs to get world placement.
                        bodyResult = halfSpaceElement.Body.Copy().Transform(halfSpaceElement.GeoEcs);
                    }
                    if (bodyResult == null || bodyResult.IsNull)
                        bodyResult = new Modeler.Body();
                    break;
                // Any other geometry type yields the empty body created at the start.
                default:
                    break;
            }
            return bodyResult;
        }

        /// <summary>
        /// Create a  MassElement class that represented an IFC customzied merged body from atf
        /// </summary>
        /// <param name="atfNode">atf that contains all the body information </param>
        /// <param name="offsetTransform">transform related to the first element processed </param>
        public bool CreateCustomGeometryFromMergedBodyATF(out OpCustomGeometry customGeometry,
                AecIfcCacheNode atfNode,
                Matrix3d offsetTransform,
                OpCustomGeometryType type = OpCustomGeometryType.ActualBody,
                OpCustomGeometryOperationType operationType = OpCustomGeometryOperationType.Replace)
        {
            // Set to null first, so customGeometry is null on every path that returns false.
            customGeometry = null;
            try
            {
                //create a mass element from the cache
                MassElement massElement = CreateMassElement(atfNode, offsetTransform);
                customGeometry = OpModifierHelper.CreateCustomGeometry(
                    massElement,
                    type,
                    operationType,
                    -1);
                // A null result from OpModifierHelper is reported as failure without logging.
                if (customGeometry == null)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including the FwException that CreateMassElement throws for an
                // empty merged body, is logged and turned into false.
                AecAtfLogger.LogException(ex, "Custom geometry creation error.");
                return false;
            }
        }


        // 递归合并body
        public Body CreateMergedBodyFromAtf(AecIfcCacheNode atfNode)
        {
            // A node that carries a native body handle is converted directly, and its children are
            // not visited.
            if (atfNode != null && atfNode.Body != IntPtr.Zero)
            {
                // 直接返回合并后的body
                return CmStream.CreateAModelerBodyFromAtf(atfNode);
                
                
            }
            // A node without its own body is the union of all its children, each built by this
            // method recursively.
            Body baseBody = new Body();
            foreach (AecIfcCacheNode node in atfNode.GetBodies())
            {
                Body bodi = CreateMergedBodyFromAtf(node);
                // Children that produce no body are logged and skipped, so one bad child does not
                // stop the merge.
                if (null == bodi || bodi.IsNull)
                {
                    AecAtfLogger.LogWarning("  Null Body detected by Amodeler for:{0}", atfNode);
                    continue;
                }

                try
                {
                    // Both operands are copied before the union, so a failed union leaves baseBody
                    // and bodi untouched for the Combine fallback.
                    baseBody = baseBody.Copy().BooleanOperation(bodi.Copy(), BooleanOperatorType.BoolUnite);
                }
                catch (Exception ex)
                {
                    AecAtfLogger.LogException(ex, "Exception occurred during Boolean operation. Use 'Combine' instead to merge bodies: {0}", atfNode);
                    // Combine keeps the child as a separate lump instead of fusing it, so the
                    // merge goes on after a failed union.
                    baseBody = baseBody.Combine(bodi);
                }
            }

            // Reached when no child produced a usable body; the empty body is still returned and
            // is left to callers to reject.
            if (null == baseBody || baseBody.IsNull)
            {
                AecAtfLogger.LogWarning("  Null Body detected by Amodeler for:{0}", atfNode);
            }

            return baseBody;

        }


        public MassElement CreateMassElementFromHalfSpace(FwHalfSpaceSolid halfSpace)
        {
            // Each new element gets the working database's standard settings, ByBlock colour and
            // an identity GeoEcs before its shape is set.
            MassElement me = new MassElement();
            me.SetToStandard(HostApplicationServices.WorkingDatabase);
            me.SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            InteropUtils.SetColorToByBlock(me);
            double[] dMatrix = {
                                                                      1, 0, 0, 0,
                                                                      0, 1, 0, 0,
                                                                      0, 0, 1, 0,
                                                                      0, 0, 0, 1
                                                                  };
            Matrix3d mdInit = new Matrix3d(dMatrix);
            me.GeoEcs = mdInit;
            Matrix3d mxTrans;
            switch (halfSpace.GeometryType)
            {
                case enumGeoType.IFC_HalfSpaceSolid:
                    me.ChangeTo(ShapeType.Box);
                    // A plain half-space becomes a cube with HalfSpaceExtend on each side.
                    // Agreement flips the height negative, so the cube lies on the opposite side
                    // of the base plane, and the base surface position then places it.
                    me.Width = me.Depth = me.Height = HalfSpaceExtend;
                    if (halfSpace.Agreement)
                        me.Height = -me.Height;
                    mxTrans = OpUtils.FwCoordToAcadMatrix3d(halfSpace.BaseSurface.GetPosition());
                    me.TransformBy(mxTrans);
                    break;
                case enumGeoType.IFC_PolygonalHalfSpace:
                    FwPolygonalHalfSpace polyHalfSpace = halfSpace as FwPolygonalHalfSpace;
                    FwProfile oPybProfile = new FwArbitaryClosedProfile(enumProfileType.IFC_AREA, polyHalfSpace.Boundary);
                    // The start point lies HalfSpaceExtend behind the placement location along its
                    // Z direction, and the boundary is extruded 2 × HalfSpaceExtend from there.
                    // The prism therefore spans ±HalfSpaceExtend about the plane. For example,
                    // location (0,0,0), Z direction (0,0,1) and extend 1,000,000 give a prism from
                    // z = −1,000,000 to +1,000,000.
                    FwPoint pntPyb = new FwPoint(polyHalfSpace.Position.Location.X - polyHalfSpace.Position.ZDir.X * HalfSpaceExtend,
                        polyHalfSpace.Position.Location.Y - polyHalfSpace.Position.ZDir.Y * HalfSpaceExtend, polyHalfSpace.Position.Location.Z - polyHalfSpace.Position.ZDir.Z * HalfSpaceExtend);
                    FwCoordinate crdPyb = new FwCoordinate(pntPyb, polyHalfSpace.Position.XDir, polyHalfSpace.Position.YDir, polyHalfSpace.Position.ZDir);
                    FwVector dirPyb = new FwVector(0, 0, HalfSpaceExtend * 2);
                    Body tmpBodyPyb = CreateBody(new FwExtrudedAreaSolid(dirPyb, crdPyb, oPybProfile));

                    // A square with side HalfSpaceExtend is centred on the origin, and repeating
                    // the first point closes it: five points for four edges.
                    IList<FwPoint> ptsPolyLine = new List<FwPoint>();
                    FwPoint pntPolyLine = new FwPoint(HalfSpaceExtend / 2, HalfSpaceExtend / 2);
                    ptsPolyLine.Add(pntPolyLine);

                    pntPolyLine = new FwPoint(-HalfSpaceExtend / 2, HalfSpaceExtend / 2);
                    ptsPolyLine.Add(pntPolyLine);


                    pntPolyLine = new FwPoint(-HalfSpaceExtend / 2, -HalfSpaceExtend / 2);
                    ptsPolyLine.Add(pntPolyLine);


                    pntPolyLine = new FwPoint(HalfSpaceExtend / 2, -HalfSpaceExtend / 2);
                    ptsPolyLine.Add(pntPolyLine);


                    pntPolyLine = new FwPoint(HalfSpaceExtend / 2, HalfSpaceExtend / 2);
                    ptsPolyLine.Add(pntPolyLine);



                    FwCurve fPolyLine = new FwPolyline(ptsPolyLine);
                    oPybProfile = new FwArbitaryClosedProfile(enumProfileType.IFC_AREA, fPolyLine);
                    // The square is extruded HalfSpaceExtend from the base surface position,
                    // downward when Agreement is true and upward otherwise.
                    dirPyb = halfSpace.Agreement ? new FwVector(0, 0, -HalfSpaceExtend) : new FwVector(0, 0, HalfSpaceExtend);
                    FwExtrudedAreaSolid opSolid = new FwExtrudedAreaSolid(dirPyb, halfSpace.BaseSurface.GetPosition(), oPybProfile);
                    Body tmpBodySecond = CreateBody(opSolid);
                    // Intersecting the half-space slab with the boundary prism keeps only the part
                    // of the half-space inside the polygon.
                    Body newBody = tmpBodySecond.BooleanOperation(tmpBodyPyb, BooleanOperatorType.BoolIntersect);
                    me.ChangeTo(ShapeType.Body);
                    me.SetBody(newBody, false);
                    mxTrans = OpUtils.FwCoordToAcadMatrix3d(halfSpace.BaseSurface.GetPosition());
                    break;
                case enumGeoType.IFC_BoxedHalfSpace:
                    FwBoxedHalfSpace bxHalfSpace = halfSpace as FwBoxedHalfSpace;
                    MassElement tmpElement = new MassElement();
                    tmpElement.ChangeTo(ShapeType.Box);
                    // The box body is sized from the bounding box lengths and moved to its
                    // location by translation only; Agreement flips its height in the same way as
                    // the half-space cube.
                    tmpElement.Width = bxHalfSpace.Box.XLength;
                    tmpElement.Depth = bxHalfSpace.Box.YLength;
                    tmpElement.Height = bxHalfSpace.Box.ZLength;
                    if (bxHalfSpace.Agreement)
                        tmpElement.Height = -tmpElement.Height;
                    Vector3d vecMove = new Vector3d(bxHalfSpace.Box.Position.Location.X, bxHalfSpace.Box.Position.Location.Y, bxHalfSpace.Box.Position.Location.Z);
                    tmpElement.TranslateBy(vecMove);
                    Body tmpBody = tmpElement.Body;
                    MassElement halfSpaceElement = new MassElement();
                    halfSpaceElement.ChangeTo(ShapeType.Box);
                    halfSpaceElement.Width = HalfSpaceExtend;
                    halfSpaceElement.Depth = HalfSpaceExtend;
                    halfSpaceElement.Height = HalfSpaceExtend;
                    if (bxHalfSpace.Agreement)
                        halfSpaceElement.Height = -halfSpaceElement.Height;
                    Body bodyHalfSpace = halfSpaceElement.Body;
                    // Intersecting the half-space cube with the box bounds the half-space by the
                    // box, and the result is then placed by the base surface position.
                    Body newBodyBx = bodyHalfSpace.BooleanOperation(tmpBody, BooleanOperatorType.BoolIntersect);
                    me.ChangeTo(ShapeType.Body);
                    me.SetBody(newBodyBx, false);
                    mxTrans = OpUtils.FwCoordToAcadMatrix3d(halfSpace.BaseSurface.GetPosition());
                    me.TransformBy(mxTrans);
                    break;
            }

            // For any other geometry type the element is returned with only its defaults and
            // identity GeoEcs.
            return me;
        }

        /// <summary>
        /// Create mass element from a bodyless fwGeometry object
        /// </summary>
        public MassElement CreateMassElement(FwGeometry geo)
        {
            // Throws FwException, through the Body overload, if the geometry yields an empty body.
            Body outerBody = CreateBodyFromGeometry(geo);

            MassElement massElement = CreateMassElement(outerBody);
            return massElement;
        }
        /// <summary>
        /// Create mass element from a body
        /// </summary>
        public MassElement CreateMassElement(Body body)
        {
            // Throwing here means no MassElement is ever built around an empty body.
            if (body == null || body.IsNull)
            {
                throw new FwException("MassElement creation error: Null Body provided to a method");
            }
            MassElement me = new MassElement();
            me.SetToStandard(HostApplicationServices.WorkingDatabase);
            me.SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            InteropUtils.SetColorToByBlock(me);
            double[] dMatrix = {
                                                                      1, 0, 0, 0,
                                                                      0, 1, 0, 0,
                                                                      0, 0, 1, 0,
                                                                      0, 0, 0, 1
                                                                  };
            Matrix3d mdInit = new Matrix3d(dMatrix);
            me.GeoEcs = mdInit;
            me.ChangeTo(ShapeType.Body);
            me.SetBody(body, false);
            return me;
        }

        /// <summary>
        /// Builds the body by merging the node recursively, then replaces the identity GeoEcs with
        /// the given transform. The node's diffuse colour is used when present, and ByBlock
        /// otherwise.
        /// </summary>
        public MassElement CreateMassElement(AecIfcCacheNode atfNode, Matrix3d geoEcs)
        {
            // A null node throws here, before the recursive merge is reached.
            if (atfNode == null)
            {
                throw new FwException($"Null Body detected by Amodeler for:{atfNode}");
            }
            Body outerBody = this.CreateMergedBodyFromAtf(atfNode);
            MassElement massElement = CreateMassElement(outerBody);
            massElement.GeoEcs = geoEcs;
            FwColourRgb diffuseColor = atfNode.GetDiffuseColor();
            if (diffuseColor != null)
                massElement.Color = OpUtils.FwColor2AcColor(diffuseColor);
            else
                InteropUtils.SetColorToByBlock(massElement);
            return massElement;
        }

        public MassElement CreateMassElement(FwGeometry geo, out Vector3d extrudDir)
        {
            // The direction is computed on its own and does not depend on the element built below.
            extrudDir = GetExtrudeDir(geo);
            return CreateMassElement(geo);
        }

        public MassElement CreateMassElement(IList<FwGeometry> geoList)
        {
            // Throws on an empty combined body. This overload sets up the element itself and does
            // not assign GeoEcs.
            Body outerBody = CreateBodyFromGeometryList(geoList);
                if (outerBody == null || outerBody.IsNull)
            {
                throw new FwException("Null Body detected by Amodeler");
            }
            
            MassElement me = new MassElement();
            me.SetToStandard(HostApplicationServices.WorkingDatabase);
            me.SetDatabaseDefaults(HostApplicationServices.WorkingDatabase);
            InteropUtils.SetColorToByBlock(me);
            me.ChangeTo(ShapeType.Body);
            me.SetBody(outerBody, false);
            return me;
        }

        public MassElement CreateMassElement(IList<FwGeometry> geoList, out Vector3d extrudDir)
        {
            extrudDir = GetExtrudeDir(geoList);
            return CreateMassElement(geoList);
        }

        public MassElement CreateMassElement(FwRepresentation rep, out Vector3d extrudDir)
        {
            return CreateMassElement(rep.GeometryList, out extrudDir);
        }

        /// <summary>
        /// Only half-space types give a direction other than the default +Z: they report the Z axis
        /// of their base surface placement.
        /// </summary>
        public Vector3d GetExtrudeDir(FwGeometry geo)
        {
            Vector3d vec3dResult = new Vector3d(0, 0, 1);
            switch (geo.GeometryType)
            {
                case enumGeoType.IFC_HalfSpaceSolid:
                case enumGeoType.IFC_BoxedHalfSpace:
                case enumGeoType.IFC_PolygonalHalfSpace:
                    FwHalfSpaceSolid halfSpace = geo as FwHalfSpaceSolid;
                    Matrix3d mxTrans = OpUtils.FwCoordToAcadMatrix3d(halfSpace.BaseSurface.GetPosition());
                    vec3dResult = mxTrans.CoordinateSystem3d.Zaxis;
                    break;
            }
            return vec3dResult;
        }

        /// <summary>
        /// The last direction that differs from (0,0,1) wins, compared exactly. For example,
        /// directions (1,0,0) then (0,0,1) give (1,0,0), because the default never overwrites. An
        /// empty list gives (0,0,1).
        /// </summary>
        public Vector3d GetExtrudeDir(IList<FwGeometry> geoList)
        {
            Vector3d vecDir = new Vector3d(0, 0, 1);
            foreach (FwGeometry geo in geoList)
            {
                Vector3d tmpVecDir = GetExtrudeDir(geo);
                if (tmpVecDir.X != 0 || tmpVecDir.Y != 0 || tmpVecDir.Z != 1)
                    vecDir = tmpVecDir;
            }

            return vecDir;
        }

        /// <summary>
        /// Gets the geometries of the body representation of an IFC product, an empty list when it has none
        /// </summary>
        public static IList<FwGeometry> GetBodyGeometry(FwProductBase product)
        {
            // A null product, a missing body representation or a null geometry list all give a new
            // empty list, so callers can iterate without null checks.
            FwRepresentation bodyRep = product == null ? null : product.BodyRepresentation;
            if (bodyRep == null || bodyRep.GeometryList == null)
            {
                return new List<FwGeometry>();
            }
            return bodyRep.GeometryList;
        }

        /// <summary>
        /// The largest size of the extents of a body, 0 for an empty body
        /// </summary>
        private double GetMaxBodyExtend(Body body)
        {
            if (body == null || body.IsNull)
            {
                return 0.0;
            }
            // The two points of Interval are used as opposite corners of the extents. For example,
            // corners (0,0,0) and (3,5,2) give a size of (3,5,2), and the result is 5.
            Point3dCollection interval = body.Interval;
            Vector3d size = interval[1] - interval[0];
            return Math.Max(size.X, Math.Max(size.Y, size.Z));
        }

        /// <summary>
        /// Stretches a copy of a body by a small offset on every side about the centre of its extents, so that
        /// a boolean operation with it does not fail on faces that coincide with those of the other operand
        /// </summary>
        public Body OffsetBody(Body body)
        {
            if (body == null || body.IsNull)
            {
                return body;
            }
            // The offset is ten times the configured precision, and each axis is scaled about the
            // centre so that every side grows by that offset. Example: precision 0.001 gives an
            // offset of 0.01, and a size of 4 gives a factor of 4.02 / 4 = 1.005. An axis with
            // zero size keeps factor 1, which avoids dividing by zero.
            double offset = FwConfigurator.GetInstance().Precision * 10.0;
            Point3dCollection interval = body.Interval;
            Vector3d size = interval[1] - interval[0];
            Func<double, double> factor = s => s > 0.0 ? (s + 2.0 * offset) / s : 1.0;
            // The caller's body is copied before scaling, so it is left as it was.
            return body.Copy().Scale(interval[0] + size * 0.5, new Vector3d(factor(size.X), factor(size.Y), factor(size.Z)));
        }


        public ObjectId CreateMVBlockDefFromFwGeometries(IList<FwGeometry> geoList, string strMVBlockName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            // All three steps share one transaction. If any step throws, Commit is never reached
            // and the transaction is aborted when it is disposed, so no partial MV block
            // definition is kept.
            using (Transaction tr = tm.StartTransaction())
            {
                // Create an empty MVBlockDefinition
                ObjectId blockDefId = OpMVBlockHelper.CreateEmptyMVBlockDef(db, strMVBlockName);
                // Create a block definition of Ifc representation
                ObjectId blockId = CreateBlockDefFromFwGeometries(geoList);
                // Add the created block to the MVBlockDefinition
                OpMVBlockHelper.AddBlockDefToMVBlockDef(db, blockDefId, blockId);
                tr.Commit();
                // Returns the id of the MV block definition, not the id of the inner block built
                // from the geometries.
                return blockDefId;
            }
        }

    }
}
