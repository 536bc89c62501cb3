using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.Interop.res;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;


namespace Autodesk.Aec.Ifc.Interop.Views
{
  class AecIfcDialoglessBase
  {
    #region MSG_BOXES

    #region ABSTRACT_METHODS
    public virtual DialogResult Show()
    {
      return DialogResult.Cancel;
    }
    #endregion // ABSTRACT_METHODS

    #region STATIC_METHODS_FOR_ASK_USER
    // gets current editor
    protected static Editor GetAcadEditor()
    {
      Editor ed = null;
      try {
        ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
      }
      catch (Autodesk.AutoCAD.Runtime.Exception acre) {
        // maybe Trace is not the best place for error messages, since launching
        // AutoCAD from a blank file (SAAE, for example), generates unnecessary
        // errors in the trace (no active document exception, this exception)
        Trace.WriteLine(acre.Message);
      }
      return ed;
    }

    // asks user with the specified message
    public static void PrintToAcadCmdLine(string sMessage)
    {
      if (string.IsNullOrEmpty(sMessage))
        return;

      Editor ed = GetAcadEditor();
      if (null == ed)
        return;

      ed.WriteMessage(sMessage);
    }

    // prompts the user for a string on the command line
    public static PromptStatus PromptString(string sMessage, string sDefaultValue,
                                            bool bAllowSpaces,
                                            out string sResult)
    {
      sResult = string.Empty;

      Editor ed = GetAcadEditor();
      if (null == ed)
        return PromptStatus.Error;

      PromptStringOptions psOpts = new PromptStringOptions(sMessage);
      psOpts.AllowSpaces = bAllowSpaces;

      if (false == string.IsNullOrEmpty(sDefaultValue)) {
        psOpts.DefaultValue = sDefaultValue;
        psOpts.UseDefaultValue = true;
      }
      PromptResult res = ed.GetString(psOpts);
      if (PromptStatus.OK == res.Status)
        sResult = res.StringResult;

      return res.Status;
    } // public static PromptStatus PromptString

    public static PromptStatus PromptKeyword(string sMessage,
                                             IDictionary<string, string> keywordsGlobalAndLocal,
                                             string sDefault, 
                                             out string sResult, 
                                             bool bAllowArbitaryInput)
    {
      sResult = string.Empty;

      Editor ed = GetAcadEditor();
      if (null == ed)
        return PromptStatus.Error;

      PromptKeywordOptions pkOpts = new PromptKeywordOptions(sMessage);

      PromptResult pRes;

      foreach (KeyValuePair<string, string> kvp in keywordsGlobalAndLocal)
        pkOpts.Keywords.Add(kvp.Key, kvp.Value);

      if (false == string.IsNullOrEmpty(sDefault))
        pkOpts.Keywords.Default = sDefault;

      pkOpts.AllowArbitraryInput = bAllowArbitaryInput;

      pRes = ed.GetKeywords(pkOpts);

      if (PromptStatus.OK == pRes.Status) {
        string sTemp, sTemp1;
        string[] sSplit;
        // the received result may be in full form (Y) or in glodal/long form (Yes)
        sResult = pRes.StringResult;

        foreach (KeyValuePair<string, string> kvp in keywordsGlobalAndLocal) {
          // check if the string the user has entered matches any of the local form 
          // of the locals
          sTemp = kvp.Key;
          if (sResult.Equals(sTemp, StringComparison.OrdinalIgnoreCase))
            break;
          // if it doesn't match check if it matches any (or both(?)) of the global forms
          sTemp = kvp.Value;
          if (sResult.Equals(sTemp, StringComparison.OrdinalIgnoreCase))
            break;
          // now, check if the user provided 1 of the locals
          sTemp = kvp.Key;
          sSplit = sTemp.Split(' ');
          if (sSplit.Length > 1) {
            foreach (string sTemp2 in sSplit)
              if (sTemp2.Equals(sResult, StringComparison.OrdinalIgnoreCase)) {
                sResult = sTemp;
                break;
              }
            if (sResult.Equals(sTemp))
              break;
          }
          // now, check if the user provided 1 of the globals
          sTemp = kvp.Value;
          sSplit = sTemp.Split(' ');
          if (sSplit.Length > 1) {
            foreach (string sTemp2 in sSplit)
              if (sTemp2.Equals(sResult, StringComparison.OrdinalIgnoreCase)) {
                sResult = sTemp;
                break;
              }
            if (sResult.Equals(sTemp))
              break;
          }
        } // foreach kvp in keywordsGlobalAndLocal
      }

      return pRes.Status;
    }

    public static PromptStatus PromptKeyword(string sMessage,
                                             IDictionary<string, string> keywordsGlobalAndLocal,
                                             string sDefault, out string sResult)
    {
      return PromptKeyword(sMessage, keywordsGlobalAndLocal, sDefault, out sResult, false);
    }

    public static PromptStatus PromptYesNo(string sMessage, bool bDefault, out bool bYesNo)
    {
      bYesNo = bDefault;
      Dictionary<string, string> dict = new Dictionary<string, string>(2);
      dict.Add(KWD_YES, res.AecIfcDialoglessBase.KWD_YES);
      dict.Add(KWD_NO, res.AecIfcDialoglessBase.KWD_NO);
      // translating bool to string
      string sDefault = bDefault ? KWD_YES : KWD_NO;

      string sResult = string.Empty;
      do {// allow arbitrary input since we may need to provide 2 YES/NO -like inputs
        PromptStatus status = PromptKeyword(sMessage, dict, sDefault, out sResult, true);
        if (PromptStatus.OK != status)
          return status;
        if (sResult.Equals(KWD_NO, StringComparison.OrdinalIgnoreCase) ||
            sResult.Equals(res.AecIfcDialoglessBase.KWD_NO, StringComparison.OrdinalIgnoreCase))
          bYesNo = false;
        else if (sResult.Equals(KWD_YES, StringComparison.OrdinalIgnoreCase) ||
            sResult.Equals(res.AecIfcDialoglessBase.KWD_YES, StringComparison.OrdinalIgnoreCase))
          bYesNo = true;
        else {
          sResult = string.Empty;
          PrintToAcadCmdLine(res.AecIfcDialoglessBase.YES_NO_PLS + "\n");
        }
      } while (string.IsNullOrEmpty(sResult));

      return PromptStatus.OK;
    }

