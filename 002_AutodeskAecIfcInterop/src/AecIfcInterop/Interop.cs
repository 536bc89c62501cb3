/*
 * Loads the IFC interop layer into AutoCAD and provides its IFC export, import and settings
 * commands. On load, App.Initialize stops at once on a plain AutoCAD profile. Otherwise it sets up
 * the object factory manager and registers the core factory. It then loads each interop assembly
 * listed in the registry, registers the object factories found in it and records the assembly, and
 * last initializes Qualenix; any failure throws and ends initialization. Commands runs each
 * command through a new controller and shares the static IsDialogless flag and the OpConfiguration
 * switches with the rest of the program.
 */
using System;
using System.IO;
using System.Reflection;

using Autodesk.Aec.Ifc;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Customized;
using Autodesk.Aec.Ifc.Interop;
using Autodesk.Aec.Ifc.Interop.Controllers;
using Autodesk.Aec.Ifc.Interop.CacheManagement;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.Aec.DatabaseServices;
using adwin = Autodesk.AutoCAD.Windows;
using Autodesk.Aec.Ifc.Interop.res;



namespace AecIfcInterop
{
    public class App : IExtensionApplication
    {
        #region IExtensionApplication Members

        /// <summary>
        /// The order matters: the factory manager is initialized before any factory registers, and
        /// Qualenix is set up only after every listed interop assembly has loaded.
        /// </summary>
        public void Initialize()
        {
            if (AcadUi.IsPureAcadProfile())
            {
                throw new Autodesk.AutoCAD.Runtime.Exception();
            }

            string strMsg = AecIfcApp.Loading + Environment.NewLine;
            AcadUi.PrintToCmdLine(Environment.NewLine + strMsg);

            OpObjectFactoryManager.GetInstance().Initialize();

            OpObjectFactory.GetInstance().RegisterMe();

            string strInterops = OpAecIfcRegistry.GetInstance().IFC_Interops;
            // The registry value is a '|'-separated list; "A.dll|AeccIfcInterop.dll|" splits into
            // three entries, and the trailing empty one is skipped below.
            string[] aryInterop = strInterops.Split('|');
            bool civil3dInstalled = false;
            foreach (string strInterop in aryInterop)
            {
                if (!string.IsNullOrEmpty(strInterop))
                {
                    Assembly assembly = null;

                    // Only the bare file name is kept, so "plugins\AeccIfcInterop.dll" becomes
                    // "AeccIfcInterop" and the assembly is loaded by name rather than by path.
                    string strModeName = Path.GetFileNameWithoutExtension(strInterop);

                    // load assemblies
                    try
                    {
                        // A load failure is printed to the command line and rethrown as an AutoCAD
                        // exception, which ends initialization.
                        AssemblyName assemblyName = new AssemblyName(strModeName);
                        assembly = Assembly.Load(assemblyName);
                    }
                    catch (System.Exception ex)
                    {
                        AcadUi.PrintToCmdLine(Environment.NewLine + ex.Message);
                        throw new Autodesk.AutoCAD.Runtime.Exception();
                    }

                    // record civil 3d installed
                    if (assembly != null && strModeName.ToLower() == "aeccifcinterop")
                    {
                        // The name match ignores case through ToLower, and the flag is only ever
                        // set to true, so once a matching assembly is seen it stays true for all
                        // later entries.
                        civil3dInstalled = true;
                    }

                    //get object factories in the assembly
                    bool bfactoryFound = false;
                    // Each type implementing an interface named IObjectFactory that has a public
                    // GetInstance method is invoked with no target and no arguments, so
                    // GetInstance must be static and parameterless; several factories may register
                    // from one assembly.
                    Type[] types = assembly.GetTypes();
                    foreach (Type t in types)
                    {
                        if (t.GetInterface("IObjectFactory") != null)
                        {
                            MethodInfo miDoit = t.GetMethod("GetInstance");
                            if (miDoit != null)
                            {
                                IObjectFactory objectFactory = miDoit.Invoke(null, null) as IObjectFactory;
                                objectFactory.RegisterMe();
                                bfactoryFound = true;
                            }
                        }
                    }

                    if (!bfactoryFound)
                    {
                        AcadUi.PrintToCmdLine(Environment.NewLine + "IObjectFactory is not found in " + strInterop);
                        throw new Autodesk.AutoCAD.Runtime.Exception();
                    }

                    // add assembly
                    OpAssmeblyManager.GetInstance().Add(assembly);
                    // This is set on every pass, so the manager ends up with the value gathered
                    // over all entries loaded so far.
                    OpAssmeblyManager.GetInstance().Civil3DInstalled = civil3dInstalled;

                }

            }

            // init Qualenix
            if (!FwConfigurator.GetInstance().InitQualenix())
            {
                AcadUi.PrintToCmdLine("Failed to init QUALENIX!\n");
                throw new Autodesk.AutoCAD.Runtime.Exception();
            }

        }

