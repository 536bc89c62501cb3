/*
 * Builds an AEC multi-view block reference in the working AutoCAD database for one imported IFC
 * product. CreateMvBlock works from an Fw object model and CreateMvBlockATF works from a cache
 * node. An aggregating parent gets a fresh block definition holding one block reference per child.
 * Mapped geometry reuses a multi-view block definition taken from the cache manager, which is
 * given this instance as the factory whose CreateCachedObjectForImport builds it. m_repMap or
 * m_mappedItems must therefore be set before each lookup. CreateMvBlock then cuts opening voids
 * out of the result, and it logs its errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aec = Autodesk.Aec;
using Autodesk.Aec.Ifc.FrameWork;

using Acad = Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.Ifc.Interop
{
  using CacheManagement;
  using Customized;
  using Controllers;
  using Common;
  using res;


  class OpMvBlockImporter : ICacheableImportFactory, IDisposable
  {
    #region Fields
    /// <summary>
    /// Source product for the Fw workflow; stays null when the cache-node constructor is used.
    /// </summary>
    private FwProductBase m_fwObject;
    /// <summary>
    /// Result of the Create methods. It holds the null id until one of them assigns it, and Dispose
    /// resets it.
    /// </summary>
    private ObjectId m_acadObjecId;
    /// <summary>
    /// Set just before a single-item cache lookup, because CreateCachedObjectForImport reads it
    /// when handling an OpMvBlockToRepMapQUALENIXKey.
    /// </summary>
    private FwRepresentationMap m_repMap;
    /// <summary>
    /// Set just before a multi-item cache lookup, because CreateCachedObjectForImport reads it when
    /// handling an OpMvBlockToMapItemsQUALENIXKey.
    /// </summary>
    private IList<FwMappedGeometry> m_mappedItems;
    /// <summary>
    /// IfcType strings of aggregated children that CreateMvBlockATF skips; null skips none.
    /// </summary>
    private ICollection<string> m_atfTypeFilter;
    /// <summary>
    /// A non-null node selects the ATF workflow, which CreateMvBlockATF requires.
    /// </summary>
    private AecIfcCacheNode m_atfNode;
    private bool m_alreadyDisposed;
    /// <summary>
    /// Counter used to name the created multi-view block definitions and references.
    /// </summary>
    private kCounterType m_counterType = kCounterType.OpBuildingElementProxy;
    /// <summary>
    /// Exact runtime types of aggregated children that CreateMvBlock skips. Matching uses
    /// Type.Equals, so a subclass of a listed type is not skipped. An empty list skips nothing.
    /// </summary>
    private IList<Type> m_filterTypes = new List<Type>();
    #endregion

    #region Disposable
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Only managed references are released here, and a second call does nothing because of
    /// m_alreadyDisposed.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
      if (m_alreadyDisposed)
      {
        return;
      }
      if (isDisposing)
      {
        m_acadObjecId = ObjectId.Null;
        m_fwObject = null;
        m_repMap = null;
        if (m_mappedItems!=null)
        {
          m_mappedItems.Clear();
        }
      }
      m_alreadyDisposed = true;
    }
    #endregion

    #region Properties
    public FwProductBase FwObject { get { return m_fwObject; } }

    public ObjectId AcadObjectId { get { return m_acadObjecId; } }
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="counterType"></param>
    public OpMvBlockImporter(FwProductBase obj, kCounterType counterType)
    {
      m_fwObject = obj;
      m_counterType = counterType;
      // new ObjectId() is the null id, so AcadObjectId reports null until a Create method runs.
      m_acadObjecId = new ObjectId();
    }

    public OpMvBlockImporter(FwProductBase obj, kCounterType counterType, IList<Type> filterTypes)
    {
      m_fwObject = obj;
      m_counterType = counterType;
      m_acadObjecId = new ObjectId();
      m_filterTypes = filterTypes;
    }

    /// <summary>
    /// The default acadObjectId is the null id. m_filterTypes keeps its empty default with this
    /// constructor.
    /// </summary>
    public OpMvBlockImporter(AecIfcCacheNode atfNode, kCounterType counterType, ICollection<string> atfTypeFilter = null, ObjectId acadObjectId = new ObjectId())
    {
      m_atfNode = atfNode;
      m_counterType = counterType;
      m_atfTypeFilter = atfTypeFilter;
      m_acadObjecId = acadObjectId;
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Method to create the multiview blockreference from FwProductBase
    /// </summary>
    public void CreateMvBlock()
    {
      int iCounter = AppLogger.GetMessageStackWarningCount();
      // The call goes on after this warning and uses FwObject, which this constructor leaves null.
      if (m_atfNode != null)
        AecAtfLogger.LogWarning("CreateMvBlock() is called in ATF workflow, use CreateMvBlockATF() instead.");

      Database db = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = db.TransactionManager;

      // The top object's placement gives blockMatrix3d. Every branch below uses it to place the
      // result, and the opening step uses it again.
      FwObjectPlacement objectPlacement = OpMVBlockHelper.DeterminePlacementOfFwObject(FwObject);

      Acad.Geometry.Matrix3d blockMatrix3d = OpUtils.FwCoordToAcadMatrix3d(objectPlacement.RelativePlacement);

      try
      {
        // Records whether the reference was built from a cached definition. The opening step uses
        // it to choose between erasing and recreating the reference or emptying and refilling its
        // own definition.
        bool hasConstructedMVBlockRef = false;

        //parent object before child
        if (FwObject is FwElementBase && ((FwElementBase)FwObject).AggregationChildren.Count>0)
        {
          // Aggregating parent: a new block definition named from the OpBlock counter receives one
          // block reference per child, all inside this transaction.
          using (Transaction tr = tm.StartTransaction())
          {
            OpStaticCounters.Increment(kCounterType.OpBlock);
            string strBDName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);

            //create block def
            ObjectId blockDefIdMain = OpMVBlockHelper.CreateNewBlock(db, strBDName, new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0));

            //get the BTR
            BlockTableRecord mainBlockDef = tm.GetObject(blockDefIdMain, OpenMode.ForWrite, false) as BlockTableRecord;

            // Only FwProductBase children are placed; other aggregated objects are ignored.
            foreach (FwObjectBase fwObj in ((FwElementBase)FwObject).AggregationChildren)
            {
              if (fwObj is FwProductBase)
              {
                // The type filter applies only to these direct children; CreateMvBlockHelper does
                // not check it when it recurses.
                if (m_filterTypes.Count > 0)
                {
                  bool bFound = false;
                  foreach (Type type in m_filterTypes)
                  {
                    if ((fwObj.GetType()).Equals(type))
                    {
                      bFound = true;
                      break;
                    }
                  }
                  if (bFound)
                  {
                    continue;
                  }
                }
                
                var productBase = fwObj as FwProductBase;
                FwObjectPlacement childPlacement = productBase.Placement;
                // A null placement is logged with the child's IFC line number, and that child is
                // left out.
                childPlacement = OpMVBlockHelper.DeterminePlacementOfFwObject(fwObj);
                if ( childPlacement==null)
                {
                  String strMsg = String.Format(AecIfcInteropCommon.MSG_ERR_OBJECT_WITHOUT_PLACEMENT, ((FwObjectBase)productBase).GetOdIfcLineNumber());
                  AppLogger.LogWarning(strMsg);
                }
                else
                {
                  // Children are positioned relative to the parent's placement; the parent's own
                  // matrix goes on the reference created below.
                  CreateMvBlockHelper(mainBlockDef, fwObj, childPlacement, objectPlacement);
                }
              }
            }
            
            // GetCounterName advances the counter, so every reference gets a new name.
            m_acadObjecId = OpMVBlockHelper.CreateEmptyMVBlockRef(db, GetCounterName(m_counterType), blockMatrix3d);
            OpMVBlockHelper.AddBlockDefToMVBlockRef(db, m_acadObjecId, blockDefIdMain);
            tr.Commit();
          }
        }
        else
        {
          // Stays true only if every body geometry is an FwMappedGeometry. An empty list also
          // leaves it true and ends in the multi-item branch with no items.
          bool isRegenerated = true;

          IList<FwGeometry> geometryList = OpGeometryFactory.GetBodyGeometry(FwObject);

          foreach (FwGeometry geom in geometryList)
          {
            if (!(geom is FwMappedGeometry))
            {
              isRegenerated = false;
              break;
            }
          }

          if (!isRegenerated)
          {
            using (Transaction tr = tm.StartTransaction())
            {
              // Geometry is built directly under a provisional Undefined-counter name. The
              // definition is then renamed from m_counterType, so both counters advance.
              m_acadObjecId = OpGeometryFactory.GetInstance().CreateMVBlockRefFromFwGeometries(geometryList, GetCounterName(kCounterType.Undefined));
              if (m_acadObjecId.IsNull || !m_acadObjecId.IsValid)
              {
                // This exception is caught by the outer handler and logged like any other import
                // failure.
                throw new ApplicationException("Null or Invalid object Id detected");
              }
              //retrieved the newly created mvblockref
              Aec.DatabaseServices.MultiViewBlockReference mvBlockRefNewObj = tm.GetObject(m_acadObjecId, OpenMode.ForWrite) as Aec.DatabaseServices.MultiViewBlockReference;

              OpMVBlockHelper.RenameMvBlockDef(db, mvBlockRefNewObj.BlockDefId, GetCounterName(m_counterType));

              // The placement matrix becomes the reference's coordinate system.
              mvBlockRefNewObj.GeoEcs = blockMatrix3d;

              tr.Commit();
            }
          }
          // Mapped result is construct for each FwGeometry in the geometryList
          // regardless of representation is reused iteratively or not
          else
          {
            if (geometryList.Count == 1)
            {
              FwMappedGeometry mappedGeom = geometryList[0] as FwMappedGeometry;
              // Must be assigned before GetCachedObject, because a cache miss calls back into
              // CreateCachedObjectForImport, which reads m_repMap.
              m_repMap = mappedGeom.MappingSource;

              ICacheManager cm = OpImportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpMvBlockImporter>());

              IKey key = new OpMvBlockToRepMapQUALENIXKey(m_repMap);
              // The key is built from the representation map, and this instance is the factory
              // that creates the block definition when the manager needs one.
              ICacheable iCachedObject = cm.GetCachedObject(key, this);

              if (!(iCachedObject is OpMvBlockCacheImport))
              {
                String strMessage = String.Format("ObjectId: {0} - Invalid cache type '{1}' return by cache manager or instance.", AcadObjectId, iCachedObject.GetType().ToString());
                throw new FwException(strMessage);
              }

              OpMvBlockCacheImport cached = iCachedObject as OpMvBlockCacheImport;
              ObjectId blockDefId = cached.Value;

              //get a mvblockref from retrieved blockDef since we didn't loadblocksources
              m_acadObjecId = OpMVBlockHelper.CreateMVBlockRefFromMVBlockDef(db, blockDefId);

              //transaction to transform the retrieved mvblockref
              using (Transaction tr = tm.StartTransaction())
              {
                // The reference is opened for write so the mapping transform and the placement can
                // be applied to it.
                DBObject dbObj = tr.GetObject(m_acadObjecId, OpenMode.ForWrite);
                Entity ent = dbObj as Entity;
                Aec.DatabaseServices.MultiViewBlockReference mvBlockRefNewObj = ent as Aec.DatabaseServices.MultiViewBlockReference;

                FwVector AxisX = mappedGeom.Axis1;
                FwVector AxisY = mappedGeom.Axis2;
                FwVector AxisZ = mappedGeom.Axis3;

                // A zero scale counts as unspecified. X falls back to 1, and Y and Z fall back to
                // X, so Scale1=2 with Scale2=Scale3=0 gives (2,2,2) and all zeros give (1,1,1).
                double DirX = mappedGeom.Scale1 == 0 ? 1.0 : mappedGeom.Scale1;
                double DirY = mappedGeom.Scale2 == 0 ? DirX : mappedGeom.Scale2;
                double DirZ = mappedGeom.Scale3 == 0 ? DirX : mappedGeom.Scale3;

                // Missing axes default to the world X, Y and Z axes.
                if (AxisX == null) { AxisX = new FwVector(1, 0, 0); }
                if (AxisY == null) { AxisY = new FwVector(0, 1, 0); }
                if (AxisZ == null) { AxisZ = new FwVector(0, 0, 1); }

                // The three axes become the columns of the rotation part of a row-major 4x4 matrix
                // with zero translation. The default axes give the identity matrix.
                double[] mArray = new double[] { AxisX.X, AxisY.X, AxisZ.X, 0, AxisX.Y, AxisY.Y, AxisZ.Y, 0, AxisX.Z, AxisY.Z, AxisZ.Z, 0, 0, 0, 0, 1 };

                Autodesk.AutoCAD.Geometry.Matrix3d acadMatrix3d = new Autodesk.AutoCAD.Geometry.Matrix3d(mArray);

                // Apply matrix transformation
                mvBlockRefNewObj.TransformBy(acadMatrix3d);

                // Scale is assigned only when some factor differs from 1.
                if (DirX != 1 || DirY != 1 || DirZ != 1)
                {
                  Autodesk.AutoCAD.Geometry.Scale3d scaleFactors = new Autodesk.AutoCAD.Geometry.Scale3d(DirX, DirY, DirZ);
                  mvBlockRefNewObj.Scale = scaleFactors;
                }

                FwPoint fwPoint = mappedGeom.LocalOrigin;

                // The mapping origin is applied after rotation and scale and before the object
                // placement. The mapped transform therefore acts in the object's local space.
                mvBlockRefNewObj.TranslateBy(new Acad.Geometry.Vector3d(fwPoint.X, fwPoint.Y, fwPoint.Z));

                // The object's own placement is applied last, carrying the mapped result into
                // place.
                mvBlockRefNewObj.TransformBy(blockMatrix3d);

                tr.Commit();
                hasConstructedMVBlockRef = true;
              }
            }
            else
            {
              // Every entry is known to be an FwMappedGeometry here, so the as-cast yields no
              // nulls.
              List<FwMappedGeometry> mappedGeometries = new List<FwMappedGeometry>();

              foreach (FwGeometry geom in geometryList)
              {
                mappedGeometries.Add(geom as FwMappedGeometry);
              }
              IKey key = new OpMvBlockToMapItemsQUALENIXKey(mappedGeometries);
              // Assigned before the lookup because CreateCachedObjectForImport builds the
              // definition from m_mappedItems on a miss.
              m_mappedItems = mappedGeometries;

              ICacheManager cm = OpImportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpMvBlockImporter>());
              ICacheable iCachedObject = cm.GetCachedObject(key, this);
              if (!(iCachedObject is OpMvBlockCacheImport))
              {
                String strMessage = String.Format("ObjectId: {0} - Invalid cache type '{1}' return by cache manager or instance.", AcadObjectId, iCachedObject.GetType().ToString());
                throw new FwException(strMessage);
              }

              OpMvBlockCacheImport cached = iCachedObject as OpMvBlockCacheImport;
              ObjectId blockDefId = cached.Value;

              // This overload takes the placement matrix directly, so no transaction is opened
              // here.
              m_acadObjecId = OpMVBlockHelper.CreateMVBlockRefFromMVBlockDef(db, blockDefId, blockMatrix3d);
              hasConstructedMVBlockRef = true;
            }
          }
        }

        // Openings are processed after any of the branches above, using the reference now held in
        // AcadObjectId.
        if (FwObject is FwElementBase)
        {
          FwElementBase elemBase = FwObject as FwElementBase;
          if (elemBase.OpeningVoids.Count > 0)
          {
            // The created reference's bodies for the configured display representation set are
            // folded into one body, starting from an empty body.
            IList<Autodesk.Aec.Modeler.Body> bodies = CmStream.GetBody(AcadObjectId, OpObjectConfigManager.GetInstance().DispRepSetId);
            Autodesk.Aec.Modeler.Body combinedBody = new Autodesk.Aec.Modeler.Body();

            foreach (Autodesk.Aec.Modeler.Body body in bodies)
            {
              combinedBody = body.Combine(combinedBody);
            }

            // bModified becomes true once any subtraction succeeds; failedOpeningList collects the
            // IFC line numbers of the subtractions that threw.
            bool bModified = false;
            IList<UInt64> failedOpeningList = new List<UInt64>();
            foreach (FwOpening opening in elemBase.OpeningVoids)
            {
              // Each opening's relative placement moves its body into the same space as the
              // element body before subtracting it.
              FwObjectPlacement openingPlacement = OpMVBlockHelper.DeterminePlacementOfFwObject(opening);
              FwCoordinate relativePlacement = openingPlacement.RelativePlacement;
              FwRepresentation fwRep = ((FwProductBase)opening).BodyRepresentation;
              // An opening without a body representation is skipped without being counted as
              // failed.
              if (fwRep != null)
              {
                Autodesk.Aec.Modeler.Body openingBody = OpGeometryFactory.GetInstance().CreateBodyFromRepresentation(fwRep);
                // Transform opening body into element's monument space
                openingBody = openingBody.Transform(OpUtils.FwCoordToAcadMatrix3d(relativePlacement));
                // A copy is kept so that a failed subtraction restores the body as it was before,
                // and the loop goes on with the next opening.
                Autodesk.Aec.Modeler.Body combinedBodyBak = combinedBody.Copy();
                try
                {
                  combinedBody = combinedBody.BooleanOperation(openingBody, Autodesk.Aec.Modeler.BooleanOperatorType.BoolSubtract);
                  bModified = true;
                }
                catch (Acad.Runtime.Exception acadEx)
                {
                  combinedBody = combinedBodyBak;
                  failedOpeningList.Add(((FwObjectBase)opening).GetOdIfcLineNumber());
                  AppLogger.LogException(acadEx);
                }
                finally
                {
                  // The opening body is disposed whether the subtraction succeeded or not.
                  openingBody.Dispose();
                }
              }
            }

            // The source bodies are no longer needed once they have been combined.
            foreach (Autodesk.Aec.Modeler.Body body in bodies)
            {
              body.Dispose();
            }
            bodies.Clear();

            // The warning is logged only when no subtraction succeeded. Element #10 with failed
            // openings #20 and #30 gives "Element (#10) failed to add openings #20 #30".
            if (!bModified)
            {
              String strMessage = String.Format("Element (#{0}) failed to add openings", ((FwObjectBase)FwObject).GetOdIfcLineNumber());
              foreach (UInt64 width in failedOpeningList)
              {
                strMessage += " #" + width;
              }
              AppLogger.LogWarning(strMessage);
              failedOpeningList.Clear();
            }
            else
            {
              // Transform opening body back into element's local coordinate space
              combinedBody.Transform(blockMatrix3d.Inverse());

              // The cut body goes into a new OpBlock-named block definition, which then replaces
              // the element's geometry.
              using (Transaction tr = tm.StartTransaction())
              {
                DBObject dbObj = tr.GetObject(AcadObjectId, OpenMode.ForWrite);
                Aec.DatabaseServices.MultiViewBlockReference mvBlockRefNewObj = dbObj as Aec.DatabaseServices.MultiViewBlockReference;

                // Create a new blockRef with opening body in it
                OpStaticCounters.Increment(kCounterType.OpBlock);
                string strBlockDefName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
                ObjectId blockDefIdOpeningChild = OpMVBlockHelper.CreateNewBlock(db, strBlockDefName, new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0));
                OpMVBlockHelper.SetBodyToBlockReference(db, blockDefIdOpeningChild, combinedBody);

                // Reuses the element's current counter name without advancing it and appends a new
                // opening name.
                string nameBlockOpening = string.Format("{0}_{1}", GetCounterName(m_counterType, false), GetCounterName(kCounterType.OpOpening));
                // A cached definition may be shared by other references, so this reference is
                // erased and a new multi-view block is made rather than editing the shared
                // definition.
                if (hasConstructedMVBlockRef)
                {
                  // The current mvBlockRef is from representation
                  // Keep Representation - Erase it
                  mvBlockRefNewObj.Erase();

                  ObjectId blockId = OpMVBlockHelper.CreateMVBlock(db, nameBlockOpening, blockMatrix3d, blockDefIdOpeningChild);
                  m_acadObjecId = blockId;
                }
                else
                {
                  // The current mvBlockRef is not from representation, it's cleared beforehand and build from scratch
                  OpMVBlockHelper.EmptyMvBlockDef(db, mvBlockRefNewObj.BlockDefId);
                  // This reference's definition belongs to it alone, so it is emptied, refilled
                  // with the cut block and renamed.
                  OpMVBlockHelper.AddBlockDefToMVBlockDef(db, mvBlockRefNewObj.BlockDefId, blockDefIdOpeningChild);
                  OpMVBlockHelper.RenameMvBlockDef(db, mvBlockRefNewObj.BlockDefId, nameBlockOpening);
                }
                tr.Commit();
              }
            }
          }
        }
      }
      catch (System.Exception ex)
      {
        // Every failure is logged with the IFC line number and swallowed. The caller gets no
        // exception, and AcadObjectId may still be null.
        AppLogger.LogException(ex);
        String strMessage = String.Format(AecIfcInteropCommon.MSG_ERR_IMPORT_WITH_SYSTEM_EXCEPTION, "OpMvBlockImporter", ((FwObjectBase)FwObject).GetOdIfcLineNumber());
        strMessage += Environment.NewLine;
        AppLogger.LogError(strMessage);
      }
    }

    public void CreateMvBlockATF()
    {
      int iCounter = AppLogger.GetMessageStackWarningCount();
      // Without a cache node nothing is built.
      if (m_atfNode == null)
        return;

      Database db = HostApplicationServices.WorkingDatabase;
      TransactionManager tm = db.TransactionManager;

      AecAtfLogger.LogMessage("Constructing MvBlock {0}({1})", m_atfNode.IfcType, m_atfNode.Id);

      var aggregateNodes = m_atfNode.AggregatedChildren;
      // All the work shares one transaction and is committed only at the end. An early return or
      // an exception leaves it uncommitted.
      using (Transaction tr = tm.StartTransaction())
      {
        ObjectId blockDefId = new ObjectId();
        // Aggregating parent: the children's bodies are appended to a new OpBlock-named block
        // definition.
        if (aggregateNodes != null && aggregateNodes.Any())
        {
          // parent and children
          OpStaticCounters.Increment(kCounterType.OpBlock);
          string strBDName = OpStaticCounters.GetIncrementedName(kCounterType.OpBlock);
          blockDefId = OpMVBlockHelper.CreateNewBlock(db, strBDName, new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0));
          BlockTableRecord mainBlockDef = tm.GetObject(blockDefId, OpenMode.ForWrite, false) as BlockTableRecord;

          // A null filter becomes an empty one, so every child is kept.
          var filter = m_atfTypeFilter ?? new string[] { };

          foreach (var aggNode in aggregateNodes)
          {
            if (!filter.Contains(aggNode.IfcType))
            {
              OpGeometryFactory geoFactory = OpGeometryFactory.GetInstance();
              var transformMatrix = Matrix3d.Identity;
              // The identity matrix is used both for the children's bodies here and for the
              // reference created below.
              geoFactory.AppendBodiesToBlockDef(aggNode, transformMatrix, ref mainBlockDef, ref tm);
              AecAtfLogger.LogMessage("    *AggregatedChildren body created with {0}", aggNode);
            }
          }

          m_acadObjecId = OpMVBlockHelper.CreateEmptyMVBlockRef(db, GetCounterName(m_counterType), Matrix3d.Identity);
          OpMVBlockHelper.AddBlockDefToMVBlockRef(db, m_acadObjecId, blockDefId);
        }
        else
        {
          // Ifc Representation/MapItem binding
          var mappedRepList = m_atfNode.GetMappedRepresentation();
          // With no mapping, the definition is built from the node's own body.
          if (mappedRepList == null || mappedRepList.Count == 0)
          {
            // No mapping
            blockDefId = OpGeometryFactory.GetInstance().CreateBlockDefFromAtfBody(m_atfNode.Id);
            m_acadObjecId = OpMVBlockHelper.CreateEmptyMVBlockRef(db, GetCounterName(m_counterType), Matrix3d.Identity);
            OpMVBlockHelper.AddBlockDefToMVBlockRef(db, m_acadObjecId, blockDefId);
          }
          else
          {
            ICacheManager cm = OpImportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpMvBlockImporter>());

            if (mappedRepList.Count == 1)
            {
              // A mapped representation without children is logged and the method returns, so the
              // transaction is never committed and no success is logged.
              if (mappedRepList[0].Children == null || mappedRepList[0].Children.Count == 0)
              {
                AecAtfLogger.LogError("CreateMvBlockATF: No representation map found", mappedRepList[0]);
                return;
              }

              // The cache key uses only the id of the first child.
              var repMapId = mappedRepList[0].Children[0].Id;

              IKey key = new OpMvBlockToRepMapATFKey(repMapId);
              ICacheable iCachedObject = cm.GetCachedObject(key, this);
              if (!(iCachedObject is OpMvBlockCacheImport))
              {
                AecAtfLogger.LogError("CreateMvBlockATF: Invalid cache type '{0}' return by cache manager or instance.", iCachedObject.GetType().ToString());
              }

              OpMvBlockCacheImport cached = iCachedObject as OpMvBlockCacheImport;
              blockDefId = cached.Value;

              //get a mvblockref from retrieved blockDef since we didn't loadblocksources
              m_acadObjecId = OpMVBlockHelper.CreateMVBlockRefFromMVBlockDef(db, blockDefId, Matrix3d.Identity);

              //transform the retrieved mvblockref
              DBObject dbObj = tr.GetObject(m_acadObjecId, OpenMode.ForWrite);
              Entity ent = dbObj as Entity;
              Aec.DatabaseServices.MultiViewBlockReference mvBlockRefNewObj = ent as Aec.DatabaseServices.MultiViewBlockReference;

              // A null matrix means identity. The matrix is then split: axis lengths become scale
              // factors, normalized axes become the rotation, and the origin becomes the
              // translation.
              var matrix3d = mappedRepList[0].TransformationMatrix == null ? Matrix3d.Identity : new Matrix3d(mappedRepList[0].TransformationMatrix);
              var axisX = matrix3d.CoordinateSystem3d.Xaxis;
              var axisY = matrix3d.CoordinateSystem3d.Yaxis;
              var axisZ = matrix3d.CoordinateSystem3d.Zaxis;

              // Zero lengths fall back exactly as in the Fw path. An X axis of length 2 with unit
              // Y and Z gives scale (2,1,1).
              double DirX = axisX.Length == 0 ? 1.0 : axisX.Length;
              double DirY = axisY.Length == 0 ? DirX : axisY.Length;
              double DirZ = axisZ.Length == 0 ? DirX : axisZ.Length;

              axisX = axisX.GetNormal();
              axisY = axisY.GetNormal();
              axisZ = axisZ.GetNormal();

              // Same column layout as the Fw path. Rotation, scale and translation are applied in
              // that order, with no separate object placement afterwards.
              double[] mArray = new double[] { axisX.X, axisY.X, axisZ.X, 0, axisX.Y, axisY.Y, axisZ.Y, 0, axisX.Z, axisY.Z, axisZ.Z, 0, 0, 0, 0, 1 };

              Autodesk.AutoCAD.Geometry.Matrix3d acadMatrix3d = new Autodesk.AutoCAD.Geometry.Matrix3d(mArray);

              // Apply matrix transformation
              mvBlockRefNewObj.TransformBy(acadMatrix3d);

              if (DirX != 1 || DirY != 1 || DirZ != 1)
              {
                Autodesk.AutoCAD.Geometry.Scale3d scaleFactors = new Autodesk.AutoCAD.Geometry.Scale3d(DirX, DirY, DirZ);
                mvBlockRefNewObj.Scale = scaleFactors;
              }

              var fwPoint = matrix3d.CoordinateSystem3d.Origin;

              mvBlockRefNewObj.TranslateBy(new Acad.Geometry.Vector3d(fwPoint.X, fwPoint.Y, fwPoint.Z));
            }
            else
            {
              // The key covers the whole list, but on a miss the factory builds the definition
              // from the node's body, not from each item.
              IKey key = new OpMvBlockToMapItemsATFKey(mappedRepList);
              ICacheable iCachedObject = cm.GetCachedObject(key, this);
              if (!(iCachedObject is OpMvBlockCacheImport))
              {
                AecAtfLogger.LogError("CreateMvBlockATF: Invalid cache type '{0}' return by cache manager or instance.", iCachedObject.GetType().ToString());
              }

              OpMvBlockCacheImport cached = iCachedObject as OpMvBlockCacheImport;
              blockDefId = cached.Value;

              m_acadObjecId = OpMVBlockHelper.CreateMVBlockRefFromMVBlockDef(db, blockDefId, Matrix3d.Identity);
            }
          }
        }

        // Reached only when every branch has finished, just before the transaction commits.
        OpAtfUtils.LogSuccessAtfTranslation(m_atfNode);
        tr.Commit();
      }
    }
    #endregion


    #region Private Methods
    /// <summary>
    /// The reason for this function is that:
    /// An object can extended from 2 parent FwObject and access =
    /// private method in a FwObject
    /// </summary>
    /// <param name="mainBlockDef"></param>
    /// <param name="fwObj1"></param>
    /// <param name="childPlacement"></param>
    /// <param name="objectPlacement"></param>
    private void CreateMvBlockHelper(BlockTableRecord mainBlockDef, FwObjectBase fwObj1, FwObjectPlacement childPlacement, FwObjectPlacement objectPlacement)
    {
      // Recursive step. A product with a body representation becomes one block reference in
      // mainBlockDef and stops there. Anything else recurses into its own aggregated children.
      // objectPlacement stays the top parent's, so every descendant is positioned relative to that
      // parent.
      FwProductBase fwObj = fwObj1 as FwProductBase;
      if (fwObj != null && fwObj.BodyRepresentation != null)
      {
        Database db = HostApplicationServices.WorkingDatabase;
        TransactionManager tm = db.TransactionManager;

        // Each call builds a separate block definition from the representation, so nothing is
        // shared between children.
        ObjectId blockDefIdChild = OpGeometryFactory.GetInstance().CreateBlockDefFromFwRepresentation(fwObj.BodyRepresentation);

        BlockTableRecord childBlockDef = tm.GetObject(blockDefIdChild, OpenMode.ForRead) as BlockTableRecord;

        BlockReference blockRef = new BlockReference(new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0), blockDefIdChild);

        //Setting the blockref of this parent only mainblockdef
        FwCoordinate relativePlacement = OpUtils.GetRelativePlacement(childPlacement, objectPlacement);
        // The child's placement relative to the parent becomes the reference's transform inside
        // the parent definition.
        Autodesk.AutoCAD.Geometry.Matrix3d blockMatrix3d = OpUtils.FwCoordToAcadMatrix3d(relativePlacement);

        blockRef.BlockTransform = blockMatrix3d;

        // ByBlock makes the child take the colour of the enclosing multi-view block reference.
        InteropUtils.SetColorToByBlock(blockRef);

        mainBlockDef.AppendEntity(blockRef);
        tm.AddNewlyCreatedDBObject(blockRef, true);

        // Mark it has been imported.
        OpImportController.SetObjectImported(fwObj1);
        return;
      }

      //loop children
      foreach (FwObjectBase fwObjChild in fwObj1.AggregationChildren)
      {
        // Descendants get their placement computed here; a null result is not checked on this
        // path.
        childPlacement = OpMVBlockHelper.DeterminePlacementOfFwObject(fwObjChild);

        CreateMvBlockHelper(mainBlockDef, fwObjChild, childPlacement, objectPlacement);
      }
    }

    /// <summary>
    /// This method checks the FwElementBase for openings
    /// </summary>
    /// <param name="elemBase"></param>
    /// <returns></returns>
    private bool HasOpenings(FwElementBase elemBase)
    {
      if (elemBase.OpeningVoids.Count > 0)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Advances the counter first, so each call returns a fresh name.
    /// </summary>
    private string GetCounterName(kCounterType counterType)
    {
      return GetCounterName(counterType, bIncrement: true);
    }
    /// <summary>
    /// With bIncrement false, the current name for the counter type is returned without advancing
    /// it.
    /// </summary>
    private string GetCounterName(kCounterType counterType, bool bIncrement)
    {
      if (bIncrement)
      {
        OpStaticCounters.Increment(counterType);
      }
      return OpStaticCounters.GetIncrementedName(counterType);
    }
    #endregion

    #region ICacheableImportFactory Implementation
    /// <summary>
    /// Dispatches on the key's runtime type, and each branch produces a plain block definition id.
    /// That id is then wrapped in a new multi-view block definition named from m_counterType and
    /// returned with the key.
    /// </summary>
    public ICacheable CreateCachedObjectForImport(IKey key)
    {
      Database adb = HostApplicationServices.WorkingDatabase;

      ObjectId blockDefId = new ObjectId();
      if (key is OpMvBlockToRepMapQUALENIXKey)
      {
        // Precondition: CreateMvBlock sets m_repMap before the lookup that leads here.
        if (m_repMap == null)
        {
          throw new ApplicationException("Representation not set");
        }

        OpMvBlockToRepMapQUALENIXKey realKey = key as OpMvBlockToRepMapQUALENIXKey;

        FwRepresentationMap repMap = m_repMap;

        // The map's mapping origin is passed to definition building together with the mapped
        // representation's geometry.
        Acad.Geometry.Matrix3d repMapMatrix = OpUtils.FwCoordToAcadMatrix3d(repMap.MappingOrigin);

        blockDefId = OpGeometryFactory.GetInstance().CreateBlockDefFromFwGeometries(repMap.MappedRepresentation.GeometryList, repMapMatrix);

        if (blockDefId.IsNull)
        {
          throw new ApplicationException(string.Format("OpMVBlockImporter cannot create representation[{0}]", repMap.GetOdIfcLineNumber()));
        }
      }
      else if (key is OpMvBlockToRepMapATFKey)
      {
        OpMvBlockToRepMapATFKey realKey = key as OpMvBlockToRepMapATFKey;
        // The key's ID selects the cached body.
        blockDefId = OpGeometryFactory.GetInstance().CreateBlockDefFromAtfBody(realKey.ID, Matrix3d.Identity);

        if (blockDefId.IsNull)
        {
          throw new ApplicationException(string.Format("OpMVBlockImporter cannot create representation[{0}]", realKey.ID));
        }
      }
      else if (key is OpMvBlockToMapItemsQUALENIXKey)
      {
        // Precondition: CreateMvBlock sets m_mappedItems before the lookup that leads here.
        if (m_mappedItems == null)
        {
          throw new ApplicationException("Mapped items not set");
        }
        OpMvBlockToMapItemsQUALENIXKey realKey = key as OpMvBlockToMapItemsQUALENIXKey;

        IList<FwMappedGeometry> mappedItems = m_mappedItems;

        IList<FwGeometry> fwGeomsList = new List<FwGeometry>();

        foreach (FwMappedGeometry item in mappedItems)
        {
          fwGeomsList.Add(item as FwGeometry);
        }

        // All mapped items go into one block definition.
        blockDefId = OpGeometryFactory.GetInstance().CreateBlockDefFromFwGeometries(fwGeomsList);
      }
      else if (key is OpMvBlockToMapItemsATFKey)
      {
        // The key's contents are not used; the definition comes from m_atfNode's body.
        blockDefId = OpGeometryFactory.GetInstance().CreateBlockDefFromAtfBody(m_atfNode.Id, Matrix3d.Identity);
        if (blockDefId.IsNull)
        {
          throw new ApplicationException(string.Format("OpMVBlockImporter cannot create representation[{0}]", m_atfNode.Id));
        }
      }
      else
      {
        // Any other key type is rejected with an FwException.
        String strMessage = String.Format("Invalid IKey: {0}", key.ToString());
        throw new FwException(strMessage);
      }

      // Create empty MVBlockDef
      ObjectId mvblockdefID = OpMVBlockHelper.CreateEmptyMVBlockDef(adb, this.GetCounterName(this.m_counterType));
      OpMVBlockHelper.AddBlockDefToMVBlockDef(adb, mvblockdefID, blockDefId);

      OpMvBlockCacheImport cachedImport = new OpMvBlockCacheImport(key, mvblockdefID);
      return cachedImport;
    }
    #endregion
  }
}
