/*
 * Maps layers between IFC data and the working drawing in both directions, and caches the results
 * in one shared instance. Export goes through GetFwLayer, which hands out one framework layer per
 * AutoCAD layer id. Import goes through the public GetAcadLayer overloads. They pull a step id,
 * name, on and frozen flags and colour out of a framework layer or a cache node, then pass them to
 * one private lookup. That lookup tries, in order, the step-id cache, the name-and-colour cache,
 * an existing database layer and finally a newly created one. Layer creation is left to the
 * ILayerFactoryAdapter passed in, and the caches live until Initialize or Cleanup empties them.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpLayerController: ICleanable, IInitializable, IRegistable
    {
        /// <summary>
        /// Created when the class is first used; the private constructor runs Initialize, so all
        /// three caches start empty.
        /// </summary>
        private static OpLayerController m_instance = new OpLayerController();
        public static OpLayerController GetInstance()
        {
            return OpLayerController.m_instance;
        }

        /// <summary>
        /// Export cache from AutoCAD layer id to the framework layer made for it; null layers are
        /// never stored.
        /// </summary>
        private IDictionary<ObjectId, FwLayer> m_exportLayers = new Dictionary<ObjectId, FwLayer>();
        /// <summary>
        /// Import cache keyed by the step id (IFC line number) of the source layer entity.
        /// </summary>
        private IDictionary<ulong, ObjectId> m_importLayers = new Dictionary<ulong, ObjectId>();
        /// <summary>
        /// Second-level import cache keyed by name and colour, so different IFC layers with the
        /// same name and colour share one AutoCAD layer. Keys hold the name as received, before it
        /// is made valid.
        /// </summary>
        private IDictionary<OpLayerFingerPrint, ObjectId> m_fingerPrint2ImportedLayers = new Dictionary<OpLayerFingerPrint, ObjectId>();

        private OpLayerController()
        {
            Initialize();
        }
        
        public FwLayer GetFwLayer(ObjectId layerId, ILayerFactoryAdapter adaptor, bool forceToCreate)
        {
            FwLayer exit_value;
            // With forceToCreate false a cached layer is returned; with true a new FwLayer is
            // always built.
            if(!forceToCreate
                    && m_exportLayers.TryGetValue(layerId, out exit_value))
            {
                return exit_value;
            }
            exit_value = this.CreateFwLayer(adaptor);
            // The first layer cached for an id stays: a forced creation returns its new layer but
            // leaves the entry unchanged.
            if(null != exit_value
                    && !m_exportLayers.TryGetValue(layerId, out FwLayer _exit_value))
            {
                m_exportLayers.Add(layerId, exit_value);
            }
            return exit_value;
        }

        public FwLayer GetFwLayer(ObjectId styleId, ILayerFactoryAdapter adaptor)
        {
            return GetFwLayer(styleId, adaptor, false);
        }

        private ObjectId GetAcadLayer(ulong layerStepId, string layerName, bool layerIsOn, bool layerIsFrozen, Color layerColor, ILayerFactoryAdapter adaptor)
        {
            // layerStepId is unsigned, so this only catches 0, which the cache-node overload
            // passes when no layer node exists. The standard layer returned here goes into neither
            // cache.
            if (0 >= layerStepId)
            {
                return adaptor.CreateStandardAcadLayer();
            }

            ObjectId objectId = ObjectId.Null;

            //fist shot
            if (m_importLayers.TryGetValue(layerStepId, out objectId))
            {
                return objectId;
            }

            //second shot, look for identical stype
            OpLayerFingerPrint layerFingerPrint = new OpLayerFingerPrint(layerName, layerColor);


            // On a fingerprint miss the name is made valid and OpValidator checks the database. An
            // existing layer is reused; otherwise a layer is created under the name it returns
            // through sNewName.
            if (false == m_fingerPrint2ImportedLayers.TryGetValue(layerFingerPrint, out objectId))
            {
                string sValidName = OpACANameHelper.GetInstance().convertToACAvalidString(this.GetType(), layerFingerPrint.Name);
                OpLayerFingerPrint fixedLayerFingerPrint = new OpLayerFingerPrint(sValidName, layerFingerPrint.Color);

                string sNewName;
                ObjectId existingLayerId = OpValidator.GetInstance().ExistInDatabase(fixedLayerFingerPrint, out sNewName);
                if (!existingLayerId.IsNull)
                {
                    objectId = existingLayerId;
                }
                else
                {
                    objectId = adaptor.CreateAcadLayer(sNewName, layerIsOn, layerIsFrozen, layerColor);
                }
                if (!m_fingerPrint2ImportedLayers.ContainsKey(layerFingerPrint))
                {
                    m_fingerPrint2ImportedLayers.Add(layerFingerPrint, objectId);
                }
            }
            if (!m_importLayers.ContainsKey(layerStepId))
            {
                m_importLayers.Add(layerStepId, objectId);
            }

            // Also runs on fingerprint hits, so several IFC layers mapped to one AutoCAD layer
            // merge their visibility.
            UpdateLayerProperties(objectId, layerIsOn, layerIsFrozen);

            return objectId;
        }

        public ObjectId GetAcadLayer(FwLayer fwLayer, ILayerFactoryAdapter adaptor)
        {
            ObjectId objectId = ObjectId.Null;

            // ATF-based adaptors only get a logged warning; the call still goes ahead.
            if(adaptor is OpProductBase customizedAdaptor && customizedAdaptor.UseATF)
            {
                AecAtfLogger.LogWarning("\t QUALENIX version of GetAcadLayer method should not be called in ATF workflow calling. " + OpAtfUtils.ObjectAsString(customizedAdaptor.FwObject)); 
            }

            if (null == fwLayer)
            {
                return adaptor.CreateStandardAcadLayer();
            }

            return this.GetAcadLayer(fwLayer.GetOdIfcLineNumber(),
                                     fwLayer.Name,
                                     fwLayer.IsOn,
                                     fwLayer.IsFrozen,
                                     OpUtils.FwColor2AcColor(fwLayer.Color), 
                                     adaptor);
        }

        public ObjectId GetAcadLayer(AecIfcCacheNode aecIfcCacheNode, ILayerFactoryAdapter adaptor)
        {
            ulong stepId = 0;
            string name = "";
            bool isOn = false;
            bool isFrozen = false;
            Color color = null;

            // With no layer node, stepId stays 0 and the private overload returns the standard
            // layer.
            AecIfcCacheNode layerNode = AecIfcCacheUtils.GetLayerNode(aecIfcCacheNode);
            if(null != layerNode)
            {
                stepId = layerNode.StepId;
		        name = layerNode.Name;
                // The flags are read from the passed node, not from layerNode; a missing attribute
                // means on and not frozen.
                isOn = (bool)((aecIfcCacheNode.GetAttribute("layeron")?.Value)??(true));
                isFrozen = (bool)((aecIfcCacheNode.GetAttribute("layerfrozen")?.Value)??(false));

                AecIfcRenderStyleData renderData = layerNode.GetRenderStyleData();
                color = OpUtils.FwColor2AcColor(renderData?.CurveStyleColor);
            }

            return this.GetAcadLayer(stepId, name, isOn, isFrozen, color, adaptor);
        }

        private void UpdateLayerProperties(ObjectId layerId, bool isOn, bool isFrozen)
        {
            if(layerId.IsNull)
            {
                return;
            }

            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction trans = tm.StartTransaction())
            {
                LayerTableRecord rec = tm.GetObject(layerId, OpenMode.ForWrite) as LayerTableRecord;
                if (null != rec)
                {
                    // Merges rather than overwrites: the layer stays off only if it was off and
                    // isOn is false, and it is frozen if either side was frozen. For example, an
                    // off layer met again with isOn true ends up on.
                    rec.IsOff = rec.IsOff && !isOn;
                    try
                    {
                        rec.IsFrozen = rec.IsFrozen || isFrozen;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        // AutoCAD refuses to freeze layer 0. Only that error is ignored, so the
                        // commit below still runs; any other status is rethrown.
                        if(e.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.LayerZeroCanNotBeFrozen)
                        {
                            throw;
                        }
                    }                 
                }
                trans.Commit();
            }
        }

        private FwLayer CreateFwLayer(ILayerFactoryAdapter adapter)
        {
            return adapter.CreateFwLayer();
        }

        private ObjectId CreateAcadLayer(ILayerFactoryAdapter adapter, FwLayer layer)
        {
            return adapter.CreateAcadLayer(layer);
        }

        private void CreateStandardAcadLayer(ILayerFactoryAdapter adapter)
        {
            try
            {
                adapter.CreateStandardAcadLayer();
            }
            catch (System.Exception e)
            {
                AppLogger.LogException(e);
            }
        }
        #region IInitializable
        public void Initialize()
        {
            m_exportLayers.Clear();
            m_importLayers.Clear();
            m_fingerPrint2ImportedLayers.Clear();
        }
        #endregion

        #region ICleanable
        public void Cleanup()
        {
            m_exportLayers.Clear();
            m_importLayers.Clear();
            m_fingerPrint2ImportedLayers.Clear();
        }
        #endregion
        #region IRegistable
        public void RegisterMe()
        {
            // Registers with OpCleanupController through both RegisterIntialize and
            // RegisterStorey.
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
        #endregion
    }
}
