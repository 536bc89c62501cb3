using System;
using Autodesk.Aec.Ifc.FrameWork;
using Autodesk.Aec.Ifc.Interop.CacheManagement;

namespace Autodesk.Aec.Ifc.Interop
{
  /// <summary>
  /// Cache key of a multi-view block built from one representation map of the IFC file, by its IFC line
  /// </summary>
  internal class OpMvBlockToRepMapQUALENIXKey : IKey
  {
    private ulong m_lineNumber;

    public ulong LineNumber
    {
      get { return m_lineNumber; }
    }

    public OpMvBlockToRepMapQUALENIXKey(FwRepresentationMap repMap)
    {
      m_lineNumber = repMap == null ? 0 : repMap.GetOdIfcLineNumber();
    }

    public override bool Equals(object obj)
    {
      OpMvBlockToRepMapQUALENIXKey key = obj as OpMvBlockToRepMapQUALENIXKey;
      return key != null && LineNumber == key.LineNumber;
    }

    public override int GetHashCode()
    {
      return LineNumber.GetHashCode();
    }

    public override string ToString()
    {
      return String.Format("Representation map at IFC line {0}", LineNumber);
    }
  }
}
