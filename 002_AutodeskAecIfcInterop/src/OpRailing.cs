/*
 * Exports an AEC railing as an IfcRailing and links it to one railing type per style.
 * ExportSpecificData asks the railing export cache for the entry keyed by the style id and passes
 * this railing as the factory. On a miss, CreateCachedObjectForExport builds the type from the
 * style's name, description, attributes and property sets. Every later railing of the same style
 * gets its handle from that entry, so the type is generated once per style for as long as the
 * cache keeps it.
 */
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.Interop.res;
using DictionaryRecord = Autodesk.Aec.DatabaseServices.DictionaryRecord;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// AEC railing exported as IfcRailing, typed by an IfcRailingType shared by the railings of one style
    /// </summary>
    internal class OpRailing : OpElementBase, ICacheableExportFactory
    {
        /// <summary>
        /// Name of the attribute property set that holds the IFC attributes of the railing; the
        /// next one names the set for its railing type.
        /// </summary>
        public static readonly string s_propIfcRailing = "IfcRailing";
        public static readonly string s_propIfcRailingType = "IfcRailingType";

        protected override string IfcAttributePPSetString()
        {
            return s_propIfcRailing;
        }

        protected override string IfcTypeAttributePPSetString()
        {
            return s_propIfcRailingType;
        }

        public OpRailing(ObjectId id, Matrix3d transformation)
            : base(id, transformation)
        {
        }

        public OpRailing(FwProductBase obj)
            : base(obj)
        {
        }

        protected override string ElementLabel
        {
            get { return AecIfcInteropCommon.RAILING; }
        }

        protected override kCounterType ElementCounterType
        {
            get { return kCounterType.OpRailing; }
        }

        protected override FwProductBase CreateFwObject(Entity entity, string guid, string name)
        {
            return new FwRailing(ref guid, ref name);
        }

        protected override void ExportSpecificData(Entity entity)
        {
            // A railing without a valid style gets no type.
            ObjectId styleId = GetStyleId();
            if (!OpUtils.IsValidObjectId(styleId))
                return;

            ICacheManager cacheManager = OpExportCacheServices.GetInstance().GetCacheManager(OpCacheServices.GetTypeName<OpRailing>());
            OpCachedRailingExport cached = cacheManager.GetCachedObject(new OpKeyStyleExportRailing(styleId), this) as OpCachedRailingExport;
            // The mapping built for a style has at most one entry, so the first value is the
            // handle of that style's type. The mapping stays empty when the style cannot be read
            // as a DictionaryRecord, and the railing then keeps no style.
            if (cached != null && cached.Value.Count > 0)
            {
                FwObject.Style = cached.Value.Values.First();
            }
        }

        #region ICacheableExportFactory Members

        /// <summary>
        /// Exports the railing type of the style of the key
        /// </summary>
        public ICacheable CreateCachedObjectForExport(IKey key)
        {
            OpRailingMappingDictionary mapping = new OpRailingMappingDictionary();
            OpKeyStyleExportRailing styleKey = key as OpKeyStyleExportRailing;
            Entity railing = AcadObjectId.GetObject(OpenMode.ForRead) as Entity;
            DictionaryRecord style = styleKey.StyleId.GetObject(OpenMode.ForRead) as DictionaryRecord;
            if (style != null)
            {
                OpGeneralStyleInfo info = GetGeneralStyleInfo<DictionaryRecord>(style);
                string name = info.Name;
                FwRailingStyle railingStyle = new FwRailingStyle(ref name);
                railingStyle.Description = info.Description;
                ExportStyleAttributes(s_propIfcRailingType, style, railingStyle);
                // The exporter is given the railing that caused the cache miss, not each railing
                // of the style.
                OpStylePropertySetsExporter styleExporter = new OpStylePropertySetsExporter(railing, railingStyle);
                styleExporter.Export();
                // Generate runs only after the description, attributes and property sets are set,
                // and before the handle is taken for the mapping.
                railingStyle.Generate();
                mapping[name] = railingStyle.CreateFwHandle();
            }

            return new OpCachedRailingExport(key, mapping);
        }

        #endregion
    }
}
