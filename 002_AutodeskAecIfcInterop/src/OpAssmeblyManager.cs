/*
 * Keeps one shared instance that collects assemblies in a list and carries a boolean flag. Callers
 * get it through GetInstance, append with Add and empty the list with Initialize, which the
 * private constructor also runs once.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Autodesk.Aec.Ifc.Interop
{  
  class OpAssmeblyManager
  {
    static OpAssmeblyManager m_Instance = new OpAssmeblyManager();
    IList<Assembly> m_otherInterops = new List<Assembly>();
    bool m_c3dFound = false;

    #region Accessors
    public IList<Assembly> OtherInterops
    {
        get 
        {
          return m_otherInterops;
        }
    }

    #endregion

    private OpAssmeblyManager()
    {
      Initialize();
    }
    public void Initialize()
    {
      m_otherInterops.Clear();
    }
    public void Add(Assembly assembly)
    {
      m_otherInterops.Add(assembly);
    }
    public static OpAssmeblyManager GetInstance()
    {
      return m_Instance;
    }

    public bool Civil3DInstalled
    {
        get { return m_c3dFound; }
        set { m_c3dFound = value; }
    }
  }
}
