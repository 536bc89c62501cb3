// Stand-in for the IFC framework's file reader (Autodesk.Aec.Ifc.FrameWork): FwStepReader reads an ISO 10303-21
// (STEP) file of the IFC2X3 or the IFC4 schema (the .ifc file inside an .ifczip) into the model that FwConfigurator
// keeps, the counterpart of FwStepWriter: the header, owner history, units and context, the objects with their
// placements, shapes, materials, colours, layers, properties, quantities, types and classifications, each under its
// #n as line number, and the relationships between them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Autodesk.Aec.Ifc.FrameWork
{
    internal class FwStepReader
    {
        #region Syntax tree
        /// An entity instance of the file: its type (upper case) and attributes.
        private class Record
        {
            public string Type;
            public List<object> Args;
        }

        /// A reference to an entity instance (#n).
        private class StepRef
        {
            public ulong Id;
        }

        /// An enumeration value (.NAME.).
        private class StepEnum
        {
            public string Name;
        }

        /// A typed value (IFCLABEL('x')).
        private class Typed
        {
            public string Type;
            public object Value;
        }
        #endregion

        #region Fields
        /// The framework's element classes by IFC entity name (FwWall under IFCWALL, FwOpening also under IFCOPENINGELEMENT).
        private static readonly Dictionary<string, Type> s_elementClasses = typeof(FwElementBase).Assembly.GetTypes()
            .Where(t => typeof(FwElementBase).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(FwRoofSlab) && !typeof(FwGenericObject).IsAssignableFrom(t))
            .Select(t => new { Type = t, Name = t.Name.EndsWith("Base", StringComparison.Ordinal) ? t.Name.Substring(2, t.Name.Length - 6) : t.Name.Substring(2) })
            .Concat(new[] { new { Type = typeof(FwOpening), Name = "OpeningElement" } })
            .ToDictionary(t => "IFC" + t.Name.ToUpperInvariant(), t => t.Type);

        /// The properties that the tokens of the writer's table of element attributes stand for.
        private static readonly Dictionary<char, string[]> s_tailProperties = new Dictionary<char, string[]>
        {
            { 'P', new[] { "PredefinedType", "PredefinedTypeOpt", "SlabInstanceType", "ShapeType" } }, { 'H', new[] { "OverallHeight" } },
            { 'W', new[] { "OverallWidth" } }, { 'A', new[] { "AssemblyPlaceOpt" } }, { 'C', new[] { "ConstructionTypeOpt" } },
            { 'w', new[] { "CapacityByWeightOpt" } }, { 'n', new[] { "CapacityByNumberOpt" } }, { 'd', new[] { "NominalDiameterOpt" } },
            { 'l', new[] { "NominalLengthOpt" } }
        };

        private readonly FwConfigurator m_config;
        private readonly Dictionary<ulong, Record> m_records = new Dictionary<ulong, Record>();
        private readonly Dictionary<ulong, object> m_objects = new Dictionary<ulong, object>();
        private readonly Dictionary<string, List<object>> m_header = new Dictionary<string, List<object>>();
        private string m_fileName;
        private string m_text;
        private int m_pos;
        private bool m_ifc4;
        /// Degrees in the plane angle unit of the file (radians unless its units say otherwise).
        private double m_degrees = 180 / Math.PI;
        #endregion

        public FwStepReader(FwConfigurator config)
        {
            m_config = config;
        }

        /// Reads the file into the model: IOException when it can't be opened, FwException when it is not IFC, is cut short
        /// or holds no project.
        public void Read(string path)
        {
            m_fileName = Path.GetFileName(path);
            m_text = ReadText(path);
            FwOwnerHistoryAttr noHistory = null;
            m_config.SetOwnerHistory(ref noHistory);
            m_config.SetTrueNorth(null);
            m_config.MapConversion = null;
            ParseFile();
            ulong project = m_records.Where(p => p.Value.Type == "IFCPROJECT").Select(p => p.Key).FirstOrDefault();
            if (Get(project) == null)
                throw new FwException(string.Format("The file {0} holds no IfcProject.", m_fileName));
            foreach (KeyValuePair<ulong, Record> record in m_records.OrderBy(p => p.Key).ToList())
                Relate(record.Key, record.Value);
            Complete();
        }

        #region File and syntax
        /// The text of the file, or of the .ifc file inside an .ifczip (unzipped into a temporary folder).
        private static string ReadText(string path)
        {
            try
            {
                if (!path.EndsWith(".ifczip", StringComparison.OrdinalIgnoreCase))
                    return File.ReadAllText(path);
                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                try
                {
                    ZipFile.ExtractToDirectory(path, folder);
                    string ifc = Directory.GetFiles(folder, "*.ifc", SearchOption.AllDirectories).FirstOrDefault();
                    if (ifc == null)
                        throw new FwException(string.Format("The archive {0} holds no .ifc file.", Path.GetFileName(path)));
                    return File.ReadAllText(ifc);
                }
                finally
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new IOException(e.Message, e);
            }
            catch (InvalidDataException)
            {
                throw new FwException(string.Format("The file {0} is not a zip archive that can be read.", Path.GetFileName(path)));
            }
        }

        /// The sections of the file: the header, which must name IFC2X3 or IFC4, and the entity instances of the data.
        private void ParseFile()
        {
            Skip();
            if (string.CompareOrdinal(m_text, m_pos, "ISO-10303-21", 0, 12) != 0)
                throw NotIfc();
            Section("ISO-10303-21");
            Section("HEADER");
            for (string name = Name(); name != "ENDSEC"; name = Name())
            {
                m_header[name] = Value() as List<object>;
                Expect(';');
            }
            Expect(';');
            ReadHeader();
            if (Name() != "DATA")
                throw Corrupted();
            if (Peek() == '(')
                Value();
            Expect(';');
            while (Peek() == '#')
                Instance();
            Section("ENDSEC");
            Section("END-ISO-10303-21");
        }

        private void Section(string name)
        {
            if (Name() != name)
                throw Corrupted();
            Expect(';');
        }

        /// An entity instance, #n=TYPE(attributes); a complex one, #n=(A(...)B(...)), is read and left out.
        private void Instance()
        {
            m_pos++;
            ulong id = Digits();
            Expect('=');
            if (Peek() == '(')
            {
                for (m_pos++; Peek() != ')'; )
                {
                    Name();
                    if (Peek() != '(')
                        throw Corrupted();
                    Value();
                }
                m_pos++;
            }
            else
            {
                string type = Name();
                var args = Peek() == '(' ? Value() as List<object> : null;
                if (args == null)
                    throw Corrupted();
                m_records[id] = new Record { Type = type, Args = args };
            }
            Expect(';');
        }

        /// A value: $ (none) and * (derived) as null, #n, .ENUM., a string, a binary, a list, a typed value or a number.
        private object Value()
        {
            char c = Peek();
            switch (c)
            {
                case '$':
                case '*':
                    m_pos++;
                    return null;
                case '#':
                    m_pos++;
                    return new StepRef { Id = Digits() };
                case '.':
                    int start = ++m_pos;
                    while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_'))
                        m_pos++;
                    Expect('.');
                    return new StepEnum { Name = m_text.Substring(start, m_pos - start - 1).ToUpperInvariant() };
                case '\'':
                    return String();
                case '"':
                    int end = m_text.IndexOf('"', m_pos + 1);
                    if (end < 0)
                        throw Corrupted();
                    start = m_pos + 1;
                    m_pos = end + 1;
                    return m_text.Substring(start, end - start);
                case '(':
                    m_pos++;
                    var list = new List<object>();
                    if (Peek() != ')')
                    {
                        list.Add(Value());
                        while (Peek() == ',')
                        {
                            m_pos++;
                            list.Add(Value());
                        }
                    }
                    Expect(')');
                    return list;
                default:
                    if (!char.IsLetter(c))
                        return Number();
                    string type = Name();
                    Expect('(');
                    object value = Value();
                    Expect(')');
                    return new Typed { Type = type, Value = value };
            }
        }

        /// An integer (long) or a real (double).
        private object Number()
        {
            int start = m_pos;
            while (m_pos < m_text.Length && "+-.0123456789Ee".IndexOf(m_text[m_pos]) >= 0)
                m_pos++;
            string text = m_text.Substring(start, m_pos - start);
            long integer;
            double real;
            if (text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
                return integer;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                return real;
            throw Corrupted();
        }

        /// A string: '' and \\ for a quote and a backslash, \X2\…\X0\ and \X4\…\X0\ hex runs of UTF-16 and UTF-32
        /// characters, \X\hh a character of ISO 8859-1, \S\c the character c + 128; line breaks in it are left out.
        private string String()
        {
            var b = new StringBuilder();
            for (m_pos++; ; m_pos++)
            {
                if (m_pos >= m_text.Length)
                    throw Corrupted();
                char c = m_text[m_pos];
                if (c == '\'' && (m_pos + 1 >= m_text.Length || m_text[m_pos + 1] != '\''))
                    break;
                if (c == '\'')
                    b.Append(m_text[++m_pos]);
                else if (c != '\\')
                    b.Append(c == '\r' || c == '\n' ? "" : c.ToString());
                else if (At("\\\\"))
                    b.Append(m_text[++m_pos]);
                else if (At("\\X2\\") || At("\\X4\\"))
                {
                    int width = m_text[m_pos + 2] == '2' ? 4 : 8;
                    for (m_pos += 4; !At("\\X0\\"); m_pos += width)
                        b.Append(width == 4 ? ((char)Hex(m_pos, 4)).ToString() : char.ConvertFromUtf32(Hex(m_pos, 8)));
                    m_pos += 3;
                }
                else if (At("\\X\\"))
                {
                    b.Append((char)Hex(m_pos + 3, 2));
                    m_pos += 4;
                }
                else if (At("\\S\\") && m_pos + 3 < m_text.Length)
                {
                    b.Append((char)(m_text[m_pos + 3] + 128));
                    m_pos += 3;
                }
                else if (At("\\P") && m_pos + 3 < m_text.Length && m_text[m_pos + 3] == '\\')
                    m_pos += 3;
                else
                    b.Append(c);
            }
            m_pos++;
            return b.ToString();
        }

        private bool At(string text)
        {
            return string.CompareOrdinal(m_text, m_pos, text, 0, text.Length) == 0;
        }

        private int Hex(int start, int length)
        {
            int value;
            if (start + length > m_text.Length || !int.TryParse(m_text.Substring(start, length), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                throw Corrupted();
            return value;
        }

        /// Skips blanks and comments.
        private void Skip()
        {
            while (m_pos < m_text.Length)
            {
                if (char.IsWhiteSpace(m_text[m_pos]))
                    m_pos++;
                else if (At("/*"))
                {
                    int end = m_text.IndexOf("*/", m_pos + 2, StringComparison.Ordinal);
                    if (end < 0)
                        throw Corrupted();
                    m_pos = end + 2;
                }
                else
                    break;
            }
        }

        private char Peek()
        {
            Skip();
            return m_pos < m_text.Length ? m_text[m_pos] : '\0';
        }

        private void Expect(char c)
        {
            if (Peek() != c)
                throw Corrupted();
            m_pos++;
        }

        /// A keyword: a section, header entity or entity type name.
        private string Name()
        {
            Skip();
            int start = m_pos;
            while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_' || m_text[m_pos] == '-'))
                m_pos++;
            return m_text.Substring(start, m_pos - start).ToUpperInvariant();
        }

        private ulong Digits()
        {
            int start = m_pos;
            while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos]))
                m_pos++;
            ulong id;
            if (!ulong.TryParse(m_text.Substring(start, m_pos - start), NumberStyles.None, CultureInfo.InvariantCulture, out id))
                throw Corrupted();
            return id;
        }

        private FwException Corrupted()
        {
            int line = 1 + m_text.Take(Math.Min(m_pos, m_text.Length)).Count(c => c == '\n');
            return new FwException(string.Format("The file {0} is cut short or corrupted: line {1} does not parse.", m_fileName, line));
        }

        private FwException NotIfc()
        {
            return new FwException(string.Format("The file {0} is not an IFC file (ISO 10303-21 of the IFC2X3 or IFC4 schema).", m_fileName));
        }

        /// The schema, which must be IFC2X3 or IFC4, and the description, author, organization and authorization of the file.
        private void ReadHeader()
        {
            string schema = (Header("FILE_SCHEMA", 0) as List<object> ?? new List<object>()).OfType<string>().FirstOrDefault() ?? "";
            m_ifc4 = schema.StartsWith("IFC4", StringComparison.OrdinalIgnoreCase);
            if (!m_ifc4 && !schema.StartsWith("IFC2X3", StringComparison.OrdinalIgnoreCase))
                throw NotIfc();
            m_config.SetSchema(m_ifc4 ? enumOdIfcSchema.enumOdC3dCoordMod : enumOdIfcSchema.enumOdBim2x3Ifc2x3);
            var header = new FwFileHeader((Header("FILE_DESCRIPTION", 0) as List<object> ?? new List<object>()).OfType<string>().ToList(),
                (Header("FILE_NAME", 2) as List<object> ?? new List<object>()).OfType<string>().FirstOrDefault(),
                (Header("FILE_NAME", 3) as List<object> ?? new List<object>()).OfType<string>().FirstOrDefault(), null, Header("FILE_NAME", 6) as string);
            m_config.SetFileHeader(ref header);
        }

        private object Header(string name, int index)
        {
            List<object> args;
            return m_header.TryGetValue(name, out args) && args != null && index < args.Count ? args[index] : null;
        }
        #endregion

        #region Attributes and objects
        private static object Arg(Record r, int i)
        {
            return r != null && i < r.Args.Count ? r.Args[i] : null;
        }

        private static string Str(Record r, int i)
        {
            return Arg(r, i) as string;
        }

        /// The name of an enumeration value (T and F for booleans).
        private static string Choice(Record r, int i)
        {
            var value = Arg(r, i) as StepEnum;
            return value == null ? null : value.Name;
        }

        private static bool Bool(Record r, int i)
        {
            return Choice(r, i) == "T";
        }

        /// A number, of a typed value too (IFCPARAMETERVALUE(1.5)), or the value given when there is none.
        private static double Num(Record r, int i, double otherwise = 0.0)
        {
            return Number(Arg(r, i), otherwise);
        }

        private static double Number(object value, double otherwise = 0.0)
        {
            if (value is Typed)
                value = ((Typed)value).Value;
            return value is double || value is long ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : otherwise;
        }

        private static List<object> List(Record r, int i)
        {
            return Arg(r, i) as List<object> ?? new List<object>();
        }

        /// The strings of a list joined, or null when there is no list.
        private static string Join(Record r, int i, string separator)
        {
            return Arg(r, i) == null ? null : string.Join(separator, List(r, i).OfType<string>());
        }

        private static ulong Id(Record r, int i)
        {
            var reference = Arg(r, i) as StepRef;
            return reference == null ? 0UL : reference.Id;
        }

        private static IEnumerable<ulong> Ids(Record r, int i)
        {
            return List(r, i).OfType<StepRef>().Select(reference => reference.Id);
        }

        /// The entity instance that the value refers to.
        private Record Rec(object value)
        {
            Record r;
            var reference = value as StepRef;
            return reference != null && m_records.TryGetValue(reference.Id, out r) ? r : null;
        }

        private object Get(object value)
        {
            var reference = value as StepRef;
            return reference == null ? null : Get(reference.Id);
        }

        /// The framework's object of the entity instance, made the first time it is asked for (null for one it has none
        /// of); an entity goes into the model under its #n.
        private object Get(ulong id)
        {
            object obj;
            Record r;
            if (m_objects.TryGetValue(id, out obj) || !m_records.TryGetValue(id, out r))
                return obj;
            m_objects[id] = null;
            obj = Geometry(r) ?? Resource(r) ?? Object(r);
            Keep(id, obj);
            return obj;
        }

        private T Get<T>(Record r, int i) where T : class
        {
            return Get(Arg(r, i)) as T;
        }

        /// The objects of a list that are of the kind asked for.
        private List<T> All<T>(Record r, int i) where T : class
        {
            return List(r, i).Select(Get).OfType<T>().ToList();
        }

        private void Keep(ulong id, object obj)
        {
            m_objects[id] = obj;
            var entity = obj as FwEntity;
            if (entity != null && entity.GetOdIfcLineNumber() == 0)
                m_config.AddToModel(entity, id);
        }

        /// The member of the enumeration named as the IFC value (compared without case, '_' and a leading k), or null.
        private static object Parse(Type type, string value)
        {
            Func<string, string> key = name => name.Replace("_", "").ToUpperInvariant();
            string member = value == null ? null : System.Enum.GetNames(type).FirstOrDefault(n => key(n) == key(value) || key(n) == "K" + key(value));
            return member == null ? null : System.Enum.Parse(type, member);
        }

        private static T Parse<T>(string value, T otherwise) where T : struct
        {
            return (T)(Parse(typeof(T), value) ?? otherwise);
        }

        /// Sets the first of the named properties that the object has to the value read: a number, or the member of an
        /// enumeration named as the IFC value.
        private static void Set(object target, object value, params string[] names)
        {
            PropertyInfo property = names.Select(n => target.GetType().GetProperty(n)).FirstOrDefault(p => p != null && p.CanWrite);
            if (property == null || value == null)
                return;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object v = type.IsEnum ? Parse(type, value is StepEnum ? ((StepEnum)value).Name : null)
                : value is double || value is long ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : null;
            if (v != null)
                property.SetValue(target, v);
        }

        /// An object of the class made by its constructor, given the GlobalId and name (or the name alone) and the defaults of the rest.
        private static object Create(Type type, params string[] args)
        {
            ConstructorInfo constructor = type.GetConstructors().First();
            return constructor.Invoke(constructor.GetParameters().Select((p, i) => i < args.Length ? args[i] : Activator.CreateInstance(p.ParameterType.GetElementType())).ToArray());
        }
        #endregion

        #region Project, spatial structure, elements and types
        private object Object(Record r)
        {
            string guid = Str(r, 0), name = Str(r, 2);
            switch (r.Type)
            {
                case "IFCPROJECT":
                    return Project(r);
                case "IFCSITE":
                case "IFCBUILDING":
                case "IFCBUILDINGSTOREY":
                case "IFCSPACE":
                    FwPlacement placement = Get<FwPlacement>(r, 5);
                    FwSpatialElementBase spatial = r.Type == "IFCSITE" ? new FwSite(ref guid, ref name, ref placement)
                        {
                            Latitude = List(r, 9).Select(v => (int)Number(v)).ToArray(), Longitude = List(r, 10).Select(v => (int)Number(v)).ToArray(),
                            ReferenceElevation = Num(r, 11), LandTitle = Str(r, 12)
                        }
                        : r.Type == "IFCBUILDING" ? new FwBuilding(ref guid, ref name, ref placement)
                        {
                            ReferenceHeightElevation = Num(r, 9), TerrainElevation = Num(r, 10), Address = Get<FwPostalAddress>(r, 11)
                        }
                        : r.Type == "IFCBUILDINGSTOREY" ? new FwBuildingStorey(ref guid, ref name, ref placement) { Elevation = Num(r, 9) }
                        : (FwSpatialElementBase)new FwSpace(ref guid, ref name, ref placement);
                    spatial.LongName = Str(r, 7);
                    spatial.CompositionType = Parse(Choice(r, 8), enumCompositionType.Undefined);
                    return Product(spatial, r);
                case "IFCGRID":
                    var u = new List<FwGridAxis>();
                    var v2 = new List<FwGridAxis>();
                    FwGrid grid = Product(new FwGrid(ref guid, ref name, u, v2), r);
                    u.AddRange(GridAxes(r, 7, grid, enumGridAxisType.U));
                    v2.AddRange(GridAxes(r, 8, grid, enumGridAxisType.V));
                    return grid;
                case "IFCZONE":
                    return Head(new FwZone(ref guid, ref name), r);
                case "IFCOCCUPANT":
                    Record actor = Rec(Arg(r, 5));
                    return Head(new FwOccupant(ref guid, ref name)
                    {
                        OccupantType = Parse(Choice(r, 6), enumOccupantType.NOTDEFINED), OrgnizationName = actor != null && actor.Type == "IFCORGANIZATION" ? Str(actor, 1) : null
                    }, r);
                default:
                    return (object)Type(r) ?? Element(r);
            }
        }

        /// The project, with the owner history of the file, the precision and true north of its model context, and its units.
        private FwProject Project(Record r)
        {
            Record history = Rec(Arg(r, 1)) ?? m_records.Values.FirstOrDefault(x => x.Type == "IFCOWNERHISTORY");
            if (history != null)
            {
                Record application = Rec(Arg(history, 1));
                var ownerHistory = new FwOwnerHistoryAttr(Str(application, 3), Str(application, 1), Str(application, 2), null, Get<FwPersonAndOrganization>(history, 0));
                m_config.SetOwnerHistory(ref ownerHistory);
            }
            Record context = List(r, 7).Select(Rec).FirstOrDefault(c => c != null && c.Type == "IFCGEOMETRICREPRESENTATIONCONTEXT");
            if (Arg(context, 3) != null)
                m_config.Precision = Num(context, 3);
            FwVector north = Direction(Arg(context, 5));
            m_config.SetTrueNorth(north == null ? null : new FwVector(north.X, north.Y));
            IList<FwUnit> units = List(Rec(Arg(r, 8)), 0).Select(Rec).Where(x => x != null).Select(Unit).Where(x => x != null).ToList();
            string guid = Str(r, 0), name = Str(r, 2);
            return Head(new FwProject(ref guid, ref name, ref units) { Longname = Str(r, 5) }, r);
        }

        /// A unit of the project: a length, area or volume unit (mm, cm, dm, m, inch, foot), a plane angle unit (radian,
        /// degree or another converted one, whose conversion it keeps), kilogram, pound or second; null for the others.
        private FwUnit Unit(Record r)
        {
            string type = Choice(r, 1);
            string prefix = r.Type == "IFCSIUNIT" ? Choice(r, 2) ?? "" : null;
            string name = prefix != null ? prefix + Choice(r, 3) : (Str(r, 2) ?? "").ToUpperInvariant();
            int dimension = Array.IndexOf(new[] { "LENGTHUNIT", "AREAUNIT", "VOLUMEUNIT" }, type);
            if (dimension >= 0)
            {
                var unit = prefix == "" ? FwUnit.enumDrawingUnits.METER : prefix == "MILLI" ? FwUnit.enumDrawingUnits.MILLIMETER : prefix == "CENTI" ? FwUnit.enumDrawingUnits.CENTIMETER
                    : prefix == "DECI" ? FwUnit.enumDrawingUnits.DECIMETER : prefix == null && name.Contains("INCH") ? FwUnit.enumDrawingUnits.INCH
                    : prefix == null && (name.Contains("FOOT") || name.Contains("FEET")) ? FwUnit.enumDrawingUnits.FOOT : FwUnit.enumDrawingUnits.UNDEFINED;
                return unit == FwUnit.enumDrawingUnits.UNDEFINED ? null : new FwUnit(unit, (FwUnit.enumDimensionUnits)dimension);
            }
            if (type == "PLANEANGLEUNIT")
            {
                double radians = prefix == "" ? 1.0 : Num(Rec(Arg(r, 3)), 0);
                if (radians <= 0)
                    return null;
                m_degrees = radians / (Math.PI / 180);
                // A radian keeps its conversion too (1), as the import asks a radian unit for it.
                return new FwUnit(Math.Abs(m_degrees - 1) < 1e-6 ? FwUnit.enumAngleMeasure.DEGREE : FwUnit.enumAngleMeasure.RADIAN)
                {
                    ConversionBasedUnit = new FwUnit.FwConversionBasedUnit(prefix == "" ? "RADIAN" : Str(r, 2), radians)
                };
            }
            if (type == "MASSUNIT" && (name == "KILOGRAM" || name.Contains("POUND")))
                return new FwUnit(name == "KILOGRAM" ? FwUnit.enumMassUnits.KILOGRAM : FwUnit.enumMassUnits.POUND);
            return type == "TIMEUNIT" && name == "SECOND" ? new FwUnit(FwUnit.enumTimeUnits.SECOND) : null;
        }

        /// The description and object type of an object (its GlobalId and name go to its constructor).
        private static T Head<T>(T obj, Record r) where T : FwObjectBase
        {
            obj.Description = Str(r, 3);
            obj.ObjectType = Str(r, 4);
            return obj;
        }

        /// A product: its head, placement and the representations of its shape.
        private T Product<T>(T product, Record r) where T : FwProductBase
        {
            Head(product, r);
            product.Placement = Get<FwObjectPlacement>(r, 5);
            product.GeoRep = All<FwRepresentation>(Rec(Arg(r, 6)), 2);
            return product;
        }

        private IEnumerable<FwGridAxis> GridAxes(Record r, int i, FwGrid grid, enumGridAxisType type)
        {
            foreach (ulong id in Ids(r, i))
            {
                Record axis = m_records.ContainsKey(id) ? m_records[id] : null;
                var gridAxis = new FwGridAxis(Get<FwCurve>(axis, 1), grid, type, Bool(axis, 2)) { AxisTag = Str(axis, 0) };
                Keep(id, gridAxis);
                yield return gridAxis;
            }
        }

        /// An element: of its own class (IfcWallStandardCase and IFC4's other special cases as their element, a roof slab
        /// as FwRoofSlab) or the generic element of its kind, with the attributes after the common ones by the writer's table.
        private FwElementBase Element(Record r)
        {
            string type = r.Type.Replace("STANDARDCASE", "").Replace("ELEMENTEDCASE", "");
            Type elementClass;
            enumGenericElementType kind = enumGenericElementType.BuildingElementProxy;
            if (!s_elementClasses.TryGetValue(type, out elementClass) && (type.Length < 4 || !System.Enum.TryParse(type.Substring(3), true, out kind)))
                return null;
            if (type == "IFCSLAB" && Choice(r, 8) == "ROOF")
                elementClass = typeof(FwRoofSlab);
            string guid = Str(r, 0), name = Str(r, 2);
            var element = Product(elementClass == null ? new FwGenericElement(ref guid, ref name) { ElementType = kind } : (FwElementBase)Create(elementClass, guid, name), r);
            element.Tag = Str(r, 7);
            string[] tails;
            string tail = FwStepWriter.s_elementTails.TryGetValue(r.Type, out tails) || FwStepWriter.s_elementTails.TryGetValue(type, out tails) ? tails[m_ifc4 ? 1 : 0] : "";
            for (int i = 0; i < tail.Length; i++)
            {
                string[] properties;
                if (s_tailProperties.TryGetValue(tail[i] == 'p' ? 'P' : tail[i], out properties))
                    Set(element, Arg(r, 8 + i), properties);
            }
            var opening = element as FwOpening;
            if (opening != null)
                opening.Recess = m_ifc4 ? Choice(r, 8) == "RECESS" : string.Equals(opening.ObjectType, "Recess", StringComparison.OrdinalIgnoreCase);
            return element;
        }

        /// A type object: a door or window style, the style of the kind of its element type, or (for the kinds the
        /// framework has no style of and a plain type product) the generic one; its property sets and representation maps.
        private FwStyleBase Type(Record r)
        {
            string name = Str(r, 2);
            var door = r.Type == "IFCDOORSTYLE" ? new FwDoorStyle(ref name) : null;
            var window = r.Type == "IFCWINDOWSTYLE" ? new FwWindowStyle(ref name) : null;
            FwStyleBase style = (FwStyleBase)door ?? window;
            if (door != null)
            {
                door.OperationType = Parse(Choice(r, 8), enumDoorOperationType.NOTDEFINED);
                door.ConstructionType = (enumDoorConstructionType)Math.Max(0, Array.IndexOf(FwStepWriter.s_doorConstructions, Choice(r, 9)));
                door.ParameterTakesPrecedence = Bool(r, 10);
                door.Sizeable = Bool(r, 11);
            }
            else if (window != null)
            {
                window.ConstructionType = Parse(Choice(r, 8), enumWindowConstructionType.NOTDEFINED);
                window.OperationType = Parse(Choice(r, 9), enumWindowOperationType.NOTDEFINED);
                window.ParameterTakesPrecedence = Bool(r, 10);
                window.Sizeable = Bool(r, 11);
            }
            else if (r.Type == "IFCTYPEPRODUCT" || r.Type.Length > 7 && r.Type.EndsWith("TYPE", StringComparison.Ordinal))
            {
                string kind = r.Type.Substring(3, r.Type.Length - 7);
                Type styleClass = FwStepWriter.s_styleKinds.Where(k => k.Value.ToUpperInvariant() == kind).Select(k => k.Key).FirstOrDefault();
                enumGenericElementType generic = enumGenericElementType.BuildingElementProxy;
                if (styleClass != null)
                    style = (FwStyleBase)Create(styleClass, name);
                else if (r.Type == "IFCTYPEPRODUCT" || FwStepWriter.s_types.ContainsKey("Ifc" + kind) && System.Enum.TryParse(kind, true, out generic))
                    style = new FwProxyElementStyle(ref name) { GenericElementType = generic };
                else
                    return null;
                style.ElementType = Str(r, 8);
                Set(style, Arg(r, 9), "SlabType", "CurtainWallType", "CoveringType", "PlateType", "ProxyType", "TransElemType");
            }
            else
                return null;
            style.GlobalId = Str(r, 0) ?? style.GlobalId;
            style.Description = Str(r, 3);
            style.ApplicableOccurrence = Str(r, 4);
            style.Tag = Str(r, 7);
            foreach (FwRepresentationMap map in All<FwRepresentationMap>(r, 6))
                style.AddRepresentationMap(map);
            foreach (Record set in List(r, 5).Select(Rec).Where(s => s != null))
            {
                if (set.Type == "IFCPROPERTYSET")
                    AddProperties(style, set);
                else if (door != null && set.Type == "IFCDOORLININGPROPERTIES")
                    door.DoorFrame = new FwFrameDoor { Depth = Num(set, 4), Width = Num(set, 5) };
                else if (window != null && set.Type == "IFCWINDOWLININGPROPERTIES")
                    window.WindowFrame = new FwFrameWindow { Depth = Num(set, 4), Width = Num(set, 5) };
                else if (door != null && set.Type == "IFCDOORPANELPROPERTIES")
                {
                    var operation = Parse(Choice(set, 5), enumDoorPanelOperationType.NOTDEFINED);
                    var position = Parse(Choice(set, 7), enumDoorPanelPositionType.NOTDEFINED);
                    door.DoorPanels.Add(new FwDoorPanel(ref operation, ref position) { Depth = Num(set, 4), Width = Num(set, 6) });
                }
                else if (window != null && set.Type == "IFCWINDOWPANELPROPERTIES")
                {
                    var operation = Parse(Choice(set, 4), enumWindowPanelOperationType.NOTDEFINED);
                    var position = Parse(Choice(set, 5), enumWindowPanelPositionType.NOTDEFINED);
                    window.WindowPanels.Add(new FwWindowPanel(ref operation, ref position) { Depth = Num(set, 6), Width = Num(set, 7) });
                }
            }
            return style;
        }

        /// Adds the properties of the property set to those of the object.
        private void AddProperties(FwObjectBase obj, Record set)
        {
            string name = Str(set, 2) ?? "";
            obj.PropertySets.AddList(ref name, All<FwProperty>(set, 4));
        }
        #endregion

        #region Placements, representations and geometry
        private object Geometry(Record r)
        {
            switch (r.Type)
            {
                case "IFCLOCALPLACEMENT":
                    FwCoordinate relative = Get<FwCoordinate>(r, 1);
                    return new FwPlacement(ref relative) { PlacementRelTo = Get<FwObjectPlacement>(r, 0) };
                case "IFCAXIS2PLACEMENT2D":
                    FwVector x2 = Direction(Arg(r, 1)) ?? new FwVector(1, 0);
                    return new FwCoordinate(Get<FwPoint>(r, 0) ?? new FwPoint(0, 0), x2, new FwVector(-x2.Y, x2.X));
                case "IFCAXIS2PLACEMENT3D":
                    // The axes as IFC takes them: Z and X default to the world's, X made square to Z, Y = Z x X.
                    FwVector z = Direction(Arg(r, 1)) ?? new FwVector(0, 0, 1), x = Direction(Arg(r, 2)) ?? new FwVector(1, 0, 0);
                    double dot = x.DotProduct(z);
                    x = new FwVector(x.X - dot * z.X, x.Y - dot * z.Y, x.Z - dot * z.Z);
                    x.Normalize();
                    return new FwCoordinate(Get<FwPoint>(r, 0) ?? new FwPoint(0, 0, 0), x, z.CrossProduct(x), z);
                case "IFCCARTESIANPOINT":
                    double[] c = List(r, 0).Select(v => Number(v)).ToArray();
                    return c.Length == 2 ? new FwPoint(c[0], c[1]) : new FwPoint(c.ElementAtOrDefault(0), c.ElementAtOrDefault(1), c.ElementAtOrDefault(2));
                case "IFCSHAPEREPRESENTATION":
                    var representation = new FwRepresentation(Str(r, 1) ?? "Body") { GeometryList = All<FwGeometry>(r, 3) };
                    enumRepresentationType kind;
                    if (System.Enum.TryParse(Str(r, 2), out kind))
                        representation.RepresentationType = kind;
                    return representation;
                case "IFCREPRESENTATIONMAP":
                    return new FwRepresentationMap(Get<FwCoordinate>(r, 0), Get<FwRepresentation>(r, 1));
                case "IFCPOLYLINE":
                    return new FwPolyline(All<FwPoint>(r, 0));
                case "IFCLINE":
                    Record vector = Rec(Arg(r, 1));
                    FwVector direction = Direction(Arg(vector, 0));
                    double magnitude = Num(vector, 1, 1.0);
                    return Get<FwPoint>(r, 0) == null || direction == null ? null
                        : new FwRay(Get<FwPoint>(r, 0), new FwVector(direction.X * magnitude, direction.Y * magnitude, direction.Z * magnitude));
                case "IFCCIRCLE":
                case "IFCELLIPSE":
                    FwCoordinate centre = Get<FwCoordinate>(r, 0);
                    return centre == null ? null : r.Type == "IFCCIRCLE" ? (FwCurve)new FwCircle(centre, Num(r, 1)) : new FwEllipse(centre, Num(r, 1), Num(r, 2));
                case "IFCTRIMMEDCURVE":
                    return TrimmedCurve(r);
                case "IFCCOMPOSITECURVE":
                    List<Record> segments = List(r, 0).Select(Rec).Where(s => Get<FwCurve>(s, 2) != null).ToList();
                    return new FwCompositeCurve(segments.Select(s => Get<FwCurve>(s, 2)).ToList(), segments.Select(s => Bool(s, 1)).ToList(),
                        segments.Select(s => enumTransitionCode.Continuous).ToList());
                case "IFCPLANE":
                    // Its placement as a position of its own, not an entity of the model.
                    FwCoordinate plane = Rec(Arg(r, 0)) == null ? null : Geometry(Rec(Arg(r, 0))) as FwCoordinate;
                    return plane == null ? null : new FwPlane(plane.Location, plane.XDir, plane.YDir, plane.ZDir);
                case "IFCCURVEBOUNDEDPLANE":
                    return Get<FwPlane>(r, 0) == null ? null : new FwBoundedPlane(Get<FwPlane>(r, 0), Get<FwCurve>(r, 1), All<FwCurve>(r, 2));
                case "IFCEXTRUDEDAREASOLID":
                    FwVector e = Direction(Arg(r, 2)) ?? new FwVector(0, 0, 1);
                    double depth = Num(r, 3);
                    return new FwExtrudedAreaSolid(new FwVector(e.X * depth, e.Y * depth, e.Z * depth), Get<FwCoordinate>(r, 1) ?? FwCoordinate.Create3DIdentityCoordinate(),
                        Get<FwProfile>(r, 0));
                case "IFCBOOLEANRESULT":
                case "IFCBOOLEANCLIPPINGRESULT":
                    return new FwCSGSolid(Get<FwSolid>(r, 1), Get<FwSolid>(r, 2), Choice(r, 0) == "UNION" ? enumCSGOperator.Union
                        : Choice(r, 0) == "INTERSECTION" ? enumCSGOperator.IFC_INTERSECTION : enumCSGOperator.IFC_DIFFERENCE);
                case "IFCHALFSPACESOLID":
                    return new FwHalfSpaceSolid(Get<FwSurface>(r, 0), Bool(r, 1));
                case "IFCPOLYGONALBOUNDEDHALFSPACE":
                    return new FwPolygonalHalfSpace(Get<FwCurve>(r, 3), Get<FwCoordinate>(r, 2), Get<FwPlane>(r, 0), Bool(r, 1));
                case "IFCBOXEDHALFSPACE":
                    Record box = Rec(Arg(r, 2));
                    var corner = new FwCoordinate(Get<FwPoint>(box, 0) ?? new FwPoint(0, 0, 0), new FwVector(1, 0, 0), new FwVector(0, 1, 0), new FwVector(0, 0, 1));
                    return new FwBoxedHalfSpace(Get<FwSurface>(r, 0), Bool(r, 1), new FwBoundingBox(corner, Num(box, 1), Num(box, 2), Num(box, 3)));
                case "IFCFACETEDBREP":
                case "IFCFACETEDBREPWITHVOIDS":
                    var brep = new FwBrepSolid(Get<FwFaceSet>(r, 0));
                    All<FwFaceSet>(r, 1).ForEach(brep.Voids.Add);
                    return brep;
                case "IFCCLOSEDSHELL":
                case "IFCOPENSHELL":
                case "IFCCONNECTEDFACESET":
                    var shell = new FwFaceSet();
                    All<FwFace>(r, 0).ForEach(shell.AddFace);
                    return shell;
                case "IFCFACE":
                    // The outer bound first; a face of plain bounds takes its first as the outer one.
                    var face = new FwFace();
                    List<FwFaceBound> bounds = All<FwFaceBound>(r, 0).OrderBy(b => !b.OuterBound).ToList();
                    if (bounds.Count > 0 && !bounds[0].OuterBound)
                        bounds[0].OuterBound = true;
                    bounds.ForEach(face.AddBound);
                    return face;
                case "IFCFACEBOUND":
                case "IFCFACEOUTERBOUND":
                    var bound = new FwFaceBound { OuterBound = r.Type == "IFCFACEOUTERBOUND" };
                    List<FwPoint> loop = All<FwPoint>(Rec(Arg(r, 0)), 0);
                    if (Choice(r, 1) == "F")
                        loop.Reverse();
                    loop.ForEach(bound.AddVertex);
                    return bound;
                case "IFCSHELLBASEDSURFACEMODEL":
                    return new FwBrepShell(All<FwFaceSet>(r, 0));
                case "IFCFACEBASEDSURFACEMODEL":
                    var surfaceModel = new FwFaceBasedSurfaceModel();
                    All<FwFaceSet>(r, 0).ForEach(surfaceModel.AddConnectedFaceSet);
                    return surfaceModel;
                case "IFCMAPPEDITEM":
                    Record target = Rec(Arg(r, 1));
                    double scale = Num(target, 3, 1.0);
                    return new FwMappedGeometry(Get<FwRepresentationMap>(r, 0), Get<FwPoint>(target, 2) ?? new FwPoint(0, 0, 0))
                    {
                        Axis1 = Direction(Arg(target, 0)) ?? new FwVector(1, 0, 0), Axis2 = Direction(Arg(target, 1)) ?? new FwVector(0, 1, 0),
                        Axis3 = Direction(Arg(target, 4)) ?? new FwVector(0, 0, 1), Scale1 = scale, Scale2 = Num(target, 5, scale), Scale3 = Num(target, 6, scale)
                    };
                case "IFCGEOMETRICSET":
                    return new FwGeometrySet(All<FwGeometry>(r, 0));
                case "IFCGEOMETRICCURVESET":
                    return new FwGeometricCurveSet(All<FwGeometry>(r, 0));
                case "IFCCONNECTIONSURFACEGEOMETRY":
                case "IFCCONNECTIONCURVEGEOMETRY":
                    return new FwConnectionGeometry { GeometryOnRelatingElement = Get<FwGeometry>(r, 0), GeometryOnRelatedElement = Get<FwGeometry>(r, 1) };
                default:
                    return r.Type.Contains("PROFILEDEF") ? Profile(r) : null;
            }
        }

        /// A piece of a curve between two trims: by its points where it prefers them (or has no parameters), else by its
        /// parameters, which on a circle or an ellipse are angles in the plane angle unit of the file, made degrees.
        private FwTrimmedCurve TrimmedCurve(Record r)
        {
            var basis = Get<FwCurve>(r, 0);
            FwPoint start = All<FwPoint>(r, 1).FirstOrDefault(), end = All<FwPoint>(r, 2).FirstOrDefault();
            Typed startParameter = List(r, 1).OfType<Typed>().FirstOrDefault(), endParameter = List(r, 2).OfType<Typed>().FirstOrDefault();
            if (basis == null)
                return null;
            double unit = basis is FwCircle || basis is FwEllipse ? m_degrees : 1.0;
            FwTrimmedCurve curve = start != null && end != null && (Choice(r, 4) == "CARTESIAN" || startParameter == null || endParameter == null)
                ? new FwTrimmedCurve(basis, start, end, Bool(r, 3)) : new FwTrimmedCurve(basis, Number(startParameter) * unit, Number(endParameter) * unit, Bool(r, 3));
            if (Choice(r, 4) == "UNSPECIFIED")
                curve.Prefer = enumTrimPreferrence.IfcUnspecified;
            return curve;
        }

        private FwProfile Profile(Record r)
        {
            FwCoordinate position = Get<FwCoordinate>(r, 2);
            FwProfile profile;
            switch (r.Type)
            {
                case "IFCARBITRARYCLOSEDPROFILEDEF":
                case "IFCARBITRARYPROFILEDEFWITHVOIDS":
                    profile = new FwArbitaryClosedProfile(enumProfileType.Area, Get<FwCurve>(r, 2), All<FwCurve>(r, 3));
                    break;
                case "IFCCENTERLINEPROFILEDEF":
                    profile = new FwCenterLineProfile(enumProfileType.Area, Get<FwCurve>(r, 2), Num(r, 3));
                    break;
                case "IFCCOMPOSITEPROFILEDEF":
                    profile = new FwCompositeProfile(enumProfileType.Area, All<FwProfile>(r, 2));
                    break;
                case "IFCDERIVEDPROFILEDEF":
                    Record transformation = Rec(Arg(r, 3));
                    double scale = Num(transformation, 3, 1.0);
                    profile = new FwDerivedProfile(enumProfileType.Area, Get<FwProfile>(r, 2), Get<FwPoint>(transformation, 2) ?? new FwPoint(0, 0),
                        Direction(Arg(transformation, 0)) ?? new FwVector(1, 0), Direction(Arg(transformation, 1)) ?? new FwVector(0, 1), scale, Num(transformation, 4, scale));
                    break;
                case "IFCRECTANGLEPROFILEDEF":
                    profile = new FwRectangleProfile(enumProfileType.Area, position, Num(r, 3), Num(r, 4));
                    break;
                case "IFCRECTANGLEHOLLOWPROFILEDEF":
                    profile = new FwRectangleHollowProfile(enumProfileType.Area, position, Num(r, 3), Num(r, 4), Num(r, 5), Num(r, 6), Num(r, 7));
                    break;
                case "IFCCIRCLEPROFILEDEF":
                case "IFCCIRCLEHOLLOWPROFILEDEF":
                    profile = new FwCircleProfile(enumProfileType.Area, position, Num(r, 3)) { WallThickness = Num(r, 4) };
                    break;
                case "IFCELLIPSEPROFILEDEF":
                    profile = new FwEllipseProfile(enumProfileType.Area, position, Num(r, 3), Num(r, 4));
                    break;
                default:
                    return null;
            }
            profile.Name = Str(r, 1);
            return profile;
        }

        /// An IfcDirection, normalized (null when there is none).
        private FwVector Direction(object value)
        {
            double[] v = List(Rec(value), 0).Select(x => Number(x)).ToArray();
            FwVector direction = v.Length == 2 ? new FwVector(v[0], v[1]) : v.Length == 3 ? new FwVector(v[0], v[1], v[2]) : null;
            if (direction != null)
                direction.Normalize();
            return direction;
        }
        #endregion

        #region Resources
        private object Resource(Record r)
        {
            string name = Str(r, 0) ?? "";
            FwProperty property = null;
            switch (r.Type)
            {
                case "IFCMATERIAL":
                    return new FwMaterial(Str(r, 0));
                case "IFCMATERIALLAYER":
                    return new FwMaterialLayer(Get<FwMaterial>(r, 0)) { Thickness = Num(r, 1) };
                case "IFCMATERIALLAYERSET":
                    return new FwMaterialLayerSet(Str(r, 1), All<FwMaterialLayer>(r, 0));
                case "IFCMATERIALLAYERSETUSAGE":
                    var layerSet = Get<FwMaterialLayerSet>(r, 0);
                    var axis = (enumMaterialLayerSetAxis)Math.Max(0, Array.IndexOf(FwStepWriter.s_layerAxes, Choice(r, 1)));
                    var sense = Choice(r, 2) == "NEGATIVE" ? enumDirectionSense.NEGATIVE : enumDirectionSense.POSITIVE;
                    return layerSet == null ? null : new FwMaterialSelect(ref layerSet, ref axis, ref sense, Num(r, 3));
                case "IFCMATERIALLIST":
                    return new FwMaterialSelect(new FwMaterialList(All<FwMaterial>(r, 0)));
                case "IFCSURFACESTYLE":
                    Record colour = List(r, 2).Select(s => Rec(Arg(Rec(s), 0))).FirstOrDefault(x => x != null && x.Type == "IFCCOLOURRGB");
                    return colour == null ? null : new FwPresentationStyle(new FwColourRgb(Num(colour, 1), Num(colour, 2), Num(colour, 3)), enumPresentationStyleType.eSURFACE);
                case "IFCPRESENTATIONLAYERASSIGNMENT":
                case "IFCPRESENTATIONLAYERWITHSTYLE":
                    var layer = new FwLayer(ref name) { Description = Str(r, 1) };
                    if (r.Type == "IFCPRESENTATIONLAYERWITHSTYLE")
                    {
                        layer.IsOn = Choice(r, 4) != "F";
                        layer.IsFrozen = Bool(r, 5);
                        layer.IsBlocked = Bool(r, 6);
                        layer.Color = All<FwPresentationStyle>(r, 7).Select(s => s.Colour).FirstOrDefault();
                    }
                    All<FwRepresentation>(r, 2).ForEach(layer.UpdateRepresentationToLayer);
                    return layer;
                case "IFCPERSON":
                    return new FwPerson(Str(r, 0), Str(r, 1), Str(r, 2), Join(r, 3, " "), Join(r, 4, " "), Join(r, 5, " "))
                    {
                        Role = All<FwRole>(r, 6).FirstOrDefault(), Address = All<FwAddress>(r, 7).FirstOrDefault()
                    };
                case "IFCORGANIZATION":
                    return new FwOrganization(Str(r, 0), Str(r, 1), Str(r, 2)) { Role = All<FwRole>(r, 3).FirstOrDefault(), Address = All<FwAddress>(r, 4).FirstOrDefault() };
                case "IFCPERSONANDORGANIZATION":
                    return new FwPersonAndOrganization { Person = Get<FwPerson>(r, 0), Organization = Get<FwOrganization>(r, 1), Role = All<FwRole>(r, 2).FirstOrDefault() };
                case "IFCACTORROLE":
                    return new FwRole(Parse(Choice(r, 0) == "COMISSIONINGENGINEER" ? "COMMISSIONINGENGINEER" : Choice(r, 0), enumIfcRole.USERDEFINED), Str(r, 1), Str(r, 2));
                case "IFCPOSTALADDRESS":
                    // The address lines in one, separated by ';' as the plug-in splits them.
                    return new FwPostalAddress
                    {
                        Description = Str(r, 1), InternalLocation = Str(r, 3), BuildingAddress = Join(r, 4, ";"), PostalBox = Str(r, 5), Town = Str(r, 6),
                        Region = Str(r, 7), PostalCode = Str(r, 8), Country = Str(r, 9)
                    };
                case "IFCTELECOMADDRESS":
                    return new FwTelecomAddress
                    {
                        Description = Str(r, 1), TelephoneNumbers = Join(r, 3, ", "), FacsimileNumbers = Join(r, 4, ", "), PagerNumber = Str(r, 5),
                        ElectronicMailAddresses = Join(r, 6, ", "), WwwHomePageURL = Str(r, 7)
                    };
                case "IFCCLASSIFICATION":
                    string source = Str(r, 0), edition = Str(r, 1), classification = Str(r, 3);
                    return new FwClassification(ref source, ref edition, ref classification);
                case "IFCCLASSIFICATIONREFERENCE":
                    object referenced = Get(Arg(r, 3));
                    return new FwClassificationReference(Str(r, 2))
                    {
                        Location = Str(r, 0), Identification = Str(r, 1), Classification = referenced as FwClassification,
                        ClassificationReference = referenced as FwClassificationReference
                    };
                case "IFCPROJECTEDCRS":
                    return new FwProjectedCRS(Str(r, 0)) { Description = Str(r, 1), GeodeticDatum = Str(r, 2) };
                case "IFCPROPERTYSINGLEVALUE":
                    // An IFC4 date is the writer's calendar date.
                    var nominal = Arg(r, 2) as Typed;
                    DateTime? date = nominal != null && nominal.Type == "IFCDATE" ? Date(nominal.Value as string) : null;
                    property = date.HasValue ? new FwPropertyReferenceValue(ref name, date.Value) : (FwProperty)new FwPropertySingleValue(ref name) { Value = Value(nominal) };
                    break;
                case "IFCPROPERTYBOUNDEDVALUE":
                    property = new FwPropertyBoundedValue(ref name) { UpperValue = Value(Arg(r, 2)), LowerValue = Value(Arg(r, 3)), SetPointValue = Value(Arg(r, 5)) };
                    break;
                case "IFCPROPERTYLISTVALUE":
                    property = new FwPropertyListValue(ref name) { Value = List(r, 2).Select(Value).Where(v => v != null).ToList() };
                    break;
                case "IFCPROPERTYENUMERATEDVALUE":
                    property = new FwPropertyEnumeratedValue(ref name, Value(List(r, 2).FirstOrDefault()));
                    break;
                case "IFCPROPERTYREFERENCEVALUE":
                    Record calendarDate = Rec(Arg(r, 3));
                    property = new FwPropertyReferenceValue(ref name, calendarDate != null && calendarDate.Type == "IFCCALENDARDATE"
                        ? Date(string.Format(CultureInfo.InvariantCulture, "{0:0000}-{1:00}-{2:00}", Num(calendarDate, 2), Num(calendarDate, 1), Num(calendarDate, 0))) : Get(Arg(r, 3)));
                    break;
                case "IFCELEMENTQUANTITY":
                    var quantities = new FwElementQuantity(Str(r, 2));
                    All<FwPhysicalSimpleQuantity>(r, 5).ForEach(quantities.Add);
                    return quantities;
                default:
                    int kind = Array.FindIndex(FwStepWriter.s_quantityTypes, t => string.Equals(t, r.Type, StringComparison.OrdinalIgnoreCase));
                    return kind > 0 ? new FwPhysicalSimpleQuantity(ref name, Num(r, 3), (enumPhysicalSimpleQuantityType)kind) : null;
            }
            property.Description = Str(r, 1);
            return property;
        }

        /// A value of a property: a boolean or logical, else a number or a text, typed by its IFC type (_IFCLABEL...) where
        /// the framework knows the type; an unknown logical as 1.
        private static FwValue Value(object value)
        {
            var typed = value as Typed;
            if (typed == null || typed.Value == null || typed.Value is List<object>)
                return null;
            var choice = typed.Value as StepEnum;
            if (choice != null && choice.Name != "U")
                return new FwValue(typed.Type == "IFCLOGICAL" ? FwValue.enumSimpleValue.LOGICAL : FwValue.enumSimpleValue.BOOLEAN, choice.Name == "T");
            enumValueType type;
            if (!System.Enum.TryParse("_" + (choice != null ? "IFCLOGICAL" : typed.Type), out type))
                type = enumValueType._UNKNOWN;
            object v = choice != null ? 1 : typed.Value is long ? (object)(int)Math.Max(int.MinValue, Math.Min(int.MaxValue, (long)typed.Value)) : typed.Value;
            return new FwValue(new FwValue.SingleValue { m_objvaluetype = type, m_objvalue = new[] { v } });
        }

        private static DateTime? Date(string text)
        {
            DateTime date;
            return DateTime.TryParseExact(text, "yyyy'-'MM'-'dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }
        #endregion

        #region Relationships
        /// Puts what a relationship says (or a resource that styles, layers or classifies others) where the model keeps it.
        private void Relate(ulong id, Record r)
        {
            switch (r.Type)
            {
                case "IFCRELAGGREGATES":
                    All<FwObjectBase>(r, 5).ForEach(part => part.AggregationParent = Get<FwObjectBase>(r, 4));
                    break;
                case "IFCRELCONTAINEDINSPATIALSTRUCTURE":
                    // The first structure that contains an element is its container, a further one a relationship.
                    var container = Get<FwSpatialElementBase>(r, 5);
                    var further = new List<ulong>();
                    foreach (ulong element in Ids(r, 4))
                    {
                        var elementBase = Get(element) as FwElementBase;
                        var grid = Get(element) as FwGrid;
                        if (elementBase != null && elementBase.Container == null)
                            elementBase.Container = container;
                        else if (grid != null && grid.Container == null)
                            grid.Container = container;
                        else if (Get(element) != null)
                            further.Add(element);
                    }
                    if (further.Count > 0 && container != null)
                        Relationship(id, new FwRelationship(FwRelationship.SpatialContainment, Id(r, 5), further));
                    break;
                case "IFCRELVOIDSELEMENT":
                    var opening = Get<FwOpening>(r, 5);
                    if (opening != null && Get<FwElementBase>(r, 4) != null)
                        Get<FwElementBase>(r, 4).AddOpening(opening);
                    break;
                case "IFCRELFILLSELEMENT":
                    var filling = Get<FwBuildingElementBase>(r, 5);
                    if (filling != null && Get<FwOpening>(r, 4) != null)
                        Get<FwOpening>(r, 4).AddFillin(filling);
                    break;
                case "IFCRELDEFINESBYTYPE":
                    All<FwObjectBase>(r, 4).ForEach(obj => obj.Style = Get<FwStyleBase>(r, 5));
                    break;
                case "IFCRELDEFINESBYPROPERTIES":
                    Record definition = Rec(Arg(r, 5));
                    foreach (FwObjectBase obj in All<FwObjectBase>(r, 4))
                    {
                        if (definition != null && definition.Type == "IFCPROPERTYSET")
                            AddProperties(obj, definition);
                        else if (obj is FwBuilding && Get<FwElementQuantity>(r, 5) != null)
                            ((FwBuilding)obj).ElementQuantitySet.Add(Get<FwElementQuantity>(r, 5));
                    }
                    break;
                case "IFCRELASSOCIATESMATERIAL":
                    object material = Get(Arg(r, 5));
                    FwMaterialSelect select = material as FwMaterialSelect ?? (material is FwMaterialLayerSet ? new FwMaterialSelect((FwMaterialLayerSet)material)
                        : material is FwMaterial ? new FwMaterialSelect((FwMaterial)material) : null);
                    foreach (FwObjectBase obj in All<FwObjectBase>(r, 4))
                    {
                        if (obj is FwProductBase)
                            ((FwProductBase)obj).MaterialComponents = select;
                        else if (obj is FwWallStyle)
                            ((FwWallStyle)obj).LayeredComponents = select;
                        else if (obj is FwSlabStyle)
                            ((FwSlabStyle)obj).LayerList = select;
                    }
                    break;
                case "IFCRELASSOCIATESCLASSIFICATION":
                    var reference = Get<FwClassificationReference>(r, 5);
                    List<ulong> others = Ids(r, 4).Where(related => !(Get(related) is FwObjectBase)).ToList();
                    if (reference == null)
                        break;
                    All<FwObjectBase>(r, 4).ForEach(obj => obj.ClassificationRefs.Add(reference));
                    if (others.Count > 0)
                        Relationship(id, new FwRelationship(FwRelationship.ClassificationAssociation, Id(r, 5), others));
                    break;
                case "IFCRELASSIGNSTOGROUP":
                    Relationship(id, new FwRelationship(FwRelationship.GroupAssignment, Id(r, 6), Ids(r, 4)));
                    break;
                case "IFCRELASSIGNSTOACTOR":
                    // An occupant of spaces is a relationship of the model, an actor of the project an assignment.
                    Record actor = Rec(Arg(r, 6));
                    object who = actor != null && actor.Type == "IFCACTOR" ? Get(Arg(actor, 5)) : null;
                    if (actor != null && actor.Type == "IFCOCCUPANT")
                        Relationship(id, new FwRelationship(FwRelationship.ActorAssignment, Id(r, 6), Ids(r, 4)));
                    else
                        Keep(id, new FwRelAssignsToActor
                        {
                            name = Str(r, 2), description = Str(r, 3), actingRole = Get<FwRole>(r, 7), RelatedObject = All<FwObjectBase>(r, 4).FirstOrDefault(),
                            person = who as FwPerson, organization = who as FwOrganization, personAndOrganization = who as FwPersonAndOrganization
                        });
                    break;
                case "IFCRELSPACEBOUNDARY":
                case "IFCRELSPACEBOUNDARY1STLEVEL":
                case "IFCRELSPACEBOUNDARY2NDLEVEL":
                    Relationship(id, new FwRelationship(FwRelationship.SpaceBoundary, Id(r, 4), new[] { Id(r, 5) })
                    {
                        ConnectionGeometry = Get<FwConnectionGeometry>(r, 6), Level = r.Type.EndsWith("2NDLEVEL", StringComparison.Ordinal) || Str(r, 2) == "2ndLevel" ? 2 : 1,
                        InternalOrExternal = Parse(Choice(r, 8), enumInternalOrExternal.NOTDEFINED)
                    });
                    break;
                case "IFCRELCONNECTSPATHELEMENTS":
                    Relationship(id, new FwRelationship(FwRelationship.WallConnection, Id(r, 5), new[] { Id(r, 6) })
                    {
                        RelatingConnectionType = (enumWallConnectionType)Math.Max(0, Array.IndexOf(FwStepWriter.s_connectionTypes, Choice(r, 10))),
                        RelatedConnectionType = (enumWallConnectionType)Math.Max(0, Array.IndexOf(FwStepWriter.s_connectionTypes, Choice(r, 9))),
                        CommonEdge = Get<FwCompositeCurve>(Rec(Arg(r, 4)), 0)
                    });
                    break;
                case "IFCSTYLEDITEM":
                    var item = Get<FwGeometry>(r, 0);
                    if (item != null)
                        Styles(r).ForEach(item.AddPresentationStyle);
                    break;
                case "IFCMATERIALDEFINITIONREPRESENTATION":
                    var styled = Get<FwMaterial>(r, 3);
                    foreach (Record styledItem in List(r, 2).Select(Rec).SelectMany(representation => List(representation, 3).Select(Rec)).Where(s => s != null && styled != null))
                        Styles(styledItem).ForEach(styled.PresentationList.Add);
                    break;
                case "IFCPRESENTATIONLAYERASSIGNMENT":
                case "IFCPRESENTATIONLAYERWITHSTYLE":
                    Get(id);
                    break;
                case "IFCMATERIALCLASSIFICATIONRELATIONSHIP":
                    var classified = Get<FwMaterial>(r, 1);
                    if (classified != null)
                        classified.Classification = All<FwClassificationReference>(r, 0).FirstOrDefault();
                    break;
                case "IFCEXTERNALREFERENCERELATIONSHIP":
                    All<FwMaterial>(r, 3).ForEach(m => m.Classification = Get<FwClassificationReference>(r, 2));
                    break;
                case "IFCMAPCONVERSION":
                    m_config.MapConversion = new FwMapConversion
                    {
                        TargetCRS = Get<FwCoordinateReferenceSystemSelect>(r, 1), Eastings = Num(r, 2), Northings = Num(r, 3), OrthogonalHeight = Num(r, 4)
                    };
                    break;
            }
        }

        /// A relationship of the model between line numbers, under the #n of the one read (its objects made first).
        private void Relationship(ulong id, FwRelationship relationship)
        {
            Get(relationship.Relating);
            relationship.Related.ForEach(related => Get(related));
            Keep(id, relationship);
            FwRelationships.Add(relationship);
        }

        /// The surface styles of a styled item: through presentation style assignments (IFC2X3) or directly (IFC4).
        private List<FwPresentationStyle> Styles(Record item)
        {
            return List(item, 1).SelectMany(s => Rec(s) != null && Rec(s).Type == "IFCPRESENTATIONSTYLEASSIGNMENT" ? List(Rec(s), 0) : new List<object> { s })
                .Select(Get).OfType<FwPresentationStyle>().ToList();
        }

        /// What the model keeps on the products that the file says elsewhere: the layer of their representations, the
        /// colour of their body and of their material, and the thickness of layered walls and slabs (their layer set's).
        private void Complete()
        {
            foreach (FwProductBase product in m_objects.Values.OfType<FwProductBase>())
            {
                product.Layer = product.Representations.Select(x => x.Layer).FirstOrDefault(l => l != null);
                FwColourRgb body = product.BodyRepresentation == null ? null : Colour(product.BodyRepresentation.GeometryList);
                FwColourRgb material = product.MaterialComponents == null ? null
                    : product.MaterialComponents.MaterialList.Where(m => m != null).Select(m => m.Colour).FirstOrDefault(c => c != null);
                product.ObjectPresentation = body == null ? null : new FwGeneralPresentation(body);
                product.MaterialPresentation = material == null ? null : new FwGeneralPresentation(material);
                FwMaterialSelect layers = product.MaterialComponents ?? (product.Style is FwWallStyle ? ((FwWallStyle)product.Style).LayeredComponents
                    : product.Style is FwSlabStyle ? ((FwSlabStyle)product.Style).LayerList : null);
                if (product is FwWall && layers != null)
                    ((FwWall)product).WallThickness = layers.Thickness();
                if (product is FwSlab && layers != null)
                    ((FwSlab)product).BaseThickness = layers.Thickness();
            }
        }

        /// The first colour given to the items, or to the items of their maps.
        private static FwColourRgb Colour(IEnumerable<FwGeometry> items)
        {
            foreach (FwGeometry item in items)
            {
                var mapped = item as FwMappedGeometry;
                FwColourRgb colour = item.PresentationStyles.Select(s => s.Colour).FirstOrDefault(c => c != null)
                    ?? (mapped != null && mapped.MappingSource != null && mapped.MappingSource.MappedRepresentation != null
                        ? Colour(mapped.MappingSource.MappedRepresentation.GeometryList) : null);
                if (colour != null)
                    return colour;
            }
            return null;
        }
        #endregion
    }
}
