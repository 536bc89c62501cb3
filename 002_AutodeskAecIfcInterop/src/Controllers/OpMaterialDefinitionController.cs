/*
 * Converts materials between IFC data and Aec MaterialDefinition objects in the working drawing,
 * keeping an import cache and an export cache in one shared instance. On import, the public
 * GetMaterialDefinition overloads take a name and an optional colour from a framework material, a
 * cache node or a material layer. The private overload then resolves them through the cache, a
 * matching definition already in the database, or a new standard definition with a colour
 * override. On export, GetMaterial turns an AutoCAD material id into a FwMaterial that carries a
 * classification reference and, where one can be found, a surface colour. The caches are null
 * until Initialize runs and are emptied by Cleanup. The standard material is registered lazily on
 * the first import lookup after each reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using MaterialDefinition = Autodesk.Aec.DatabaseServices.MaterialDefinition;
using DictionaryMaterialDefinition = Autodesk.Aec.DatabaseServices.DictionaryMaterialDefinition;
namespace Autodesk.Aec.Ifc.Interop.Controllers
{
    public class OpMaterialDefinitionController: ICleanable, IInitializable, IRegistable
    {
        public static OpMaterialDefinitionController GetInstance()
        {
            return m_instance;
        }
        /// <summary>
        /// Static fields initialise in textual order, so s_maxNameLength is still unset when this
        /// constructor runs; the constructor is empty and never reads it.
        /// </summary>
        private static OpMaterialDefinitionController m_instance = new OpMaterialDefinitionController();

        /// <summary>
        /// Import cache key made of a material name plus RGB, where -1 in all three channels means
        /// no colour. The name must not be null, since GetHashCode and Equals call methods on it.
        /// </summary>
        private class ImportDictionaryKey
        {
            private string m_sMaterialName;
            public string MaterialName
            {
                get
                {
                    return m_sMaterialName;
                }
            }

            private double m_dRed;
            public double Red
            {
                get
                {
                    return m_dRed;
                }
            }

            private double m_dGreen;
            public double Green
            {
                get
                {
                    return m_dGreen;
                }
            }

            private double m_dBlue;
            public double Blue
            {
                get
                {
                    return m_dBlue;
                }
            }
            public ImportDictionaryKey(string sMaterialName, double dRed, double dGreen, double dBlue)
            {
                m_sMaterialName = sMaterialName;
                m_dRed = dRed;
                m_dGreen = dGreen;
                m_dBlue = dBlue;
            }
            public override int GetHashCode()
            {
                // XOR of the four hashes: equal keys always give equal hashes, which is all the
                // dictionary needs.
                int nExitValue = m_sMaterialName.GetHashCode() ^ m_dRed.GetHashCode() ^ m_dGreen.GetHashCode() ^ m_dBlue.GetHashCode();
                return nExitValue;
            }
            public override bool Equals(object obj)
            {
                if(obj == null )
                {
                    return false;
                }
                if(this.GetType() != obj.GetType())
                {
                    return false;
                }
                ImportDictionaryKey objImportDictionaryKey =(ImportDictionaryKey) obj;
                // Ordinal, case-sensitive comparison, so "Concrete" and "concrete" are different
                // keys.
                if(!m_sMaterialName.Equals(objImportDictionaryKey.MaterialName))
                {
                    return false;
                }
                if(m_dRed != objImportDictionaryKey.Red)
                {
                    return false;
                }
                if(m_dGreen != objImportDictionaryKey.Green)
                {
                    return false;
                }
                if(m_dBlue != objImportDictionaryKey.Blue)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Null until Initialize runs, so every import lookup needs Initialize first.
        /// </summary>
        private IDictionary<ImportDictionaryKey, ObjectId> m_importMaterialDic;
        private static readonly int s_maxNameLength = 64;
        /// <summary>
        /// Empty means the standard material has not been put into the import cache since the last
        /// Cleanup or Initialize.
        /// </summary>
        private string m_sStandardMatName = string.Empty;
        private OpMaterialDefinitionController() { }

        public ObjectId GetMaterialDefinition(FwMaterial fwMaterial)
        {
            // A null material yields a newly created standard material, not a cached one.
            if (null == fwMaterial)
            {
                return this.GetMaterialDefinition(true, string.Empty, null);
            }
            string sName = string.Empty;
            if (!string.IsNullOrEmpty(fwMaterial.Name))
            {
                sName = fwMaterial.Name;    
            }
            // A non-empty classification name takes precedence over the material's own name.
            if (null != fwMaterial.Classification
                    && !string.IsNullOrEmpty(fwMaterial.Classification.Name))
            {
                sName = fwMaterial.Classification.Name;
            }
            Color color = null;
            // Only a colour with all channels in 0..1 is used; otherwise the key carries no
            // colour.
            if(GetMaterialColor(fwMaterial, out FwColourRgb fwColor))
            {
                color = OpUtils.FwColor2AcColor(fwColor);
            }
            return this.GetMaterialDefinition(false, sName, color);
        }

        public ObjectId GetMaterialDefinition(AecIfcCacheNode atfMaterialNode)
        {
            if (null == atfMaterialNode)
            {
                return this.GetMaterialDefinition(true, string.Empty, null);
            }

            // Name priority: the first non-empty classification reference name, then the material
            // layer data name, then the node name, then empty.
            var attrs = atfMaterialNode.GetSpecialAttributes(AEC_IFC_STR.SPECIAL_ATTR_CLASSIFICATION_REFERENCE);
            var name = attrs?.Select(cl => cl?.GetAttributeValueOrDefault<string>("name", null))
                        ?.Where(name => !string.IsNullOrEmpty(name))?.FirstOrDefault();

            if (string.IsNullOrEmpty(name))
            {
                var materialLayerData = AecIfcCacheUtils.GetMaterialLayerData(atfMaterialNode);
                name = materialLayerData?.Name ?? atfMaterialNode?.Name ?? string.Empty;
            }

            var color = OpUtils.FwColor2AcColor(atfMaterialNode.GetDiffuseColor());

            return this.GetMaterialDefinition(false, string.IsNullOrEmpty(name) ? string.Empty : name, color);
        }
        public ObjectId GetMaterialDefinition(AecIfcMaterialLayerData layer)
        {
            // A null layer, or one without a material node, reaches the null-node branch and so a
            // standard material.
            var node = layer?.MaterialNode;
            return this.GetMaterialDefinition(node);
        }

        private ObjectId GetMaterialDefinition(bool noMaterial, string sMatName, Color color)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;

            // Runs once per reset. The database's standard definition is cached under its original
            // name with the -1 colour, so an uncoloured request for that name returns the standard
            // definition itself. The field then holds the name from OpDictionaryNameManager; this
            // class only tests it for emptiness.
            if(string.IsNullOrEmpty(m_sStandardMatName))
            {
                DictionaryMaterialDefinition dict4Mat = new DictionaryMaterialDefinition(db);
                ObjectId defaultMatId = DictionaryMaterialDefinition.GetStandardDefinition(db);
                MaterialDefinition defaultMat = defaultMatId.GetObject(OpenMode.ForRead) as MaterialDefinition;

                m_sStandardMatName = defaultMat.Name;
                ImportDictionaryKey importDictionaryKey = new ImportDictionaryKey(m_sStandardMatName, -1, -1, -1);
                m_sStandardMatName = OpDictionaryNameManager.GetInstance().GetName(typeof(MaterialDefinition), m_sStandardMatName); 
                m_importMaterialDic.Add(importDictionaryKey, defaultMatId);
            }
            // Neither branch uses the import cache, so each such call goes through
            // CreateStandardMaterial again.
            if (noMaterial)
            {
                return this.CreateStandardMaterial(string.Empty);
            }

            if(string.IsNullOrEmpty(sMatName) && color == null)
            {
                return this.CreateStandardMaterial(string.Empty);
            }

            // Channels come from an AutoCAD Color, which uses 0 to 255, so -1 never clashes with a
            // real colour. For example, "Brick" coloured 178,34,34 and "Brick" with no colour are
            // two separate keys.
            double dRed = -1, dGreen = -1, dBlue = -1;
            ImportDictionaryKey key = new ImportDictionaryKey(sMatName, dRed, dGreen, dBlue);
            if (color != null)
            {
                dRed = color.Red;
                dGreen = color.Green;
                dBlue = color.Blue;
                key = new ImportDictionaryKey(sMatName, dRed, dGreen, dBlue);
            }

            ObjectId objectId = ObjectId.Null;
            if (m_importMaterialDic.TryGetValue(key, out objectId))
            {
                return objectId;
            }

            //fixed name if the material name has some special caracters

            string sNewName = string.Empty;
            // On a cache miss, OpValidator looks for a matching definition in the database. When
            // none is valid, a new standard definition is created, under sNewName if one was
            // supplied, and given the colour as an override in its own transaction.
            ObjectId matchMatId = OpValidator.GetInstance().ExistInDatabase(sMatName, color, out sNewName);
            if(!OpUtils.IsValidObjectId(matchMatId))
            {
                if(!string.IsNullOrEmpty(sNewName))
                {
                    sMatName = sNewName;
                }

                objectId = this.CreateStandardMaterial(sMatName);

                if (!objectId.IsNull && color != null)
                {
                    using (Transaction t = tm.StartTransaction())
                    {
                        CmOverride.SetMaterialColorOverride(objectId, color);
                        t.Commit();
                    }
                }
            }
            else
            {
                objectId = matchMatId;
            }
            // The key keeps the name as requested, not the replacement, so repeating the request
            // hits the cache. A Null id from a failed creation is cached too, and later calls
            // return it without retrying.
            m_importMaterialDic.Add(key, objectId);
            return objectId;
        }

        /// <summary>
        /// Builds a new definition from the standard settings and adds it to the material
        /// dictionary under sMaterialName. AutoCAD exceptions are logged and give ObjectId.Null;
        /// other exceptions propagate.
        /// </summary>
        private ObjectId CreateStandardMaterial(string sMaterialName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId objectId = ObjectId.Null;
            TransactionManager tm = db.TransactionManager;
            try
            {
                using (Transaction t = tm.StartTransaction())
                {
                    DictionaryMaterialDefinition dict4Mat = new DictionaryMaterialDefinition(db);
                    ObjectId defaultMatId = DictionaryMaterialDefinition.GetStandardDefinition(db);
                    MaterialDefinition defaultMat = new MaterialDefinition();
                    defaultMat.SetToStandard(db);
                    defaultMat.SubSetDatabaseDefaults(db);

                    dict4Mat.AddNewRecord(sMaterialName, defaultMat);                        

                    // Read after AddNewRecord has added the object; the transaction then takes
                    // ownership of it and commits.
                    objectId = defaultMat.ObjectId;

                    t.AddNewlyCreatedDBObject(defaultMat, true);
                    t.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                string sLog = string.Format("Fail to create MaterialDefinition[{0}]. {1}", sMaterialName, e.Message);
                AppLogger.LogWarning(sLog);
            }
            return objectId;
        }

        /// <summary>
        /// Makes the name valid, cuts it to 64 characters, then trims, so the result can be shorter
        /// than 64. For example, a 70-character name whose 64th character is a space comes back
        /// with 63. Any exception gives an empty string.
        /// </summary>
        public static string GetValidMaterialName(string sCurName)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            try
            {
                string sValidName = OpACANameHelper.GetInstance().convertToACAvalidString(typeof(OpMaterialDefinitionController), sCurName);
                if(sValidName.Length > s_maxNameLength)
                {
                    sValidName = sValidName.Substring(0, s_maxNameLength);
                }
                sValidName = sValidName.Trim();
                return sValidName;
            }
            catch (System.Exception e)
            {
                AppLogger.LogWarning(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first presentation-style colour whose red, green and blue all lie in 0..1.
        /// An out-of-range colour logs a warning and the search goes on: styles coloured 1.2,0,0
        /// and then 0.5,0.5,0.5 give one warning and the second colour. A null material, or any
        /// other exception, ends in false with ifcColor null.
        /// </summary>
        public static bool GetMaterialColor(FwMaterial ifcMaterial, out FwColourRgb ifcColor)
        {
            ifcColor = null;
            try
            {
                if (null == ifcMaterial.PresentationList || 0 == ifcMaterial.PresentationList.Count)
                {
                    return false;
                }

                foreach (FwPresentationStyle style in ifcMaterial.PresentationList)
                {
                    if (null != style.Colour)
                    {
                        double red = style.Colour.Red;
                        double green = style.Colour.Green;
                        double blue = style.Colour.Blue;
                        if (red < 0 || red > 1 ||
                                green < 0 || green > 1 ||
                                blue < 0 || blue > 1)
                        {
                            AppLogger.LogWarning("IfcColourRgb.IfcNormalisedRatioMeasure WR1: Normalized ratio shall be a non-negative value less than or equal to 1.0");
                        }
                        else
                        {
                            ifcColor = style.Colour;
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (System.Exception e)
            {
                AppLogger.LogWarning(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Export cache key of AutoCAD material id plus component name, so a material used by
        /// several components gets one FwMaterial per component. componentName must not be null,
        /// since GetHashCode calls into it.
        /// </summary>
        private class ExportDictionaryKey
        {
            private ObjectId m_id;
            private string m_componentName;

            public ExportDictionaryKey(ObjectId id, string componentName)
            {
                m_id = id;
                m_componentName = componentName;
            }

            public ObjectId Id
            {
                get
                {
                    return m_id;
                }
            }

            public string ComponentName
            {
                get
                {
                    return m_componentName;
                }
            }

            public override int GetHashCode()
            {
                return Id.GetHashCode() ^ ComponentName.GetHashCode();
            }

            public override bool Equals(object obj)
            {

                if (obj is ExportDictionaryKey)
                {
                    ExportDictionaryKey key = obj as ExportDictionaryKey;
                    if (null == key)
                        return false;
                    if (key.Id != Id)
                        return false;
                    if (key.ComponentName != ComponentName)
                        return false;
                    return true;
                }
                else
                    return false;
            }
        }

        private IDictionary<ExportDictionaryKey, FwMaterial> m_exportMaterialDic;

        /// <summary>
        /// Builds the FwMaterial once per key; later calls with the same id and component name get
        /// the same object back.
        /// </summary>
        public FwMaterial GetMaterial(ObjectId id, string componentName)
        {
            ExportDictionaryKey key = new ExportDictionaryKey(id, componentName);
            if (!m_exportMaterialDic.ContainsKey(key))
            {
                FwMaterial ifcMaterial = new FwMaterial(componentName);
                // A null id gives a material holding only the component name, with no
                // classification and no colour.
                if (!id.IsNull)
                {
                    Database db = HostApplicationServices.WorkingDatabase;
                    TransactionManager tm = db.TransactionManager;
                    using (Transaction trans = tm.StartTransaction())
                    {
                        MaterialDefinition acadMaterial = (Autodesk.Aec.DatabaseServices.MaterialDefinition)tm.GetObject(id, OpenMode.ForRead);
                        if (null != acadMaterial)
                        {
                            // The AutoCAD material name is exported as a classification reference.
                            FwClassificationReference fwClassRef = new FwClassificationReference(acadMaterial.Name);
                            if(null != fwClassRef)
                            {
                                ifcMaterial.Classification = fwClassRef;
                            }

                            MaterialInformation matInfo = InteropUtils.GetMaterialInformation(acadMaterial);
                            // ByAci and ByColor colours are exported directly. ByLayer uses the
                            // layer's colour unless the layer is "0" or its own colour is neither
                            // ByAci nor ByColor. Any other colour method adds no presentation
                            // style.
                            if (ColorMethod.ByAci == matInfo.Color.ColorMethod || ColorMethod.ByColor == matInfo.Color.ColorMethod)
                            {
                                FwColourRgb ifcColorRGB = OpUtils.ACAColor2FwColor(matInfo.Color);
                                FwPresentationStyle style = new FwPresentationStyle(ifcColorRGB, enumPresentationStyleType.SurfaceStyleRendering);
                                ifcMaterial.PresentationList.Add(style);
                            }
                            else if (ColorMethod.ByLayer == matInfo.Color.ColorMethod)
                            {
                                Autodesk.AutoCAD.DatabaseServices.LayerTableRecord layer = (Autodesk.AutoCAD.DatabaseServices.LayerTableRecord)tm.GetObject(matInfo.LayerId, OpenMode.ForRead);
                                if (layer.Name != "0")
                                {
                                    if (ColorMethod.ByAci == layer.Color.ColorMethod || ColorMethod.ByColor == layer.Color.ColorMethod)
                                    {
                                        FwColourRgb fwColor = OpUtils.ACAColor2FwColor(layer.Color);
                                        FwPresentationStyle style = new FwPresentationStyle(fwColor, enumPresentationStyleType.SurfaceStyleRendering);
                                        ifcMaterial.PresentationList.Add(style);
                                    }
                                }
                            }
                        }
                        trans.Commit();
                    }
                }
                m_exportMaterialDic.Add(key, ifcMaterial);
            }
            FwMaterial exit_value = null;
            if (m_exportMaterialDic.ContainsKey(key))
            {
                exit_value = m_exportMaterialDic[key];
            }
            return exit_value;
        }

        /// <summary>
        /// Applies the same colour rule as GetMaterial but opens the layer through the caller's
        /// transaction; returns null when no colour applies.
        /// </summary>
        public static FwColourRgb GetMaterialColor(MaterialInformation materialInfo, Transaction t)
        {
            FwColourRgb ifcColorRGB = null;
            if (ColorMethod.ByAci == materialInfo.Color.ColorMethod || ColorMethod.ByColor == materialInfo.Color.ColorMethod)
            {
                ifcColorRGB = OpUtils.ACAColor2FwColor(materialInfo.Color);
            }
            else if (ColorMethod.ByLayer == materialInfo.Color.ColorMethod)
            {
                Autodesk.AutoCAD.DatabaseServices.LayerTableRecord layer = (Autodesk.AutoCAD.DatabaseServices.LayerTableRecord)t.GetObject(materialInfo.LayerId, OpenMode.ForRead);
                if (layer.Name != "0")
                {
                    if (ColorMethod.ByAci == layer.Color.ColorMethod || ColorMethod.ByColor == layer.Color.ColorMethod)
                    {
                        ifcColorRGB = OpUtils.ACAColor2FwColor(layer.Color);
                    }
                }
            }
            return ifcColorRGB;
        }

        /// <summary>
        /// Empties both caches and clears the standard-name marker, so the next import lookup
        /// registers the standard material again.
        /// </summary>
        public void Cleanup()
        {
            if (null != m_exportMaterialDic)
            {
                m_exportMaterialDic.Clear();
            }
            if (null != m_importMaterialDic)
            {
                m_importMaterialDic.Clear();
            }
            m_sStandardMatName = string.Empty;
        }

        public void RegisterMe()
        {
            // Registers with OpCleanupController through both RegisterIntialize and
            // RegisterStorey.
            OpCleanupController.GetInstance().RegisterIntialize(this);
            OpCleanupController.GetInstance().RegisterStorey(this);
        }

        /// <summary>
        /// Creates the caches on the first call but does not empty existing ones; only Cleanup
        /// clears them.
        /// </summary>
        public void Initialize()
        {
            if(null == m_exportMaterialDic)
            {
                m_exportMaterialDic = new Dictionary<ExportDictionaryKey, FwMaterial>();
            }
            if(null == m_importMaterialDic)
            {
                m_importMaterialDic = new Dictionary<ImportDictionaryKey, ObjectId>();
            }
            m_sStandardMatName = string.Empty;
        }
    }
}
