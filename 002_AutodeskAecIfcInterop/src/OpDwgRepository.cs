namespace Autodesk.Aec.Ifc.Interop
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using Autodesk.Aec.Ifc.Common;
  using Autodesk.Aec.Ifc.FrameWork;
  using Autodesk.Aec.Ifc.Interop.Controllers;
  using Autodesk.Aec.Ifc.Interop.res;
  using Autodesk.Aec.Project;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.Geometry;

  /// <summary>
  /// This class describes the information within a dwg file containing
  /// Xrefs in the lineal sense. No symbol definitions in the dwg file are
  /// covered in this class. From this class, the import information and
  /// export information can be derived.
  ///
  /// The Xref tree can be constructed in multiple stages with user intervention:
  /// 1. OpDwgRepository()
  /// 2. RefreshRepository()
  /// 3. SetSiteXref(), SetBuildingXref() and SetStoreyXref()
  /// 4. RefreshRepository()
  /// </summary>
  public class OpDwgRepository
  {
    /// <summary>
    /// The global list of Xrefs maintained here to help<br/>
    /// to perform quick searches
    /// </summary>
    private OpXref m_root;
    private IDictionary<int, OpXref> m_dictionary;

    private string m_siteName;
    private IList<OpXref> m_sites;

    private string m_buildingName;
    private IList<OpXref> m_buildings;

    private IList<string> m_storeyNames;
    private IList<IList<OpXref>> m_storeys;

    private string m_rootFingerPrintGuid;
    private string m_projectName;
    private string m_projectNumber;
    private double m_storeyOffset;
    private bool m_bRootBelongToProject;

    /// <summary>
    /// Constructor for the class based on the current active Database.
    /// </summary>
    public OpDwgRepository()
    {
      Init();
    }

    /// <summary>
    /// Reset all the member to default.
    /// </summary>
    private void Init()
    {
      OpXref.Reset();

      m_bRootBelongToProject = false;

      m_root = null;
      m_dictionary = new Dictionary<int, OpXref>();

      m_siteName = null;
      m_sites = new List<OpXref>();

      m_buildingName = null;
      m_buildings = new List<OpXref>();

      m_storeyNames = new List<string>();
      m_storeys = new List<IList<OpXref>>();

      m_storeyOffset = 0;

      m_root = GenerateXrefTreeIteractively(HostApplicationServices.WorkingDatabase);
      m_rootFingerPrintGuid = HostApplicationServices.WorkingDatabase.FingerprintGuid;

      UpdateXrefAssignment();
    }

    /// <summary>
    /// Update the xref assignment.
    /// </summary>
    private void UpdateXrefAssignment()
    {
      var pm = ProjectBaseServices.Service.ProjectManager;

      Project? project = null;
      if (pm.HasCurrentProject)
      {
        var projectFilename = pm.CurrentProjectFileName;
        project = pm.OpenProject(OpenMode.ForRead, projectFilename.Path);
        if (project.FileBelongToProject(m_root.m_opBlkTblRec.FileName))
        {
          m_projectName = project.Configuration.Name;
          m_projectNumber = project.Configuration.Number;
          m_bRootBelongToProject = true;
        }
        else
        {
          project = null;
          m_projectName = Path.GetFileNameWithoutExtension(m_root.m_opBlkTblRec.FileName);
        }
      }
      else
      {
        project = null;
        m_projectName = Path.GetFileNameWithoutExtension(m_root.m_opBlkTblRec.FileName);
      }

      SetSiteXref(string.Empty, m_root.m_id);
      if (project != null)
      {
        var lowestLevelElevation = UpdateChildrenLevelAssignmentFromProject(project, m_root, double.MaxValue);
        m_storeyOffset = (lowestLevelElevation == double.MaxValue) ? 0 : lowestLevelElevation; // Just in case no level are defined in project.
      }
      else
      {
        UpdateChildrenLevelAssignmentFromPSet(m_root);

        OpHostExtendedDataHelper.GetProjectAttributes(
            HostApplicationServices.WorkingDatabase,
            out _,
            out var projNumberFromXData,
            out _,
            out var projNameFromXData);

        m_projectName = string.IsNullOrEmpty(projNameFromXData) ? m_projectName : projNameFromXData;
        m_projectNumber = string.IsNullOrEmpty(projNumberFromXData) ? m_projectNumber : projNumberFromXData;
      }

      RefreshRepository();
    }

    /// <summary>
    /// Update the storey assignment based on the existing storey & site info
    /// from the xref PSet property.
    /// </summary>
    /// <param name="xref"></param>
    private void UpdateChildrenLevelAssignmentFromPSet(OpXref xref)
    {
      foreach (OpXref child in xref.m_children)
      {
        var fromPSet = OpExportController.GetPSetFromXrefs(this, child.m_id);

        if (OpBuildingStorey.HasBuildingStoreyInformation(ref fromPSet, out string name, out string descr))
        {
          SetStoreyXref(name, child.m_id);
          SetXrefDescription(child.m_id, descr);
        }
        else if (OpSite.HasSiteInformation(ref fromPSet, out name, out descr))
        {
          SetSiteXref(AecIfcDialogExport.Site, child.m_id);
          SetXrefDescription(child.m_id, descr);
        }

        UpdateChildrenLevelAssignmentFromPSet(child);
      }
    }

    /// <summary>
    /// Update the storey assignment based on the existing storeys from the project
    /// </summary>
    /// <param name="project"></param>
    /// <param name="xref"></param>
    private double UpdateChildrenLevelAssignmentFromProject(Project project, OpXref xref, double lowestLevelElevation)
    {
      foreach (OpXref child in xref.m_children)
      {
        var fullFilePath = GetFileFullPath(child.m_opBlkTblRec.FileName);
        if (project.FileBelongToProject(fullFilePath))
        {
          var projectFile = project.GetFile(fullFilePath);
          if (projectFile != null && ((projectFile.FileCategory == FileCategory.Drawing) || (projectFile.FileCategory == FileCategory.ExternalReference)))
          {
            var lowestlevel = GetLowestLevel(project, projectFile);
            if (lowestlevel != null)
            {
              SetStoreyXref(lowestlevel.Name, child.m_id);
              SetXrefDescription(child.m_id, lowestlevel.Description);
              lowestLevelElevation = System.Math.Min(lowestlevel.Elevation, lowestLevelElevation);
            }
          }
        }
        else
        {
          SetStoreyXref(AecIfcDialogExport.Unassigned_Level, child.m_id);
        }

        lowestLevelElevation = UpdateChildrenLevelAssignmentFromProject(project, child, lowestLevelElevation);

        // If the child doesn not belong to the project, check if the parent
        // is in the project. If so, promote its storey assignment to the child.
        if (child.m_category == OpXrefCategory.Default && child.m_parent != null)
        {
          SetToBeTheSame(child.m_id, child.m_parent.m_id);
        }
      }

      return lowestLevelElevation;
    }

    /// <summary>
    /// Get the full path of the file.
    /// </summary>
    /// <param name="path">Input file path</param>
    /// <returns>Full path</returns>
    private string GetFileFullPath(string path)
    {
      var fileFullPath = path;
      if (!Path.IsPathRooted(path))
      {
        fileFullPath = Path.GetDirectoryName(HostApplicationServices.WorkingDatabase.Filename) + "\\" + path;
      }

      fileFullPath = Path.GetFullPath(fileFullPath);

      return fileFullPath;
    }

    /// <summary>
    /// Get the lowest level from the project to which the file is attached.
    /// </summary>
    /// <param name="project">Project for checking</param>
    /// <param name="file">File to be checked</param>
    /// <returns>The lowest level</returns>
    private ProjectLevel? GetLowestLevel(Project project, ProjectFile file)
    {
      ProjectLevel? lowestlevel = null;
      for (int i = 0; i < project.Configuration.Levels.Count; ++i)
      {
        if (project.Configuration.Levels[i] is ProjectLevel level)
        {
          if (file.OnLevel(level.Id))
          {
            if (lowestlevel == null)
            {
              lowestlevel = level;
            }
            else
            {
              if (level.Elevation < lowestlevel.Elevation)
              {
                lowestlevel = level;
              }
            }
          }
        }
      }

      return lowestlevel;
    }

    /// <summary>
    /// Build the xref list based on the current database.
    /// </summary>
    /// <param name="db">Database</param>
    /// <returns>The root of the xref tree</returns>
    private OpXref GenerateXrefTreeIteractively(Database db)
    {
      IDictionary<ObjectId, OpBlockTableRecord> blkTblRecDictionary = new Dictionary<ObjectId, OpBlockTableRecord>();

      TransactionManager tm = db.TransactionManager;
      OpXref rootxref = null;
      using (Transaction trans = tm.StartTransaction())
      {
        BlockTable blkTable = tm.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
        ObjectId rootBlockTableRecordId = blkTable[BlockTableRecord.ModelSpace];
        string rootBlockRecordFileName = db.Filename;
        if (Path.GetExtension(rootBlockRecordFileName).ToUpper() != ".DWG")
        {
          rootBlockRecordFileName = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
        }

        OpBlockTableRecord blkTableRecord = new OpBlockTableRecord(
          rootBlockTableRecordId,
          rootBlockRecordFileName,
          XrefStatus.NotAnXref,
          false);

        blkTblRecDictionary.Add(blkTableRecord.ObjectId, blkTableRecord);

        foreach (ObjectId blkTblRecId in blkTable)
        {
          BlockTableRecord? blkTblRec = tm.GetObject(blkTblRecId, OpenMode.ForRead) as BlockTableRecord;
          if (blkTblRec != null)
          {
            if (blkTblRec.IsFromExternalReference || blkTblRec.IsFromOverlayReference)
            {
              var xrefDatabase = blkTblRec.GetXrefDatabase(false);
              var fileName = blkTblRec.PathName;
              if (null != xrefDatabase)
              {
                fileName = xrefDatabase.Filename;
              }

              blkTableRecord = new OpBlockTableRecord(
                blkTblRec.ObjectId,
                fileName,
                blkTblRec.XrefStatus,
                blkTblRec.IsFromOverlayReference);
              blkTblRecDictionary.Add(blkTableRecord.ObjectId, blkTableRecord);
            }
          }
        }

        var blkRec = tm.GetObject(rootBlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
        rootxref = new OpXref(
          blkRec.Handle,
          blkTblRecDictionary[rootBlockTableRecordId],
          ObjectId.Null,
          null,
          Matrix3d.Identity);
        m_dictionary.Add(rootxref.m_id, rootxref);

        GenerateXrefTreeIteractively(rootxref, rootBlockTableRecordId, tm, blkTblRecDictionary);

        trans.Commit();
      }

      return rootxref;
    }

    /// <summary>
    /// Build the xref list on the target block tabale record.
    /// </summary>
    /// <param name="parent">The root of the xref tree</param>
    /// <param name="blkTblRedId">Block table record</param>
    /// <param name="tm">The database transaction manager</param>
    /// <param name="blkTblRecDictionary">State of block table record with detailed information</param>
    private void GenerateXrefTreeIteractively(
      OpXref parent,
      ObjectId blkTblRedId,
      TransactionManager tm,
      IDictionary<ObjectId, OpBlockTableRecord> blkTblRecDictionary)
    {
      var blkTblRec = tm.GetObject(blkTblRedId, OpenMode.ForRead) as BlockTableRecord;
      foreach (ObjectId blkRefId in blkTblRec)
      {
        var blkRef = tm.GetObject(blkRefId, OpenMode.ForRead) as BlockReference;
        if (blkRef != null)
        {
          if (blkRef.BlockTableRecord.IsValid)
          {
            var tempBlkTblRec = tm.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (tempBlkTblRec != null)
            {
              if (tempBlkTblRec.IsFromExternalReference || tempBlkTblRec.IsFromOverlayReference)
              {
                OpXref xref = new OpXref(blkRef.Handle, blkTblRecDictionary[tempBlkTblRec.ObjectId], blkRef.Id, parent, blkRef.BlockTransform);
                parent.m_children.Add(xref);
                m_dictionary.Add(xref.m_id, xref);

                GenerateXrefTreeIteractively(xref, tempBlkTblRec.ObjectId, tm, blkTblRecDictionary);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Get the root dwg fingerprint GUID.
    /// </summary>
    /// <returns></returns>
    public string GetRootFingerPrintGuid()
    {
      return m_rootFingerPrintGuid;
    }

    /// <summary>
    /// Set the site name of this xref
    /// </summary>
    /// <param name="id">xref id</param>
    public void SetSiteXref(string siteName, int id)
    {
      if (string.IsNullOrEmpty(m_siteName))
      {
        m_siteName = siteName;
      }

      UpdateXref(id, OpXrefCategory.Site, 0);
    }

    /// <summary>
    /// Set the site name of the xrefs.
    /// </summary>
    /// <param name="ids">xrefs</param>
    public void SetSiteXref(string siteName, IList<int> ids)
    {
      foreach (int id in ids)
      {
        SetSiteXref(siteName, id);
      }
    }

    /// <summary>
    /// Set the building name of this xref
    /// </summary>
    /// <param name="id">xref id</param>
    public void SetBuildingXref(string buildingName, int id)
    {
      if (string.IsNullOrEmpty(m_buildingName))
      {
        m_buildingName = buildingName;
      }

      UpdateXref(id, OpXrefCategory.Building, 0);
    }

    /// <summary>
    /// Set the building name of the xrefs.
    /// </summary>
    /// <param name="ids">xrefs</param>
    public void SetBuildingXref(string buildingName, IList<int> ids)
    {
      foreach (int id in ids)
      {
        SetBuildingXref(buildingName, id);
      }
    }

    /// <summary>
    /// Set the storey name of this xref
    /// </summary>
    /// <param name="id">xref id</param>
    public void SetStoreyXref(string storeyName, int id)
    {
      if (!m_storeyNames.Contains(storeyName))
      {
        m_storeyNames.Add(storeyName);
      }

      UpdateXref(id, OpXrefCategory.Storey, m_storeyNames.IndexOf(storeyName));
    }

    /// <summary>
    /// Set the storey name of the xrefs.
    /// </summary>
    /// <param name="ids">xrefs</param>
    public void SetStoreyXref(string storeyName, IList<int> ids)
    {
      foreach (int id in ids)
      {
        SetStoreyXref(storeyName, id);
      }
    }

    /// <summary>
    /// Set the description for the given xref
    /// </summary>
    /// <param name="id">xref id</param>
    /// <param name="description">description</param>
    public void SetXrefDescription(int id, string description)
    {
      if (m_dictionary.ContainsKey(id))
      {
        m_dictionary[id].m_description = description;
      }
    }

    /// <summary>
    /// Set the check stutas for the given xref
    /// </summary>
    /// <param name="id">xref id</param>
    public void SetXrefChecked(int id, bool isChecked)
    {
      if (m_dictionary.ContainsKey(id))
      {
        m_dictionary[id].m_checked = isChecked;
      }
    }

    /// <summary>
    /// Copy the assignment and categary information from the source to the
    /// target xref
    /// </summary>
    /// <param name="toId">source xref</param>
    /// <param name="fromId">target xref</param>
    public void SetToBeTheSame(int toId, int fromId)
    {
      if (m_dictionary.ContainsKey(fromId) && m_dictionary.ContainsKey(toId))
      {
        OpXref from = m_dictionary[fromId];
        OpXref to = m_dictionary[toId];

        SetXrefDescription(to.m_id, from.m_description);
        UpdateXref(to.m_id, from.m_category, from.m_storeyIndex);
      }
    }

    /// <summary>
    /// Get the xref description
    /// </summary>
    /// <param name="id">xref id</param>
    /// <returns>description</returns>
    public string GetXrefDescription(int id)
    {
      var descr = string.Empty;
      if (m_dictionary.ContainsKey(id))
      {
        descr = m_dictionary[id].m_description;
      }

      return descr;
    }

    /// <summary>
    /// Get the xrefs belong to the site
    /// </summary>
    /// <returns>xrefs</returns>
    public IList<int> GetSiteXrefs()
    {
      IList<int> ids = new List<int>();
      foreach (OpXref xref in m_sites)
      {
        ids.Add(xref.m_id);
      }

      return ids;
    }

    /// <summary>
    /// Get the xrefs belong to the building
    /// </summary>
    /// <returns>xrefs</returns>
    public IList<int> GetBuildingXrefs()
    {
      IList<int> ids = new List<int>();
      foreach (OpXref xref in m_buildings)
      {
        ids.Add(xref.m_id);
      }

      return ids;
    }

    /// <summary>
    /// Get the xrefs belong to the storey
    /// </summary>
    /// <param name="index">Storey index</param>
    /// <returns>xrefs</returns>
    public IList<int> GetStoreyXrefs(int index)
    {
      IList<int> ids = new List<int>();
      if (index >= 0 && index < m_storeys.Count)
      {
        foreach (OpXref xref in m_storeys[index])
        {
          ids.Add(xref.m_id);
        }
      }

      return ids;
    }

    /// <summary>
    /// Get the total xref count
    /// </summary>
    /// <returns>xref count</returns>
    public int GetXrefTotalCount()
    {
      int count = 0;

      count += m_sites.Count;
      count += m_buildings.Count;
      foreach (IList<OpXref> storey in m_storeys)
      {
        count += storey.Count;
      }

      return count;
    }

    /// <summary>
    /// Get the site name
    /// </summary>
    /// <returns>site name</returns>
    public string GetSiteName()
    {
      if (m_siteName != null)
      {
        return m_siteName;
      }

      return "";
    }

    /// <summary>
    /// Get the building name
    /// </summary>
    /// <returns>building name</returns>
    public string GetBuildingName()
    {
      if (m_buildingName != null)
      {
        return m_buildingName;
      }

      return "";
    }

    /// <summary>
    /// Get the storey name based on the given index
    /// </summary>
    /// <param name="index">Storey index</param>
    /// <returns>storey name</returns>
    public string GetStoreyName(int index)
    {
      var name = string.Empty;
      if (index >= 0 && index < m_storeys.Count)
      {
        name = m_storeyNames[index];
      }

      return name;
    }

    /// <summary>
    /// Get the total storey count
    /// </summary>
    /// <returns>storey count</returns>
    public int GetStoreyCount()
    {
      return m_storeys.Count;
    }

    /// <summary>
    /// Get the site description
    /// </summary>
    /// <returns>site description</returns>
    public string GetSiteDescription()
    {
      var descr = string.Empty;
      foreach (OpXref descr_xref in m_sites)
      {
        descr = GetXrefDescription(descr_xref.m_id);
        if (!descr.Equals(string.Empty))
        {
          break;
        }
      }

      return descr;
    }

    /// <summary>
    /// Get the building description
    /// </summary>
    /// <returns>building description</returns>
    public string GetBuildingDescription()
    {
      var descr = string.Empty;
      foreach (OpXref descr_xref in m_buildings)
      {
        descr = GetXrefDescription(descr_xref.m_id);
        if (!descr.Equals(string.Empty))
        {
          break;
        }
      }

      return descr;
    }

    /// <summary>
    /// Get the storey description
    /// </summary>
    /// <returns>storey description</returns>
    public string GetStoreyDescription(int index)
    {
      var descr = string.Empty;
      if (index >= 0 && index < m_storeys.Count)
      {
        foreach (OpXref descr_xref in m_storeys[index])
        {
          descr = GetXrefDescription(descr_xref.m_id);
          if (!descr.Equals(string.Empty))
          {
            break;
          }
        }
      }

      return descr;
    }

    /// <summary>
    /// Get the storey dwg GUID.
    /// </summary>
    /// <param name="index">Storey index</param>
    /// <returns></returns>
    public string GetStoreyDwgGUID(int index)
    {
      var guid = string.Empty;
      if (index >= 0 && index < m_storeys.Count)
      {
        foreach (OpXref xref in m_storeys[index])
        {
          string dwgGuid = string.Empty;
          if (null != xref.m_opBlkTblRec.ObjectId.Database)
          {
            dwgGuid = xref.m_opBlkTblRec.ObjectId.Database.FingerprintGuid;
          }

          guid = OpGuidGenerator.FormatBuildingStoreyGuid(dwgGuid, index, m_storeys.Count, xref.m_objectHandle.Value);
          if (!guid.Equals(string.Empty))
          {
            break;
          }
        }
      }

      return guid;
    }

    /// <summary>
    /// Get the matrix for the site
    /// </summary>
    /// <returns>the matrix</returns>
    public Matrix3d GetSiteTransformation()
    {
      Matrix3d mat = Matrix3d.Identity;
      if (m_sites.Count != 0)
      {
        mat = new Matrix3d(m_sites[0].m_transformation.ToArray());
      }

      return mat;
    }

    /// <summary>
    /// Get the matrix for the building
    /// </summary>
    /// <returns>the matrix</returns>
    public Matrix3d GetBuildingTransformation()
    {
      Matrix3d mat = Matrix3d.Identity;
      if (m_buildings.Count != 0)
      {
        mat = new Matrix3d(m_buildings[0].m_transformation.ToArray());
      }

      return mat;
    }

    /// <summary>
    /// Get the matrix for the storey
    /// </summary>
    /// <param name="index">The storey index</param>
    /// <returns>the matrix</returns>
    public Matrix3d GetStoreyTransformation(int index)
    {
      Matrix3d mat = Matrix3d.Identity;
      if (index >= 0 && index < m_storeys.Count && m_storeys[index].Count != 0)
      {
        mat = new Matrix3d(m_storeys[index][0].m_transformation.ToArray());
      }

      return mat;
    }

    /// <summary>
    /// Get the matrix for the target xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>the matrix</returns>
    public Matrix3d GetXrefTransformation(int id)
    {
      Matrix3d matrix = Matrix3d.Identity;
      if (m_dictionary.ContainsKey(id))
      {
        OpXref xref = m_dictionary[id];
        matrix = xref.m_transformation;

        switch (xref.m_category)
        {
          case OpXrefCategory.Site:
            Matrix3d siteMatrix = this.GetSiteTransformation();
            siteMatrix = siteMatrix.Inverse();
            matrix = matrix.PreMultiplyBy(siteMatrix);
            break;
          case OpXrefCategory.Building:
            Matrix3d buildingMatrix = this.GetBuildingTransformation();
            buildingMatrix = buildingMatrix.Inverse();
            matrix = matrix.PreMultiplyBy(buildingMatrix);
            break;
          case OpXrefCategory.Storey:
            Matrix3d storeyMatrix = this.GetStoreyTransformation(xref.m_storeyIndex);
            storeyMatrix = storeyMatrix.Inverse();
            matrix = matrix.PreMultiplyBy(storeyMatrix);
            break;
          default:
            break;
        }
      }

      return matrix;
    }

    /// <summary>
    /// Get the BlockTableRecord id for this xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>BlockTableRecord id</returns>
    public ObjectId GetXrefBlockTableRecordId(int id)
    {
      ObjectId objId = ObjectId.Null;
      if (m_dictionary.ContainsKey(id))
      {
        objId = m_dictionary[id].m_opBlkTblRec.ObjectId;
      }

      return objId;
    }

    /// <summary>
    /// Get the BlockReference id for this xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>BlockReference id</returns>
    public ObjectId GetXrefBlockReferenceId(int id)
    {
      ObjectId objId = ObjectId.Null;
      if (m_dictionary.ContainsKey(id))
      {
        objId = m_dictionary[id].m_blkRefId;
      }

      return objId;
    }

    /// <summary>
    /// Get the dwg file name of this xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>dwg file name</returns>
    public string GetXrefFileName(int id)
    {
      var fileName = string.Empty;
      if (m_dictionary.ContainsKey(id))
      {
        fileName = m_dictionary[id].m_opBlkTblRec.FileName;
      }

      return fileName;
    }

    /// <summary>
    /// Get the xref status
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>xref status</returns>
    public XrefStatus GetXrefStatus(int id)
    {
      var status = XrefStatus.Unresolved;
      if (m_dictionary.ContainsKey(id))
      {
        status = m_dictionary[id].m_opBlkTblRec.XrefStatus;
      }

      return status;
    }

    /// <summary>
    /// Retrieve whether the block table record comes from an overlay xref.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool GetOverlayStatus(int id)
    {
      var status = false;
      if (m_dictionary.ContainsKey(id))
      {
        status = m_dictionary[id].m_opBlkTblRec.IsOverlay;
      }

      return status;
    }

    /// <summary>
    /// Get the repository root xref
    /// </summary>
    /// <returns>root xref id</returns>
    public int GetRoot()
    {
      return m_root.m_id;
    }

    /// <summary>
    /// Get the child xrefs of the given xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>xref children</returns>
    public IList<int> GetChildXrefs(int id)
    {
      IList<int> ids = new List<int>();
      if (m_dictionary.ContainsKey(id))
      {
        OpXref xref = m_dictionary[id];
        foreach (OpXref child in xref.m_children)
        {
          ids.Add(child.m_id);
        }
      }

      return ids;
    }

    /// <summary>
    /// Get the child xreffiles of the given xref
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>xref files</returns>
    public IList<string> GetChildXrefFileNames(int id)
    {
      IList<string> fileNames = new List<string>();
      if (m_dictionary.ContainsKey(id))
      {
        OpXref xref = m_dictionary[id];
        foreach (OpXref child in xref.m_children)
        {
          fileNames.Add(child.m_opBlkTblRec.FileName);
        }
      }

      return fileNames;
    }

    /// <summary>
    /// Update the category and index of the xref.
    /// </summary>
    /// <param name="id">The xid</param>
    /// <param name="cat">The category</param>
    /// <param name="catIndex">The index</param>
    private void UpdateXref(int id, OpXrefCategory cat, int catIndex)
    {
      if (m_dictionary.ContainsKey(id))
      {
        OpXref xref = m_dictionary[id];
        xref.m_category = cat;
        xref.m_storeyIndex = catIndex;
      }
    }

    /// <summary>
    /// This method should be called whenever the Xref asignment are changed.<br/>
    /// This method will redistribute the Xrefs into a list of buildings
    /// and a list of storeys internal to this class.
    /// </summary>
    public void RefreshRepository()
    {
      m_sites.Clear();
      m_buildings.Clear();
      m_storeys.Clear();

      for (int i = 0; i < m_storeyNames.Count; ++i)
      {
        IList<OpXref> storey = new List<OpXref>();
        m_storeys.Add(storey);
      }

      UpdateMemberList(m_root);
    }

    /// <summary>
    /// Update the member lists based on the hierarchy of the xrefs.
    /// </summary>
    /// <param name="xref"></param>
    private void UpdateMemberList(OpXref xref)
    {
      switch (xref.m_category)
      {
        case OpXrefCategory.Site:
          xref.m_assignment = m_siteName;
          m_sites.Add(xref);
          break;
        case OpXrefCategory.Building:
          xref.m_assignment = m_buildingName;
          m_buildings.Add(xref);
          break;
        case OpXrefCategory.Storey:
          xref.m_assignment = m_storeyNames[xref.m_storeyIndex];
          m_storeys[xref.m_storeyIndex].Add(xref);
          break;
        default:
          if (xref.m_checked)
          {
            xref.m_assignment = string.Empty;
            xref.m_description = string.Empty;
          }

          break;
      }

      foreach (OpXref child in xref.m_children)
      {
        UpdateMemberList(child);
      }
    }

    /// <summary>
    /// Get the id of all descendents of the given id.
    /// </summary>
    /// <param name="id">The xref id</param>
    /// <returns>The ids array</returns>
    public IList<int> GetAllDescendents(int id)
    {
      List<int> descendents = new();
      if (m_dictionary.ContainsKey(id))
      {
        OpXref xref = m_dictionary[id];

        descendents.Add(xref.m_id); // add itself

        foreach (OpXref child in xref.m_children)
        {
          descendents.AddRange(GetAllDescendents(child.m_id));
        }
      }

      return descendents;
    }

    /// <summary>
    /// Get the descendent dwg names of the speicfied id
    /// </summary>
    /// <param name="id">The Xref id</param>
    /// <returns>The dwg name array</returns>
    public IList<string> GetAllDescendentFileNames(int id)
    {
      IList<int> ids = GetAllDescendents(id);

      IList<string> fileNames = new List<string>();

      foreach (int iddsc in ids)
      {
        if (m_dictionary.ContainsKey(iddsc))
        {
          OpXref xref = m_dictionary[iddsc];
          fileNames.Add(xref.m_opBlkTblRec.FileName);
        }
      }

      return fileNames;
    }

    /// <summary>
    /// Query if this xrefs is selected or not
    /// </summary>
    /// <param name="id">The id of this xref</param>
    /// <returns>true or false</returns>
    public bool IsXrefChecked(int id)
    {
      bool check = false;
      if (m_dictionary.ContainsKey(id))
      {
        check = m_dictionary[id].m_checked;
      }

      return check;
    }

    /// <summary>
    /// Get the assignment for the target xref
    /// </summary>
    /// <param name="id">xref id</param>
    /// <returns>assignment</returns>
    public string GetXrefAssignment(int id)
    {
      var assignment = string.Empty;
      if (m_dictionary.ContainsKey(id))
      {
        assignment = m_dictionary[id].m_assignment;
      }

      return assignment;
    }

    /// <summary>
    /// Set the assignment for the target xref
    /// </summary>
    /// <param name="id">xref id</param>
    /// <param name="sAssignment">assignment</param>
    public void SetXrefAssignment(int id, string sAssignment)
    {
      if (m_dictionary.ContainsKey(id))
      {
        m_dictionary[id].m_assignment = sAssignment;
      }
    }

    /// <summary>
    /// Check if the xref is valid.
    /// </summary>
    /// <param name="iXrefId"></param>
    /// <returns></returns>
    public bool IsXrefValid(int iXrefId)
    {
      Autodesk.AutoCAD.DatabaseServices.XrefStatus status = GetXrefStatus(iXrefId);
      switch (status)
      {
        case XrefStatus.NotAnXref:
        case XrefStatus.Resolved:
          return true;

        case XrefStatus.FileNotFound:
        case XrefStatus.Unreferenced:
        case XrefStatus.Unloaded:
        case XrefStatus.Unresolved:
          return false;
      }

      return false;
    }

    public double StoreyOffset
    {
      get
      {
        return m_storeyOffset;
      }
    }

    /// <summary>
    /// Compare the xref tree of this repository with another one.
    /// </summary>
    /// <param name="anotherRep">The other repository</param>
    /// <returns>true if both trees are equivalent</returns>
    public bool IsLogicallyEquivalentTo(ref OpDwgRepository anotherRep)
    {
      OpXref thisRoot = m_dictionary[GetRoot()];
      OpXref anotherRoot = anotherRep.m_dictionary[anotherRep.GetRoot()];
      return thisRoot.IsLogicallyEquivalentTo(ref anotherRoot);
    }

    /// <summary>
    /// Copy the block table record ids from another equivalent repository.
    /// </summary>
    /// <param name="anotherRep">The source repository</param>
    public void CopyTransientData(ref OpDwgRepository anotherRep)
    {
      if (IsLogicallyEquivalentTo(ref anotherRep))
      {
        OpXref destination = m_dictionary[GetRoot()];
        OpXref source = anotherRep.m_dictionary[anotherRep.GetRoot()];
        CopyTransientData(ref source, ref destination);
      }
    }

    /// <summary>
    /// Reset the assignment, category, check state and description of all xrefs.
    /// </summary>
    public void ClearData()
    {
      foreach (KeyValuePair<int, OpXref> entry in m_dictionary)
      {
        entry.Value.m_assignment = string.Empty;
        entry.Value.m_category = OpXrefCategory.Default;
        entry.Value.m_checked = true;
        entry.Value.m_description = string.Empty;
      }
    }

    /// <summary>
    /// Copy the block table record ids from the source xref tree to the destination xref tree.
    /// </summary>
    /// <param name="source">The source xref</param>
    /// <param name="destination">The destination xref</param>
    private void CopyTransientData(ref OpXref source, ref OpXref destination)
    {
      destination.m_opBlkTblRec.ObjectId = source.m_opBlkTblRec.ObjectId;
      for (int i = 0; i < System.Math.Min(source.m_children.Count, destination.m_children.Count); ++i)
      {
        OpXref sourceChild = source.m_children[i];
        OpXref destinationChild = destination.m_children[i];
        CopyTransientData(ref sourceChild, ref destinationChild);
      }
    }

    /// <summary>
    /// Struct to strip down the BlockTableRecord and some information
    /// </summary>
    private class OpBlockTableRecord
    {
      private ObjectId m_id;
      private string m_fileName;
      private XrefStatus m_status;
      private bool m_bIsOverlay; // Whether the block table reocrd come from Overlay XRef

      public ObjectId ObjectId
      {
        get
        {
          return m_id;
        }

        set
        {
          m_id = value;
        }
      }

      public string FileName
      {
        get
        {
          return m_fileName;
        }
      }

      public XrefStatus XrefStatus
      {
        get
        {
          return m_status;
        }
      }

      public bool IsOverlay
      {
        get
        {
          return m_bIsOverlay;
        }
      }

      public OpBlockTableRecord(ObjectId id, string fileName, XrefStatus status, bool isOverlay)
      {
        m_id = id;
        m_fileName = ToFullPathFileName(fileName);
        m_status = status;
        m_bIsOverlay = isOverlay;
      }

      public bool IsEqual(OpBlockTableRecord anotherRecord)
      {
        return m_fileName == anotherRecord.m_fileName;
      }

      private string ToFullPathFileName(string fileName)
      {
        string fullPath = fileName;
        try
        {
          var fi = new FileInfo(fileName);
          fullPath = fi.FullName;
        }
        catch (Exception)
        {
          fullPath = fileName;
        }

        return fullPath;
      }
    }

    /// <summary>
    /// Xref's category.
    /// </summary>
    private enum OpXrefCategory
    {
      Site,
      Building,
      Storey,
      Default,
    }

    /// <summary>
    /// This calss strips down the block reference and block table record<br/>
    /// that define an xref. Also, it uses this dwg to represent information from<br/>
    /// the CUI dialog, including : assignment, description, and selected.
    /// </summary>
    private class OpXref
    {
      public OpBlockTableRecord m_opBlkTblRec;
      public Matrix3d m_transformation;
      public ObjectId m_blkRefId;

      public OpXrefCategory m_category;
      public int m_storeyIndex;

      public OpXref m_parent;
      public IList<OpXref> m_children;

      public int m_id;
      public Handle m_objectHandle;

      public string m_assignment;
      public string m_description;
      public bool m_checked;

      private static int IdGenerator;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="opBlkTblRec">Operational block table record</param>
      /// <param name="parent">The parent</param>
      /// <param name="transRelToParent">Transformation relative to the parent</param>
      public OpXref(Handle objectHandle, OpBlockTableRecord opBlkTblRec, ObjectId blkRefId, OpXref? parent, Matrix3d transRelToParent)
      {
        m_objectHandle = objectHandle;
        m_opBlkTblRec = opBlkTblRec;
        m_parent = parent;
        m_blkRefId = blkRefId;

        m_assignment = string.Empty;
        m_description = string.Empty;
        m_checked = true;
        m_category = OpXrefCategory.Default;
        m_storeyIndex = 0;
        m_children = new List<OpXref>();
        m_transformation = GenerateTransformation(parent, transRelToParent);
        m_id = GenerateId();
      }

      /// <summary>
      /// Reset all the static members to default.
      /// </summary>
      public static void Reset()
      {
        IdGenerator = 0;
      }

      /// <summary>
      /// Generate the id for this xref.
      /// </summary>
      /// <returns></returns>
      private int GenerateId()
      {
        return IdGenerator++;
      }

      /// <summary>
      /// Compare the childreen between the two xrefs.
      /// </summary>
      /// <param name="anotherXref"></param>
      /// <returns></returns>
      public bool IsLogicallyEquivalentTo(ref OpXref anotherXref)
      {
        bool equal = false;
        if (m_objectHandle == anotherXref.m_objectHandle && m_opBlkTblRec.IsEqual(anotherXref.m_opBlkTblRec) && m_children.Count == anotherXref.m_children.Count)
        {
          bool falseDetected = false;
          for (int i = 0; i < m_children.Count; ++i)
          {
            OpXref anotherChild = anotherXref.m_children[i];
            if (!m_children[i].IsLogicallyEquivalentTo(ref anotherChild))
            {
              falseDetected = true;
              break;
            }
          }

          if (!falseDetected)
          {
            equal = true;
          }
        }

        return equal;
      }

      /// <summary>
      /// Generate the transformation relative to the absolute world coordinate
      /// </summary>
      /// <param name="parent">The parent</param>
      /// <param name="transRelToParent">The transformation relative to the parent</param>
      private Matrix3d GenerateTransformation(OpXref? parent, Matrix3d transRelToParent)
      {
        Matrix3d ret = new Matrix3d(transRelToParent.ToArray());
        if (parent != null)
        {
          ret = ret.PreMultiplyBy(parent.m_transformation);
        }

        return ret;
      }

      /// <summary>
      /// Verifies that the Xref File Reference contains Aecc objects
      /// </summary>
      /// <returns></returns>
      /// <param name="tm"></param>
      public bool ContainsAeccObjects(TransactionManager tm)
      {
        try
        {
          var xrefBlockTable = tm.GetObject(this.m_opBlkTblRec.ObjectId, OpenMode.ForRead) as BlockTableRecord;

          // Loop through the database of the Xref and check if it contains Aec objects.
          foreach (ObjectId objId in xrefBlockTable)
          {
            var obj = tm.GetObject(objId, OpenMode.ForRead);
            string objName = obj.GetRXClass().Name;

            if (objName.StartsWith("Aecc", StringComparison.Ordinal))
            {
              return true;
            }
          }

          foreach (var child in this.m_children)
          {
            if (child.ContainsAeccObjects(tm))
            {
              return true;
            }
          }
        }
        catch (Exception ex)
        {
          AppLogger.LogException(ex);
        }

        return false;
      }
    }

    /// <summary>
    /// Check whether there are AEC objects in the drawings.
    /// </summary>
    /// <returns></returns>
    public bool ContainsAeccObjects()
    {
      bool bContainsAeccObjects = false;
      var db = HostApplicationServices.WorkingDatabase;
      var tm = db.TransactionManager;
      using (var trans = tm.StartTransaction())
      {
        bContainsAeccObjects = m_root.ContainsAeccObjects(tm);
        trans.Commit();
      }

      return bContainsAeccObjects;
    }

    public string ProjectName { get => m_projectName; set => m_projectName = value; }
    public string ProjectNumber { get => m_projectNumber; set => m_projectNumber = value; }
    public bool IsRootBelongToProject { get => m_bRootBelongToProject; }
  }
}
