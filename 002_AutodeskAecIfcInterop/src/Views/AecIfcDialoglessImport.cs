/*
 * Collects the files and options for an IFC import on the AutoCAD command line instead of in a
 * dialog. Show asks for the IFC file until a ValidateIfcEvent handler marks it valid through
 * SetIsIfcFileValid, then for a template until ValidateDwtPath accepts it, then for a drawing name
 * until no file of that name exists. It then loops the keyword menus of ReadyToImport and
 * ImportOptions, which write each choice straight to OpAecIfcRegistry and OpValidator instead of
 * returning it. Last, it raises ImportInitiated with the three names in an
 * AecIfcDialogImportDataEnteredEvent. A prompt that ends with any status but OK cancels the whole
 * sequence.
 */
using Autodesk.Aec.Ifc.Common;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using r = Autodesk.Aec.Ifc.Interop.res.AecIfcDialoglessImport;

namespace Autodesk.Aec.Ifc.Interop.Views
{
  /// <summary>
  /// Command line version of the import dialog: the IFC file, the drawing template and the drawing to
  /// create, then the import options (objects, duplicate styles, units, import as project)
  /// </summary>
  internal class AecIfcDialoglessImport : AecIfcDialoglessBase, IIfcDialogImport
  {
    /// <summary>
    /// Each KWD_ constant is both the key of a keyword dictionary entry and the text that a prompt
    /// result is compared with, ignoring case; the matching r.KWD_ resource string goes in as the
    /// entry's value.
    /// </summary>
    private static readonly string KWD_IMPORT = "Import";
    private static readonly string KWD_OPTIONS = "Options";
    private static readonly string KWD_OBJECTS = "Objects";
    private static readonly string KWD_DUPLICATES = "Duplicates";
    private static readonly string KWD_UNITS = "Units";
    private static readonly string KWD_PROJECT = "Project";
    private static readonly string KWD_RETURN = "Return";
    private static readonly string KWD_TYPES = "Types";
    private static readonly string KWD_ALL = "All";
    private static readonly string KWD_LEAVE_EXISTING = "Leave";
    private static readonly string KWD_RENAME_TO_UNIQUE = "Rename";
    private static readonly string KWD_TEMPLATE = "Template";
    private static readonly string KWD_IGNORE = "Ignore";
    /// <summary>
    /// Joins the excluded type names in the registry's IFC_ImportObjectOption string, as in
    /// "FwBeam|FwDoor".
    /// </summary>
    private static readonly char OBJECTS_SELECTION_SEPARATOR = '|';
    /// <summary>
    /// Each dialog name goes with its own prompt; the IFC one also keys the initial directory that
    /// AcadUi returns.
    /// </summary>
    private static readonly string IFC_DIALOG_NAME = "AecIfcImportDialog";
    private static readonly string TEMPLATE_DIALOG_NAME = "AecIfcTemplateDialog";
    private static readonly string DWG_DIALOG_NAME = "AecIfcImportDwgDialog";

