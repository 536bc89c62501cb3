// Stand-in for AutoCAD's application and documents (Autodesk.AutoCAD.ApplicationServices and
// HostApplicationServices): the open drawings, the active one, its editor and graphics.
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
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static DialogResult ShowModalDialog(Form formToShow)
        {
            return formToShow.ShowDialog();
        }

        // There is no drawing window to redraw.
        public static void UpdateScreen()
        {
        }

        // A system variable of the working drawing, or null where it has none.
        public static object GetSystemVariable(string name)
        {
            object value;
            var database = HostApplicationServices.WorkingDatabase;
            return database != null && database.Variables.TryGetValue(name, out value) ? value : null;
        }
    }

    public class DocumentCollection
    {
        private readonly List<Document> m_documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }

        // Opens the drawing file and makes it the active document and the working database.
        public Document Open(string fileName)
        {
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, FileShare.ReadWrite, false, null);
            var document = new Document(database);
            m_documents.Add(document);
            MdiActiveDocument = document;
            HostApplicationServices.WorkingDatabase = database;
            return document;
        }

        public Document GetDocument(Database db)
        {
            return m_documents.FirstOrDefault(document => document.Database == db);
        }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor();
            GraphicsManager = new Manager(this);
        }

        public Database Database { get; }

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
}
