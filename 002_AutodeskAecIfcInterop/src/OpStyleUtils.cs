/*
 * Picks names for styles created while importing IFC data into the working drawing database, and
 * finds existing styles to reuse. An instance map, emptied on initialize and on cleanup, remembers
 * the last unique name chosen for each style dictionary and IFC style name. The static helpers
 * each open a transaction and look in the named-objects dictionary for the style dictionary stored
 * under a given key. They then either return an existing style's id or append increments through
 * OpUtils.GetIncrementedName until the name is free. OpValidator's UseFirstStyle flag chooses
 * between reusing a same-named style and comparing fingerprints before reuse or renaming.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Arch.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// Singleton reached through GetInstance, so every static helper shares the one name map.
    /// </summary>
    internal class OpStyleUtils : IRegistable, IInitializable, ICleanable
    {
        // Maps a dictionary key combined with an ifc style name to the last unique style name used for it.
        private IDictionary<string, string> m_styleStepIdToLastUsedName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Created when the type is first used; the private constructor calls Initialize, so the
        /// map starts empty.
        /// </summary>
        private static OpStyleUtils m_instance = new OpStyleUtils();

        /// Constructor
        private OpStyleUtils()
        {
            Initialize();
        }

        public static OpStyleUtils GetInstance()
        {
            return m_instance;
        }

        public void RegisterMe()
        {
            // Registers under both the initialize and the storey phases; the cleanup controller
            // decides when Initialize or Cleanup runs.
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }

        public void Initialize()
        {
            m_styleStepIdToLastUsedName.Clear();
        }

        public void Cleanup()
        {
            m_styleStepIdToLastUsedName.Clear();
        }

        /// <summary>
        /// Builds the key as dictionary key, underscore, IFC name, so "Walls" and "Brick" give
        /// "Walls_Brick". The first lookup stores the IFC name itself as the last used value and
        /// returns it. Later lookups return whatever StoreNewUniqueStyleName last wrote. The map
        /// ignores case, so "brick" shares the entry for "Brick".
        /// </summary>
        private string GetLastUniqueStyleName(string ifcStyleName, string acaDictionaryKey)
        {
            string key = acaDictionaryKey + "_" + ifcStyleName;
            string lastUsedName;
            if (m_styleStepIdToLastUsedName.TryGetValue(key, out lastUsedName))
                return lastUsedName;
            m_styleStepIdToLastUsedName.Add(key, ifcStyleName);
            return ifcStyleName;
        }

        /// <summary>
        /// The indexer adds the key if it is missing and otherwise overwrites the earlier name, so
        /// the newest unique name always wins.
        /// </summary>
        private void StoreNewUniqueStyleName(string ifcStyleName, string acaDictionaryKey, string newUniqueStyleName)
        {
            string key = acaDictionaryKey + "_" + ifcStyleName;
            m_styleStepIdToLastUsedName[key] = newUniqueStyleName;
        }

        /// <summary>
        /// Returns an empty string for a null node or an empty dictionary key. A node with no
        /// style, or an unnamed one, is keyed under AEC_IFC_STR.STANDARDSTYLENAME.
        /// </summary>
        internal static string GetLastUniqueStyleName(AecIfcCacheNode atfCacheNode, string acaDictionaryKey)
        {
            if (atfCacheNode == null || String.IsNullOrEmpty(acaDictionaryKey))
                return String.Empty;

            string ifcStyleName = (atfCacheNode.Style != null && !String.IsNullOrEmpty(atfCacheNode.Style.Name))
                ? atfCacheNode.Style.Name
                : AEC_IFC_STR.STANDARDSTYLENAME;
            return GetInstance().GetLastUniqueStyleName(ifcStyleName, acaDictionaryKey);
        }

        /// <summary>
        /// Ignores the call when any input is null or empty. It uses the same fallback name as the
        /// getter, so both build the same map key.
        /// </summary>
        internal static void StoreNewUniqueStyleName(AecIfcCacheNode atfCacheNode, string acaDictionaryKey, string newUniqueStyleName)
        {
            if (atfCacheNode == null || String.IsNullOrEmpty(acaDictionaryKey) || String.IsNullOrEmpty(newUniqueStyleName))
                return;

            string ifcStyleName = (atfCacheNode.Style != null && !String.IsNullOrEmpty(atfCacheNode.Style.Name))
                ? atfCacheNode.Style.Name
                : AEC_IFC_STR.STANDARDSTYLENAME;
            GetInstance().StoreNewUniqueStyleName(ifcStyleName, acaDictionaryKey, newUniqueStyleName);
        }

        /// <summary>
        /// Read-only lookup that returns the id stored under styleName, or ObjectId.Null when the
        /// style dictionary or the entry is absent. The transaction is committed even though
        /// nothing is written.
        /// </summary>
        internal static ObjectId GetStyleFromDictionaryIfExists(string styleName, string dictionaryKeyToCheck)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId existingStyleId = ObjectId.Null;

            using (Transaction tr = tm.StartTransaction())
            {
                var namedObjectsDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (namedObjectsDict.Contains(dictionaryKeyToCheck))
                {
                    var styleDictionaryMap = tm.GetObject(namedObjectsDict.GetAt(dictionaryKeyToCheck), OpenMode.ForRead) as DBDictionary;
                    if (styleDictionaryMap.Count == 0)
                    {
                        ObjectId standardId = DictionaryWallStyle.GetStandardStyle(db);

                    }
                    if (styleDictionaryMap.Contains(styleName))
                    {
                        existingStyleId = styleDictionaryMap.GetAt(styleName);
                    }
                }
                tr.Commit();
            }
            return existingStyleId;
        }
        

        /// <summary>
        /// A null or empty styleName falls back to stdStyleName; any other name is first made valid
        /// through OpACANameHelper. When the style dictionary does not exist, that name is returned
        /// unchanged.
        /// </summary>
        internal static string GetUniqueIncrementedStyleName(string styleName, string dictionaryKeyToCheck, string stdStyleName, Type type)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            string styleNameToCheck = string.Empty;
            if (string.IsNullOrEmpty(styleName))
            {
                styleNameToCheck = stdStyleName;
            }
            else
                styleNameToCheck = OpACANameHelper.GetInstance().convertToACAvalidString(type, styleName);


            using (Transaction tr = tm.StartTransaction())
            {
                var namedObjectsDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (namedObjectsDict.Contains(dictionaryKeyToCheck))
                {
                    var styleDictionaryMap = tm.GetObject(namedObjectsDict.GetAt(dictionaryKeyToCheck), OpenMode.ForRead) as DBDictionary;
                    // The name is only changed if it is taken. The loop then keeps incrementing
                    // until the dictionary has no entry with the result, so the returned name is
                    // free at the time of the check.
                    if (styleDictionaryMap.Contains(styleNameToCheck))
                    {
                        do
                        {
                            styleNameToCheck = OpUtils.GetIncrementedName(styleNameToCheck);
                        } while (styleDictionaryMap.Contains(styleNameToCheck));
                    }
                }
                tr.Commit();
            }

            return styleNameToCheck;
        }
        /// <summary>
        /// Same search as the overload above, but an empty styleName advances the counter before
        /// reading its name. Each such call uses up one counter value even if the name later gets
        /// incremented.
        /// </summary>
        internal static string GetUniqueIncrementedStyleName(string styleName, string dictionaryKeyToCheck, kCounterType counterType,Type type)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            string styleNameToCheck = string.Empty;
            if (string.IsNullOrEmpty(styleName))
            {
                OpStaticCounters.Increment(counterType);
                styleNameToCheck = OpStaticCounters.GetIncrementedName(counterType);
            }
            else
                styleNameToCheck = OpACANameHelper.GetInstance().convertToACAvalidString(type, styleName);


            using (Transaction tr = tm.StartTransaction())
            {
                var namedObjectsDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (namedObjectsDict.Contains(dictionaryKeyToCheck))
                {
                    var styleDictionaryMap = tm.GetObject(namedObjectsDict.GetAt(dictionaryKeyToCheck), OpenMode.ForRead) as DBDictionary;
                    if (styleDictionaryMap.Contains(styleNameToCheck))
                    {
                        do
                        {
                            styleNameToCheck = OpUtils.GetIncrementedName(styleNameToCheck);
                        } while (styleDictionaryMap.Contains(styleNameToCheck));
                    }
                }
                tr.Commit();
            }
            
            return styleNameToCheck;
        }

        /// <summary>
        /// Returns the found style id, the name to use and oldStyleName. With UseFirstStyle set, it
        /// only looks up the candidate name, so the id is the same-named style or ObjectId.Null and
        /// oldStyleName stays empty. Unlike the counter overload above, an empty styleName reads
        /// the counter's name without advancing it. When the style dictionary is absent, the id is
        /// ObjectId.Null, the name is unchanged and oldStyleName is empty.
        /// </summary>
        internal static (ObjectId existingStyleId, string styleNameToCheck, string oldStyleName) GetSimilarStyleOrUniqueStyleName(string styleName, ulong syleStepId, string dictionaryKey, kCounterType counterType, IStyleFingerprintAdapter adaptor)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId existingStyleId = ObjectId.Null;
            string styleNameToCheck = string.Empty;
            string oldStyleName = string.Empty;
            if (!string.IsNullOrEmpty(styleName))
            {
                styleNameToCheck = OpACANameHelper.GetInstance().convertToACAvalidString(adaptor.GetType(), styleName);
            }
            else
            {
                styleNameToCheck = OpStaticCounters.GetIncrementedName(counterType);
            }

            if (OpValidator.GetInstance().UseFirstStyle)
                existingStyleId = GetStyleFromDictionaryIfExists(styleNameToCheck, dictionaryKey);
            else
            {

                using (Transaction tr = tm.StartTransaction())
                {
                    var namedObjectsDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                    if (namedObjectsDict.Contains(dictionaryKey))
                    {
                        var styleDictionaryMap = tm.GetObject(namedObjectsDict.GetAt(dictionaryKey), OpenMode.ForRead) as DBDictionary;
                        if (!string.IsNullOrEmpty(oldStyleName))
                        {
                            if (styleDictionaryMap.Contains(oldStyleName))
                            {
                                OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(styleDictionaryMap.GetAt(oldStyleName),adaptor);
                            }
                        }
                            
                        // A style already holds the candidate name. Its fingerprint is refreshed
                        // from the stored style, and a fingerprint is built for the IFC step id. A
                        // match is then searched among styles of the same runtime class.
                        if (styleDictionaryMap.Contains(styleNameToCheck))
                        {
                            DBObject styleObj = tm.GetObject(styleDictionaryMap.GetAt(styleNameToCheck), OpenMode.ForRead);
                                OpFingerprintStyleController.GetInstance().UpdateFingerPrintFromADTStyle(styleDictionaryMap.GetAt(styleNameToCheck), adaptor);
                                OpStyleFingerprintBase styleFingerPrintBase = OpFingerprintStyleController.GetInstance().GenerateStyleFingerPrintATF(dictionaryKey, syleStepId, adaptor);
                                if (styleFingerPrintBase != null)
                                {
                                    existingStyleId = OpFingerprintStyleController.GetInstance().MatchingFingerPrintStyle(styleFingerPrintBase, styleObj.GetRXClass().Name);
                                    // No matching style: the name is incremented until free and
                                    // also returned as oldStyleName. A match returns its id with
                                    // the original name and an empty oldStyleName. If no
                                    // fingerprint is built, the id stays null, the name is
                                    // unchanged and oldStyleName is empty.
                                    if (!OpUtils.IsValidObjectId(existingStyleId))
                                    {
                                        do
                                        {
                                            styleNameToCheck = OpUtils.GetIncrementedName(styleNameToCheck);
                                        } while (styleDictionaryMap.Contains(styleNameToCheck));
                                        oldStyleName = styleNameToCheck;
                                    }
                                    else
                                        oldStyleName = string.Empty;
                                }
                                
                        }
                        else
                        {
                            // The name is free, so it is returned both as the name to use and as
                            // oldStyleName, with a null id.
                            oldStyleName = styleNameToCheck;
                        }
                            
                    }
                    tr.Commit();
                }
            }
                
            return (existingStyleId, styleNameToCheck, oldStyleName);
        }

        /// <summary>
        /// Name search without fingerprints. An empty styleName uses stdStyleName; otherwise the
        /// name is made valid first.
        /// </summary>
        internal static (ObjectId existingStyleId, string styleNameToCheck) GetSimilarStyleOrUniqueStyleName(string styleName, string dictionaryKey, string stdStyleName, Type type)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            ObjectId existingStyleId = ObjectId.Null;
            string styleNameToCheck = string.Empty;
            if (string.IsNullOrEmpty(styleName))
            {
                styleNameToCheck = stdStyleName;
            }
            else
                styleNameToCheck = OpACANameHelper.GetInstance().convertToACAvalidString(type, styleName);


            using (Transaction tr = tm.StartTransaction())
            {
                var namedObjectsDict = tm.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (namedObjectsDict.Contains(dictionaryKey))
                {
                    var styleDictionaryMap = tm.GetObject(namedObjectsDict.GetAt(dictionaryKey), OpenMode.ForRead) as DBDictionary;
                    // When the name is taken, UseFirstStyle returns the existing id and keeps the
                    // name. Otherwise the name is incremented until free and the id stays
                    // ObjectId.Null. A free name, or an absent dictionary, gives a null id and the
                    // candidate name.
                    if (styleDictionaryMap.Contains(styleNameToCheck))
                    {
                        if (OpValidator.GetInstance().UseFirstStyle)
                        {
                            existingStyleId = styleDictionaryMap.GetAt(styleNameToCheck);

                        }
                        else
                        {
                            do
                            {
                                styleNameToCheck = OpUtils.GetIncrementedName(styleNameToCheck);
                            } while (styleDictionaryMap.Contains(styleNameToCheck));
                        }
                    }
                }
                tr.Commit();
            }

            return (existingStyleId, styleNameToCheck);
        }

    }
}
