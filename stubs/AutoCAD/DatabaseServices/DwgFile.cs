// The stand-in's drawing file: plain text that a user can write by hand.
//
//   AutoCAD stand-in drawing
//   LayoutDictionaryId=1          database settings: Name=value
//   $CTAB=Layout1                 system variables: $NAME=value
//   [1] DBDictionary              an object: [handle] class
//   Entry=Model,2                 its properties: Name=value, a list one line an item
//   [2] Layout
//   OwnerId=1
//   LayoutName=Model
//
// An object's properties are those with a setter, but its id and those marked [Transient]; only
// values other than a new object's are written, and erased objects not at all. Ids are handles (0: none), points "x,y,z", typed values "code,value",
// strings with \n and \\ escaped. Lines that start with # are comments. A class not yet
// loaded is looked for in the assemblies beside this one, as AutoCAD demand-loads an object
// enabler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DwgFile
    {
        private const string Signature = "AutoCAD stand-in drawing";
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        #region Writing

        /// <summary>
        /// Writes the drawing as the plain text file described above, where AutoCAD's
        /// Database.SaveAs writes a binary DWG file; the version and security arguments that SaveAs
        /// takes do not reach it.
        /// </summary>
        public static void Write(Database database, string fileName)
        {
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(Signature);
                WriteProperties(writer, database, null);
                foreach (var variable in database.Variables)
                    writer.WriteLine("$" + variable.Key + "=" + ToText(variable.Value));
                var classNames = ClassNames();
                foreach (var obj in database.Objects.Where(o => !o.IsErased))
                {
                    var type = obj.GetType();
                    var name = classNames.Count(pair => pair.Value == type.Name) == 1 ? type.Name : type.FullName;
                    writer.WriteLine();
                    writer.WriteLine("[" + obj.ObjectId.Value + "] " + name);
                    WriteProperties(writer, obj, Activator.CreateInstance(type, true));
                }
            }
        }

        private static void WriteProperties(TextWriter writer, object obj, object fresh)
        {
            foreach (var property in Properties(obj.GetType()))
            {
                var value = property.GetValue(obj);
                if (value == null || IsList(property.PropertyType) == null && fresh != null && Equals(value, property.GetValue(fresh)))
                    continue;
                var items = IsList(property.PropertyType) != null ? ((IEnumerable)value).Cast<object>() : new[] { value };
                foreach (var item in items)
                    writer.WriteLine(property.Name + "=" + ToText(item));
            }
        }

        private static string ToText(object value)
        {
            if (value is string)
                return ((string)value).Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
            if (value is ObjectId)
                return ((ObjectId)value).Value.ToString(Invariant);
            if (value is Point2d)
                return Numbers(((Point2d)value).X, ((Point2d)value).Y);
            if (value is Vector2d)
                return Numbers(((Vector2d)value).X, ((Vector2d)value).Y);
            if (value is Scale3d)
                return Numbers(((Scale3d)value).X, ((Scale3d)value).Y, ((Scale3d)value).Z);
            if (value is double)
                return Numbers((double)value);
            if (value is Point3d)
                return Numbers(((Point3d)value).X, ((Point3d)value).Y, ((Point3d)value).Z);
            if (value is Vector3d)
                return Numbers(((Vector3d)value).X, ((Vector3d)value).Y, ((Vector3d)value).Z);
            if (value is Matrix3d)
                return Numbers(((Matrix3d)value).ToArray());
            if (value is TypedValue)
                return ((TypedValue)value).TypeCode.ToString(Invariant) + "," + ToText(((TypedValue)value).Value);
            if (value is DBDictionaryEntry)
                return ToText(((DBDictionaryEntry)value).Key) + "," + ToText(((DBDictionaryEntry)value).Value);
            return Convert.ToString(value, Invariant);
        }

        private static string Numbers(params double[] numbers)
        {
            return string.Join(",", numbers.Select(number => number.ToString("R", Invariant)));
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads only the text drawing that Write makes or that is written by hand: a file whose
        /// first line is not the signature, such as a real DWG file, throws InvalidInput, where
        /// AutoCAD's ReadDwgFile opens it.
        /// </summary>
        public static void Read(Database database, string fileName)
        {
            var lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0].Trim() != Signature)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, fileName + " is not a stand-in drawing.");

            object current = database;
            List<KeyValuePair<Type, string>> classes = null;
            for (var index = 1; index < lines.Length; index++)
            {
                var line = lines[index].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    if (line.StartsWith("["))
                    {
                        var end = line.IndexOf(']');
                        var handle = long.Parse(line.Substring(1, end - 1), Invariant);
                        var obj = (DBObject)Activator.CreateInstance(FindClass(line.Substring(end + 1).Trim(), ref classes), true);
                        database.AddObject(obj, ObjectId.Null, handle);
                        current = obj;
                        continue;
                    }

                    var equals = line.IndexOf('=');
                    var key = line.Substring(0, equals).Trim();
                    var text = line.Substring(equals + 1).Trim();
                    if (key.StartsWith("$"))
                        database.Variables[key.Substring(1)] = ParseVariable(text);
                    else
                        ReadProperty(database, current, key, text);
                }
                catch (System.Exception ex) when (!(ex is Runtime.Exception))
                {
                    throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, string.Format("{0}, line {1}: {2}", fileName, index + 1, ex.Message));
                }
            }
        }

        private static void ReadProperty(Database database, object obj, string name, string text)
        {
            var property = Properties(obj.GetType()).FirstOrDefault(p => p.Name == name);
            if (property == null)
                throw new FormatException(obj.GetType().Name + " has no property " + name);

            var itemType = IsList(property.PropertyType);
            if (itemType == null)
            {
                property.SetValue(obj, FromText(database, property.PropertyType, text));
                return;
            }

            var list = property.GetValue(obj);
            if (list == null)
                property.SetValue(obj, list = Activator.CreateInstance(property.PropertyType));
            property.PropertyType.GetMethod("Add", new[] { itemType }).Invoke(list, new[] { FromText(database, itemType, text) });
        }

        private static object FromText(Database database, Type type, string text)
        {
            if (type == typeof(string))
                return text.Replace("\\\\", "\0").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\0", "\\");
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(ObjectId))
                return database.GetObjectId(long.Parse(text, Invariant));
            if (type == typeof(Point2d))
                return new Point2d(Number(text, 2, 0), Number(text, 2, 1));
            if (type == typeof(Vector2d))
                return new Vector2d(Number(text, 2, 0), Number(text, 2, 1));
            if (type == typeof(Scale3d))
                return new Scale3d(Number(text, 3, 0), Number(text, 3, 1), Number(text, 3, 2));
            if (type == typeof(Colors.Color))
                return Colors.Color.Parse(text);
            if (type == typeof(Point3d))
                return new Point3d(Number(text, 3, 0), Number(text, 3, 1), Number(text, 3, 2));
            if (type == typeof(Vector3d))
                return new Vector3d(Number(text, 3, 0), Number(text, 3, 1), Number(text, 3, 2));
            if (type == typeof(Matrix3d))
                return new Matrix3d(Enumerable.Range(0, 16).Select(i => Number(text, 16, i)).ToArray());
            if (type == typeof(DBDictionaryEntry))
            {
                var comma = text.LastIndexOf(',');
                return new DBDictionaryEntry((string)FromText(database, typeof(string), text.Substring(0, comma)),
                    (ObjectId)FromText(database, typeof(ObjectId), text.Substring(comma + 1)));
            }
            if (type == typeof(TypedValue))
            {
                var comma = text.IndexOf(',');
                var code = short.Parse(text.Substring(0, comma), Invariant);
                return new TypedValue(code, FromText(database, ValueType(code), text.Substring(comma + 1)));
            }
            return Convert.ChangeType(text, type, Invariant);
        }

        // The type of a typed value by its group code, as DXF gives it.
        private static Type ValueType(short code)
        {
            if (code >= 10 && code < 40 || code >= 1010 && code < 1040)
                return typeof(Point3d);
            if (code >= 40 && code < 60 || code >= 140 && code < 150 || code >= 1040 && code < 1060)
                return typeof(double);
            if (code >= 60 && code < 80 || code >= 170 && code < 180 || code >= 280 && code < 290 || code == 1070)
                return typeof(short);
            if (code >= 90 && code < 100 || code == 1071)
                return typeof(int);
            if (code >= 160 && code < 170)
                return typeof(long);
            if (code >= 290 && code < 300)
                return typeof(bool);
            if (code >= 330 && code < 370)
                return typeof(ObjectId);
            return typeof(string);
        }

        private static double Number(string text, int count, int index)
        {
            var numbers = text.Split(',');
            if (numbers.Length != count)
                throw new FormatException("'" + text + "' does not hold " + count + " numbers");
            return double.Parse(numbers[index], NumberStyles.Float, Invariant);
        }

        // A variable is an integer or a real where its text reads as one.
        private static object ParseVariable(string text)
        {
            int integer;
            double real;
            if (int.TryParse(text, NumberStyles.Integer, Invariant, out integer))
                return integer;
            if (double.TryParse(text, NumberStyles.Float, Invariant, out real))
                return real;
            return text;
        }

        // The class of that name among the loaded ones; the list of those, made on first need, serves
        // the rest of the file.
        private static Type FindClass(string name, ref List<KeyValuePair<Type, string>> classes)
        {
            var type = (classes = classes ?? ClassNames()).FirstOrDefault(pair => pair.Key.FullName == name || pair.Value == name).Key;
            if (type == null)
            {
                // Demand-load the assemblies beside this one, then look again.
                var folder = Path.GetDirectoryName(typeof(DwgFile).Assembly.Location);
                foreach (var file in Directory.GetFiles(folder, "*.dll"))
                    try
                    {
                        Assembly.LoadFrom(file);
                    }
                    catch (BadImageFormatException)
                    {
                    }
                type = (classes = ClassNames()).FirstOrDefault(pair => pair.Key.FullName == name || pair.Value == name).Key;
            }
            if (type == null)
                throw new FormatException("unknown class " + name);
            return type;
        }

        #endregion

        // The classes of database objects that are loaded, with their short names.
        private static List<KeyValuePair<Type, string>> ClassNames()
        {
            var classes = new List<KeyValuePair<Type, string>>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                classes.AddRange(types.Where(t => typeof(DBObject).IsAssignableFrom(t) && !t.IsAbstract)
                    .Select(t => new KeyValuePair<Type, string>(t, t.Name)));
            }
            return classes;
        }

        // The ids that the object refers to: its id properties, those in its lists and typed values.
        public static IEnumerable<ObjectId> References(DBObject obj)
        {
            foreach (var property in Properties(obj.GetType()).Where(p => p.Name != "OwnerId"))
            {
                var value = property.GetValue(obj);
                var items = value != null && IsList(property.PropertyType) != null ? ((IEnumerable)value).Cast<object>() : new[] { value };
                foreach (var item in items)
                    if (item is ObjectId)
                        yield return (ObjectId)item;
                    else if (item is DBDictionaryEntry)
                        yield return ((DBDictionaryEntry)item).Value;
                    else if (item is TypedValue && ((TypedValue)item).Value is ObjectId)
                        yield return (ObjectId)((TypedValue)item).Value;
            }
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(InstanceMembers)
                .Where(p => p.CanRead && p.CanWrite && !p.SetMethod.IsPrivate && p.Name != "ObjectId" && p.GetIndexParameters().Length == 0)
                .Where(p => !p.IsDefined(typeof(TransientAttribute), true))
                .GroupBy(p => p.Name).Select(g => g.First());
        }

        // The item type of a list property, or null.
        private static Type IsList(Type type)
        {
            if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type))
                return null;
            var add = type.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);
            return add?.GetParameters()[0].ParameterType;
        }
    }

    // Marks a property that a drawing file leaves out: one that only reflects others.
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class TransientAttribute : Attribute
    {
    }
}
