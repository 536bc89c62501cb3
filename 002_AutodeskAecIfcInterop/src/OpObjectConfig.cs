/*
 * Holds per-object settings for import and export: two inclusion flags and a list of display
 * representations with one marked primary. Cleanup returns everything to the state the field
 * initializers give a new instance.
 */
using System.Collections.Generic;
using Autodesk.Aec.DatabaseServices;

#nullable disable
namespace Autodesk.Aec.Ifc.Interop
{
  public class OpObjectConfig
  {
    bool m_toBeImported = true; 
    bool m_toBeExported = true; 
    IList<DisplayRepresentation> m_DisplayRepList = new List<DisplayRepresentation>(); 
    DisplayRepresentation m_primaryDisplayRep;

    public bool ToBeImported
    {
      get 
      {
        return m_toBeImported; 
      }
      set 
      {
        m_toBeImported = value; 
      }
    }
    public bool ToBeExported
    {
      get 
      {
        return m_toBeExported; 
      }
      set 
      {
        m_toBeExported = value; 
      }
    }

    public DisplayRepresentation PrimaryDisplayRep
    {
      get 
      {
        return m_primaryDisplayRep;
      }
      set 
      {
        m_primaryDisplayRep = value;
      }
    }
    public IList<DisplayRepresentation> DisplayRepList
    {
      get 
      {
        return m_DisplayRepList; 
      }
      // The setter replaces the list reference, so Cleanup later clears whatever list was
      // assigned, including one the caller still holds.
      set 
      {
        m_DisplayRepList = value;
      }
    }

    public void Cleanup()
    {
      DisplayRepList.Clear();
      PrimaryDisplayRep = null;
      ToBeExported = true;
      ToBeImported = true;
    }
  }
}
