// Stand-in for AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices): a database keeps
// its objects by handle, a transaction opens them, and a drawing is the plain text file that
// DwgFile writes and reads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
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

        // An id of no database, from the old native pointer that stood for it.
        public ObjectId(IntPtr id)
            : this(null, id.ToInt64())
        {
        }

        public static ObjectId Null => new ObjectId();

        public Database Database { get; }

        internal long Value { get; }

        // The id itself, as the collections of AutoCAD Architecture's objects hand ids out.
        public ObjectId Id => this;

        public bool IsNull => Value == 0;

        public Handle Handle => new Handle(Value);

        // Whether the id names an object of its database, erased or not.
        public bool IsValid => !IsNull && Database != null && Database.TryGetObject(this) != null;

        public bool IsErased => IsValid && Database.TryGetObject(this).IsErased;

        public bool IsEffectivelyErased
        {
            get
            {
                for (var id = this; !id.IsNull; id = id.Database.TryGetObject(id)?.OwnerId ?? Null)
                    if (id.IsErased)
                        return true;
                return false;
            }
        }

        public RXClass ObjectClass => IsValid ? Database.TryGetObject(this).GetRXClass() : null;

        public DBObject GetObject(OpenMode mode)
        {
            if (Database == null)
                throw new Runtime.Exception(IsNull ? ErrorStatus.NullObjectId : ErrorStatus.WasErased);
            return Database.TransactionManager.GetObject(this, mode);
        }

        public bool Equals(ObjectId other) { return Value == other.Value && Database == other.Database; }
        public override bool Equals(object obj) { return obj is ObjectId && Equals((ObjectId)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Equals(b); }
        public static bool operator !=(ObjectId a, ObjectId b) { return !a.Equals(b); }

        public override string ToString() { return "(" + Value + ")"; }
    }

    // A database handle: the object's number in its drawing, written in hexadecimal.
    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public bool Equals(Handle other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is Handle && Equals((Handle)obj); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public static bool operator ==(Handle a, Handle b) { return a.Value == b.Value; }
        public static bool operator !=(Handle a, Handle b) { return a.Value != b.Value; }

        public override string ToString() { return Value.ToString("X"); }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection()
        {
        }

        public ObjectIdCollection(ObjectId[] ids)
            : base(new List<ObjectId>(ids))
        {
        }
    }

    public sealed class Database : RXObject
    {
        private readonly SortedDictionary<long, DBObject> m_objects = new SortedDictionary<long, DBObject>();
        private long m_nextHandle = 1;
        private ObjectId m_blockTableId, m_layerTableId, m_namedObjectsDictionaryId;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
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

        // A drawing's identity, kept when it is saved under another name.
        public string FingerprintGuid { get; set; }

        // The symbol tables and the named objects dictionary; a drawing that has none yet (one
        // written by hand) gets them when they are first asked for: the block table then holds
        // the blocks that have no owner, the layer table layer "0", the dictionary the layouts.
        public ObjectId BlockTableId
        {
            get
            {
                if (m_blockTableId.IsNull)
                {
                    var blocks = Objects.OfType<BlockTableRecord>().Where(block => block.OwnerId.IsNull).ToList();
                    m_blockTableId = AddObject(new BlockTable(), ObjectId.Null);
                    foreach (var block in blocks)
                        block.OwnerId = m_blockTableId;
                    if (!blocks.Any(block => string.Equals(block.Name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase)))
                        AddObject(new BlockTableRecord { Name = BlockTableRecord.ModelSpace }, m_blockTableId);
                }
                return m_blockTableId;
            }
            internal set { m_blockTableId = value; }
        }

        public ObjectId LayerTableId
        {
            get
            {
                if (m_layerTableId.IsNull)
                {
                    m_layerTableId = AddObject(new LayerTable(), ObjectId.Null);
                    AddObject(new LayerTableRecord { Name = "0" }, m_layerTableId);
                }
                return m_layerTableId;
            }
            internal set { m_layerTableId = value; }
        }

        public ObjectId NamedObjectsDictionaryId
        {
            get
            {
                if (m_namedObjectsDictionaryId.IsNull)
                {
                    var named = new DBDictionary();
                    m_namedObjectsDictionaryId = AddObject(named, ObjectId.Null);
                    if (!LayoutDictionaryId.IsNull)
                    {
                        named.Entry.Add(new DBDictionaryEntry("ACAD_LAYOUT", LayoutDictionaryId));
                        GetObjectInternal(LayoutDictionaryId).OwnerId = m_namedObjectsDictionaryId;
                    }
                }
                return m_namedObjectsDictionaryId;
            }
            internal set { m_namedObjectsDictionaryId = value; }
        }

        // The current layer: the layer that the CLAYER variable names, else layer "0".
        [Transient]
        public ObjectId Clayer
        {
            get
            {
                var layers = (LayerTable)GetObjectInternal(LayerTableId);
                object name;
                return Variables.TryGetValue("CLAYER", out name) && layers.Has(name.ToString()) ? layers[name.ToString()] : layers["0"];
            }
            set { Variables["CLAYER"] = ((LayerTableRecord)GetObjectInternal(value)).Name; }
        }

        public ObjectId CurrentSpaceId => ((BlockTable)GetObjectInternal(BlockTableId))[BlockTableRecord.ModelSpace];

        // The geographic location of the drawing: the GeoLocationData object that its named objects
        // dictionary holds under ACAD_GEOGRAPHICDATA.
        public ObjectId GeoDataObject
        {
            get
            {
                var id = ((DBDictionary)GetObjectInternal(NamedObjectsDictionaryId)).GetAt(GeoLocationData.DictionaryKey);
                if (id.IsNull)
                    throw new Runtime.Exception(ErrorStatus.KeyNotFound, "The drawing has no geographic location.");
                return id;
            }
        }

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

        // Takes the object out of the database altogether, as an aborted transaction does.
        internal void RemoveObject(DBObject obj)
        {
            m_objects.Remove(obj.ObjectId.Value);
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

        internal DBObject TryGetObject(ObjectId id)
        {
            DBObject obj;
            return id.Database == this && m_objects.TryGetValue(id.Value, out obj) ? obj : null;
        }

        internal ObjectId GetObjectId(long handle)
        {
            return new ObjectId(this, handle);
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (m_objects.ContainsKey(objHandle.Value))
                return new ObjectId(this, objHandle.Value);
            return createIfNotFound ? new ObjectId(this, objHandle.Value) : ObjectId.Null;
        }

        // Leaves in the collection only the ids that no object of the drawing refers to (by an id
        // property or a dictionary entry), which can be erased safely.
        public void Purge(ObjectIdCollection ids)
        {
            var referenced = new HashSet<ObjectId>();
            foreach (var obj in Objects.Where(o => !o.IsErased))
                foreach (var id in DwgFile.References(obj))
                    if (id != obj.ObjectId)
                        referenced.Add(id);
            foreach (var id in ids.Where(referenced.Contains).ToList())
                ids.Remove(id);
        }

        // A block of the block table that references the drawing file: its id, for block references to insert.
        public ObjectId AttachXref(string fileName, string blockName)
        {
            var blockTable = (BlockTable)GetObjectInternal(BlockTableId);
            return blockTable.Add(new BlockTableRecord { Name = blockName, PathName = fileName });
        }

        public void SaveAs(string fileName, bool bakAndRename, DwgVersion version, SecurityParameters security)
        {
            if (bakAndRename && File.Exists(fileName))
                File.Copy(fileName, Path.ChangeExtension(fileName, ".bak"), true);
            DwgFile.Write(this, fileName);
            Filename = Path.GetFullPath(fileName);
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            SaveAs(fileName, false, version, null);
        }

        public void SaveAs(string fileName, SecurityParameters security)
        {
            SaveAs(fileName, false, DwgVersion.Current, security);
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            m_objects.Clear();
            Variables.Clear();
            m_nextHandle = 1;
            m_blockTableId = m_layerTableId = m_namedObjectsDictionaryId = ObjectId.Null;
            DwgFile.Read(this, fileName);
            Filename = Path.GetFullPath(fileName);

            // AutoCAD Architecture keeps its data on the drawing in model space's extension
            // dictionary, which its drawings have: one is made where the file has none.
            GetObjectInternal(CurrentSpaceId).CreateExtensionDictionary();
        }

    }

    public class TransactionManager
    {
        private readonly Database m_database;
        private readonly List<Transaction> m_transactions = new List<Transaction>();

        internal TransactionManager(Database database)
        {
            m_database = database;
        }

        public Transaction TopTransaction => m_transactions.LastOrDefault();

        public Transaction StartTransaction()
        {
            return Started(new Transaction(m_database, this));
        }

        public OpenCloseTransaction StartOpenCloseTransaction()
        {
            return (OpenCloseTransaction)Started(new OpenCloseTransaction(m_database, this));
        }

        private Transaction Started(Transaction transaction)
        {
            m_transactions.Add(transaction);
            return transaction;
        }

        internal void Ended(Transaction transaction)
        {
            m_transactions.Remove(transaction);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return GetObject(id, mode, openErased, false); }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var obj = (id.Database ?? m_database).GetObjectInternal(id);
            if (obj.IsErased && !openErased)
                throw new Runtime.Exception(ErrorStatus.WasErased);
            obj.OpenMode = mode;
            return obj;
        }

        // Makes the top transaction answer for the new object.
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (TopTransaction == null)
                throw new Runtime.Exception(ErrorStatus.NotApplicable, "No transaction is active.");
            TopTransaction.AddNewlyCreatedDBObject(obj, add);
        }
    }

    // A transaction opens the objects of its database. The stand-in's undo reaches only as far
    // as the objects that were added to the transaction as newly created: aborting it (or
    // disposing of it uncommitted) takes them out of the database again; changes made through
    // other objects are kept whether or not the transaction is committed.
    public class Transaction : RXObject
    {
        private readonly Database m_database;
        private readonly List<DBObject> m_newObjects = new List<DBObject>();
        private bool m_ended;

        internal Transaction(Database database, TransactionManager manager)
        {
            m_database = database;
            TransactionManager = manager;
        }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return TransactionManager.GetObject(id, mode); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return TransactionManager.GetObject(id, mode, openErased); }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.ObjectId.IsNull)
                throw new Runtime.Exception(ErrorStatus.NotApplicable, "The object is not in a database.");
            if (add)
                m_newObjects.Add(obj);
            else
                m_newObjects.Remove(obj);
        }

        public void Commit()
        {
            m_newObjects.Clear();
            End();
        }

        public void Abort()
        {
            foreach (var obj in m_newObjects)
                obj.Database?.RemoveObject(obj);
            m_newObjects.Clear();
            End();
        }

        private void End()
        {
            m_ended = true;
            TransactionManager.Ended(this);
        }

        protected override void DeleteUnmanagedObject()
        {
            if (!m_ended)
                Abort();
        }
    }

    // A transaction that opens and closes objects one by one; the same to the stand-in.
    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(Database database, TransactionManager manager)
            : base(database, manager)
        {
        }
    }
}
