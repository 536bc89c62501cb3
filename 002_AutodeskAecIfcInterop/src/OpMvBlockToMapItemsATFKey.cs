/*
 * Turns the mapped cache nodes into a sorted list of their Id strings and stores it in
 * MappedStrings.
 */
using System.Collections.Generic;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
  internal class OpMvBlockToMapItemsATFKey : OpMvBlockToMapItemsBaseKey
  {
    public OpMvBlockToMapItemsATFKey(IList<AecIfcCacheNode> mappedItems)
    {
      List<string> mappedInfo = new List<string>();
      foreach (AecIfcCacheNode mappedItem in mappedItems)
      {
        mappedInfo.Add(mappedItem.Id);
      }
      // Sorting makes the result independent of the input order.
      mappedInfo.Sort();
      MappedStrings = mappedInfo;
    }
  }
}
