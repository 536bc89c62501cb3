// Stand-in for AutoCAD's database objects (Autodesk.AutoCAD.DatabaseServices): objects with an
// owner and an extension dictionary, dictionaries of named entries, and Xrecords of typed values.
using System;
using System.Collections;
using System.Collections.Generic;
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

        public void CreateExtensionDictionary()
        {
            if (!ExtensionDictionary.IsNull)
                return;
            if (ObjectId.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "The object is not in a database.");
            ExtensionDictionary = Database.AddObject(new DBDictionary(), ObjectId);
        }
    }

    public abstract class Entity : DBObject
    {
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

        private int IndexOf(string key)
        {
            return Entry.FindIndex(entry => string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() { return Entry.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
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
