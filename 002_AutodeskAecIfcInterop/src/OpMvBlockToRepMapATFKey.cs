using System;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Cache key of a multi-view block built from one representation map of the ATF cache, by its node id
  /// </summary>
  internal class OpMvBlockToRepMapATFKey : IKey
  {
    private string m_id;

    public string ID
    {
      get { return m_id; }
    }

    public OpMvBlockToRepMapATFKey(string repMapId)
    {
      m_id = repMapId ?? string.Empty;
    }

    public override bool Equals(object obj)
    {
      OpMvBlockToRepMapATFKey key = obj as OpMvBlockToRepMapATFKey;
      return key != null && String.Equals(ID, key.ID, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
      return ID.GetHashCode();
    }

    public override string ToString()
    {
      return String.Format("Representation map {0}", ID);
    }
  }
}
