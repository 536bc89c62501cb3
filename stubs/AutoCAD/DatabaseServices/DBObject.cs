// Stand-in for AutoCAD's database objects (Autodesk.AutoCAD.DatabaseServices): objects with an
// owner and an extension dictionary, that are opened for read or write and erased; dictionaries
// of named entries, and Xrecords of typed values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class DBObject : Drawable
    {
        public ObjectId ObjectId { get; internal set; }

        public ObjectId OwnerId { get; internal set; }

        public Database Database => ObjectId.Database;

        public ObjectId ExtensionDictionary { get; internal set; }

        public DuplicateRecordCloning MergeStyle { get; set; }

        public ObjectId Id => ObjectId;

        public Handle Handle => ObjectId.Handle;

        public bool IsErased { get; private set; }

        // How the object was last opened; the stand-in does not keep objects from being changed
        // when they are open for read.
        [Transient]
        internal OpenMode OpenMode { get; set; } = OpenMode.ForWrite;

        public void UpgradeOpen() { OpenMode = OpenMode.ForWrite; }

        public void DowngradeOpen() { OpenMode = OpenMode.ForRead; }

        public void Erase()
        {
            if (ObjectId.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "The object is not in a database.");
            IsErased = true;
        }

        // A copy of the object that is in no database.
        public override object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.ObjectId = ObjectId.Null;
            copy.OwnerId = ObjectId.Null;
            copy.ExtensionDictionary = ObjectId.Null;
            return copy;
        }

        public void CreateExtensionDictionary()
        {
            if (!ExtensionDictionary.IsNull)
                return;
            if (ObjectId.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "The object is not in a database.");
            ExtensionDictionary = Database.AddObject(new DBDictionary(), ObjectId);
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }
    }

    // A dictionary of named objects; its keys are case-insensitive, as in AutoCAD.
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        // The entries in their order, one "Entry=name,handle" line each in the drawing file.
        internal List<DBDictionaryEntry> Entry { get; set; } = new List<DBDictionaryEntry>();

        public ObjectId GetAt(string entryName)
        {
            var index = IndexOf(entryName);
            return index < 0 ? ObjectId.Null : Entry[index].Value;
        }

        // Adds the object to the database, if it isn't there yet, and names it in the dictionary.
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (string.IsNullOrEmpty(searchKey))
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidKey);
            if (newValue.ObjectId.IsNull)
                Database.AddObject(newValue, ObjectId);
            var entry = new DBDictionaryEntry(searchKey, newValue.ObjectId);
            var index = IndexOf(searchKey);
            if (index < 0)
                Entry.Add(entry);
            else
                Entry[index] = entry;
            return newValue.ObjectId;
        }

        public int Count => Entry.Count;

        public bool Contains(string entryName) { return IndexOf(entryName) >= 0; }

        // Takes the entry out of the dictionary; the object stays in the database.
        public ObjectId Remove(string key)
        {
            var index = IndexOf(key);
            if (index < 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, key);
            var id = Entry[index].Value;
            Entry.RemoveAt(index);
            return id;
        }

        public void Remove(ObjectId id)
        {
            Entry.RemoveAll(entry => entry.Value == id);
        }

        private int IndexOf(string key)
        {
            return Entry.FindIndex(entry => string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() { return Entry.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // DXF group codes, the type codes of typed values.
    public enum DxfCode
    {
        Invalid = -9999,
        Start = 0,
        Text = 1,
        BlockName = 2,
        Handle = 5,
        LinetypeName = 6,
        LayerName = 8,
        XCoordinate = 10,
        Real = 40,
        Color = 62,
        Int16 = 70,
        Int32 = 90,
        Bool = 290,
        SoftPointerId = 330,
        HardPointerId = 340,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataReal = 1040,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }

        public object Value { get; }

        public override string ToString() { return "(" + TypeCode + "," + Value + ")"; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> m_values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            m_values.AddRange(values);
        }

        public void Add(TypedValue value) { m_values.Add(value); }

        public TypedValue[] AsArray() { return m_values.ToArray(); }

        public IEnumerator<TypedValue> GetEnumerator() { return m_values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }
}
