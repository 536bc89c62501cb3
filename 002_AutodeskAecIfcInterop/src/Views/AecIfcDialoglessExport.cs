/*
 * Runs an IFC export entirely through command-line prompts instead of a dialog. Show asks for the
 * project number, the project name and the output file, in that order. It then gives a default
 * level to every xref below the root that has none and reports whether the root drawing will be
 * exported as building or site. After that it repeats a top menu until the user exports or a
 * prompt fails. Level choices are stored in the shared OpDwgRepository, while header and object
 * choices go to the OpAecIfcRegistry singleton. Choosing Export raises ExportInitiated with the
 * entered data.
 */
using Autodesk.Aec.Ifc.Common;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.Ifc.Interop.res;         // We use our own version of localized strings
using System;
using System.IO;
using System.Collections.Generic;
using AcadApp = Autodesk.AutoCAD.ApplicationServices; // BricsCAD conflict for name Application
using Autodesk.AutoCAD.ApplicationServices; // BricsCAD conflict for name Application
using System.Windows.Forms;
using d = Autodesk.Aec.Ifc.Common.AecIfcSchemaDefinitions;
using r = Autodesk.Aec.Ifc.Interop.res.AecIfcDialoglessExport;

namespace Autodesk.Aec.Ifc.Interop.Views
{
  internal class AecIfcDialoglessExport : AecIfcDialoglessBase
  {
    /// <summary>
    /// Internal keyword names. Each menu puts them in a dictionary as keys paired with a prompt
    /// string, and a reply is accepted if it matches either string ignoring case.
    /// </summary>
    private static readonly string KWD_EXPORT = "Export";
    private static readonly string KWD_LEVELS = "Levels";
    private static readonly string KWD_OPTIONS = "Options";
    private static readonly string KWD_INDIVIDUAL = "Individual";
    private static readonly string KWD_ALL = "All";
    private static readonly string KWD_HEADER = "Header";
    private static readonly string KWD_OBJECTS = "Objects";
    private static readonly string KWD_RETURN = "eXit";
    private static readonly string KWD_TYPES = "Types";
    /// <summary>
    /// Joins parent and child file names in the per-xref prompt, for example "Main-L1-Door".
    /// </summary>
    private static readonly string XREF_SEPARATOR = "-";
    /// <summary>
    /// Separates the object type names that are stored as one string in IFC_ExportObjectOption.
    /// </summary>
    private static readonly char OBJECTS_SELECTION_SEPARATOR = '|';
    /// <summary>
    /// Used to build the default level name: the localized level word followed by " (1)".
    /// </summary>
    private static readonly int DEFAULT_LEVEL_INDEX = 1;


    /// <summary>
    /// Repository supplied by the caller. The prompts in this class write the project data and xref
    /// assignments into it directly.
    /// </summary>
    private OpDwgRepository m_DwgRep;
    /// <summary>
    /// Raised only when the user picks Export in the top menu.
    /// </summary>
    public event EventHandler ExportInitiated;
    private List<OpObjectType> m_objectList;
    /// <summary>
    /// Built once on first use and then cached, so later calls return the same list and order. The
    /// types come from every registered object factory.
    /// </summary>
    private IList<OpObjectType> ObjectList
    {
      get
      {
        if (null != m_objectList)
          return m_objectList;

        m_objectList = new List<OpObjectType>();
        foreach (var ObjectFactory in OpObjectFactoryManager.GetInstance().ObjectFactories)
        {
          foreach (var ObjectDesc in ObjectFactory.ObjectTypes)
          {
            if (ObjectDesc.RxClass == RXObject.GetClass(typeof(Autodesk.Aec.Arch.DatabaseServices.Opening)))
            {
              // Openings are part of their parent objects
              continue;
            }
            // Every type except openings is kept.
            m_objectList.Add(ObjectDesc);
          }
        }
        // The comparer's order is the order in which ExportOptionsObjectsTypes asks about types,
        // and the order in which names are joined into the stored exclusion string.
        m_objectList.Sort(new OpObjectTypeComparer());
        return m_objectList;
      }
    }
    public AecIfcDialoglessExport( OpDwgRepository dwgRepository )
    {
      m_DwgRep = dwgRepository;
    }

