/*
 * Holds one shared set of IFC export resources behind a lazily created instance: pools of
 * addresses, persons, organizations and person-and-organization pairs, a single address, owner
 * history, one building record and project-to-actor links. UpdateBuildingIfos fills the building
 * record from a drawing database. Validate checks the person-and-organization pairs and actor
 * links. RegisterMe hands the instance to OpCleanupController for both initialization and overall
 * cleanup. Cleanup disposes and empties the held objects and leaves the building slot null, so
 * Initialize must run before IfcBuilding is read again.
 */
using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.Ifc.Interop
{
  public class OpResourceManager : ICleanable, IInitializable, IRegistable
  {
    /// <summary>
    /// Created on the first GetInstance call; every later call returns that same object, so all
    /// callers share one set of resources.
    /// </summary>
    private static OpResourceManager m_instance;
    public static OpResourceManager GetInstance()
    {
      if (m_instance == null)
      {
        m_instance = new OpResourceManager();
      }
      return m_instance;
    }

    string drawing = String.Empty;

    AddressResource resAddr = new AddressResource();
    PersonResource resPerson = new PersonResource();
    OrganizationResource resOrganization = new OrganizationResource();
    PersonAndOrganizationResource resPersonAndOrganization = new PersonAndOrganizationResource();
    IfcAddress ifcAddress = new IfcAddress();
    IfcOwnerHistory ifcOwnerHistory = new IfcOwnerHistory();
    /// <summary>
    /// Always holds exactly one element, which IfcBuilding reads at index 0; Cleanup and Initialize
    /// replace that element rather than removing it, so the list must never be emptied.
    /// </summary>
    IList<IfcBuildingProperty> bldInfos = new List<IfcBuildingProperty>();
    IList<IfcRelAssignsToActor> projectToActors = new List<IfcRelAssignsToActor>();


    private OpResourceManager()
    {
      // Seeds slot 0 so IfcBuilding returns a record even before Initialize has run.
      bldInfos.Add( new IfcBuildingProperty());
    }

    public String Drawing
    {
      get { return drawing; }
      set { drawing = value; }
    }

    public AddressResource AddressRes
    {
      get { return resAddr; }
    }

    public PersonResource PersonRes
    {
      get { return resPerson; }
    }

    public OrganizationResource OrganizationRes
    {
      get { return resOrganization; }
    }

    public PersonAndOrganizationResource PersonAndOrganizationRes
    {
      get { return resPersonAndOrganization; }
    }

    public IfcAddress IfcAddress
    {
      get { return ifcAddress; }
    }
    public IfcOwnerHistory IfcOwnerHistory
    {
        get { return ifcOwnerHistory; }
    }
    public IfcBuildingProperty IfcBuilding
    {
      get
      {
        // Returns null after Cleanup until Initialize puts a fresh record back in the slot.
        return bldInfos[0];
      }
    }

    public IList<IfcRelAssignsToActor> ProjectToActors
    {
      get { return projectToActors; }
    }

    public void UpdateBuildingIfos(Database db)
    {
      double dtmpA = 0.0, dtmpB = 0.0;
      string sGUID, sName;
      string sLongName, sComposition, sDescription, sName2, sObjectType;
      Autodesk.Aec.Ifc.FrameWork.enumCompositionType iCompositionType = Autodesk.Aec.Ifc.FrameWork.enumCompositionType.ELEMENT;
      // Every building field written below comes from this one call; the first double becomes
      // ElevationOfRefHeight and the second ElevationOfTerrain.
      OpHostExtendedDataHelper.GetBuildingAttributes(db,
        out sGUID, out sName,
        out sDescription, out sLongName, out sName2,
        out iCompositionType,
        out dtmpA, out dtmpB);
      this.IfcBuilding.GUID = sGUID;
      this.IfcBuilding.LongName = sLongName;
      // Maps the framework enum onto the display enum: COMPLEX and PARTIAL map by name, and any
      // other value, including ELEMENT, becomes ELEMENT.
      this.IfcBuilding.CompositionType = iCompositionType == Autodesk.Aec.Ifc.FrameWork.enumCompositionType.COMPLEX ? IfcBuildingProperty.enumCompositionTypeDisplay.COMPLEX
        : iCompositionType == Autodesk.Aec.Ifc.FrameWork.enumCompositionType.PARTIAL ? IfcBuildingProperty.enumCompositionTypeDisplay.PARTIAL : IfcBuildingProperty.enumCompositionTypeDisplay.ELEMENT;
      this.IfcBuilding.ElevationOfRefHeight = dtmpA;
      this.IfcBuilding.ElevationOfTerrain = dtmpB;
      this.IfcBuilding.Description = sDescription;
      this.IfcBuilding.ObjectType = sName2;
      this.IfcBuilding.Name = sName;
      // get property sets
      var propertySet = OpHostExtendedDataHelper.GetBuildingPropertySet(db);
      Autodesk.Aec.Ifc.FrameWork.FwElementQuantity quantity = null;
      var quantityList = OpHostExtendedDataHelper.GetBuildingQuantitySets(db); 
      // Only the first quantity set is passed on; when the database has none, null is passed with
      // the property set.
      if (quantityList.Count > 0)
      {
        quantity = quantityList[0];
      }
      this.IfcBuilding.setSpecialPropertySets(propertySet, quantity);
    }
    /// <summary>
    /// Returns the first problem found, or null when every check passes. Person-and-organization
    /// pairs are checked first, then project actor links, so a bad pair is reported even when an
    /// actor link is also bad.
    /// </summary>
    public ResErrInfo Validate()
    {
      IList<IfcPersonAndOrganization> personAndOrganizations = this.PersonAndOrganizationRes.PersonAndOrganizations;
      foreach (IfcPersonAndOrganization oPersonAndOrg in personAndOrganizations)
      {
        // Unreferenced pairs are skipped, so an incomplete pair that nothing refers to does not
        // fail validation.
        if (oPersonAndOrg.IsReferred())
        {
          if ((oPersonAndOrg.Person == null) || (oPersonAndOrg.Organization == null))
          {
            return new ResErrInfo(oPersonAndOrg.ResName,
                                    String.Format(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportAssignment.MSG_WARNING_INVALID_RESOURCE_MAININSTRUCTION,
                                    "IfcPersonAndOrganization", oPersonAndOrg.ResName),
                                    Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon.MSG_ERR_INVALID_IFCPERSONANDORGANIZATION);
          }
        }
      }
      // Any actor link without a relating actor fails, whether or not it is referenced.
      foreach (IfcRelAssignsToActor toActor in this.ProjectToActors)
      {
        if (toActor.RelatingActor == null)
        {
          return new ResErrInfo(toActor.ResName,
                                  String.Format(Autodesk.Aec.Ifc.Interop.res.AecIfcDialogExportAssignment.MSG_WARNING_INVALID_RESOURCE_MAININSTRUCTION,
                                  "Project Actor", toActor.ResName),
                                  Autodesk.Aec.Ifc.Interop.res.AecIfcInteropCommon.MSG_ERR_INVALID_PROJECTACTOR);
        }
      }

      return null;
    }

    #region IRegistable Members
    public void RegisterMe()
    {
      // The same instance is registered twice, so the controller can call both Initialize and
      // Cleanup on it.
      OpCleanupController.GetInstance().RegisterIntialize(this);
      OpCleanupController.GetInstance().RegisterOverall(this);
    }
    #endregion

    #region ICleanable Members
    /// <summary>
    /// Disposes each pooled item before clearing its list, then disposes and nulls the single
    /// address and owning user when present.
    /// </summary>
    public void Cleanup()
    {
      foreach (IfcAddressBase oAddr in resAddr.Addresses)
      {
        oAddr.Dispose();
      }
      resAddr.Addresses.Clear();

      foreach (IfcPerson oPerson in resPerson.Persons)
      {
        oPerson.Dispose();
      }
      resPerson.Persons.Clear();

      foreach (IfcOrganization oOrg in resOrganization.Organizations)
      {
        oOrg.Dispose();
      }
      resOrganization.Organizations.Clear();

      foreach (IfcPersonAndOrganization oPersonAndOrg in resPersonAndOrganization.PersonAndOrganizations)
      {
        oPersonAndOrg.Dispose();
      }
      resPersonAndOrganization.PersonAndOrganizations.Clear();

      if (this.IfcAddress.Address != null)
      {
        this.IfcAddress.Address.Dispose();
        this.IfcAddress.Address = null;
      }

      if (this.IfcOwnerHistory.OwningUser != null)
      {
        this.IfcOwnerHistory.OwningUser.Dispose();
        this.IfcOwnerHistory.OwningUser = null;
      }

      foreach (IfcRelAssignsToActor toActor in this.ProjectToActors)
      {
        toActor.Dispose();
      }
      projectToActors.Clear();
      // The slot is set to null instead of removed, keeping the list count at one for Initialize
      // to refill.
      bldInfos[0] = null;
    }
    #endregion

    #region IInitializable Members
    /// <summary>
    /// Clears the pools and references without disposing them. This is suited to a fresh start or
    /// to running after Cleanup, which has already disposed everything.
    /// </summary>
    public void Initialize()
    {
      drawing = String.Empty;
      resAddr.Addresses.Clear();
      resPerson.Persons.Clear();
      resOrganization.Organizations.Clear();
      resPersonAndOrganization.PersonAndOrganizations.Clear();
      ifcAddress.Address = null;
      ifcOwnerHistory.OwningUser = null;
      projectToActors.Clear();
      bldInfos[0] = new IfcBuildingProperty();
    }
    #endregion

  }
}