        /// <summary>
        /// Releases what InitQualenix set up at the end of Initialize.
        /// </summary>
        public void Terminate()
        {
            // deinit Qualenix
            FwConfigurator.GetInstance().DeInitQualenix();
        }
        #endregion

    }


    public class Commands
    {

        #region Custom Export/Import

        /// <summary>
        /// Shared across commands; each export and import command sets it to its own variant just
        /// before running its controller, so no value carries over from an earlier command.
        /// </summary>
        public static bool IsDialogless = false;

        [CommandMethod("AecIfc", "AecIfcExport", "IfcExport", CommandFlags.Modal)]
        public void IfcExport()
        {
            IsDialogless = false;
            OpExportController exportController = new OpExportController();
            exportController.Execute();
        }


        [CommandMethod("AecIfc", "-AecIfcExport", "-IfcExport", CommandFlags.Modal)]
        public void IfcExportDialogless()
        {
            IsDialogless = true;
            OpExportController exportController = new OpExportController();
            exportController.Execute();
        }


        /// <summary>
        /// Import uses CommandFlags.Session, so it runs in the application context rather than a
        /// single document's, unlike the modal export commands.
        /// </summary>
        [CommandMethod("AecIfc", "AecIfcImport", "IfcImport", CommandFlags.Session)]
        public void IfcImport()
        {
            IsDialogless = false;
            OpImportController importController = new OpImportController();
            importController.Execute();
        }

        [CommandMethod("AecIfc", "-AecIfcImport", "-IfcImport", CommandFlags.Session)]
        public void IfcImportDialogless()
        {
            IsDialogless = true;
            OpImportController importController = new OpImportController();
            importController.Execute();
        }

        [CommandMethod("AecIfc", "AecIfcResourceAssignment", "IfcResourceAssign", CommandFlags.Modal)]
        public void IfcResourceAssign()
        {
            OpResourceAssignmentController resourceAssgnController = new OpResourceAssignmentController();
            resourceAssgnController.Execute();
        }

        [CommandMethod("AecIfc", "AecIfcToggleSTD", "IfcToggleSTD", CommandFlags.Modal)]
        public void IfcToggleSTD()
        {
            string enable_std = AecIfcApp.Export_To_Standard_Coordination_View_On;
            string disable_std = AecIfcApp.Export_To_Standard_Coordination_View_Off;
            // The setting is flipped first and the message for the new state is printed after, so
            // a call made while it is true reports the off message.
            OpConfiguration.ExportToStandard = !OpConfiguration.ExportToStandard;
            if (OpConfiguration.ExportToStandard)
                PrintToCmdLine(enable_std);
            else
                PrintToCmdLine(disable_std);
        }


        [CommandMethod("AecIfc", "AecIfcToggleASMModeler", "IfcToggleASMModeler", CommandFlags.Modal)]
        public void IfcToggleASMModeler()
        {
            string enable_asm = AecIfcApp.Import_Using_ASM_On;
            string disable_asm = AecIfcApp.Import_Using_ASM_Off;
            OpConfiguration.ImportUsingASM = !OpConfiguration.ImportUsingASM;
            if (OpConfiguration.ImportUsingASM)
                PrintToCmdLine(enable_asm);
            else
                PrintToCmdLine(disable_asm);
        }

        public static void PrintToCmdLine(String str)
        {
            // Writes through the active document's editor, so a document must be open.
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage(str);
        }
        #endregion
    }
}
