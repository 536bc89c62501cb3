/*
 * Builds AutoCAD block definitions and references in the host's working database from IFC-derived
 * geometry: framework geometry lists, cached ATF nodes with mapped representations, and 2D
 * profiles taken from extrusions. The two block-creating methods each increment the OpBlock
 * counter to get a new block name, create an empty block through OpMVBlockHelper, and then fill it
 * one entity at a time, each in its own short transaction. Mapped sources are built once by
 * recursion, and their definition ids are cached in m_DictBlockToRepMap (keyed by IFC line number)
 * or m_DictBlockToRepMapATF (keyed by map child id) so that later references reuse them. Brep
 * shells, geometric sets and mapped geometry become nested block references, and other geometry
 * becomes mass elements, with a block fallback for brep solids. The profile methods rotate each
 * shape in its plane, union the shapes, and report a placement derived from the first shape that
 * was created.
 */
using Autodesk.Aec.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Customized;
using IdbColor = Autodesk.AutoCAD.Colors.Color;
using MassElement = Autodesk.Aec.DatabaseServices.MassElement;
using System.Linq;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// This class provides a simple implementation to create geometry for OpenBuilding.
    /// </summary>
    public partial class OpGeometryFactory : ICleanable, IInitializable, IRegistable, IAecIfcGeometryFactory
    {
        /// <summary>
        /// This function will create a MultiviewBlockRef from a list of geometries provided.
        /// </summary>
        /// <param name="geoList"></param>
        /// <returns></returns>
        public ObjectId CreateMVBlockRefFromFwGeometries(IList<FwGeometry> geoList, string strMVBlockName)
        {
            Database acadDb = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = acadDb.TransactionManager;

            ObjectId objId = ObjectId.Null;
            using (Transaction tran = tm.StartTransaction())
            {
                // Model space is opened for write before the definition exists; the reference is
                // appended to it once CreateMVBlockDefFromFwGeometries has returned the definition
                // id.
                BlockTable bt = tm.GetObject(acadDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tm.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                ObjectId defId = CreateMVBlockDefFromFwGeometries(geoList, strMVBlockName);
                Aec.DatabaseServices.MultiViewBlockReference mvBlockRef = new Aec.DatabaseServices.MultiViewBlockReference();
                // Standard style and database defaults are applied before the definition is bound,
                // so the reference starts from the database's current settings rather than empty
                // ones.
                mvBlockRef.SetToStandard(acadDb);
                mvBlockRef.SetDatabaseDefaults(acadDb);
                mvBlockRef.BlockDefId = defId;
                // An identity GeoEcs places the reference at the world origin with no rotation or
                // scale; any placement must already be inside the definition.
                mvBlockRef.GeoEcs = Matrix3d.Identity;

                btr.AppendEntity(mvBlockRef);
                // The entity must be both appended to its owner and registered with the
                // transaction manager so that the commit below persists it.
                tm.AddNewlyCreatedDBObject(mvBlockRef, true);
                // The ObjectId is only valid after the append, which is why it is read here and
                // returned after the commit.
                objId = mvBlockRef.ObjectId;

                tran.Commit();
            }


            return objId;
        }

        #region From Atf Body
        /// <summary>
        /// This function will generate the block from an atf body.
        /// </summary>
        /// <param name="atfId"></param>
        /// <returns></returns>
        public ObjectId CreateBlockDefFromAtfBody(string atfId)
        {
            // Delegates with an identity offset, so bodies keep their own coordinates.
            return CreateBlockDefFromAtfBody(atfId, Matrix3d.Identity);
        }

        /// <summary>
        /// Builds a new uniquely named block for the cache node atfId. If the node has mapped
        /// representations, each map with children adds a block reference to a definition built
        /// from that map's first child. Otherwise each child body that has a body pointer adds a
        /// mass element placed with matOffset. The new block id is returned in every case, so a
        /// node missing from the cache yields an empty block.
        /// </summary>
        public ObjectId CreateBlockDefFromAtfBody(string atfId, Matrix3d matOffset)
        {
            Database acadDb = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = acadDb.TransactionManager;
            OpStaticCounters.Increment(kCounterType.OpBlock);
            // Incrementing first and then reading the name gives each call a fresh block name.
            string strBlockName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);

            // The block is created before the node lookup, so it exists even when the lookup
            // fails.
            ObjectId objId = OpMVBlockHelper.CreateNewBlock(acadDb, strBlockName, new Point3d(0, 0, 0));

            AecIfcCacheNode atfNode = AecIfcCache.GetInstance().GetNode(atfId);

            // A missing node leaves repMap null, which sends control to the else branch where the
            // empty block is returned.
            var repMap = atfNode?.GetMappedRepresentation();

            if (repMap != null && repMap.Count > 0)
            {
                foreach (var mapTem in repMap)
                {
                    // Maps without children are logged and skipped, and nothing is added to the
                    // block for them.
                    if (mapTem.Children == null || mapTem.Children.Count == 0)
                    {
                        // rep can be null. 
                        AecAtfLogger.LogError("CreateBlockDefFromAtfBody: No representation map found", mapTem);
                        continue;
                    }
                    // Only the first child is used as the mapped source, and its id is the cache
                    // key.
                    var strMapId = mapTem.Children[0].Id;
                    ObjectId defId = ObjectId.Null;
                    // The first map that references a given child builds the definition
                    // recursively with that child's transformation baked in as the offset. Later
                    // maps with the same id reuse that definition and so keep the transformation
                    // of that first build.
                    if (m_DictBlockToRepMapATF.ContainsKey(strMapId))
                    {
                        defId = m_DictBlockToRepMapATF[strMapId];
                    }
                    else
                    {
                        // A missing transformation matrix is treated as identity.
                        var tranMat = mapTem.Children[0].TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(mapTem.Children[0].TransformationMatrix);
                        defId = CreateBlockDefFromAtfBody(strMapId, tranMat);
                        m_DictBlockToRepMapATF.Add(strMapId, defId);
                    }

                    // The map's own transformation places this particular reference inside the new
                    // block.
                    Matrix3d blockTran = mapTem.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(mapTem.TransformationMatrix);

                    // Each map is committed in its own transaction, so references added for
                    // earlier maps stay even if a later one throws.
                    using (Transaction trans = tm.StartTransaction())
                    {
                        using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                        {
                            using (BlockReference bref = new BlockReference(new Point3d(0, 0, 0), defId))
                            {
                                // The placement matrix is split into axes; the length of each axis
                                // is taken as that axis's scale factor and its direction as the
                                // rotation.
                                Vector3d xAxis = blockTran.CoordinateSystem3d.Xaxis,
                                        yAxis = blockTran.CoordinateSystem3d.Yaxis,
                                        zAxis = blockTran.CoordinateSystem3d.Zaxis;

                                // A zero-length x axis gives scale 1, and a zero-length y or z
                                // axis takes the x length. For example, axis lengths 2, 0 and 3
                                // give the scale (2, 2, 3).
                                double length = xAxis.Length == 0 ? 1 : xAxis.Length,
                                       width = yAxis.Length == 0 ? length : yAxis.Length,
                                       height = zAxis.Length == 0 ? length : zAxis.Length;

                                // Normalising removes the scale from the axes, so the rotation
                                // matrix built below carries direction only.
                                xAxis = xAxis.GetNormal();
                                yAxis = yAxis.GetNormal();
                                zAxis = zAxis.GetNormal();

                                // The row-major array places the axes in its columns and leaves
                                // the translation at zero, which gives a pure rotation.
                                double[] array = new double[]
                                {
                                xAxis.X, yAxis.X, zAxis.X, 0,
                                xAxis.Y, yAxis.Y, zAxis.Y, 0,
                                xAxis.Z, yAxis.Z, zAxis.Z, 0,
                                0, 0, 0, 1
                                };

                                var rotationAndPosMat = new Matrix3d(array);

                                // Rotation is applied first, the scale factors are set next, and
                                // the translation comes last, so the origin is neither rotated nor
                                // scaled.
                                bref.TransformBy(rotationAndPosMat);

                                // ScaleFactors is only assigned when some factor differs from 1.
                                // Lengths (1, 1, 1) leave the reference unscaled, while (2, 2, 3)
                                // sets the scale.
                                if (length != 1 || width != 1 || height != 1)
                                {
                                    Scale3d sc = new Scale3d(length, width, height);
                                    bref.ScaleFactors = sc;
                                }

                                // Identity matrix in row-major order; entries 3, 7 and 11 form its
                                // last column and receive the origin below, making it a pure
                                // translation.
                                double[] posArray = new double[]
                                {
                                1, 0, 0, 0,
                                0, 1, 0, 0,
                                0, 0, 1, 0,
                                0, 0, 0, 1
                                };
                                posArray[3] = blockTran.CoordinateSystem3d.Origin.X;
                                posArray[7] = blockTran.CoordinateSystem3d.Origin.Y;
                                posArray[11] = blockTran.CoordinateSystem3d.Origin.Z;

                                var posMat = new Matrix3d(posArray);
                                bref.TransformBy(posMat);

                                // With no diffuse colour, the reference is set to ByBlock so it
                                // takes the colour of whatever block reference finally displays
                                // it.
                                if (mapTem.GetDiffuseColor() != null)
                                {
                                    bref.Color = OpUtils.FwColor2AcColor(mapTem.GetDiffuseColor());
                                }
                                else
                                {
                                    InteropUtils.SetColorToByBlock(bref);
                                }
                                btr.AppendEntity(bref);
                                tm.AddNewlyCreatedDBObject(bref, true);
                            }
                        }
                        trans.Commit();
                    }
                }
            }
            else
            {
                // No mapped representation and no node: the still-empty block is returned.
                if (atfNode == null)
                {
                    return objId;
                }

                // Nodes without mapped representations are treated as leaves whose bodies are
                // converted directly.
                var listChild = atfNode.GetBodies();

                // the attach point at sewer always has bodies under; seen as a leaf node.
                foreach (AecIfcCacheNode atfSubNode in listChild)
                {
                    // Sub-nodes with a null body pointer are skipped.
                    if (atfSubNode.Body != IntPtr.Zero)
                    {
                        using (Transaction trans = tm.StartTransaction())
                        {
                            using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                            {
                                // Any failure aborts only this body's transaction and is rethrown.
                                // Bodies committed earlier stay in the block, so the caller may
                                // receive a partly filled block.
                                try
                                {

                                    // matOffset, which is the transformation of the map child on
                                    // the recursive path, positions every body of this node.
                                    using (MassElement me = CreateMassElement(atfSubNode, matOffset))
                                    {
                                        btr.AppendEntity(me);
                                        tm.AddNewlyCreatedDBObject(me, true);
                                        trans.Commit();
                                    }
                                }
                                catch
                                {
                                    trans.Abort();
                                    throw;
                                }
                            }
                        }
                    }
                }

            }

            return objId;
        }

        /// <summary>
        /// Recursively adds mass elements for a node's bodies into a block definition that the
        /// caller has already opened for write. It uses the caller's transaction manager and opens
        /// no transaction itself, so a transaction must be active. Each node's transformation is
        /// combined with the offset inherited from its parent, so a body nested three levels deep
        /// is placed by the product of all three ancestor matrices and the original offset.
        /// </summary>
        public void AppendBodiesToBlockDef(in AecIfcCacheNode atfNode, in Matrix3d matOffset, ref BlockTableRecord blockDef, ref TransactionManager tm)
        {
            if (atfNode == null)
            {
                return;
            }

            var curMat = atfNode.TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(atfNode.TransformationMatrix);
            // PreMultiplyBy gives matOffset × node matrix, so the node's local transform applies
            // first and the inherited offset after it.
            curMat = curMat.PreMultiplyBy(matOffset);

            var listChild = atfNode.GetBodies();

            // A null or empty body list counts as no bodies, and the node's aggregated children
            // are visited instead.
            if (listChild?.Count > 0)
            {
                foreach (var item in listChild)
                {
                    // Every body of this node is placed with the same accumulated matrix.
                    var me = CreateMassElement(item, curMat);
                    blockDef.AppendEntity(me);
                    tm.AddNewlyCreatedDBObject(me, true);
                }
            }
            else
            {
                foreach (var item in atfNode.AggregatedChildren)
                {
                    // The accumulated matrix, not the original offset, is passed down, which is
                    // how transforms compound with depth.
                    AppendBodiesToBlockDef(item, curMat, ref blockDef, ref tm);
                }
            }
        }
        #endregion

        /// <summary>
        /// This function will generate the block from a FwRepresentation.
        /// </summary>
        /// <param name="fwRep"></param>
        /// <returns></returns>
        public ObjectId CreateBlockDefFromFwRepresentation(FwRepresentation fwRep)
        {
            // Only the geometry list of the representation is used, with an identity offset.
            return CreateBlockDefFromFwGeometries(fwRep.GeometryList);
        }

        /// <summary>
        /// This function will generate block from a geometric list
        /// </summary>
        /// <param name="geoList"></param>
        /// <returns></returns>
        public ObjectId CreateBlockDefFromFwGeometries(IList<FwGeometry> geoList)
        {
            // Delegates with an identity offset.
            return CreateBlockDefFromFwGeometries(geoList, Matrix3d.Identity);
        }

        /// <summary>
        /// This function will generate block from a geometric list in some 
        /// transformed situation.
        /// </summary>
        /// <param name="geoList"></param>
        /// <returns></returns>
        public ObjectId CreateBlockDefFromFwGeometries(IList<FwGeometry> geoList, Matrix3d matOffset)
        {
            Database acadDb = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = acadDb.TransactionManager;
            OpStaticCounters.Increment(kCounterType.OpBlock);
            string strBlockName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);

            // The block exists before any geometry is converted, so it is returned even if every
            // geometry fails or the list is empty.
            ObjectId objId = OpMVBlockHelper.CreateNewBlock(acadDb, strBlockName, new Point3d(0, 0, 0));

            // Each geometry is added in its own transaction, and its kind decides whether it
            // becomes a nested block reference or a mass element.
            foreach (FwGeometry geo in geoList)
            {
                switch (geo.GeometryType)
                {
                    case enumGeoType.BrepShell:
                        // A brep shell becomes its own definition, referenced here at the origin
                        // and then moved by matOffset.
                        ObjectId defId = this.CreateBlockDefFromBrepShell(geo as FwBrepShell);
                        using (Transaction trans = tm.StartTransaction())
                        {
                            using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                            {
                                using (BlockReference bref = new BlockReference(new Point3d(0, 0, 0), defId))
                                {
                                    // there may be a mirror condition.
                                    bref.TransformBy(matOffset);
                                    // The presentation colour is used when present; otherwise the
                                    // reference is set to ByBlock and inherits from its parent
                                    // reference.
                                    if (geo.GeometryPresentation != null &&
                                        geo.GeometryPresentation.Colour != null)
                                    {
                                        bref.Color = OpUtils.FwColor2AcColor(geo.GeometryPresentation.Colour);
                                    }
                                    else
                                    {
                                        InteropUtils.SetColorToByBlock(bref);
                                    }
                                    btr.AppendEntity(bref);
                                    tm.AddNewlyCreatedDBObject(bref, true);
                                }
                            }
                            trans.Commit();
                        }


                        break;

                    case enumGeoType.GeometricSet:
                        // Geometric sets follow the same pattern as shells: a separate definition,
                        // one reference, the offset, then the colour.
                        ObjectId defId3 = this.CreateBlockDefFromGeometrySet(geo as FwGeometrySet);
                        using (Transaction trans = tm.StartTransaction())
                        {
                            using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                            {
                                using (BlockReference bref = new BlockReference(new Point3d(0, 0, 0), defId3))
                                {
                                    bref.TransformBy(matOffset);
                                    if (geo.GeometryPresentation != null &&
                                        geo.GeometryPresentation.Colour != null)
                                    {
                                        bref.Color = OpUtils.FwColor2AcColor(geo.GeometryPresentation.Colour);
                                    }
                                    else
                                    {
                                        InteropUtils.SetColorToByBlock(bref);
                                    }
                                    btr.AppendEntity(bref);
                                    tm.AddNewlyCreatedDBObject(bref, true);
                                }
                            }
                            trans.Commit();
                        }
                        break;

                    case enumGeoType.MappedGeometry:
                        {
                            var mapGeo = geo as FwMappedGeometry;
                            var mapSrc = mapGeo.MappingSource;
                            ObjectId defId2 = ObjectId.Null;

                            // The source's IFC line number is the cache key, so every mapped item
                            // that shares a source reuses one definition.
                            var lineNumber = mapSrc.GetOdIfcLineNumber();

                            if (m_DictBlockToRepMap.ContainsKey(lineNumber))
                            {
                                defId2 = m_DictBlockToRepMap[lineNumber];
                            }
                            else
                            {
                                // The mapping origin becomes the offset of the recursive build, so
                                // it is baked into the shared definition, and nested mapped items
                                // repeat this path.
                                Matrix3d m = OpUtils.FwCoordToAcadMatrix3d(mapSrc.MappingOrigin);

                                var list = mapSrc.MappedRepresentation.GeometryList;

                                defId2 = CreateBlockDefFromFwGeometries(list, m);

                                m_DictBlockToRepMap.Add(lineNumber, defId2);
                            }

                            using (Transaction trans = tm.StartTransaction())
                            {
                                using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                                {
                                    using (BlockReference bref = new BlockReference(new Point3d(0, 0, 0), defId2))
                                    {
                                        var vec1 = mapGeo.Axis1;
                                        var vec2 = mapGeo.Axis2;
                                        var vec3 = mapGeo.Axis3;

                                        // Zero scales fall back: Scale1 becomes 1, and Scale2 or
                                        // Scale3 become Scale1. For example, 0.5, 0 and 2 give the
                                        // scale (0.5, 0.5, 2).
                                        double scale1 = mapGeo.Scale1 == 0 ? 1 : mapGeo.Scale1;
                                        double scale2 = mapGeo.Scale2 == 0 ? scale1 : mapGeo.Scale2;
                                        double scale3 = mapGeo.Scale3 == 0 ? scale1 : mapGeo.Scale3;

                                        // Null axes default to the world axes. Unlike the ATF
                                        // path, the axes are used as given, without normalising.
                                        if (vec1 == null)
                                        {
                                            vec1 = new FwVector(1, 0, 0);
                                        }
                                        if (vec2 == null)
                                        {
                                            vec2 = new FwVector(0, 1, 0);
                                        }
                                        if (vec3 == null)
                                        {
                                            vec3 = new FwVector(0, 0, 1);
                                        }

                                        var orig = mapGeo.LocalOrigin;

                                        // The axes fill the columns of a row-major matrix with
                                        // zero translation.
                                        double[] array = new double[]
                                        {
                                        vec1.X, vec2.X, vec3.X, 0,
                                        vec1.Y, vec2.Y, vec3.Y, 0,
                                        vec1.Z, vec2.Z, vec3.Z, 0,
                                        0, 0, 0, 1
                                        };

                                        Matrix3d RotationAndPosMatrix = new Matrix3d(array);

                                        // As in the ATF path, the order is rotation, then scale
                                        // factors, then translation by LocalOrigin.
                                        bref.TransformBy(RotationAndPosMatrix);

                                        if (scale1 != 1 || scale2 != 1 || scale3 != 1)
                                        {
                                            Scale3d sc = new Scale3d(scale1, scale2, scale3);
                                            bref.ScaleFactors = sc;
                                        }

                                        // LocalOrigin fills the last column, giving a pure
                                        // translation that is applied after the rotation.
                                        double[] translation = new double[]
                                        {
                                        1, 0, 0, orig.X,
                                        0, 1, 0, orig.Y,
                                        0, 0, 1, orig.Z,
                                        0, 0, 0, 1
                                        };

                                        Matrix3d m2 = new Matrix3d(translation);

                                        bref.TransformBy(m2);

                                        if (geo.GeometryPresentation != null &&
                                        geo.GeometryPresentation.Colour != null)
                                        {
                                            bref.Color = OpUtils.FwColor2AcColor(geo.GeometryPresentation.Colour);
                                        }
                                        else
                                        {
                                            InteropUtils.SetColorToByBlock(bref);
                                        }

                                        btr.AppendEntity(bref);
                                        tm.AddNewlyCreatedDBObject(bref, true);
                                    }
                                }
                                trans.Commit();
                            }
                        }

                        break;

                    default:
                        using (Transaction trans = tm.StartTransaction())
                        {
                            try
                            {
                                using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                                {
                                    // Geometry of every other kind is converted directly to a mass
                                    // element, and matOffset is applied to it after it is created.
                                    using (MassElement me = CreateMassElement(geo))
                                    {
                                        me.TransformBy(matOffset);

                                        if (geo.GeometryPresentation != null &&
                                        geo.GeometryPresentation.Colour != null)
                                        {
                                            me.Color = OpUtils.FwColor2AcColor(geo.GeometryPresentation.Colour);
                                        }
                                        else
                                        {
                                            InteropUtils.SetColorToByBlock(me);
                                        }

                                        btr.AppendEntity(me);
                                        tm.AddNewlyCreatedDBObject(me, true);

                                    }
                                }

                                trans.Commit();
                                // This break, inside the try, leaves the switch once the commit
                                // succeeds, so the brep solid fallback below runs only when one of
                                // the logged exceptions was caught.
                                break;
                            }
                            catch (FwException e)
                            {
                                // Framework and AutoCAD runtime errors are logged together with
                                // the geometry's line number, the transaction is aborted, and
                                // control continues to the fallback check.
                                Common.AppLogger.LogWarning(e.Message);
                                string strErr = string.Format("Geometry {0} is not imported.", geo.GetOdIfcLineNumber());
                                Common.AppLogger.LogWarning(strErr);
                                trans.Abort();
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception e)
                            {
                                Common.AppLogger.LogWarning(e.Message);
                                string strErr = string.Format("Geometry {0} is not imported.", geo.GetOdIfcLineNumber());
                                Common.AppLogger.LogWarning(strErr);
                                trans.Abort();
                            }
                            catch
                            {
                                // Any other exception aborts and propagates, which stops the whole
                                // loop and the method.
                                trans.Abort();
                                throw;
                            }
                        }

                        // A brep solid is imported as a block only when the mass element could not be created.
                        if (geo.GeometryType == enumGeoType.BrepSolid)
                        {
                            // Only brep solids whose mass element failed get a second attempt as a
                            // nested block definition; other failed kinds are skipped. This call
                            // sits outside the try, so its own exceptions propagate.
                            ObjectId brepDefId = this.CreateBlockDefFromBrepSolid(geo as FwBrepSolid);
                            using (Transaction trans = tm.StartTransaction())
                            {
                                try
                                {
                                    using (var btr = tm.GetObject(objId, OpenMode.ForWrite, false) as BlockTableRecord)
                                    {
                                        using (BlockReference bref = new BlockReference(new Point3d(0, 0, 0), brepDefId))
                                        {
                                            // there may be a mirror condition.
                                            bref.TransformBy(matOffset);
                                            if (geo.GeometryPresentation != null &&
                                            geo.GeometryPresentation.Colour != null)
                                            {
                                                bref.Color = OpUtils.FwColor2AcColor(geo.GeometryPresentation.Colour);
                                            }
                                            else
                                            {
                                                InteropUtils.SetColorToByBlock(bref);
                                            }
                                            btr.AppendEntity(bref);
                                            tm.AddNewlyCreatedDBObject(bref, true);
                                        }
                                    }
                                    trans.Commit();
                                }
                                catch (Autodesk.AutoCAD.Runtime.Exception e)
                                {
                                    // Only AutoCAD runtime errors are logged and skipped here; any
                                    // other exception, including a framework one, is rethrown
                                    // below.
                                    Common.AppLogger.LogWarning(e.Message);
                                    string strErr = string.Format("Geometry {0} is not imported.", geo.GetOdIfcLineNumber());
                                    Common.AppLogger.LogWarning(strErr);
                                    trans.Abort();
                                }
                                catch
                                {
                                    trans.Abort();
                                    throw;
                                }
                            }
                        }

                        break;
                }
            }

            // Geometries that failed and were logged are simply absent from the returned block.
            return objId;
        }

        #region Profile
        /// <summary>
        /// Create a profile from a list of FwExtrudedAreaSolid
        /// <para> Caution:Expect vertical extrusion, at least all solids share same sweep direction.
        /// No sweep will be applied. Otherwise, all profile shapes are incorrectly combined only with Z value change.</para>
        /// </summary>
        /// <param name="extrusionList"></param>
        /// <param name="openingTransformation"></param>
        /// <param name="newTransformation"></param>
        /// <returns></returns>
        public Profile CreateProfile(IList<FwExtrudedAreaSolid> extrusionList, Matrix3d openingTransformation, out Matrix3d newTransformation)
        {
            // Each extrusion contributes its profile paired with the matrix from its Position. The
            // extrusion direction and depth are not passed on.
            IList<Tuple<FwProfile, Matrix3d>> listProAndTransform = new List<Tuple<FwProfile, Matrix3d>>();

            foreach (FwExtrudedAreaSolid item in extrusionList)
            {
                listProAndTransform.Add(new Tuple<FwProfile, Matrix3d>(item.Profile, OpUtils.FwCoordToAcadMatrix3d(item.Position)));
            }

            return CreateProfile(listProAndTransform, openingTransformation, out newTransformation);
        }

        /// <summary>
        /// Create a profile from a list of FwProfile. 
        /// <para> Caution:Expect vertical extrusion for each solid, at least they share a same sweep direction
        /// to consolidate information to decide the void polygon;
        /// Especially for Inventor workround, which results break up void cases</para>
        /// </summary>
        /// <param name="fwProfileAndTransformationList">FwProfile with its transform matrix</param>
        /// <param name="newTransformation">Positioning of all profiles in 3d cs</param>
        /// <returns>union of voids planar shape. </returns>
        public Profile CreateProfile(IList<Tuple<FwProfile, Matrix3d>> fwProfileAndTransformationList, Matrix3d openingTransformation, out Matrix3d newTransformation)
        {
            // The output starts as an empty profile and grows by union, so an empty list yields an
            // empty profile.
            Profile outProfile = new Profile();

            // flag indicates whether assign new transform.
            bool bTran = true;

            // initial new transformation as openingTransformation.
            newTransformation = openingTransformation;

            foreach (var item in fwProfileAndTransformationList)
            {
                var profile = item.Item1;

                // Shapes that come back null are skipped below and do not affect the union or the
                // returned transformation.
                var profileShape = CreateProfile(profile);

                var tran = item.Item2;

                // In this situation, the profile is extruded along (0,0,1) as default. 
                tran = openingTransformation.PostMultiplyBy(tran);

                // only rotate vectors along Z direction
                Vector3d initialA = tran.CoordinateSystem3d.Yaxis;
                // The angle is measured from the transform's Y axis to world Z about the negative
                // Z axis of the transform. When Y already points along world Z the angle is 0 and
                // no rotation is applied.
                Vector3d fromA = new Vector3d(0, 0, 1);
                double rotationAngleHorizontan = initialA.GetAngleTo(fromA, -tran.CoordinateSystem3d.Zaxis);

                // This is the unit 2D rotation by that angle; newY is newX turned 90 degrees
                // counterclockwise.
                Vector2d newX = new Vector2d(Math.Cos(rotationAngleHorizontan), Math.Sin(rotationAngleHorizontan));
                Vector2d newY = new Vector2d(-newX.Y, newX.X);

                // A 3×3 homogeneous 2D rotation with no translation, applied to the shape in its
                // own plane.
                double[] matrixRotationHor = new double[]
                {
                newX.X, newY.X, 0,
                newX.Y, newY.Y, 0,
                0,    0, 1
                };

                var rotHorMat = new Matrix2d(matrixRotationHor);

                // The rotation is applied before the union, so all shapes are merged in their
                // rotated orientation.
                profileShape?.TransformBy(rotHorMat);


                if (profileShape != null)
                {
                    // The union is reassigned on each pass and uses the global tolerance.
                    outProfile = outProfile.UnionWith(profileShape, Tolerance.Global);
                    // Only the first non-null shape sets newTransformation. If no shape is
                    // created, the output keeps openingTransformation.
                    if (bTran)
                    {
                        bTran = false;
                        double[] arrayNew = new double[]
                        {
                            newX.X, newY.X, 0, 0,
                            newX.Y, newY.Y, 0, 0,
                            0, 0, 1, 0,
                            0, 0, 0, 1
                        };

                        // PostMultiplyBy gives tran × inverse of the in-plane rotation lifted to
                        // 3D, so the rotation applied to the shape is cancelled again when the
                        // profile is placed.
                        newTransformation = tran.PostMultiplyBy(new Matrix3d(arrayNew).Inverse());
                    }

                }
            }

            // The result is the planar union in profile space; newTransformation places it in 3D.
            return outProfile;
        }
        #endregion
    }

}
