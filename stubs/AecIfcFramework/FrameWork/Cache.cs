// Stand-in for the IFC framework's import cache (Autodesk.Aec.Ifc.FrameWork): the nodes that the
// reader of an IFC file leaves for the plug-in (type, id, name, attributes, property sets,
// special attributes, children, openings, materials, geometry data by kind), the cache that finds
// them by step id, the helpers that read them, and the logger of that workflow.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Aec.Ifc.Common;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.Ifc.FrameWork
{
    #region Names and kinds
    /// Names of the attributes and property sets that the cache knows.
    public static class AEC_IFC_STR
    {
        public const string ATTR_GLOBALID = "GlobalId";
        public const string ATTR_LONGNAME = "LongName";
        public const string PROP_DESCRIPTION = "Description";
        public const string PROP_KEYNOTE = "Keynote";
        public const string PROP_IS_BOUNDARY_FOR_AUTO_SPACES = "IsBoundaryForAutomaticSpaces";
        public const string CUSTOM_PSET_SLAB = "AecIfc_Slab";
        public const string SPECIAL_ATTR_CLASSIFICATION_REFERENCE = "IfcClassificationReference";
        public const string SPECIAL_ATTR_ELEMNT_QUANTITY = "IfcElementQuantity";
        public const string STANDARDSTYLENAME = "Standard";
    }

    /// The kinds of data that the reader attaches to a node.
    public enum CustomCacheNodeType
    {
        Brep, BrepData = Brep, AecIfcBrepData = Brep,
        InstanceData, ObjectInstanceData = InstanceData, AecIfcInstanceData = InstanceData, kInstanceData = InstanceData,
        MainGeometry, MaterialLayerSetData, WallData
    }

    /// The kind of a value read from the file, named as "_" and the kind.
    public enum CachePropertyValueType { _UNKNOWN = -1, _BOOLEAN, _DOUBLE, _INTEGER, _STRING }

    /// The parts of the import that may fall back to the older workflow.
    public enum FallbackFlags { GeneralFallbacks, StyleAttributes, DescriptionFallback }
    #endregion

    #region Cache
    public class AecIfcCache
    {
        private static readonly AecIfcCache m_instance = new AecIfcCache();
        private readonly Dictionary<ulong, AecIfcCacheNode> m_nodes = new Dictionary<ulong, AecIfcCacheNode>();

        public static AecIfcCache GetInstance() { return m_instance; }

        public IEnumerable<AecIfcCacheNode> Nodes { get { return m_nodes.Values; } }

        public void AddNode(AecIfcCacheNode node) { m_nodes[node.StepId] = node; }

        public AecIfcCacheNode GetNode(ulong stepId)
        {
            AecIfcCacheNode node;
            return m_nodes.TryGetValue(stepId, out node) ? node : null;
        }

        /// The node of the id "#123" (or "123").
        public AecIfcCacheNode GetNode(string id)
        {
            ulong stepId;
            return id != null && ulong.TryParse(id.TrimStart('#'), out stepId) ? GetNode(stepId) : null;
        }

        public void Clear() { m_nodes.Clear(); }
    }

    /// A value read from the file: its name, value and kind.
    public class AecIfcCacheProperty
    {
        public AecIfcCacheProperty(string name, object value, CachePropertyValueType valueType) { Name = name; Value = value; ValueType = valueType; Id = name; }

        public string Id { get; set; }
        public string Name { get; private set; }
        /// The IFC type the value was written as (IfcLabel, IfcPropertyBoundedValue...).
        public string SourceType { get; set; }
        public object Value { get; private set; }
        /// The kind of the value; _UNKNOWN (-1) when it is known only by its IFC type.
        public CachePropertyValueType ValueType { get; private set; }
    }

    /// A set of attributes of an object that IFC keeps in another entity (address, classification, quantities).
    public class AecIfcSpecialAttrDictionary
    {
        private readonly Dictionary<string, AecIfcCacheProperty> m_attributes = new Dictionary<string, AecIfcCacheProperty>(StringComparer.OrdinalIgnoreCase);

        public AecIfcSpecialAttrDictionary(string collectionName, ulong stepId) { CollectionName = collectionName; StepId = stepId; }

        public string CollectionName { get; private set; }
        public ulong StepId { get; private set; }

        public IEnumerable<AecIfcCacheProperty> Values { get { return m_attributes.Values; } }

        /// The id of the entity that holds the attributes, as the resources name it ("#123").
        public string GetStepId() { return "#" + StepId; }
        public void SetAttribute(AecIfcCacheProperty property) { m_attributes[property.Name] = property; }

        public AecIfcCacheProperty GetAttribute(string name)
        {
            AecIfcCacheProperty p;
            return m_attributes.TryGetValue(name, out p) ? p : null;
        }

        public T GetAttributeValueOrDefault<T>(string name, T defaultValue) { return AecIfcCacheNode.Convert(GetAttribute(name), defaultValue); }
    }

    /// An entity of the file read by the reader, with what the plug-in needs of it.
    public class AecIfcCacheNode
    {
        #region Fields
        private readonly Dictionary<string, AecIfcCacheProperty> m_attributes = new Dictionary<string, AecIfcCacheProperty>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<AecIfcCacheProperty>> m_propertySets = new Dictionary<string, List<AecIfcCacheProperty>>();
        private readonly Dictionary<string, List<AecIfcSpecialAttrDictionary>> m_specialAttributes = new Dictionary<string, List<AecIfcSpecialAttrDictionary>>();
        private readonly Dictionary<CustomCacheNodeType, object> m_customData = new Dictionary<CustomCacheNodeType, object>();
        #endregion

        public AecIfcCacheNode(ulong stepId, string ifcType, string name)
        {
            StepId = stepId; IfcType = ifcType; Name = name; Id = "#" + stepId;
        }

        #region Properties
        public ulong StepId { get; private set; }
        public string Id { get; private set; }
        public string IfcType { get; private set; }
        public string Name { get; set; }
        public AecIfcCacheNode Style { get; set; }
        /// The placement of the entity, 16 values row by row; null for the identity.
        public double[] TransformationMatrix { get; set; }
        /// The modeler body that the reader made of the entity's geometry.
        public IntPtr Body { get; set; }
        public List<AecIfcCacheNode> Children { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> AggregatedChildren { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> Openings { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> Fills { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> Materials { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> Bodies { get; } = new List<AecIfcCacheNode>();
        public List<AecIfcCacheNode> MappedRepresentations { get; } = new List<AecIfcCacheNode>();
        public AecIfcRenderStyleData ObjectPresentation { get; set; }
        public AecIfcRenderStyleData MaterialPresentation { get; set; }
        #endregion

        #region Attributes and properties
        public void SetAttribute(AecIfcCacheProperty property) { m_attributes[property.Name] = property; }
        public ICollection<AecIfcCacheProperty> GetAttributes() { return m_attributes.Values; }

        public AecIfcCacheProperty GetAttribute(string name)
        {
            AecIfcCacheProperty p;
            return m_attributes.TryGetValue(name, out p) ? p : null;
        }

        public T GetAttributeValueOrDefault<T>(string name, T defaultValue) { return Convert(GetAttribute(name), defaultValue); }

        public void AddProperty(string setName, AecIfcCacheProperty property)
        {
            List<AecIfcCacheProperty> set;
            if (!m_propertySets.TryGetValue(setName, out set))
                m_propertySets[setName] = set = new List<AecIfcCacheProperty>();
            set.Add(property);
        }

        public ICollection<string> GetPropertySetNames() { return m_propertySets.Keys; }

        public ICollection<AecIfcCacheProperty> GetPropertySet(string setName)
        {
            List<AecIfcCacheProperty> set;
            return m_propertySets.TryGetValue(setName, out set) ? set : null;
        }

        /// A property of the sets written by AutoCAD Architecture, found by name in any set.
        public T GetADTPropValueOrDefault<T>(string name, T defaultValue)
        {
            AecIfcCacheProperty p = m_propertySets.Values.SelectMany(s => s).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return Convert(p, defaultValue);
        }

        public void AddSpecialAttributes(AecIfcSpecialAttrDictionary attributes)
        {
            List<AecIfcSpecialAttrDictionary> list;
            if (!m_specialAttributes.TryGetValue(attributes.CollectionName, out list))
                m_specialAttributes[attributes.CollectionName] = list = new List<AecIfcSpecialAttrDictionary>();
            list.Add(attributes);
        }

        public IList<AecIfcSpecialAttrDictionary> GetSpecialAttributes(string collectionName)
        {
            List<AecIfcSpecialAttrDictionary> list;
            return m_specialAttributes.TryGetValue(collectionName, out list) ? list : new List<AecIfcSpecialAttrDictionary>();
        }

        public T GetSpecialAttrValueOrDefault<T>(string collectionName, string name, T defaultValue)
        {
            AecIfcSpecialAttrDictionary first = GetSpecialAttributes(collectionName).FirstOrDefault();
            return first == null ? defaultValue : first.GetAttributeValueOrDefault(name, defaultValue);
        }

        internal static T Convert<T>(AecIfcCacheProperty property, T defaultValue)
        {
            if (property == null || property.Value == null)
                return defaultValue;
            if (property.Value is T)
                return (T)property.Value;
            try
            {
                return (T)System.Convert.ChangeType(property.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        #endregion

        #region Geometry and presentation
        public void SetCustomData(CustomCacheNodeType kind, object data) { m_customData[kind] = data; }

        public object GetCustomData(CustomCacheNodeType kind)
        {
            object data;
            return m_customData.TryGetValue(kind, out data) ? data : null;
        }

        public List<AecIfcCacheNode> GetBodies() { return Bodies; }
        public bool HasOwnBody() { return Body != IntPtr.Zero || Bodies.Count > 0; }
        public bool HasMultipleBodies() { return Bodies.Count > 1; }
        public IList<AecIfcCacheNode> GetMappedRepresentation() { return MappedRepresentations; }

        /// The presentation of the object itself, or of its material when asked and it has none.
        public AecIfcRenderStyleData GetObjectPresentation(bool orMaterial = true) { return ObjectPresentation ?? (orMaterial ? MaterialPresentation : null); }
        public AecIfcRenderStyleData GetMaterialPresentation() { return MaterialPresentation; }
        public AecIfcRenderStyleData GetRenderStyleData() { return GetObjectPresentation(true); }

        public FwColourRgb GetDiffuseColor()
        {
            AecIfcRenderStyleData data = GetRenderStyleData();
            return data == null ? null : data.DiffuseColor;
        }
        #endregion

        public override string ToString() { return string.Format("{0}({1})", IfcType, Id); }
    }
    #endregion

    #region Data of the nodes
    /// An extruded body: its profile, placement and extrusion (as long as the depth).
    public class AecIfcBrepData
    {
        public AecIfcBrepData(FwProfile profile, Matrix3d transformation, Vector3d zDir) { Profile = profile; Transformation = transformation; ZDir = zDir; }

        public FwProfile Profile { get; private set; }
        public Matrix3d Transformation { get; private set; }
        public Vector3d ZDir { get; private set; }
    }

    /// How an occurrence uses its material layers and where it stands.
    public class AecIfcInstanceData
    {
        public bool HasLayerSetUsage { get; set; }
        public enumMaterialLayerSetAxis LayerSetDirection { get; set; }
        /// True when the layers go the positive way of the axis.
        public bool DirectionSense { get; set; } = true;
        public double Offset { get; set; }
        public AecIfcCacheNode SpatialContainer { get; set; }
    }

    public class AecIfcMaterialLayerData
    {
        public AecIfcMaterialLayerData(AecIfcCacheNode materialNode, double thickness) { MaterialNode = materialNode; Thickness = thickness; }

        public AecIfcCacheNode MaterialNode { get; private set; }
        public double Thickness { get; private set; }
    }

    public class AecIfcMaterialLayerSetData
    {
        public AecIfcMaterialLayerSetData(AecIfcCacheNode materialSetNode, string name) { MaterialSetNode = materialSetNode; Name = name; }

        public AecIfcCacheNode MaterialSetNode { get; private set; }
        public string Name { get; private set; }
        public IList<AecIfcMaterialLayerData> MaterialLayers { get; } = new List<AecIfcMaterialLayerData>();
        public double TotalThickness { get { return MaterialLayers.Sum(l => l.Thickness); } }
    }

    public class AecIfcRenderStyleData
    {
        public FwColourRgb DiffuseColor { get; set; }
        public FwColourRgb CurveStyleColor { get; set; }
    }

    /// The base curve and sizes of a wall read from the file.
    public class AecIfcWallData
    {
        public Point3d? StartPointBCOrNull { get; set; }
        public Point3d? EndPointBCOrNull { get; set; }
        public Point3d StartPointBC { get { return StartPointBCOrNull ?? Point3d.Origin; } }
        public Point3d EndPointBC { get { return EndPointBCOrNull ?? Point3d.Origin; } }
        public double Thickness { get; set; }
        public double CleanupRadius { get; set; }

        public bool HasBaseCurve() { return StartPointBCOrNull.HasValue && EndPointBCOrNull.HasValue; }
    }
    #endregion

    #region Helpers
    public static class AecIfcCacheUtils
    {
        public static T GetAttributeValueOrDefault<T>(AecIfcCacheNode node, string name, T defaultValue) { return node == null ? defaultValue : node.GetAttributeValueOrDefault(name, defaultValue); }
        public static T GetADTPropValueOrDefault<T>(AecIfcCacheNode node, string name, T defaultValue) { return node == null ? defaultValue : node.GetADTPropValueOrDefault(name, defaultValue); }

        /// The first body of the node.
        public static AecIfcCacheNode GetMainBodyNode(AecIfcCacheNode node) { return node == null ? null : node.GetBodies().FirstOrDefault(); }

        public static List<AecIfcCacheNode> GetBodyNodes(AecIfcCacheNode node) { return node == null ? new List<AecIfcCacheNode>() : node.GetBodies(); }

        public static List<AecIfcBrepData> GetBrepData(AecIfcCacheNode node)
        {
            return GetBodyNodes(node).Select(b => b.GetCustomData(CustomCacheNodeType.Brep) as AecIfcBrepData).Where(d => d != null).ToList();
        }

        /// The depth of the extrusion of the main body.
        public static double GetExtrusionHeight(AecIfcCacheNode node)
        {
            AecIfcBrepData data = GetBrepData(node).FirstOrDefault();
            return data == null ? 0.0 : data.ZDir.Length;
        }

        /// The base thickness written in the given property set, 0 without one.
        public static double GetBaseThickness(AecIfcCacheNode node, string setName)
        {
            ICollection<AecIfcCacheProperty> set = node == null ? null : node.GetPropertySet(setName);
            AecIfcCacheProperty p = set == null ? null : set.FirstOrDefault(x => string.Equals(x.Name, "BaseThickness", StringComparison.OrdinalIgnoreCase));
            return AecIfcCacheNode.Convert(p, 0.0);
        }

        public static IList<AecIfcCacheNode> GetHalfSpaceNodes(AecIfcCacheNode node)
        {
            return node == null ? new List<AecIfcCacheNode>() : node.Children.Where(c => c.IfcType != null && c.IfcType.IndexOf("HalfSpace", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        public static AecIfcCacheNode GetLayerNode(AecIfcCacheNode node)
        {
            return node == null ? null : node.Children.FirstOrDefault(c => string.Equals(c.IfcType, "IfcPresentationLayerAssignment", StringComparison.OrdinalIgnoreCase));
        }

        public static AecIfcMaterialLayerSetData GetMaterialLayerData(AecIfcCacheNode node) { return node == null ? null : node.GetCustomData(CustomCacheNodeType.MaterialLayerSetData) as AecIfcMaterialLayerSetData; }

        public static string GetMaterialName(AecIfcMaterialLayerData layer) { return layer == null || layer.MaterialNode == null ? string.Empty : layer.MaterialNode.Name ?? string.Empty; }

        public static AecIfcWallData GetWallData(AecIfcCacheNode node) { return node == null ? null : node.GetCustomData(CustomCacheNodeType.WallData) as AecIfcWallData; }

        public static bool IsOpeningRecess(AecIfcCacheNode node)
        {
            return node != null && string.Equals(node.GetAttributeValueOrDefault("PredefinedType", string.Empty), "RECESS", StringComparison.OrdinalIgnoreCase);
        }

        /// A wall can be made a standard wall when it has a base curve and layers as thick as the wall.
        public static bool CanCreateACAStandardWall(AecIfcWallData wallData, AecIfcMaterialLayerSetData layerSetData)
        {
            return wallData != null && wallData.HasBaseCurve() && layerSetData != null && layerSetData.MaterialLayers.Count > 0
                && Math.Abs(layerSetData.TotalThickness - wallData.Thickness) <= FwConfigurator.GetInstance().Precision;
        }
    }

    /// The logger of the import from the cache: messages name the nodes they are about.
    public static class AecAtfLogger
    {
        public static void LogMessage(string message, params object[] context) { AppLogger.LogInfo(Format(message, context)); }
        public static void LogWarning(string message, params object[] context) { AppLogger.LogWarning(Format(message, context)); }
        public static void LogError(string message, params object[] context) { AppLogger.LogError(Format(message, context)); }

        public static void LogException(Exception ex, string message = null, params object[] context)
        {
            AppLogger.LogException(ex);
            if (message != null)
                AppLogger.LogError(Format(message, context));
        }

        private static string Format(string message, object[] context)
        {
            if (context == null || context.Length == 0)
                return message;
            if (message != null && message.Contains("{0}"))
                return string.Format(message, context);
            return message + " [" + string.Join(", ", context.Select(c => Convert.ToString(c))) + "]";
        }
    }
    #endregion
}