    /*-----------------------------------------------------------------------------*/
    public override DialogResult Show()
    /*-----------------------------------------------------------------------------*/
    {
      // Every prompt below goes through this editor, so without it nothing can be asked.
      Editor ed = GetAcadEditor();
      if (ed == null)
      {
        // something really wrong!
        return DialogResult.Cancel;
      }

      PromptStatus promptStatus = PromptStatus.Cancel;
      string sProjectNumber = string.Empty;
      // Repeats while the user confirms an empty number, so an empty project number is never
      // stored. A cancel leaves the loop with a non-OK status.
      do
      {
        promptStatus = PromptString( r.ENTER_PROJECT_NUMBER, m_DwgRep.ProjectNumber, true, out sProjectNumber);
      } while (PromptStatus.OK == promptStatus && string.IsNullOrEmpty(sProjectNumber));

      if (promptStatus != PromptStatus.OK)
      {
        return DialogResult.Cancel;
      }
      m_DwgRep.ProjectNumber = sProjectNumber;

      string sProjectName = m_DwgRep.ProjectName;
      // Unlike the number, the name is asked only once. Whatever the prompt returns with OK is
      // stored, even if it is empty.
      promptStatus = PromptString(r.ENTER_PROJECT_NAME, sProjectName, true, out sProjectName);
      if (promptStatus != PromptStatus.OK)
      {
        return DialogResult.Cancel;
      }
      m_DwgRep.ProjectName = sProjectName;


      string sPathInitialIfc = GetIfcFileNameFromCurrentActiveDrawing();
      string sIfcFileName = string.Empty;

      // The proposed name is the root drawing's path with an .ifc extension. The browse repeats
      // until the trimmed result passes OpUtils.IsValidFileName or the user cancels.
      do
      {
        promptStatus = PerformBrowseIfcFile( sPathInitialIfc, out sIfcFileName );
        sIfcFileName = sIfcFileName.Trim();

      } while (PromptStatus.OK == promptStatus && !OpUtils.IsValidFileName(sIfcFileName));

      if (promptStatus != PromptStatus.OK)
      {
        return DialogResult.Cancel;
      }


      // The root's file name is used only for the messages printed below.
      string sParentXrefPath = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
      // The descendant list includes the root itself, so the root is removed to leave only xrefs.
      var childrenDownNItems = m_DwgRep.GetAllDescendents(m_DwgRep.GetRoot());
      childrenDownNItems.Remove(m_DwgRep.GetRoot());

      // Each xref without an assignment gets the default level. Children are not cascaded here
      // because every descendant is visited by this loop anyway.
      foreach (int xrefId in childrenDownNItems)
      {
        string sXrefName = m_DwgRep.GetXrefAssignment(xrefId);
        if (string.IsNullOrEmpty(sXrefName))
        {
          sXrefName = String.Format("{0} ({1})", Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Level, DEFAULT_LEVEL_INDEX.ToString());
          LevelAssignmentToXref(xrefId, sXrefName, false);
        }
      }
    
      // Valid after merging child drawings into Level or Building assignments!
      m_DwgRep.RefreshRepository();

      // No xrefs means the root becomes the building. Otherwise the root is reported as the site,
      // and that branch only prints the message.
      if (childrenDownNItems.Count == 0)
      {
        // Merged into Building
        m_DwgRep.SetBuildingXref(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Building, m_DwgRep.GetRoot());
        // Formats the file name, message text, level word, then a period and a newline. For
        // "C:\p\Tower.dwg" the first part is "Tower".
        string sInfo = "{0} {1} {2}.{3}";
        string sMsg1 = String.Format(sInfo,
          System.IO.Path.GetFileNameWithoutExtension(sParentXrefPath),
          Autodesk.Aec.Ifc.Interop.res.AecIfcDialoglessExport.WILL_BE_EXPORTED_AS_IFC,
          Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Building,
          System.Environment.NewLine);
          
        PrintToAcadCmdLine(sMsg1);
      }
      else
      {
        // Merged into Site
        string sInfo = "{0} {1} {2}.{3}";
        string sMsg1 = String.Format(sInfo,
          System.IO.Path.GetFileNameWithoutExtension(sParentXrefPath),
          Autodesk.Aec.Ifc.Interop.res.AecIfcDialoglessExport.WILL_BE_EXPORTED_AS_IFC,
          Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Site,
          System.Environment.NewLine);

        PrintToAcadCmdLine(sMsg1);

      }

      bool bExitMenu;
      // Shows the top menu again until ReadyToExport reports that it is finished. The Levels
      // choice is offered only when xrefs exist.
      do
      {
        bExitMenu = ReadyToExport(sIfcFileName, (childrenDownNItems.Count > 0), out promptStatus);
      } while (!bExitMenu);

      // Reached with OK after an export, or when the keyword prompt returned OK with an empty
      // result.
      if (promptStatus != PromptStatus.OK)
      {
        return DialogResult.Cancel;
      }
      return DialogResult.OK;
    }

