using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Interop.Controllers;


namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// An instance of the Cleanup controller. This interface controls all the cleanable interface calling.
    /// </summary>
    public class OpCleanupController
    {
        /// <summary>
        /// list of all the instance for the cleanup
        /// </summary>
        private IList<ICleanable> m_storeyCleanup = new List<ICleanable>();

        /// <summary>
        /// list of all the instance for the cleanup
        /// </summary>
        private IList<ICleanable> m_overallCleanup = new List<ICleanable>();

        /// <summary>
        /// singleton instance of the controller.
        /// </summary>
        private static OpCleanupController m_instance = new  OpCleanupController();

        /// <summary>
        /// list of all the instance for the Initialize interface.
        /// </summary>
        private IList<IInitializable> m_initializeList = new List<IInitializable>();         

        /// <summary>
        /// Private constructor.
        /// This is the singleton object for the controller.
        /// </summary>
        private OpCleanupController()
        {
        }

        /// <summary>
        /// Initialize all the data instance needed for the application.
        /// </summary>
        public void Initialize()
        {
            m_overallCleanup.Clear();
            m_storeyCleanup.Clear();
            m_initializeList.Clear();

            OpGuidGenerator.GetInstance().RegisterMe();
            OpStyleController.GetInstance().RegisterMe();
            OpGeometryFactory.GetInstance().RegisterMe();
            OpLayerController.GetInstance().RegisterMe();
            OpNameManager.GetInstance().RegisterMe();
            OpMemberShapeController.GetInstance().RegisterMe();
            OpDedicatedWindownAssemblyStyleController.GetInstance().RegisterMe();
            OpWallCleanupController.GetInstance().RegisterMe();   
            OpImportCacheServices.GetInstance().RegisterMe();
            OpExportCacheServices.GetInstance().RegisterMe();
            OpMaterialDefinitionController.GetInstance().RegisterMe();
            OpDictionaryNameManager.GetInstance().RegisterMe();
            OpObjectCount.GetInstance().RegisterMe();
            OpObjectConfigManager.GetInstance().RegisterMe();
            OpFingerprintStyleController.GetInstance().RegisterMe();
            OpPropertyNameController.GetInstance().RegisterMe();
            OpMapAcDbObjectIdToIfcLineNumber.GetInstance().RegisterMe();
            OpMapObjIfcLineNumberToSpaceObjId.GetInstance().RegisterMe();
            OpClassificationExportController.GetInstance().RegisterMe();
            OpResourceManager.GetInstance().RegisterMe();
            OpStyleUtils.GetInstance().RegisterMe();
        }

        /// <summary>
        /// singleton instance for the controller.
        /// </summary>
        /// <returns>returns the singleton instance of the controller</returns>
        public static OpCleanupController GetInstance()
        {

            return m_instance;
        }

        /// <summary>
        /// to register storey for automatically cleanup.
        /// </summary>
        /// <param name="con">the instance that needs to be cleaned</param>
        public void RegisterStorey(ICleanable con)
        {
            if (!m_storeyCleanup.Contains(con))
            {
                m_storeyCleanup.Add(con);
            }
        }

        /// <summary>
        /// to register overall cleanup.
        /// </summary>
        /// <param name="con">the instance that needs to be cleaned</param>
        public void RegisterOverall(ICleanable con)
        {
            if (!m_overallCleanup.Contains(con))
            {
                m_overallCleanup.Add(con);
            }
        }

        /// <summary>
        /// to register object for initialize method.
        /// </summary>
        /// <param name="con">instance of the object for initialize contract.</param>
        public void RegisterIntialize(IInitializable con)
        {
            if (!m_initializeList.Contains(con))
            {
                m_initializeList.Add(con);
            }
        }

        /// <summary>
        /// it will perform storey cleanup.
        /// </summary>
        public void StoreyCleanUp()
        {
            foreach (ICleanable con in m_storeyCleanup)
            {
                con.Cleanup();
            }
        }

        /// <summary>
        /// it will perform overall cleanup.
        /// </summary>
        public void OverallCleanUp()
        {
            foreach (ICleanable con in m_overallCleanup)
            {
                con.Cleanup();
            }
        }

        /// <summary>
        /// To initialize all the registered instance.
        /// </summary>
        public void InitializeAll()
        {
            foreach (IInitializable con in m_initializeList)
            {
                con.Initialize();
            }
        }
        
        /// <summary>
        /// To deregister all the instance.
        /// </summary>
        public void Dispose()
        {
            m_storeyCleanup.Clear();
            m_overallCleanup.Clear();
            m_initializeList.Clear();
        }
    }
}
