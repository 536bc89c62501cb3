// Stand-in for AutoCAD's symbol tables (Autodesk.AutoCAD.DatabaseServices): tables of named
// records (the block table and the layer table), blocks that own entities, external references
// (blocks whose PathName names another drawing, loaded when asked for) and layers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum XrefStatus
    {
        NotAnXref = 0,
        Resolved = 1,
        Unloaded = 2,
        Unreferenced = 3,
        FileNotFound = 4,
        Unresolved = 5
    }

    // A table of named records: the records it owns; names are case-insensitive, as in AutoCAD.
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private IEnumerable<SymbolTableRecord> Records =>
            Database.Objects.OfType<SymbolTableRecord>().Where(record => record.OwnerId == ObjectId && !record.IsErased);

        public ObjectId this[string key]
        {
            get
            {
                var record = Records.FirstOrDefault(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
                if (record == null)
                    throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, key);
                return record.ObjectId;
            }
        }

        public bool Has(string key) { return Records.Any(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase)); }

        // Adds the record to the database and to the table.
        public ObjectId Add(SymbolTableRecord value)
        {
            if (string.IsNullOrEmpty(value.Name))
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "A record needs a name.");
            if (Has(value.Name))
                throw new Runtime.Exception(Runtime.ErrorStatus.DuplicateRecordName, value.Name);
            return Database.AddObject(value, ObjectId);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return Records.Select(r => r.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    // A block: the entities that it owns, in the order of their handles.
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private Database m_xrefDatabase;

        public ObjectId LayoutId { get; internal set; }

        public Point3d Origin { get; set; }

        // The drawing of an external reference, with its path as the user gave it.
        public string PathName { get; set; }

        public bool IsFromExternalReference => !string.IsNullOrEmpty(PathName);

        public bool IsFromOverlayReference { get; set; }

        public bool IsUnloaded { get; set; }

        public XrefStatus XrefStatus
        {
            get
            {
                if (!IsFromExternalReference)
                    return XrefStatus.NotAnXref;
                if (IsUnloaded)
                    return XrefStatus.Unloaded;
                if (FindXrefFile() == null)
                    return XrefStatus.FileNotFound;
                return GetBlockReferenceIds(true, false).Count == 0 ? XrefStatus.Unreferenced : XrefStatus.Resolved;
            }
        }

        // The xref's file: its path as it is, else beside the host drawing.
        private string FindXrefFile()
        {
            if (File.Exists(PathName))
                return Path.GetFullPath(PathName);
            var host = Database?.Filename;
            var beside = host == null ? null : Path.Combine(Path.GetDirectoryName(host), Path.GetFileName(PathName));
            return beside != null && File.Exists(beside) ? beside : null;
        }

        // The xref's drawing, read on the first call; null for a block that is no xref, or one
        // whose drawing is not found.
        public Database GetXrefDatabase(bool includeUnresolved)
        {
            if (!IsFromExternalReference || IsUnloaded)
                return null;
            if (m_xrefDatabase == null)
            {
                var file = FindXrefFile();
                if (file == null)
                    return null;
                m_xrefDatabase = new Database(false, true);
                m_xrefDatabase.ReadDwgFile(file, FileShare.Read, true, null);
            }
            return m_xrefDatabase;
        }

        // The draw order table: the ACAD_SORTENTS entry of the block's extension dictionary.
        public ObjectId DrawOrderTableId =>
            ExtensionDictionary.IsNull ? ObjectId.Null : ((DBDictionary)Database.GetObjectInternal(ExtensionDictionary)).GetAt("ACAD_SORTENTS");

        // Adds the entity to the database, owned by this block.
        public ObjectId AppendEntity(Entity entity)
        {
            if (ObjectId.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.NotApplicable, "The block is not in a database.");
            if (!entity.ObjectId.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "The entity is in a database already.");
            if (entity.LayerId.IsNull)
                entity.LayerId = Database.Clayer;
            return Database.AddObject(entity, ObjectId);
        }

        // The references to the block in the drawing.
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            return new ObjectIdCollection(Database.Objects.OfType<BlockReference>()
                .Where(reference => reference.BlockTableRecord == ObjectId && !reference.IsErased).Select(reference => reference.ObjectId).ToArray());
        }

        // The entities of the block; those of an xref are the ones of its drawing's model space.
        public BlockTableRecordEnumerator GetEnumerator()
        {
            var xref = GetXrefDatabase(false);
            if (xref != null)
                return ((BlockTableRecord)xref.GetObjectInternal(xref.CurrentSpaceId)).GetEnumerator();
            return new BlockTableRecordEnumerator(Database.Objects.Where(obj => obj is Entity && obj.OwnerId == ObjectId && !obj.IsErased).Select(obj => obj.ObjectId).ToList());
        }

        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() { return GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private readonly List<ObjectId> m_ids;
        private int m_index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            m_ids = ids;
        }

        public ObjectId Current => m_ids[m_index];
        object IEnumerator.Current => Current;

        public bool MoveNext() { return ++m_index < m_ids.Count; }

        public void Reset() { m_index = -1; }

        public void Dispose()
        {
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);

        public string Description { get; set; }

        public bool IsOff { get; set; }

        public bool IsFrozen { get; set; }
    }
}