    /// <summary>
    /// Returns true to end the top menu, and false to show it again. promptStatus carries the
    /// outcome back to Show.
    /// </summary>
    private bool ReadyToExport(string sIfcFileName, bool bHasXref, out PromptStatus promptStatus)
    {
      string strResult = string.Empty;

      Dictionary<string, string> dictOptions = new Dictionary<string, string>();
      dictOptions.Add(KWD_EXPORT, r.KWD_EXPORT);
      if( bHasXref )
        dictOptions.Add(KWD_LEVELS, r.KWD_LEVELS);
      dictOptions.Add(KWD_OPTIONS, r.KWD_OPTIONS);

      // Export is the default, so accepting the prompt unchanged exports.
      promptStatus = PromptKeyword(r.EXPORT_TO_IFC, dictOptions, KWD_EXPORT, out strResult);
      if (promptStatus != PromptStatus.OK || String.IsNullOrEmpty(strResult))
      {
        return true;
      }

      // Each reply is matched against both the internal keyword and its paired string.
      if (strResult.Equals(KWD_EXPORT, StringComparison.OrdinalIgnoreCase) || strResult.Equals(r.KWD_EXPORT, StringComparison.OrdinalIgnoreCase))
      {
        m_DwgRep.RefreshRepository(); // Opening might exist in now loaded or Reloaded
        AecIfcDialogExportDataEnteredEvent clDataEnteredEvent = new AecIfcDialogExportDataEnteredEvent(sIfcFileName, m_DwgRep.ProjectName, m_DwgRep.ProjectNumber, m_DwgRep);
        // With no subscriber nothing is exported, but the menu still ends with OK.
        if (ExportInitiated != null)
        {
          this.ExportInitiated(this, clDataEnteredEvent);
        }
        return true;
      }
      else if (strResult.Equals(KWD_LEVELS, StringComparison.OrdinalIgnoreCase) || strResult.Equals(r.KWD_LEVELS, StringComparison.OrdinalIgnoreCase))
      {
        promptStatus = LevelsAssignment();
      }
      else if (strResult.Equals(KWD_OPTIONS, StringComparison.OrdinalIgnoreCase) || strResult.Equals(r.KWD_OPTIONS, StringComparison.OrdinalIgnoreCase))
      {
        // The options submenu repeats until eXit sets bExitMenu or a prompt fails. eXit returns
        // OK, so the top menu is shown again.
        bool bExitMenu = false;
        while (!bExitMenu)
        {
          promptStatus = ExportOptions(out bExitMenu);
          if (promptStatus != PromptStatus.OK)
            break;          
        }
      }

      // A failed Levels or Options prompt ends the top menu. Success returns to it.
      if (promptStatus != PromptStatus.OK)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Only reached when xrefs exist. Individual asks about every xref in the tree, while All
    /// applies one name to every xref.
    /// </summary>
    private PromptStatus LevelsAssignment()
    {
      string strResult = string.Empty;
      Dictionary<string, string> dictOptions = new Dictionary<string, string>(2);
      dictOptions.Add(KWD_INDIVIDUAL, r.KWD_INDIVIDUAL);
      dictOptions.Add(KWD_ALL, r.KWD_ALL);

      PromptStatus promptStatus = PromptKeyword(r.ENTER_NAMES_FOR_LEVELS, dictOptions, KWD_INDIVIDUAL, out strResult);
      if (promptStatus != PromptStatus.OK || String.IsNullOrEmpty(strResult))
      {
        return PromptStatus.Cancel;
      }

      // Only direct children of the root are listed here; deeper xrefs are reached by recursion.
      // Index 0 requires at least one child, which the Levels menu condition in ReadyToExport
      // provides.
      IList<int> childXrefs = m_DwgRep.GetChildXrefs(m_DwgRep.GetRoot());
      // The first child's current assignment becomes the suggested name for the All choice.
      string defaultAssignment = m_DwgRep.GetXrefAssignment(childXrefs[0]);

      if (strResult.Equals(KWD_INDIVIDUAL, StringComparison.OrdinalIgnoreCase) || strResult.Equals(r.KWD_INDIVIDUAL, StringComparison.OrdinalIgnoreCase))
      {
        string sParentXrefName = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
        sParentXrefName = System.IO.Path.GetFileNameWithoutExtension( sParentXrefName );
        foreach (int xrefId in childXrefs)
        {
          // Invalid children are skipped, and so is the whole subtree below them.
          if (!m_DwgRep.IsXrefValid(xrefId))
            continue;
          // The first cancelled or failed prompt stops the walk. Assignments already made stay in
          // the repository.
          promptStatus = LevelAssignmentIndividual(xrefId, sParentXrefName);
          if (promptStatus != PromptStatus.OK)
          {
            return promptStatus;
          }
        }
      }
      else if (strResult.Equals(KWD_ALL, StringComparison.OrdinalIgnoreCase) || strResult.Equals(r.KWD_ALL, StringComparison.OrdinalIgnoreCase))
      {
        string sNewAssignment = string.Empty;
        promptStatus = PromptString(r.ENTER_LEVEL_NAME_FOR_ALL_XREFS, defaultAssignment, true, out sNewAssignment);
        if (promptStatus != PromptStatus.OK)
          return promptStatus;

        foreach (int xrefId in childXrefs)
        {
          // Passing true cascades the name down to every descendant of each child.
          LevelAssignmentToXref(xrefId, sNewAssignment, true);
        }
      }
      // If the keyword matched neither choice, the OK status from the keyword prompt is returned
      // unchanged.
      return promptStatus;
    }

    /// <summary>
    /// Asks for one xref's level and then recurses into its children depth-first. The name shown in
    /// the prompt grows along the way: with root "Main" and child "L1.dwg" the prompt names
    /// "Main-L1", and a grandchild "Door.dwg" is named "Main-L1-Door".
    /// </summary>
    private PromptStatus LevelAssignmentIndividual(int xrefId, string sParentXrefPath)
    {
      string sLevelAssignment = string.Empty;
      // The xref's current assignment is offered as the default answer.
      string sDefaultXrefColorValue = m_DwgRep.GetXrefAssignment(xrefId);
      string clXrefFileName = m_DwgRep.GetXrefFileName(xrefId);
      clXrefFileName = System.IO.Path.GetFileNameWithoutExtension( clXrefFileName );
      if (!string.IsNullOrEmpty(sParentXrefPath))
      {
        clXrefFileName = String.Format("{0}{1}{2}", sParentXrefPath, XREF_SEPARATOR, clXrefFileName);
      }
      string enterLevelNameForMsg = string.Format( "{0} {1}", 
        r.ENTER_LEVEL_NAME_FOR, 
        clXrefFileName);

      
      PromptStatus promptStatus = PromptString(enterLevelNameForMsg, sDefaultXrefColorValue, true, out sLevelAssignment);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      // Children are not cascaded because the loop below prompts for each of them.
      LevelAssignmentToXref(xrefId, sLevelAssignment, false);

      sDefaultXrefColorValue = sLevelAssignment;
      IList<int> childXrefs = m_DwgRep.GetChildXrefs(xrefId);
      foreach (int childXrefId in childXrefs)
      {
        promptStatus = LevelAssignmentIndividual(childXrefId, clXrefFileName);
        if (promptStatus != PromptStatus.OK)
        {
          return promptStatus;
        }
      }

      return promptStatus;
    }
    /*-----------------------------------------------------------------------------*/
    private void LevelAssignmentToXref(int xrefId, string sLevelName, bool bIncludeChildren)
    /*-----------------------------------------------------------------------------*/
    {
      // The name is compared, case-sensitively, with the localized site and building words. Any
      // other name, such as "Level (1)", is registered as a storey.
      if (sLevelName.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Site))
      {
        m_DwgRep.SetSiteXref(sLevelName, xrefId);
      }
      else if (sLevelName.Equals(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.Building))
      {
        m_DwgRep.SetBuildingXref(sLevelName, xrefId);
      }
      else // Is a Storey
      {
        m_DwgRep.SetStoreyXref(sLevelName, xrefId);
      }

      // Recorded so that GetXrefAssignment returns this name as the next default.
      m_DwgRep.SetXrefAssignment(xrefId, sLevelName);

      if (!bIncludeChildren)
        return;

      IList<int> childXrefs = m_DwgRep.GetChildXrefs(xrefId);
      foreach (int childXrefId in childXrefs)
      {
        LevelAssignmentToXref(childXrefId, sLevelName, bIncludeChildren);
      }
    }

