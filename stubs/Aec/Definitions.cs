// Stand-in for AutoCAD Architecture's definitions and display system (Autodesk.Aec.DatabaseServices):
// the Aec dictionaries that keep named records (styles, definitions) in the drawing's named-objects
// dictionary, material, profile, classification and multi-view block definitions, mass elements
// and multi-view block references, display representations, display sets and display properties.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.DatabaseServices
{
    #region Dictionaries

    // A dictionary of named records of one kind, kept under its own name in the drawing's
    // named-objects dictionary. A standard record ("Standard") is made on first demand.
    public abstract class Dictionary : IDisposable
    {
        public const string StandardName = "Standard";

        private readonly string m_name;

        protected Dictionary(Database database, string name)
        {
            Database = database;
            m_name = name;
        }

        public Database Database { get; }

        // The DBDictionary of the records, made when it is missing.
        protected DBDictionary Records_()
        {
            var named = (DBDictionary)Database.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            var id = named.GetAt(m_name);
            if (id.IsNull)
                id = named.SetAt(m_name, new DBDictionary());
            return (DBDictionary)id.GetObject(OpenMode.ForRead);
        }

        public ObjectIdCollection Records
        {
            get
            {
                var ids = new ObjectIdCollection();
                foreach (var entry in Records_())
                    ids.Add(entry.Value);
                return ids;
            }
        }

        public bool Has(string name)
        {
            return !GetAt(name).IsNull;
        }

        public bool Has(string name, Transaction transaction)
        {
            return Has(name);
        }

        public bool Contains(string name)
        {
            return Has(name);
        }

        public bool Has(ObjectId id)
        {
            return Records.Contains(id);
        }

        public ObjectId GetAt(string name)
        {
            return string.IsNullOrEmpty(name) ? ObjectId.Null : Records_().GetAt(name);
        }

        public ObjectId AddNewRecord(string name, DictionaryRecord record)
        {
            record.Name = name;
            return Records_().SetAt(name, record);
        }

        // A copy of the record under a new name.
        public ObjectId CloneEntry(ObjectId sourceId, string newName)
        {
            return CloneEntry((DictionaryRecord)sourceId.GetObject(OpenMode.ForRead), newName);
        }

        public ObjectId CloneEntry(DictionaryRecord source, string newName)
        {
            return AddNewRecord(newName, source.CloneRecord());
        }

        public void Rename(string oldName, string newName, Transaction transaction)
        {
            var id = GetAt(oldName);
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.KeyNotFound, oldName);
            var records = Records_();
            records.Remove(oldName);
            var record = (DictionaryRecord)id.GetObject(OpenMode.ForWrite);
            record.Name = newName;
            records.SetAt(newName, record);
        }

        // The id of the standard record, made with the record's defaults when missing.
        protected static ObjectId GetStandard<T>(Dictionary dictionary) where T : DictionaryRecord, new()
        {
            var id = dictionary.GetAt(StandardName);
            if (!id.IsNull)
                return id;
            var record = new T();
            record.SetToStandard(dictionary.Database);
            record.SubSetDatabaseDefaults(dictionary.Database);
            return dictionary.AddNewRecord(StandardName, record);
        }

        public void Dispose()
        {
        }
    }

    public class DictionaryMaterialDefinition : Dictionary
    {
        public DictionaryMaterialDefinition(Database database) : base(database, "AEC_MATERIAL_DEFS") { }

        public static ObjectId GetStandardDefinition(Database database) { return GetStandard<MaterialDefinition>(new DictionaryMaterialDefinition(database)); }
    }

    public class DictionaryProfileDefinition : Dictionary
    {
        public DictionaryProfileDefinition(Database database) : base(database, "AEC_PROFILE_DEFS") { }
    }

    public class DictionaryMultiViewBlockDefinition : Dictionary
    {
        public DictionaryMultiViewBlockDefinition(Database database) : base(database, "AEC_MVBLOCK_DEFS") { }

        public static ObjectId GetStandardDefinition(Database database) { return GetStandard<MultiViewBlockDefinition>(new DictionaryMultiViewBlockDefinition(database)); }
    }

    public class DictionaryClassificationDefinition : Dictionary
    {
        public DictionaryClassificationDefinition(Database database) : base(database, "AEC_CLASSIFICATION_SYSTEM_DEFS") { }
    }


    #endregion

    #region Definitions

    public class MaterialDefinition : DictionaryRecord
    {
        // The render material and the display of the material.
        public ObjectId RenderMaterialId { get; set; }

        public ObjectId DisplayPropertiesId { get; set; }
    }

    // A named profile; the profile is kept in the drawing as text (one ring a line).
    public class ProfileDefinition : DictionaryRecord
    {
        internal string ProfileData { get; set; }

        public Point2d InsertionPoint { get; set; }

        public Profile Profile => ProfileText.Read(ProfileData);

        // Keeps a copy of the profile, moved so that the insertion point is its origin when asked.
        public void SetProfile(Profile profile, bool keepPosition, Point2d insertionPoint)
        {
            var copy = profile.Clone();
            if (!keepPosition)
                copy.TranslateBy(-insertionPoint.GetAsVector());
            InsertionPoint = insertionPoint;
            ProfileData = ProfileText.Write(copy);
        }
    }

    // Profiles as text: rings separated by '|', each "v" for a void then "x,y" start points,
    // with "a:x,y" before the mid point of an arc segment.
    internal static class ProfileText
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string Write(Profile profile)
        {
            return string.Join("|", profile.Rings.Select(r => (r.IsVoid ? "v;" : "s;") + string.Join(";", r.Segments.Select(s =>
                Point(s.StartPoint) + (s.IsCurveCircularArc2d ? ";a:" + Point(s.MidPoint) : "")))));
        }

        private static string Point(Point2d p)
        {
            return p.X.ToString("R", Invariant) + "," + p.Y.ToString("R", Invariant);
        }

        public static Profile Read(string text)
        {
            var profile = new Profile();
            if (string.IsNullOrEmpty(text))
                return profile;
            foreach (var ringText in text.Split('|'))
            {
                var parts = ringText.Split(';');
                var points = new List<Tuple<Point2d, Point2d?>>();
                foreach (var part in parts.Skip(1))
                {
                    var arc = part.StartsWith("a:");
                    var xy = (arc ? part.Substring(2) : part).Split(',');
                    var point = new Point2d(double.Parse(xy[0], Invariant), double.Parse(xy[1], Invariant));
                    if (arc)
                        points[points.Count - 1] = Tuple.Create(points[points.Count - 1].Item1, (Point2d?)point);
                    else
                        points.Add(Tuple.Create(point, (Point2d?)null));
                }
                var ring = new Ring { IsVoid = parts[0] == "v" };
                for (var i = 0; i < points.Count; i++)
                {
                    Point2d start = points[i].Item1, end = points[(i + 1) % points.Count].Item1;
                    ring.AddSegment(points[i].Item2.HasValue ? new Segment2d(new CircularArc2d(start, points[i].Item2.Value, end)) : new Segment2d(start, end), true);
                }
                profile.AddRing(ring);
            }
            return profile;
        }
    }

    // The classifications of a classification definition, kept in its extension dictionary by name.
    public class ClassificationTree
    {
        private readonly ClassificationDefinition m_owner;

        internal ClassificationTree(ClassificationDefinition owner)
        {
            m_owner = owner;
        }

        internal DBDictionary Nodes(bool create)
        {
            if (m_owner.ExtensionDictionary.IsNull)
            {
                if (!create)
                    return null;
                m_owner.CreateExtensionDictionary();
            }
            return (DBDictionary)m_owner.ExtensionDictionary.GetObject(OpenMode.ForRead);
        }

        public ObjectId AddNode(string name)
        {
            return Nodes(true).SetAt(name, new Classification { Name = name, OwningSystemId = m_owner.ObjectId });
        }
    }

    public class ClassificationDefinition : DictionaryRecord
    {
        public ClassificationDefinition()
        {
            ClassificationTree = new ClassificationTree(this);
        }

        public ClassificationTree ClassificationTree { get; }

        // The class names of the objects that the classifications apply to.
        public StringCollection AppliesToFilter { get; set; } = new StringCollection();

        public bool AppliesTo(string className)
        {
            return AppliesToFilter.Count == 0 || AppliesToFilter.Cast<string>().Any(n => string.Equals(n, className, StringComparison.OrdinalIgnoreCase));
        }

        public ObjectId GetClassification(string name)
        {
            var nodes = ClassificationTree.Nodes(false);
            return nodes == null ? ObjectId.Null : nodes.GetAt(name);
        }
    }

    #endregion

    #region Mass elements and multi-view blocks

    public enum ShapeType
    {
        Box = 0,
        ExtrudedSolid = 1,
        Body = 2,
        Polyhedron = 3,
        ThreeDSolid = 4,
        IfcBooleanClippingResult = 5
    }

    public class MassElementStyle : DictionaryRecord
    {
        public Dictionary<int, Tuple<string, ObjectId>> MaterialComponents { get; } = new Dictionary<int, Tuple<string, ObjectId>>();

        public void GetMaterialComponents(ref IntegerCollection componentIds, ref StringCollection names, ref ObjectIdCollection materialIds)
        {
            foreach (var component in MaterialComponents)
            {
                componentIds.Add(component.Key);
                names.Add(component.Value.Item1);
                materialIds.Add(component.Value.Item2);
            }
        }
    }

    // A solid of a basic shape (a box of width, depth and height) or of a free body.
    [Autodesk.AutoCAD.Runtime.Wrapper("AecDbMassElem")]
    public class MassElement : Geo
    {
        private Body m_body;

        public ShapeType ShapeType { get; set; }

        public double Width { get; set; }

        public double Depth { get; set; }

        public double Height { get; set; }

        // The mass group the element belongs to and how it joins the group.
        public ObjectId ParentMassingId { get; set; }

        public Operation ParentOperation { get; set; }

        public void ParentMassing(ref ObjectId massGroupId, ref Operation operation)
        {
            massGroupId = ParentMassingId;
            operation = ParentOperation;
        }

        public void ChangeTo(ShapeType shape)
        {
            ShapeType = shape;
        }

        // The free body in the drawing, a line for each face.
        internal TextLines BodyLines
        {
            get { return new TextLines(() => m_body == null ? Enumerable.Empty<string>() : m_body.ToLines(), f => (m_body = m_body ?? new Body()).AddLine(string.Join("\t", f))); }
            set { }
        }

        public void SetBody(Body body, bool keepPosition)
        {
            m_body = body.Copy();
            ShapeType = ShapeType.Body;
        }

        // The solid in the element's coordinates.
        public Body Body
        {
            get
            {
                if (m_body != null)
                    return m_body.Copy();
                if (ShapeType != ShapeType.Box || Width <= 0 || Depth <= 0 || Height <= 0)
                    return new Body();
                return Arch.DatabaseServices.SlabBase.Prism(new[] { new Point2d(0, 0), new Point2d(Width, 0), new Point2d(Width, Depth), new Point2d(0, Depth) }, Height);
            }
        }

        public void TranslateBy(Vector3d offset)
        {
            EcsMatrix = Matrix3d.Displacement(offset) * Ecs;
        }

        internal override Body ModelBody => Body.Transform(GeoEcs);
    }

    public enum ViewDirection
    {
        Top = 0,
        Bottom = 1,
        Front = 2,
        Back = 3,
        Left = 4,
        Right = 5,
        Iso = 6
    }

    // A group of mass elements joined by their operations.
    public class MassGroup : Geo
    {
    }

    // A reference to another object placed as an entity.
    public class EntityReference : Geo
    {
        public ObjectId EntityId { get; set; }
    }

    // A flat shape: a profile placed by its entity coordinate system; the profile is kept in the drawing as text.
    public class Polygon : Geo
    {
        internal string ProfileData { get; set; }

        public Profile Profile => ProfileText.Read(ProfileData);

        public void SetBaseProfile(Profile profile, Matrix3d ecs)
        {
            ProfileData = ProfileText.Write(profile);
            EcsMatrix = ecs;
        }
    }

    // A view of a multi-view block: the block shown in the given view directions.
    public class MultiViewBlockViewDefinition : ImpObject
    {
        public ObjectId BlockId { get; set; }

        public List<ViewDirection> Views { get; } = new List<ViewDirection>();

        public void SetAllViews(bool all)
        {
            Views.Clear();
            if (all)
                Views.AddRange((ViewDirection[])Enum.GetValues(typeof(ViewDirection)));
        }

        public bool IsViewOn(ViewDirection view)
        {
            return Views.Contains(view);
        }
    }

    public class MultiViewBlockViewDefinitionCollection : List<MultiViewBlockViewDefinition>
    {
    }

    // The views of a multi-view block for one display representation.
    public class MultiViewBlockDisplayRepresentationDefinition
    {
        public ObjectId DisplayRepresentationId { get; set; }

        public MultiViewBlockViewDefinitionCollection ViewDefinitions { get; } = new MultiViewBlockViewDefinitionCollection();
    }

    public class MultiViewBlockDisplayRepresentationDefinitionCollection : List<MultiViewBlockDisplayRepresentationDefinition>
    {
    }

    public class MultiViewBlockDefinition : DictionaryRecord
    {
        public MultiViewBlockDisplayRepresentationDefinitionCollection DisplayRepresentationDefinitions { get; } = new MultiViewBlockDisplayRepresentationDefinitionCollection();

        // The views in the drawing: an "R" line for each display representation, then a "V" line
        // (block, view directions) for each of its views.
        internal TextLines ViewLines
        {
            get
            {
                return new TextLines(() => DisplayRepresentationDefinitions.SelectMany(d => new[] { TextLines.Join("R", d.DisplayRepresentationId) }
                    .Concat(d.ViewDefinitions.Select(v => TextLines.Join("V", v.BlockId, string.Join(",", v.Views))))), f =>
                {
                    if (f[0] == "R")
                    {
                        DisplayRepresentationDefinitions.Add(new MultiViewBlockDisplayRepresentationDefinition { DisplayRepresentationId = TextLines.Id(this, f, 1) });
                        return;
                    }
                    var view = new MultiViewBlockViewDefinition { BlockId = TextLines.Id(this, f, 1) };
                    view.Views.AddRange(TextLines.Field(f, 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => (ViewDirection)Enum.Parse(typeof(ViewDirection), v)));
                    DisplayRepresentationDefinitions[DisplayRepresentationDefinitions.Count - 1].ViewDefinitions.Add(view);
                });
            }
            set { }
        }

        // A set of views for each display representation of the drawing (one for the default
        // display when the drawing has none).
        public override void SetToStandard(Database db)
        {
            DisplayRepresentationDefinitions.Clear();
            var reps = new DictionaryDisplayRepresentation(db).Records.Cast<ObjectId>().DefaultIfEmpty(ObjectId.Null);
            foreach (var rep in reps)
                DisplayRepresentationDefinitions.Add(new MultiViewBlockDisplayRepresentationDefinition { DisplayRepresentationId = rep });
        }

        // The blocks of every view, each once.
        public ObjectIdCollection GetAllBlocksReferenced()
        {
            var ids = new ObjectIdCollection();
            foreach (var id in DisplayRepresentationDefinitions.SelectMany(d => d.ViewDefinitions).Select(v => v.BlockId).Where(id => !id.IsNull).Distinct())
                ids.Add(id);
            return ids;
        }
    }

    // A block of a multi-view block reference as placed in one view.
    public class MultiViewBlockViewInstance : DisposableWrapper
    {
        public ObjectId BlockId { get; set; }

        public Vector3d Offset { get; set; }
    }

    [Autodesk.AutoCAD.Runtime.Wrapper("AecDbMvBlockRef")]
    public class MultiViewBlockReference : Geo
    {
        public ObjectId BlockDefId
        {
            get { return StyleId; }
            set { StyleId = value; }
        }

        public Scale3d Scale { get; set; } = new Scale3d(1);

        // A view instance for each view block of the definition, placed at the reference.
        public List<MultiViewBlockViewInstance> ViewInstances
        {
            get
            {
                var definition = BlockDefId.IsNull ? null : BlockDefId.GetObject(OpenMode.ForRead) as MultiViewBlockDefinition;
                return definition == null ? new List<MultiViewBlockViewInstance>()
                    : definition.GetAllBlocksReferenced().Cast<ObjectId>().Select(id => new MultiViewBlockViewInstance { BlockId = id }).ToList();
            }
        }

        public string Name => BlockDefId.IsNull ? null : ((DictionaryRecord)BlockDefId.GetObject(OpenMode.ForRead)).Name;

        public void TranslateBy(Vector3d offset)
        {
            EcsMatrix = Matrix3d.Displacement(offset) * Ecs;
        }
    }

    #endregion

    #region Display

    public class DisplayComponent
    {
        public string Name { get; set; }
    }

    // A display component drawn as an entity: its layer, its colour or its material's.
    public class DisplayComponentEntity : DisplayComponent
    {
        public ObjectId LayerId { get; set; }

        public Autodesk.AutoCAD.Colors.Color Color { get; set; }

        public bool AllowByMaterial { get; set; }

        public bool ByMaterial { get; set; }
    }

    // How a display representation draws the objects it applies to.
    public class DisplayProperties : DBObject
    {
        public ObjectId OwningDisplayRep { get; set; }

        // The object whose display this overrides, or null for the representation's defaults.
        public ObjectId OverriddenObjectId { get; set; }

        public List<DisplayComponent> Components { get; } = new List<DisplayComponent>();

        // The block that draws the overridden object in place of its model, kept in the drawing.
        internal ObjectId BlockId { get; set; }

        public DisplayComponent[] GetDisplayComponents(ref StringCollection names)
        {
            foreach (var component in Components)
                names.Add(component.Name);
            return Components.ToArray();
        }

        // The display properties that override the object's display.
        public static ObjectIdCollection GetDisplayPropertiesFromOverride(ObjectId objectId)
        {
            var ids = new ObjectIdCollection();
            foreach (var id in DisplayRepresentationManager.Objects<DisplayProperties>(objectId.Database))
                if (((DisplayProperties)id.GetObject(OpenMode.ForRead)).OverriddenObjectId == objectId)
                    ids.Add(id);
            return ids;
        }
    }

    // A way of drawing a class of objects (plan, model, ...).
    public class DisplayRepresentation : DictionaryRecord
    {
        public ObjectId DefaultDisplayPropertiesId { get; set; }

        // The DXF names of the classes it draws.
        public StringCollection ClassNames { get; internal set; } = new StringCollection();
    }

    // A named set of display representations in use together.
    public class DisplaySet : DictionaryRecord
    {
        public ObjectIdCollection DisplayRepresentationIds { get; internal set; } = new ObjectIdCollection();
    }

    // A display configuration: the display set it shows.
    public class DisplayConfiguration : DictionaryRecord
    {
        public ObjectId DisplaySetId { get; set; }

        // The standard configuration shows the standard display set.
        public override void SetToStandard(Database db)
        {
            DisplaySetId = DictionaryDisplaySet.GetStandardDefinition(db);
        }
    }

    public class DictionaryDisplayRepresentation : Dictionary
    {
        public DictionaryDisplayRepresentation(Database database) : base(database, "AEC_DISP_REP_DEFS") { }
    }

    public class DictionaryDisplaySet : Dictionary
    {
        public DictionaryDisplaySet(Database database) : base(database, "AEC_DISPLAY_SETS") { }

        public static ObjectId GetStandardDefinition(Database database) { return GetStandard<DisplaySet>(new DictionaryDisplaySet(database)); }
    }

    public class DictionaryDisplayConfiguration : Dictionary
    {
        public DictionaryDisplayConfiguration(Database database) : base(database, "AEC_DISPLAY_CONFIGS") { }

        public static ObjectId GetStandardDefinition(Database database) { return GetStandard<DisplayConfiguration>(new DictionaryDisplayConfiguration(database)); }
    }

    public class DisplayRepresentationManager
    {
        private readonly Database m_database;

        public DisplayRepresentationManager(Database database)
        {
            m_database = database;
        }

        // The current display configuration, the standard one unless set.
        public ObjectId DisplayConfigurationId
        {
            get { return DictionaryDisplayConfiguration.GetStandardDefinition(m_database); }
        }

        // The display representations that draw objects of the class (or of a class it derives from).
        public ObjectIdCollection GetAllDisplayRepresentationsWorkForSpecifiedClass(RXClass rxClass)
        {
            var ids = new ObjectIdCollection();
            foreach (ObjectId id in new DictionaryDisplayRepresentation(m_database).Records)
            {
                var rep = (DisplayRepresentation)id.GetObject(OpenMode.ForRead);
                for (var c = rxClass; c != null; c = c.MyParent)
                    if (rep.ClassNames.Contains(c.Name) || rep.ClassNames.Contains(c.DxfName))
                    {
                        ids.Add(id);
                        break;
                    }
            }
            return ids;
        }

        internal static IEnumerable<ObjectId> Objects<T>(Database database) where T : AcDb.DBObject
        {
            var named = (DBDictionary)database.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            var id = named.GetAt("AEC_DISPLAY_PROPS");
            if (id.IsNull)
                yield break;
            foreach (var entry in (DBDictionary)id.GetObject(OpenMode.ForRead))
                yield return entry.Value;
        }
    }

    #endregion
}
