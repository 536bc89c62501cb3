using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
    internal class OpFingerprintPSetController
    {
        /// <summary>
        /// Private constructor because singleton controls which instance is to be returned,
        /// this class should not be instantiated by anybody other than the singleton
        /// </summary>
        private OpFingerprintPSetController()
        {
        }

        /// <summary>
        /// The singleton is not really necessary, just to enforce consistency on how to get
        /// the singleton instance, in this case shared quite nicely with GetInstance()
        /// </summary>
        public static OpFingerprintPSetController GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Accepts an IFC PSET builtinreference and creates a OpPSetFingerprint object
        /// </summary>
        public OpPSetFingerPrint CreateFingerPrint(String psetName, IList<FwProperty> propertyList = null)
        {
            return new OpPSetFingerPrint(psetName, propertyList);
        }

        /// <summary>
        /// Creates an AEC PSET fingerprint by taking an AEC PSET definition object id 
        /// </summary>
        public OpPSetFingerPrint CreateFingerPrint(ObjectId psetDefId)
        {
            return new OpPSetFingerPrint(psetDefId);
        }

        private static OpFingerprintPSetController m_instance = new OpFingerprintPSetController();
    }
}
