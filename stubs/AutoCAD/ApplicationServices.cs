// Stand-in for AutoCAD's application and documents (Autodesk.AutoCAD.ApplicationServices, its
// Core namespace, and HostApplicationServices): the open drawings, the active one, its editor
// and graphics, and the user's profile: settings in named sections, kept for the session.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsSystem;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }

        public static HostApplicationServices Current { get; } = new StandInHostServices();

        // The registry key of the product under HKEY_LOCAL_MACHINE.
        public abstract string MachineRegistryProductRootKey { get; }

        private sealed class StandInHostServices : HostApplicationServices
        {
            /// <summary>
            /// A fixed key in this stub, unlike AutoCAD, whose key goes on below this path to name
            /// the release and the product.
            /// </summary>
            public override string MachineRegistryProductRootKey => @"Software\Autodesk\AutoCAD";
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>
        /// Shows the form with no owner window in this stub, unlike AutoCAD, which makes its main
        /// window the owner.
        /// </summary>
        public static DialogResult ShowModalDialog(Form formToShow)
        {
            return formToShow.ShowDialog();
        }

        // There is no drawing window to redraw.
        public static void UpdateScreen()
        {
        }

        // The host's own system variables: CPROFILE, the current profile, is AutoCAD
        // Architecture's unless the host is started with another one (acad /p).
        internal static Dictionary<string, object> HostVariables { get; } =
            new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase) { { "CPROFILE", "AutoCAD Architecture" } };

        // A system variable of the working drawing, else of the host, or null where none has it.
        public static object GetSystemVariable(string name)
        {
            object value;
            var database = HostApplicationServices.WorkingDatabase;
            if (database != null && database.Variables.TryGetValue(name, out value))
                return value;
            // An unknown name gives null in this stub, unlike AutoCAD, which throws.
            return HostVariables.TryGetValue(name, out value) ? value : null;
        }
    }

    public class DocumentCollection : IEnumerable<Document>
    {
        private readonly List<Document> m_documents = new List<Document>();
        private int m_newDrawings;

        private Document m_activeDocument;

        // The active document; its database becomes the working database.
        public Document MdiActiveDocument
        {
            get { return m_activeDocument; }
            set
            {
                m_activeDocument = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
            }
        }

        // Opens the drawing file and makes it the active document and the working database.
        public Document Open(string fileName)
        {
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, FileShare.ReadWrite, false, null);
            return Activate(new Document(database, Path.GetFullPath(fileName)));
        }

        // A new drawing from the template (a new default drawing for none), made active.
        internal Document Add(string templateFileName)
        {
            Database database;
            if (string.IsNullOrEmpty(templateFileName))
                database = new Database(true, false);
            else
            {
                database = new Database(false, false);
                database.ReadDwgFile(templateFileName, FileShare.Read, false, null);
            }
            return Activate(new Document(database, "Drawing" + ++m_newDrawings + ".dwg"));
        }

        private Document Activate(Document document)
        {
            m_documents.Add(document);
            MdiActiveDocument = document;
            return document;
        }

        // Closes the document; the last one opened before it becomes the active one.
        internal void Close(Document document)
        {
            m_documents.Remove(document);
            if (MdiActiveDocument != document)
                return;
            MdiActiveDocument = m_documents.LastOrDefault();
        }

        public Document GetDocument(Database db)
        {
            return m_documents.FirstOrDefault(document => document.Database == db);
        }

        public IEnumerator<Document> GetEnumerator() { return m_documents.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class DocumentCollectionExtension
    {
        public static Document Add(this DocumentCollection documents, string templateFileName) { return documents.Add(templateFileName); }

        /// <summary>
        /// forReadOnly is ignored in this stub, unlike AutoCAD, which opens the drawing read-only
        /// when it is true.
        /// </summary>
        public static Document Open(this DocumentCollection documents, string fileName, bool forReadOnly) { return documents.Open(fileName); }
    }

    public static class DocumentExtension
    {
        public static void CloseAndDiscard(this Document document)
        {
            Application.DocumentManager.Close(document);
        }

        public static void CloseAndSave(this Document document, string fileName)
        {
            document.Database.SaveAs(fileName, DwgVersion.Current);
            Application.DocumentManager.Close(document);
        }
    }

    public class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor();
            GraphicsManager = new Manager(this);
        }

        public Database Database { get; }

        // The drawing's file name, or the name of a new drawing.
        public string Name { get; }

        public Editor Editor { get; }

        public Manager GraphicsManager { get; }

        internal int LockCount { get; set; }

        public DocumentLock LockDocument()
        {
            return new DocumentLock(this);
        }
    }

    public sealed class DocumentLock : System.IDisposable
    {
        private Document m_document;

        internal DocumentLock(Document document)
        {
            m_document = document;
            document.LockCount++;
        }

        public void Dispose()
        {
            if (m_document != null)
                m_document.LockCount--;
            m_document = null;
        }
    }

    public class UserConfigurationManager
    {
        private readonly ConfigurationSection m_profile = new ConfigurationSection();

        public IConfigurationSection OpenCurrentProfile() { return m_profile; }
    }

    // A section of settings: named values and named subsections.
    public interface IConfigurationSection : System.IDisposable
    {
        IConfigurationSection OpenSubsection(string name);

        object ReadProperty(string name, object defaultValue);

        void WriteProperty(string name, object value);
    }

    internal sealed class ConfigurationSection : IConfigurationSection
    {
        private readonly Dictionary<string, object> m_properties = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ConfigurationSection> m_subsections = new Dictionary<string, ConfigurationSection>(System.StringComparer.OrdinalIgnoreCase);

        // A subsection, made where there is none yet.
        public IConfigurationSection OpenSubsection(string name)
        {
            ConfigurationSection section;
            if (!m_subsections.TryGetValue(name, out section))
                m_subsections[name] = section = new ConfigurationSection();
            return section;
        }

        public object ReadProperty(string name, object defaultValue)
        {
            object value;
            return m_properties.TryGetValue(name, out value) ? value : defaultValue;
        }

        public void WriteProperty(string name, object value) { m_properties[name] = value; }

        // The settings stay for the session when a section is closed.
        public void Dispose()
        {
        }
    }
}
