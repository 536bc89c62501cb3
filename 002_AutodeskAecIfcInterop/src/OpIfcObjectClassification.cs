/*
 * Links IFC classes to classifications of one classification definition, so that the
 * classification an AEC object carries picks the IFC class it is exported as. The name table is
 * built once from the enum. GetClassificationType compares the names of an object's
 * classifications with that table. Create finds or adds the matching classification in the working
 * drawing, and creates the definition the first time it is needed. GetClassificationType opens the
 * object's own database, while Create always works in the working database.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.Utils;
using Entity = Autodesk.Aec.DatabaseServices.Entity;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The IFC classes that an AEC object can be given by a classification of the classification
    /// definition "IfcObjectClassification": the classification named after the IFC class (IfcPlate,
    /// IfcFlowTerminal, ...) makes the object export as that class
    /// </summary>
    internal static class OpIfcObjectClassification
    {
        public static readonly string s_classificationDefinitionName = "IfcObjectClassification";

        /// <summary>
        /// The static initializer fills the table once, before the class is first used. Both
        /// lookups read this one shared dictionary.
        /// </summary>
        private static readonly Dictionary<enumIfcObjectClassification, string> s_classificationNames = CreateClassificationNames();

        /// <summary>
        /// Names of the classifications by IFC class: the name of the IFC class
        /// </summary>
        public static Dictionary<enumIfcObjectClassification, string> ClassificationNames
        {
            get { return s_classificationNames; }
        }

        private static Dictionary<enumIfcObjectClassification, string> CreateClassificationNames()
        {
            Dictionary<enumIfcObjectClassification, string> names = new Dictionary<enumIfcObjectClassification, string>();
            foreach (enumIfcObjectClassification classification in Enum.GetValues(typeof(enumIfcObjectClassification)))
            {
                // kUnspecified is the "no class" result, so it gets no name. It can never be
                // matched by GetClassificationType or created by Create.
                if (classification != enumIfcObjectClassification.kUnspecified)
                {
                    // Drops the first character of the enum name. For example, a value named
                    // kIfcPlate would give "IfcPlate".
                    names.Add(classification, classification.ToString().Substring(1));
                }
            }
            return names;
        }

        /// <summary>
        /// IFC class given to an AEC object by its classifications, kUnspecified for none
        /// </summary>
        public static enumIfcObjectClassification GetClassificationType(ObjectId id)
        {
            enumIfcObjectClassification result = enumIfcObjectClassification.kUnspecified;
            // A null or invalid id returns kUnspecified without starting a transaction.
            if (!OpUtils.IsValidObjectId(id))
                return result;

            try
            {
                TransactionManager tm = id.Database.TransactionManager;
                using (Transaction tr = tm.StartTransaction())
                {
                    Entity entity = tm.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        // Classifications are checked in the order the entity lists them. The
                        // first one whose name matches any IFC class, ignoring case, decides the
                        // result, and the rest are not looked at.
                        foreach (ObjectId classificationId in entity.Classifications)
                        {
                            Classification classification = tm.GetObject(classificationId, OpenMode.ForRead) as Classification;
                            // Ids that don't open as a Classification are skipped.
                            if (classification == null)
                                continue;

                            foreach (KeyValuePair<enumIfcObjectClassification, string> pair in s_classificationNames)
                            {
                                if (string.Equals(pair.Value, classification.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    result = pair.Key;
                                    break;
                                }
                            }
                            // The inner break only leaves the table loop, so this check ends the
                            // outer loop once a match is found.
                            if (result != enumIfcObjectClassification.kUnspecified)
                                break;
                        }
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged instead of thrown, and the method returns whatever result
                // held at that point.
                AppLogger.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// Finds or creates the classification of an IFC class in the working drawing
        /// </summary>
        public static bool Create(enumIfcObjectClassification classificationType, out ObjectId classificationId)
        {
            classificationId = ObjectId.Null;
            string name;
            // kUnspecified, or any value not in the table, returns false with classificationId
            // left Null.
            if (!s_classificationNames.TryGetValue(classificationType, out name))
                return false;

            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            using (Transaction tr = tm.StartTransaction())
            {
                ClassificationDefinition classDef;
                DictionaryClassificationDefinition dictionary = new DictionaryClassificationDefinition(db);
                // The definition is looked up by its fixed name, so repeated calls share one
                // definition.
                if (dictionary.Has(s_classificationDefinitionName, tr))
                {
                    classDef = tm.GetObject(dictionary.GetAt(s_classificationDefinitionName), OpenMode.ForWrite) as ClassificationDefinition;
                }
                else
                {
                    // A new definition gets standard settings, is recorded under the fixed name
                    // and is added to the transaction, so it is committed with the classification.
                    classDef = new ClassificationDefinition();
                    classDef.SetToStandard(db);
                    dictionary.AddNewRecord(s_classificationDefinitionName, classDef);
                    tm.AddNewlyCreatedDBObject(classDef, true);
                }

                // A classification with the same name is reused. Only when none exists is a node
                // added to the tree, so repeated calls create no duplicates.
                classificationId = classDef.GetClassification(name);
                if (!OpUtils.IsValidObjectId(classificationId))
                {
                    classificationId = classDef.ClassificationTree.AddNode(name);
                }
                tr.Commit();
            }
            // True only when either branch produced a valid id.
            return OpUtils.IsValidObjectId(classificationId);
        }
    }
}
