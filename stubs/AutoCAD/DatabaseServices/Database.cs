// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices): a database keeps
// its objects by handle, a transaction opens them, and a drawing is the plain text file that
// DwgFile writes and reads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2
    }

    public enum DwgVersion
    {
        Current = 0
    }

    public enum DuplicateRecordCloning
    {
        NotApplicable = 0,
        Ignore = 1,
        Replace = 2
    }

    // Password and signature settings of a saved drawing; the text drawing has none.
    public sealed class SecurityParameters
    {
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database database, long handle)
        {
            Database = handle == 0 ? null : database;
            Value = handle;
        }

        public static ObjectId Null => new ObjectId();

        public Database Database { get; }

        internal long Value { get; }

        public bool IsNull => Value == 0;

        public bool Equals(ObjectId other) { return Value == other.Value && Database == other.Database; }
        public override bool Equals(object obj) { return obj is ObjectId && Equals((ObjectId)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }

        public override string ToString() { return "(" + Value + ")"; }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public sealed class Database : IDisposable
    {
        private readonly SortedDictionary<long, DBObject> m_objects = new SortedDictionary<long, DBObject>();
        private long m_nextHandle = 1;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (!buildDefaultDrawing)
                return;

            // A new drawing: the model layout and one paper layout, each with its block.
            var layouts = new DBDictionary();
            LayoutDictionaryId = AddObject(layouts, ObjectId.Null);
            AddLayout(layouts, "Model", true, "*Model_Space");
            AddLayout(layouts, "Layout1", false, "*Paper_Space");
            Variables["CTAB"] = "Model";
            Variables["CVPORT"] = 2;
        }

        private void AddLayout(DBDictionary layouts, string name, bool modelType, string blockName)
        {
            var layout = new Layout { LayoutName = name, ModelType = modelType };
            var layoutId = layouts.SetAt(name, layout);
            layout.BlockTableRecordId = AddObject(new BlockTableRecord { Name = blockName, LayoutId = layoutId }, ObjectId.Null);
        }

        public TransactionManager TransactionManager { get; }

        public ObjectId LayoutDictionaryId { get; internal set; }

        public string Filename { get; private set; }

        // The drawing's system variables ($NAME lines of its file).
        internal Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal IEnumerable<DBObject> Objects => m_objects.Values;

        internal ObjectId AddObject(DBObject obj, ObjectId ownerId)
        {
            return AddObject(obj, ownerId, m_nextHandle);
        }

        internal ObjectId AddObject(DBObject obj, ObjectId ownerId, long handle)
        {
            obj.ObjectId = new ObjectId(this, handle);
            obj.OwnerId = ownerId;
            m_objects[handle] = obj;
            m_nextHandle = Math.Max(m_nextHandle, handle + 1);
            return obj.ObjectId;
        }

        internal DBObject GetObjectInternal(ObjectId id)
        {
            DBObject obj;
            if (id.IsNull)
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (id.Database != this || !m_objects.TryGetValue(id.Value, out obj))
                throw new Runtime.Exception(ErrorStatus.WasErased);
            return obj;
        }

        internal ObjectId GetObjectId(long handle)
        {
            return new ObjectId(this, handle);
        }

        public void SaveAs(string fileName, bool bakAndRename, DwgVersion version, SecurityParameters security)
        {
            if (bakAndRename && File.Exists(fileName))
                File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
            DwgFile.Write(this, fileName);
            Filename = Path.GetFullPath(fileName);
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            m_objects.Clear();
            Variables.Clear();
            m_nextHandle = 1;
            DwgFile.Read(this, fileName);
            Filename = Path.GetFullPath(fileName);
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        private readonly Database m_database;

        internal TransactionManager(Database database)
        {
            m_database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(m_database);
        }
    }

    // A transaction opens the objects of its database. The stand-in has no undo: changes made
    // through an object are kept whether or not the transaction is committed.
    public class Transaction : IDisposable
    {
        private readonly Database m_database;

        internal Transaction(Database database)
        {
            m_database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return (id.Database ?? m_database).GetObjectInternal(id);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.ObjectId.IsNull)
                throw new Runtime.Exception(ErrorStatus.NotApplicable, "The object is not in a database.");
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }
}
