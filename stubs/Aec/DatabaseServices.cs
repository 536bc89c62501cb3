// Stand-in for AutoCAD Architecture's base objects (Autodesk.Aec.DatabaseServices): Aec's
// database objects and entities with their styles, overrides and classifications, and the
// object-level helpers (ImpObject, automatic space boundaries, custom operations).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.DatabaseServices
{
    #region Object bases

    // The base of Aec's non-database helper objects (profiles, rings, bodies).
    public abstract class ImpObject : IDisposable
    {
        public virtual void SetToStandard(Database db)
        {
        }

        public virtual void SubSetDatabaseDefaults(Database db)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class DBObject : AcDb.DBObject
    {
        public virtual void SetToStandard(Database db)
        {
        }

        public virtual void SubSetDatabaseDefaults(Database db)
        {
        }

        public ClassificationCollection Classifications { get; internal set; } = new ClassificationCollection();
    }

    public enum AutomaticSpaceBoundary
    {
        No = 0,
        Yes = 1,
        ByStyle = 2
    }

    // An Aec entity: it has a style, an entity coordinate system, a description and
    // per-object overrides, and it can be classified.
    public class Entity : AcDb.Entity
    {
        public ObjectId StyleId { get; set; }

        public string Description { get; set; }

        // The entity coordinate system, kept in the drawing.
        internal Matrix3d EcsMatrix { get; set; } = Matrix3d.Identity;

        public override Matrix3d Ecs => EcsMatrix;

        public OverrideCollection Overrides { get; } = new OverrideCollection();

        // The material overrides in the drawing: component, location and material.
        internal TextLines OverrideLines
        {
            get
            {
                return new TextLines(() => Overrides.OfType<OverrideMaterialAssignment>().Select(o => TextLines.Join(o.ComponentId, o.LocationId, o.MaterialId)),
                    f => Overrides.Add(new OverrideMaterialAssignment((int)TextLines.Number(f, 0), TextLines.Id(this, f, 2)) { LocationId = (int)TextLines.Number(f, 1) }));
            }
            set { }
        }

        public ClassificationCollection Classifications { get; internal set; } = new ClassificationCollection();

        public virtual void SetToStandard(Database db)
        {
        }

        public virtual void SubSetDatabaseDefaults(Database db)
        {
        }

        // Puts the entity on the layer it gets by default: the drawing's current layer.
        public void SetDefaultLayer()
        {
            LayerId = Database.Clayer;
        }
    }

    // A placed Aec entity: its location and axes are its entity coordinate system.
    public class Geo : Entity
    {
        private Modeler.Body m_modelBody;

        // The body that the object's model display shows, in the drawing's coordinates. AutoCAD
        // Architecture's display engine makes it from the object and its style; the stand-in makes
        // it of the object's own data where that gives it, else takes the body that the drawing
        // keeps for the object in its coordinates.
        internal virtual Modeler.Body ModelBody => m_modelBody == null ? new Modeler.Body() : m_modelBody.Copy().Transform(GeoEcs);

        // The kept body in the drawing, a line for each face.
        internal TextLines ModelBodyLines
        {
            get { return new TextLines(() => m_modelBody == null ? Enumerable.Empty<string>() : m_modelBody.ToLines(), f => (m_modelBody = m_modelBody ?? new Modeler.Body()).AddLine(string.Join("\t", f))); }
            set { }
        }

        // The name of the kind of object, as shown to the user.
        public virtual string DisplayName => GetType().Name;

        public virtual System.Drawing.Icon TypeIcon => System.Drawing.SystemIcons.Application;

        public Matrix3d GeoEcs
        {
            get { return EcsMatrix; }
            set { EcsMatrix = value; }
        }

        public override void TransformBy(Matrix3d transform)
        {
            EcsMatrix = transform * EcsMatrix;
        }
    }

    // A named record of an Aec dictionary (styles, definitions).
    public class DictionaryRecord : DBObject
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string AlternateName { get; set; }

        public AutomaticSpaceBoundary AutomaticallyBoundSpaces { get; set; }

        public string Keynote { get; set; }

        // A copy of the record, not in a database, made as a drawing would keep it: its settable
        // properties, the items of its lists of ids or names, and its text lines (components,
        // definitions) read back into the copy.
        internal DictionaryRecord CloneRecord()
        {
            var copy = (DictionaryRecord)Activator.CreateInstance(GetType(), true);
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (property.DeclaringType.Assembly == typeof(AcDb.DBObject).Assembly || property.GetIndexParameters().Length > 0
                    || !property.CanWrite || property.SetMethod.IsPrivate)
                    continue;
                var value = property.GetValue(this);
                if (value is TextLines)
                {
                    var lines = (TextLines)property.GetValue(copy);
                    foreach (var line in ((TextLines)value).ToList())
                        lines.Add(line);
                }
                else if (value is System.Collections.IList)
                {
                    var list = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in (System.Collections.IList)value)
                        list.Add(item);
                    property.SetValue(copy, list);
                }
                else
                    property.SetValue(copy, value);
            }
            return copy;
        }
    }

    // Refers to an object (and a part of it) that an Aec object's attribute came from.
    public class AttributeId
    {
        public AttributeId(ObjectId id, int index)
        {
            Id = new AttributeKey(id, index);
        }

        public AttributeKey Id { get; }
    }

    public class AttributeKey
    {
        public AttributeKey(ObjectId id, int index)
        {
            Id = id;
            Index = index;
        }

        public ObjectId Id { get; }

        public int Index { get; }
    }

    // The note of a record or object: a text kept in its extension dictionary.
    public static class TextNote
    {
        private const string Key = "AEC_TEXT_NOTE";

        public static string GetStandardNote(AcDb.DBObject obj)
        {
            if (obj.ExtensionDictionary.IsNull)
                return string.Empty;
            var id = ((DBDictionary)obj.ExtensionDictionary.GetObject(OpenMode.ForRead)).GetAt(Key);
            if (id.IsNull)
                return string.Empty;
            var data = ((Xrecord)id.GetObject(OpenMode.ForRead)).Data;
            return data == null ? string.Empty : string.Concat(data.AsArray().Select(v => Convert.ToString(v.Value)));
        }

        public static void SetStandardNote(AcDb.DBObject obj, string note)
        {
            obj.CreateExtensionDictionary();
            ((DBDictionary)obj.ExtensionDictionary.GetObject(OpenMode.ForWrite)).SetAt(Key, new Xrecord { Data = new ResultBuffer(new TypedValue(1, note) /* 1: text */) });
        }
    }

    // A custom operation of a body (walls and slabs keep their added and subtracted bodies).
    public enum Operation
    {
        Additive = 0,
        Subtractive = 1
    }

    // The lines that a drawing keeps for data that is no simple property (components, definitions):
    // written from the owner's data and read back into it one line at a time. Fields are separated
    // by tabs; ids are written as handles.
    internal sealed class TextLines : System.Collections.Generic.IEnumerable<string>
    {
        private static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;
        private readonly Func<IEnumerable<string>> m_write;
        private readonly Action<string[]> m_read;

        public TextLines(Func<IEnumerable<string>> write, Action<string[]> read)
        {
            m_write = write;
            m_read = read;
        }

        public void Add(string line)
        {
            m_read(line.Split('\t'));
        }

        public IEnumerator<string> GetEnumerator() { return m_write().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public static string Join(params object[] fields)
        {
            return string.Join("\t", fields.Select(f => f is ObjectId ? ((ObjectId)f).Handle.Value.ToString(Invariant)
                : f is double ? ((double)f).ToString("R", Invariant) : Convert.ToString(f, Invariant)));
        }

        public static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index] : string.Empty;
        }

        public static double Number(string[] fields, int index)
        {
            return index < fields.Length && fields[index].Length > 0 ? double.Parse(fields[index], Invariant) : 0;
        }

        public static ObjectId Id(AcDb.DBObject owner, string[] fields, int index)
        {
            var handle = Number(fields, index);
            // A record's copy that is no database's yet refers to the working drawing's objects.
            return handle == 0 ? ObjectId.Null : (owner.Database ?? HostApplicationServices.WorkingDatabase).GetObjectId(true, new Handle((long)handle), 0);
        }
    }

    #endregion

    #region Overrides and classifications

    // A per-object change of what the style says.
    public class Override
    {
    }

    // An override that gives a component of the object another material.
    public class OverrideMaterialAssignment : Override
    {
        public OverrideMaterialAssignment()
        {
        }

        public OverrideMaterialAssignment(int componentId, ObjectId materialId)
        {
            ComponentId = componentId;
            MaterialId = materialId;
        }

        public int ComponentId { get; set; }

        public int LocationId { get; set; }

        public ObjectId MaterialId { get; set; }
    }

    public class OverrideCollection : List<Override>
    {
    }

    // A classification of a classification definition.
    public class Classification : DBObject
    {
        public ObjectId OwningSystemId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    // The classifications of an object (ids of Classification objects).
    public class ClassificationCollection : List<ObjectId>
    {
    }

    #endregion
}