    public static PromptStatus PromptFolderDialog(string sMessage, string sInitialPath, out string sResult)
    {
      PromptStatus res = PromptStatus.Cancel;
      sResult = string.Empty;
      try {
        string sInitial = string.Empty;
        if (OpUtils.IsValidDirectoryName(sInitialPath))
          sInitial = sInitialPath;
        // ask again while the entered directory name is not valid
        bool askAgain = true;
        while (askAgain) {
          res = PromptString(sMessage, sInitial, true, out sResult);
          if (PromptStatus.OK != res)
            return res;
          // check the string if it's a valid directory name
          if (!OpUtils.IsValidDirectoryName(sResult)) {
            string sInvalidDirMsg = string.Format("{0}{1}",
              Autodesk.Aec.Ifc.Interop.res.AecIfcDialoglessBase.INVALID_FOLDER_NAME,Environment.NewLine);
            AecIfcDialoglessBase.PrintToAcadCmdLine(sInvalidDirMsg);
          }
          else
            askAgain = false;
        }
      }
      catch (System.Exception exc) {
        res = PromptStatus.Error;
        AppLogger.LogException(exc);
      }

      return res;
    }

    public static PromptFileNameResult PromptOpenFileDialog(string sMessage, string sDialogName,
                                                            string sFilter, int nFilterIndex,
                                                            string sInitialDirectory, string sInitialFileName)
    {
      PromptOpenFileOptions pOpts = new PromptOpenFileOptions(sMessage);
      pOpts.DialogName = sDialogName;
      pOpts.Filter = sFilter;
      pOpts.InitialDirectory = sInitialDirectory;
      pOpts.InitialFileName = sInitialFileName;

      PromptFileNameResult pRes = PromptFileDialog(pOpts);
      return pRes;
    }

    public static PromptFileNameResult PromptSaveFileDialog(string sMessage, string sDialogName,
                                                            string sFilter, int nFilterIndex,
                                                            string sInitialDirectory, string sInitialFileName)
    {
      PromptSaveFileOptions pOpts = new PromptSaveFileOptions(sMessage);
      pOpts.DialogName = sDialogName;
      pOpts.Filter = sFilter;
      pOpts.FilterIndex = nFilterIndex;
      pOpts.InitialDirectory = sInitialDirectory;
      pOpts.InitialFileName = sInitialFileName;

      PromptFileNameResult pRes = PromptFileDialog(pOpts);
      return pRes;
    }

    private static PromptFileNameResult PromptFileDialog(PromptFileOptions pfOpt)
    {
      if (null == pfOpt)
        return null;

      Editor ed = GetAcadEditor();
      if (null == ed)
        return null;
      // always request the command line, however, if the prompted string
      // doesn't have alpha or digits in it, then the opening dialog will appear; if the string
      // does contain alpha or digits, then the command line will be opened instead of the dialog
      // SAVE FILE PROMPT ->>>>>> prompts TWICE if opened file dialog was canceled!!!
      pfOpt.PreferCommandLine = true;

      PromptFileNameResult pRes = null;
      do {
        // the following call prompting may recurs as if Cancel button was clicked
        // after an error causes the open/save file dialog to recur
        if (pfOpt is PromptOpenFileOptions)
          pRes = ed.GetFileNameForOpen(pfOpt as PromptOpenFileOptions);
        else if (pfOpt is PromptSaveFileOptions) {
          bool bAcceptPromptDialog = true;
          do {
            bAcceptPromptDialog = true;
            pRes = ed.GetFileNameForSave(pfOpt as PromptSaveFileOptions);
            if (false == string.IsNullOrEmpty(pRes.StringResult))
              if (PromptStatus.Cancel == pRes.Status)
                bAcceptPromptDialog = false;
          } while (false == bAcceptPromptDialog);
        }
        if (PromptStatus.OK != pRes.Status)
          return pRes;
      } while (!OpUtils.IsValidFileName(pRes.StringResult));

      return pRes;
    }
    #endregion  // STATIC_METHODS_FOR_ASK_USER

    #region VARIABLES_YES_NO
    static readonly string KWD_YES = "Yes"; // localized in res (to lower case)
    static readonly string KWD_NO = "No"; // localized in res (to lower case)
    #endregion // VARIABLES_YES_NO


    #region NON_ACAD_FILE_NAMES
    // Gets full file path of the file or folder
    protected string GetFullFilePath(string sFileName)
    {
      string sReturn = sFileName;

      try {
        FileInfo fInfo = new FileInfo(sFileName);
        sReturn = fInfo.FullName;
      }
      catch (System.Exception exc) {
        AppLogger.LogException(exc);
      }

      return sReturn;
    }

    // Gets full file path of a directory
    protected string GetFullDirectoryPath(string sDirectoryName)
    {
      string sReturn = sDirectoryName;

      try {
        DirectoryInfo dInfo = new DirectoryInfo(sDirectoryName);
        sReturn = dInfo.FullName;
      }
      catch (System.Exception exc) {
        AppLogger.LogException(exc);
      }

      return sReturn;
    }
    #endregion // NON_ACAD_FILE_NAMES

    #endregion // MSG_BOXES
  }
}
