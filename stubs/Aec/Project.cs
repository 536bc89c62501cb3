// Stand-in for AutoCAD Architecture's projects (Autodesk.Aec.Project) and drawing setup
// (Autodesk.Aec.ApplicationServices): the current project with its levels and files, and the
// drawing's units.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Project
{
    public enum FileCategory
    {
        Drawing = 0,
        ExternalReference = 1,
        Element = 2,
        Construct = 3,
        View = 4,
        Sheet = 5
    }

    public class ProjectLevel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double Elevation { get; set; }

        public double Height { get; set; }
    }

    public class ProjectConfiguration
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public List<object> Levels { get; } = new List<object>();
    }

    // A file of a project: its category and the levels it lies on.
    public class ProjectFile
    {
        public string Path { get; set; }

        public FileCategory FileCategory { get; set; }

        public List<string> LevelIds { get; } = new List<string>();

        public bool OnLevel(string levelId)
        {
            return LevelIds.Contains(levelId);
        }
    }

    public class Project
    {
        public ProjectConfiguration Configuration { get; } = new ProjectConfiguration();

        public List<ProjectFile> Files { get; } = new List<ProjectFile>();

        public ProjectFile GetFile(string path)
        {
            return Files.FirstOrDefault(f => string.Equals(System.IO.Path.GetFullPath(f.Path), System.IO.Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
        }

        public bool FileBelongToProject(string path)
        {
            return !string.IsNullOrEmpty(path) && GetFile(path) != null;
        }
    }

    public class ProjectFileName
    {
        public ProjectFileName(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    // The projects that are open; one of them may be current.
    public class ProjectManager
    {
        private readonly Dictionary<string, Project> m_projects = new Dictionary<string, Project>(StringComparer.OrdinalIgnoreCase);

        public ProjectFileName CurrentProjectFileName { get; private set; }

        public bool HasCurrentProject => CurrentProjectFileName != null;

        public void SetCurrentProject(string path, Project project)
        {
            m_projects[path] = project;
            CurrentProjectFileName = new ProjectFileName(path);
        }

        /// <summary>
        /// The stub ignores the mode and returns only a project first passed to SetCurrentProject
        /// under the same path (letter case aside), throwing FileNotFound for any other path;
        /// AutoCAD Architecture's project manager instead opens the project from its file on disk.
        /// </summary>
        public Project OpenProject(OpenMode mode, string path)
        {
            Project project;
            if (!m_projects.TryGetValue(path, out project))
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.FileNotFound, path);
            return project;
        }
    }

    public class ProjectBaseServices
    {
        public static ProjectBaseServices Service { get; } = new ProjectBaseServices();

        public ProjectManager ProjectManager { get; } = new ProjectManager();
    }
}

namespace Autodesk.Aec.ApplicationServices
{
    // The drawing's Aec units, kept in its named-objects dictionary.
    public class DrawingSetupVariables : Autodesk.Aec.DatabaseServices.DBObject
    {
        private const string Key = "AEC_VARS_DWG_SETUP";

        public BuiltInUnit LinearUnit { get; set; } = BuiltInUnit.Millimeter;

        public BuiltInUnit AreaDisplayUnit { get; set; } = BuiltInUnit.SquareMeters;

        public BuiltInUnit VolumeDisplayUnit { get; set; } = BuiltInUnit.CubicMeters;

        // The id of the drawing's setup, made with the defaults when the drawing has none yet.
        public static ObjectId GetInstance(Database database, bool create)
        {
            var named = (DBDictionary)database.NamedObjectsDictionaryId.GetObject(OpenMode.ForRead);
            var id = named.GetAt(Key);
            return id.IsNull ? named.SetAt(Key, new DrawingSetupVariables()) : id;
        }
    }
}
