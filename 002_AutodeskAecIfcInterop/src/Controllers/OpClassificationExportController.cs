/*
 * Exports classification references for IFC objects and caches them, so each distinct
 * classification key produces one IfcClassificationReference and each framework object is mapped
 * only once. ExportClassifications calls GetClassificationKeyList, which opens the drawing object
 * in a transaction, collects its AEC classifications and parses each definition's standard text
 * note with ExtractNotes. GetExportedClassifcationRefs then turns those keys into IFC line
 * numbers, reusing entries in m_MapClassificationRef; GetExportedClassifcationRef does the same
 * for a single key. Both maps are state shared through the singleton, and Clear empties them,
 * which happens on Initialize and Cleanup after RegisterMe has handed the instance to
 * OpCleanupController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.Utils;
using Autodesk.Aec.DatabaseServices;
using Entity = Autodesk.Aec.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    class OpClassificationExportController : ICleanable, IInitializable, IRegistable
    {
        /// <summary>
        /// Eagerly created singleton. Instance field initializers run before the constructor body,
        /// so both maps already exist when the constructor calls Initialize.
        /// </summary>
        private static OpClassificationExportController m_instance = new OpClassificationExportController();
        /// <summary>
        /// Classification definitions with this name, compared ignoring case, are skipped when keys
        /// are collected.
        /// </summary>
        private static readonly string IFCTYPECLASSIFICATION_NAME = "IfcMEPTypeClassification";

        public static OpClassificationExportController GetInstance()
        {
            return m_instance;
        }

        // key : IFC Object Reference
        // value : list of FwClassificationReference
        public IDictionary<ulong, IList<ulong>> MapObjWithClassification = new Dictionary<ulong, IList<ulong>>();

        // key : classification + classification_reference
        // value : IfcClassificationReference
        private IDictionary<OpKeyClassificationExport, ulong> m_MapClassificationRef = new Dictionary<OpKeyClassificationExport, ulong>();

        /// <summary>
        /// Private so that GetInstance is the only access path; Initialize only clears the two
        /// freshly created maps.
        /// </summary>
        private OpClassificationExportController()
        {
            Initialize();
        }

        public void ExportClassifications(ObjectId objId, FwObjectBase fwObj)
        {
            if (fwObj == null)
                return;

            // The framework object's IFC line number is the map key. A second call for the same
            // framework object returns at once, even if a different objId is passed.
            ulong fwObject = fwObj.GetOdIfcLineNumber();
            // check if exist already
            if (MapObjWithClassification.ContainsKey(fwObject))
                return;

            IList<OpKeyClassificationExport> listKeyExort = this.GetClassificationKeyList(objId);
            // When there are no usable classifications, no entry is recorded, so a later call for
            // the same object reads the database again.
            if (listKeyExort == null || listKeyExort.Count() <= 0)
                return;
            // The list is known to be non-empty here, so the helper returns a list, one line
            // number per key in the same order.
            IList<ulong> listOfClassificationRef = GetExportedClassifcationRefs(listKeyExort);
            MapObjWithClassification.Add(fwObject, listOfClassificationRef);
        }

        /// <summary>
        /// Builds the line number list in key order. Keys already in m_MapClassificationRef reuse
        /// their generated entity, and new keys are generated once and cached. Duplicate keys in
        /// listKey give duplicate line numbers.
        /// </summary>
        private IList<ulong> GetExportedClassifcationRefs(IList<OpKeyClassificationExport> listKey)
        {
            // An empty input gives null rather than an empty list; ExportClassifications checks
            // the count before calling.
            if (listKey.Count() <= 0)
                return null;

            IList<ulong> listOfClassificationRef = new List<ulong>();
            foreach (OpKeyClassificationExport key in listKey)
            {
                ulong classificationRef = 0ul;
                // Whether this is a cache hit depends on how OpKeyClassificationExport compares
                // keys.
                if (m_MapClassificationRef.ContainsKey(key))
                {
                    classificationRef = m_MapClassificationRef[key];
                }
                else
                {
                    string sClassificationSource = key.ClassificationSource;
                    string sClassificationEdititon = key.ClassificationEdition;
                    string sClassificationName = key.ClassificationDef;
                    string sClassificationDesc = key.ClassificationDesc;         // IfcClassification.ReferenceTokens can not be NULL

                    // The description goes to the reference constructor. The definition name
                    // becomes the classification's name, and ClassificationItem becomes the
                    // reference's Identification.
                    FwClassificationReference clsRef = new FwClassificationReference(sClassificationDesc);
                    clsRef.Classification = new FwClassification(ref sClassificationSource, ref sClassificationEdititon, ref sClassificationName);
                    clsRef.Identification = key.ClassificationItem;
                    clsRef.Location = key.ClassificationLocation;

                    // The line number is read only after Generate, so the cached value refers to
                    // the generated entity.
                    clsRef.Generate();
                    classificationRef = clsRef.GetOdIfcLineNumber();
                    // Cached so that later objects carrying the same key point at the same
                    // IfcClassificationReference instead of creating another one.
                    m_MapClassificationRef.Add(key, classificationRef);
                }
                listOfClassificationRef.Add(classificationRef);
            }
            return listOfClassificationRef;
        }

        // called by instance object e.g. IfcPropertySetInstance (with Name, Identifier) 
        public ulong GetExportedClassifcationRef(OpKeyClassificationExport key)
        {
            // Same lookup-or-generate logic as the loop in GetExportedClassifcationRefs, but for
            // one key, and it shares the same cache. Mixing both paths therefore never produces
            // two references for one key.
            ulong classificationRef = 0ul;
            if (m_MapClassificationRef.ContainsKey(key))
            {
                classificationRef = m_MapClassificationRef[key];
            }
            else
            {
                string sClassificationSource = key.ClassificationSource;
                string sClassificationEdititon = key.ClassificationEdition;
                string sClassificationName = key.ClassificationDef;
                string sClassificationDesc = key.ClassificationDesc;         // IfcClassification.ReferenceTokens can not be NULL

                FwClassificationReference clsRef = new FwClassificationReference(sClassificationDesc);
                clsRef.Classification = new FwClassification(ref sClassificationSource, ref sClassificationEdititon, ref sClassificationName);
                clsRef.Identification = key.ClassificationItem;
                clsRef.Location = key.ClassificationLocation;

                clsRef.Generate();
                classificationRef = clsRef.GetOdIfcLineNumber();
                m_MapClassificationRef.Add(key, classificationRef);
            }
            return classificationRef;
        }

        /// <summary>
        /// Returns null for an invalid id, otherwise a list that may be empty. An object that is
        /// neither an AEC Entity nor a DictionaryRecord keeps the empty default collection and
        /// yields no keys.
        /// </summary>
        private IList<OpKeyClassificationExport> GetClassificationKeyList(ObjectId objId)
        {
            if (!OpUtils.IsValidObjectId(objId))
                return null;

            IList<OpKeyClassificationExport> listKeyClassificationExport = new List<OpKeyClassificationExport>();
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;

            // Everything is opened ForRead inside this transaction and the transaction is
            // committed at the end; nothing is modified.
            using (Transaction tr = tm.StartTransaction()) // start the transaction                      
            {
                DBObject dbo = tm.GetObject(objId, OpenMode.ForRead);
                ClassificationCollection classCol = new ClassificationCollection();

                if (dbo is Entity)
                {
                    Entity ent = dbo as Entity;
                    classCol = ent.Classifications;
                }
                else if (dbo is DictionaryRecord)
                {
                    DictionaryRecord dict = dbo as DictionaryRecord;
                    classCol = dict.Classifications;
                }

                if (classCol.Count > 0)
                {
                    foreach (ObjectId classificationExtnObjId in classCol)
                    {
                        // Classification (ClassificationReference)
                        Classification classification = tm.GetObject(classificationExtnObjId, OpenMode.ForRead) as Classification;
                        // Classification.Name
                        string clName = classification.Name;
                        // Classifications whose name is one of the predefined ClassificationNames
                        // values are skipped, so they produce no key.
                        if (OpIfcObjectClassification.ClassificationNames.ContainsValue(clName)) // Esp for handling pset export - IfcClassification should not get exported for predefined names
                            continue;

                        // ClassificationReference.Owning System -> ClassificationDefinition (ClassificationSource)
                        ObjectId owningSystemObjId = classification.OwningSystemId;
                        // Classification.OwningSystemId
                        ClassificationDefinition definition = tm.GetObject(owningSystemObjId, OpenMode.ForRead) as ClassificationDefinition;
                        // ClassificationDefinition.Name
                        if (string.Compare(definition.Name, IFCTYPECLASSIFICATION_NAME, StringComparison.OrdinalIgnoreCase) == 0)
                            continue;

                        // Only classifications that pass both name filters reach this point and
                        // become keys.
                        string definitionName = definition.Name;
                        string classificationDesc = classification.Description;

                        string classificationNotes = string.Empty;
                        
                        // GetStandardNote can throw when the definition has no text note.
                        // classificationNotes then stays empty, and ExtractNotes falls back to
                        // "Not Defined" for source and edition and to empty for location.
                        try
                        {
                            classificationNotes = TextNote.GetStandardNote(definition);
                        }
                        catch (Exception ex)
                        {
                            string strException = ex.ToString();
                            // Not all classifications have a text note defined
                        }
                        string sClsSrc;
                        string sClsEdit;
                        string sClsLocation;
                        ExtractNotes(classificationNotes, out sClsSrc, out sClsEdit, out sClsLocation);

                        // The key carries the definition name and classification name, plus the
                        // description and the parsed note fields used later to build the IFC
                        // entities.
                        OpKeyClassificationExport key = new OpKeyClassificationExport(definitionName, clName);
                        key.ClassificationDesc = classificationDesc;
                        key.ClassificationSource = sClsSrc;
                        key.ClassificationEdition = sClsEdit;
                        key.ClassificationLocation = sClsLocation;
                        listKeyClassificationExport.Add(key);
                    }
                }
                tr.Commit();
            }
            return listKeyClassificationExport;
        }

        /// <summary>
        /// Parses "source:", "edition:" and "location:" lines, matching the prefix
        /// case-insensitively, with the first occurrence winning. Example: "Source: ABC\r\nedition:
        /// 2\r\nSOURCE: XYZ" gives source "ABC", edition "2" and location "". Only source and
        /// edition receive the "Not Defined" default.
        /// </summary>
        public void ExtractNotes(string sClassificationNotes, out string sSource, out string sEdition, out string sLocation)
        {
            sSource = string.Empty;
            sEdition = string.Empty;
            sLocation = string.Empty;

            // Splitting only on '\n' still works for CRLF text because each line is trimmed, which
            // removes the trailing '\r'.
            string[] notesListArray = sClassificationNotes.Split(new char[] { '\n' });
            int nCount = notesListArray.Length;

            foreach(string notes in notesListArray)
            {
                string line = notes.Trim();
                string keySource = "source:";
                string keyEdition = "edition:";
                string keyLocation = "location:";

                if (line.StartsWith(keySource, StringComparison.OrdinalIgnoreCase))
                {
                    // The check on an empty value keeps the first matching line; later duplicates
                    // are ignored.
                    if (sSource == string.Empty)
                    {
                        sSource = line.Substring(keySource.Length);
                        sSource = sSource.Trim();
                    }
                }
                else if (line.StartsWith(keyEdition, StringComparison.OrdinalIgnoreCase))
                {
                    if (sEdition == string.Empty)
                    {
                        sEdition = line.Substring(keyEdition.Length);
                        sEdition = sEdition.Trim();
                    }
                }
                else if (line.StartsWith(keyLocation, StringComparison.OrdinalIgnoreCase) &&
                         sLocation == string.Empty)
                {
                    sLocation = line.Substring(keyLocation.Length);
                    sLocation = sLocation.Trim();
                }
            }
            //Default Value in case of ClassificationSource and ClassificationEdition is not set in IfcClassification
            if (sSource == string.Empty)
            {
                // Source and edition always end up non-empty, whereas location can stay empty.
                sSource = "Not Defined";
            }
            if (sEdition == string.Empty)
            {
                sEdition = "Not Defined";
            }
        }

        /// <summary>
        /// Resets both caches, so line numbers from a previous export are not reused.
        /// </summary>
        public void Clear()
        {
            m_MapClassificationRef.Clear();
            MapObjWithClassification.Clear();
        }

        public void Initialize()
        {
            this.Clear();
        }

        public void Cleanup()
        {
            this.Clear();
        }

        public void RegisterMe()
        {
            // Registers the instance twice; because Initialize and Cleanup both just call Clear,
            // either callback resets the cached state.
            OpCleanupController.GetInstance().RegisterOverall(this);
            OpCleanupController.GetInstance().RegisterIntialize(this);
        }
    }
}
