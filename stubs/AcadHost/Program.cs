// Stand-in for AutoCAD's program (acad.exe), doing the host's part for a plug-in and no more:
//
//   AcadHost [/p <profile>] <plug-in.dll> <drawing> [<command> ...]
//
// It loads the plug-in and calls Initialize on its IExtensionApplication, opens the drawing as
// the active document, then runs the commands given after the drawing or, where there are
// none, the command names that standard input gives, one a line: the lines that follow a
// command answer its prompts. A command is found by the global or the local name of its
// [CommandMethod], in any case; of AutoCAD's own commands it plays SAVE, QSAVE and SAVEAS. At
// the end, the plug-in's Terminate is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Host
{
    public class AcadHost
    {
        private readonly List<IExtensionApplication> m_applications = new List<IExtensionApplication>();
        private readonly Dictionary<string, MethodInfo> m_commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, object> m_commandObjects = new Dictionary<Type, object>();

        // The current profile (CPROFILE), as acad /p sets it.
        public static string Profile
        {
            get { return Convert.ToString(Application.GetSystemVariable("CPROFILE")); }
            set { Application.HostVariables["CPROFILE"] = value; }
        }

        public static Document OpenDrawing(string fileName)
        {
            return Application.DocumentManager.Open(fileName);
        }

        // Loads the plug-in: initialises its applications and registers its commands; false, with
        // the reason at the command line, where it fails to load.
        public bool Load(string fileName)
        {
            try
            {
                // The assemblies that the plug-in brings are found beside it, in whatever version
                // is asked for (the reader of its dialogs' resources among them).
                var folder = Path.GetDirectoryName(fileName);
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    var path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(path) ? Assembly.LoadFrom(path) : null;
                };
                var assembly = Assembly.LoadFrom(fileName);
                var types = assembly.GetTypes();
                foreach (var type in types.Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var application = (IExtensionApplication)Activator.CreateInstance(type);
                    application.Initialize();
                    m_applications.Add(application);
                }
                foreach (var method in types.SelectMany(t => t.GetMethods()))
                {
                    var command = (CommandMethodAttribute)Attribute.GetCustomAttribute(method, typeof(CommandMethodAttribute));
                    if (command == null)
                        continue;
                    m_commands[command.GlobalName] = method;
                    if (!string.IsNullOrEmpty(command.LocalizedNameId))
                        m_commands[command.LocalizedNameId] = method;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                var reason = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                WriteMessage("\nCannot load assembly. Error details: " + reason.GetType().FullName + ": " + reason.Message + "\n" + fileName + " failed to load.\n");
                return false;
            }
        }

        // Runs the command of that name; false where there is none.
        public bool RunCommand(string name)
        {
            MethodInfo method;
            if (RunSaveCommand(name))
                return true;
            if (!m_commands.TryGetValue(name, out method))
            {
                WriteMessage("\nUnknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.\n");
                return false;
            }

            object target = null;
            if (!method.IsStatic && !m_commandObjects.TryGetValue(method.DeclaringType, out target))
                m_commandObjects[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                WriteMessage("\n" + ex.InnerException.GetType().FullName + ": " + ex.InnerException.Message + "\n");
            }
            return true;
        }

        // AutoCAD's own SAVE and QSAVE write the active drawing to its file, SAVEAS to the file that
        // the next line names (its file by default); false for another command.
        private static bool RunSaveCommand(string name)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            var saveAs = name.Equals("SAVEAS", StringComparison.OrdinalIgnoreCase);
            if (document == null || !saveAs && !name.Equals("SAVE", StringComparison.OrdinalIgnoreCase) && !name.Equals("QSAVE", StringComparison.OrdinalIgnoreCase))
                return false;

            var fileName = document.Database.Filename ?? document.Name;
            if (saveAs)
            {
                var answer = document.Editor.GetString(new EditorInput.PromptStringOptions("\nSave drawing as") { DefaultValue = fileName, UseDefaultValue = true, AllowSpaces = true });
                if (answer.Status != EditorInput.PromptStatus.OK)
                    return true;
                fileName = answer.StringResult;
            }
            document.Database.SaveAs(fileName, DatabaseServices.DwgVersion.Current);
            WriteMessage("\nSaved " + document.Database.Filename + "\n");
            return true;
        }

        public void Terminate()
        {
            foreach (var application in m_applications)
                application.Terminate();
            m_applications.Clear();
        }

        private static void WriteMessage(string message)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            if (document != null)
                document.Editor.WriteMessage(message);
            else
                Console.Write(message);
        }

        // The next line of standard input. Meanwhile, as AutoCAD's window does between commands,
        // the forms still open (a progress dialog that a command left to close) get their messages.
        private static string ReadCommandLine()
        {
            var line = Task.Run(() => Console.In.ReadLine());
            while (!line.Wait(50))
                if (System.Windows.Forms.Application.OpenForms.Count > 0)
                    System.Windows.Forms.Application.DoEvents();
            return line.Result;
        }

        public static int Main(string[] args)
        {
            var arguments = new List<string>(args);
            if (arguments.Count > 1 && arguments[0].Equals("/p", StringComparison.OrdinalIgnoreCase))
            {
                Profile = arguments[1];
                arguments.RemoveRange(0, 2);
            }
            if (arguments.Count < 2)
            {
                Console.WriteLine("Usage: AcadHost [/p <profile>] <plug-in.dll> <drawing> [<command> ...]");
                return 1;
            }

            // The plug-in first, as AutoCAD Architecture loads its object enablers at start-up:
            // the drawing's classes come with it.
            var host = new AcadHost();
            if (!host.Load(Path.GetFullPath(arguments[0])))
                return 2;
            OpenDrawing(arguments[1]);

            if (arguments.Count > 2)
            {
                foreach (var command in arguments.Skip(2))
                    host.RunCommand(command);
            }
            else
            {
                while (true)
                {
                    WriteMessage("\nCommand: ");
                    var line = ReadCommandLine();
                    if (line == null)
                        break;
                    line = line.Trim();
                    if (Console.IsInputRedirected)
                        WriteMessage(line);
                    if (line.Length > 0)
                        host.RunCommand(line);
                }
            }

            host.Terminate();
            WriteMessage("\n");
            return 0;
        }
    }
}