    /// <summary>
    /// The kinds of IFC objects that the user may leave out of the import, with their names
    /// </summary>
    public static readonly KeyValuePair<Type, string>[] ObjectTypes =
    {
      new KeyValuePair<Type, string>(typeof(FwBeam), r.OBJECT_BEAM),
      new KeyValuePair<Type, string>(typeof(FwBuildingElementProxy), r.OBJECT_BUILDING_ELEMENT_PROXY),
      new KeyValuePair<Type, string>(typeof(FwColumn), r.OBJECT_COLUMN),
      new KeyValuePair<Type, string>(typeof(FwCovering), r.OBJECT_COVERING),
      new KeyValuePair<Type, string>(typeof(FwCurtainWall), r.OBJECT_CURTAIN_WALL),
      new KeyValuePair<Type, string>(typeof(FwDistributionElementBase), r.OBJECT_DISTRIBUTION_ELEMENT),
      new KeyValuePair<Type, string>(typeof(FwDoor), r.OBJECT_DOOR),
      new KeyValuePair<Type, string>(typeof(FwBuildingElementPart), r.OBJECT_ELEMENT_COMPONENT),
      new KeyValuePair<Type, string>(typeof(FwFooting), r.OBJECT_FOOTING),
      new KeyValuePair<Type, string>(typeof(FwFurnishingElement), r.OBJECT_FURNISHING),
      new KeyValuePair<Type, string>(typeof(FwPile), r.OBJECT_PILE),
      new KeyValuePair<Type, string>(typeof(FwPlate), r.OBJECT_PLATE),
      new KeyValuePair<Type, string>(typeof(FwRailing), r.OBJECT_RAILING),
      new KeyValuePair<Type, string>(typeof(FwRamp), r.OBJECT_RAMP),
      new KeyValuePair<Type, string>(typeof(FwRoof), r.OBJECT_ROOF),
      new KeyValuePair<Type, string>(typeof(FwSlab), r.OBJECT_SLAB),
      new KeyValuePair<Type, string>(typeof(FwSpace), r.OBJECT_SPACE),
      new KeyValuePair<Type, string>(typeof(FwStair), r.OBJECT_STAIR),
      new KeyValuePair<Type, string>(typeof(FwMember), r.OBJECT_STRUCTURAL_MEMBER),
      new KeyValuePair<Type, string>(typeof(FwTransportElement), r.OBJECT_TRANSPORT_ELEMENT),
      new KeyValuePair<Type, string>(typeof(FwWall), r.OBJECT_WALL),
      new KeyValuePair<Type, string>(typeof(FwWindow), r.OBJECT_WINDOW),
    };

    /// <summary>
    /// Only SetIsIfcFileValid sets this to true, and Show clears it before each raise of
    /// ValidateIfcEvent; with no handler attached, the IFC prompt repeats until the user cancels.
    /// </summary>
    private bool m_bIsIfcFileValid;

    public event EventHandler ImportInitiated;
    /// <summary>
    /// Raised once for each IFC file entered, with empty template and drawing names; Show reads the
    /// flag right after the raise, so the handler must call SetIsIfcFileValid before it returns.
    /// </summary>
    public event EventHandler ValidateIfcEvent;

    public void SetIsIfcFileValid(bool bIsValid)
    {
      m_bIsIfcFileValid = bIsValid;
    }

