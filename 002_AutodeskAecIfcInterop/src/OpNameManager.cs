using System.Collections.Generic;
using Autodesk.Aec.Ifc.Common.Interface;
using Entity = Autodesk.Aec.DatabaseServices.Entity;
using DictionaryRecord = Autodesk.Aec.DatabaseServices.DictionaryRecord;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Names the exported AEC objects that have no IFC name: after their style, or after their kind,
  /// numbered from the second object of one class and base name on: "Standard", "Standard (2)", ...
  /// </summary>
  class OpNameManager : ICleanable, IInitializable, IRegistable
  {
    static OpNameManager m_instance = new OpNameManager();
    IDictionary<string, int> m_nameCounters = new Dictionary<string, int>();

    private OpNameManager()
    {
    }

    public static OpNameManager GetInstance()
    {
      return m_instance;
    }

    /// <summary>
    /// Name after the style of the object, or after the given kind when the style has no name
    /// </summary>
    public string GetName(Entity entity, DictionaryRecord style, string sKindName)
    {
      string sBaseName = (style == null || string.IsNullOrEmpty(style.Name)) ? sKindName : style.Name;
      return GetUniqueName(entity, sBaseName);
    }

    /// <summary>
    /// Name after the given kind of object
    /// </summary>
    public string GetName(Entity entity, string sKindName)
    {
      return GetUniqueName(entity, sKindName);
    }

    private string GetUniqueName(Entity entity, string sBaseName)
    {
      sBaseName = sBaseName ?? string.Empty;
      string key = (entity == null ? string.Empty : entity.GetRXClass().Name) + "|" + sBaseName.ToUpper();
      int nValue;
      if (m_nameCounters.TryGetValue(key, out nValue))
      {
        m_nameCounters[key] = ++nValue;
        return string.Format("{0} ({1})", sBaseName, nValue);
      }

      m_nameCounters.Add(key, 1);
      return sBaseName;
    }

    #region IRegistable members
    public void RegisterMe()
    {
      OpCleanupController.GetInstance().RegisterIntialize(this);
      OpCleanupController.GetInstance().RegisterStorey(this);
    }
    #endregion

    #region ICleanable members
    public void Cleanup()
    {
      m_nameCounters.Clear();
    }
    #endregion

    #region IInitializable members
    public void Initialize()
    {
      m_nameCounters.Clear();
    }
    #endregion
  }
}
