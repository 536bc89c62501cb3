using System;
using System.IO;
using System.Windows.Forms;

using Autodesk.AutoCAD.EditorInput;

using Autodesk.Aec.Ifc.Interop.res;

namespace Autodesk.Aec.Ifc.Interop.Views
{
  /// <summary>
  /// Command line version of AecIfcTemplateValidateDialog: the units of the template do not match the units
  /// of the IFC file, the user keeps the template or selects a different one
  /// </summary>
  class AecIfcTemplateValidateDialogless : AecIfcDialoglessBase, IIfcDialogTemplateValidator
  {
    private static readonly string TEMPLATE_FILTER = "dwt|Drawing Template (*.dwt)";

    public event EventHandler ValidateTemplateEvent;
    public event EventHandler CancelEvent;

    // The units of the template and of the IFC file are printed on the command line by OpValidator
    public AecIfcTemplateValidateDialogless(string templateUnit, string ifcUnit)
    {
    }

    public override DialogResult Show()
    {
      PrintToAcadCmdLine(res.AecIfcDialoglessImport.TEMPLATE_UNITS_DONOT_MATCH_IFC + "\n");

      bool bUseTemplate;
      string sQuestion = AecIfcDialogValidate.SelectCurrent + " (" + res.AecIfcDialoglessImport.SELECT_DIFFERENT_TEMPLATE.Trim() + ")";
      if (PromptStatus.OK != PromptYesNo(sQuestion, true, out bUseTemplate))
      {
        if (CancelEvent != null)
          CancelEvent(this, EventArgs.Empty);
        return DialogResult.Cancel;
      }

      string dwtPath = string.Empty;
      if (!bUseTemplate)
      {
        string templatePath = OpValidator.GetInstance().GetQNEWTemplatePath();
        string sInitialDirectory = string.IsNullOrEmpty(templatePath) ? string.Empty : Path.GetDirectoryName(templatePath);
        PromptFileNameResult pRes = PromptOpenFileDialog(res.AecIfcDialoglessImport.SELECT_DRAWING_TEMPLATE, AecIfcDialogValidate.Title,
                                                         TEMPLATE_FILTER, 0, sInitialDirectory, string.Empty);
        if (null == pRes || PromptStatus.OK != pRes.Status)
          return DialogResult.Abort;

        dwtPath = pRes.StringResult;
        if (!AecIfcTemplateValidateDialog.ValidateDwtPath(dwtPath))
        {
          PrintToAcadCmdLine(string.Format(res.AecIfcDialogImport.MSG_WARNING_TEMPLATE_NOTFOUND_MAIN_INSTRUCTION, Environment.NewLine, Environment.NewLine) + "\n");
          return DialogResult.Retry;
        }
      }

      if (ValidateTemplateEvent != null)
        ValidateTemplateEvent(this, new AecIfcTemplateValidateEventArgs(dwtPath));
      return DialogResult.OK;
    }
  }
}
