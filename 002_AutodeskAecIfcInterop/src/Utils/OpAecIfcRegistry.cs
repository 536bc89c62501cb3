/*
 * Holds the settings in two forms: the raw lines of the file, kept so that comments and order
 * survive, and a case-insensitive map from name to value that every getter reads. GetInstance
 * creates the only instance while holding m_lock, and the constructor loads both forms before the
 * instance is returned. Typed properties parse the stored text and fall back to a default, and
 * their setters turn the value back into text. SetValue cleans that text and returns early if
 * nothing changed; otherwise it updates the map and has Save rewrite the lines and then the whole
 * file, all while it still holds the lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The plug-in's persistent settings (export and import options, author information, further interops).
    /// They are kept in the plain "name=value" file AecIfcInterop.settings beside the plug-in's assembly:
    /// the file is read on first use and written back each time a setter changes a value.
    /// </summary>
    public class OpAecIfcRegistry
    {
        #region Data Members
        private const string SETTINGS_FILE_NAME = "AecIfcInterop.settings";
        private static OpAecIfcRegistry m_instance;
        /// <summary>
        /// This is one static lock. It guards the creation of the instance and every read or write
        /// of m_values and m_lines, because Save runs inside SetValue's lock.
        /// </summary>
        private static readonly object m_lock = new object();

        private readonly string m_sFileName;
        /// <summary>
        /// Holds every line of the file in its original order, including comments and lines that
        /// don't parse. Save rewrites matching lines in place and appends only names that have no
        /// line yet.
        /// </summary>
        private readonly List<string> m_lines = new List<string>();
        /// <summary>
        /// Matching is case-insensitive, so "ifc_schema" in the file is found by "IFC_Schema" in
        /// code.
        /// </summary>
        private readonly IDictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Constructors
        private OpAecIfcRegistry(string sFileName)
        {
            m_sFileName = sFileName;
            // Loading in the constructor means that GetInstance never hands out an instance that
            // has not read its file.
            Load();
        }

        /// <summary>
        /// Gets the single instance of the settings, loading the settings file on first use.
        /// </summary>
        public static OpAecIfcRegistry GetInstance()
        {
            // Two threads calling for the first time at once would otherwise each create and load
            // an instance.
            lock (m_lock)
            {
                if (m_instance == null)
                {
                    string sFolder = Path.GetDirectoryName(typeof(OpAecIfcRegistry).Assembly.Location);
                    // If no folder can be found, the fallback to an empty string leaves only the
                    // bare file name, which resolves against the current directory.
                    m_instance = new OpAecIfcRegistry(Path.Combine(sFolder ?? string.Empty, SETTINGS_FILE_NAME));
                }
                return m_instance;
            }
        }
        #endregion

        #region Export Settings
        public enumOdIfcSchema IFC_Schema
        {
            get
            {
                enumOdIfcSchema eSchema;
                // The match ignores case. An empty or unknown name falls back to the IFC2x3
                // schema.
                return Enum.TryParse(GetValue("IFC_Schema"), true, out eSchema) ? eSchema : enumOdIfcSchema.enumOdBim2x3Ifc2x3;
            }
            // The value is stored as the enum member's name, which this getter parses back.
            set { SetValue("IFC_Schema", value.ToString()); }
        }

        public bool IFC_ExportToStandard
        {
            // The stored text "1", "0", "true" or "false" all work here (see GetBoolean).
            get { return GetBoolean("IFC_ExportToStandard", false); }
            set { SetBoolean("IFC_ExportToStandard", value); }
        }

        /// <summary>
        /// Level of the space boundaries to export: 0 none, 1 first level, 2 second level.
        /// </summary>
        public int IFC_SpaceBoundaryOption
        {
            // There is no range check, so a stored "7" comes back as 7.
            get { return GetInteger("IFC_SpaceBoundaryOption", 0); }
            set { SetInteger("IFC_SpaceBoundaryOption", value); }
        }

        /// <summary>
        /// 1 to export the base quantities, 0 not to.
        /// </summary>
        public int IFC_QuantityOption
        {
            get { return GetInteger("IFC_QuantityOption", 0); }
            set { SetInteger("IFC_QuantityOption", value); }
        }

        /// <summary>
        /// "|"-separated names of the object types left out of the export.
        /// </summary>
        public string IFC_ExportObjectOption
        {
            get { return GetValue("IFC_ExportObjectOption"); }
            set { SetValue("IFC_ExportObjectOption", value); }
        }

        public string IFC_ExchangeRequirement
        {
            get { return GetValue("IFC_ExchangeRequirement"); }
            set { SetValue("IFC_ExchangeRequirement", value); }
        }

        public string IFC_FileDescription
        {
            get { return GetValue("IFC_FileDescription"); }
            set { SetValue("IFC_FileDescription", value); }
        }

        public string IFC_AuthorFirstName
        {
            get { return GetValue("IFC_AuthorFirstName"); }
            set { SetValue("IFC_AuthorFirstName", value); }
        }

        public string IFC_AuthorLastName
        {
            get { return GetValue("IFC_AuthorLastName"); }
            set { SetValue("IFC_AuthorLastName", value); }
        }

        public string IFC_Organization
        {
            get { return GetValue("IFC_Organization"); }
            set { SetValue("IFC_Organization", value); }
        }

        public string IFC_Authorization
        {
            get { return GetValue("IFC_Authorization"); }
            set { SetValue("IFC_Authorization", value); }
        }

        public string IFC_Location
        {
            get { return GetValue("IFC_Location"); }
            set { SetValue("IFC_Location", value); }
        }
        #endregion

        #region Import Settings
        public bool IFC_ImportUsingASM
        {
            get { return GetBoolean("IFC_ImportUsingASM", false); }
            set { SetBoolean("IFC_ImportUsingASM", value); }
        }

        /// <summary>
        /// "|"-separated names of the object adapter types left out of the import.
        /// </summary>
        public string IFC_ImportObjectOption
        {
            get { return GetValue("IFC_ImportObjectOption"); }
            set { SetValue("IFC_ImportObjectOption", value); }
        }

        public bool IFC_UseFirstStyle
        {
            get { return GetBoolean("IFC_UseFirstStyle", false); }
            set { SetBoolean("IFC_UseFirstStyle", value); }
        }

        public bool IFC_ImportWarnUnitsDifferent
        {
            get { return GetBoolean("IFC_ImportWarnUnitsDifferent", true); }
            set { SetBoolean("IFC_ImportWarnUnitsDifferent", value); }
        }

        /// <summary>
        /// The import makes a project: the building drawing and a drawing of each storey, which it references.
        /// </summary>
        public bool IFC_ImportAsProject
        {
            get { return GetBoolean("IFC_ImportAsProject", false); }
            set { SetBoolean("IFC_ImportAsProject", value); }
        }

        public string ImportTemplatePath
        {
            // The file key is "IFC_ImportTemplatePath", which is not the property's name.
            get { return GetValue("IFC_ImportTemplatePath"); }
            set { SetValue("IFC_ImportTemplatePath", value); }
        }
        #endregion

        #region Application Settings
        /// <summary>
        /// "|"-separated file names of the further interop assemblies to load; empty by default.
        /// </summary>
        public string IFC_Interops
        {
            get { return GetValue("IFC_Interops"); }
            set { SetValue("IFC_Interops", value); }
        }

        public string IFC_LogSeverity
        {
            get { return GetValue("IFC_LogSeverity"); }
            set { SetValue("IFC_LogSeverity", value); }
        }

        public int IFC_VMThresholdAlert
        {
            get { return GetInteger("IFC_VMThresholdAlert", 0); }
            set { SetInteger("IFC_VMThresholdAlert", value); }
        }

        /// <summary>
        /// Gets the last folder used by the file dialog of the given identifier.
        /// </summary>
        public string GetDialogDirectory(string sDialogName)
        {
            // The prefix keeps dialog folders apart from the settings in the same file. For
            // example, "Export" is stored as "Dialog_Export".
            return GetValue("Dialog_" + sDialogName);
        }

        public void SetDialogDirectory(string sDialogName, string sFolder)
        {
            // Storing the same folder again does not rewrite the file, because SetValue skips
            // values that have not changed.
            SetValue("Dialog_" + sDialogName, sFolder);
        }
        #endregion

        #region Private Methods
        private string GetValue(string sName)
        {
            lock (m_lock)
            {
                string sValue;
                // A missing name gives an empty string, never null, so callers can call Trim
                // directly.
                return m_values.TryGetValue(sName, out sValue) ? sValue : string.Empty;
            }
        }

        private void SetValue(string sName, string sValue)
        {
            // Each setting has to fit on one line. An embedded newline would split the value, and
            // the part after it would be read back as a separate line. Leading and trailing spaces
            // are kept here, but ParseLine trims them on the next load.
            sValue = (sValue ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            lock (m_lock)
            {
                string sOld;
                // The comparison is ordinal, so a change in case alone still counts as a change
                // and is saved.
                if (m_values.TryGetValue(sName, out sOld) && sOld == sValue)
                    return;
                m_values[sName] = sValue;
                // Save runs inside the lock so that m_lines cannot change while it is rewritten.
                Save();
            }
        }

        private bool GetBoolean(string sName, bool bDefault)
        {
            string sValue = GetValue(sName).Trim();
            bool bValue;
            // bool.TryParse ignores case, so "True" and "FALSE" both parse.
            if (bool.TryParse(sValue, out bValue))
                return bValue;
            int nValue;
            // Integers count as true when they are not zero: "0" is false, while "1" or "2" are
            // true. Any other text, such as "yes", gives the default.
            return int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue != 0 : bDefault;
        }

        private void SetBoolean(string sName, bool bValue)
        {
            // Booleans are written as "1" or "0", which the integer branch of GetBoolean reads
            // back.
            SetValue(sName, bValue ? "1" : "0");
        }

        private int GetInteger(string sName, int nDefault)
        {
            int nValue;
            // Surrounding spaces are trimmed, so " 12 " gives 12. Text like "1.5" or a number
            // beyond the int range fails and gives the default.
            return int.TryParse(GetValue(sName).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : nDefault;
        }

        private void SetInteger(string sName, int nValue)
        {
            SetValue(sName, nValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the settings file; a missing file leaves every setting at its default.
        /// </summary>
        private void Load()
        {
            // With no file, both collections stay empty, and the first Save creates the file.
            if (!File.Exists(m_sFileName))
                return;
            try
            {
                // If ReadAllLines throws, nothing is added, so every setting keeps its default.
                m_lines.AddRange(File.ReadAllLines(m_sFileName));
                foreach (string sLine in m_lines)
                {
                    string sName, sValue;
                    if (ParseLine(sLine, out sName, out sValue))
                        m_values[sName] = sValue;
                }
            }
            catch (Exception ex)
            {
                AppLogger.LogWarning(string.Format("Cannot read the settings file {0}: {1}", m_sFileName, ex.Message));
            }
        }

        /// <summary>
        /// Writes the settings back, keeping the file's comments and order; new settings go at the end.
        /// </summary>
        private void Save()
        {
            // This set tracks names already written, and it is case-insensitive in the same way as
            // m_values.
            ISet<string> written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < m_lines.Count; i++)
            {
                string sName, sValue;
                // The indexer cannot miss here: every line that parses either came from Load,
                // which put its name in m_values, or was appended from m_values. A rewritten line
                // keeps its position, but its spacing is normalized to "name=value".
                if (ParseLine(m_lines[i], out sName, out sValue) && written.Add(sName))
                    m_lines[i] = sName + "=" + m_values[sName];
            }
            foreach (KeyValuePair<string, string> pair in m_values)
            {
                // Names set since loading that have no line yet go at the end. For example, the
                // first SetDialogDirectory("Export", ...) appends "Dialog_Export=...".
                if (written.Add(pair.Key))
                    m_lines.Add(pair.Key + "=" + pair.Value);
            }
            try
            {
                // The whole file is rewritten on every change.
                File.WriteAllLines(m_sFileName, m_lines);
            }
            catch (Exception ex)
            {
                // If the write fails, the new value is still kept in memory for the rest of the
                // session.
                AppLogger.LogWarning(string.Format("Cannot write the settings file {0}: {1}", m_sFileName, ex.Message));
            }
        }

        private static bool ParseLine(string sLine, out string sName, out string sValue)
        {
            sName = sValue = null;
            // Only leading whitespace is trimmed before the checks, so an indented "#" still marks
            // a comment.
            string sTrimmed = sLine.TrimStart();
            int nPos = sTrimmed.IndexOf('=');
            // A position of -1 means there is no "=", and 0 means the name is empty (as in "=x").
            // Both are rejected.
            if (sTrimmed.StartsWith("#", StringComparison.Ordinal) || nPos <= 0)
                return false;
            // The line is split at the first "=", so "a=b=c" gives the name "a" and the value
            // "b=c".
            sName = sTrimmed.Substring(0, nPos).Trim();
            sValue = sTrimmed.Substring(nPos + 1).Trim();
            return true;
        }
        #endregion
    }
}
