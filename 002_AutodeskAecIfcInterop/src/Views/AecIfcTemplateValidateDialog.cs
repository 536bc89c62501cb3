/*
 * Warns that a template's drawing units differ from the IFC units and lets the user browse for
 * another template, keep the current one or cancel. The constructor stores both unit names and
 * builds the task dialog at once, so Show can be called straight after. Show maps the clicked
 * button to a result. Browsing runs SelectDifferentTemplate, which stores the picked path and
 * checks it with ValidateDwtPath. Keeping the template, or a browse that passes the check, raises
 * ValidateTemplateEvent with the stored path. Any other close raises CancelEvent instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.Windows;
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop.Views
{
    public class AecIfcTemplateValidateEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the template path from the dialog. It is empty when the user kept the current
        /// template without browsing.
        /// </summary>
        public string m_dwtPath;
        public AecIfcTemplateValidateEventArgs(string dwtPath)
        {
            m_dwtPath = dwtPath;
        }
    }
    internal class AecIfcTemplateValidateDialog : IIfcDialogTemplateValidator
    {
        /// <summary>
        /// Built once in InitLocalization and reused by every Show call.
        /// </summary>
        private Autodesk.Windows.TaskDialog m_validateDialog;
        private string m_dwgUnits = string.Empty;
        private string m_ifcUnits = string.Empty;
        private string m_dwtPath = string.Empty;

        /// <summary>
        /// Button IDs that Show compares against the task dialog's return value, so each must match
        /// the ButtonId of its button.
        /// </summary>
        public static int iIDSelectDifferentTemplate = 100;
        public static int iIDUseTemplate = 101;
        
        /// <summary>
        /// Both unit names must be set before InitLocalization runs, because it formats them into
        /// the dialog text.
        /// </summary>
        public AecIfcTemplateValidateDialog(string templateUnit, string IFCUnit)
        {
            m_dwgUnits = templateUnit;
            m_ifcUnits = IFCUnit;
            InitLocalization();
        }
        protected void InitLocalization() 
        {
            m_validateDialog = new Autodesk.Windows.TaskDialog();
            m_validateDialog.WindowTitle = AecIfcDialogValidate.Title;
            m_validateDialog.MainInstruction = AecIfcDialogValidate.Notification;
            m_validateDialog.CommonButtons = Autodesk.Windows.TaskDialogCommonButtons.Cancel;
            // The Cancel common button is added alongside these two custom IDs, and any result
            // other than 100 or 101 is treated as cancel by Show.
            m_validateDialog.Buttons.Add(new Autodesk.Windows.TaskDialogButton { ButtonId = iIDSelectDifferentTemplate, ButtonText = AecIfcDialogValidate.SelectDifferent + System.Environment.NewLine + " " });
            m_validateDialog.Buttons.Add(new Autodesk.Windows.TaskDialogButton { ButtonId = iIDUseTemplate, ButtonText = AecIfcDialogValidate.SelectCurrent + System.Environment.NewLine + AecIfcDialogValidate.SelectNote });
            string dwgUnitsShow = GetUnits(m_dwgUnits);
            string ifcUnitsShow = GetUnits(m_ifcUnits);

            // The content is the label, a blank line, then one line per unit. For example, "Foot"
            // and "Meters" give the drawing-unit line with the localized Foot text and the
            // IFC-unit line with the localized Meters text.
            string notification = AecIfcDialogValidate.LblNotification + System.Environment.NewLine + System.Environment.NewLine
                            + AecIfcDialogValidate.DrawingUnit + " " + dwgUnitsShow + System.Environment.NewLine + AecIfcDialogValidate.IFCUnit + " " + ifcUnitsShow;

            m_validateDialog.UseCommandLinks = true;
            m_validateDialog.UseCommandLinksNoIcon = false;
            m_validateDialog.AllowDialogCancellation = true;
            m_validateDialog.ContentText =  notification;
            // Pressing Enter picks the browse option rather than keeping the mismatched template.
            m_validateDialog.DefaultButton = iIDSelectDifferentTemplate;
        }
        /// <summary>
        /// Returns OK only when a template was picked and passed ValidateDwtPath. A cancelled
        /// browse, a rejected path or any exception gives Cancel.
        /// </summary>
        private DialogResult SelectDifferentTemplate()
        {
            try
            {
                // browse for a template
                string templatePath = OpValidator.GetInstance().GetQNEWTemplatePath();
                string dwtPath = string.Empty;

                DialogResult dr = AecIfcDialogImport.PerformBrowseTemplate(templatePath, out dwtPath);

                if (DialogResult.OK == dr)
                {
                    // The path is stored before validation, so it stays in m_dwtPath unless the
                    // warning below is dismissed with OK.
                    m_dwtPath = dwtPath;
                    if (!ValidateDwtPath(m_dwtPath))
                    {
                        string msg = res.AecIfcDialogImport.MSG_WARNING_TEMPLATE_NOTFOUND_MAIN_INSTRUCTION;
                        string caption = res.AecIfcDialogImport.MSG_WARNING_TEMPLATE_NOTFOUND_MAIN_INSTRUCTION;
                        msg = string.Format(msg, Environment.NewLine, Environment.NewLine + Environment.NewLine);
                        DialogResult dlgRslt = System.Windows.Forms.MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        if (dlgRslt == DialogResult.OK)
                        {
                            m_dwtPath = string.Empty;
                        }
                        // A rejected path returns Cancel even after the warning, which makes Show
                        // return Abort.
                        return DialogResult.Cancel;
                    }
                    return DialogResult.OK;
                }
            }
            catch (Exception x)
            {
                // Exceptions are logged and end in Cancel rather than propagating to Show.
                AppLogger.LogException(x);
            }
            return System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Rejects a null or empty path, a file that does not exist, and a path without an
        /// extension.
        /// </summary>
        public static bool ValidateDwtPath(string dwtPath)
        {
            if (string.IsNullOrEmpty(dwtPath))
            {
                return false;
            }
            if (OpUtils.HasInvalidCharFileName(dwtPath))
            {
                // The converted name is used only for the checks below, so the caller's own string
                // is unchanged.
                dwtPath = OpACANameHelper.GetInstance().convertToACAvalidString(typeof(OpSpatialContainerBase), dwtPath);
            }
            if (false == System.IO.File.Exists(dwtPath))
            {
                return false;
            }
            if (false == System.IO.Path.HasExtension(dwtPath))
            {
                return false;
            }
            if (System.IO.Path.GetExtension(dwtPath).ToUpper().Equals("DWT"))
            {
                return false;
            }
            return true;
        }

        public event EventHandler ValidateTemplateEvent;
        public event EventHandler CancelEvent;
        public DialogResult Show()
        {
            // Blocks until the user closes the task dialog.
            int result = m_validateDialog.Show();
            
            if (result == iIDSelectDifferentTemplate)
            {
                // A failed browse returns Abort and raises neither event, so listeners see neither
                // a template nor a cancel.
                if (DialogResult.OK != SelectDifferentTemplate())
                {
                    return System.Windows.Forms.DialogResult.Abort;
                }
            }
            else if (result == iIDUseTemplate)
            {
            }
            else
            {
                if (CancelEvent != null)
                {
                    CancelEvent(this, new System.EventArgs());
                }
                return DialogResult.Cancel;
            }

            if(ValidateTemplateEvent != null)
            {
                // When the current template is kept, this passes whatever path is stored, which is
                // empty unless an earlier browse set it.
                ValidateTemplateEvent(this, new AecIfcTemplateValidateEventArgs(m_dwtPath));
            }
            return DialogResult.OK;
        }
        /// <summary>
        /// Maps a unit name to its localized display text by exact, case-sensitive match. For
        /// example, "Inch" gives the localized Inch text, while "inch" or "Feet" give an empty
        /// string. A null argument throws, because Equals is called on it.
        /// </summary>
        public static string GetUnits(string str)
        {
            string stShow = string.Empty;
            if(str.Equals("MilliMeters"))
            {
                stShow = AecIfcDialogValidate.MilliMeters; //"MilliMeters";
            }
            else if(str.Equals("Meters"))
            {
                stShow = AecIfcDialogValidate.Meters; //"Meters";
            }
            else  if(str.Equals("Foot"))
            {
                stShow = AecIfcDialogValidate.Foot; //"Foot";
            }
            else if(str.Equals("CentiMeters"))
            {
                stShow = AecIfcDialogValidate.CentiMeters; //"CentiMeters";
            }
            else if (str.Equals("Decimeters"))
            {
                stShow = AecIfcDialogValidate.Decimeters; //"Decimeters";
            }
            else if (str.Equals("Inch"))
            {
                stShow = AecIfcDialogValidate.Inch; //"Inch";
            }
            return stShow;
        }
    }
}
