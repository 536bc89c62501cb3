using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Aec.Ifc.Interop.Views;

namespace Autodesk.Aec.Ifc.Interop
{
    /// <summary>
    /// The host's user interface as the plug-in uses it: its profile, the command line and the file dialogs.
    /// </summary>
    public static class AcadUi
    {
        #region Host
        /// <summary>
        /// Whether the host runs a plain AutoCAD profile rather than one of AutoCAD Architecture, whose
        /// profiles carry its name (the host's CPROFILE).
        /// </summary>
        public static bool IsPureAcadProfile()
        {
            string profile = Convert.ToString(Application.GetSystemVariable("CPROFILE"));
            return profile.IndexOf("Architecture", StringComparison.OrdinalIgnoreCase) < 0;
        }
        #endregion

        #region Command Line
        /// <summary>
        /// Writes the message at the command line of the active document, or to the standard output
        /// where no document is open.
        /// </summary>
        public static void PrintToCmdLine(string sMessage)
        {
            if (string.IsNullOrEmpty(sMessage))
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null && doc.Editor != null)
                doc.Editor.WriteMessage(sMessage);
            else
                Console.Write(sMessage);
        }
        #endregion

        #region File Dialogs
        /// <summary>
        /// Gets the folder last used by the file dialog of the given identifier, or the documents folder.
        /// </summary>
        public static string GetDialogsInitialDirectory(string sDialogName)
        {
            string sFolder = OpAecIfcRegistry.GetInstance().GetDialogDirectory(sDialogName);
            if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                sFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            return sFolder;
        }

        /// <summary>
        /// Asks for the name of a file to save and remembers its folder for the dialog of that identifier.
        /// </summary>
        public static PromptFileNameResult PromptSaveFileDialog(string sTitle, string sDialogName, string sFilter,
                                                                string sInitialDirectory, string sInitialFileName)
        {
            PromptFileNameResult pRes = AecIfcDialoglessBase.PromptSaveFileDialog(sTitle, sDialogName, sFilter, 0,
                                                                                  sInitialDirectory, sInitialFileName);
            if (pRes != null && PromptStatus.OK == pRes.Status && !string.IsNullOrEmpty(pRes.StringResult))
            {
                string sFolder = Path.GetDirectoryName(Path.GetFullPath(pRes.StringResult));
                if (!string.IsNullOrEmpty(sFolder))
                    OpAecIfcRegistry.GetInstance().SetDialogDirectory(sDialogName, sFolder);
            }
            return pRes;
        }
        #endregion
    }
}