    /*-----------------------------------------------------------------------------*/
    public override DialogResult Show()
    /*-----------------------------------------------------------------------------*/
    {
      // Without an editor no prompt can be shown, so the import is cancelled before anything is
      // asked.
      if (GetAcadEditor() == null)
      {
        // something really wrong!
        return DialogResult.Cancel;
      }

      // The IFC file, asked again until it can be read
      string sIfcFileName = string.Empty;
      do
      {
        PromptFileNameResult fileResult = PromptOpenFileDialog(r.ENTER_IFC_FILENAME.TrimEnd(' ', ':'), IFC_DIALOG_NAME, "IFC (*.ifc;*.ifczip)|ifc;ifczip",
                                                               0, AcadUi.GetDialogsInitialDirectory(IFC_DIALOG_NAME), string.Empty);
        if (null == fileResult || PromptStatus.OK != fileResult.Status)
          return DialogResult.Cancel;

        // A relative name the user typed becomes a full path here, and the later drawing default
        // is derived from that full path.
        sIfcFileName = GetFullFilePath(fileResult.StringResult);
        // Cleared before each raise so that a true left from an earlier file cannot let a file
        // through unchecked.
        m_bIsIfcFileValid = false;
        if (ValidateIfcEvent != null)
          ValidateIfcEvent(this, new AecIfcDialogImportDataEnteredEvent(sIfcFileName, string.Empty, string.Empty));
      } while (!m_bIsIfcFileValid);

      // The drawing template, asked again until it is found
      string sTemplatePath = OpAecIfcRegistry.GetInstance().ImportTemplatePath;
      // The template saved in the registry comes first; when it is empty, the QNEW template is
      // used.
      if (string.IsNullOrEmpty(sTemplatePath))
        sTemplatePath = OpValidator.GetInstance().GetQNEWTemplatePath();
      while (true)
      {
        // When the path is not a valid file name, the prompt starts with an empty directory and
        // file name.
        string sInitialDirectory = OpUtils.IsValidFileName(sTemplatePath) ? Path.GetDirectoryName(sTemplatePath) : string.Empty;
        string sInitialFileName = OpUtils.IsValidFileName(sTemplatePath) ? Path.GetFileName(sTemplatePath) : string.Empty;
        PromptFileNameResult templateResult = PromptOpenFileDialog(r.SELECT_DRAWING_TEMPLATE.TrimEnd(' ', ':'), TEMPLATE_DIALOG_NAME, "dwt|Drawing Template (*.dwt)",
                                                                   0, sInitialDirectory, sInitialFileName);
        if (null == templateResult || PromptStatus.OK != templateResult.Status)
          return DialogResult.Cancel;

        sTemplatePath = GetFullFilePath(templateResult.StringResult);
        // A rejected path prints a warning and the loop asks again, with the rejected path now
        // giving the initial directory and file name.
        if (AecIfcTemplateValidateDialog.ValidateDwtPath(sTemplatePath))
          break;
        PrintToAcadCmdLine(string.Format(res.AecIfcDialogImport.MSG_WARNING_TEMPLATE_NOTFOUND_MAIN_INSTRUCTION, Environment.NewLine, Environment.NewLine) + "\n");
      }

      // The drawing to create: a new one
      string sDwgFileName = string.Empty;
      do
      {
        // The default comes from the IFC file: C:\Models\Tower.ifc proposes C:\Models\Tower.dwg.
        PromptFileNameResult dwgResult = PromptSaveFileDialog(r.ENTER_DRAWING_FILENAME, DWG_DIALOG_NAME, "dwg|Drawing (*.dwg)", 0,
                                                              Path.GetDirectoryName(sIfcFileName), Path.ChangeExtension(Path.GetFileName(sIfcFileName), "dwg"));
        if (null == dwgResult || PromptStatus.OK != dwgResult.Status)
          return DialogResult.Cancel;

        sDwgFileName = dwgResult.StringResult;
        // A relative name is resolved against the IFC file's folder with the dwg extension, and
        // the loop repeats while that file exists, so only a new drawing is accepted.
        OpUtils.GetFullNameFromRelPath(Path.GetDirectoryName(sIfcFileName), "dwg", ref sDwgFileName);
      } while (File.Exists(sDwgFileName));

      PromptStatus promptStatus;
      bool bExitMenu;
      // ReadyToImport returns false after the user leaves the options menu with Return, which
      // shows the top menu again; it returns true on Import or on any status that is not OK.
      do
      {
        bExitMenu = ReadyToImport(out promptStatus);
      } while (!bExitMenu);

      if (PromptStatus.OK != promptStatus)
        return DialogResult.Cancel;

      if (ImportInitiated != null)
        ImportInitiated(this, new AecIfcDialogImportDataEnteredEvent(sIfcFileName, sTemplatePath, sDwgFileName));
      return DialogResult.OK;
    }

    private bool ReadyToImport(out PromptStatus promptStatus)
    {
      Dictionary<string, string> dictOptions = new Dictionary<string, string>(2);
      dictOptions.Add(KWD_IMPORT, r.KWD_IMPORT);
      dictOptions.Add(KWD_OPTIONS, r.KWD_OPTIONS);

      string strResult = string.Empty;
      // Import is the default keyword here; a result other than Import opens the options menu.
      promptStatus = PromptKeyword(r.IMPORT_FROM_IFC, dictOptions, KWD_IMPORT, out strResult);
      if (PromptStatus.OK != promptStatus || strResult.Equals(KWD_IMPORT, StringComparison.OrdinalIgnoreCase))
        return true;

      bool bExitMenu = false;
      // ImportOptions sets bExitMenu only on Return, so after each Objects, Duplicates, Units or
      // Project choice the options menu is shown again.
      while (!bExitMenu)
      {
        promptStatus = ImportOptions(out bExitMenu);
        if (PromptStatus.OK != promptStatus)
          return true;
      }
      // Back to the top menu; promptStatus is OK here, so Show does not cancel.
      return false;
    }

