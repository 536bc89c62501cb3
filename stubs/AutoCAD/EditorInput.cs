// Stand-in for AutoCAD's command line (Autodesk.AutoCAD.EditorInput): prompts are written to
// standard output and answered from standard input; a point is typed as "x,y[,z]" in the
// current UCS, and an empty line or the end of input cancels. A string, a keyword or a file
// name is a line of its own: the end of input cancels; an empty line gives the default where
// there is one (the initial file of a file name prompt), else a keyword prompt answers None and a
// file name prompt cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Each prompt method reads one trimmed line through Prompt and returns a status in a
    /// PromptResult or one of its subclasses: the typed point in PromptPointResult, or else the
    /// answer in StringResult.
    /// </summary>
    public enum PromptStatus
    {
        Error = -5002,
        Cancel = -5002 + 1,
        None = 5000,
        OK = 5100
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message)
            : base(message)
        {
        }

        public bool AllowSpaces { get; set; }

        public string DefaultValue { get; set; }

        public bool UseDefaultValue { get; set; }
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName)
        {
            GlobalName = globalName;
            LocalName = localName;
        }

        public string GlobalName { get; }

        public string LocalName { get; }
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> m_keywords = new List<Keyword>();

        // The global name of the keyword that an empty answer gives.
        public string Default { get; set; }

        public void Add(string globalName, string localName) { m_keywords.Add(new Keyword(globalName, localName)); }

        // The keyword that the answer names: in full, global or local, else as the only one that
        // starts so.
        internal Keyword Find(string answer)
        {
            var exact = m_keywords.FirstOrDefault(k => string.Equals(k.GlobalName, answer, StringComparison.OrdinalIgnoreCase)
                || string.Equals(k.LocalName, answer, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;
            var starting = m_keywords.Where(k => k.LocalName.StartsWith(answer, StringComparison.OrdinalIgnoreCase)).ToList();
            return starting.Count == 1 ? starting[0] : null;
        }

        public IEnumerator<Keyword> GetEnumerator() { return m_keywords.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message)
            : base(message)
        {
        }

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public bool AllowArbitraryInput { get; set; }

    }

    public abstract class PromptFileOptions : PromptOptions
    {
        protected PromptFileOptions(string message)
            : base(message)
        {
        }

        public string DialogName { get; set; }

        public string Filter { get; set; }

        public int FilterIndex { get; set; }

        public string InitialDirectory { get; set; }

        public string InitialFileName { get; set; }

        public bool PreferCommandLine { get; set; }
    }

    public class PromptOpenFileOptions : PromptFileOptions
    {
        public PromptOpenFileOptions(string message)
            : base(message)
        {
        }
    }

    public class PromptSaveFileOptions : PromptFileOptions
    {
        public PromptSaveFileOptions(string message)
            : base(message)
        {
        }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message)
            : base(message)
        {
        }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint)
            : base(message)
        {
            BasePoint = basePoint;
        }

        public Point3d BasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
            : this(status, null)
        {
        }

        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }
    }

    public class PromptFileNameResult : PromptResult
    {
        internal PromptFileNameResult(PromptStatus status, string fileName)
            : base(status, fileName)
        {
        }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
            : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class Editor
    {
        internal Editor()
        {
        }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
            Console.Out.Flush();
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                var line = Prompt(options.Message);
                if (string.IsNullOrEmpty(line))
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);

                // Only absolute numbers separated by commas are parsed, in the invariant culture.
                // AutoCAD also takes relative input with @, polar input as distance<angle, and
                // points picked on screen.
                var numbers = line.Split(',').Select(text =>
                {
                    double number;
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (double?)number : null;
                }).ToArray();
                if ((numbers.Length == 2 || numbers.Length == 3) && numbers.All(number => number.HasValue))
                    return new PromptPointResult(PromptStatus.OK, new Point3d(numbers[0].Value, numbers[1].Value, numbers.Length == 3 ? numbers[2].Value : 0));
                WriteMessage("\nInvalid point.");
            }
        }

        /// <summary>
        /// The base point is ignored here, so this is a plain GetPoint. In AutoCAD the base point
        /// anchors the rectangle drawn while the corner is picked.
        /// </summary>
        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            return GetPoint(options);
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            var message = options.UseDefaultValue && !string.IsNullOrEmpty(options.DefaultValue) ? options.Message + " <" + options.DefaultValue + ">: " : options.Message;
            var line = Prompt(message);
            if (line == null)
                return new PromptResult(PromptStatus.Cancel);
            if (line.Length == 0 && options.UseDefaultValue)
                line = options.DefaultValue ?? string.Empty;
            if (!options.AllowSpaces && line.Contains(" "))
                line = line.Substring(0, line.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, line);
        }

        // The answer is the global name of the keyword that it names.
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            var keywords = options.Keywords;
            var message = options.Message + " [" + string.Join("/", keywords.Select(k => k.LocalName)) + "]"
                + (string.IsNullOrEmpty(keywords.Default) ? string.Empty : " <" + keywords.Default + ">") + ": ";
            while (true)
            {
                var line = Prompt(message);
                if (line == null)
                    return new PromptResult(PromptStatus.Cancel);
                if (line.Length == 0)
                    return string.IsNullOrEmpty(keywords.Default) ? new PromptResult(PromptStatus.None, string.Empty) : new PromptResult(PromptStatus.OK, keywords.Default);
                var keyword = keywords.Find(line);
                if (keyword != null)
                    return new PromptResult(PromptStatus.OK, keyword.GlobalName);
                if (options.AllowArbitraryInput)
                    return new PromptResult(PromptStatus.OK, line);
                WriteMessage("\nInvalid option keyword.\n");
            }
        }

        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions options) { return GetFileName(options); }

        public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions options) { return GetFileName(options); }

        /// <summary>
        /// DialogName, Filter, FilterIndex and PreferCommandLine are ignored, and the name is
        /// always read from the command line. AutoCAD shows a file dialog unless the command line
        /// is preferred or file dialogs are turned off.
        /// </summary>
        private PromptFileNameResult GetFileName(PromptFileOptions options)
        {
            var line = Prompt(options.Message + (string.IsNullOrEmpty(options.InitialFileName) ? string.Empty : " <" + options.InitialFileName + ">") + ": ");
            if (line == null || line.Length == 0 && string.IsNullOrEmpty(options.InitialFileName))
                return new PromptFileNameResult(PromptStatus.Cancel, string.Empty);
            if (line.Length == 0)
                line = System.IO.Path.Combine(options.InitialDirectory ?? string.Empty, options.InitialFileName);
            return new PromptFileNameResult(PromptStatus.OK, line.Trim('"'));
        }

        private string Prompt(string message)
        {
            WriteMessage(message);
            var line = Console.In.ReadLine();
            return line?.Trim();
        }
    }
}
