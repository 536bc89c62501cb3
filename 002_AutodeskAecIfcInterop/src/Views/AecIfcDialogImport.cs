using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    /// <summary>
    /// Dialog to import an IFC file: the check of the drawing template browses through it for another template.
    /// </summary>
    public class AecIfcDialogImport : AecIfcDialogBase
    {
        private const string TEMPLATE_DIALOG_NAME = "AecIfcTemplateDialog";

        /// <summary>
        /// Lets the user pick a drawing template (.dwt), starting at the given one.
        /// </summary>
        /// <param name="sTemplatePath">The current template</param>
        /// <param name="sDwtPath">The picked template, empty if none</param>
        /// <returns>OK if a template was picked, else Cancel</returns>
        public static DialogResult PerformBrowseTemplate(string sTemplatePath, out string sDwtPath)
        {
            sDwtPath = string.Empty;
            string initialDir = AcadUi.GetDialogsInitialDirectory(TEMPLATE_DIALOG_NAME);
            string initialFileName = string.Empty;
            if (OpUtils.IsValidFileName(sTemplatePath))
            {
                initialFileName = Path.GetFileName(sTemplatePath);
                string directory = Path.GetDirectoryName(sTemplatePath);
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                    initialDir = directory;
            }

            string sTitle = res.AecIfcDialoglessImport.KWD_TEMPLATE;
            PromptFileNameResult result = AecIfcDialoglessBase.PromptOpenFileDialog(sTitle, TEMPLATE_DIALOG_NAME, sTitle + " (*.dwt)|*.dwt", 0, initialDir, initialFileName);
            if (result == null || result.Status != PromptStatus.OK || string.IsNullOrEmpty(result.StringResult))
                return DialogResult.Cancel;

            sDwtPath = result.StringResult;
            return DialogResult.OK;
        }
    }
}
