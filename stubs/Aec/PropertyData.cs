// Stand-in for AutoCAD Architecture's property data (Autodesk.Aec.PropertyData and
// Autodesk.Aec.PropertyData.DatabaseServices): property set definitions with their property
// definitions, data formats, and the property sets that objects carry in their extension
// dictionaries with a value for each property.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Autodesk.Aec.BaseInterface;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Autodesk.Aec.PropertyData
{
    /// <summary>
    /// Property set definitions hold their property definitions in a list that hands out ids, and a
    /// property set stores its values as "id=value" strings that it reads back through its
    /// definition, falling back to each default. PropertyDataServices files each set in the
    /// object's extension dictionary, or in a block reference's under a "NESTED" key for an object
    /// seen through it.
    /// </summary>
    public enum DataType
    {
        Text = 0,
        Integer = 1,
        Real = 2,
        TrueFalse = 3,
        AutoIncrement = 4,
        AlphaIncrement = 5,
        List = 6,
        Boolean = 7,
        YesNo = 8,
        Logical = 9,
        LogicalString = 10,
        Equals = 11
    }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    #region Definitions

    // One property of a property set definition: its name, type, default and how it shows.
    public class PropertyDefinition : ImpObject
    {
        public int Id { get; internal set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DataType DataType { get; set; }

        public object DefaultData { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsReadOnly { get; set; }

        public ObjectId FormatId { get; set; }

        // An automatic property reads its value from the object: the class and the source.
        public bool Automatic { get; private set; }

        public string AutomaticClassName { get; private set; }

        public string AutomaticSource { get; private set; }

        public void SetAutomaticData(string className, string source)
        {
            Automatic = true;
            AutomaticClassName = className;
            AutomaticSource = source;
        }
    }

    // A property whose value is read from another property of the object's location (the space
    // or zone the object lies in): the class it applies to and the definition read there.
    public class PropertyDefinitionLocation : PropertyDefinition
    {
        public Autodesk.AutoCAD.Runtime.RXClass AppliesTo { get; set; }

        public ObjectId PropertySetDefinitionId { get; set; }

        public uint PropertyDefinitionId { get; set; }
    }

    public class PropertyDefinitionCollection : List<PropertyDefinition>
    {
        private readonly PropertySetDefinition m_owner;

        internal PropertyDefinitionCollection(PropertySetDefinition owner)
        {
            m_owner = owner;
        }

        // Adds the definition with the next free id.
        public new void Add(PropertyDefinition definition)
        {
            definition.Id = Count == 0 ? 1 : this.Max(d => d.Id) + 1;
            base.Add(definition);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        public int IndexOf(string name)
        {
            return FindIndex(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PropertySetDefinition : DictionaryRecord
    {
        public PropertySetDefinition()
        {
            Definitions = new PropertyDefinitionCollection(this);
        }

        public PropertyDefinitionCollection Definitions { get; }

        // The definitions in the drawing: id, name, description, type, visible, read-only, default,
        // automatic class and source.
        internal TextLines DefinitionLines
        {
            get
            {
                return new TextLines(() => Definitions.Select(d => TextLines.Join(d.Id, d.Name, d.Description, d.DataType, d.IsVisible, d.IsReadOnly, d.DefaultData,
                    d.Automatic ? d.AutomaticClassName : "", d.Automatic ? d.AutomaticSource : "")), f =>
                {
                    var definition = new PropertyDefinition { Name = TextLines.Field(f, 1), Description = TextLines.Field(f, 2),
                        DataType = (DataType)Enum.Parse(typeof(DataType), TextLines.Field(f, 3)), IsVisible = TextLines.Field(f, 4) == "True",
                        IsReadOnly = TextLines.Field(f, 5) == "True", DefaultData = TextLines.Field(f, 6) };
                    if (TextLines.Field(f, 7).Length > 0)
                        definition.SetAutomaticData(TextLines.Field(f, 7), TextLines.Field(f, 8));
                    Definitions.Add(definition);
                    definition.Id = (int)TextLines.Number(f, 0);
                });
            }
            set
            {
            }
        }

        // The class names (or style class names) of the objects that property sets of it attach to.
        public StringCollection AppliesToFilter { get; internal set; } = new StringCollection();

        public bool AppliesToStyles { get; set; }

        public void SetAppliesToFilter(StringCollection filter, bool appliesToStyles)
        {
            AppliesToFilter.Clear();
            foreach (var name in filter)
                AppliesToFilter.Add(name);
            AppliesToStyles = appliesToStyles;
        }
    }

    public class DictionaryPropertySetDefinitions : Dictionary
    {
        public DictionaryPropertySetDefinitions(Database database) : base(database, "AEC_PROPERTY_SET_DEFS") { }
    }

    // How property values show: their units among others.
    public class PropertyDataFormat : DictionaryRecord
    {
        public UnitType UnitType { get; private set; } = new UnitType();
    }

    public class DictionaryPropertyDataFormat : Dictionary
    {
        public DictionaryPropertyDataFormat(Database database) : base(database, "AEC_PROPERTY_FORMAT_DEFS") { }
    }

    #endregion

    #region Property sets

    public class PropertyValueUnitPair
    {
        public PropertyValueUnitPair(object value, UnitType unit)
        {
            Value = value;
            Unit = unit;
        }

        public object Value { get; }

        public UnitType Unit { get; }
    }

    // The value of one property of a property set.
    public class PropertySetData
    {
        private object m_data;

        public PropertySetData(PropertyDefinition definition, object data)
        {
            Id = definition.Id;
            Name = definition.Name;
            DataType = definition.DataType;
            m_data = data;
        }

        public int Id { get; }

        public string Name { get; }

        public DataType DataType { get; }

        public UnitType UnitType { get; set; } = new UnitType();

        public object GetData()
        {
            return m_data;
        }

        public void SetData(object data)
        {
            m_data = data;
        }
    }

    public class PropertySetDataCollection : List<PropertySetData>
    {
    }

    // The values of the properties of one property set definition, attached to an object.
    public class PropertySet : Autodesk.Aec.DatabaseServices.DBObject
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public ObjectId PropertySetDefinition { get; set; }

        public string PropertySetDefinitionName => ((PropertySetDefinition)PropertySetDefinition.GetObject(OpenMode.ForRead)).Name;

        // The values in the drawing, "id=value" one a line.
        internal List<string> Values { get; set; } = new List<string>();

        private PropertySetDefinition Definition => (PropertySetDefinition)PropertySetDefinition.GetObject(OpenMode.ForRead);

        public PropertySetDataCollection PropertySetData
        {
            get
            {
                var data = new PropertySetDataCollection();
                foreach (var definition in Definition.Definitions)
                    data.Add(new PropertySetData(definition, GetAt(definition.Id)));
                return data;
            }
        }

        public PropertySetData GetPropertySetDataAt(int id)
        {
            return PropertySetData.FirstOrDefault(d => d.Id == id);
        }

        public int PropertyNameToId(string name)
        {
            var definition = Definition.Definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            if (definition == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound, name);
            return definition.Id;
        }

        // The value of the property: the one set, else the definition's default.
        public object GetAt(int id)
        {
            var definition = Definition.Definitions.FirstOrDefault(d => d.Id == id);
            if (definition == null)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound, id.ToString(Invariant));
            var text = Values.FirstOrDefault(v => v.StartsWith(id.ToString(Invariant) + "=", StringComparison.Ordinal));
            // An automatic property gives its stored value or its default here; the stub never
            // reads it from the object, unlike AEC, which evaluates automatic properties for the
            // object.
            return text == null ? definition.DefaultData : Parse(definition.DataType, text.Substring(text.IndexOf('=') + 1));
        }

        public void SetAt(int id, object value)
        {
            GetAt(id);
            Values.RemoveAll(v => v.StartsWith(id.ToString(Invariant) + "=", StringComparison.Ordinal));
            Values.Add(id.ToString(Invariant) + "=" + Convert.ToString(value, Invariant));
        }

        // Keeps the values of the definition's properties only.
        public void Synchronize(PropertySetDefinition definition, DBObject owner)
        {
            var ids = definition.Definitions.Select(d => d.Id.ToString(Invariant) + "=").ToList();
            Values.RemoveAll(v => !ids.Any(id => v.StartsWith(id, StringComparison.Ordinal)));
        }

        // The value as seen on an object through the given path of block references.
        public PropertyValueUnitPair GetValueAndUnitAt(ObjectId objectId, ObjectIdCollection path, int id)
        {
            // The object and the path are ignored, so this gives the same as
            // GetValueAndUnitAt(id), unlike AEC, which evaluates the value as seen on that object.
            return GetValueAndUnitAt(id);
        }

        public PropertyValueUnitPair GetValueAndUnitAt(int id)
        {
            // The unit is always a new UnitType whatever the property's data format, unlike AEC,
            // which gives the unit that goes with the property's value.
            return new PropertyValueUnitPair(GetAt(id), new UnitType());
        }

        private static object Parse(DataType type, string text)
        {
            switch (type)
            {
                case DataType.Integer:
                case DataType.AutoIncrement:
                    return int.Parse(text, Invariant);
                case DataType.Real:
                    return double.Parse(text, Invariant);
                case DataType.TrueFalse:
                case DataType.Boolean:
                case DataType.YesNo:
                    return bool.Parse(text);
                default:
                    return text;
            }
        }
    }

    // The property sets of objects: kept in the object's extension dictionary, one for each definition.
    public static class PropertyDataServices
    {
        private const string SetsKey = "AEC_PROPERTY_SETS";

        private static DBDictionary Sets(DBObject obj, bool create)
        {
            if (obj.ExtensionDictionary.IsNull)
            {
                if (!create)
                    return null;
                obj.CreateExtensionDictionary();
            }
            var extension = (DBDictionary)obj.ExtensionDictionary.GetObject(OpenMode.ForRead);
            var id = extension.GetAt(SetsKey);
            if (id.IsNull)
            {
                if (!create)
                    return null;
                id = extension.SetAt(SetsKey, new DBDictionary());
            }
            return (DBDictionary)id.GetObject(OpenMode.ForRead);
        }

        public static ObjectIdCollection GetPropertySets(DBObject obj)
        {
            var ids = new ObjectIdCollection();
            var sets = Sets(obj, false);
            if (sets != null)
                foreach (var entry in sets.Where(e => !e.Key.StartsWith("NESTED", StringComparison.Ordinal)))
                    ids.Add(entry.Value);
            return ids;
        }

        // The object's property set of the definition; KeyNotFound where it has none.
        public static ObjectId GetPropertySet(DBObject obj, ObjectId propertySetDefinitionId)
        {
            var id = FindPropertySet(obj, propertySetDefinitionId);
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.KeyNotFound, Key(propertySetDefinitionId));
            return id;
        }

        private static ObjectId FindPropertySet(DBObject obj, ObjectId propertySetDefinitionId)
        {
            var sets = Sets(obj, false);
            return sets == null ? ObjectId.Null : sets.GetAt(Key(propertySetDefinitionId));
        }

        public static ObjectId AddPropertySet(DBObject obj, ObjectId propertySetDefinitionId)
        {
            var id = FindPropertySet(obj, propertySetDefinitionId);
            return id.IsNull ? Sets(obj, true).SetAt(Key(propertySetDefinitionId), new PropertySet { PropertySetDefinition = propertySetDefinitionId }) : id;
        }

        public static void RemovePropertySet(DBObject obj, ObjectId propertySetDefinitionId)
        {
            var sets = Sets(obj, false);
            if (sets != null && !sets.GetAt(Key(propertySetDefinitionId)).IsNull)
                sets.Remove(Key(propertySetDefinitionId));
        }

        // The property sets of an object as it is seen through a block reference (in an xref or a
        // block): kept with the reference, under the object's handle.
        public static ObjectIdCollection GetPropertySets(ObjectId objectId, ObjectId blockReferenceId, ObjectIdCollection insertPath)
        {
            // The insert path is ignored here, and the sets are keyed only by the object and the
            // given block reference, unlike AEC, which uses the whole path to find the nested
            // object.
            var owner = Nested(objectId, blockReferenceId, false);
            return owner == null ? new ObjectIdCollection() : GetPropertySets(owner);
        }

        public static ObjectId AddPropertySet(ObjectId objectId, ObjectId blockReferenceId, ObjectIdCollection insertPath, ObjectId propertySetDefinitionId)
        {
            return AddPropertySet(Nested(objectId, blockReferenceId, true), propertySetDefinitionId);
        }

        private static DBObject Nested(ObjectId objectId, ObjectId blockReferenceId, bool create)
        {
            if (blockReferenceId.IsNull)
                return objectId.GetObject(OpenMode.ForRead);
            var reference = blockReferenceId.GetObject(OpenMode.ForRead);
            var sets = Sets(reference, create);
            if (sets == null)
                return null;
            var key = "NESTED" + objectId;
            var id = sets.GetAt(key);
            if (id.IsNull)
            {
                if (!create)
                    return null;
                id = sets.SetAt(key, new Xrecord());
            }
            return id.GetObject(OpenMode.ForRead);
        }

        private static string Key(ObjectId definitionId)
        {
            return ((PropertySetDefinition)definitionId.GetObject(OpenMode.ForRead)).Name;
        }
    }

    #endregion
}