    /// <summary>
    /// Has no default keyword. bExitMenu is set only by eXit. Header and Objects return their own
    /// status, and on OK the options loop in ReadyToExport shows this menu again.
    /// </summary>
    private PromptStatus ExportOptions( out bool bExitMenu )
    {
      bExitMenu = false;

      Dictionary<string, string> dictOptions = new Dictionary<string, string>(3);
      dictOptions.Add(KWD_HEADER, r.KWD_HEADER);
      dictOptions.Add(KWD_OBJECTS, r.KWD_OBJECTS);
      dictOptions.Add(KWD_RETURN, r.KWD_RETURN);

      string result = string.Empty;
      PromptStatus promptStatus = PromptKeyword(r.IFC_EXPORT_OPTIONS, dictOptions, string.Empty, out result);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }
      else if (String.IsNullOrEmpty(result))
      {
        // An empty reply counts as an error. This ends the options loop and the top menu, so Show
        // returns Cancel.
        return PromptStatus.Error;
      }
      else if (result.Equals(KWD_HEADER, StringComparison.OrdinalIgnoreCase) || result.Equals(r.KWD_HEADER, StringComparison.OrdinalIgnoreCase))
      {
        promptStatus = ExportOptionsHeader();
      }
      else if (result.Equals(KWD_OBJECTS, StringComparison.OrdinalIgnoreCase) || result.Equals(r.KWD_OBJECTS, StringComparison.OrdinalIgnoreCase))
      {
        promptStatus = ExportOptionsObjects();
      }
      else if (result.Equals(KWD_RETURN, StringComparison.OrdinalIgnoreCase) || result.Equals(r.KWD_RETURN, StringComparison.OrdinalIgnoreCase))
      {
        bExitMenu = true;
        // OK here makes ReadyToExport return false, so the top menu is shown again.
        return  PromptStatus.OK;
      }