    private PromptStatus ImportOptions(out bool bExitMenu)
    {
      bExitMenu = false;

      Dictionary<string, string> dictOptions = new Dictionary<string, string>(5);
      dictOptions.Add(KWD_OBJECTS, r.KWD_OBJECTS);
      dictOptions.Add(KWD_DUPLICATES, r.KWD_DUPLICATES);
      dictOptions.Add(KWD_UNITS, r.KWD_UNITS);
      dictOptions.Add(KWD_PROJECT, r.KWD_PROJECT);
      dictOptions.Add(KWD_RETURN, r.KWD_RETURN);

      string result = string.Empty;
      PromptStatus promptStatus = PromptKeyword(r.IFC_IMPORT_OPTIONS, dictOptions, KWD_RETURN, out result);
      if (PromptStatus.OK != promptStatus)
        return promptStatus;

      if (result.Equals(KWD_OBJECTS, StringComparison.OrdinalIgnoreCase))
        return ImportOptionsObjects();

      if (result.Equals(KWD_DUPLICATES, StringComparison.OrdinalIgnoreCase))
      {
        // Duplicate styles: the existing style is used, or the imported one is renamed to a unique name
        dictOptions = new Dictionary<string, string>(2);
        dictOptions.Add(KWD_LEAVE_EXISTING, r.KWD_LEAVE_EXISTING);
        dictOptions.Add(KWD_RENAME_TO_UNIQUE, r.KWD_RENAME_TO_UNIQUE);
        // The default keyword shows the current setting: Leave when UseFirstStyle is true,
        // otherwise Rename.
        string sDefault = OpValidator.GetInstance().UseFirstStyle ? KWD_LEAVE_EXISTING : KWD_RENAME_TO_UNIQUE;
        promptStatus = PromptKeyword(r.KWD_DUPLICATES, dictOptions, sDefault, out result);
        if (PromptStatus.OK == promptStatus)
        {
          bool bUseFirstStyle = result.Equals(KWD_LEAVE_EXISTING, StringComparison.OrdinalIgnoreCase);
          // The validator and the registry get the same value, so the current import and the saved
          // setting agree.
          OpValidator.GetInstance().UseFirstStyle = bUseFirstStyle;
          OpAecIfcRegistry.GetInstance().IFC_UseFirstStyle = bUseFirstStyle;
        }
        return promptStatus;
      }

      if (result.Equals(KWD_UNITS, StringComparison.OrdinalIgnoreCase))
      {
        // Units of the template that differ from the file's: checked against the template, or ignored
        dictOptions = new Dictionary<string, string>(2);
        dictOptions.Add(KWD_TEMPLATE, r.KWD_TEMPLATE);
        dictOptions.Add(KWD_IGNORE, r.KWD_IGNORE);
        string sDefault = OpAecIfcRegistry.GetInstance().IFC_ImportWarnUnitsDifferent ? KWD_TEMPLATE : KWD_IGNORE;
        promptStatus = PromptKeyword(r.KWD_UNITS, dictOptions, sDefault, out result);
        if (PromptStatus.OK == promptStatus)
          OpAecIfcRegistry.GetInstance().IFC_ImportWarnUnitsDifferent = result.Equals(KWD_TEMPLATE, StringComparison.OrdinalIgnoreCase);
        return promptStatus;
      }

      if (result.Equals(KWD_PROJECT, StringComparison.OrdinalIgnoreCase))
      {
        // The project: the building drawing and a drawing of each storey, which it references
        bool bImportAsProject;
        promptStatus = PromptYesNo(r.IMPORT_IFC_AS_PROJECT, OpAecIfcRegistry.GetInstance().IFC_ImportAsProject, out bImportAsProject);
        if (PromptStatus.OK == promptStatus)
          OpAecIfcRegistry.GetInstance().IFC_ImportAsProject = bImportAsProject;
        return promptStatus;
      }

      // Return, or any result that matches no keyword above, leaves the options menu.
      bExitMenu = true;
      return PromptStatus.OK;
    }

