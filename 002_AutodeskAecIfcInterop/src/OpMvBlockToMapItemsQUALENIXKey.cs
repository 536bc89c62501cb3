/*
 * Builds one string per mapped geometry from its axes' hash codes, its resolved scales, its
 * origin's hash code and its mapping source line number, then sorts the strings into
 * MappedStrings. Null axes default to unit X, Y and Z.
 */
using System.Collections.Generic;
using Autodesk.Aec.Ifc.FrameWork;

namespace Autodesk.Aec.Ifc.Interop
{
  internal class OpMvBlockToMapItemsQUALENIXKey : OpMvBlockToMapItemsBaseKey
  {
    public OpMvBlockToMapItemsQUALENIXKey(IList<FwMappedGeometry> mappedItems)
    {
      List<string> mappedInfo = new List<string>();
      foreach (FwMappedGeometry mappedItem in mappedItems)
      {
        FwVector axis1 = mappedItem.Axis1;
        FwVector axis2 = mappedItem.Axis2;
        FwVector axis3 = mappedItem.Axis3;
        
        // A zero scale counts as unset: Scale1 defaults to 1 and the other two default to the
        // resolved Scale1, so scales 0, 0, 2 become 1, 1, 2.
        double scale1 = mappedItem.Scale1 == 0 ? 1 : mappedItem.Scale1;
        double scale2 = mappedItem.Scale2 == 0 ? scale1 : mappedItem.Scale2;
        double scale3 = mappedItem.Scale3 == 0 ? scale1 : mappedItem.Scale3;

        if (axis1 == null)
        {
          axis1 = new FwVector(1, 0, 0);
        }

        if (axis2 == null)
        {
          axis2 = new FwVector(0, 1, 0);
        }

        if (axis3 == null)
        {
          axis3 = new FwVector(0, 0, 1);
        }

        string mappedString =
          $"{axis1.GetHashCode()} {axis2.GetHashCode()} {axis3.GetHashCode()} {scale1} {scale2} {scale3} {mappedItem.LocalOrigin.GetHashCode()} {mappedItem.MappingSource.GetOdIfcLineNumber()}";
        mappedInfo.Add(mappedString);
      }
      // Sorting makes the key independent of the input order.
      mappedInfo.Sort();
      MappedStrings = mappedInfo;
    }
  }
}