      return promptStatus;
    }

    /// <summary>
    /// Asks for six header values, each defaulting to its current registry value.
    /// </summary>
    private PromptStatus ExportOptionsHeader()
    {
      string registryValue = OpAecIfcRegistry.GetInstance().IFC_FileDescription;
      string fileDescription = string.Empty;
      PromptStatus promptStatus = PromptString(r.ENTER_FILE_DESCRIPTION, registryValue, true, out fileDescription);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      registryValue = OpAecIfcRegistry.GetInstance().IFC_AuthorFirstName;
      string authorFirstName = string.Empty;
      promptStatus = PromptString(r.ENTER_AUTHOR_FIRST_NAME, registryValue, true, out authorFirstName);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      registryValue = OpAecIfcRegistry.GetInstance().IFC_AuthorLastName;
      string authorLastName = string.Empty;
      promptStatus = PromptString(r.ENTER_AUTHOR_LAST_NAME, registryValue, true, out authorLastName);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      registryValue = OpAecIfcRegistry.GetInstance().IFC_Organization;
      string authorOrganization = string.Empty;
      promptStatus = PromptString(r.ENTER_ORGANIZATION, registryValue, true, out authorOrganization);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      registryValue = OpAecIfcRegistry.GetInstance().IFC_Authorization;
      string authorization = string.Empty;
      promptStatus = PromptString(r.ENTER_AUTHORIZATION, registryValue, true, out authorization);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }

      registryValue = OpAecIfcRegistry.GetInstance().IFC_Location;
      string authorLocation = string.Empty;
      promptStatus = PromptString(r.ENTER_LOCATION, registryValue, true, out authorLocation);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }


      // The registry is written only after all six prompts succeed. A cancel at any step leaves
      // every value unchanged.
      OpAecIfcRegistry.GetInstance().IFC_FileDescription = fileDescription;
      OpAecIfcRegistry.GetInstance().IFC_AuthorFirstName = authorFirstName;
      OpAecIfcRegistry.GetInstance().IFC_AuthorLastName  = authorLastName;
      OpAecIfcRegistry.GetInstance().IFC_Organization    = authorOrganization;
      OpAecIfcRegistry.GetInstance().IFC_Authorization   = authorization;
      OpAecIfcRegistry.GetInstance().IFC_Location        = authorLocation;
      return promptStatus;
    }

    /// <summary>
    /// IFC_ExportObjectOption holds the names of excluded types joined by the separator.
    /// </summary>
    private PromptStatus ExportOptionsObjects()
    {
      Dictionary<string, string> dictOptions = new Dictionary<string, string>(2);
      dictOptions.Add(KWD_TYPES, r.KWD_TYPES);
      dictOptions.Add(KWD_ALL, r.KWD_ALL);

      string result = string.Empty;
      PromptStatus promptStatus = PromptKeyword(r.SELECT_OBJECTS_TO_INCLUDE_IN_IFC, dictOptions, KWD_TYPES, out result);
      if (promptStatus != PromptStatus.OK)
      {
        return promptStatus;
      }
      else if (String.IsNullOrEmpty(result))
      {
        return PromptStatus.Error;
      }
      else if (result.Equals(KWD_TYPES, StringComparison.OrdinalIgnoreCase) || result.Equals(r.KWD_TYPES, StringComparison.OrdinalIgnoreCase))
      {
        promptStatus = ExportOptionsObjectsTypes();
      }
      else if (result.Equals(KWD_ALL, StringComparison.OrdinalIgnoreCase) || result.Equals(r.KWD_ALL, StringComparison.OrdinalIgnoreCase))
      {
        bool bExportAll = true;
        // Yes excludes nothing and stores an empty string. No excludes every listed type: with
        // types A, B and C it stores "A|B|C".
        promptStatus = PromptYesNo(r.EXPORT_ALL, true, out bExportAll);
        if (promptStatus != PromptStatus.OK)
        {
          return promptStatus;
        }

        string result1 = string.Empty;
        if (!bExportAll)
        {
          foreach (OpObjectType objectType in ObjectList)
          {
            result1 += objectType.Name + OBJECTS_SELECTION_SEPARATOR;
          }
          // Removes the separator left after the last name.
          result1 = result1.TrimEnd(OBJECTS_SELECTION_SEPARATOR);
        }
        OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption = result1;
      }
      else
      {
        // Only reached if the reply matched neither keyword.
        return PromptStatus.Error;
      }
      return promptStatus;
    }

    private PromptStatus ExportOptionsObjectsTypes()
    {
      string sExportedObjects = OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption;
      // Splitting an empty stored string gives one empty entry, so no named type counts as
      // excluded.
      List<string> visitedObjectList = new List<string>(sExportedObjects.Split(OBJECTS_SELECTION_SEPARATOR));
      
      string result = string.Empty;
      foreach (OpObjectType objectType in ObjectList)
      {
        // Types with no display name are never asked about and never added to the result. Saving
        // therefore drops any earlier exclusion of them.
        string displayName = objectType.DisplayName;
        if (!string.IsNullOrEmpty(displayName))
        {
          string cUserMessage = string.Format("{0} {1}", r.EXPORT, displayName);
          // The default answer is yes unless the type is currently excluded.
          bool bDefaultExport = !visitedObjectList.Contains(objectType.Name);
          bool bExport = bDefaultExport;
          PromptStatus status = PromptYesNo(cUserMessage, bDefaultExport, out bExport);
          if (status != PromptStatus.OK)
          {
            // Cancelling partway returns before the registry is written, so the earlier selection
            // stays in effect.
            return status;
          }

          if (!bExport)
          {
            result += objectType.Name + OBJECTS_SELECTION_SEPARATOR;
          }
        }
      }

      visitedObjectList.Clear();
      // Strips the trailing separator. For example "A|B|" becomes "A|B".
      result = result.TrimEnd(OBJECTS_SELECTION_SEPARATOR);
      OpAecIfcRegistry.GetInstance().IFC_ExportObjectOption = result;
      return PromptStatus.OK;
    }

    /*-----------------------------------------------------------------------------*/
    private PromptStatus PerformBrowseIfcFile( string sInitialFilePath, out string sResultFilePath)
    /*-----------------------------------------------------------------------------*/
    {
      PromptStatus promptStatus = PromptStatus.Cancel;
      sResultFilePath = string.Empty;
      try
      { 
        string dialogID = "AecIfcSaveDialog";    // So we can pickup last selected directory for this Dialog Type
        string sDialogPath = AcadUi.GetDialogsInitialDirectory(dialogID); // Last used directory for this dialog type
        string initialFileName = string.Empty;
        try
        {
          if (OpUtils.IsValidFileName(sInitialFilePath))
          {
            FileInfo fileInfo = new FileInfo(sInitialFilePath);
            // The initial file name keeps the drawing's base name with an .ifc extension.
            initialFileName = Path.ChangeExtension(fileInfo.Name, "ifc");
            string parentDirectory = Path.GetDirectoryName(sInitialFilePath);
            if (!string.IsNullOrEmpty(parentDirectory) && !string.IsNullOrEmpty(fileInfo.DirectoryName) && fileInfo.Directory!.Exists)
              sDialogPath = fileInfo.DirectoryName;
          }
          if (!OpUtils.IsValidDirectoryName(sDialogPath) || !Directory.Exists(sDialogPath))
          {
            string sPathInitialIfc = GetIfcFileNameFromCurrentActiveDrawing();
            if (OpUtils.IsValidFileName(sPathInitialIfc))
            {
              FileInfo fileInfo = new FileInfo(sPathInitialIfc);
              sDialogPath = fileInfo.DirectoryName;
            }
          }

        }
        catch (System.Exception ex)
        {
          AppLogger.LogException(ex);
        }

        PromptFileNameResult dialogResults = PromptSaveFileDialog(
          r.ENTER_IFC_FILENAME, // User message at command line
          dialogID,                                                 // Dialog type ID. Maintains different Dialog Resource Ids
          Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExport.File_Filter_IFC, // Filter example: "dwg|Drawing (*.dwg)|txt|Text (*.txt)|All files (*.*)|*.*"
          0,                                                              // Initial filter index 
          sDialogPath,                                                    // Start directory
          initialFileName);
        promptStatus = dialogResults.Status;
        if (promptStatus != PromptStatus.OK)
        {
          return promptStatus;
        }

        sResultFilePath = dialogResults.StringResult;

        // Falls back to the dialog's start path when the Documents folder is not available.
        var putInDocumentsPathAndCreateDotIfcFileWhenTypingFileNameAlone = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);       // From [OSD]/Documents         
        if (string.IsNullOrEmpty(putInDocumentsPathAndCreateDotIfcFileWhenTypingFileNameAlone))
          putInDocumentsPathAndCreateDotIfcFileWhenTypingFileNameAlone = sDialogPath;
            
        // sResultFilePath is passed by ref, so whatever this call does to it becomes the returned
        // path. The folder and "ifc" are its other inputs.
        OpUtils.GetFullNameFromRelPath(putInDocumentsPathAndCreateDotIfcFileWhenTypingFileNameAlone, "ifc", ref sResultFilePath);
      }
      catch (System.Exception ex)
      {
        // Any exception from the dialog or the path handling becomes Error. The browse loop in
        // Show then exits, and Show returns Cancel.
        promptStatus = PromptStatus.Error;
        AppLogger.LogException(ex);
      }
      return promptStatus;
    }
    /*-----------------------------------------------------------------------------*/
    private string GetIfcFileNameFromCurrentActiveDrawing()
    /*-----------------------------------------------------------------------------*/
    {
      string cCurrentXrefFilename = m_DwgRep.GetXrefFileName(m_DwgRep.GetRoot());
      string sCurrentDrawingName = Path.GetFileNameWithoutExtension( cCurrentXrefFilename );
      // A root name with no directory is resolved by OpUtils.ToFullPathFilename. Otherwise the
      // .ifc name is placed next to the drawing.
      if (string.IsNullOrEmpty(Path.GetDirectoryName(cCurrentXrefFilename)))
      {
        sCurrentDrawingName = OpUtils.ToFullPathFilename(sCurrentDrawingName + ".ifc");
      }
      else
      {
        string sPath = Path.GetDirectoryName(cCurrentXrefFilename);
        string sAbsolutePathRoot = Path.GetPathRoot(sPath);
        // A drive root already ends in a separator, so none is added. "C:\Tower.dwg" gives
        // "C:\Tower.ifc", while "C:\p\Tower.dwg" gives "C:\p" + "\" + "Tower.ifc".
        sCurrentDrawingName = sPath + (sPath.Equals(sAbsolutePathRoot) ? string.Empty : Path.DirectorySeparatorChar.ToString()) + sCurrentDrawingName + ".ifc";
      }

      return sCurrentDrawingName;
    }
    
  }
}