    private PromptStatus ImportOptionsObjects()
    {
      Dictionary<string, string> dictOptions = new Dictionary<string, string>(2);
      dictOptions.Add(KWD_TYPES, r.KWD_TYPES);
      dictOptions.Add(KWD_ALL, r.KWD_ALL);

      string result = string.Empty;
      PromptStatus promptStatus = PromptKeyword(r.SELECT_OBJECTS_TO_INCLUDE, dictOptions, KWD_TYPES, out result);
      if (PromptStatus.OK != promptStatus)
        return promptStatus;

      // The saved string is split into the names excluded so far; an empty string gives a single
      // empty entry, which is removed before saving.
      List<string> excludedTypes = new List<string>(OpAecIfcRegistry.GetInstance().IFC_ImportObjectOption.Split(OBJECTS_SELECTION_SEPARATOR));
      if (result.Equals(KWD_ALL, StringComparison.OrdinalIgnoreCase))
      {
        bool bImportAll;
        promptStatus = PromptYesNo(r.IMPORT_ALL, true, out bImportAll);
        if (PromptStatus.OK != promptStatus)
          return promptStatus;

        // All ends with either no exclusions (Yes) or every type in ObjectTypes excluded (No).
        excludedTypes.Clear();
        if (!bImportAll)
        {
          foreach (KeyValuePair<Type, string> objectType in ObjectTypes)
            excludedTypes.Add(objectType.Key.Name);
        }
      }
      else
      {
        foreach (KeyValuePair<Type, string> objectType in ObjectTypes)
        {
          bool bImport;
          // Each type defaults to Yes unless its name is already excluded, so the prompts start
          // from the saved choice.
          promptStatus = PromptYesNo(string.Format("{0} {1}", r.IMPORT, objectType.Value.Trim()), !excludedTypes.Contains(objectType.Key.Name), out bImport);
          // Cancelling partway returns before the registry is written, so the answers already
          // given are discarded.
          if (PromptStatus.OK != promptStatus)
            return promptStatus;

          // The name is removed and then added back only on No. For example, with "FwWall" saved,
          // No for beams and Yes for all other types gives "FwBeam".
          excludedTypes.Remove(objectType.Key.Name);
          if (!bImport)
            excludedTypes.Add(objectType.Key.Name);
        }
      }

      // Empty names, such as the one that an empty saved string produces, are dropped so the
      // joined string has no stray separators; with no exclusions the saved string is empty.
      excludedTypes.RemoveAll(string.IsNullOrEmpty);
      OpAecIfcRegistry.GetInstance().IFC_ImportObjectOption = string.Join(OBJECTS_SELECTION_SEPARATOR.ToString(), excludedTypes);
      return PromptStatus.OK;
    }
  }

  /// <summary>
  /// What the user entered for an import: the IFC file, the drawing template and the drawing to create
  /// </summary>
  internal class AecIfcDialogImportDataEnteredEvent : EventArgs
  {
    /// <summary>
    /// Public fields that the event handlers read; for ValidateIfcEvent only m_ifcFileName is
    /// filled, and the other two are empty strings.
    /// </summary>
    public string m_ifcFileName;
    public string m_templatePath;
    public string m_dwgFileName;

    public AecIfcDialogImportDataEnteredEvent(string ifcFileName, string templatePath, string dwgFileName)
    {
      m_ifcFileName = ifcFileName;
      m_templatePath = templatePath;
      m_dwgFileName = dwgFileName;
    }
  }
}
