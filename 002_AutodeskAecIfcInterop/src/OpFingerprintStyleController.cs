/*
 * Caches style fingerprints in a single shared instance so that styles read from an IFC model can
 * be matched to styles that already exist in the drawing. Two maps hold the cache, and each is
 * keyed first by a type-name string. One map goes from a step or line number to the fingerprint
 * generated for it. The other goes from a fingerprint to the ObjectId of a database style.
 * UpdateFingerPrintFromADTStyle fills the second map, and MatchingFingerPrintStyle reads it, so a
 * match needs the same key string on both sides and relies on the fingerprint's Equals and
 * GetHashCode. Cleanup and Initialize both empty the cache.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    public class OpFingerprintStyleController:ICleanable,IInitializable,IRegistable
    {
        /// <summary>
        /// Created when the type is first used; the constructor is private, so GetInstance is the
        /// only way to reach this object.
        /// </summary>
        static OpFingerprintStyleController m_instance = new OpFingerprintStyleController();
        /// <summary>
        /// The outer key is the RX class name of a database style. The inner dictionary uses the
        /// fingerprint itself as its key, so when two styles have equal fingerprints only the first
        /// one registered is kept.
        /// </summary>
        IDictionary<string, IDictionary<OpStyleFingerprintBase, ObjectId>> m_fingerprintOpList = new Dictionary<string, IDictionary<OpStyleFingerprintBase, ObjectId>>();
        /// <summary>
        /// The outer key is either a caller-supplied string or the .NET type name of a framework
        /// style. The inner key is the step ID or IFC line number of the source record.
        /// </summary>
        IDictionary<string, IDictionary<System.UInt64, OpStyleFingerprintBase>> m_fingerprintFwList = new Dictionary<string, IDictionary<System.UInt64, OpStyleFingerprintBase>>();

        OpFingerprintStyleController()
        {
        }

        public static OpFingerprintStyleController GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Returns null if the key is null or empty, if stepID is 0, or if the adaptor is null.
        /// Otherwise the adaptor is called only on the first request for a given key and stepID
        /// pair, and later calls return the cached fingerprint.
        /// </summary>
        public OpStyleFingerprintBase GenerateStyleFingerPrintATF(string dictionaryKey, UInt64 stepID, IStyleFingerprintAdapter adaptor)
        {
            if ((dictionaryKey == null) || (dictionaryKey.Length == 0) || (stepID == 0) || (adaptor == null))
                return null;
            if (!m_fingerprintFwList.TryGetValue(dictionaryKey, out IDictionary<System.UInt64, OpStyleFingerprintBase> innerFwDict))
            {
                innerFwDict = new Dictionary<System.UInt64, OpStyleFingerprintBase>();
                m_fingerprintFwList.Add(dictionaryKey, innerFwDict);
            }

            if (!innerFwDict.TryGetValue(stepID, out OpStyleFingerprintBase fp))
            {
                fp = adaptor.GenerateFingerPrintATF();
                innerFwDict.Add(stepID, fp);
            }
            return fp;
        }
        public OpStyleFingerprintBase GenerateStyleFingerPrint(FwStyleBase fwstyle, IStyleFingerprintAdapter adaptor)
        {
            if ((fwstyle == null) || (adaptor == null))
                return null;
            OpStyleFingerprintBase newFingerprint = null;
            // Uses the runtime type's full name as the key, so framework styles of different
            // classes never share an entry.
            string key = fwstyle.GetType().ToString();
            if (m_fingerprintFwList.ContainsKey(key))
            {
                UInt64 fwStyleID = fwstyle.GetOdIfcLineNumber();
                if (m_fingerprintFwList[key].ContainsKey(fwStyleID))
                {
                    newFingerprint = m_fingerprintFwList[key][fwStyleID];
                }
                else
                {
                    newFingerprint = adaptor.GenerateFingerPrint(fwstyle);
                }

            }
            else
            {
                m_fingerprintFwList.Add(key, new Dictionary<System.UInt64, OpStyleFingerprintBase>());
                newFingerprint = adaptor.GenerateFingerPrint(fwstyle);
                m_fingerprintFwList[key].Add(fwstyle.GetOdIfcLineNumber(), newFingerprint);
            }
            return newFingerprint;
        }

        /// <summary>
        /// Returns ObjectId.Null for a null fingerprint, an unknown key, or no equal fingerprint. A
        /// hit needs the key to be the RX class name under which UpdateFingerPrintFromADTStyle
        /// stored the style.
        /// </summary>
        public ObjectId MatchingFingerPrintStyle(OpStyleFingerprintBase fp, string key)
        {
            if (fp == null)
                return ObjectId.Null;
            ObjectId matchId = ObjectId.Null;
            bool hasKey = m_fingerprintOpList.ContainsKey(key);
            if (hasKey)
            {
                bool containsOpFingerPrint = m_fingerprintOpList[key].ContainsKey(fp);
                if(containsOpFingerPrint)
                {
                    return m_fingerprintOpList[key][fp];
                }
            }
            
            return matchId;
        }

        /// <summary>
        /// Does nothing for an invalid ObjectId, a null adaptor, an ObjectId already stored under
        /// its class, or a fingerprint equal to one already stored.
        /// </summary>
        public void UpdateFingerPrintFromADTStyle(ObjectId objid, IStyleFingerprintAdapter adaptor)
        {
            if (!OpUtils.IsValidObjectId(objid))
                return;
            if (adaptor == null)
                return;
            Database adtDb = objid.Database;
            TransactionManager tm = adtDb.TransactionManager;
            string objTypeKey;
            // The transaction is used only to read the RX class name, and it ends before the
            // adaptor is called.
            using (Transaction myT = tm.StartTransaction())
            {
                DBObject db = myT.GetObject(objid, OpenMode.ForRead);
                objTypeKey = db.GetRXClass().Name;
            }
            if (m_fingerprintOpList.ContainsKey(objTypeKey))
            {
                // Contains on Values is a linear scan over every style stored for this class.
                if (m_fingerprintOpList[objTypeKey].Values.Contains(objid))
                    return;
                OpStyleFingerprintBase newFP = adaptor.GenerateFingerPrint(objid);
                if (!m_fingerprintOpList[objTypeKey].ContainsKey(newFP))
                {
                    m_fingerprintOpList[objTypeKey].Add(newFP, objid);
                }
                else
                    return;
            }
            else
            {
                m_fingerprintOpList.Add(objTypeKey, new Dictionary<OpStyleFingerprintBase, ObjectId>());
                OpStyleFingerprintBase newFP = adaptor.GenerateFingerPrint(objid);
                m_fingerprintOpList[objTypeKey].Add(newFP, objid);
            }
        }


        /// <summary>
        /// Clears both maps, so fingerprints and matches from earlier work are dropped.
        /// </summary>
        public void Cleanup()
        {
            m_fingerprintOpList.Clear();
            m_fingerprintFwList.Clear();
        }

        public void Initialize()
        {
            m_fingerprintOpList.Clear();
            m_fingerprintFwList.Clear();
        }

        /// <summary>
        /// Registers this instance with the cleanup controller through both registration calls, and
        /// that controller decides when Initialize and Cleanup run.
        /// </summary>
        public void RegisterMe()
        {
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }
    }
}
