using System;
using System.Collections.Generic;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Cache key of a multi-view block built from a list of mapped items: two keys are equal
  /// when their sorted strings describing the mapped items are equal
  /// </summary>
  internal abstract class OpMvBlockToMapItemsBaseKey : IKey
  {
    private IList<string> m_mappedStrings = new List<string>();

    protected IList<string> MappedStrings
    {
      get { return m_mappedStrings; }
      set { m_mappedStrings = value ?? new List<string>(); }
    }

    public override bool Equals(object obj)
    {
      if (obj == null || GetType() != obj.GetType())
        return false;

      OpMvBlockToMapItemsBaseKey key = (OpMvBlockToMapItemsBaseKey)obj;
      if (MappedStrings.Count != key.MappedStrings.Count)
        return false;

      for (int i = 0; i < MappedStrings.Count; i++)
      {
        if (!String.Equals(MappedStrings[i], key.MappedStrings[i], StringComparison.Ordinal))
          return false;
      }
      return true;
    }

    public override int GetHashCode()
    {
      int hash = 17;
      foreach (string s in MappedStrings)
        hash = hash * 31 + (s == null ? 0 : s.GetHashCode());
      return hash;
    }

    public override string ToString()
    {
      return String.Join(";", MappedStrings);
    }
  }
}
